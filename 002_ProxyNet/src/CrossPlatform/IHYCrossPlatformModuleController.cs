/*
 * Defines the module-level controller object, which holds a host reference that can be both read
 * and replaced.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("65AD4B74-55E9-4a3e-9CDE-3730A939C075"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformModuleController : IHYCrossPlatformInterface
    {
        IHYCrossPlatformHost Host { get; set; }
    }
}
