using System.Net;
using System.Net.Sockets;
using XDCCManager.Model.Servers;

namespace XDCCManager.Network.IRC {
    /// <summary>
    /// Where one connection attempt stands: the server address being tried, its resolved IP
    /// addresses, the one being tried, and its socket.
    /// </summary>
    internal sealed class ConnectionAttemptState {

        public int ServerAddressIndex { get; set; }

        public ServerAddress ServerAddress { get; set; }

        public int AddressIndex { get; set; }

        public IPAddress[] Addresses { get; set; }

        public Socket Socket { get; set; }
    }
}
