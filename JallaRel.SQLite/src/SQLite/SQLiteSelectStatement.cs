using System;
using System.Text;
using System.Collections;
using System.Globalization;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// The SQLiteSelectStatement class represents SQL SELECT statement for SQLite databases,
	/// extended with some SQLite-specific keywords.
	/// </summary>
	/// <remarks>
	/// You can use this class for both parsing and creating a SQL SELECT statement.
	/// SelectStatement class has collections SelectStatement.Columns(<see cref="SelectColumn"/>), 
	/// SelectStatement.Tables(<see cref="SelectTable"/>), etc. 
	/// You can modify them to change the source SQL statement.
	///</remarks>
	public sealed class SQLiteSelectStatement : SelectStatement
	{
		private const string All = "all";
		private const string Distinct = "distinct";

		private SQLiteSelectLimit _limit;
		private LexerBehavior _lexerBehavior;
		private ArrayList _optionSpans;
		private SelectOption _selectOptions = SelectOption.None;
		/// <summary>
		/// Token ids the base parser should let through once without error. Each id is removed
		/// after its first use, so a second LIMIT is not consumed here.
		/// </summary>
		private ArrayList _unhandledKeywords = new ArrayList(new int[] { SQLiteKeywords.LimitCode });

		/// <summary>
		/// Constructor.
		/// </summary>
		public SQLiteSelectStatement()
			: base("\"", "\"")
		{
		}

		/// <summary>
		/// Parses source text, and creates a new SelectStatement object.
		/// </summary>
		/// <param name="text">Source text.</param>
		/// <param name="behavior">ParserBehavior used to determine how to parse string</param>		
		/// <param name="statement">New SelectStatement object</param>
		/// <returns>
		/// <b>true</b> if text is parsed successfully; otherwise <b>false</b>.
		/// </returns>
		public static bool TryParse(string text, ParserBehavior behavior, out SQLiteSelectStatement statement)
		{
			return TryParse(text, behavior,
				LexerBehavior.AllowSpecialSymbol | LexerBehavior.AllowNameQuery |
				LexerBehavior.AllowHashSymbol | LexerBehavior.TextInsideDoubleQuotes |
				LexerBehavior.NoReservedKeywords | LexerBehavior.IdentifierEscapingBackslash, false, out statement);
		}

		/// <summary>
		/// Every parse works on a new statement object, which keeps the lexer flags and the source
		/// text that CreateLexer needs later.
		/// </summary>
		private static bool TryParse(string text, ParserBehavior behavior, LexerBehavior lexerBehavior, bool throwError, out SQLiteSelectStatement statement)
		{
			statement = new SQLiteSelectStatement();
			statement._lexerBehavior = lexerBehavior;
			statement._statementText = text;
			statement._throwError = throwError;
			return statement.TryParse(behavior);
		}

		/// <summary>
		/// Parses source text, and creates a new SelectStatement object.
		/// </summary>
		/// <param name="text">Source text.</param>
		/// <param name="behavior">ParserBehavior used to determine how to parse string</param>
		/// <returns>
		/// <b>New SelectStatement object.</b>.
		/// </returns>
		public static SQLiteSelectStatement Parse(string text, ParserBehavior behavior)
		{
			return ParseInternal(text, behavior, LexerBehavior.AllowSpecialSymbol | LexerBehavior.AllowNameQuery | LexerBehavior.AllowHashSymbol |
					LexerBehavior.TextInsideDoubleQuotes | LexerBehavior.IdentifierEscapingBackslash);
		}
		
		internal static SQLiteSelectStatement ParseInternal(string text, ParserBehavior behavior, LexerBehavior lexerBehavior)
		{
			SQLiteSelectStatement result;
			if (TryParse(text, behavior, lexerBehavior, true, out result))
				return result;

			// This is reached only when parsing fails with throwError false; with true the error
			// is expected to be thrown from inside the parse.
			throw new InvalidOperationException("Result can not be false");
		}

		/// <summary>
		/// Initializes lexer.
		/// </summary>
		protected override object CreateLexer()
		{
			return new Lexer(_statementText, SQLiteKeywords.symbolCodes, SQLiteKeywords.keywordNames, _lexerBehavior)
			{
				DecimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator
			};
		}

		/// <summary>
		/// Checks the rest of SELECT statement
		/// </summary>
		/// <param name="lexer">Lexer</param>		
		/// <returns>
		/// <b>true</b> if statement is valid; otherwise <b>false</b> 
		/// </returns>
		protected override bool ParseTail(object lexer)
		{
			var lexer1 = (Lexer)lexer;
			if (lexer1.Current.Type == TokenType.Separator && lexer1.Current.ToString() == ";")
				lexer1.GetNextToken();
			if (lexer1.Current.ToString() != "")
			{
				switch (lexer1.Current.Id)
				{
					case SqlTokens.Union:
					case SqlTokens.Having:
					case SQLiteKeywords.IntersectCode:
					case SQLiteKeywords.ExceptCode:
						lexer1.GetNextToken();
						break;
					case SQLiteKeywords.OffsetCode:
					case SQLiteKeywords.LimitCode:
						// ParseLimit returns null for a clause it cannot read; _limit is then left
						// null, but parsing still succeeds.
						_limit = SQLiteSelectLimit.ParseLimit(lexer1);
						lexer1.GetNextToken();
						break;
					default:
						return RaiseError("SelectStatement_EndExpected");
				}
			}
			return true;
		}

		/// <summary>
		/// Parses the condition of a WHERE or HAVING clause
		/// </summary>
		/// <param name="lexer">Lexer</param>		
		/// <param name="where"><b>true</b> for checking of the WHERE clause; <b>false</b> for checking of the HAVING clause</param>
		/// <returns>
		/// <b>true</b> if statement is valid; otherwise <b>false</b> 
		/// </returns>
		protected override bool ParseUntilClauseEnd(object lexer, bool where)
		{
			var lexer1 = (Lexer)lexer;
			Token token = lexer1.Current;
			// Skips tokens until HAVING, LIMIT, OFFSET or a token ParseTail takes appears outside
			// brackets, or until the next token is BY after GROUP or ORDER. It returns true at the
			// end of the text as well.
			if (token.Id == (where ? SqlTokens.Where : SqlTokens.Having))
			{
				bool Continue = true;
				int parenth = 0;
				string keywordEnd = string.Empty;
				token = lexer1.GetNextToken();
				while (Continue)
				{
					if (token.Type == TokenType.EOS)
						return true;
					switch (token.Type)
					{
						case TokenType.Keyword:
							if (parenth == 0)
								switch (token.Id)
								{
									case SqlTokens.Having:
									case SQLiteKeywords.OffsetCode:
									case SQLiteKeywords.LimitCode:
									case SqlTokens.Union:
									case SQLiteKeywords.IntersectCode:
									case SQLiteKeywords.ExceptCode:
										return true;
									case SqlTokens.Order:
									case SqlTokens.Group:
										keywordEnd = "BY";
										break;
								}
							break;
						case TokenType.Separator:
							if (token.Id == SqlTokens.OpenParen)
								parenth++;
							else if (token.Id == SqlTokens.CloseParen)
							{
								parenth--;
								if (parenth < 0)
									return RaiseError("Error occurred while parsing condition: invalid parentheses count.");
							}
							break;
					}
					if (keywordEnd.Length != 0 && lexer1.PeekNextToken().Value is string
						&& String.Compare(keywordEnd, (string)lexer1.PeekNextToken().Value, true) == 0)
						return true;
					token = lexer1.GetNextToken();
				}
			}
			return true;
		}

		/// <summary>
		/// Checks whether the specified keyword is handled by parser.
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>
		/// <b>true</b> if the specified keyword is handled by parser; otherwise <b>false</b> 
		/// </returns>
		protected override bool IsAllowedTokenId(int id)
		{
			// LIMIT is handled by ParseTail, so the base parser has to reject it here.
			switch (id)
			{
				case SQLiteKeywords.LimitCode:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the whole statement again from the collections, for when the columns are not
		/// bound to parsed text. Each list's trailing comma is removed; this removes a real
		/// character only when the list is not empty.
		/// </summary>
		private void UpdateSQLite()
		{
			var statementText = new StringBuilder();
			statementText.Append(base.Distinct ? "SELECT DISTINCT " : "SELECT ");
			foreach (SelectColumn column in Columns)
				statementText.Append(column.Render(AsKeyword) + ",");
			statementText.Remove(statementText.Length - 1, 1);
			statementText.Append(" FROM ");
			foreach (SelectTable table in Tables)
				statementText.Append(table + ",");
			statementText.Remove(statementText.Length - 1, 1);
			if (Where != null && Where.Length != 0)
				statementText.Append(" WHERE " + Where);
			if (GroupBy.Count > 0)
			{
				statementText.Append(" GROUP BY ");
				foreach (SelectColumn groupByColumn in GroupBy)
					statementText.Append(groupByColumn.Render(null) + ",");
				statementText.Remove(statementText.Length - 1, 1);
			}
			if (_havingString != null && _havingString.Length != 0)
				statementText.Append(" HAVING " + _havingString);
			if (OrderBy.Count > 0)
			{
				statementText.Append(" ORDER BY ");
				foreach (SelectColumn orderByColumn in OrderBy)
					statementText.Append(orderByColumn.Render(null) + ",");
				statementText.Remove(statementText.Length - 1, 1);
			}
			if (_limit != null && _limit.Length > 0)
				statementText.Append(" " + _limit);
			_statementText = statementText.ToString();
		}

		/// <summary>
		/// Edits the parsed text in place, going left to right. Every step takes the running delta,
		/// so positions recorded during parsing still point to the right place after earlier
		/// insertions or removals. Changing the order would apply the shifts to the wrong spans.
		/// </summary>
		private void UpdateCustomStatementText()
		{
			var statementText = new StringBuilder(_statementText);
			int delta = 0;

			int optionEndPos = SelectToken.EndPosition;

			TransformDistinctOptions(statementText, ref delta, ref optionEndPos);

			// The DISTINCT/ALL edit moved the column list, so its cached prefix no longer matches.
			if (delta != 0)
				Columns.CollectionNode.ResetSqlPrefix();

			UpdateStatementTextByCollection(Columns.CollectionNode, statementText, ref delta, ref optionEndPos, AsKeyword);
			UpdateStatementTextByCollection(Tables.CollectionNode, statementText, ref delta, ref optionEndPos, " ");
			Update(_where, _whereString, _whereTokens, statementText, ref delta, ref optionEndPos, "WHERE");
			UpdateStatementTextByCollection(GroupBy.CollectionNode, statementText, ref delta, ref optionEndPos, null);
			Update(_having, _havingString, _havingTokens, statementText, ref delta, ref optionEndPos, "HAVING");
			UpdateStatementTextByCollection(OrderBy.CollectionNode, statementText, ref delta, ref optionEndPos, null);

			if (_limit != null)
				_limit.WriteTo(statementText, ref delta);

			_statementText = statementText.ToString();
		}

		/// <summary>
		/// Keeps the ALL/DISTINCT words after SELECT in line with _selectOptions. _optionSpans
		/// holds the span of each option word now in the text; endPos is the place where new words
		/// are inserted.
		/// </summary>
		private void TransformDistinctOptions(StringBuilder text, ref int delta, ref int endPos)
		{
			// Distinct stands for the DISTINCT word, which takes the place of ALL; clearing it
			// leaves ALL as parsed.
			_selectOptions = base.Distinct ? SelectOption.Distinct : _selectOptions & ~SelectOption.Distinct;
			if (_selectOptions == SelectOption.None && _optionSpans == null)
				return;
			if (_selectOptions == SelectOption.None && _optionSpans != null)
			{
				// remove all options from DISTINCT clause
				int start = ((OptionSpan)_optionSpans[0])._begin;
				int end = ((OptionSpan)_optionSpans[_optionSpans.Count - 1])._end;

				// Removes everything from the first option word to the last, in one piece.
				text.Remove(start, end - start);

				_optionSpans = null;
				delta += start - end;
				endPos = start;
				return;
			}
			if (_selectOptions != SelectOption.None && _optionSpans == null)
			{
				// add new options to DISTINCT clause
				_optionSpans = new ArrayList();
				string str = BuildOptionsString(_selectOptions, _optionSpans);
				// Spans from BuildOptionsString are relative to the inserted string, so endPos is
				// added to make them positions in the text.
				text.Insert(endPos, str);
				foreach (OptionSpan tokenPos in _optionSpans)
				{
					tokenPos._begin += endPos;
					tokenPos._end += endPos;
				}
				delta += str.Length;
				endPos += str.Length;
			}
			else if (_selectOptions != SelectOption.None && _optionSpans != null)
			{
				SelectOption options = _selectOptions;
				endPos = ((OptionSpan)_optionSpans[_optionSpans.Count - 1])._end;
				for (int i = 0; i < _optionSpans.Count; i++)
				{
					OptionSpan tokenPos = (OptionSpan)_optionSpans[i];
					SelectOption option = tokenPos.Flag;
					if ((_selectOptions & option) != 0)
					{
						// A word that stays moves back by the words removed before it.
						options &= ~tokenPos.Flag;
						tokenPos.Shift(delta);
					}
					else
					{
						// Removes words for options that are no longer set. i is stepped back so
						// the next entry, which moves down one place, is not skipped.
						text.Remove(tokenPos._begin + delta, tokenPos._end - tokenPos._begin);
						delta -= tokenPos._end - tokenPos._begin;
						endPos -= tokenPos._end - tokenPos._begin;
						_optionSpans.RemoveAt(i--);
					}
				}

				// options now holds only the flags that had no word in the text; these are
				// appended after the words that remain.
				if (options != SelectOption.None)
				{
					var newOptions = new ArrayList();
					string str = BuildOptionsString(options, newOptions);
					foreach (OptionSpan tokenPos in newOptions)
					{
						tokenPos._begin += endPos;
						tokenPos._end += endPos;
					}
					_optionSpans.AddRange(newOptions);
					text.Insert(endPos, str);
					endPos += str.Length;
					delta += str.Length;
				}

				if (_selectOptions == SelectOption.Distinct)
					base.Distinct = true;
			}
		}

		private static SelectOption GetCommandOptions(int tokenId)
		{
			SelectOption option = SelectOption.None;
			switch (tokenId)
			{
				case SqlTokens.All:
					option = SelectOption.All;
					break;
				case SqlTokens.Distinct:
					option = SelectOption.Distinct;
					break;
			}
			return option;
		}

		/// <summary>
		/// Gives each word a span relative to the returned string, not counting its leading space.
		/// Example: All|Distinct gives " all distinct", with all at 1..4 and distinct at 5..13.
		/// </summary>
		private static string BuildOptionsString(SelectOption options, ArrayList newOptions)
		{
			var resultStr = new StringBuilder();

			if ((options & SelectOption.All) != 0)
			{
				var tokenPos = new OptionSpan(SelectOption.All);
				tokenPos._begin = resultStr.Length + 1;
				resultStr.Append(" " + All);
				tokenPos._end = resultStr.Length;
				newOptions.Add(tokenPos);
			}

			if ((options & SelectOption.Distinct) != 0)
			{
				var tokenPos = new OptionSpan(SelectOption.Distinct);
				tokenPos._begin = resultStr.Length + 1;
				resultStr.Append(" " + Distinct);
				tokenPos._end = resultStr.Length;
				newOptions.Add(tokenPos);
			}

			return resultStr.ToString();
		}

		/// <summary>
		/// Notify the statement about changes.
		/// </summary>
		protected override bool Prepare()
		{
			// Bound columns mean the text came from parsing, so it is edited in place to keep the
			// user's formatting; otherwise the text is built from nothing.
			if (Columns.CollectionNode.Node.Binded)
				UpdateCustomStatementText();
			else
				UpdateSQLite();
			return true;
		}

		/// <summary>
		/// Handles select options
		/// </summary>
		/// <param name="token">Token.</param>
		/// <returns>
		/// <b>true</b> for valid option; otherwise <b>false</b>. 
		/// </returns>
		protected override bool TryAddOption(object token)
		{
			var token1 = (Token)token;
			SelectOption option = GetCommandOptions(token1.Id);
			if (option != SelectOption.None)
			{
				if (_optionSpans == null)
					_optionSpans = new ArrayList();

				// Records where the word lies in the text, so later changes to the options can
				// remove or keep it precisely.
				var tokenPos = new OptionSpan(option);
				tokenPos._begin = token1.StartPosition;
				tokenPos._end = token1.EndPosition;
				_optionSpans.Add(tokenPos);
				_selectOptions |= option;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks whether the specified keyword is handled by parser.
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>
		/// <b>true</b> if the specified keyword is handled by parser; otherwise <b>false</b> 
		/// </returns>
		protected override bool TryConsumeToken(int id)
		{
			// Consumes a listed id once, then lets later uses fall through to the base rule.
			if (_unhandledKeywords.IndexOf(id) != -1)
			{
				_unhandledKeywords.Remove(id);
				return true;
			}
			return base.TryConsumeToken(id);
		}

		/// <summary>
		/// Gets or sets information about LIMIT statement.
		/// </summary>
		public SQLiteSelectLimit Limit
		{
			get { return _limit; }

			set
			{
				if (_limit != value)
				{
					// Replaces the old clause's inclusive span if there is one; otherwise the new
					// clause is appended at the end of the text, before a closing semicolon.
					if (_statementText == null)
						_statementText = string.Empty;

					int limitPos;
					if (_limit != null)
					{
						limitPos = _limit._begin;
						_statementText = _statementText.Remove(_limit._begin, _limit._end - _limit._begin + 1);
					}
					else if (_statementText != String.Empty)
						limitPos = _statementText.TrimEnd().TrimEnd(';').Length;
					else
						limitPos = 0;

					if (value != null)
						_statementText = _statementText.Insert(limitPos, " " + value);
					_limit = value;
					if (_limit != null)
					{
						// Skips the space inserted in front of the clause; _end is inclusive.
						// Example: limitPos 30 and "LIMIT 5" give 31..37.
						_limit._begin = limitPos + 1;
						_limit._end = limitPos + value.ToString().Length;
					}
				}
			}
		}

		internal SelectOption SelectOptions
		{
			get { return _selectOptions; }
			set { _selectOptions = value; base.Distinct = (value & SelectOption.Distinct) != 0; }
		}

		/// <summary>
		/// Resets SelectStatement, removes all attached collections, event handlers and references to other objects.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_limit = null;
			_optionSpans = null;
			SelectOptions = SelectOption.None;
		}

		/// <summary>
		/// Returns the ' AS ' keyword
		/// </summary>
		protected override string AsKeyword
		{
			get
			{
				return " AS ";
			}
		}

		private class OptionSpan : SelectStatementNode
		{
			public readonly SelectOption Flag;

			public OptionSpan(SelectOption option)
			{
				this.Flag = option;
			}
		}
	}
}
