// Stand-in for Microsoft.Phone.Net.NetworkInformation: the phone is on Wi-Fi with the network up.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }

    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable
        {
            // Always true here; the phone reports whether a network is up.
            get { return true; }
        }
    }

    public class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}
