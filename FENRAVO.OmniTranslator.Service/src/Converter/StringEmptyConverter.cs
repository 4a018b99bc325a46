/*
 * Turns a bound string into display text for WPF bindings. Non-blank input passes through
 * unchanged. Null, empty or whitespace input becomes "No " plus the converter parameter, so the
 * parameter "title" gives "No title".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FENRAVO.OmniTranslator.Service.Converter
{
    public class StringEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var convertedValue = (string)value;
            if (!String.IsNullOrWhiteSpace(convertedValue))
            {
                return convertedValue;
            }
            else
            {
                var tParam = (string)parameter;
                return $"No {tParam}";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
