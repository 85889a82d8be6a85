using System;

namespace JallaRel.Common
{
	/// <summary>
	/// One open database handle, owned by a connection while it is open and by its pool while it
	/// is idle.
	/// </summary>
	internal abstract class DbConnectionInternal : IDisposable
	{
		private readonly DbConnectionPool pool;
		private readonly DateTime createTime = DateTime.UtcNow;
		private WeakReference owningObject;
		private bool doomed;

		protected DbConnectionInternal(DbConnectionPool pool)
		{
			this.pool = pool;
		}

		public abstract string ServerVersion { get; }

		/// <summary>
		/// True when the connection that used this handle was collected without closing it.
		/// </summary>
		internal bool IsEmancipated
		{
			get { return owningObject != null && !owningObject.IsAlive; }
		}

		/// <summary>
		/// The connection that uses the handle, or null.
		/// </summary>
		internal object Owner
		{
			get { return owningObject == null ? null : owningObject.Target; }
		}

		/// <summary>
		/// Ties the handle to the connection that uses it; null unties it.
		/// </summary>
		internal void DoomAssociation(object owner)
		{
			owningObject = owner == null ? null : new WeakReference(owner);
		}

		/// <summary>
		/// Marks the handle to be destroyed instead of going back to its pool.
		/// </summary>
		internal void Doom()
		{
			doomed = true;
		}

		/// <summary>
		/// A pooled handle that is not doomed and has not outlived the pool's connection lifetime.
		/// </summary>
		internal bool CanBePooled
		{
			get
			{
				if (doomed || pool == null)
					return false;
				int lifetime = pool.ConnectionOptions.ConnectionLifetime;
				return lifetime <= 0 || DateTime.UtcNow - createTime < TimeSpan.FromSeconds(lifetime);
			}
		}

		/// <summary>
		/// Called when the owning connection closes: a pooled handle goes back to its pool, any
		/// other is destroyed.
		/// </summary>
		internal virtual void CloseConnection(object owner)
		{
			DoomAssociation(null);
			if (pool == null)
				Dispose();
			else
				pool.PutObject(this);
		}

		public abstract void Dispose();
	}
}
