using System;
using System.Globalization;
using System.IO;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace Visualizer
{
    /// <summary>
    /// Document optimizer thumbnail optimizer.
    /// </summary>
    internal class FixedDocumentThumbnailOptimizer : IDisposable
    {
        /// <summary>
        /// Fixed document.
        /// </summary>
        private readonly XpsDocument document;

        /// <summary>
        /// The needs optimization.
        /// </summary>
        private readonly bool needsOptimization;

        /// <summary>
        /// Thumbnail image source.
        /// </summary>
        public BitmapSource ThumbnailImage { get; private set; }

        /// <summary>
        /// Gets CacheFileName.
        /// </summary>
        public string CacheFileName { get; private set; }

        /// <summary>
        /// Temp file name.
        /// </summary>
        private string tempfileName;

        /// <summary>
        /// Constructor for thumbnail optimizer.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="cacheFileName">Cache file name.</param>
        public FixedDocumentThumbnailOptimizer(XpsDocument document, string cacheFileName)
        {
            // Only documents open for reading are accepted.
            if (!document.IsReader)
            {
                throw new ArgumentException("Cannot read and write to document", "document");
            }

            this.document = document;
            CacheFileName = cacheFileName;

            // Only a single document with a single page is examined. Anything else leaves
            // needsOptimization false, so TryGenerateThumbnail returns false.
            var documents = this.document.FixedDocumentSequenceReader.FixedDocuments;
            if (documents.Count != 1)
            {
                return;
            }

            var pages = documents[0].FixedPages;
            if (pages.Count != 1)
            {
                return;
            }

            // Peek the first tag, should be the FixedPage, exit if not.
            var reader = pages[0].XmlReader;
            // Skips nodes until the FixedPage element. If none is found, the reader ends and the
            // attribute lookups below see null.
            do
            {
            }
            while (reader.Read() && reader.LocalName != "FixedPage");

            // Get page from the XML.
            var width = double.Parse(reader.GetAttribute("Width") ?? "1", NumberFormatInfo.InvariantInfo);
            // A missing Width or Height counts as 1, so that side never exceeds the limit.
            var height = double.Parse(reader.GetAttribute("Height") ?? "1", NumberFormatInfo.InvariantInfo);
            reader.Close();

            // A page wider or taller than 1200 units (96 per inch) gets a rendered thumbnail.
            const double MaxPageSize = 1200;
            if (width > MaxPageSize || height > MaxPageSize)
            {
                needsOptimization = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="FixedDocumentThumbnailOptimizer"/> class.
        /// </summary>
        ~FixedDocumentThumbnailOptimizer()
        {
            Dispose();
        }

        /// <summary>
        /// Try to fetch thumbnail from cache.
        /// </summary>
        /// <returns>True if fetched.</returns>
        public bool TryGetThumbnail()
        {
            // Always false; no cache is read.
            return false;
        }

        /// <summary>
        /// Generates a thumbnail.
        /// </summary>
        /// <param name="page">Fixed page element.</param>
        /// <returns>True if successful.</returns>
        public bool TryGenerateThumbnail(FixedPage page)
        {
            if (!needsOptimization)
            {
                return false;
            }

            try
            {
                // Without a cache name, a temp file is created and renamed to .png. Only that name
                // is remembered for Dispose; a name passed in by the caller is never deleted.
                if (string.IsNullOrEmpty(CacheFileName))
                {
                    CacheFileName = Path.GetTempFileName();
                    tempfileName = Path.ChangeExtension(CacheFileName, "png");
                    File.Move(CacheFileName, tempfileName);
                    CacheFileName = tempfileName;
                }

                const int ThumbnailDPI = 48;
                // The width is truncated to an integer before scaling. At 48 DPI each side is
                // halved: a 1600 x 2400 page gives 800 x 1200 pixels.
                var width = (int)page.Width * ThumbnailDPI / 96;
                var height = (int)page.Height * ThumbnailDPI / 96;
                var visual = new RenderTargetBitmap(width, height, ThumbnailDPI, ThumbnailDPI, PixelFormats.Pbgra32);
                visual.Render(page);
                // Freezing makes the bitmap immutable and usable from other threads.
                visual.Freeze();

                ThumbnailImage = visual;
                CommitThumbnail();

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Write thumbnail to file.
        /// </summary>
        private void CommitThumbnail()
        {
            if (ThumbnailImage == null)
            {
                return;
            }

            // Write failures are swallowed; ThumbnailImage stays set either way.
            try
            {
                var thumbnail = new FormatConvertedBitmap();
                thumbnail.BeginInit();
                thumbnail.Source = ThumbnailImage;
                thumbnail.EndInit();

                using (var stream = new FileStream(CacheFileName, FileMode.Create))
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(thumbnail));
                    encoder.Save(stream);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispose temporary files.
        /// </summary>
        public void Dispose()
        {
            if (!string.IsNullOrEmpty(tempfileName))
            {
                // File.Delete does not throw when the file is already gone, so running Dispose
                // from both the finalizer and a caller does not throw here.
                File.Delete(tempfileName);
            }
        }
    }
}
