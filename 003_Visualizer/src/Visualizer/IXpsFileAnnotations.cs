/*
 * COM-visible interface that opens an XPS file by name, counts its annotations and returns one by
 * index.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    [ComVisible(true)]
    [Guid("68dada47-9275-49f3-8ed8-4fbb22c9c7a5")]
    public interface IXpsFileAnnotations : IHYCrossPlatformInterface
    {
        void Open(string fileName);
        void Close();
        int GetAnnotationsCount();
        IAnnotation GetAnnotation(int index);
    }
}
