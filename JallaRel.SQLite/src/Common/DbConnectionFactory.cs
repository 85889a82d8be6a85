using System;
using System.Collections;
using System.Data.Common;

namespace JallaRel.Common
{
	/// <summary>
	/// Parses connection strings and hands out inner connections: from a pool when the options
	/// ask for pooling, else a new one each time.
	/// </summary>
	internal abstract class DbConnectionFactory
	{
		private readonly Hashtable poolGroups = new Hashtable();

		internal abstract DbConnectionOptions CreateConnectionOptions(string connectionString);

		/// <summary>
		/// Opens a new inner connection; pool is null for an unpooled one.
		/// </summary>
		internal abstract DbConnectionInternal CreateConnection(DbConnectionPool pool, DbConnectionOptions options);

		/// <summary>
		/// The factory of the schema collections of the open inner connection.
		/// </summary>
		internal abstract DbMetaDataFactory CreateMetaDataFactory(DbConnectionInternal connection);

		/// <summary>
		/// Whether an idle pooled connection may still be used.
		/// </summary>
		internal virtual bool CheckVersion(DbConnectionInternal connection)
		{
			return connection.CanBePooled;
		}

		internal DbConnectionInternal GetConnection(DbConnection owner, DbConnectionOptions options)
		{
			if (!options.Pooling)
				return CreateConnection(null, options);
			DbConnectionPoolGroup group;
			lock (poolGroups)
			{
				group = (DbConnectionPoolGroup)poolGroups[options];
				if (group == null)
				{
					group = new DbConnectionPoolGroup(this, new DbConnectionPoolOptions());
					poolGroups[options] = group;
				}
			}
			DbConnectionPool pool;
			lock (group)
			{
				pool = group.FindActivePool(options);
				if (pool == null)
				{
					pool = group.GetOrCreatePool(options);
					group.AddActivePool(pool);
				}
			}
			return pool.GetObject(owner);
		}

		internal void ClearAllPools()
		{
			lock (poolGroups)
			{
				foreach (DbConnectionPoolGroup group in poolGroups.Values)
					group.Clear();
			}
		}

		internal void ClearPool(DbConnection connection)
		{
			Utils.CheckArgumentNull(connection, "connection");
			DbConnectionOptions options = ((DbConnectionBase)connection).ConnectionOptions;
			if (options == null)
				return;
			DbConnectionPoolGroup group;
			lock (poolGroups)
				group = (DbConnectionPoolGroup)poolGroups[options];
			if (group != null)
				group.Clear();
		}
	}

	/// <summary>
	/// Marks the settings a pool group was made for.
	/// </summary>
	internal sealed class DbConnectionPoolOptions
	{
	}

	/// <summary>
	/// The parsed settings of a connection string. Two options are equal when their normalized
	/// connection strings are, so equal settings share one pool.
	/// </summary>
	internal abstract class DbConnectionOptions
	{
		private readonly string normalized;

		protected DbConnectionOptions(string normalized)
		{
			this.normalized = normalized;
		}

		internal abstract bool Pooling { get; }
		internal abstract int MinPoolSize { get; }
		internal abstract int MaxPoolSize { get; }
		internal abstract int ConnectionLifetime { get; }

		public override bool Equals(object obj)
		{
			DbConnectionOptions other = obj as DbConnectionOptions;
			return other != null && other.GetType() == GetType() && other.normalized == normalized;
		}

		public override int GetHashCode()
		{
			return normalized.GetHashCode();
		}

		public override string ToString()
		{
			return normalized;
		}
	}
}
