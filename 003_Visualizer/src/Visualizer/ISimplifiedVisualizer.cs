/*
 * COM-visible interface with a reduced set of visualizer operations: loading a file by name,
 * clearing, and entering the busy state.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    [ComVisible(true)]
    [Guid("b0968819-209a-48eb-ab62-097b377131c0")]
    public interface ISimplifiedVisualizer : IHYCrossPlatformInterface
    {
        void LoadFile(string fileName);
        void Clear();
        void BeginBusy();
    }
}
