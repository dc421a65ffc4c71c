/*
 * Adapts a raw native window handle to IWin32Window, so it can be passed to WinForms calls that
 * expect an owner window.
 */
namespace Proxy.Net.Internal
{
    using System;
    using System.Windows.Forms;

    internal class WindowWrapper : IWin32Window
    {
        private readonly IntPtr p_Handle;

        public WindowWrapper(IntPtr aHandle)
        {
            this.p_Handle = aHandle;
        }

        public IntPtr Handle
        {
            get { return this.p_Handle; }
        }
    }
}
