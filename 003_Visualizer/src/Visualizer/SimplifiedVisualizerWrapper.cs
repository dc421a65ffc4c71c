/*
 * Wrapper, identified by a fixed Guid, that forwards file loading, clearing, busy state and
 * thumbnail creation to the SimplifiedVisualier held by the VisualPluginWrapper base.
 */
using System;
using Proxy.Net.WPF.Internal;
using System.Runtime.InteropServices;
using MathCore.Annotations;

namespace Visualizer {
    [Guid("25404539-9d94-4036-b505-e1e1f6f721aa")]
    public class SimplifiedVisualizerWrapper : VisualPluginWrapper, ISimplifiedVisualizer {
        /// <summary>
        /// The as cast yields null when the base holds another type, and each forwarding call then
        /// throws.
        /// </summary>
        private SimplifiedVisualier PluginInstance {
            get { return base.PluginInstance as SimplifiedVisualier; }
        }

        public void LoadFile(string fileName) { PluginInstance.LoadFile(fileName); }

        public void Clear() { PluginInstance.Clear(); }

        public void BeginBusy() { PluginInstance.BeginBusy(); }

        public bool TryCreateCacheThumbnail(string fileName) { return PluginInstance.TryCreateCacheThumbnail(fileName); }
    }
}
