using System;

namespace XDCCManager.Network.IRC
{
    /// <summary>
    /// Carries a message received from the IRC server to event handlers.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IRCEngine.Message message)
        {
            this.Message = message;
        }

        public IRCEngine.Message Message { get; private set; }
    }

    /// <summary>
    /// Carries one line received over the bot's chat to event handlers.
    /// </summary>
    public class LineEventArgs : EventArgs
    {
        public LineEventArgs(String line)
        {
            this.Line = line;
        }

        public String Line { get; private set; }
    }
}
