/*
 * Describes one plugin of a module by its name. It lets the host ask whether the plugin supports a
 * given interface GUID or plugin type string.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("DE5B5054-EA99-43b3-AC37-46CB98747ED7"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformPluginDescriptor : IHYCrossPlatformInterface
    {
        bool CheckPluginInterface(ref Guid aInterface);
        bool CheckPluginType(string aType);

        string Name { get; }
    }
}
