/*
 * COM-visible interface through which a host passes a language string to the component.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    [ComVisible(true)]
    [Guid("FF20F2FD-6622-4A5E-AC5B-20A4710CF958")]
    public interface ISetCulture : IHYCrossPlatformInterface
    {
        void SetLanguage(string lang);
    }
}
