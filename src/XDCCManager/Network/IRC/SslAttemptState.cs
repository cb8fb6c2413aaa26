/*
 * Pairs a ConnectionAttemptState with an SslStream, and both properties are settable.
 */
using System.Net.Security;

namespace XDCCManager.Network.IRC {
    internal sealed class SslAttemptState {

        public ConnectionAttemptState State { get; set; }

        public SslStream Stream { get; set; }
    }
}
