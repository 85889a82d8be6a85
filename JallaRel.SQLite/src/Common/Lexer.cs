using System;
using System.Collections;
using System.IO;

namespace JallaRel.Common
{
	/// <summary>
	/// Options for reading SQL text. Only HaveNational changes how SQLite text is read; the other
	/// flags are accepted from the callers and read the text as it is.
	/// </summary>
	[Flags]
	internal enum LexerBehavior
	{
		None = 0,
		AllowSpecialSymbol = 0x1,
		AllowNameQuery = 0x2,
		AllowHashSymbol = 0x4,
		TextInsideDoubleQuotes = 0x8,
		NoReservedKeywords = 0x10,
		IdentifierEscapingBackslash = 0x20,
		/// <summary>
		/// N'text' is read as one string token.
		/// </summary>
		HaveNational = 0x40,
		LimitNameLength = 0x80
	}

	/// <summary>
	/// Splits SQL text into tokens, skipping blanks and -- and /* */ comments. Words found in the
	/// keyword table become Keyword tokens and characters found in the symbol table become
	/// Separator tokens, both with the table's code as Id. Text from a reader is read whole when
	/// the lexer is made.
	/// </summary>
	internal sealed class Lexer
	{
		private readonly Hashtable _symbols;
		private readonly Hashtable _keywords;
		private readonly LexerBehavior _behavior;
		private TextReader _reader;
		private string _text;
		private int _pos;
		// Line counting has reached _scanPos; _lineBegin is where the line of _scanPos begins.
		private int _scanPos;
		private int _line;
		private int _lineBegin;
		// End of the last token read; the end-of-stream token stands there, so blanks and
		// comments after the last token belong to no token.
		private int _lastEnd;
		private Token _previous;
		private Token _current;
		private Token _next;
		private bool _blockPending;
		private int _blockStart;

		/// <summary>
		/// Only its first character is used.
		/// </summary>
		public string DecimalSeparator = ".";

		public Lexer(string text, Hashtable symbols, Hashtable keywords, LexerBehavior behavior)
		{
			_symbols = symbols;
			_keywords = keywords;
			_behavior = behavior;
			Reset(text);
		}

		public Lexer(TextReader reader, Hashtable symbols, Hashtable keywords, LexerBehavior behavior)
			: this(reader.ReadToEnd(), symbols, keywords, behavior)
		{
			_reader = reader;
		}

		/// <summary>
		/// The reader the text came from; null for text given as a string.
		/// </summary>
		public TextReader TextReader
		{
			get { return _reader; }
		}

		public Token Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Starts reading text from its beginning.
		/// </summary>
		internal void Reset(string text)
		{
			_text = text ?? string.Empty;
			_reader = null;
			_pos = _scanPos = _lineBegin = _lastEnd = 0;
			_line = 1;
			_previous = _current = new Token(TokenType.EOS, 0, string.Empty, 0, 1, 1);
			_next = null;
		}

		public Token GetNextToken()
		{
			_previous = _current;
			_current = PeekNextToken();
			_next = null;
			return _current;
		}

		public Token PeekNextToken()
		{
			if (_next == null)
				_next = ReadToken();
			return _next;
		}

		/// <summary>
		/// The token before Current.
		/// </summary>
		public Token PeekPreviousToken()
		{
			return _previous;
		}

		/// <summary>
		/// Starts a block at the next token; EndBlock gives its text.
		/// </summary>
		public void BeginBlock()
		{
			_blockPending = _next == null;
			if (_next != null)
				_blockStart = _next.StartPosition;
		}

		/// <summary>
		/// The text from the start of the block to the start of token.
		/// </summary>
		public string EndBlock(Token token)
		{
			return _text.Substring(_blockStart, token.StartPosition - _blockStart);
		}

		private Token ReadToken()
		{
			string t = _text;
			int p = _pos;
			while (p < t.Length)
			{
				if (Char.IsWhiteSpace(t[p]))
					p++;
				else if (t[p] == '-' && At(p + 1, '-'))
				{
					p = t.IndexOf('\n', p);
					if (p < 0)
						p = t.Length;
				}
				else if (t[p] == '/' && At(p + 1, '*'))
				{
					p = t.IndexOf("*/", p + 2, StringComparison.Ordinal);
					p = p < 0 ? t.Length : p + 2;
				}
				else
					break;
			}

			int start = p;
			int id = 0;
			TokenType type;
			if (p == t.Length)
			{
				type = TokenType.EOS;
				start = _lastEnd;
			}
			else
			{
				char c = t[p++];
				if (c == '\'' || (c == 'N' || c == 'n') && At(p, '\'') && (_behavior & LexerBehavior.HaveNational) != 0)
				{
					p = EndOfQuote(c == '\'' ? p : p + 1, '\'');
					type = TokenType.String;
				}
				else if (c == '"' || c == '`' || c == '[')
				{
					p = EndOfQuote(p, c == '[' ? ']' : c);
					type = TokenType.ID;
				}
				else if (Char.IsLetter(c) || c == '_')
				{
					while (p < t.Length && (Char.IsLetterOrDigit(t[p]) || t[p] == '_'))
						p++;
					object code = _keywords[t.Substring(start, p - start).ToUpperInvariant()];
					type = code != null ? TokenType.Keyword : TokenType.ID;
					id = code != null ? (int)code : 0;
				}
				else if (Char.IsDigit(c))
				{
					while (p < t.Length && Char.IsDigit(t[p]))
						p++;
					type = TokenType.Int;
					if (At(p, DecimalSeparator[0]) && p + 1 < t.Length && Char.IsDigit(t[p + 1]))
					{
						for (p++; p < t.Length && Char.IsDigit(t[p]); p++)
						{
						}
						type = TokenType.Float;
					}
				}
				else
				{
					object code = _symbols[c.ToString()];
					type = code != null ? TokenType.Separator : TokenType.SYMBOL;
					id = code != null ? (int)code : 0;
				}
				_lastEnd = p;
			}
			_pos = p;

			for (; _scanPos < start; _scanPos++)
				if (t[_scanPos] == '\n')
				{
					_line++;
					_lineBegin = _scanPos + 1;
				}
			if (_blockPending)
			{
				_blockStart = start;
				_blockPending = false;
			}
			return new Token(type, id, t.Substring(start, _lastEnd - start), start, _line, start - _lineBegin + 1);
		}

		private bool At(int p, char c)
		{
			return p < _text.Length && _text[p] == c;
		}

		/// <summary>
		/// The position after the closing quote; a doubled quote stands for itself. An unclosed
		/// quote runs to the end of the text.
		/// </summary>
		private int EndOfQuote(int p, char quote)
		{
			while (p < _text.Length)
				if (_text[p++] == quote)
				{
					if (quote == ']' || !At(p, quote))
						return p;
					p++;
				}
			return p;
		}
	}
}
