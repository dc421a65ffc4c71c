// Stand-in for the host application's window: a visual plug-in is shown in a panel between two
// host buttons, and Tab moves focus into the plug-in and back out of it (WM_TABOUTOFPLUGIN).
namespace Host
{
    using System;
    using System.Drawing;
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
        private readonly WindowProcedure procedure;

        public HostForm(IHYCrossPlatformVisualPlugin plugin, string[] arguments)
        {
            this.plugin = plugin;
            this.Text = "Host";
            this.ClientSize = new Size(480, 320);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.before);
            this.Controls.Add(this.after);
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
