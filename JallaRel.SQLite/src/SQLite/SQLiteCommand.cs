using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// A SQL text run on a SQLiteConnection. The text may hold several statements; each is
	/// compiled when the one before it has run, with the parameters its text names.
	/// </summary>
	[ToolboxItem(false)]
	[Designer("JallaRel.SQLite.Design.SQLiteCommandDesigner, JallaRel.SQLite.Design")]
	public class SQLiteCommand : DbCommandBase, ICloneable
	{
		private string commandText = "";
		private CommandType commandType = CommandType.Text;
		private SQLiteConnection connection;
		private SQLiteTransaction transaction;
		private readonly SQLiteParameterCollection parameters;

		/// <summary>
		/// The statements of the last ExecuteReader that its reader has not reached yet.
		/// </summary>
		private string pending;

		private bool parameterCheck;

		public SQLiteCommand()
			: this(null, null)
		{
		}

		public SQLiteCommand(string commandText)
			: this(commandText, null)
		{
		}

		public SQLiteCommand(string commandText, SQLiteConnection connection)
		{
			parameters = new SQLiteParameterCollection(this);
			CommandText = commandText;
			this.connection = connection;
		}

		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public override string CommandText
		{
			get { return commandText; }
			set { commandText = value ?? ""; }
		}

		[DefaultValue(CommandType.Text)]
		[RefreshProperties(RefreshProperties.All)]
		public override CommandType CommandType
		{
			get { return commandType; }
			set
			{
				if (value == CommandType.StoredProcedure)
					throw new NotSupportedException();
				commandType = value;
			}
		}

		[DefaultValue(null)]
		public new SQLiteConnection Connection
		{
			get { return connection; }
			set
			{
				if (connection != value)
					transaction = null;
				connection = value;
			}
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { Connection = (SQLiteConnection)value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new SQLiteParameterCollection Parameters
		{
			get { return parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new SQLiteTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (SQLiteTransaction)value; }
		}

		public new SQLiteParameter CreateParameter()
		{
			return new SQLiteParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		/// <summary>
		/// Statements are compiled when they run, so there is nothing to do before.
		/// </summary>
		public override void Prepare()
		{
		}

		public override void Cancel()
		{
			if (connection != null && connection.State == ConnectionState.Open)
				connection.GetInnerConnection().NativeDatabase.Interrupt();
		}

		/// <summary>
		/// Forgets the statements that a reader has not reached yet.
		/// </summary>
		internal void Close()
		{
			pending = null;
		}

		public override int ExecuteNonQuery()
		{
			Utils.CheckConnectionOpen(connection);
			string rest = GetCommandSql();
			int total = -1;
			SQLiteStatement statement;
			while ((statement = NextStatement(ref rest)) != null)
			{
				try
				{
					while (statement.StepAndCount())
					{
					}
					if (statement.ChangeCount >= 0)
						total = Math.Max(total, 0) + statement.ChangeCount;
				}
				catch (SQLiteException e)
				{
					OnError(e);
					throw;
				}
				finally
				{
					statement.Dispose();
				}
			}
			return total;
		}

		/// <summary>
		/// The first column of the first row of the first result that has columns.
		/// </summary>
		public override object ExecuteScalar()
		{
			using (SQLiteDataReader reader = ExecuteReader())
			{
				do
				{
					if (reader.FieldCount > 0)
						return reader.Read() ? reader.GetValue(0) : null;
				}
				while (reader.NextResult());
			}
			return null;
		}

		public new SQLiteDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SQLiteDataReader ExecuteReader(CommandBehavior behavior)
		{
			Utils.CheckConnectionOpen(connection);
			pending = GetCommandSql();
			SQLiteDataReader reader = new SQLiteDataReader(this, NextStatement(ref pending), behavior);
			connection.AddReader(reader);
			try
			{
				reader.ExecuteStatement();
			}
			catch
			{
				connection.RemoveReader(reader);
				if (reader.Statement != null)
					reader.Statement.Dispose();
				throw;
			}
			return reader;
		}

		/// <summary>
		/// A reader on the rows of the result from startRecord on, at most pageSize of them (every
		/// one when pageSize is 0).
		/// </summary>
		internal SQLiteDataReader ExecutePageReader(CommandBehavior behavior, int startRecord, int pageSize)
		{
			SQLiteDataReader reader = ExecuteReader(behavior);
			reader.SetPage(startRecord, pageSize);
			return reader;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		/// <summary>
		/// The next statement of the last ExecuteReader, compiled and bound; null after the last.
		/// </summary>
		internal SQLiteStatement GetNextStatement()
		{
			return NextStatement(ref pending);
		}

		/// <summary>
		/// The rowid of the last row inserted on the connection.
		/// </summary>
		internal long InsertID
		{
			get { return connection.GetInnerConnection().NativeDatabase.LastInsertRowId; }
		}

		/// <summary>
		/// When set, SQLiteCommandBuilder.DeriveParameters keeps the parameters as they are.
		/// </summary>
		[DefaultValue(false)]
		public bool ParameterCheck
		{
			get { return parameterCheck; }
			set { parameterCheck = value; }
		}

		/// <summary>
		/// Adds a parameter for each placeholder of the text: one for each name (without its
		/// prefix) where it first appears, and an unnamed one for each plain ?.
		/// </summary>
		internal void DeriveParameters()
		{
			ArrayList names = new ArrayList();
			GetStatementParameters(GetCommandSql(), names);
			foreach (string name in names)
				parameters.Add(new SQLiteParameter(name.Substring(1), null));
		}

		public object Clone()
		{
			SQLiteCommand clone = new SQLiteCommand(commandText, connection);
			clone.commandType = commandType;
			clone.transaction = transaction;
			clone.CommandTimeout = CommandTimeout;
			clone.UpdatedRowSource = UpdatedRowSource;
			clone.DesignTimeVisible = DesignTimeVisible;
			clone.ParameterCheck = ParameterCheck;
			foreach (SQLiteParameter parameter in parameters)
				clone.Parameters.Add((SQLiteParameter)parameter.Clone());
			return clone;
		}

		private string GetCommandSql()
		{
			if (commandType == CommandType.TableDirect)
				return "SELECT * FROM " + SQLiteConvert.QuoteIfRequired(commandText);
			return commandText;
		}

		private void OnError(SQLiteException e)
		{
			SQLiteInnerConnection inner = connection.GetInnerConnection();
			SQLiteMonitor.TraceException(e, inner);
			inner.AbortError(e);
			connection.OnError(connection, e);
		}

		/// <summary>
		/// Compiles the first statement of rest and binds its parameters; rest keeps the text after
		/// it. Null when rest holds no more statements.
		/// </summary>
		private SQLiteStatement NextStatement(ref string rest)
		{
			SQLiteInnerConnection inner = connection.GetInnerConnection();
			while (!String.IsNullOrEmpty(rest))
			{
				SQLiteStatement statement = new SQLiteStatement(inner, rest);
				try
				{
					statement.Prepare();
					string text = rest.Substring(0, rest.Length - statement.Tail.Length);
					rest = statement.Tail;
					if (statement.Handle == IntPtr.Zero)
					{
						statement.Dispose();
						continue;
					}
					statement.Parameters = GetStatementParameters(text, new ArrayList());
					statement.BindParameters();
					return statement;
				}
				catch (SQLiteException e)
				{
					statement.Dispose();
					OnError(e);
					throw;
				}
			}
			return null;
		}

		/// <summary>
		/// The parameters for the placeholders of one statement, in SQLite's order: a name
		/// (:name, @name, $name, ?NNN) takes a place where it first appears, each plain ? the next
		/// parameter of the collection by position. A placeholder without a parameter gets null.
		/// names receives the placeholders in that order, "?" for each plain one.
		/// </summary>
		private ArrayList GetStatementParameters(string sql, ArrayList names)
		{
			ArrayList result = new ArrayList();
			int positional = 0;
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
				int skipped = Utils.SkipQuoteOrComment(sql, i);
				if (skipped < 0)
					break;
				if (skipped > i)
					i = skipped;
				else if (c == '?' && !Char.IsDigit(next))
				{
					result.Add(positional < parameters.Count ? parameters[positional] : null);
					names.Add("?");
					positional++;
				}
				else if (c == ':' || c == '@' || c == '$' || c == '?')
				{
					int end = i + 1;
					while (end < sql.Length && (Char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
						end++;
					if (end == i + 1)
						continue;
					string name = sql.Substring(i, end - i);
					if (!names.Contains(name))
					{
						names.Add(name);
						result.Add(FindParameter(name));
					}
					i = end - 1;
				}
			}
			return result;
		}

		/// <summary>
		/// The parameter of that name, with or without its prefix, in any case.
		/// </summary>
		private SQLiteParameter FindParameter(string name)
		{
			foreach (SQLiteParameter parameter in parameters)
			{
				if (String.Compare(parameter.ParameterName.TrimStart(':', '@', '$'), name.Substring(1), true, CultureInfo.InvariantCulture) == 0)
					return parameter;
			}
			return null;
		}
	}
}
