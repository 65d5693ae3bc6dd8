// STAND-IN (see NetPipeOverTcpBinding.cs): the table from net.pipe addresses to loopback ports,
// one file an address in {temp}/netpipe-map/, so that other processes find the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace NetPipeStandIn
{
    internal static class PortMap
    {
        private static readonly Dictionary<string, KeyValuePair<int, int>> Local = new Dictionary<string, KeyValuePair<int, int>>();

        private static string Folder
        {
            get { return Path.Combine(Path.GetTempPath(), "netpipe-map"); }
        }

        private static string Key(Uri uri)
        {
            return (uri.Host + uri.AbsolutePath).TrimEnd('/').ToLowerInvariant();
        }

        private static string FileOf(string key)
        {
            return Path.Combine(Folder, Uri.EscapeDataString(key));
        }

        private static Uri TcpUri(Uri pipeUri, int port)
        {
            return new Uri(string.Format("net.tcp://localhost:{0}{1}", port, pipeUri.AbsolutePath));
        }

        /// <summary>
        /// Gives the loopback address for a listener of this net.pipe address; listeners of the same
        /// address in this process share one port.
        /// </summary>
        public static Uri Register(Uri pipeUri)
        {
            var key = Key(pipeUri);
            lock (Local)
            {
                KeyValuePair<int, int> entry;
                int port;
                if (Local.TryGetValue(key, out entry))
                {
                    port = entry.Key;
                    Local[key] = new KeyValuePair<int, int>(port, entry.Value + 1);
                }
                else
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    Directory.CreateDirectory(Folder);
                    File.WriteAllText(FileOf(key), port.ToString());
                    Local[key] = new KeyValuePair<int, int>(port, 1);
                }

                return TcpUri(pipeUri, port);
            }
        }

        public static void Release(Uri pipeUri)
        {
            var key = Key(pipeUri);
            lock (Local)
            {
                KeyValuePair<int, int> entry;
                if (!Local.TryGetValue(key, out entry))
                {
                    return;
                }

                if (entry.Value > 1)
                {
                    Local[key] = new KeyValuePair<int, int>(entry.Key, entry.Value - 1);
                    return;
                }

                Local.Remove(key);
                // The map file is deleted only here, so if a process ends without closing its
                // listener the file stays and clients resolve to a port with nothing behind it,
                // whereas a named pipe goes away with the process that owns it.
                File.Delete(FileOf(key));
            }
        }

        /// <summary>
        /// The loopback address of the listener for this net.pipe address.
        /// </summary>
        public static Uri Resolve(Uri pipeUri)
        {
            var file = FileOf(Key(pipeUri));
            int port;
            if (!File.Exists(file) || !int.TryParse(File.ReadAllText(file), out port))
            {
                throw new EndpointNotFoundException(string.Format("There was no endpoint listening at {0}.", pipeUri));
            }

            return TcpUri(pipeUri, port);
        }
    }
}
