/*
 * Pins the behaviour of the IRCEngine parser and builders with fixed lines. Message splits a
 * received line into Prefix, Command and Params, static builders produce outgoing lines, and
 * MessageConverter handles low-level quoting, CTCP tagging and format-code stripping. The theories
 * record edge cases, such as which parts come back null.
 */
using IRCEngine;
using Xunit;

namespace XDCCManager.Tests
{
    public class IrcEngineTests
    {
        [Fact]
        public void ParsesAReceivedLine()
        {
            var message = new Message(":bot!~iroffer@host.example PRIVMSG me :hello there");

            Assert.Equal("bot", message.Prefix.Nick);
            Assert.Equal("~iroffer", message.Prefix.User);
            Assert.Equal("host.example", message.Prefix.Host);
            Assert.Equal("PRIVMSG", message.Command.CommandName);
            // Count includes the trailing parameter, so one middle parameter plus the trailing
            // text gives 2.
            Assert.Equal(2, message.Params.Count);
            Assert.Equal("me", message.Params[0]);
            Assert.Equal("hello there", message.Params.TrailingParam);
        }

        [Fact]
        public void BuildsOutgoingLines()
        {
            // Every expected line ends in CR LF. NICK and PONG arguments stay bare, while the last
            // argument of USER, QUIT, JOIN, PART, PRIVMSG and NOTICE gets a leading colon.
            Assert.Equal("NICK bob\r\n", Message.BuildNickMessage("bob"));
            Assert.Equal("USER bob 8 * :Bob Smith\r\n", Message.BuildUserMessage("bob", 8, "Bob Smith"));
            Assert.Equal("QUIT :Disconnect\r\n", Message.BuildQuitMessage("Disconnect"));
            Assert.Equal("JOIN :#chan\r\n", Message.BuildJoinMessage("#chan"));
            Assert.Equal("PART :#chan\r\n", Message.BuildPartMessage("#chan"));
            Assert.Equal("PRIVMSG bot :ADMIN secret CHATME\r\n", Message.BuildPrivMsgMessage("bot", "ADMIN secret CHATME"));
            Assert.Equal("NOTICE bob :hi\r\n", Message.BuildNoticeMessage("bob", "hi"));
            // The literal is split after \x01 because a C# \x escape reads up to four hex digits
            // and would swallow the A and C; the same split appears wherever a hex character
            // follows such an escape.
            Assert.Equal("PRIVMSG #chan :\x01" + "ACTION waves\x01\r\n", Message.BuildActionMessage("#chan", "waves"));
            // CTCP requests go out as PRIVMSG and replies as NOTICE, with each body wrapped in
            // \x01 bytes.
            Assert.Equal("PRIVMSG bob :\x01VERSION\x01\r\n", Message.BuildCTCPRequest("bob", "VERSION"));
            Assert.Equal("NOTICE bob :\x01" + "FINGER :in the nose.\x01\r\n", Message.BuildCTCPReply("bob", "FINGER :in the nose."));
            Assert.Equal("PONG irc.example\r\n", Message.BuildPongMessage("irc.example"));
            Assert.Equal("PONG a b\r\n", Message.BuildPongMessage("a", "b"));
        }

        [Fact]
        public void ConvertsText()
        {
            string raw = "a\r\nb\0c\x10";
            string encoded = MessageConverter.LowLevelEncode(raw);
            // Each CR, LF, NUL and 0x10 byte becomes 0x10 followed by r, n, 0 or a second 0x10,
            // and decoding gives back the original.
            Assert.Equal("a\x10r\x10nb\x10" + "0c\x10\x10", encoded);
            Assert.Equal(raw, MessageConverter.LowLevelDecode(encoded));

            // Inside the tag, an embedded \x01 becomes backslash a and a backslash is doubled
            // before the body is wrapped.
            Assert.Equal("\x01" + "DCC \\a\\\\\x01", MessageConverter.CTCPTag("DCC \x01\\"));
            string text = "say \x01VERSION\x01 and \x01" + "FINGER\x01!";
            Assert.Equal(new[] { "VERSION", "FINGER" }, MessageConverter.ExtractCTCPMessages(text));
            // Removal drops each tagged part together with its delimiters, which is why two spaces
            // remain.
            Assert.Equal("say  and !", MessageConverter.RemoveCTCPMessages(text));

            Assert.Equal("hi", MessageConverter.RemoveFormatChars("\x03" + "12hi"));
            Assert.Equal("bold under", MessageConverter.RemoveFormatChars("\x02" + "bold\x0f \x1funder\x16"));
        }

