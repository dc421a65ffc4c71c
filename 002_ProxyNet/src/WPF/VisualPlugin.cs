/*
 * WPF user control that can be shown in two ways. For a native host window, it wraps itself in a
 * lazily created WinForms ElementHost and reparents that host's handle. For a WPF parent element,
 * it uses the Interfaces contract, which first drops any existing ElementHost. Both paths can fade
 * opacity from 0 to 1 over FadeDuration milliseconds, and Hide can fade back out before detaching
 * the host. fVisible records the shown state for the interface's Visible getter. Keyboard
 * accelerators and tab keys are reported as not handled.
 */
namespace Proxy.Net.WPF
{
    using Proxy.Net;
    using Proxy.Net.CrossPlatform;
    using Proxy.Net.Internal;
    using Proxy.Net.WPF.Internal;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    [Plugin, VisualPlugin, NeedsManagedWrapper(typeof(VisualPluginWrapper))]
    public class VisualPlugin : UserControl, Interfaces, IHYCrossPlatformVisualPlugin, IHYCrossPlatformPlugin, IHYCrossPlatformInterface
    {
        /// <summary>
        /// Created on first use of WinformHost. While it is null, GetHandle returns 0 and SetSize
        /// and Hide do nothing.
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost fWinformHost;
        /// <summary>
        /// Fade length in milliseconds.
        /// </summary>
        private int p_FadeDuration = 250;
        /// <summary>
        /// When true, both ShowParented methods start at zero opacity and animate in, and Hide
        /// animates out before detaching.
        /// </summary>
        private bool p_FadeOnShow = true;
        private readonly int p_InstanceID = PluginServices.GetNextID();
        private IHYCrossPlatformHost p_Host;
        private bool fVisible;

        bool IHYCrossPlatformVisualPlugin.ProcessTabKey(bool aForward)
        {
            // Always false: tab keys passed in from the host are not consumed here.
            return false;
        }

        /// <summary>
        /// Runs when the fade-out started by Hide finishes and performs the same detach as Hide's
        /// no-fade branch.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            this.fWinformHost.Hide();
            this.fWinformHost.Parent = null;
            this.fVisible = false;
        }

        void Interfaces.ShowParented(UIElement aParent)
        {
            if (this.p_FadeOnShow)
            {
                // Opacity is zeroed before the control is added, so it does not show at full
                // opacity before the animation starts.
                this.Opacity = 0.0;
            }
            if (this.fWinformHost != null)
            {
                // The WinformHost getter makes this control the ElementHost's Child. That host is
                // disposed and cleared before the control goes to a WPF parent, and the next
                // WinformHost access builds a new one.
                this.fWinformHost.Dispose();
                this.fWinformHost = null;
            }
            ((System.Windows.Markup.IAddChild) aParent).AddChild(this);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            if (this.p_FadeOnShow)
            {
                // The duration is built from milliseconds: the default 250 gives a quarter-second
                // fade from 0 to 1.
                System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(0.0, 1.0, new Duration(new TimeSpan(0, 0, 0, 0, this.p_FadeDuration)));
                this.BeginAnimation(OpacityProperty, animation);
            }
            this.fVisible = true;
        }

        /// <summary>
        /// Read each time a fade starts, so a change affects the next fade, not one already
        /// running.
        /// </summary>
        public int FadeDuration
        {
            get { return this.p_FadeDuration; }
            set
            {
                this.p_FadeDuration = value;
            }
        }

        public bool FadeOnShow
        {
            get { return this.p_FadeOnShow; }
            set
            {
                this.p_FadeOnShow = value;
            }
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

        protected int InstanceID
        {
            get { return this.p_InstanceID; }
        }

        /// <summary>
        /// Uses the same field as the protected Host property.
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
            get { return this.fVisible; }
            set
            {
                if (value == this.fVisible)
                {
                    return;
                }
            }
        }

        private bool Visible
        {
            get { return this.fVisible; }
            set
            {
                if (value == this.fVisible)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Creates the ElementHost on first access, docked to fill its parent and holding this
        /// control as its child. Later accesses return the same host until ShowParented(UIElement)
        /// disposes it.
        /// </summary>
        protected System.Windows.Forms.Integration.ElementHost WinformHost
        {
            get
            {
                if (this.fWinformHost == null)
                {
                    this.fWinformHost = new System.Windows.Forms.Integration.ElementHost();
                    this.fWinformHost.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.fWinformHost.Child = this;
                    this.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.VerticalAlignment = VerticalAlignment.Stretch;
                }
                return this.fWinformHost;
            }
        }

        /// <summary>
        /// Returns the same fixed 0x80 as the WinForms VisualPlugin.
        /// </summary>
        int IHYCrossPlatformVisualPlugin.GetDialogCode()
        {
            return 0x80;
        }

        int IHYCrossPlatformVisualPlugin.GetHandle()
        {
            // Does not create a host, so this returns 0 until a native-window ShowParented has
            // built one.
            if (this.fWinformHost != null)
            {
                return (int) this.fWinformHost.Handle;
            }
            return 0;
        }

        bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort aChar)
        {
            // Accelerators are always reported as not handled.
            return false;
        }

        public void Hide()
        {
            // Without an ElementHost there is nothing to detach, so the call does nothing.
            if (this.fWinformHost != null)
            {
                if (this.p_FadeOnShow)
                {
                    // Fades from 1 to 0; fVisible stays true until OnFadeOutCompleted runs.
                    System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(1.0, 0.0, new Duration(new TimeSpan(0, 0, 0, 0, this.p_FadeDuration)));
                    // Hooked to Completed so the host is detached only after the fade ends;
                    // detaching at once would remove the control before the fade could be seen.
                    animation.Completed += new EventHandler(this.OnFadeOutCompleted);
                    this.BeginAnimation(OpacityProperty, animation);
                }
                else
                {
                    // The no-fade branch detaches at once: the host is hidden, removed from its
                    // WinForms parent and marked not visible.
                    this.WinformHost.Hide();
                    this.WinformHost.Parent = null;
                    this.fVisible = false;
                }
            }
        }

        void IHYCrossPlatformVisualPlugin.SetSize(int aWidth, int aHeight)
        {
            // Ignored until the ElementHost exists, and ignored for any zero or negative side; for
            // example, SetSize(0, 300) changes nothing.
            if ((this.fWinformHost != null) && ((aWidth > 0) && (aHeight > 0)))
            {
                this.WinformHost.SetBounds(0, 0, aWidth, aHeight);
            }
        }

        public void Show()
        {
        }

        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr aParentHandle)
        {
            if (this.p_FadeOnShow)
            {
                this.Opacity = 0.0;
            }
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            // Accessing WinformHost creates the ElementHost if needed. Reading its Handle on the
            // next line creates the native window, which SetParent then moves under aParentHandle.
            this.WinformHost.Show();
            Proxy.Net.Internal.UnsafeNativeMethods.SetParent(this.WinformHost.Handle, aParentHandle);
            if (this.p_FadeOnShow)
            {
                System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(0.0, 1.0, new Duration(new TimeSpan(0, 0, 0, 0, this.p_FadeDuration)));
                this.BeginAnimation(OpacityProperty, animation);
            }
            // Set to true straight away, even while the fade-in is still running.
            this.fVisible = true;
        }
    }
}
