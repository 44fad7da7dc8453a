// Stand-in for the WinRT network information API (Windows.Networking.Connectivity), which a .NET
// Framework program reaches only through the Windows SDK contracts, not to be had here. It reports
// what System.Net.NetworkInformation can tell: an internet connection profile while a network
// other than loopback is up, none otherwise, and a status change whenever a network address
// changes. The cost of a connection (metered, roaming, data limits) is not known there and is
// reported as unrestricted.
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static class NetworkInformation
    {
        static NetworkInformation()
        {
            NetworkChange.NetworkAddressChanged += (s, e) => NetworkStatusChanged?.Invoke(null);
        }

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged;

        /// <summary>Null while no network is up.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            return NetworkInterface.GetIsNetworkAvailable() ? new ConnectionProfile() : null;
        }
    }

    public class ConnectionProfile
    {
        public ConnectionCost GetConnectionCost() => new ConnectionCost();
    }

    public class ConnectionCost
    {
        public bool BackgroundDataUsageRestricted => false;
        public bool ApproachingDataLimit => false;
        public bool OverDataLimit => false;
        public bool Roaming => false;
    }
}
