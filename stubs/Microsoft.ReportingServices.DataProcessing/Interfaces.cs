// Stand-in: Reporting Services' data processing interfaces (Microsoft.ReportingServices.DataProcessing),
// which a report server calls on a data extension. Reporting Services is not here; only the members
// that the reporting extension, its query designer and a report server use are declared.
using System;

namespace Microsoft.ReportingServices.DataProcessing
{
	public enum CommandType
	{
		Text = 1,
		StoredProcedure = 4,
		TableDirect = 512
	}

	public enum CommandBehavior
	{
		SingleResult = 1,
		SchemaOnly = 2
	}

	public interface IExtension
	{
		string LocalizedName { get; }

		void SetConfiguration(string configuration);
	}

	public interface IDbConnection : IDisposable, IExtension
	{
		string ConnectionString { get; set; }

		int ConnectionTimeout { get; }

		void Open();

		void Close();

		IDbTransaction BeginTransaction();

		IDbCommand CreateCommand();
	}

	/// <summary>
	/// A connection that takes the credentials of the report's data source.
	/// </summary>
	public interface IDbConnectionExtension : IDbConnection
	{
		string Impersonate { set; }

		bool IntegratedSecurity { get; set; }

		string UserName { set; }

		string Password { set; }
	}

	public interface IDbTransaction : IDisposable
	{
		void Commit();

		void Rollback();
	}

	public interface IDbCommand : IDisposable
	{
		string CommandText { get; set; }

		int CommandTimeout { get; set; }

		CommandType CommandType { get; set; }

		IDataParameterCollection Parameters { get; }

		IDbTransaction Transaction { get; set; }

		IDataParameter CreateParameter();

		IDataReader ExecuteReader(CommandBehavior behavior);

		void Cancel();
	}

	public interface IDataParameter
	{
		string ParameterName { get; set; }

		object Value { get; set; }
	}

	public interface IDataParameterCollection
	{
		int Add(IDataParameter parameter);
	}

	public interface IDataReader : IDisposable
	{
		int FieldCount { get; }

		string GetName(int fieldIndex);

		Type GetFieldType(int fieldIndex);

		int GetOrdinal(string fieldName);

		object GetValue(int fieldIndex);

		bool Read();
	}
}
