/*
 * Decides whether the app runs on an allowed physical phone and reads the device's unique id.
 * IsAllowedDevice combines the device type with a lowercase comparison of the manufacturer against
 * a fixed list, and the two protected virtual methods let a subclass substitute either source.
 * DeviceUniqueId turns the raw id bytes into a hex string, or returns null when the property fetch
 * throws ArgumentOutOfRangeException.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Phone.Info;
    using Microsoft.Devices;

    public class DeviceStatusProvider
    {
        protected virtual string DeviceManufacturer()
        {
            return DeviceStatus.DeviceManufacturer;
        }

        protected virtual DeviceType DeviceType()
        {
            return Microsoft.Devices.Environment.DeviceType;
        }

         private IEnumerable<string> AllowedHwManufacturers()
         {
            // Lowercased so the comparison in IsAllowedDevice ignores case, e.g. a manufacturer of
            // "Nokia" matches.
            return new[] { "NOKIA" }.Select(a => a.ToLowerInvariant());
         }

         private IEnumerable<string> AllowedEmulatorManufacturers()
         {
                return new[] { "Microsoft" }.Select(a => a.ToLowerInvariant());
         }

        /// <summary>
        /// Anything other than DeviceType.Device, such as the emulator, returns false whatever the
        /// manufacturer.
        /// </summary>
        public bool IsAllowedDevice()
        {
            return this.DeviceType() == Microsoft.Devices.DeviceType.Device
                && AllowedHwManufacturers().Contains(this.DeviceManufacturer().ToLowerInvariant());
        }
        public static string DeviceUniqueId()
        {
            return DeviceExtendedProperty("DeviceUniqueId");
        }

        static string DeviceExtendedProperty(string propertyToGet)
        {
            string hardwareIdString = null;
            try
            {
                // BitConverter.ToString renders the bytes as dash-separated hex pairs, e.g.
                // "0A-1B-2C".
                hardwareIdString = BitConverter.ToString(DeviceExtendedProperties.GetValue(propertyToGet) as byte[]);
            }
            catch (ArgumentOutOfRangeException)
            {
                Logger.WriteToLogger(String.Format("Fetching device property {0} failed. Are you trying to execute this in non-Windows Phone environment?", propertyToGet));
                hardwareIdString = null;
            }

            return hardwareIdString;
        }
    }
}
