using System.Text.RegularExpressions;

namespace XDCCManager.Network.IRC {
    /// <summary>
    /// The lines of the bot's reply to XDL over the chat, matched once formatting codes are
    /// removed.
    /// </summary>
    public static class ChatMessages {

        /// <summary>
        /// The first line, such as "** 2 packs **  1 of 1 slot open, Record: 0.0KB/s".
        /// </summary>
        public static readonly Regex ResponseOfferedFilesStart = new Regex(@"^\*\* \d+ packs? \*\*", RegexOptions.Compiled);

        /// <summary>
        /// One pack, such as "#2  12x [ 20K] second.zip": its number, gets, size with an optional
        /// K, M or G suffix ("&lt;1K" reads as 1K), and name.
        /// </summary>
        public static readonly Regex ResponseOfferedFilesPack = new Regex(@"^#(?<number>\d+)\s+(?<gets>\d+)x\s+\[\s*<?(?<size>[\d.]+[KMG]?)\]\s+(?<name>.*?)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// The note of the pack on the line above, such as " ^- hello note".
        /// </summary>
        public static readonly Regex ResponseOfferedFilesNote = new Regex(@"^\s*\^-\s*(?<note>.*?)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// The last line, such as "Total Offered: 1.5 MB  Total Transferred: 0.00 KB".
        /// </summary>
        public static readonly Regex ResponseOfferedFilesEnd = new Regex(@"^Total Offered:", RegexOptions.Compiled);
    }
}
