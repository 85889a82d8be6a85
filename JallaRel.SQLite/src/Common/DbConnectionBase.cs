using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace JallaRel.Common
{
	/// <summary>
	/// The shared part of the provider's connection: the connection string and its parsed options,
	/// the inner connection while open, and the readers open on it.
	/// </summary>
	public abstract class DbConnectionBase : DbConnection
	{
		private readonly DbConnectionFactory connectionFactory;
		private DbConnectionInternal innerConnection;
		private DbConnectionOptions connectionOptions;
		private string connectionString = "";
		private readonly ArrayList readers = new ArrayList();

		internal DbConnectionBase(DbConnectionFactory connectionFactory)
		{
			this.connectionFactory = connectionFactory;
		}

		/// <summary>
		/// The open inner connection, or null while the connection is closed.
		/// </summary>
		internal DbConnectionInternal InnerConnection
		{
			get { return innerConnection; }
		}

		/// <summary>
		/// The options parsed from the connection string, or null for an empty string.
		/// </summary>
		internal DbConnectionOptions ConnectionOptions
		{
			get { return connectionOptions; }
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				if (innerConnection != null)
					throw new InvalidOperationException(ResourceStrings.GetString("ConnectionOpen"));
				string text = value ?? "";
				connectionOptions = text.Length == 0 ? null : connectionFactory.CreateConnectionOptions(text);
				connectionString = text;
			}
		}

		public override string DataSource
		{
			get { return DataSourceInternal; }
		}

		protected abstract string DataSourceInternal { get; set; }

		public override int ConnectionTimeout
		{
			get { return ConnectionTimeoutInternal; }
		}

		protected abstract int ConnectionTimeoutInternal { get; }

		public override string ServerVersion
		{
			get
			{
				if (innerConnection == null)
					throw new InvalidOperationException(ResourceStrings.GetString("ConnMustOpen"));
				return innerConnection.ServerVersion;
			}
		}

		public override ConnectionState State
		{
			get { return innerConnection == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		/// <summary>
		/// Setting Open opens the connection, setting Closed closes it.
		/// </summary>
		protected ConnectionState ConnectionStateInternal
		{
			get { return State; }
			set
			{
				if (value == ConnectionState.Open)
					Open();
				else if (value == ConnectionState.Closed)
					Close();
			}
		}

		public override void Open()
		{
			if (innerConnection != null)
				return;
			if (connectionOptions == null)
				throw new InvalidOperationException(ResourceStrings.GetString("NoConnectionString"));
			innerConnection = connectionFactory.GetConnection(this, connectionOptions);
			OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
		}

		public override void Close()
		{
			DbConnectionInternal inner = innerConnection;
			if (inner == null)
				return;
			foreach (DbDataReader reader in (DbDataReader[])readers.ToArray(typeof(DbDataReader)))
				reader.Close();
			readers.Clear();
			inner.CloseConnection(this);
			innerConnection = null;
			OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
		}

		public override DataTable GetSchema()
		{
			return GetSchema(DbMetaDataCollectionNames.MetaDataCollections, null);
		}

		public override DataTable GetSchema(string collectionName)
		{
			return GetSchema(collectionName, null);
		}

		/// <summary>
		/// The rows of the named schema collection, narrowed by the restriction values; the
		/// connection must be open.
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			DbConnectionInternal inner = innerConnection;
			if (inner == null)
				throw new InvalidOperationException(ResourceStrings.GetString("ConnMustOpen"));
			DbMetaDataFactory factory = connectionFactory.CreateMetaDataFactory(inner);
			return factory.GetSchema(this, inner, collectionName, restrictionValues);
		}

		internal void AddReader(DbDataReader reader)
		{
			readers.Add(reader);
		}

		internal void RemoveReader(DbDataReader reader)
		{
			readers.Remove(reader);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}
}
