// Stand-in for the host application's window: a visual plug-in is shown in a panel between two
// host buttons, and Tab moves focus into the plug-in and back out of it (WM_TABOUTOFPLUGIN). The
// menu Calls, standing in for the host's toolbar, calls the plug-in's own methods.
namespace Host
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Proxy.Net.CrossPlatform;

    public class HostForm : Form
    {
        private const int GWLP_WNDPROC = -4;
        private const int WM_TABOUTOFPLUGIN = 0x401;
        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        private readonly IHYCrossPlatformVisualPlugin plugin;
        private readonly Button before = new Button { Text = "Before", Dock = DockStyle.Top };
        private readonly PluginPanel panel = new PluginPanel { Dock = DockStyle.Fill };
        private readonly Button after = new Button { Text = "After", Dock = DockStyle.Bottom };
        private readonly TextBox values = new TextBox { Dock = DockStyle.Top };
        private readonly WindowProcedure procedure;

        public HostForm(IHYCrossPlatformVisualPlugin plugin, string[] arguments)
        {
            this.plugin = plugin;
            this.Text = "Host";
            this.ClientSize = new Size(480, 320);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.before);
            this.Controls.Add(this.after);
            var calls = new ToolStripMenuItem("Calls");
            foreach (MethodInfo method in PluginMethods(plugin))
                calls.DropDownItems.Add(method.ToString(), null, (sender, e) => this.Call(method));
            if (calls.HasDropDownItems)
            {
                this.MainMenuStrip = new MenuStrip();
                this.MainMenuStrip.Items.Add(calls);
                this.Controls.Add(this.values);
                this.Controls.Add(this.MainMenuStrip);
            }
            this.procedure = this.PanelProcedure;
            this.panel.TabOut = this.TabOut;
            this.panel.Resize += (sender, e) => this.plugin.SetSize(this.panel.ClientSize.Width, this.panel.ClientSize.Height);
            this.Shown += (sender, e) =>
            {
                // Under Mono, SendMessage reaches the panel through the user32 stand-in, where the
                // panel's window procedure is registered; on Windows it reaches PluginPanel.WndProc.
                if (OnMono)
                    SetWindowLongPtr(this.panel.Handle, GWLP_WNDPROC, this.procedure);
                this.plugin.ShowParented(this.panel.Handle);
                this.plugin.SetSize(this.panel.ClientSize.Width, this.panel.ClientSize.Height);
                Commands.Run(this.plugin, arguments, this.Handle);
                this.plugin.ProcessTabKey(true);
            };
        }

        private delegate IntPtr WindowProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Tab on the button before the plug-in (Shift+Tab on the one after it) enters the plug-in.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if ((keyData == Keys.Tab && this.before.Focused) || (keyData == (Keys.Tab | Keys.Shift) && this.after.Focused))
                return this.plugin.ProcessTabKey(keyData == Keys.Tab);
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// The methods of the plug-in's own interfaces (beside the framework's) and the other public
        /// methods that its class declares, such as the wrappers' EnableCache.
        /// </summary>
        private static IEnumerable<MethodInfo> PluginMethods(object plugin)
        {
            Type type = plugin.GetType();
            return type.GetInterfaces()
                .Where(face => typeof(IHYCrossPlatformInterface).IsAssignableFrom(face) && !face.Name.StartsWith("IHYCrossPlatform"))
                .SelectMany(face => face.GetMethods())
                .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(method => !method.IsSpecialName)
                .GroupBy(method => method.ToString(), (name, same) => same.First());
        }

        /// <summary>
        /// Calls the method with the comma-separated values of the box under the menu, converted to
        /// its parameter types (a file name to its full path), and prints its answer or the error's
        /// message.
        /// </summary>
        private void Call(MethodInfo method)
        {
            string[] texts = this.values.Text.Split(',');
            try
            {
                object[] arguments = method.GetParameters().Select((parameter, i) => Convert(texts[i].Trim(), parameter)).ToArray();
                object answer = method.Invoke(this.plugin, arguments);
                Console.WriteLine(method.Name + ": " + (method.ReturnType == typeof(void) ? "done" : Describe(answer)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(method.Name + " failed: " + (ex is TargetInvocationException ? ex.InnerException.Message : ex.Message));
            }
        }

        private static object Convert(string text, ParameterInfo parameter)
        {
            if (parameter.ParameterType == typeof(Guid))
                return Guid.Parse(text);
            if (parameter.Name == "fileName")
                return Path.GetFullPath(text);
            return System.Convert.ChangeType(text, parameter.ParameterType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value is printed as it is, an object by its properties.
        /// </summary>
        private static string Describe(object answer)
        {
            if (answer == null || answer is IConvertible)
                return answer == null ? "null" : answer.ToString();
            return string.Join(", ", answer.GetType().GetProperties().Select(property => property.Name + " = " + property.GetValue(answer, null)));
        }

        private IntPtr PanelProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return msg == WM_TABOUTOFPLUGIN ? this.TabOut(wParam != IntPtr.Zero) : IntPtr.Zero;
        }

        private IntPtr TabOut(bool forward)
        {
            Button target = forward ? this.after : this.before;
            target.Focus();
            Console.WriteLine("Focus handed to the host: " + target.Text);
            return (IntPtr)1;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, WindowProcedure procedure);

        private class PluginPanel : Panel
        {
            public Func<bool, IntPtr> TabOut;

            /// <summary>
            /// Mono uses the message number for its own asynchronous calls, so only Windows' is
            /// taken here.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (!OnMono && m.Msg == WM_TABOUTOFPLUGIN)
                    m.Result = this.TabOut(m.WParam != IntPtr.Zero);
                else
                    base.WndProc(ref m);
            }
        }
    }
}
