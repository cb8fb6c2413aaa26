using System;
using System.Text;

namespace XDCCManager.Network.IRC {
    /// <summary>
    /// Gathers the bytes of a stream and cuts them into lines ending with LF or CR LF. The buffer
    /// starts at the given capacity and grows to hold a longer unfinished line.
    /// </summary>
    public sealed class LineTokenizer {

        private byte[] buffer;

        private int length;

        public LineTokenizer(int capacity) {
            buffer = new byte[capacity];
        }

        public void Append(byte[] data, int count) {
            if (length + count > buffer.Length) {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, length + count));
            }
            Buffer.BlockCopy(data, 0, buffer, length, count);
            length += count;
        }

        /// <summary>
        /// The next whole line without its CR LF or LF, or null while no line is complete.
        /// </summary>
        public string GetLine(Encoding encoding) {
            int end = Array.IndexOf(buffer, (byte)'\n', 0, length);
            if (end == -1) return null;

            string line = encoding.GetString(buffer, 0, end > 0 && buffer[end - 1] == '\r' ? end - 1 : end);
            length -= end + 1;
            Buffer.BlockCopy(buffer, end + 1, buffer, 0, length);
            return line;
        }

        /// <summary>
        /// Drops the bytes of an unfinished line.
        /// </summary>
        public void Clear() {
            length = 0;
        }
    }
}
