using System;
using System.Windows.Data;
using Visualizer;

namespace Visualizer
{
    [ValueConversion(typeof(int), typeof(string))]
    public class ToMillimetreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Pixels at 96 per inch to millimetres at 25.4 per inch: 96 becomes 25.4 and
                // rounds to "25". A value that is not a number yields "0".
                return Math.Round(System.Convert.ToDouble(value) / 96.0 * 25.4).ToString("f0");
            }
            catch (Exception)
            {
                return "0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int result = 0;
            try
            {
                // Millimetres back to pixels: "25" becomes 94. Text that does not parse as a
                // base-10 integer becomes 0.
                result = (int)Math.Round(System.Convert.ToInt32((string)value, 10) / 25.4 * 96.0);
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
