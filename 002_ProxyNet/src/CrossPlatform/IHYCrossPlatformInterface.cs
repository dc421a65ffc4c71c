namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Root of every cross-platform interface.
    /// </summary>
    [Guid("6E4E3B7A-2C5D-4F0B-9A8E-1D7C3B2A5F60"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformInterface
    {
    }
}
