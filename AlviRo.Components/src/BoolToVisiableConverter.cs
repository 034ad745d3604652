/*
 * Maps a bool to Visible or Collapsed for bindings, and maps it back.
 */
using System;
using System.Windows.Data;

namespace AlviRo.Components
{
    public class BoolToVisiableConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool, or the cast fails.
            return (bool)value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true.
            return System.Windows.Visibility.Visible == ((System.Windows.Visibility)value);
        }

        #endregion
    }
}
