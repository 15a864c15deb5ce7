// Stand-in for Xam.Plugin.Connectivity, which the NuGet registry here does not serve: reads this
// machine's network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        /// <summary>
        /// True while a network interface other than loopback is up.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
            .Any(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }
}
