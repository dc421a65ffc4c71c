/*
 * Defines what a host needs to embed a plugin's window. That covers parenting to a native handle,
 * sizing, showing and hiding, and returning the native handle. It also covers keyboard hooks for
 * accelerators, the dialog code and tab navigation between host and plugin.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("A8F3D290-7F65-476F-B5D8-427B5F6D6A3B"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformVisualPlugin : IHYCrossPlatformPlugin, IHYCrossPlatformInterface
    {
        void ShowParented(IntPtr aParentHandle);
        void SetSize(int aWidth, int aHeight);
        void Hide();
        void Show();
        bool HandleKeyboardAccelerator(ushort aChar);
        int GetDialogCode();
        int GetHandle();
        bool ProcessTabKey(bool aForward);

        bool Visible { get; set; }
    }
}
