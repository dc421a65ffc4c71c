/*
 * Defines a plugin module to its host. The host can count the module's plugins, read a descriptor
 * for each by index, create a plugin instance by name and get the module's controller.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("52CEA3A5-7AAF-4bfa-97E4-7E77A9E086F6"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformModule : IHYCrossPlatformInterface
    {
        IHYCrossPlatformPlugin CreateInstance(string aPluginName);
        IHYCrossPlatformModuleController GetModuleController();

        int PluginCount { get; }

        IHYCrossPlatformPluginDescriptor this[int aIndex] { get; }
    }
}
