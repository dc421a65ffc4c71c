/*
 * Defines the lifecycle commands a host sends to a plugin that has no user interface: start, stop,
 * pause and resume.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("45076085-E147-4FEF-8FB9-2DA3BC22AEF2"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformNonVisualPlugin : IHYCrossPlatformPlugin, IHYCrossPlatformInterface
    {
        void Start();
        void Stop();
        void Pause();
        void Resume();
    }
}
