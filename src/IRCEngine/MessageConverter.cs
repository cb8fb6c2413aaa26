/*
 * Converts IRC message text between raw and escaped forms at two layers. The low-level layer uses
 * a quote character, and the CTCP layer uses backslash quoting and delimiters that mark embedded
 * CTCP messages. Each encoder has a matching decoder. CTCPTag wraps encoded text in delimiters,
 * while ExtractCTCPMessages and RemoveCTCPMessages split a line on those delimiters into its
 * tagged and plain parts. RemoveFormatChars strips formatting codes with one compiled regex.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;

namespace IRCEngine
{
	public static class MessageConverter
	{
		public static string LowLevelEncode(string message)
		{
			// Each character that cannot travel raw becomes the quote character plus a letter, so
			// a carriage return becomes quote then 'r'. The quote itself is doubled so that
			// decoding stays unambiguous.
			var sb = new StringBuilder(message.Length);
			foreach(char c in message)
				switch(c)
				{
					case lowLevelQuoteChar:
						sb.Append(lowLevelQuoteChar).Append(lowLevelQuoteChar);
						break;
					case '\r':
						sb.Append(lowLevelQuoteChar).Append('r');
						break;
					case '\n':
						sb.Append(lowLevelQuoteChar).Append('n');
						break;
					case '\0':
						sb.Append(lowLevelQuoteChar).Append('0');
						break;
					default:
						sb.Append(c);
						break;
				}
			return sb.ToString();
		}
		
		public static string LowLevelDecode(string message)
		{
			var sb = new StringBuilder(message.Length);
			bool quoted = false;
			// A quote character sets quoted and is not output, and the character after it picks
			// what is appended. An unknown pair yields only its second character, and a quote at
			// the very end of the input is dropped.
			foreach(char c in message)
				if(quoted)
				{
					quoted = false;
					switch(c)
					{
						case lowLevelQuoteChar:
							sb.Append(lowLevelQuoteChar);
							break;
						case 'r':
							sb.Append('\r');
							break;
						case 'n':
							sb.Append('\n');
							break;
						case '0':
							sb.Append('\0');
							break;
						default:
							sb.Append(c);
							break;
					}
				}
				else if(c == lowLevelQuoteChar)
				{
					quoted = true;
				}
				else
				{
					sb.Append(c);
				}
			return sb.ToString();
		}
		
		public static string CTCPEncode(string message)
		{
			var sb = new StringBuilder(message.Length);
			// The delimiter becomes backslash then 'a', so an encoded body never contains the
			// delimiter that CTCPTag puts at its ends.
			foreach(char c in message)
				switch(c)
				{
					case ctcpDelimChar:
						sb.Append(ctcpQuoteChar).Append('a');
						break;
					case ctcpQuoteChar:
						sb.Append(ctcpQuoteChar).Append(ctcpQuoteChar);
						break;
					default:
						sb.Append(c);
						break;
				}
			return sb.ToString();
		}
		
		public static string CTCPDecode(string message)
		{
			var sb = new StringBuilder(message.Length);
			bool quoted = false;
			// Uses the same scheme as LowLevelDecode: an unknown pair keeps its second character,
			// and a lone trailing backslash is lost.
			foreach(char c in message)
				if(quoted)
				{
					quoted = false;
					switch(c)
					{
						case ctcpQuoteChar:
							sb.Append(ctcpQuoteChar);
							break;
						case 'a':
							sb.Append(ctcpDelimChar);
							break;
						default:
							sb.Append(c);
							break;
					}
				}
				else if(c == ctcpQuoteChar)
				{
					quoted = true;
				}
				else
				{
					sb.Append(c);
				}
			return sb.ToString();
		}
		
		public static string CTCPTag(string message)
		{
			return ctcpDelimChar + CTCPEncode(message) + ctcpDelimChar;
		}
		
		public static string[] ExtractCTCPMessages(string message)
		{
			// Split puts tagged text at odd indexes, so "a\x01VERSION\x01b" becomes "a",
			// "VERSION", "b" and this returns "VERSION". An unclosed tag still counts, and an
			// empty message gives an empty array.
			var list = new List<string>(message
			                            .Split(ctcpDelimChar)
			                            .Where((value, index) => index % 2 == 1)
			                            .Select(value => CTCPDecode(value)));
			
			return list.ToArray();
		}
		
		public static string RemoveCTCPMessages(string message)
		{
			// Keeps the even segments, so the example above yields "ab".
			var list = new List<string>(message
			                            .Split(ctcpDelimChar)
			                            .Where((value, index) => index % 2 == 0));
			
			return string.Join("", list);
		}
		
		private const char lowLevelQuoteChar = '\x10';
		private const char ctcpDelimChar = '\x01';
		private const char ctcpQuoteChar = '\\';
		
		public static string RemoveFormatChars(string message)
		{
			return formatCharMatch.Replace(message, string.Empty);
		}
		
		/// <summary>
		/// Strips bold, italic, reset, reverse and underline codes, and colour codes with an
		/// optional foreground and background. "\x0304,07hi" gives "hi". The two-digit colours 10
		/// to 15 are tried first, so "\x0312hi" gives "hi" too.
		/// </summary>
		private static Regex formatCharMatch = new Regex(
			@"\x02|\x09|\x0f|\x16|\x1f|\x03(?:(?:1[0-5]|0?\d)?(?:,(?:1[0-5]|0?\d))?)",
			RegexOptions.ExplicitCapture | RegexOptions.Compiled
			);
	}
}
