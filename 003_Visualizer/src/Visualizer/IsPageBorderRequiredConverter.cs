/*
 * Turns two bound booleans into one by logical OR for a multi-binding, and converting back always
 * yields two false values.
 */
using System;
using System.Windows.Data;

namespace Visualizer
{
    class IsPageBorderRequiredConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values, or a non-boolean in either of the first two slots, gives
            // false.
            if (values.Length >= 2 && values[0] is bool && values[1] is bool)
            {
                return (bool)values[0] || (bool)values[1];
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[]{false, false};
        }
    }
}
