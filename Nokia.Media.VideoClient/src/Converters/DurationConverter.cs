using System;
using System.Globalization;
using System.Windows.Data;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Converts the clip's duration in to readable duration in minutes.
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        /// <summary>
        /// Converts a duration in seconds to string format.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Duration in whole minutes converted to string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or an invalid value gives an empty string.
            string result = string.Empty;
            try
            {
                if (value != null)
                {
                    // The value is taken as seconds and rounded up to whole minutes, so 61 s gives
                    // 2 minutes and 0 s gives 0 minutes.
                    var durationInMinutes = (double)value / 60.0;
                    var durationInMinutesCeiling = (int)Math.Ceiling(durationInMinutes);
                    // Only exactly one minute uses the singular resource; every other count,
                    // including zero, goes through the plural format string.
                    if (durationInMinutesCeiling == 1)
                    {
                        result = ClientResources.GeneralOneMinute;
                    }
                    else
                    {
                        result = String.Format(ClientResources.GeneralMinutesInclusion, durationInMinutesCeiling);
                    }                    
                }
            }
            catch (InvalidCastException)
            {
                Logger.WriteToLogger("DurationConverter: An attempt to convert value of invalid cast type " + value.GetType());
            }
            return result;
        }
        
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Not used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
