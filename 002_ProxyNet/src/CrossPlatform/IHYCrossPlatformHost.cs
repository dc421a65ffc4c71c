namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The host application, as a plugin sees it through Host.
    /// </summary>
    [Guid("3A9F7C21-8B4E-4D6A-B5C3-0E2F1A9D8C47"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformHost : IHYCrossPlatformInterface
    {
    }
}
