/*
 * Stands in for a visual plugin. CreateInternalInstance builds the real plugin from a type, and
 * every visual-plugin member, including Visible and Host, is forwarded to that instance unchanged.
 * The WPF VisualPlugin names this class through NeedsManagedWrapper.
 */
namespace Proxy.Net.WPF.Internal
{
    using Proxy.Net.CrossPlatform;
    using System;

    public class VisualPluginWrapper : IHYCrossPlatformVisualPlugin, IHYCrossPlatformPlugin, IHYCrossPlatformWrapper, IHYCrossPlatformInterface
    {
        private IHYCrossPlatformVisualPlugin fPlugin;

        /// <summary>
        /// Must run before any other member, because each member dereferences fPlugin. The type
        /// needs a public parameterless constructor for Activator.CreateInstance. A type that does
        /// not implement IHYCrossPlatformVisualPlugin makes the cast throw InvalidCastException.
        /// </summary>
        public void CreateInternalInstance(Type aPluginType)
        {
            this.fPlugin = (IHYCrossPlatformVisualPlugin) Activator.CreateInstance(aPluginType);
        }

        int IHYCrossPlatformVisualPlugin.GetDialogCode()
        {
            return this.fPlugin.GetDialogCode();
        }

        int IHYCrossPlatformVisualPlugin.GetHandle()
        {
            return this.fPlugin.GetHandle();
        }

        bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort aChar)
        {
            return this.fPlugin.HandleKeyboardAccelerator(aChar);
        }

        void IHYCrossPlatformVisualPlugin.Hide()
        {
            this.fPlugin.Hide();
        }

        bool IHYCrossPlatformVisualPlugin.ProcessTabKey(bool aForward)
        {
            return this.fPlugin.ProcessTabKey(aForward);
        }

        void IHYCrossPlatformVisualPlugin.SetSize(int aWidth, int aHeight)
        {
            this.fPlugin.SetSize(aWidth, aHeight);
        }

        void IHYCrossPlatformVisualPlugin.Show()
        {
            this.fPlugin.Show();
        }

        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr aParentHandle)
        {
            this.fPlugin.ShowParented(aParentHandle);
        }

        /// <summary>
        /// Gives subclasses direct access to the wrapped plugin, including members outside the
        /// interface.
        /// </summary>
        protected IHYCrossPlatformVisualPlugin PluginInstance
        {
            get { return this.fPlugin; }
        }

        public bool Visible
        {
            get { return this.fPlugin.Visible; }
            set { this.fPlugin.Visible = value; }
        }

        IHYCrossPlatformHost IHYCrossPlatformPlugin.Host
        {
            get
            {
                return this.fPlugin.Host;
            }
            set
            {
                this.fPlugin.Host = value;
            }
        }
    }
}
