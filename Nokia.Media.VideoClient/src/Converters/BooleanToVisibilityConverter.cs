using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Transforms a boolean into a <see cref="Visibility"/>.
    /// Used for showing an element only while the flag it is bound to holds.
    /// <remarks>
    /// True gives Visible; false, null or any value that is not a boolean gives Collapsed.
    /// </remarks>
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Returns Visible if the value is true, otherwise Collapsed.
        /// </summary>
        /// <param name="value">A boolean.</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>Visible for true, otherwise Collapsed</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
