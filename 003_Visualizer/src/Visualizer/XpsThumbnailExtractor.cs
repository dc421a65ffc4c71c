using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Threading;

namespace Visualizer
{
    /// <summary>
    /// Класс, предоставляющий функции для создания эскизов из файлов формата XPS.
    /// </summary>
    public static class XpsThumbnailExtractor
    {
        /// <summary>
        /// Функция предоставляет возможность создания эскиза указанного файла формата XPS с указанными размерами.
        /// </summary>
        /// <param name="xpsFileName">Имя исходного файла.</param>
        /// <param name="thumbnailFileName">Имя выходного файла эскиза.</param>
        /// <param name="width">Ширина выходного файла эскиза.</param>
        /// <param name="height">Высота выходного файла эскиза.</param>
        public static void ExtractThumbnail(string xpsFileName, string thumbnailFileName, int width, int height)
        {
            int numberOfPages = 0;
            // Paths go to the native library as UTF-8 byte arrays.
            IntPtr xpsContext = RenderLibrary.open_xps(Encoding.UTF8.GetBytes(xpsFileName), ref numberOfPages);

            // With zero pages nothing is rendered, but the document context is still closed below.
            if (numberOfPages > 0)
            {
                // получаем размеры первой страницы
                int docPageWidth = width;
                // These ref values are inputs, and open_page writes the first page's own size back
                // into them.
                int docPageHeight = height;
                IntPtr xpsPageContext = RenderLibrary.open_page(xpsContext, 0, ref docPageWidth, ref docPageHeight);

                // вычисляем коэффициент масштабирования
                double scale = 1;
                // The scale only shrinks, capped at 1; a zero width or height leaves that side
                // unconstrained. Page 800x1000 with a 200x200 box gives 0.2, so the output is
                // 160x200.
                if (width != 0)
                    scale = Math.Min(scale, (double) width / docPageWidth);
                if (height != 0)
                    scale = Math.Min(scale, (double) height / docPageHeight);

                int pageWidth = (int)(docPageWidth * scale);
                int pageHeight = (int)(docPageHeight * scale);

                RenderLibrary.render_to_file(xpsPageContext, pageWidth, pageHeight, 0, 0, pageWidth, pageHeight, Encoding.UTF8.GetBytes(thumbnailFileName));

                RenderLibrary.close_page(xpsPageContext);
            }

            RenderLibrary.close_xps(xpsContext);

            // Forced collection after the native render.
            GC.Collect(); // почистим мусор памяти для предотвращения утечек памяти
        }

        public static void GenerateThumbnailToFile(string xpsFileName, string thumbnailFileName, int width, int height)
        {
            TilesManager tilesManager = new TilesManager();

            // A ThreadAbortException is caught so the abort does not surface from here; the
            // runtime rethrows it after the catch, and the finally still disposes.
            try
            {
                tilesManager.Init(xpsFileName, false);
                tilesManager.LoadPage(0);
                tilesManager.RenderToFile(0, 0, 0, width, height, 0,  thumbnailFileName);
            }
            catch (ThreadAbortException)
            { 
            }
            finally
            {
                tilesManager.Dispose();
            }
        }
    }
}
