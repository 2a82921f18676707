using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// DatetimeConverter that will convert a <see cref="DateTime"></see> into a <see cref="String"></see>
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a DateTime value to a String.
        /// </summary>
        /// <param name="value">Date time that will be converted to string. This is the object produced by the binding source.</param>
        /// <param name="targetType">The type to convert to. (Must be string)</param>
        /// <param name="parameter">The format based on <see cref="DateTime.ToString(String, IFormatProvider)"></see>.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Returns a string that represents DateTime value in a format from <see cref="parameter"></see></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String sResult = string.Empty;
            try
            {
                // With no parameter the general short date and time format "g" is used.
                if (parameter == null)
                {
                    parameter = "g";
                }

                if (value != null)
                {
                    var date = ((DateTime)value);
                    var displayFormat = (String)parameter;
                    // Formatting uses the current UI culture instead of the culture argument
                    // passed in by the binding.
                    sResult = date.ToString(displayFormat, Thread.CurrentThread.CurrentUICulture);
                }
            }
            catch (InvalidCastException)
            {
                // Either the value or the parameter can cause the cast failure, so both types are
                // checked and logged; an empty string is returned in either case.
                if (value.GetType() != typeof(DateTime))
                {
                    Logger.WriteToLogger("DateTimeConverter: An attempt to convert value of invalid cast type " + value.GetType());	
                }
                if (parameter.GetType() != typeof(String))
                {
                    Logger.WriteToLogger("DateTimeConverter: An attempt to convert using parameter of invalid cast type " + parameter.GetType());
                }
            }
            return sResult;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>Not used.</returns>
        /// <exception cref="NotImplementedException"></exception>

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}   
