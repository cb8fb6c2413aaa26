/*
 * Holds the sender prefix of an incoming line and splits it on demand into nick, user and host.
 * Each property searches Data again for the first '!' and '@', so nothing is cached, and a prefix
 * containing neither, such as a bare server name, gives null for all three parts.
 */
using System;
using System.Text.RegularExpressions;

// This class handles the narrowly defined sender prefix, because
// other interpretations are not at all relevant.
// For information about possible forms, see RFC 2812, section 2.3.1

namespace IRCEngine
{
    public sealed class Prefix : MarshalByRefObject
    {
        private static readonly Regex exNickUserHost = new Regex(@"^[^!@]+(![^@]+|@.*|![^@]+@.*)$", RegexOptions.Compiled);
        private static readonly Regex exHasUser = new Regex(@"^[^!@]+![^@]+(@.*)?$", RegexOptions.Compiled);
        private static readonly Regex exHasHost = new Regex(@"^[^!@]+(![^@]+)?@.*$", RegexOptions.Compiled);
    
        public Prefix(string prefix)
        {
            this.Data = prefix;
        }
        
        public string Data { get; private set; }
        public bool NickUserHost { get { return exNickUserHost.IsMatch(Data); } }
        public bool HasUser { get { return exHasUser.IsMatch(Data); } }
        public bool HasHost { get { return exHasHost.IsMatch(Data); } }

        public string User
        {
            get
            {
                string s = this.Data;
                int idPos = s.IndexOf('!');
                int hostPos = s.IndexOf('@');
        
                if (idPos == -1)
                    return null;
                // An '@' before the '!' means the '!' belongs to the host, so there is no user
                // part.
                if (hostPos != -1 && hostPos < idPos)
                    return null;
                if (hostPos == -1)
                    hostPos = s.Length;
        
                // For "n!u@h" this takes the text between the marks, "u"; without an '@' it runs
                // to the end.
                return s.Substring(idPos + 1, hostPos - idPos - 1);
            }
        }
        
        public string Host
        {
            get
            {
                string s = this.Data;
                int pos = s.IndexOf('@');
        
                if (pos == -1)
                    return null;
        
                // Everything after the first '@' is the host, including any later '!' or '@'.
                return s.Substring(pos + 1);
            }
        }
        
        public string Nick
        {
            get
            {
                string s = this.Data;
                int userPos = s.IndexOf('!');
                int hostPos = s.IndexOf('@');
                // The nick ends at whichever of '!' or '@' comes first; "n@h" and "n!u@h" both
                // give "n".
                int endpos = userPos == -1 ? hostPos : (hostPos == -1 ? userPos : Math.Min(userPos, hostPos));
                if (endpos == -1)
                    return null;
                
                return s.Substring(0, endpos);
            }
        }
    };
}
