using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Telerik.JustTrace.Api.Session.Controller
{
    /// <summary>
    /// Network helper methods
    /// </summary>
    public static class NetworkHelper
    {
        #region Members

        /// <summary>
        /// HTTP default port
        /// </summary>
        public static int HttpDefaultPort = 80;

        /// <summary>
        /// HTTPS default port
        /// </summary>
        public static int HttpsDefaultPort = 443;

        #endregion

        /// <summary>
        /// Obtains a guid and returns a valid URI with it
        /// </summary>
        public static string GetAvailableEndPoint()
        {
            // A fresh GUID makes each pipe name unique, so concurrent sessions do not collide.
            var guid = Guid.NewGuid();
            return CreateEndPoint(guid);
        }

        /// <summary>
        /// Creates an end point containing the specified guid
        /// </summary>
        public static string CreateEndPoint(Guid guid)
        {
            return string.Format("net.pipe://localhost/JustTrace/{0}", guid.ToString());
        }

        /// <summary>
        /// Gets a valid uri with an endpoint of a specific scheme
        /// </summary>
        /// <param name="scheme">Transport scheme</param>
        /// <param name="usePort">Whether to use port</param>
        /// <param name="domain">the domain (localhost|IP address)</param>
        /// <returns>Valid endpoint</returns>
        public static string GetAvailableEndPoint(TransportScheme scheme, bool usePort = false, string domain = null)
        {
            // Get the transport scheme name
            string transport = null;
            switch (scheme)
            {
                case TransportScheme.Http:
                    transport = "http";
                    break;
                case TransportScheme.Ipc:
                    transport = "net.pipe";
                    break;
                case TransportScheme.Tcp:
                    transport = "net.tcp";
                    break;
                case TransportScheme.Msmq:
                    transport = "net.msmq";
                    break;
                default:
                    throw new ArgumentException("Transport scheme not supported");
            }

            return string.Format(
                "{0}://{1}{2}/JustTrace/{3}",
                transport,
                domain ?? "localhost",
                usePort ? ":" + GetAvailablePortNumber().ToString() : string.Empty,
                Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Gets a free port number
        /// </summary>
        public static int GetAvailablePortNumber()
        {
            int availablePortNumber = 0;
            TcpListener listener = null;
            try
            {
                // Port 0 lets the OS pick a free port. The first address returned for localhost
                // may be IPv6 or IPv4.
                listener = new TcpListener(Dns.GetHostEntry("localhost").AddressList[0], 0);
                listener.Start();
                availablePortNumber = ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                if (listener != null)
                {
                    // The listener is stopped right away, so the port is only known to be free at
                    // this moment. Another process may take it before it is used.
                    listener.Stop();
                }
            }
            return availablePortNumber;
        }

        /// <summary>
        /// Determines if the port is available
        /// </summary>
        /// <param name="port">Port to test</param>
        /// <returns>Is port available</returns>
        public static bool IsPortAvailable(int port)
        {
            IPEndPoint[] listeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            // Only active TCP listeners are checked. A port that is merely connected, or used by
            // UDP, still counts as available.
            return listeners == null ||
                !(from ep
                    in listeners
                  where ep.Port == port
                  select ep).Any();
        }

        /// <summary>
        /// Gets default network port by URI scheme
        /// </summary>
        public static int? GetDefaultPort(string scheme)
        {
            // Matching ignores case. A null scheme throws, and any scheme other than http or https
            // gives null.
            switch (scheme.ToLowerInvariant())
            {
                case "http":
                    return HttpDefaultPort;
                case "https":
                    return HttpsDefaultPort;
            }

            return null;
        }
    }
}
