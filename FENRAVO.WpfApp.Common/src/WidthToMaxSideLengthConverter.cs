/*
 * One-way binding converter that keeps a width value from going below 60.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// 将宽度转换为边长，最小为60.
    /// </summary>
    internal class WidthToMaxSideLengthConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // Any value that is not a double, including null, gives null.
            if (value is Double) {
                var actualWidth = (Double) value;

                // The result is a double in every case: 45 gives 60.0, 60 gives 60.0 and 120 gives
                // 120.
                return actualWidth <= 60 ? 60: actualWidth;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the forward conversion is supported.
            throw new NotSupportedException();
        }
    }
}
