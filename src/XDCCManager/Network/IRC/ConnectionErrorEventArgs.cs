/*
 * Event data carrying a connection error's message text, which only the constructor sets.
 */
using System;
using System.Net.Sockets;

namespace XDCCManager.Network.IRC
{
    public class ConnectionErrorEventArgs : EventArgs
    {
        public ConnectionErrorEventArgs(String message)
        {
            this.Message = message;
        }

        public String Message { get; private set; }
    }
}
