/*
 * Decides whether a TCP port can be opened by checking its numeric range and then the machine's
 * active TCP listeners.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace MELDADEX.Framework.Helpers
{
    public static class PortHelper
    {
        public static IPEndPoint[] GetAllTcpConnections()
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            return ipGlobalProperties.GetActiveTcpListeners();
        }


        /// <summary>
        /// Port 0 counts as unavailable; only listening endpoints are compared, so outgoing
        /// connections on the port do not matter.
        /// </summary>
        public static bool CheckAvailablePort(int port)
        {
            // Check port is legal. 0 ~ 65535
            if (port <= 0 || port > ushort.MaxValue)
                return false;

            // First check is port already in use by process.
            return GetAllTcpConnections().All(o => o.Port != port);
        }

    }
}
