using System;
using System.Data.Common;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// A provider's connections at design time: the connection editor and new connections.
	/// </summary>
	public abstract class ConnectionHelperService
	{
		public abstract ConnectionEditorForm CreateConnectionEditorForm(IServiceProvider provider);

		public abstract DbConnection CreateConnection();
	}

	/// <summary>
	/// A connection as a designer offers it: its connection string, or a reference to a stored
	/// connection string, and the connection component it stands for.
	/// </summary>
	public class DesignConnection
	{
		private string connectionString = "";
		private string name = "";

		public string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value == null ? "" : value; }
		}

		/// <summary>
		/// The expression that the connection string is read from (as "ConnectionStrings:Name"),
		/// or null for a connection string held inline.
		/// </summary>
		public string PropertyReference;

		public string Name
		{
			get { return name; }
			set { name = value == null ? "" : value; }
		}

		public string StoredConnectionStringName;

		public string SourceType;

		public object ConnectionComponent;

		public override string ToString()
		{
			return name.Length > 0 ? name : connectionString;
		}
	}
}
