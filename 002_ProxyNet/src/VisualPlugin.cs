/*
 * WinForms user control that a native host embeds as a child window. ShowParented reparents the
 * control's window into the host handle and remembers that handle. After that, a Tab key seen in
 * ProcessKeyPreview moves focus among the plugin's controls, descending into nested containers
 * first. When focus runs past the last control, a custom message asks the host window to take the
 * focus. ProcessTabKey covers the opposite direction, moving focus into the plugin from outside.
 * Each instance also takes an ID from PluginServices.
 */
namespace Proxy.Net
{
    using Proxy.Net.CrossPlatform;
    using Proxy.Net.Internal;
    using System;
    using System.Windows.Forms;

    [Plugin, VisualPlugin]
    public class VisualPlugin : UserControl, IHYCrossPlatformVisualPlugin, IHYCrossPlatformPlugin, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Win32 virtual-key and message codes. WM_TABOUTOFPLUGIN is WM_USER (0x400) plus 1, a
        /// private message that the parent window has to recognise.
        /// </summary>
        private const int VK_SHIFT = 0x10;
        private const int VK_TAB = 9;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_TABOUTOFPLUGIN = 0x401;
        private readonly int p_InstanceID = PluginServices.GetNextID();
        private IHYCrossPlatformHost p_Host;
        private IntPtr fParentHandle;
        /// <summary>
        /// Starts true, which turns on the native tab handling in ProcessKeyPreview and
        /// ProcessTabKeyPreview.
        /// </summary>
        private bool fUnmanagedHost = true;

        /// <summary>
        /// Walks down the chain of active container controls and tries to move focus at the deepest
        /// level first. If that level has nothing further to select, the enclosing container
        /// selects its own next control. Example: form, then an inner ContainerControl, then an
        /// active textbox. The inner container is asked first, and only if it returns false does
        /// the form move focus past it.
        /// </summary>
        protected virtual bool ChildSelectNextControl(ContainerControl aControl, bool aForward, bool aTabStopOnly, bool aNested, bool aWrap)
        {
            // A missing or unselectable container ends the recursion with false.
            if ((aControl == null) || !aControl.CanSelect)
            {
                return false;
            }
            Control activeControl = aControl.ActiveControl;
            if ((activeControl == null) || !(activeControl is ContainerControl))
            {
                return aControl.SelectNextControl(activeControl, aForward, aTabStopOnly, aNested, aWrap);
            }
            return this.ChildSelectNextControl(activeControl as ContainerControl, aForward, aTabStopOnly, aNested, aWrap) || aControl.SelectNextControl(activeControl, aForward, aTabStopOnly, aNested, aWrap);
        }

        /// <summary>
        /// Entry point for tab moves inside the plugin. It uses tab stops only, nests into children
        /// and does not wrap, so leaving the last control returns false instead of cycling back to
        /// the first.
        /// </summary>
        protected virtual bool DoSelectNextChild(bool aForward)
        {
            Control activeControl = this.ActiveControl;
            if ((activeControl == null) || !(activeControl is ContainerControl))
            {
                return this.SelectNextControl(activeControl, aForward, true, true, false);
            }
            return this.ChildSelectNextControl(activeControl as ContainerControl, aForward, true, true, false) || this.SelectNextControl(activeControl, aForward, true, true, false);
        }

        private Form GetParentForm(Control aControl)
        {
            while (aControl.Parent != null)
            {
                aControl = aControl.Parent;
            }
            return (aControl as Form);
        }

        private bool HandleKeyboardAccelerator(ushort aChar)
        {
            return this.ProcessDialogChar((char) aChar);
        }

        private void IHYCrossPlatformVisualPlugin_Hide()
        {
            base.Hide();
        }

        private void IHYCrossPlatformVisualPlugin_Show()
        {
            base.Show();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
        }

        protected override bool ProcessKeyPreview(ref Message m)
        {
            // Only a key-down of Tab is intercepted. A non-negative GetKeyState for Shift means
            // Shift is up, which gives a forward move; Shift held gives a backward move.
            if ((this.fUnmanagedHost && (m.Msg == WM_KEYDOWN)) && (((int)m.WParam) == VK_TAB))
            {
                return this.ProcessTabKeyPreview(UnsafeNativeMethods.GetKeyState(VK_SHIFT) >= 0);
            }
            return base.ProcessKeyPreview(ref m);
        }

        private bool ProcessTabKeyPreview(bool aForward)
        {
            bool handled = this.DoSelectNextChild(aForward);
            // When the plugin has no next control, the parent window is asked with wParam 1 for
            // forward and 0 for backward. Only a reply of exactly 1 counts as handled.
            if (this.fUnmanagedHost && !handled)
            {
                handled = UnsafeNativeMethods.SendMessage(this.fParentHandle, WM_TABOUTOFPLUGIN, aForward ? 1 : 0, 0) == 1;
            }
            return handled;
        }

        /// <summary>
        /// Focuses the control itself, then selects a tab stop with nesting and wrap on. Passing
        /// the control as the starting point makes the search begin at one end of its tab order.
        /// </summary>
        private bool SelectEntryControl(bool aForward)
        {
            base.Focus();
            return base.SelectNextControl(this, aForward, true, true, true);
        }

        protected IHYCrossPlatformHost Host
        {
            get
            {
                return this.p_Host;
            }
            set
            {
                this.p_Host = value;
            }
        }

        private bool IHYCrossPlatformVisualPlugin_Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        protected int InstanceID
        {
            get { return this.p_InstanceID; }
        }

        /// <summary>
        /// Shares p_Host with the protected Host property, so derived classes see the reference the
        /// host set.
        /// </summary>
        IHYCrossPlatformHost IHYCrossPlatformPlugin.Host
        {
            get
            {
                return this.p_Host;
            }
            set
            {
                this.p_Host = value;
            }
        }

        bool IHYCrossPlatformVisualPlugin.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr aParentHandle)
        {
            this.Show();
            // The handle is stored so that later tab-out messages go to this window. Reading
            // Handle on the next line creates the control's native window if it does not exist
            // yet.
            this.fParentHandle = aParentHandle;
            UnsafeNativeMethods.SetParent(this.Handle, aParentHandle);
        }

        void IHYCrossPlatformVisualPlugin.SetSize(int aWidth, int aHeight)
        {
            // Always places the control at 0,0 in the parent's client area; only the size comes
            // from the caller.
            this.SetBounds(0, 0, aWidth, aHeight);
        }

        bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort aChar)
        {
            // Passes the character to WinForms mnemonic processing and returns true if a child
            // control accepted it.
            return this.ProcessDialogChar((char) aChar);
        }

        int IHYCrossPlatformVisualPlugin.GetDialogCode()
        {
            // Returns the fixed value 0x80 whatever the control's state.
            return 0x80;
        }

        int IHYCrossPlatformVisualPlugin.GetHandle()
        {
            return (int) this.Handle;
        }

        /// <summary>
        /// Implements the interface member implicitly. It moves focus into the plugin from one end,
        /// the first tab stop going forward or the last going back.
        /// </summary>
        public bool ProcessTabKey(bool aForward)
        {
            return this.SelectEntryControl(aForward);
        }

        void IHYCrossPlatformVisualPlugin.Hide()
        {
            this.Hide();
        }

        void IHYCrossPlatformVisualPlugin.Show()
        {
            this.Show();
        }
    }
}
