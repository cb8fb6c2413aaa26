/*
 * Splits the parameter part of an IRC line into space-separated parameters and exposes them by
 * index. A parameter that starts with ':' takes the rest of the line.
 */
using System.Collections.Generic;

namespace IRCEngine
{
	public sealed class Params : System.MarshalByRefObject
	{
		public int Count { get { return parametres.Length; } }
		public string this[int index] { get { return parametres[index]; } }
		public bool HasTrailingParam { get; private set; }
		/// <summary>
		/// Returns the last parameter whether or not HasTrailingParam is set.
		/// </summary>
		public string TrailingParam { get { return parametres[parametres.Length - 1]; } }
		public Params(string parametres)
		{
			List<string> paramList = new List<string>();
			for(int p = 0; p < parametres.Length; )
			{
				int e = parametres.IndexOf(' ', p);
				if(e == -1) e = parametres.Length;
				// A lone ':' at the end counts as an ordinary parameter. Doubled spaces give empty
				// parameters, and a trailing space adds none.
				if(parametres[p] == ':' && p + 1 < parametres.Length)
				{
					HasTrailingParam = true;
					paramList.Add(parametres.Substring(p + 1));
					p = parametres.Length;
				}
				else
				{
					paramList.Add(parametres.Substring(p, e - p));
					p = e + 1;
				}
			}
			this.parametres = paramList.ToArray();
		}
		private string[] parametres;
	}
}
