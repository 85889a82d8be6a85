using JallaRel.Common;
using System;
using System.Text;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Represents the LIMIT clause of the SQLite SELECT statement.
	/// </summary>
	public sealed class SQLiteSelectLimit : SelectStatementNode
	{
		private LimitValue _offset;
		private LimitValue _count;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SQLiteSelectLimit()
		{
			_offset = new LimitValue();
			_count = new LimitValue();
		}

		/// <summary>
		/// Constructor. Use this constructor for setting up <see cref="SQLiteSelectStatement.Limit"/> with integers.
		/// </summary>
		/// <param name="offset">Offset.</param>
		/// <param name="count">Count.</param>
		public SQLiteSelectLimit(int offset, int count)
			: this()
		{
			_offset.SetValue(offset);
			_count.SetValue(count);
		}

		/// <summary>
		/// Constructor. Use this constructor for setting up <see cref="SQLiteSelectStatement.Limit"/> with parameters. 
		/// </summary>
		/// <param name="offset">Offset.</param>
		/// <param name="count">Count.</param>
		public SQLiteSelectLimit(string offset, string count)
			: this()
		{
			_offset.SetValue(offset);
			_count.SetValue(count);
		}

		/// <summary>
		/// Used by ParseLimit for a clause read from existing text: begin and end are inclusive
		/// character positions in the statement, and every node is marked bound so WriteTo leaves
		/// the original text in place until a value changes.
		/// </summary>
		private SQLiteSelectLimit(int begin, int end,
			LimitValue offset,
			LimitValue count)
		{
			_begin = begin;
			_end = end;
			_offset = offset;
			_count = count;
			_offset.Bind();
			_count.Bind();
			Bind();
		}

		/// <summary>
		/// Gets or sets the number of rows to skip.
		/// </summary>
		public object Offset
		{
			set
			{
				// This compares references, so a boxed int equal to the current value still calls
				// SetValue; SetValue then compares with Equals and skips its own invalidation.
				if (_offset.GetValue() != value)
				{
					_offset.SetValue(value);
					// Marks the clause as changed, so the next WriteTo rewrites its text instead
					// of only shifting positions.
					Update();
				}
			}
			get
			{
				return _offset.GetValue();
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of rows to return.
		/// </summary>
		public object Count
		{
			set
			{
				if (_count.GetValue() != value)
				{
					_count.SetValue(value);
					Update();
				}
			}
			get
			{
				return _count.GetValue();
			}
		}

		/// <summary>
		/// Brings the clause text in line with its values. delta is how far earlier edits have
		/// moved the text; an unchanged clause only moves its stored positions by it, while a
		/// changed one moves its span by it, replaces its inclusive span _begin.._end with freshly
		/// rendered text and then stands as written.
		/// </summary>
		internal void WriteTo(StringBuilder text, ref int delta)
		{
			if (Binded)
			{
				Shift(delta);
				_count.Shift(delta);
				_offset.Shift(delta);
				return;
			}

			Shift(delta);
			// The span is inclusive, hence the +1: a clause at 10..24 removes 15 characters.
			text.Remove(_begin, _end - _begin + 1);
			text.Insert(_begin, ToString());
			_end = _begin + ToString().Length - 1;
			Bind();
		}

		/// <summary>
		/// Converts current object to the string representation.
		/// </summary>
		/// <returns>
		/// Returns the string representation of the <see cref="SQLiteSelectLimit"/> object.
		/// </returns>
		public override string ToString()
		{
			var str = new StringBuilder();
			// An empty string counts as no value, so that part is left out. With count 10 and
			// offset 5 the result is "LIMIT 10 OFFSET 5"; with only an offset it is "OFFSET 5".
			if (_count != null && _count.GetValue() != null)
			{
				if (!(_count.GetValue() is string) || !Utils.IsEmpty(_count.GetValue() as string))
				{
					str.Append("LIMIT ");
					str.Append(_count.ToString());
				}
			}

			if (_offset != null && _offset.GetValue() != null)
			{
				if (!(_offset.GetValue() is string) || !Utils.IsEmpty(_offset.GetValue() as string))
				{
					if (str.ToString() != string.Empty)
						str.Append(" ");
					str.Append("OFFSET ");
					str.Append(_offset.ToString());
				}
			}
			return str.ToString();
		}

		/// <summary>
		/// Accepts an integer literal, or the first token of a parameter: ':' or '@' or '$'
		/// followed by a name, or a lone '?'.
		/// </summary>
		private static bool IsCountOffsetToken(Token token)
		{
			return
				token.Type == TokenType.Int
				|| token.Type == TokenType.Separator && token.Value.ToString() == ":"
				|| token.Type == TokenType.SYMBOL && (token.Value.ToString() == "@"
					|| token.Value.ToString() == "?"
					|| token.Value.ToString() == "$");
		}

		/// <summary>
		/// Reads one LIMIT or OFFSET operand starting at token and records its span. A prefixed
		/// parameter uses up the following name token as well and returns false if that token is
		/// not an identifier. A '?' is stored as it stands.
		/// </summary>
		private static bool CreateCountOffsetPart(Lexer lexer, ref Token token, LimitValue offsetCount)
		{
			offsetCount._begin = token.StartPosition;
			offsetCount._end = -1;
			if (token.Type == TokenType.Int)
			{
				// A literal that does not fit in Int32 is kept as a long, as SQLite takes it.
				int value;
				offsetCount.SetValue(int.TryParse(token.Value.ToString(), out value) ? (object)value : long.Parse(token.Value.ToString()));
			}
			else
			{
				string left = string.Empty;
				if (token.Value.ToString() != "?")
				{
					left = token.Value.ToString();
					token = lexer.GetNextToken();
					if (token.Type != TokenType.ID)
						return false;
				}
				offsetCount.SetValue(left + token.Value);
			}
			offsetCount._end = token.EndPosition;
			return true;
		}

		/// <summary>
		/// Method for internal use.
		/// </summary>
		internal static SQLiteSelectLimit ParseLimit(Lexer lexer)
		{
			int tokenBegin = lexer.Current.StartPosition;
			int tokenEnd = 0;

			Token token = lexer.GetNextToken();

			var count = new LimitValue();
			var offset = new LimitValue();
			// try to parse count
			if (IsCountOffsetToken(token) || token.ToString().ToUpper() == "ALL")
			{
				// After LIMIT, the first operand is the count, and "ALL" is accepted but stores
				// nothing.
				if (lexer.PeekPreviousToken().Id == SQLiteKeywords.LimitCode)
				{
					if (token.ToString().ToUpper() != "ALL" && !CreateCountOffsetPart(lexer, ref token, count))
						return null;
				}
				else
				{
					if (!CreateCountOffsetPart(lexer, ref token, offset))
						return null;
				}

				token = lexer.GetNextToken();
				if (token.Type == TokenType.Keyword && token.Id == SQLiteKeywords.OffsetCode)
				{
					token = lexer.GetNextToken();

					if (IsCountOffsetToken(token))
					{
						if (!CreateCountOffsetPart(lexer, ref token, offset))
							return null;
						// The stored end is inclusive, one less than the token's end position.
						tokenEnd = token.EndPosition - 1;
					}
					else
						return null;
				}
				else if (token.Type == TokenType.EOS || token.Type == TokenType.Separator && token.Value.ToString() == ";")
					tokenEnd = lexer.PeekPreviousToken().EndPosition - 1;
				else
					return null;
			}
			else return null;

			return new SQLiteSelectLimit(tokenBegin, tokenEnd, offset, count);
		}

		/// <summary>
		/// Holds one operand (a number or parameter text) together with its own text span, so it can
		/// be shifted along with the clause.
		/// </summary>
		private sealed class LimitValue : SelectStatementNode
		{
			object _value;

			internal object GetValue()
			{
				return _value;
			}

			internal void SetValue(object value)
			{
				// Invalidates only on a real change, judged by Equals, so setting the same value
				// again keeps the node current.
				if (_value == null && value != null || _value != null && !_value.Equals(value))
				{
					_value = value;
					Update();
				}
			}

			public override string Render()
			{
				if (_value != null)
					return _value.ToString();

				return string.Empty;
			}

			/// <summary>
			/// Checks whether no value is set.
			/// </summary>
			internal bool IsNull()
			{
				return _value == null;
			}
		}
	}
}
