/*
 * Turns an expiration DateTime into a localized label. Less than a minute left gives the expired
 * label. Otherwise it gives the expires-in label, filled with the largest nonzero unit among days,
 * hours and minutes, with singular strings for exactly one. Null gives an empty string, and a
 * non-DateTime value is logged and also gives an empty string.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.Converters
{
    /// <summary>
    /// Lifetime converter. Displays a remaining lifespan for given expiration date.
    /// </summary>
    public class LifetimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;

            if (value == null)
            {
                return result;
            }

            try
            {
                var expirationTime = (DateTime)value;

                // DateTime.Subtract ignores Kind, so the span is right only when the expiration
                // time is expressed in UTC.
                var remainingUptimeSpan = expirationTime.Subtract(DateTime.UtcNow);

                // Past expiration times give negative spans and also land here.
                if (remainingUptimeSpan.TotalMinutes < 1)
                {
                    result = ClientResources.GeneralExpiredLabel;
                }
                else
                {
                    string value2;
                    // Lower units are dropped. For example, 1 day 5 hours shows the one-day
                    // string, and 0 days 3 hours 40 minutes shows 3 hours.
                    if (remainingUptimeSpan.Days > 0)
                    {
                        value2 = remainingUptimeSpan.Days == 1 ? ClientResources.GeneralOneDay : string.Format(ClientResources.GeneralDaysInclusion, remainingUptimeSpan.Days);
                    }
                    else if (remainingUptimeSpan.Hours > 0)
                    {
                        value2 = remainingUptimeSpan.Hours == 1 ? ClientResources.GeneralOneHour : string.Format(ClientResources.GeneralHoursInclusion, remainingUptimeSpan.Hours);
                    }
                    else
                    {
                        // Reached only with no whole days or hours and at least one whole minute
                        // left, so Minutes is between 1 and 59.
                        value2 = remainingUptimeSpan.Minutes == 1 ? ClientResources.GeneralOneMinute : string.Format(ClientResources.GeneralMinutesInclusion, remainingUptimeSpan.Minutes);
                    }

                    result = string.Format(ClientResources.GeneralExpiresInLabel, value2);
                }

            }
            catch (InvalidCastException)
            {
                    Logger.WriteToLogger("LifetimeConverter: An attempt to convert value of invalid cast type " + value.GetType());
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
