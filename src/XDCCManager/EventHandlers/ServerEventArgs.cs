using System;
using XDCCManager.Model.Servers;

namespace XDCCManager.EventHandlers {
    /// <summary>
    /// Carries the server an event is about.
    /// </summary>
    public class ServerEventArgs : EventArgs {

        public ServerEventArgs(Server server) {
            Server = server;
        }

        public Server Server { get; private set; }
    }
}
