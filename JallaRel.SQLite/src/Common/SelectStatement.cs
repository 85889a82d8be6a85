using System;
using System.Collections;
using System.Text;

namespace JallaRel.Common
{
	/// <summary>
	/// Base of the SELECT statement classes. Parsing reads the column list, FROM, WHERE, GROUP BY,
	/// HAVING and ORDER BY of the first SELECT, and keeps where each part and each item stands in
	/// the text; the derived class reads the options after SELECT and what follows the clauses
	/// (LIMIT, UNION). ToString gives the text with the edits made since, untouched parts as
	/// written.
	/// </summary>
	/// <remarks>
	/// A clause node (a collection's Node, _where, _having) spans its clause with the keyword,
	/// from StartIndex to before EndIndex; _whereTokens and _havingTokens span the condition
	/// alone. An item spans StartIndex to EndIndex inclusive. A clause not in the text has -1, or
	/// StartIndex = EndIndex at the place it goes.
	/// </remarks>
	public abstract class SelectStatement
	{
		private const string Parentheses = "Invalid parentheses count.";

		internal string _statementText;
		internal bool _throwError;
		internal readonly SelectStatementNode _where = new SelectStatementNode();
		internal string _whereString;
		internal readonly SelectStatementNode _whereTokens = new SelectStatementNode();
		internal readonly SelectStatementNode _having = new SelectStatementNode();
		internal string _havingString;
		internal readonly SelectStatementNode _havingTokens = new SelectStatementNode();

		private readonly string _quoteStart;
		private readonly string _quoteEnd;
		private readonly SelectColumnCollection _columns;
		private readonly SelectTableCollection _tables;
		private readonly SelectColumnCollection _groupBy;
		private readonly SelectColumnCollection _orderBy;
		private Token _selectToken;
		private bool _distinct;

		protected SelectStatement(string quoteStart, string quoteEnd)
		{
			_quoteStart = quoteStart;
			_quoteEnd = quoteEnd;
			_columns = new SelectColumnCollection(this, string.Empty, true);
			_tables = new SelectTableCollection(this, "FROM");
			_groupBy = new SelectColumnCollection(this, "GROUP BY", false);
			_orderBy = new SelectColumnCollection(this, "ORDER BY", false);
		}

		public SelectColumnCollection Columns
		{
			get { return _columns; }
		}

		public SelectTableCollection Tables
		{
			get { return _tables; }
		}

		public SelectColumnCollection GroupBy
		{
			get { return _groupBy; }
		}

		public SelectColumnCollection OrderBy
		{
			get { return _orderBy; }
		}

		/// <summary>
		/// The WHERE condition without the keyword; null or empty for none.
		/// </summary>
		public string Where
		{
			get { return _whereString; }
			set
			{
				_whereString = value;
				_where.Update();
			}
		}

		public bool Distinct
		{
			get { return _distinct; }
			set { _distinct = value; }
		}

		internal Token SelectToken
		{
			get { return _selectToken; }
		}

		internal string QuoteStart
		{
			get { return _quoteStart; }
		}

		internal string QuoteEnd
		{
			get { return _quoteEnd; }
		}

		protected abstract string AsKeyword { get; }

		protected abstract object CreateLexer();

		/// <summary>
		/// Reads what follows the clauses, starting at Current; must move the lexer on.
		/// </summary>
		protected abstract bool ParseTail(object lexer);

		/// <summary>
		/// Moves the lexer from the WHERE keyword (where true) or the HAVING keyword to the token
		/// after the condition.
		/// </summary>
		protected abstract bool ParseUntilClauseEnd(object lexer, bool select);

		/// <summary>
		/// False for a keyword that ends a clause and is left to ParseTail.
		/// </summary>
		protected abstract bool IsAllowedTokenId(int id);

		/// <summary>
		/// Brings _statementText in line with the edits.
		/// </summary>
		protected abstract bool Prepare();

		/// <summary>
		/// Takes a token after SELECT as an option; false when it is none.
		/// </summary>
		protected abstract bool TryAddOption(object token);

		/// <summary>
		/// True to let a keyword that IsAllowedTokenId refuses reach ParseTail.
		/// </summary>
		protected virtual bool TryConsumeToken(int id)
		{
			return false;
		}

