using System.Collections;
using System.ComponentModel;
using System.Data.Common;

namespace JallaRel.Common
{
	/// <summary>
	/// A script of SQL statements. The derived class splits the script into statements;
	/// Execute runs them one after another on the open connection.
	/// </summary>
	public abstract class DbScript : Component
	{
		internal Lexer lexer;
		private DbConnection connection;
		private string scriptText;
		private ArrayList statements;

		internal DbScript(Lexer lexer)
		{
			this.lexer = lexer;
		}

		public DbConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		/// <summary>
		/// The text of the script; null for a script read from a stream or reader. Setting it
		/// makes the script read the new text.
		/// </summary>
		public virtual string ScriptText
		{
			get { return scriptText; }
			set
			{
				scriptText = value;
				statements = null;
				lexer.Reset(value);
			}
		}

		/// <summary>
		/// The statements of the script. The script is split the first time; a stream or reader
		/// is read only once.
		/// </summary>
		public SqlStatement[] Statements
		{
			get
			{
				if (statements == null)
				{
					statements = new ArrayList();
					SqlStatement statement;
					while (TryGetNextStatement(out statement))
						statements.Add(statement);
				}
				return (SqlStatement[])statements.ToArray(typeof(SqlStatement));
			}
		}

		/// <summary>
		/// Runs the statements in order on Connection, which must be open. The first statement
		/// that fails stops the script with its exception.
		/// </summary>
		public void Execute()
		{
			Utils.CheckConnectionOpen(connection);
			foreach (SqlStatement statement in Statements)
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = statement.Text;
					command.ExecuteNonQuery();
				}
		}

		/// <summary>
		/// Reads the next statement; false at the end of the script.
		/// </summary>
		protected abstract bool TryGetNextStatement(out SqlStatement sqlStatement);

		/// <summary>
		/// A statement with text null takes its text from ScriptText by offset and length.
		/// </summary>
		internal SqlStatement CreateSqlStatement(int offset, int length, int line, int column, string text, SqlStatementType type)
		{
			return new SqlStatement(offset, length, line, column, text ?? scriptText.Substring(offset, length), type);
		}
	}
}
