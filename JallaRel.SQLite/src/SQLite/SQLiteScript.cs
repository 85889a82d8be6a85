/*
 * Splits SQLite script text into statements for the DbScript base, using a Lexer built with the
 * SQLite symbol and keyword tables. The constructors create that lexer from a string, stream or
 * reader and attach an optional connection. Each call to TryGetNextStatement cuts out the next
 * statement, counting CASE and trigger BEGIN bodies so that semicolons inside them don't split it.
 */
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
		public SQLiteScript() : this((string)null, null)
		{
		}

		public SQLiteScript(string scriptText) : this(scriptText, null)
		{
		}

		/// <summary>
		/// Only this constructor adds LimitNameLength and assigns ScriptText; the stream and reader
		/// constructors take their text from the reader instead.
		/// </summary>
		public SQLiteScript(string scriptText, SQLiteConnection connection)
			: base(new Lexer(scriptText, SQLiteKeywords.symbolCodes, SQLiteKeywords.keywordNames, LexerBehavior.HaveNational | LexerBehavior.LimitNameLength))
		{
			Connection = connection;
			ScriptText = scriptText;
		}

		public SQLiteScript(Stream stream) : this(stream, null)
		{
		}
		
		public SQLiteScript(TextReader reader) : this(reader, null)
		{
		}

		/// <summary>
		/// The stream is decoded with Encoding.Default.
		/// </summary>
		public SQLiteScript(Stream stream, SQLiteConnection connection)
			: base(new Lexer(new StreamReader(stream, Encoding.Default), SQLiteKeywords.symbolCodes, SQLiteKeywords.keywordNames, LexerBehavior.HaveNational))
		{
			Connection = connection;
		}

		public SQLiteScript(TextReader reader, SQLiteConnection connection)
			: base(new Lexer(reader, SQLiteKeywords.symbolCodes, SQLiteKeywords.keywordNames, LexerBehavior.HaveNational))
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
			// With reader input, BeginBlock starts recording so that EndBlock can return the
			// statement's text; string input leaves the text null and passes only position and
			// length.
			if (lexer.TextReader != null)
				lexer.BeginBlock();
			
			Token firstToken = lexer.PeekNextToken();
			Token token;

			// Counts the open CASE or trigger BEGIN bodies; a semicolon ends a statement only when
			// this is zero.
			int body = 0;
			do
			{
				token = lexer.GetNextToken();

				// A statement ends at end of input, or at a semicolon outside a body: CASE ... END,
				// or BEGIN ... END in a statement that starts with CREATE (a trigger).
				if (token.Type == TokenType.EOS ||
					token.Id == (int)Tokens.SCOLON && body == 0)
				{
					// An empty statement is skipped: in "; SELECT 1;" the first ';' starts where
					// the peeked first token does, so scanning restarts at SELECT.
					if (firstToken.StartPosition < token.StartPosition)
					{
						string text = (lexer.TextReader != null) ? lexer.EndBlock(token) : null;
						// The length stops before the terminator: for "SELECT 1;" it is 8 - 0 = 8.
						sqlStatement = CreateSqlStatement(firstToken.StartPosition,
							token.StartPosition - firstToken.StartPosition, firstToken.LineNumber,
							firstToken.LinePosition, text, SqlStatementType.Any);
						return true;
					}
					else
					{
						firstToken = lexer.PeekNextToken();
						lexer.BeginBlock();
					}
				}
				else
				{
					lexer.PeekPreviousToken();
					// Bodies nest; each END closes the innermost one.
					if (token.Id == (int)Tokens.CASE || token.Id == (int)Tokens.BEGIN && firstToken.Id == (int)Tokens.CREATE)
						body++;
					else if (token.Id == (int)Tokens.END && body > 0)
						body--;
				}
			}
			while (token.Type != TokenType.EOS);

			// Reached only when the input ends with no non-empty statement left.
			sqlStatement = null;

			return false;
		}
	}
}
