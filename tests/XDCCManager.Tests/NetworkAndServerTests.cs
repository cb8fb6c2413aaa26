/*
 * Checks four pieces of the model and network code: the server list's XML round trip,
 * LineTokenizer reassembling lines from arbitrary reads, the ChatMessages regexes against a bot's
 * pack list reply, and the text that ConnectionStateEventArgs produces.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using XDCCManager.Attributes;
using XDCCManager.Model;
using XDCCManager.Model.Servers;
using XDCCManager.Network.IRC;
using Xunit;

namespace XDCCManager.Tests
{
    public class NetworkAndServerTests
    {
        [Fact]
        public void ServerListSurvivesAnXmlRoundTrip()
        {
            var saved = new ServerContext();
            var server = new Server { Name = "home", Nick = "manager", BotName = "bot", Password = "secret" };
            server.Addresses.Add(new ServerAddress { Hostname = "irc.example", Port = 6697, Ssl = true });
            server.Addresses.Add(new ServerAddress { Hostname = "localhost" });
            saved.Servers.Add(server);
            saved.CurrentServer = server;

            var serializer = new XmlSerializer(typeof(ServerContext));
            var stream = new MemoryStream();
            serializer.Serialize(stream, saved);
            // The stream must be rewound before Deserialize, which would otherwise start reading
            // at the end of what was written.
            stream.Position = 0;
            var loaded = (ServerContext)serializer.Deserialize(stream);

            var copy = Assert.Single(loaded.Servers);
            Assert.Equal(new[] { "home", "manager", "bot", "secret" }, new[] { copy.Name, copy.Nick, copy.BotName, copy.Password });
            // The second address sets neither Port nor Ssl, so it comes back with the defaults
            // 6667 and False.
            Assert.Equal(new[] { "irc.example:6697:True", "localhost:6667:False" },
                copy.Addresses.Select(a => a.Hostname + ":" + a.Port + ":" + a.Ssl));
            // CurrentServer is not carried through the XML, so it reads back null even though it
            // was set.
            Assert.Null(loaded.CurrentServer);
            Assert.False(string.IsNullOrEmpty(typeof(ServerContext).GetCustomAttribute<StorageFileAttribute>().FileName));
        }

        [Fact]
        public void LineTokenizerJoinsReadsThatSplitLines()
        {
            // A line longer than the 8 given to the constructor is still returned whole once its
            // end arrives. Both CR LF and a bare LF end a line, and neither is kept in the result.
            var tokenizer = new LineTokenizer(8);
            byte[] first = Encoding.ASCII.GetBytes("PING :a\r\nPRIVMSG me :a longer line than the capacity");
            byte[] second = Encoding.ASCII.GetBytes("\nXDL\nhalf");

            tokenizer.Append(first, first.Length);
            Assert.Equal("PING :a", tokenizer.GetLine(Encoding.ASCII));
            // GetLine returns null while no complete line is buffered, so the unfinished PRIVMSG
            // waits for the next Append.
            Assert.Null(tokenizer.GetLine(Encoding.ASCII));
            tokenizer.Append(second, second.Length);
            Assert.Equal("PRIVMSG me :a longer line than the capacity", tokenizer.GetLine(Encoding.ASCII));
            Assert.Equal("XDL", tokenizer.GetLine(Encoding.ASCII));
            Assert.Null(tokenizer.GetLine(Encoding.ASCII));

            // Clear drops the buffered half line, so the lone LF that follows yields an empty
            // string.
            tokenizer.Clear();
            tokenizer.Append(new[] { (byte)'\n' }, 1);
            Assert.Equal("", tokenizer.GetLine(Encoding.ASCII));
        }

        [Fact]
        public void ChatMessagesMatchTheBotsListReply()
        {
            Assert.Matches(ChatMessages.ResponseOfferedFilesStart, "** 2 packs **  1 of 1 slot open, Record: 0.0KB/s");
            Assert.Matches(ChatMessages.ResponseOfferedFilesEnd, "Total Offered: 1.5 MB  Total Transferred: 0.00 KB");
            // The pack pattern rejects the header line, which lets the start, the entries and the
            // end of the list be told apart.
            Assert.DoesNotMatch(ChatMessages.ResponseOfferedFilesPack, "** 2 packs **  1 of 1 slot open, Record: 0.0KB/s");

            var first = ChatMessages.ResponseOfferedFilesPack.Match("#1   0x [1.5M] first file.txt");
            var second = ChatMessages.ResponseOfferedFilesPack.Match("#2  12x [ 20K] second.zip");
            // The named groups number, gets, size and name carry each field; the size group leaves
            // out the padding space inside the brackets.
            Assert.Equal(new[] { "1", "0", "1.5M", "first file.txt" }, new[] { "number", "gets", "size", "name" }.Select(name => first.Groups[name].Value));
            Assert.Equal(new[] { "2", "12", "20K", "second.zip" }, new[] { "number", "gets", "size", "name" }.Select(name => second.Groups[name].Value));

            Assert.Equal("hello note", ChatMessages.ResponseOfferedFilesNote.Match(" ^- hello note").Groups["note"].Value);
            // Note lines starting with ^- and pack lines starting with # each match only their own
            // pattern.
            Assert.DoesNotMatch(ChatMessages.ResponseOfferedFilesNote, "#2  0x [  3K] beta file.bin");
            Assert.DoesNotMatch(ChatMessages.ResponseOfferedFilesPack, " ^- hello note");
        }

        [Fact]
        public void ConnectionStatesReadAsText()
        {
            var address = new ServerAddress { Hostname = "irc.example" };
            // Message shows host:port, here with the default port 6667. For IOError it appends the
            // exception text instead.
            Assert.Equal("Resolving irc.example:6667...",
                new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.AddressResolving, address).Message);
            Assert.Equal("Connection lost: broken",
                new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.IOError, new IOException("broken")).Message);
        }
    }
}
