using System;
using System.Collections.Generic;

namespace AleProjects.AleLexer
{
	/// <summary>
	/// Token validate event arguments.
	/// </summary>
	public class TokenValidateEventArgs : EventArgs
	{
		/// <summary>
		/// Every field can be replaced through its setter, so a validate handler can swap the
		/// token, move its position or replace the token list.
		/// </summary>
		private AleToken _Token;
		private int _Position;
		List<AleToken> _TokensList;

		/// <summary>
		/// Initializes a new instance of the TokenValidateEventArgs class.
		/// </summary>
		/// <param name="token">Unprocessed token</param>
		/// <param name="tokens">Token stream found until the token</param>
		/// <param name="pos">Position of the token value</param>
		public TokenValidateEventArgs(AleToken token, List<AleToken> tokens, int pos)
		{
			_Token=token;
			_Position=pos;
			_TokensList=tokens;
		}

		/// <summary>
		/// Current token
		/// </summary>
		public AleToken Token
		{
			get{return _Token;}
			set{_Token=value;}
		}

		/// <summary>
		/// Position of the token value (offset from the beginning of the input string).
		/// </summary>
		public int Position
		{
			get{return _Position;}
			set{_Position=value;}
		}

		/// <summary>
		/// Token stream that was found until the current token
		/// </summary>
		public List<AleToken> TokensList
		{
			get{return _TokensList;}
			set{_TokensList=value;}
		}
	}
}
