// Stand-in: Reporting Services' ConnectionWrapper (Microsoft.ReportingServices.DataExtensions), the
// base of a data extension that hands an ADO.NET connection to a report server as its IDbConnection.
// Reporting Services is not here. The wrapped System.Data connection does the work: open, close,
// transactions, commands with parameters and readers.
using System;
using Microsoft.ReportingServices.DataProcessing;

namespace Microsoft.ReportingServices.DataExtensions
{
	public abstract class ConnectionWrapper : IDbConnection
	{
		private readonly System.Data.IDbConnection connection;

		protected ConnectionWrapper(System.Data.IDbConnection underlyingConnection)
		{
			connection = underlyingConnection;
		}

		public abstract string LocalizedName { get; }

		public string ConnectionString
		{
			get { return connection.ConnectionString; }
			set { connection.ConnectionString = value; }
		}

		public int ConnectionTimeout
		{
			get { return connection.ConnectionTimeout; }
		}

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}

		public IDbTransaction BeginTransaction()
		{
			return new TransactionWrapper(connection.BeginTransaction());
		}

		public IDbCommand CreateCommand()
		{
			return new CommandWrapper(connection.CreateCommand());
		}

		/// <summary>
		/// The extension's element from the report server's configuration; the wrapper has no settings.
		/// </summary>
		public void SetConfiguration(string configuration)
		{
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}

	internal sealed class TransactionWrapper : IDbTransaction
	{
		internal readonly System.Data.IDbTransaction Transaction;

		internal TransactionWrapper(System.Data.IDbTransaction transaction)
		{
			Transaction = transaction;
		}

		public void Commit()
		{
			Transaction.Commit();
		}

		public void Rollback()
		{
			Transaction.Rollback();
		}

		public void Dispose()
		{
			Transaction.Dispose();
		}
	}

	internal sealed class CommandWrapper : IDbCommand
	{
		private readonly System.Data.IDbCommand command;
		private readonly ParameterCollectionWrapper parameters;
		private IDbTransaction transaction;

		internal CommandWrapper(System.Data.IDbCommand command)
		{
			this.command = command;
			parameters = new ParameterCollectionWrapper(command.Parameters);
		}

		public string CommandText
		{
			get { return command.CommandText; }
			set { command.CommandText = value; }
		}

		public int CommandTimeout
		{
			get { return command.CommandTimeout; }
			set { command.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return (CommandType)command.CommandType; }
			set { command.CommandType = (System.Data.CommandType)value; }
		}

		public IDataParameterCollection Parameters
		{
			get { return parameters; }
		}

		public IDbTransaction Transaction
		{
			get { return transaction; }
			set
			{
				transaction = value;
				command.Transaction = value == null ? null : ((TransactionWrapper)value).Transaction;
			}
		}

		public IDataParameter CreateParameter()
		{
			return new ParameterWrapper(command.CreateParameter());
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new DataReaderWrapper(command.ExecuteReader((System.Data.CommandBehavior)behavior));
		}

		public void Cancel()
		{
			command.Cancel();
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	internal sealed class ParameterWrapper : IDataParameter
	{
		internal readonly System.Data.IDataParameter Parameter;

		internal ParameterWrapper(System.Data.IDataParameter parameter)
		{
			Parameter = parameter;
		}

		public string ParameterName
		{
			get { return Parameter.ParameterName; }
			set { Parameter.ParameterName = value; }
		}

		public object Value
		{
			get { return Parameter.Value; }
			set { Parameter.Value = value; }
		}
	}

	internal sealed class ParameterCollectionWrapper : IDataParameterCollection
	{
		private readonly System.Data.IDataParameterCollection parameters;

		internal ParameterCollectionWrapper(System.Data.IDataParameterCollection parameters)
		{
			this.parameters = parameters;
		}

		public int Add(IDataParameter parameter)
		{
			return parameters.Add(((ParameterWrapper)parameter).Parameter);
		}
	}

	internal sealed class DataReaderWrapper : IDataReader
	{
		private readonly System.Data.IDataReader reader;

		internal DataReaderWrapper(System.Data.IDataReader reader)
		{
			this.reader = reader;
		}

		public int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public string GetName(int fieldIndex)
		{
			return reader.GetName(fieldIndex);
		}

		public Type GetFieldType(int fieldIndex)
		{
			return reader.GetFieldType(fieldIndex);
		}

		public int GetOrdinal(string fieldName)
		{
			return reader.GetOrdinal(fieldName);
		}

		public object GetValue(int fieldIndex)
		{
			return reader.GetValue(fieldIndex);
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
