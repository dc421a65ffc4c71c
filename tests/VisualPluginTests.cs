/*
 * Tests a Windows Forms plug-in embedded in a host panel. Each test gets a fresh form, panel and
 * SamplePlugin, shown through ShowParented at 160 by 100. The panel's window procedure is replaced
 * by a delegate that logs tab-out messages and returns the answer field. Keys are faked on the X
 * server and the message queue is then pumped, so results depend on real keyboard focus. The
 * assembly-level setting runs tests one at a time because they share the display and its focus.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using Proxy.Net.CrossPlatform;
    using Xunit;

    /// <summary>
    /// A host form shows the plug-in in a panel whose window procedure, registered through the
    /// user32 stand-in, records WM_TABOUTOFPLUGIN. Keys are pressed on the X display (XTest).
    /// </summary>
    public class VisualPluginTests : IDisposable
    {
        private const int WM_TABOUTOFPLUGIN = 0x401;
        private const int XK_Tab = 0xff09;
        private const int XK_Shift_L = 0xffe1;

        private readonly Form form = new Form();
        private readonly Panel panel = new Panel { Dock = DockStyle.Fill };
        private readonly SamplePlugin sample = new SamplePlugin();
        private readonly IHYCrossPlatformVisualPlugin plugin;
        private readonly List<int> tabOuts = new List<int>();
        /// <summary>
        /// The delegate is kept in a field so it stays alive while native code holds the window
        /// procedure made from it.
        /// </summary>
        private readonly WindowProcedure procedure;
        private readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
        /// <summary>
        /// Value the host panel returns for every message: 1 accepts a tab-out, and setting it to 0
        /// refuses it.
        /// </summary>
        private int answer = 1;

        public VisualPluginTests()
        {
            this.form.Controls.Add(this.panel);
            this.form.Show();
            this.procedure = (hWnd, msg, wParam, lParam) =>
            {
                if (msg == WM_TABOUTOFPLUGIN)
                {
                    // wParam tells the direction: the tests expect 1 after Tab past the last child
                    // and 0 after Shift+Tab past the first.
                    this.tabOuts.Add((int) wParam);
                }
                return (IntPtr) this.answer;
            };
            // Index -4 replaces the panel's window procedure with the delegate above.
            SetWindowLongPtr(this.panel.Handle, -4, this.procedure);
            this.plugin = this.sample;
            this.plugin.ShowParented(this.panel.Handle);
            this.plugin.SetSize(160, 100);
        }

        private delegate IntPtr WindowProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public void Dispose()
        {
            this.sample.Dispose();
            this.form.Dispose();
            XCloseDisplay(this.display);
        }

        [Fact]
        public void ShowParentedEmbedsThePluginInTheHostWindow()
        {
            // Xlib allocates the child list, so it is freed right away; only the parent window is
            // checked.
            XQueryTree(this.display, this.sample.Handle, out _, out var parent, out var children, out _);
            XFree(children);

            Assert.Equal(this.panel.Handle, parent);
            Assert.True(this.plugin.Visible);
            Assert.Equal(160, this.sample.Width);
            Assert.Equal(100, this.sample.Height);
            Assert.Equal((int) this.sample.Handle, this.plugin.GetHandle());
            this.plugin.Hide();
            Assert.False(this.plugin.Visible);
            this.plugin.Show();
            Assert.True(this.plugin.Visible);
            this.plugin.Visible = false;
            Assert.False(this.sample.Visible);
        }

        [Fact]
        public void FocusEntersAtTheFirstOrLastChild()
        {
            // Mono runs mnemonics only below a managed top-level window, so HandleKeyboardAccelerator
            // is tested with the plug-in in a form (VisualPluginWrapperTests).
            Assert.True(this.plugin.ProcessTabKey(true));
            // Forward entry focuses the first child in tab order; backward entry focuses the last.
            Assert.True(this.sample.First.Focused);
            Assert.True(this.plugin.ProcessTabKey(false));
            Assert.True(this.sample.Last.Focused);
        }

        [Fact]
        public void TabPastTheLastChildHandsFocusToTheHost()
        {
            var keyDowns = 0;
            this.sample.Last.KeyDown += (s, e) => keyDowns++;
            // Puts focus on Last, so the next Tab goes past the end of the plug-in.
            this.plugin.ProcessTabKey(false);

            this.Press(XK_Tab);

            Assert.Equal(new[] { 1 }, this.tabOuts);
            // The host accepted the tab-out (answer is 1), so the Tab never reaches Last as a
            // KeyDown.
            Assert.Equal(0, keyDowns);
        }

        [Fact]
        public void ShiftTabPastTheFirstChildHandsFocusBack()
        {
            this.plugin.ProcessTabKey(true);
            // Shift is held on the X server around the Tab. It is released in finally so a failed
            // press does not leave Shift down for later tests.
            XTestFakeKeyEvent(this.display, XKeysymToKeycode(this.display, (IntPtr) XK_Shift_L), true, IntPtr.Zero);
            try
            {
                this.Press(XK_Tab);
            }
            finally
            {
                XTestFakeKeyEvent(this.display, XKeysymToKeycode(this.display, (IntPtr) XK_Shift_L), false, IntPtr.Zero);
                // Pumps again so the Shift release is handled before the assertion.
                this.Pump();
            }

            Assert.Equal(new[] { 0 }, this.tabOuts);
        }

        [Fact]
        public void TabInsideThePluginStaysThereAndARefusalLeavesTheKeyUnhandled()
        {
            var keyDowns = 0;
            this.sample.Last.KeyDown += (s, e) => keyDowns++;
            this.plugin.ProcessTabKey(true);

            // Tab from First lands on Go without leaving the plug-in, so nothing is sent to the
            // host.
            this.Press(XK_Tab);
            Assert.True(this.sample.Go.Focused);
            Assert.Empty(this.tabOuts);

            // From here the host refuses. The first Tab moves Go to Last. The second Tab leaves
            // the plug-in, is refused, and reaches Last as one KeyDown.
            this.answer = 0;
            this.Press(XK_Tab);
            this.Press(XK_Tab);
            Assert.Equal(new[] { 1 }, this.tabOuts);
            Assert.Equal(1, keyDowns);
        }

        private void Press(int keysym)
        {
            // The form's window gets X input focus first, so the faked key events go to it.
            XSetInputFocus(this.display, this.form.Handle, 2, IntPtr.Zero);
            int code = XKeysymToKeycode(this.display, (IntPtr) keysym);
            XTestFakeKeyEvent(this.display, code, true, IntPtr.Zero);
            XTestFakeKeyEvent(this.display, code, false, IntPtr.Zero);
            this.Pump();
        }

        private void Pump()
        {
            // XSync waits until the server has handled the faked events. Ten rounds of DoEvents
            // with 20 ms sleeps, about 200 ms, then let them arrive and be dispatched.
            XSync(this.display, false);
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, WindowProcedure procedure);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11.so.6")]
        private static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revert, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern int XSync(IntPtr display, bool discard);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, int keycode, bool isPress, IntPtr delay);
    }
}
