using System;
using System.Runtime.InteropServices;

namespace Visualizer
{
    /// <summary>
    /// An annotation as the host and the annotations tab see it; COM-visible with a fixed Guid.
    /// </summary>
    [ComVisible(true)]
    [Guid("5D3C1E8A-7B2F-4A96-9C41-2E6F0B8D7A13")]
    public interface IAnnotation
    {
        Guid Id { get; }

        /// <summary>
        /// Login of the author, the second of the annotation's authors.
        /// </summary>
        string Login { get; }

        DateTime Date { get; }
    }
}
