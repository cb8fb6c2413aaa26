/*
 * Parses one raw IRC line into an optional Prefix, a Command and an optional Params, and formats
 * outgoing command lines. The constructor walks a single position through the line: a leading ':'
 * marks a prefix up to the first space, then the command runs to the next space, and any remaining
 * text becomes the parameters. The static Build methods all funnel into BuildLine, which joins the
 * parts and ends the line with CRLF. PRIVMSG and NOTICE texts pass through MessageConverter first.
 */
using System;
using System.Text;

namespace IRCEngine
{
    public sealed class Message : MarshalByRefObject
    {
        private static readonly String[] emptyArray = new String[0];
        
        public Message(string line)
        {
            // Original is kept even for null or empty input; Prefix, Command and Params stay null
            // whenever their part is absent.
            this.Original = line;
            int pos = 0;
            if (line == null) return;
            if (line.Length == 0) return;

            if (line[pos] == ':')
            {
                // Yup, a prefix
                int prefixEnd = line.IndexOf(' ', pos);
                // A prefix with no following space takes the rest of the line, so pos reaches the
                // end and the constructor returns with Command null.
                if (prefixEnd == -1)
                    prefixEnd = line.Length;
                // The Substring skips the ':' itself, so ":n!u@h PRIVMSG #c :hi" yields the prefix
                // "n!u@h".
                this.Prefix = new Prefix(line.Substring(pos + 1, prefixEnd - pos - 1));
                
                // Skip whitespace
                prefixEnd++;
                // Runs of several spaces are skipped, so the command starts at the first non-space
                // character.
                for (; prefixEnd < line.Length; prefixEnd++)
                    if (line[prefixEnd] != ' ')
                        break;
                pos = prefixEnd;
            }

            if (pos >= line.Length)
                return;

            // parse the command
            int cmdEnd = line.IndexOf(' ', pos);
            if (cmdEnd == -1)
                cmdEnd = line.Length;

            this.Command = new Command(line.Substring(pos, cmdEnd - pos));

            // Skip whitespace
            cmdEnd++;
            for (; cmdEnd < line.Length; cmdEnd++)
                if (line[cmdEnd] != ' ')
                    break;
            pos = cmdEnd;

            // Params is created only when text remains, and receives that rest unchanged,
            // including any ':' trailing marker.
            if (pos < line.Length)
                this.Params = new Params(line.Substring(pos));
        }

        public Prefix Prefix { get; private set; }
        public Command Command { get; private set; }
        public Params Params { get; private set; }
        public string Original { get; private set; }

        #region *** Sending message creating ***

        // * Sending outgoing messages
        private static string BuildLine(string prefix, string command, params string[] parameters)
        {
            return BuildLine(prefix, command, false, parameters);
        }

        /// <summary>
        /// Parameters are added space-separated until one contains a space; from there, " :" is
        /// written once and that parameter and all later ones are appended with no separator. With
        /// forceLastAsTrailing the last parameter always goes after the colon, even without spaces.
        /// </summary>
        private static string BuildLine(string prefix, string command, bool forceLastAsTrailing, params string[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            if (prefix != null && prefix.Length > 0)
                sb.Append(':').Append(prefix).Append(' ');
            sb.Append(command);

            int paramLength = parameters.Length;
            if (forceLastAsTrailing)
                --paramLength;

            int i;
            for (i = 0; i < paramLength; ++i)
            {
                if (parameters[i].IndexOf(' ') >= 0)
                    break;
                sb.Append(' ').Append(parameters[i]);
            }

            // Reached either because a parameter held a space or because the last one was
            // reserved; JOIN "#c" with the flag gives "JOIN :#c\r\n".
            if (i < parameters.Length)
                sb.Append(" :");
            for (; i < parameters.Length; ++i)
                sb.Append(parameters[i]);
            sb.Append("\r\n");

            return sb.ToString();
        }

        public static string BuildNickMessage(string nick)
        {
            return BuildLine(null, "NICK", nick);
        }

        public static string BuildUserMessage(string user, int mode, string realName)
        {
            // The flag puts the real name after the colon, so ("bob", 0, "Bob Smith") gives "USER
            // bob 0 * :Bob Smith\r\n".
            return BuildLine(null, "USER", true, user, mode.ToString(), "*", realName);
        }
      
        public static string BuildQuitMessage(string quitMessage)
        {
            return BuildLine(null, "QUIT", true, quitMessage);
        }

        public static string BuildJoinMessage(string channel)
        {
            return BuildLine(null, "JOIN", true, channel);
        }

        public static string BuildPartMessage(string channel)
        {
            return BuildLine(null, "PART", true, channel);
        }

        private static string BuildLowLevelMessage(string command, string chanOrUser, string text)
        {
            // The caller's CTCPEncode or CTCPTag step runs first, then LowLevelEncode on its
            // output, and the result is always sent as the trailing parameter.
            return BuildLine(null, command, true, chanOrUser, MessageConverter.LowLevelEncode(text));
        }

        public static string BuildPrivMsgMessage(string chanOrUser, string text)
        {
            return BuildLowLevelMessage("PRIVMSG", chanOrUser, MessageConverter.CTCPEncode(text));
        }

        public static string BuildNoticeMessage(string chanOrUser, string text)
        {
            return BuildLowLevelMessage("NOTICE", chanOrUser, MessageConverter.CTCPEncode(text));
        }

        public static string BuildActionMessage(string chanOrUser, string text)
        {
            // An action is sent as a CTCP request whose text starts with "ACTION ".
            return BuildCTCPRequest(chanOrUser, "ACTION " + text);
        }

        // CTCP
        public static string BuildCTCPRequest(string chanOrUser, string text)
        {
            return BuildLowLevelMessage("PRIVMSG", chanOrUser, MessageConverter.CTCPTag(text));
        }

        public static string BuildCTCPReply(string chanOrUser, string text)
        {
            return BuildLowLevelMessage("NOTICE", chanOrUser, MessageConverter.CTCPTag(text));
        }

        public static string BuildPongMessage(string param1)
        {
            // PONG does not force a trailing parameter, so a token without spaces goes out as a
            // plain middle parameter.
            return BuildLine(null, "PONG", param1);
        }

        public static string BuildPongMessage(string param1, string param2)
        {
            return BuildLine(null, "PONG", param1, param2);
        }

        #endregion
    }
}
