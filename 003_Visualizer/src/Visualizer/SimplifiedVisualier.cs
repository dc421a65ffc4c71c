using System;
using System.IO;
using Proxy.Net;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    /// <summary>
    /// The simplified viewer: shows a file read-only, with no annotations, signatures or text
    /// block. The host drives it through SimplifiedVisualizerWrapper (ISimplifiedVisualizer).
    /// </summary>
    [Plugin, NeedsManagedWrapper(typeof(SimplifiedVisualizerWrapper))]
    public class SimplifiedVisualier : Proxy.Net.WPF.VisualPlugin
    {
        private readonly XpsViewer viewer = new XpsViewer();

        public SimplifiedVisualier()
        {
            Content = viewer;
        }

        public void LoadFile(string fileName)
        {
            viewer.Load(fileName);
        }

        public void Clear()
        {
            viewer.Clear();
        }

        public void BeginBusy()
        {
            viewer.BeginBusy();
        }

        /// <summary>
        /// Writes the thumbnail that the full-screen window's document list shows, cache.png in
        /// the file's folder, and answers whether it was written.
        /// </summary>
        public bool TryCreateCacheThumbnail(string fileName)
        {
            string cacheFileName = Path.Combine(Path.GetDirectoryName(fileName), "cache.png");
            try
            {
                if (XpsViewer.CreateThumbnail(fileName, cacheFileName) == null)
                    XpsThumbnailExtractor.GenerateThumbnailToFile(fileName, cacheFileName, 285, 200);
                return File.Exists(cacheFileName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
