using System;
using System.Collections;

namespace JallaRel.Common
{
	/// <summary>
	/// The handles for one set of connection options. Objects holds every handle the pool owns;
	/// the idle ones wait in a queue, oldest first.
	/// </summary>
	internal sealed class DbConnectionPool
	{
		private readonly DbConnectionPoolGroup group;
		private readonly DbConnectionOptions connectionOptions;
		private readonly ArrayList objects = new ArrayList();
		private readonly Queue idle = new Queue();
		private bool shutdown;
		private int idleMinimum;

		internal DbConnectionPool(DbConnectionPoolGroup group, DbConnectionOptions connectionOptions)
		{
			this.group = group;
			this.connectionOptions = connectionOptions;
		}

		internal DbConnectionOptions ConnectionOptions
		{
			get { return connectionOptions; }
		}

		internal ArrayList Objects
		{
			get { return objects; }
		}

		internal int TotalCount
		{
			get { lock (objects) return objects.Count; }
		}

		/// <summary>
		/// The number of idle handles.
		/// </summary>
		internal int Count
		{
			get { lock (objects) return idle.Count; }
		}

		/// <summary>
		/// Hands out an idle handle, or a new one, tied to owner.
		/// </summary>
		internal DbConnectionInternal GetObject(object owner)
		{
			DbConnectionInternal obj = null;
			lock (objects)
			{
				shutdown = false;
				while (obj == null && idle.Count > 0)
				{
					obj = (DbConnectionInternal)idle.Dequeue();
					if (!obj.CanBePooled)
					{
						RemoveObject(obj);
						obj = null;
					}
				}
				idleMinimum = Math.Min(idleMinimum, idle.Count);
			}
			if (obj == null)
			{
				obj = (DbConnectionInternal)group.CreateConnection(this);
				lock (objects)
					objects.Add(obj);
			}
			obj.DoomAssociation(owner);
			return obj;
		}

		/// <summary>
		/// Puts a handle back among the idle ones. A handle that can no longer be pooled is
		/// destroyed instead, and false returned.
		/// </summary>
		internal bool PutObject(object obj)
		{
			lock (objects)
				return PutObject(obj, idle.Count);
		}

		internal bool PutObject(object obj, int queueCount)
		{
			DbConnectionInternal conn = (DbConnectionInternal)obj;
			lock (objects)
			{
				if (shutdown || !conn.CanBePooled || !objects.Contains(conn))
				{
					RemoveObject(conn);
					return false;
				}
				if (!idle.Contains(conn))
					idle.Enqueue(conn);
				return true;
			}
		}

		/// <summary>
		/// Destroys a handle and drops it from the pool.
		/// </summary>
		internal void RemoveObject(object obj)
		{
			lock (objects)
				objects.Remove(obj);
			group.DisposeConnection(obj);
		}

		/// <summary>
		/// Takes the oldest idle handle out of the queue, with the number left behind it.
		/// </summary>
		internal object PeekObject(int queueSizeStatistics, int peekWaitLimit, out int queueCount)
		{
			lock (objects)
			{
				queueCount = idle.Count;
				if (idle.Count == 0)
					return null;
				queueCount--;
				return idle.Dequeue();
			}
		}

		/// <summary>
		/// The figures of the last period for pruning: lastPoolSize is the number of idle handles
		/// that no connection needed, less one, so the pruning closes that many from the end of the
		/// queue (keeping Min Pool Size); doomLimit is how far the pool is above Max Pool Size.
		/// </summary>
		internal void EnqueueStatistics(out int queueSizeStatistics, out int lastPoolSize, out int peekWaitLimit, out int doomLimit)
		{
			lock (objects)
			{
				queueSizeStatistics = idle.Count;
				int surplus = Math.Min(idleMinimum, objects.Count - connectionOptions.MinPoolSize);
				lastPoolSize = Math.Max(surplus, 0) - 1;
				peekWaitLimit = 0;
				doomLimit = Math.Max(objects.Count - connectionOptions.MaxPoolSize, 0);
			}
		}

		/// <summary>
		/// Dooms one handle in use, so that it is destroyed when its connection closes.
		/// </summary>
		internal void DoomObject()
		{
			lock (objects)
			{
				foreach (DbConnectionInternal conn in objects)
				{
					if (!idle.Contains(conn) && conn.CanBePooled)
					{
						conn.Doom();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Starts a new statistics period.
		/// </summary>
		internal void PoolValidated()
		{
			lock (objects)
				idleMinimum = idle.Count;
		}

		/// <summary>
		/// Destroys the idle handles and dooms those in use. The delay is the time the caller
		/// spreads the clearing of its pools over; this pool clears at once.
		/// </summary>
		internal void Clear(int delay)
		{
			lock (objects)
			{
				foreach (DbConnectionInternal conn in objects)
					conn.Doom();
				while (idle.Count > 0)
					RemoveObject(idle.Dequeue());
			}
		}

		/// <summary>
		/// Shuts an empty pool down; a pool that still owns handles stays.
		/// </summary>
		internal bool Shutdown()
		{
			lock (objects)
			{
				if (objects.Count > 0)
					return false;
				shutdown = true;
				return true;
			}
		}
	}
}
