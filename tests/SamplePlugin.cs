namespace Tests
{
    using System.Windows.Forms;
    using Proxy.Net.CrossPlatform;

    /// <summary>
    /// A Windows Forms plug-in as a plug-in author writes one: three children in tab order, the
    /// button with the mnemonic Alt+G.
    /// </summary>
    public class SamplePlugin : Proxy.Net.VisualPlugin
    {
        public readonly TextBox First = new TextBox { TabIndex = 0 };
        public readonly Button Go = new Button { Text = "&Go", TabIndex = 1, Top = 30 };
        public readonly TextBox Last = new TextBox { TabIndex = 2, Top = 60 };
        public int GoClicks;

        public SamplePlugin()
        {
            this.Go.Click += (s, e) => this.GoClicks++;
            this.Controls.AddRange(new Control[] { this.First, this.Go, this.Last });
        }

        public IHYCrossPlatformHost PluginHost
        {
            get { return this.Host; }
        }
    }

    public class SampleHost : IHYCrossPlatformHost
    {
    }
}