        [Fact]
        public void ReadsTheWelcomeReply()
        {
            var message = new Message(":irc.example 001 bob :Welcome to the Internet Relay Network bob!~bob@host.example");
            Assert.Equal(CodesMessages.RPL_WELCOME.Code, message.Command.CommandValue);

            // getParams reads nick, user and host out of the nick!user@host at the end of the
            // welcome text.
            var values = CodesMessages.RPL_WELCOME.getParams(message.Params);
            Assert.Equal("bob", values["nick"]);
            Assert.Equal("~bob", values["user"]);
            Assert.Equal("host.example", values["host"]);
            Assert.Equal(new[] { 376, 432, 433, 437 }, new[] {
                CodesMessages.RPL_ENDOFMOTD.Code, CodesMessages.ERR_ERRONEUSNICKNAME.Code,
                CodesMessages.ERR_NICKNAMEINUSE.Code, CodesMessages.ERR_UNAVAILRESOURCE.Code });
        }

        [Theory]
        [InlineData("nick!user@host", "nick", "user", "host", true)]
        [InlineData("nick!user", "nick", "user", null, true)]
        [InlineData("nick@host!x", "nick", null, "host!x", true)]
        [InlineData("irc.example", null, null, null, false)]
        public void PrefixForms(string data, string nick, string user, string host, bool nickUserHost)
        {
            // A prefix without ! or @ counts as a server name, so all three parts are null and
            // NickUserHost is false. For nick@host!x, everything after @ is taken as the host.
            var prefix = new Prefix(data);
            Assert.Equal(nick, prefix.Nick);
            Assert.Equal(user, prefix.User);
            Assert.Equal(host, prefix.Host);
            Assert.Equal(nickUserHost, prefix.NickUserHost);
        }

        [Theory]
        [InlineData("433", true, 433, "433")]
        [InlineData("PING", false, -1, "PING")]
        [InlineData("PRIV-MSG", false, -1, null)]
        public void NumericAndNamedCommands(string data, bool numeric, int value, string name)
        {
            // A numeric command keeps its digits as CommandName, and a named one gets -1 as
            // CommandValue. A name containing a hyphen leaves CommandName null and ValidCommand
            // false.
            var command = new Command(data);
            Assert.Equal(numeric, command.NumericCommand);
            Assert.Equal(value, command.CommandValue);
            Assert.Equal(name, command.CommandName);
            Assert.Equal(name != null, command.ValidCommand);
        }

        [Theory]
        [InlineData("a b :c d", true, "a", "b", "c d")]
        [InlineData("a  b", false, "a", "", "b")]
        [InlineData("a :", false, "a", ":")]
        [InlineData(":only trailing", true, "only trailing")]
        public void TrailingAndMiddleParameters(string data, bool trailing, params string[] expected)
        {
            // A double space yields an empty middle parameter. A lone colon with nothing after it
            // stays a middle parameter rather than starting a trailing one.
            var parametres = new Params(data);
            Assert.Equal(trailing, parametres.HasTrailingParam);
            Assert.Equal(expected.Length, parametres.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], parametres[i]);
        }

        [Fact]
        public void LinesWithoutCommandOrParameters()
        {
            // A prefix with nothing after it gives a null Command, spaces after a command give
            // null Params, and an empty line gives a null Prefix.
            Assert.Null(new Message(":nick").Command);
            Assert.Null(new Message("PING   ").Params);
            Assert.Null(new Message("").Prefix);
        }

        [Theory]
        [InlineData("QUIT :\r\n", "")]
        [InlineData("QUIT ::-)\r\n", ":-)")]
        [InlineData("QUIT :a b\r\n", "a b")]
        public void ForcedTrailingParameterKeepsItsText(string line, string text)
        {
            // QUIT writes the colon even for an empty text or for one that itself begins with a
            // colon.
            Assert.Equal(line, Message.BuildQuitMessage(text));
        }

        [Theory]
        [InlineData("abc\x10", "abc")]
        [InlineData("a\x10x", "ax")]
        public void LowLevelQuoteAtTheEndOrUnknown(string encoded, string decoded)
        {
            // A 0x10 at the very end is dropped. One followed by a character with no defined
            // meaning is also dropped, while that character stays.
            Assert.Equal(decoded, MessageConverter.LowLevelDecode(encoded));
        }

        [Theory]
        [InlineData("\x03" + "04,07hi", "hi")]
        [InlineData("\x03" + "3,15hi", "hi")]
        [InlineData("\x03" + "16", "6")]
        public void ColourCodes(string text, string stripped)
        {
            // One or two digits, optionally followed by a comma and a background, are stripped
            // with the \x03. However, 16 is not read as one colour, so only the 1 goes and the 6
            // stays as text.
            Assert.Equal(stripped, MessageConverter.RemoveFormatChars(text));
        }
    }
}
