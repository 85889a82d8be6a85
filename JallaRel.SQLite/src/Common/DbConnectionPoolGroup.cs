/*
 * Tracks the connection pools created for one factory and options set, and prunes them on a timer.
 * GetOrCreatePool finds or makes pools and holds them only through weak references, while
 * AddActivePool registers pools strongly in a second list that FindActivePool, Clear and the timer
 * work on. Every 30 seconds, after a first 60-second wait, pruning cleans each active pool, shuts
 * down and drops empty ones, and compacts the weak list. Both lists are guarded by locking on
 * themselves, and long work runs on snapshot copies.
 */
using System;
using System.Collections;
using System.Threading;

namespace JallaRel.Common
{
	internal class DbConnectionPoolGroup
	{
		private readonly DbConnectionPoolOptions _poolOptions;

		private readonly DbConnectionFactory _connectionFactory;

		/// <summary>
		/// Weak references to every pool from GetOrCreatePool, so a pool nobody holds can be
		/// collected and later compacted out.
		/// </summary>
		private readonly ArrayList _poolCollection;

		/// <summary>
		/// Strong references to pools registered through AddActivePool; only these are searched,
		/// cleared and pruned.
		/// </summary>
		private readonly ArrayList _poolList;

		private readonly Timer _poolCleanupTimer;

		private int _cleanupWait;

		private const int CLEANUP_TIMER_PERIOD = 30000;

		private const int WAIT_TIMEOUT = 60000;

		private const int CLEAR_DELAY_MIN = 10000;

		private const int CLEAR_DELAY_MAX = 40000;

		private static readonly Random random = new Random(934265);

		public DbConnectionPoolGroup(DbConnectionFactory connectionFactory, DbConnectionPoolOptions poolOptions)
		{
			_poolOptions = poolOptions;
			_connectionFactory = connectionFactory;
			_poolCollection = new ArrayList();
			_poolList = new ArrayList();
			_poolCleanupTimer = CreatePoolCleanupTimer();
		}

		public DbConnectionPoolOptions PoolOptions
		{
			get { return _poolOptions; }
		}

		public void Clear()
		{
			lock (_poolList)
			{
				foreach (DbConnectionPool pool in _poolList)
				{
					// Next excludes its upper bound, so each pool gets its own delay from 10000 to
					// 39999.
					int exitTicks = random.Next(CLEAR_DELAY_MIN, CLEAR_DELAY_MAX);
					pool.Clear(exitTicks);
				}
			}
		}

		private Timer CreatePoolCleanupTimer()
		{
			TimerCallback callback = new TimerCallback(PruneConnectionPoolGroups);
			return new Timer(callback, null, WAIT_TIMEOUT, CLEANUP_TIMER_PERIOD);
		}

		internal DbConnectionPool FindActivePool(DbConnectionOptions connectionOptions)
		{
			DbConnectionPool[] allConnectionPools;
			lock (_poolList)
			{
				allConnectionPools = new DbConnectionPool[_poolList.Count];
				// Copying under the lock lets the search run without blocking pool registration or
				// pruning.
				_poolList.CopyTo(allConnectionPools, 0);
			}

			foreach (DbConnectionPool pool in allConnectionPools)
			{
				if (pool.ConnectionOptions.Equals(connectionOptions))
				{
					return pool;
				}
			}

			return null;
		}

		internal DbConnectionPool GetOrCreatePool(DbConnectionOptions connectionOptions)
		{
			lock (_poolCollection)
			{
				foreach (WeakReference reference in _poolCollection)
				{
					// Dead or collected entries are skipped, and any exception while matching is
					// swallowed so one bad entry cannot stop the search.
					if (reference.IsAlive)
					{
						try
						{
							DbConnectionPool pool = (DbConnectionPool)reference.Target;
							if (pool != null)
							{
								if (pool.ConnectionOptions.Equals(connectionOptions))
								{
									return pool;
								}
							}
						}
						catch
						{ }
					}
				}

				// The new pool is not in the active list; it must be passed to AddActivePool to be
				// found, cleared or pruned.
				DbConnectionPool newPool = new DbConnectionPool(this, connectionOptions);
				_poolCollection.Add(new WeakReference(newPool));
				return newPool;
			}
		}

