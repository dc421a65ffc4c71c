/*
 * Opens an XPS document through the native RenderLibrary, keeps one native handle per opened page,
 * and renders rectangles of a scaled page into frozen WPF bitmaps or into files. Init opens the
 * document and sizes the page table; LoadPage fills one entry on demand; GetTile and RenderToFile
 * reopen the document from the stored file name when the handle has been cleared. Every native
 * call in the class runs under the one locker object. Dispose closes the pages and the document
 * and, if requested at Init, hands the file to TempFileCleaner; the file name stays set, so later
 * calls can reopen it.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows;
using Visualizer.Properties;
using System.IO;

namespace Visualizer
{
    /// <summary>
    /// Предоставляет возможность работы с XPS страницами
    /// </summary>
    class TilesManager : IDisposable
    {
        /// <summary>
        /// Содержит сведения об отдельной странице в XPS документе
        /// </summary>
        private class XpsPage
        {
            /// <summary>
            /// Указатель на документ страницы
            /// </summary>
            public IntPtr PageHandle;

            /// <summary>
            /// Ширина страницы
            /// </summary>
            public int Width;

            /// <summary>
            /// Высота страницы
            /// </summary>
            public int Height;

            /// <summary>
            /// Создает новый экземпляр
            /// </summary>
            public XpsPage()
            {
                Width = 0;
                Height = 0;
            }
        }

        /// <summary>
        /// Serializes the RenderLibrary calls of this instance, so calls from several threads do
        /// not overlap inside the native renderer.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// IntPtr.Zero means not open, which makes LoadPage and LoadIfNeeded call Init again with
        /// Filename.
        /// </summary>
        private IntPtr xpsDocHandle;
        /// <summary>
        /// One slot per page, sized at Init; a slot stays null until LoadPage opens that page.
        /// </summary>
        private XpsPage[] pages;
        private string Filename;
        /// <summary>
        /// Set only through Init, where a null argument keeps the current value, which starts as
        /// false.
        /// </summary>
        private bool needDeleteFile;

        /// <summary>
        /// Открывает XPS файл и получает дескриптор к нему
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <param name="needDeleteFile">Нужно ли удалять файл по завершении работы</param>
        /// <returns>Удалось ли открыть документ</returns>
        public bool Init(string filename, bool? needDeleteFile = null)
        {
            // A missing file returns false without changing any state.
            if (!System.IO.File.Exists(filename))
                return false;

            int nPages = 0;
            this.Filename = filename;
            this.needDeleteFile = needDeleteFile ?? this.needDeleteFile;
            // Pinned 256-byte buffer into which the native open writes an error message; it is
            // decoded as UTF-8 with the trailing NUL bytes trimmed.
            byte[] buffer = new byte[256];
            GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                lock (locker)
                {
                    byte[] pfilename = Encoding.UTF8.GetBytes(filename);
                    // Besides the handle, the native call reports the page count through nPages.
                    xpsDocHandle = RenderLibrary.open_xps2(pfilename, ref nPages, pinnedBuffer.AddrOfPinnedObject(), buffer.Length);
                }
                if (xpsDocHandle == IntPtr.Zero)
                    throw new Exception("Error in Render.open_xps2: " + Encoding.UTF8.GetString(buffer).TrimEnd('\0'));

                pages = new XpsPage[nPages];

                return true;
            }
            finally
            {
                // Unpinned on every path, including the throw above, so the buffer does not stay
                // fixed in memory.
                pinnedBuffer.Free();
            }
        }

        /// <summary>
        /// Открывает указанную страницу в ранее открытом XPS документе
        /// </summary>
        /// <param name="pageNum">Номер страницы в документе</param>
        public void LoadPage(int pageNum)
        {
            // If the document was closed, for example by Dispose, it is reopened from the stored
            // name; with no name or a failed reopen the call does nothing.
            if (xpsDocHandle == IntPtr.Zero)
                if (Filename == null || !Init(Filename, null))
                    return;
            // Page numbers are zero-based: a 3-page document accepts 0 to 2, and 3 throws.
            if (pageNum >= pages.Length)
                throw new ArgumentOutOfRangeException();

            // An already opened page is kept, so repeated calls for it cost nothing.
            if (pages[pageNum] == null)
            {
                XpsPage page = new XpsPage();
                byte[] buffer = new byte[256];
                GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    lock (locker)
                    {
                        // The native call fills Width and Height with the page size, which GetTile
                        // and RenderToFile later multiply by the scale.
                        page.PageHandle = RenderLibrary.open_page2(xpsDocHandle, pageNum, ref page.Width, ref page.Height, pinnedBuffer.AddrOfPinnedObject(), buffer.Length);
                    }
                    if (page.PageHandle == IntPtr.Zero)
                        throw new Exception("Error in Render.open_page2: " + Encoding.UTF8.GetString(buffer).TrimEnd('\0'));
                    // Stored only after a non-zero handle, so a failed open leaves the slot null
                    // and the next call tries again.
                    pages[pageNum] = page;
                }
                finally
                {
                    pinnedBuffer.Free();
                }
            }
        }

        /// <summary>
        /// Получает одну плитку из указанной страницы
        /// </summary>
        /// <param name="pageNum">Номер страницы</param>
        /// <param name="top">Верхняя координата плитки</param>
        /// <param name="left">Левая координата плитки</param>
        /// <param name="width">Ширина плитки</param>
        /// <param name="height">Высота плитки</param>
        /// <param name="scale">Масштаб страницы</param>
        /// <returns>Изображение плитки</returns>
        public BitmapSource GetTile(int pageNum, int top, int left, int width, int height, double scale)
        {
            // Reopens the document if its handle was cleared; false means the reopen failed.
            if (!LoadIfNeeded(pageNum))
                return null;

            try
            {
                XpsPage page = pages[pageNum];
                // Four bytes per pixel for Pbgra32: a 256 by 256 tile needs 262144 bytes, and each
                // row is 4 * width = 1024 bytes, the stride passed below.
                byte[] buffer = new byte[width * height * 4];
                GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                byte[] errorBuffer = new byte[256];
                GCHandle pinnedErrorBuffer = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
                try
                {
                    lock (locker)
                    {
                        // The renderer gets the whole page size at this scale plus the tile
                        // rectangle inside it: an 800-pixel-wide page at scale 1.5 is laid out
                        // 1200 wide, truncated toward zero, and left and top pick the tile within
                        // that.
                        RenderLibrary.render_to_buffer2(page.PageHandle,
                            (int)(page.Width * scale), (int)(page.Height * scale),
                            left, top, width, height, pinnedBuffer.AddrOfPinnedObject(),
                            pinnedErrorBuffer.AddrOfPinnedObject(), errorBuffer.Length);
                    }
                    var source = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null, buffer, 4 * width);
                    // Freezing makes the bitmap read-only, which lets WPF use it on threads other
                    // than the one that created it.
                    source.Freeze();
                    return source;
                }
                finally
                {
                    pinnedBuffer.Free();
                    pinnedErrorBuffer.Free();
                }
            }
            catch (Exception ex)
            {
                // Any exception in this method is shown to the user and turned into a null result.
                Dialog.ShowMessage(ex);
                return null;
            }
        }

        /// <summary>
        /// Renders a rectangle of one page straight to a file with the same scale and offset rules
        /// as GetTile; unlike GetTile, exceptions here are not caught and reach the caller.
        /// </summary>
        public void RenderToFile(int pageNum, int top, int left, int width, int height, double scale, string filename)
        {
            if (!LoadIfNeeded(pageNum))
                return;

            var page = pages[pageNum];
            // A scale of exactly 0 means fit: for a 400 by 300 target and an 800 by 500 page the
            // factors are 0.5 and 0.6, and the smaller, 0.5, keeps the whole page inside.
            if (scale == 0.0)
                scale = Math.Min((double)width / page.Width, (double)height / page.Height);
            byte[] errorBuffer = new byte[256];
            GCHandle pinnedErrorBuffer = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            try
            {
                lock (locker)
                {
                    // The file name reaches native code as UTF-8 bytes.
                    byte[] pfilename = Encoding.UTF8.GetBytes(filename);
                    RenderLibrary.render_to_file2(page.PageHandle,
                        (int)(page.Width * scale), (int)(page.Height * scale),
                        left, top, width, height, pfilename,
                        pinnedErrorBuffer.AddrOfPinnedObject(), errorBuffer.Length);
                }
            }
            finally
            {
                pinnedErrorBuffer.Free();
            }
        }

        /// <summary>
        /// Освобождает Xps документ и все связанные с ним объекты
        /// </summary>
        public void Dispose()
        {
            // Освобождение объектов страниц
            if (pages == null)
                return;
            // Pages are closed before the document handle, and each slot is cleared so a second
            // Dispose does not close a page again.
            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i] != null)
                {
                    lock (locker)
                    {
                        RenderLibrary.close_page(pages[i].PageHandle);
                    }
                    pages[i] = null;
                }
            }
            // Освобождение дескриптора документа
            try
            {
                // A failure while closing the document is written to the trace output instead of
                // being thrown.
                if (xpsDocHandle != IntPtr.Zero)
                {
                    lock (locker)
                    {
                        RenderLibrary.close_xps(xpsDocHandle);
                    }
                    xpsDocHandle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex + " xpsDocHandle = " + xpsDocHandle);
            }
            finally
            {
                // Runs even when closing failed. Attributes are reset to Normal, clearing
                // read-only, and the file is queued with TempFileCleaner rather than deleted at
                // once.
                if (needDeleteFile && System.IO.File.Exists(Filename))
                {
                    System.IO.File.SetAttributes(Filename, System.IO.FileAttributes.Normal);
                    TempFileCleaner.ScheduleDeletion(Filename);
                }
            }
        }

        /// <summary>
        /// Returns true when the document is open; if it was closed it is reopened and the
        /// requested page loaded, and false comes back when Init fails. When the document is
        /// already open the page is not loaded here, so it must have been opened by LoadPage
        /// before. Throws when no file name was ever set.
        /// </summary>
        private bool LoadIfNeeded(int pageNum)
        {
            if (xpsDocHandle == IntPtr.Zero)
                if (Filename != null)
                {
                    if (Init(Filename, null))
                    {
                        LoadPage(pageNum);
                    }
                    else
                        return false;
                }
                else
                    throw new Exception(Resources.NotInitialized);
            return true;
        }
    }
}
