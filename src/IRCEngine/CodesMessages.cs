using System;
using System.Collections.Specialized;

namespace IRCEngine
{
	/// <summary>
	/// Numeric replies the client acts on (RFC 2812, section 5).
	/// </summary>
	public static class CodesMessages
	{
		public static readonly WelcomeReply RPL_WELCOME					= new WelcomeReply();
		public static readonly NumericReply RPL_ENDOFMOTD				= new NumericReply(376);
		public static readonly NumericReply ERR_ERRONEUSNICKNAME		= new NumericReply(432);
		public static readonly NumericReply ERR_NICKNAMEINUSE			= new NumericReply(433);
		public static readonly NumericReply ERR_UNAVAILRESOURCE			= new NumericReply(437);
	}

	public class NumericReply : MarshalByRefObject
	{
		public NumericReply(int code)
		{
			Code = code;
		}

		public int Code { get; private set; }
	}

	public sealed class WelcomeReply : NumericReply
	{
		public WelcomeReply() : base(1)
		{
		}

		/// <summary>
		/// The last parameter is "Welcome to the Internet Relay Network &lt;nick&gt;!&lt;user&gt;@&lt;host&gt;";
		/// its last word is read as a prefix. A part that word lacks is null.
		/// </summary>
		public StringDictionary getParams(Params parametres)
		{
			string text = parametres.TrailingParam;
			Prefix prefix = new Prefix(text.Substring(text.LastIndexOf(' ') + 1));

			StringDictionary values = new StringDictionary();
			values["nick"] = prefix.Nick;
			values["user"] = prefix.User;
			values["host"] = prefix.Host;
			return values;
		}
	}
}
