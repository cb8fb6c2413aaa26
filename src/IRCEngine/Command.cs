/*
 * Wraps one raw IRC command token and classifies it on each property read by regex, as a word
 * command name or a three-digit numeric reply.
 */
using System;
using System.Text.RegularExpressions;

namespace IRCEngine
{
	public sealed class Command : MarshalByRefObject
	{
		private static readonly Regex exCommand		= new Regex(@"^(\w+|\d{3})$", RegexOptions.Compiled);
		private static readonly Regex exName		= new Regex(@"^\w+$", RegexOptions.Compiled);
		private static readonly Regex exCode		= new Regex(@"^\d{3}$", RegexOptions.Compiled);
		
		private string data = null;
		
		public bool ValidCommand
		{
			get { return exCommand.IsMatch(data); }
		}
		
		public bool NumericCommand
		{
			get { return exCode.IsMatch(data); }
		}

		public string CommandName
		{
			get
			{
				if (exName.IsMatch(data))
					return data;
				return null;
			}
		}
		public int CommandValue
		{
			get
			{
				// A numeric token such as 001 converts to 1; any other token yields -1 instead of
				// throwing.
				if (exCode.IsMatch(data))
					return Convert.ToInt32(data);
				return -1;
			}
		}
		
		public Command(string command)
		{
			data = command;
		}
	}
}
