using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Transforms a <see cref="ObservableCollection{SeriesEntity}"/> into a boolean.
    /// Used for information regarding with assoicated <see cref="SeriesEntity"/>s availability.
    /// <remarks>
    /// If the list is null or empty, the converter returns false. Otherwise, it returns true.
    /// </remarks>
    /// </summary>
    public class SeriesEntityListToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns true if the observable collection isn't null and contains any elements, otherwise false.
        /// </summary>
        /// <param name="value">An observable collection of SeriesEntities.</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>If the collection isn't empty or null, return true, otherwise false</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var seriesEntities = value as ObservableCollection<SeriesEntity>;
            // False for null, for an empty collection, and for any value that is not an
            // ObservableCollection of SeriesEntity.
            return seriesEntities != null && seriesEntities.ToList().Any();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
