// Stand-in for the phone's Microsoft.Phone.Info.DeviceStatus and DeviceExtendedProperties. The
// device here is the emulator, made by Microsoft, and it has no extended properties.
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            get { return "Microsoft"; }
        }
    }

    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            throw new ArgumentOutOfRangeException("propertyName", propertyName, "The stand-in device has no extended properties.");
        }
    }
}
