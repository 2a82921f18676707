using System;
using System.Globalization;
using System.Windows.Data;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.Converters
{

    /// <summary>
    /// Converts the playback duration of a clip to a string.
    /// </summary>
    public class PlaybackDurationConverter : IValueConverter
    {
        public const int NumberOfMinutesInAnHour = 60;
        public const string TimeFormat = "{0:D2}:{1:D2}";

        /// <summary>
        /// Converts the playback duration of a clip to string.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Playback duration in a text format.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
 
            // Only string targets are converted; any other target type gets an empty string.
            if (targetType == typeof(String))
            {
                // The cast runs before any check, so a null value or one that is not a double
                // throws here.
                var playbackDurationInSeconds = (double)value;
                var playbackDuration = TimeSpan.FromSeconds(playbackDurationInSeconds);

                //playbackDurationInSeconds probably equal -1 if not initialized yet
                if (playbackDurationInSeconds >= 0)
                {
                    // Hours are folded into the minutes, so 3725 s gives "62:05"; days are
                    // dropped, and more than 24 hours wraps around.
                    result = String.Format(TimeFormat,
                        playbackDuration.Minutes + playbackDuration.Hours * NumberOfMinutesInAnHour,
                        playbackDuration.Seconds);
                }

                return result;
            }
            
            return string.Empty;
        }
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Not used</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
