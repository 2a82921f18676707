using System.Windows;
using System.Windows.Media;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Gives foreground brush depending on whether an observable collection of SeriesEntities is null or empty.
    /// </summary>
    public class SeriesEntityListToForegroundSolidColorBrushConverter : SeriesEntityListToBackgroundSolidColorBrushConverter
    {
        public override object GetEnabledBrush()
        {
            // A new white brush is created on every call, independent of the phone theme.
            return new SolidColorBrush(Colors.White);   
        }

        public override object GetDisabledBrush()
        {
            return (Application.Current.Resources["PhoneDisabledBrush"] as SolidColorBrush);  
        }
    }
}
