namespace JallaRel.Common
{
	/// <summary>
	/// Kinds of tokens the lexer returns.
	/// </summary>
	internal enum TokenType
	{
		/// <summary>
		/// The end of the text.
		/// </summary>
		EOS = 0,
		/// <summary>
		/// A name, plain or quoted with "", [] or ``.
		/// </summary>
		ID,
		/// <summary>
		/// A word found in the lexer's keyword table.
		/// </summary>
		Keyword,
		Int,
		Float,
		/// <summary>
		/// Text in single quotes.
		/// </summary>
		String,
		/// <summary>
		/// A character found in the lexer's symbol table, such as ( ) , ; :
		/// </summary>
		Separator,
		/// <summary>
		/// Any other character, such as @ ? $ + &lt;
		/// </summary>
		SYMBOL
	}

	/// <summary>
	/// One token of SQL text. Positions count characters from the start of the text; EndPosition
	/// is the first character after the token. LineNumber and LinePosition start at 1.
	/// </summary>
	internal sealed class Token
	{
		private readonly string _text;

		internal Token(TokenType type, int id, string text, int start, int lineNumber, int linePosition)
		{
			Type = type;
			Id = id;
			_text = text;
			StartPosition = start;
			EndPosition = start + text.Length;
			LineNumber = lineNumber;
			LinePosition = linePosition;
		}

		public readonly TokenType Type;

		/// <summary>
		/// The code from the keyword or symbol table; 0 for other tokens.
		/// </summary>
		public readonly int Id;
		public readonly int StartPosition;
		public readonly int EndPosition;
		public readonly int LineNumber;
		public readonly int LinePosition;

		/// <summary>
		/// The token's text as written.
		/// </summary>
		public object Value
		{
			get { return _text; }
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
