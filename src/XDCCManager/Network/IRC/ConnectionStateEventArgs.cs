/*
 * Turns one step of a connection attempt into a user-facing text. Each public constructor fills
 * some of the server address, the IP text and the error, and passes the rest as null to the
 * private constructor. That constructor formats the state's text from them. A text without a given
 * placeholder ignores that argument, and String.Format turns a null argument into an empty
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.Net;
using XDCCManager.Model.Servers;

namespace XDCCManager.Network.IRC
{
    /// <summary>
    /// Carries one step of a connection attempt, as a text for the user, to event handlers.
    /// </summary>
    public class ConnectionStateEventArgs : EventArgs
    {
        public enum ConnectionState
        {
            Idle,
            AddressResolving,
            AddressResolutionFail,
            AddressResolved,
            ServerConnecting,
            ServerConnectFail,
            ServerConnected,
            SslNegotiating,
            SslNegotiationFailed,
            IOError,
            Disconnected,
            WaitingMotd,
            ChatRequesting,
            ChatConnecting,
            ChatAuthenticating
        }

        // {0} is the server address, {1} the IP address or addresses, {2} the error.
        private static readonly Dictionary<ConnectionState, String> texts = new Dictionary<ConnectionState, String>
        {
            { ConnectionState.Idle, "Connecting..." },
            { ConnectionState.AddressResolving, "Resolving {0}..." },
            { ConnectionState.AddressResolutionFail, "Could not resolve {0}." },
            { ConnectionState.AddressResolved, "{0} is {1}." },
            { ConnectionState.ServerConnecting, "Connecting to {0} ({1})..." },
            { ConnectionState.ServerConnectFail, "Could not connect to {0} ({1})." },
            { ConnectionState.ServerConnected, "Connected to {0} ({1})." },
            { ConnectionState.SslNegotiating, "Negotiating SSL with {0} ({1})..." },
            { ConnectionState.SslNegotiationFailed, "SSL negotiation with {0} ({1}) failed." },
            { ConnectionState.IOError, "Connection lost: {2}" },
            { ConnectionState.Disconnected, "Disconnected from the server." },
            { ConnectionState.WaitingMotd, "Registered, waiting for the message of the day..." },
            { ConnectionState.ChatRequesting, "Asking the bot for its admin chat..." },
            { ConnectionState.ChatConnecting, "Connecting to the bot's chat at {1}..." },
            { ConnectionState.ChatAuthenticating, "Sending the bot's admin password..." }
        };

        public ConnectionStateEventArgs(ConnectionState state)
            : this(state, null, null, null)
        {
        }

        public ConnectionStateEventArgs(ConnectionState state, ServerAddress address)
            : this(state, address, null, null)
        {
        }

        public ConnectionStateEventArgs(ConnectionState state, ServerAddress address, IPAddress[] ipAddresses)
            : this(state, address, String.Join<IPAddress>(", ", ipAddresses), null)
        {
        }

        /// <summary>
        /// ChatConnection passes a null address here, so {0} stays empty while {1} holds the chat's
        /// IP.
        /// </summary>
        public ConnectionStateEventArgs(ConnectionState state, ServerAddress address, IPAddress ipAddress)
            : this(state, address, ipAddress.ToString(), null)
        {
        }

        /// <summary>
        /// Only the exception's Message is kept; it fills {2}, which only the IOError text uses.
        /// </summary>
        public ConnectionStateEventArgs(ConnectionState state, Exception error)
            : this(state, null, null, error.Message)
        {
        }

        private ConnectionStateEventArgs(ConnectionState state, ServerAddress address, String ipAddresses, String error)
        {
            // Hostname and Port are joined with a colon, so a Hostname of h and Port 6667 give
            // "h:6667".
            String server = address == null ? null : address.Hostname + ":" + address.Port;
            // Every ConnectionState has an entry in texts, so this lookup finds each state.
            this.Message = String.Format(texts[state], server, ipAddresses, error);
        }

        public String Message { get; private set; }
    }
}
