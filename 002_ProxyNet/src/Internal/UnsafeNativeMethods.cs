/*
 * Declares P/Invoke entry points into user32.dll. The visual plugins use them to read key state,
 * send messages to the host window and reparent their native windows.
 */
namespace Proxy.Net.Internal
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;

    public class UnsafeNativeMethods
    {
        /// <summary>
        /// GetKeyState returns a short whose high bit is set while the key is down, so a negative
        /// result means the key is pressed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int key);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr GetParent(HandleRef hWnd);
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);
    }
}
