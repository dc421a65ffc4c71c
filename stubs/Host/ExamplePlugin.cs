// The framework's example of a Windows Forms visual plug-in, loaded by the host stand-in by name:
// two text boxes; Tab past the second (Shift+Tab past the first) hands focus back to the host.
namespace Host
{
    using System.Windows.Forms;

    public class ExamplePlugin : Proxy.Net.VisualPlugin
    {
        public ExamplePlugin()
        {
            this.Controls.Add(new TextBox { Left = 10, Top = 10, Width = 200, TabIndex = 0, Text = "Tab: next box" });
            this.Controls.Add(new TextBox { Left = 10, Top = 40, Width = 200, TabIndex = 1, Text = "Tab: back to the host" });
        }
    }
}
