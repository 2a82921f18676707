/*
 * Returns the phone accent brush when the bound value is a non-empty ObservableCollection of
 * SeriesEntity, and the chrome brush otherwise, including for null or any other type. The brush
 * getters are virtual, so a subclass can swap the colours while reusing the same emptiness test.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Gives background brush depending on whether an observable collection of SeriesEntities is null or empty.
    /// </summary>
    public class SeriesEntityListToBackgroundSolidColorBrushConverter : IValueConverter
    {
        public virtual object GetEnabledBrush()
        {
            // The as cast yields null if the resource is not a SolidColorBrush.
            return (Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush); 
        }

        public virtual object GetDisabledBrush()
        {
            return (Application.Current.Resources["PhoneChromeBrush"] as SolidColorBrush);  
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var seriesEntities = value as ObservableCollection<SeriesEntity>;
            if (seriesEntities == null || seriesEntities.Count == 0)
            {
                return GetDisabledBrush();    
            }
            return GetEnabledBrush();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
