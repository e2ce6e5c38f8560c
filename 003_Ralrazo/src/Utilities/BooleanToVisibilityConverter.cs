using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralrazo.Utilities
{
    /// <summary>
    /// Shows an element while the flag it is bound to is true, such as a search's "no results" text.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
