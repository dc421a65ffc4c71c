/*
 * Base plugin contract: every plugin exposes a settable host reference, and the visual and
 * non-visual plugin interfaces extend it.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("092F6E96-04BF-43b6-B400-B6F3FCCB5472"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformPlugin : IHYCrossPlatformInterface
    {
        IHYCrossPlatformHost Host { get; set; }
    }
}
