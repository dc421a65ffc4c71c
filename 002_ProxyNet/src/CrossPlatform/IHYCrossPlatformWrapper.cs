/*
 * Lets a wrapper object build the real plugin internally from a type, so that callers talk to the
 * wrapper instead.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("13ffb588-663e-4b8a-b81b-811ef2e056ed"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformWrapper : IHYCrossPlatformInterface
    {
        void CreateInternalInstance(Type aPluginType);
    }
}
