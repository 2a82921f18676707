// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation: the network is Wi-Fi unless a
// test sets NetworkInterface.NetworkInterfaceType to a cellular type, another type (Unknown) or
// None (no network).
namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable
        {
            get { return NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.None; }
        }
    }

    public class NetworkInterface
    {
        private static NetworkInterfaceType networkInterfaceType = NetworkInterfaceType.Wireless80211;

        protected NetworkInterface()
        {
        }

        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return networkInterfaceType; }
            set { networkInterfaceType = value; }
        }
    }

    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma,
        Unknown
    }
}
