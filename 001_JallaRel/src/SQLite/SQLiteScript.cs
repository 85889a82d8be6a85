namespace JallaRel.SQLite
{
	using System;
	using System.IO;
	using System.Text;
	using System.ComponentModel;
	using System.Drawing.Design;
	using JallaRel.Common;
	
	[Designer("JallaRel.SQLite.Design.SQLiteScriptDesigner, JallaRel.SQLite.Design")]
    [ResourceDescription("DbScript_Description")]
	public class SQLiteScript : DbScript
	{
		public SQLiteScript() : this(null, (SQLiteConnection)null)
		{
		}

		public SQLiteScript(string scriptText) : this(scriptText, null)
		{
		}

		public SQLiteScript(string scriptText, SQLiteConnection connection)
			: base(new Lexer(scriptText, SQLiteKeywords.LS, SQLiteKeywords.TS, LexerBehavior.HaveNational | LexerBehavior.LimitNameLength))
		{
			Connection = connection;
			ScriptText = scriptText;
		}

		public SQLiteScript(Stream stream) : this(stream, (SQLiteConnection)null)
		{
		}
		
		public SQLiteScript(TextReader reader) : this(reader, (SQLiteConnection)null)
		{
		}

		public SQLiteScript(Stream stream, SQLiteConnection connection)
			: base(new Lexer(new StreamReader(stream, Encoding.Default), SQLiteKeywords.LS, SQLiteKeywords.TS, LexerBehavior.HaveNational))
		{
			Connection = connection;
		}

		public SQLiteScript(TextReader reader, SQLiteConnection connection)
			: base(new Lexer(reader, SQLiteKeywords.LS, SQLiteKeywords.TS, LexerBehavior.HaveNational))
		{
			Connection = connection;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		[DefaultValue(null)]
		[MergableProperty(false)]
		[Category("Behavior")]
		[Editor("JallaRel.SQLite.Design.SQLiteConnectionEditor, JallaRel.SQLite.Design", typeof(UITypeEditor))]
        [ResourceDescription("DbScript_Connection")]
		new public SQLiteConnection Connection
		{
			get { return (SQLiteConnection)base.Connection; }
			set { base.Connection = value; }
		}

		[Category("Data")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Editor("JallaRel.SQLite.Design.SQLiteScriptTextEditor, JallaRel.SQLite.Design", typeof(UITypeEditor))]
        [ResourceDescription("SQLiteScript_ScriptText")]
		public override string ScriptText
		{
			get { return base.ScriptText; }
			set { base.ScriptText = value; }
		}

		protected override bool TryGetNextStatement(out SqlStatement sqlStatement)
		{
			if (lexer.TextReader != null)
				lexer.BeginBlock();
			
			Token firstToken = lexer.PeekNextToken();
			Token token;

			bool hasBody = false;
			do
			{
				token = lexer.GetNextToken();

				// A statement ends at end of input, at a semicolon unless a body has been seen, or
				// at END only when it is the first token on its line.
				if (token.Type == TokenType.EndOfStream ||
					token.Id == (int)Tokens.SCOLON && !hasBody ||
					token.Id == (int)Tokens.END && token.LineBegin == token.StartPosition)
				{
					if (firstToken.StartPosition < token.StartPosition)
					{
						// Only reader-based input captures text; string input yields null text.
						string text = (lexer.TextReader != null) ? lexer.EndBlock(token) : null;
						// The length leaves out the delimiter: first token at 10, semicolon at 25
						// gives 15.
						sqlStatement = CreateSqlStatement(firstToken.StartPosition,
							token.StartPosition - firstToken.StartPosition, firstToken.LineNumber,
							firstToken.LinePosition, text, SqlStatementType.Any);
						return true;
					}
					else
					{
						// Nothing precedes the delimiter, as with ";;", so no empty statement is
						// returned and the next token starts the statement.
						firstToken = lexer.PeekNextToken();
					}
				}
				else
				{
					lexer.PeekPreviousToken();
					Token nextToken = lexer.PeekNextToken();
					// Once set, hasBody stays true for the rest of this statement, so later
					// semicolons no longer split it. CREATE counts only as the statement's first
					// token followed by IS.
					hasBody = hasBody || token.Id == (int)Tokens.CASE ||
						nextToken.Id == (int)Tokens.IS && token.Id == (int)Tokens.CREATE && token.StartPosition == firstToken.StartPosition;
				}
			}
			while (token.Type != TokenType.EndOfStream);

			sqlStatement = null;

			return false;
		}
	}
}
