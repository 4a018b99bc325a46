/*
 * Maps a bound value to WPF visibility. Only a string with at least one non-whitespace character
 * gives Visible. Null, non-string values and blank strings give Hidden, which keeps the layout
 * space, unlike Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FENRAVO.OmniTranslator.Service.Converter
{
    public class TextVisibleConverters : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && !String.IsNullOrWhiteSpace(value as string))
            {
                return Visibility.Visible;
            }

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
