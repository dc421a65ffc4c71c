/*
 * Binding converter that turns a one-based page number into an anonymous object holding that
 * page's width and height, the number itself and whether the document has more than one page. It
 * reads the page through the DocumentViewerEx passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Visualizer
{
    /// <summary>
    /// Класс для конвертации номера страницы в размер страницы
    /// </summary>
    [ValueConversion(typeof(int), typeof(Size))]
    public class PageNumberToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (parameter == null)
                {
                    // Without a viewer no page can be looked up, so 0 is returned.
                    return 0;
                }

                var pageNumber = (int)value;
                var viewer = parameter as DocumentViewerEx;

                // GetPage is zero-based, hence pageNumber - 1: page 1 reads index 0.
                var documentPageSize = viewer.Document.DocumentPaginator.GetPage(pageNumber - 1).Size;
                return new
                       {
                           pageWidth = documentPageSize.Width,
                           pageHeight = documentPageSize.Height,
                           pageNumber = pageNumber,
                           isMoreThanOnePage = viewer.Document.DocumentPaginator.PageCount > 1
                       };
            }
            catch (Exception)
            {
                // Any failure, such as a value that isn't an int, yields null.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