		/// <summary>
		/// Empties the statement; ToString then builds it from the collections.
		/// </summary>
		public virtual void Clear()
		{
			_columns.Clear();
			_tables.Clear();
			_groupBy.Clear();
			_orderBy.Clear();
			_columns.CollectionNode.Node.Update();
			_whereString = _havingString = null;
			_statementText = null;
		}

		public override string ToString()
		{
			Prepare();
			return _statementText;
		}

		/// <summary>
		/// Throws when parsing was asked to throw; otherwise returns false.
		/// </summary>
		internal bool RaiseError(string message)
		{
			if (_throwError)
				throw new InvalidOperationException(ResourceStrings.GetString(message));
			return false;
		}

		/// <summary>
		/// Parses _statementText. behavior tells which clauses fill the collections and Where;
		/// the others keep their text.
		/// </summary>
		internal bool TryParse(ParserBehavior behavior)
		{
			Lexer lexer = (Lexer)CreateLexer();
			_selectToken = lexer.GetNextToken();
			if (_selectToken.Id != SqlTokens.Select)
				return RaiseError("SELECT expected.");
			while (TryAddOption(lexer.PeekNextToken()))
				_distinct |= lexer.GetNextToken().Id == SqlTokens.Distinct;
			lexer.GetNextToken();
			if (!ParseList(lexer, _columns.CollectionNode, false, (behavior & ParserBehavior.Columns) != 0))
				return false;

			int id = lexer.Current.Id;
			if (id == SqlTokens.From)
			{
				if (!ParseList(lexer, _tables.CollectionNode, true, (behavior & ParserBehavior.Tables) != 0))
					return false;
			}
			else if (id == SqlTokens.Where || id == SqlTokens.Group || id == SqlTokens.Having || id == SqlTokens.Order)
				return RaiseError("FROM expected.");
			if (lexer.Current.Id == SqlTokens.Where &&
				!ParseCondition(lexer, true, _where, _whereTokens, (behavior & ParserBehavior.Where) != 0, out _whereString))
				return false;
			if (lexer.Current.Id == SqlTokens.Group && !ParseList(lexer, _groupBy.CollectionNode, true, (behavior & ParserBehavior.GroupBy) != 0))
				return false;
			if (lexer.Current.Id == SqlTokens.Having &&
				!ParseCondition(lexer, false, _having, _havingTokens, (behavior & ParserBehavior.Having) != 0, out _havingString))
				return false;
			bool ordered = lexer.Current.Id == SqlTokens.Order;
			if (ordered && !ParseList(lexer, _orderBy.CollectionNode, true, (behavior & ParserBehavior.OrderBy) != 0))
				return false;

			while (lexer.Current.Type != TokenType.EOS)
			{
				Token token = lexer.Current;
				if (token.Id == SqlTokens.Select || token.Id == SqlTokens.All)
				{
					// A SELECT after UNION: its ORDER BY and LIMIT belong to the whole statement.
					if (!SkipSelect(lexer))
						return false;
				}
				else if (token.Id == SqlTokens.Order && !ordered)
				{
					ordered = true;
					if (!ParseList(lexer, _orderBy.CollectionNode, true, (behavior & ParserBehavior.OrderBy) != 0))
						return false;
				}
				else if (token.Type == TokenType.Keyword && !IsAllowedTokenId(token.Id) && !TryConsumeToken(token.Id))
					return RaiseError("Unexpected " + token + ".");
				else if (!ParseTail(lexer))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the column list (Current is its first token) or a FROM, GROUP BY or ORDER BY
		/// clause (Current is the keyword). Items end at commas outside brackets, and in FROM also
		/// before a join.
		/// </summary>
		private bool ParseList(Lexer lexer, SelectStatementCollection collection, bool keyword, bool fill)
		{
			Token first = lexer.Current;
			if (keyword)
			{
				if (first.Id != SqlTokens.From && lexer.GetNextToken().Id != SqlTokens.By)
					return RaiseError("BY expected.");
				lexer.GetNextToken();
			}
			bool tables = collection == _tables.CollectionNode;
			var items = new ArrayList();
			var item = new ArrayList();
			int depth = 0;
			for (Token token = lexer.Current; depth > 0 || !EndsList(token); token = lexer.GetNextToken())
			{
				if (token.Type == TokenType.EOS)
					return RaiseError(Parentheses);
				if (token.Id == SqlTokens.OpenParen)
					depth++;
				else if (token.Id == SqlTokens.CloseParen && --depth < 0)
					return RaiseError(Parentheses);
				if (depth == 0 && (token.Id == SqlTokens.Comma ||
					tables && IsJoin(token) && item.Count > 0 && !IsJoin((Token)item[item.Count - 1])))
				{
					if (item.Count == 0)
						return RaiseError("Item expected before " + token + ".");
					items.Add(item);
					item = new ArrayList();
					if (token.Id == SqlTokens.Comma)
						continue;
				}
				item.Add(token);
			}
			if (item.Count == 0)
				return RaiseError("Item expected before " + lexer.Current + ".");
			items.Add(item);

			SelectStatementNode node = collection.Node;
			node.StartIndex = first.StartPosition;
			node.EndIndex = lexer.PeekPreviousToken().EndPosition;
			node.Bind();
			if (!fill)
				return true;
			var nodes = new ArrayList();
			foreach (ArrayList tokens in items)
			{
				SelectStatementNode n = tables ? (SelectStatementNode)CreateTable(tokens) : CreateColumn(tokens, collection == _columns.CollectionNode);
				n.Bind();
				nodes.Add(n);
			}
			if (tables)
				_tables.AddRangeItems(nodes);
			else
				((SelectColumnCollection)collection.List).AddRangeItems(nodes);
			return true;
		}

		/// <summary>
		/// A column: a name of up to four parts or an expression, with an alias in the select
		/// list only.
		/// </summary>
		private SelectColumn CreateColumn(ArrayList tokens, bool alias)
		{
			string aliasText = string.Empty;
			int end = alias ? TakeAlias(tokens, 0, tokens.Count, out aliasText) : tokens.Count;
			int start = ((Token)tokens[0]).StartPosition;
			int last = ((Token)tokens[tokens.Count - 1]).EndPosition - 1;
			string[] parts = NameParts(tokens, 0, end, 4);
			if (parts == null)
				return new SelectColumn(string.Empty, string.Empty, string.Empty, string.Empty, aliasText, Text(tokens, 0, end), start, last);
			return new SelectColumn(parts[0], parts[1], parts[2], parts[3], aliasText, null, start, last);
		}

		/// <summary>
		/// A table: join words, a name of up to three parts or a bracketed sub-select, an alias,
		/// and the ON or USING part of a join.
		/// </summary>
		private SelectTable CreateTable(ArrayList tokens)
		{
			int join = 0;
			while (join < tokens.Count && IsJoin((Token)tokens[join]))
				join++;
			int on = join;
			for (int depth = 0; on < tokens.Count; on++)
			{
				Token token = (Token)tokens[on];
				if (depth == 0 && (token.Id == SqlTokens.On || token.Id == SqlTokens.Using))
					break;
				depth += token.Id == SqlTokens.OpenParen ? 1 : token.Id == SqlTokens.CloseParen ? -1 : 0;
			}
			string alias;
			int end = TakeAlias(tokens, join, on, out alias);
			string[] parts = NameParts(tokens, join, end, 3);
			string subQuery = null;
			if (parts == null)
			{
				parts = new string[] { string.Empty, string.Empty, null };
				if (end > join && ((Token)tokens[join]).Id == SqlTokens.OpenParen)
					subQuery = Text(tokens, join, end);
				else if (end > join)
					parts[2] = Text(tokens, join, end);
			}
			var table = new SelectTable(parts[0], parts[1], parts[2], alias, subQuery,
				((Token)tokens[0]).StartPosition, ((Token)tokens[tokens.Count - 1]).EndPosition - 1);
			if (join > 0)
				table.JoinKeyword = Text(tokens, 0, join);
			if (on < tokens.Count)
				table.JoinOn = Text(tokens, on, tokens.Count);
			return table;
		}

		/// <summary>
		/// Takes an alias off the end of tokens[from..to): a word after AS, or a name right after a
		/// name, a literal or a closing bracket. Returns where the rest ends.
		/// </summary>
		private static int TakeAlias(ArrayList tokens, int from, int to, out string alias)
		{
			alias = string.Empty;
			if (to - from < 2)
				return to;
			Token last = (Token)tokens[to - 1];
			Token before = (Token)tokens[to - 2];
			if (before.Id == SqlTokens.As && to - from > 2)
				to -= 2;
			else if (last.Type == TokenType.ID && (before.Type == TokenType.ID || before.Type == TokenType.Int ||
				before.Type == TokenType.Float || before.Type == TokenType.String || before.Id == SqlTokens.CloseParen))
				to--;
			else
				return to;
			alias = last.ToString();
			return to;
		}

		/// <summary>
		/// The parts of a dotted name in tokens[from..to), right-aligned in an array of size
		/// (unused parts empty); null if the tokens are no such name. The last part may be *.
		/// </summary>
		private static string[] NameParts(ArrayList tokens, int from, int to, int size)
		{
			int count = (to - from + 1) / 2;
			if (to <= from || (to - from) % 2 == 0 || count > size)
				return null;
			string[] parts = new string[size];
			for (int i = 0; i < size; i++)
				parts[i] = string.Empty;
			for (int i = from; i < to; i++)
			{
				Token token = (Token)tokens[i];
				if ((i - from) % 2 == 1)
				{
					if (token.Id != SqlTokens.Dot)
						return null;
				}
				else if (token.Type == TokenType.ID || token.Type == TokenType.Keyword || token.Id == SqlTokens.Asterisk && i == to - 1)
					parts[size - count + (i - from) / 2] = token.ToString();
				else
					return null;
			}
			return parts;
		}

		/// <summary>
		/// Reads a WHERE or HAVING clause; Current is its keyword.
		/// </summary>
		private bool ParseCondition(Lexer lexer, bool where, SelectStatementNode clause, SelectStatementNode condition, bool fill, out string text)
		{
			Token keyword = lexer.Current;
			Token first = lexer.PeekNextToken();
			text = null;
			if (!ParseUntilClauseEnd(lexer, where))
				return false;
			Token last = lexer.PeekPreviousToken();
			if (last == keyword)
				return RaiseError("Condition expected after " + keyword + ".");
			clause.StartIndex = keyword.StartPosition;
			condition.StartIndex = first.StartPosition;
			clause.EndIndex = condition.EndIndex = last.EndPosition;
			clause.Bind();
			condition.Bind();
			if (fill)
				text = _statementText.Substring(first.StartPosition, last.EndPosition - first.StartPosition);
			return true;
		}

		/// <summary>
		/// Skips a SELECT that follows UNION up to its ORDER BY, LIMIT or the end, and marks that
		/// place as where a new ORDER BY goes.
		/// </summary>
		private bool SkipSelect(Lexer lexer)
		{
			int depth = 0;
			for (Token token = lexer.Current; token.Type != TokenType.EOS && (depth > 0 || !(token.Id == SqlTokens.Semicolon ||
				token.Id == SqlTokens.Order || token.Type == TokenType.Keyword && !IsAllowedTokenId(token.Id))); token = lexer.GetNextToken())
				depth += token.Id == SqlTokens.OpenParen ? 1 : token.Id == SqlTokens.CloseParen ? -1 : 0;
			_orderBy.CollectionNode.Node.StartIndex = _orderBy.CollectionNode.Node.EndIndex = lexer.PeekPreviousToken().EndPosition;
			return depth == 0 || RaiseError(Parentheses);
		}

		private bool EndsList(Token token)
		{
			int id = token.Id;
			return token.Type == TokenType.EOS || id == SqlTokens.Semicolon || token.Type == TokenType.Keyword &&
				(id == SqlTokens.From || id == SqlTokens.Where || id == SqlTokens.Group || id == SqlTokens.Having ||
				id == SqlTokens.Order || id == SqlTokens.Union || !IsAllowedTokenId(id));
		}

		private static bool IsJoin(Token token)
		{
			switch (token.Id)
			{
				case SqlTokens.Inner:
				case SqlTokens.Left:
				case SqlTokens.Right:
				case SqlTokens.Full:
				case SqlTokens.Outer:
				case SqlTokens.Cross:
				case SqlTokens.Join:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The text from the start of tokens[from] to the end of tokens[to - 1].
		/// </summary>
		private string Text(ArrayList tokens, int from, int to)
		{
			int start = ((Token)tokens[from]).StartPosition;
			return _statementText.Substring(start, ((Token)tokens[to - 1]).EndPosition - start);
		}

		/// <summary>
		/// Brings a list clause in line with its collection. An unchanged clause only moves by
		/// delta. A changed one is written anew: items standing as written keep their text, the
		/// others are rendered with aliasPrefix between column and alias. An emptied clause is
		/// removed with the blanks before it; a new one goes at its own place or at endPos.
		/// endPos becomes the end of the clause.
		/// </summary>
		internal void UpdateStatementTextByCollection(SelectStatementCollection collection, StringBuilder text, ref int delta, ref int endPos, string aliasPrefix)
		{
			SelectStatementNode node = collection.Node;
			IList list = collection.List;
			bool present = node.EndIndex > node.StartIndex;
			bool changed = !node.Binded || collection.Removed.Count > 0;
			foreach (SelectStatementNode item in list)
				changed |= !item.Binded;
			if (!changed || !present && list.Count == 0)
			{
				node.Shift(delta);
				foreach (SelectStatementNode item in list)
					item.Shift(delta);
			}
			else
			{
				string lead = present || list.Count == 0 ? string.Empty : " ";
				var clause = new StringBuilder(lead);
				if (list.Count > 0 && collection.SqlPrefix.Length > 0)
					clause.Append(collection.SqlPrefix + " ");
				string[] parts = new string[list.Count];
				for (int i = 0; i < list.Count; i++)
				{
					var item = (SelectStatementNode)list[i];
					parts[i] = item.Binded ? text.ToString(item.StartIndex + delta, item.EndIndex - item.StartIndex + 1) : item.Render(aliasPrefix);
				}
				int pos = present ? node.StartIndex + delta : node.StartIndex >= 0 ? node.StartIndex + delta : endPos;
				if (present)
				{
					int end = node.EndIndex + delta;
					while (list.Count == 0 && pos > 0 && Char.IsWhiteSpace(text[pos - 1]))
						pos--;
					text.Remove(pos, end - pos);
					delta -= end - pos;
				}
				for (int i = 0; i < list.Count; i++)
				{
					var item = (SelectStatementNode)list[i];
					var table = item as SelectTable;
					if (i > 0)
						clause.Append(table != null && !Utils.IsEmpty(table.JoinKeyword) ? " " : ", ");
					item.StartIndex = pos + clause.Length;
					clause.Append(parts[i]);
					item.EndIndex = pos + clause.Length - 1;
					item.Bind();
				}
				text.Insert(pos, clause.ToString());
				delta += clause.Length;
				node.StartIndex = pos + lead.Length;
				node.EndIndex = pos + clause.Length;
				node.Bind();
				collection.Removed.Clear();
			}
			if (node.EndIndex > node.StartIndex)
				endPos = node.EndIndex;
		}

		/// <summary>
		/// Brings a WHERE or HAVING clause in line with value, its condition. A changed condition
		/// replaces the old one after the keyword as written; an empty one removes the clause with
		/// the blanks before it; a new clause goes at endPos. endPos becomes the end of the clause.
		/// </summary>
		internal void Update(SelectStatementNode clause, string value, SelectStatementNode condition, StringBuilder text, ref int delta, ref int endPos, string keyword)
		{
			bool present = clause.EndIndex > clause.StartIndex;
			if (clause.Binded || !present && Utils.IsEmpty(value))
			{
				clause.Shift(delta);
				condition.Shift(delta);
			}
			else if (Utils.IsEmpty(value))
			{
				int pos = clause.StartIndex + delta;
				int end = clause.EndIndex + delta;
				while (pos > 0 && Char.IsWhiteSpace(text[pos - 1]))
					pos--;
				text.Remove(pos, end - pos);
				delta -= end - pos;
				clause.StartIndex = clause.EndIndex = condition.StartIndex = condition.EndIndex = -1;
			}
			else if (present)
			{
				clause.Shift(delta);
				condition.Shift(delta);
				int change = value.Length - (condition.EndIndex - condition.StartIndex);
				text.Remove(condition.StartIndex, condition.EndIndex - condition.StartIndex);
				text.Insert(condition.StartIndex, value);
				condition.EndIndex += change;
				clause.EndIndex += change;
				delta += change;
			}
			else
			{
				string s = " " + keyword + " " + value;
				text.Insert(endPos, s);
				clause.StartIndex = endPos + 1;
				clause.EndIndex = condition.EndIndex = endPos + s.Length;
				condition.StartIndex = condition.EndIndex - value.Length;
				delta += s.Length;
			}
			clause.Bind();
			if (clause.EndIndex > clause.StartIndex)
				endPos = clause.EndIndex;
		}
	}
}