		private void PruneConnectionPoolGroups(object state)
		{
			// The counter is nonzero while a pass runs, and a callback that sees it nonzero skips
			// this round.
			if (0 == _cleanupWait)
			{
				// Use an interlock here in case the app tries to run multiple cleanups simultaneously
				Interlocked.Increment(ref _cleanupWait);
				try
				{
					DbConnectionPool[] allConnectionPools;

					lock (_poolList)
					{
						allConnectionPools = new DbConnectionPool[_poolList.Count];
						_poolList.CopyTo(allConnectionPools, 0);
					}

					foreach (DbConnectionPool pool in allConnectionPools)
					{
						CleanupCallback(pool);

						if (pool.TotalCount == 0)
						{
							// must lock here to avoid race with FindActivePool and AddActivePool
							lock (_poolList)
							{
								// Only a pool whose Shutdown returns true is dropped; otherwise it
								// stays listed and is checked again next round.
								if (pool.Shutdown())
								{
									_poolList.Remove(pool);
								}
							}
						}
					}

					// Remove unused Pools
					{
						lock (_poolCollection)
						{
							for (int index = 0; index < _poolCollection.Count; )
							{
								WeakReference wref = (WeakReference)_poolCollection[index];
								if (!wref.IsAlive)
								{
									// The index advances only when nothing is removed, so the
									// entry shifted into this slot is still examined.
									_poolCollection.RemoveAt(index);
								}
								else
								{
									index += 1;
								}
							}
						}
					}
				}
				finally
				{
					Interlocked.Decrement(ref _cleanupWait);
				}
			}
		}

		private void CleanupCallback(DbConnectionPool pool)
		{
			ArrayList connections;

			connections = pool.Objects;
			lock (connections)
			{
				int i = 0;
				while (i < connections.Count)
				{
					var conn = (DbConnectionInternal)connections[i];

					if (conn.IsEmancipated)
					{
						conn.DoomAssociation(null);

						if (conn.CanBePooled)
						{
							// put the object back into the pool
							if (!pool.PutObject(conn))
								continue;
						}
						else
						{
							pool.RemoveObject(conn);
							continue;
						}
					}

					i++;
				}
			}   // lock (connections)

			pool.EnqueueStatistics(out var queueSizeStatistics,
									out var lastPoolSize,
									out var peekWaitLimit,
									out var doomLimit);

			// Cycle through all the items in the pool: we will close old connections
			// and keep the poolable ones.
			int cnt = pool.Count;
			int closed = 0;            // connections we've closed

			for (int i = 0; i < cnt; i++)
			{
				int queueCount;

				var item = pool.PeekObject(queueSizeStatistics, peekWaitLimit, out queueCount);

				// If there are no pooled objects, break
				if (item == null)
					break;

				var span = queueCount - lastPoolSize;
				// With lastPoolSize 5, a queueCount of 3 gives span -2 and the connection is
				// destroyed; a queueCount of 7 gives span 2 and it is kept if the factory's
				// version check passes.
				if (span <= 0)
				{
					// get the connection from pool and destroy it
					pool.RemoveObject(item);
					closed++;
				}
				else if (IsConnectionPoolable(item))
				{
					pool.PutObject(item, queueCount);
				}
				else
				{
					pool.RemoveObject(item);
					closed++;
				}
			}   // for each pooled object

			// If we closed too few connections, doom the remaining number.
			if (closed < doomLimit)
			{
				// Dooms only the shortfall: with doomLimit 4 and closed 1, three more connections
				// are doomed.
				doomLimit -= closed;
				for (var i = 0; i < doomLimit; i++)
				{
					pool.DoomObject();
				}
			}

			pool.PoolValidated();
		}

		internal void AddActivePool(DbConnectionPool connectionPool)
		{
			lock (_poolList)
			{
				_poolList.Add(connectionPool);
			}
		}

		internal bool IsConnectionPoolable(object connection)
		{
			// The argument must be a DbConnectionInternal, or the cast throws.
			return _connectionFactory.CheckVersion((DbConnectionInternal)connection);
		}

		internal object CreateConnection(DbConnectionPool pool)
		{
			return _connectionFactory.CreateConnection(pool, pool.ConnectionOptions);
		}

		internal void DisposeConnection(object obj)
		{
			// A connection has been disposed or otherwise found doomed and so must be destroyed
			try
			{
				((DbConnectionInternal)obj).Dispose();
			}
			catch
			{
			}
		}
	}   // class connection pool group
}
