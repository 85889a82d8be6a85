using System;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Creates the options and inner connections of SQLite connections.
	/// </summary>
	internal sealed class SQLiteConnectionFactory : DbConnectionFactory
	{
		public static readonly SQLiteConnectionFactory SingletonInstance = new SQLiteConnectionFactory();

		private SQLiteConnectionFactory()
		{
		}

		internal override DbConnectionOptions CreateConnectionOptions(string connectionString)
		{
			return new SQLiteConnectionOptions(connectionString);
		}

		/// <summary>
		/// Opens the database file. A pooled connection is set up here, once.
		/// </summary>
		internal override DbConnectionInternal CreateConnection(DbConnectionPool pool, DbConnectionOptions options)
		{
			SQLiteInnerConnection connection = new SQLiteInnerConnection((SQLiteConnectionOptions)options, pool);
			if (pool != null)
			{
				try
				{
					connection.InitializeConnection();
				}
				catch
				{
					connection.Dispose();
					throw;
				}
			}
			return connection;
		}

		internal override DbMetaDataFactory CreateMetaDataFactory(DbConnectionInternal connection)
		{
			return new SQLiteMetaDataFactory(connection.ServerVersion, ((SQLiteInnerConnection)connection).ServerVersionNormalized);
		}
	}

	/// <summary>
	/// The settings of a SQLite connection string, read through the connection string builder.
	/// </summary>
	internal sealed class SQLiteConnectionOptions : DbConnectionOptions
	{
		private readonly SQLiteConnectionStringBuilder builder;

		internal SQLiteConnectionOptions(string connectionString)
			: this(new SQLiteConnectionStringBuilder(connectionString))
		{
		}

		private SQLiteConnectionOptions(SQLiteConnectionStringBuilder builder)
			: base(builder.ConnectionString)
		{
			this.builder = builder;
		}

		internal SQLiteConnectionStringBuilder Builder
		{
			get { return builder; }
		}

		internal string DataSource
		{
			get { return builder.DataSource; }
		}

		internal bool UTF16
		{
			get { return builder.UTF16; }
		}

		internal int ConnectionTimeout
		{
			get { return builder.ConnectionTimeout; }
		}

		internal bool BinaryGUID
		{
			get { return builder.BinaryGUID; }
		}

		internal override bool Pooling
		{
			get { return builder.Pooling; }
		}

		internal override int MinPoolSize
		{
			get { return builder.MinPoolSize; }
		}

		internal override int MaxPoolSize
		{
			get { return builder.MaxPoolSize; }
		}

		internal override int ConnectionLifetime
		{
			get { return builder.ConnectionLifetime; }
		}
	}
}
