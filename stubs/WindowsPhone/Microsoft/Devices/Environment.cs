// Stand-in for the phone's Microsoft.Devices.Environment and DeviceType: the device here is the
// emulator.
namespace Microsoft.Devices
{
    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Emulator; }
        }
    }

    public enum DeviceType
    {
        Emulator,
        Device
    }
}
