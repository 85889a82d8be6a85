/*
 * Wraps a SQLite database connection as an ADO.NET component: each instance is bound to the shared
 * SQLiteConnectionFactory, and Open checks a license before the base class opens and, when pooling
 * is off, initializes the inner connection. Settings such as data source, UTF16 and timeout live
 * in the connection string and change by rewriting one key through SQLiteConnectionStringBuilder,
 * while getters read the parsed options or the open inner connection. Commit and Rollback run
 * plain COMMIT and ROLLBACK commands and, like Open, report SQLiteException failures through the
 * Error event before rethrowing. Open, Commit and Rollback reach the live session through
 * GetInnerConnection, which throws unless the connection is open.
 */
using System;
using System.Data;
using System.Threading;
using System.Text;
using System.Drawing.Design;
using System.Security.Permissions;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Security.Principal;
using System.IO;

using JallaRel.Common;

namespace JallaRel.SQLite
{
	[
	Designer("JallaRel.SQLite.Design.SQLiteConnectionDesigner, JallaRel.SQLite.Design"),
	DesignTimeVisible(true),
	DesignerSerializer("JallaRel.SQLite.Design.SQLiteConnectionSerializer, JallaRel.SQLite.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design"),
	LicenseProvider(typeof(ConnectionLicenseProvider)),
	ToolboxItem(true),
	TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")
	]
	[ResourceDescription("SQLiteConnection_Description")]
	public partial class SQLiteConnection : DbConnectionBase, IDbConnection, ICloneable
	{
		#region Fields

		/// <summary>
		/// Key object under which Error handlers are stored in the component's Events list; the add
		/// and remove accessors and OnError must all use this same instance.
		/// </summary>
		private static readonly object EventError = new object();
		
		#endregion

		#region Constructors

		static SQLiteConnection()
		{
			// Runs once before the type is first used, so ErrorMessageProvider.Instance() is
			// called ahead of any connection work.
			ErrorMessageProvider.Instance();
		}

		public SQLiteConnection()
			: base(SQLiteConnectionFactory.SingletonInstance)
		{
			// The license is validated here only in designer mode; at run time the license check
			// happens in Open.
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
				LicenseManager.IsValid(typeof(SQLiteConnection));
		}

		public SQLiteConnection(string connectionString)
			: this()
		{
			// The default constructor runs first, so the factory binding is in place before the
			// string is assigned.
			this.ConnectionString = connectionString;
		}
		
		#endregion

		#region Internal Properties

		internal SQLiteInnerConnection GetInnerConnection()
		{
			// Locks on the connection so the read of InnerConnection and the type test work on one
			// consistent value.
			lock (this)
			{
				Object innerConnection = InnerConnection;
				// If InnerConnection is null or of another type, the connection counts as not open
				// and an InvalidOperationException with the ConnMustOpen resource text is thrown.
				if (!(innerConnection is SQLiteInnerConnection))
				{
					throw new InvalidOperationException(ResourceStrings.GetString("ConnMustOpen"));
				}

				return (SQLiteInnerConnection)innerConnection;
			}
		}
		#endregion

		#region IDbConnection Members


		public override void Open()
		{
			// Calling Open on an already open connection does nothing rather than failing.
			if (this.State == ConnectionState.Open) return;

			License license = ConnectionLicenseProvider.GetProvider().GetLicense(LicenseManager.CurrentContext, typeof(SQLiteConnection), this, false);
			// With no license, the byte array is turned into text by
			// ConnectionFactories.DecryptString and thrown as the SQLiteException message.
			if (license == null)
			{
				byte[] message = new byte[] { 63, 152, 137, 47, 211, 252, 148, 148, 125, 111, 43, 219, 108, 188, 200, 87, 27, 197, 143, 32, 219, 4, 237, 229, 226, 103, 67, 49, 209, 16, 200, 238, 66, 139, 61, 42, 164, 220, 125, 39, 32, 234, 81, 77, 124, 36, 17, 213, 99, 64, 26, 25, 248, 106, 218, 81, 143, 207, 138, 160, 76, 110, 133, 111, 22, 247, 136, 208, 41, 174, 35, 80, 9, 36, 84, 248, 202, 195, 63, 110, 190, 41, 190, 13, 210, 53, 4, 208, 47, 14, 125, 104, 209, 100, 120, 125, 63, 178, 210, 209, 209, 51, 16, 191, 229, 65, 108, 233, 123, 147, 1, 114, 154, 116, 55, 174, 208, 212, 103, 161, 55, 66, 184, 245, 75, 203, 28, 56, 57, 15, 237, 241, 89, 157, 194, 178, 204, 195, 221, 39, 225, 37, 23, 129 };
				throw new SQLiteException(ConnectionFactories.DecryptString(message));
			}

			ProductLicense productLicense = license as ProductLicense;
			// A ProductLicense whose GetComputedKey returns text also blocks opening, and that
			// text becomes the exception message.
			if (productLicense != null && productLicense.GetComputedKey() != null)
			{
				throw new SQLiteException(productLicense.GetComputedKey());
			}

			if (license != null)
			{
				// The license is needed only for the check and is disposed before the database is
				// touched.
				license.Dispose();
				license = null;
			}

			try
			{
				base.Open();
				SQLiteInnerConnection conn = GetInnerConnection();
				// With pooling off, InitializeConnection runs on every open; pooled connections
				// skip this call here.
				if (!conn.GetOptions().Pooling) conn.InitializeConnection();
			}
			catch (SQLiteException SQLiteException)
			{
				// fire the event
				OnError(this, SQLiteException);
				// Error handlers see the failure first, then the original exception propagates
				// unchanged.
				throw;
			}
		}

		public static void ClearAllPools()
		{
			SQLiteConnectionFactory.SingletonInstance.ClearAllPools();
		}

		public static void ClearPool(SQLiteConnection connection)
		{
			SQLiteConnectionFactory.SingletonInstance.ClearPool(connection);
		}
		
		// Summary:
		//     Begins a database transaction.
		//
		// Returns:
		//     An object representing the new transaction.
		public SQLiteTransaction BeginTransaction()
		{
			// Delegates to the IsolationLevel overload, which creates the transaction in
			// SQLiteTransactionMode.Immediate.
			return this.BeginTransaction(IsolationLevel.Serializable);
		}

		// Summary:
		//     Begins a database transaction with the specified IsolationLevel value.
		public SQLiteTransaction BeginTransaction(IsolationLevel il)
		{
			return new SQLiteTransaction(this, SQLiteTransactionMode.Immediate);
		}
		
		// Summary:
		//     Begins a database transaction based on the specified transaction mode
		public SQLiteTransaction BeginTransaction(SQLiteTransactionMode transactionMode)
		{
			return new SQLiteTransaction(this, transactionMode);
		}

		// Summary:
		//     Commits the database transaction.
		public void Commit()
		{
			// Requires an open connection; the before and after trace events bracket the COMMIT
			// statement.
			Utils.CheckConnectionOpen(this);

			// Begin trace point
			SQLiteMonitor.TraceCommit( MonitorTracePoint.BeforeEvent, this );

			SQLiteCommand command = new SQLiteCommand("COMMIT", this);
			try
			{
				command.ExecuteNonQuery();
			}
			catch (Exception exc)
			{
				SQLiteMonitor.TraceException(exc, this.GetInnerConnection());
				SQLiteException SQLiteException = exc as SQLiteException;
				// Any failure, SQLite or not, makes the inner connection roll back its transaction
				// state before the error is reported and rethrown, so no after-event trace is
				// written.
				this.GetInnerConnection().RollbackTransaction(exc);
				if (SQLiteException != null)
					OnError(this, SQLiteException);
				throw;
			}
			finally
			{
				// The command is disposed whether COMMIT succeeds or fails.
				command.Dispose();
			}

			// End trace point
			SQLiteMonitor.TraceCommit( MonitorTracePoint.AfterEvent, this );

		}

		public void Rollback()
		{
			Utils.CheckConnectionOpen(this);

			// Begin trace point
			SQLiteMonitor.TraceRollback( MonitorTracePoint.BeforeEvent, this );

			SQLiteCommand command = new SQLiteCommand("ROLLBACK", this);
			try
			{
				command.ExecuteNonQuery();
			}
			catch (Exception exc)
			{
				SQLiteMonitor.TraceException(exc, this.GetInnerConnection());
				SQLiteException SQLiteException = exc as SQLiteException;
				// Same recovery as Commit: a failed ROLLBACK still clears the inner transaction
				// state, raises Error for a SQLiteException and rethrows.
				this.GetInnerConnection().RollbackTransaction(exc);
				if (SQLiteException != null)
					OnError(this, SQLiteException);
				throw;
			}
			finally
			{
				command.Dispose();
			}

			// End trace point
			SQLiteMonitor.TraceRollback( MonitorTracePoint.AfterEvent, this );

		}

		#endregion

		#region IDbConnection Members

		IDbCommand IDbConnection.CreateCommand()
		{
			return this.CreateCommand();
		}

		public new SQLiteCommand CreateCommand()
		{
			// The command is bound to this connection with no command text, which the caller sets
			// before executing.
			return new SQLiteCommand(null, this);
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// A fresh connection is built through the default constructor and only the connection
			// string is copied; the clone is not opened here.
			SQLiteConnection clone = new SQLiteConnection();
			clone.ConnectionString = this.ConnectionString;
			return clone;
		}

		#endregion

		#region Private Methods

		private void SetConnectionStringPropertyValue(string prop, object val)
		{
			// The whole connection string round-trips through the builder so that only one key
			// changes; for example, prop UTF16 with true keeps the existing Data Source entry and
			// adds or replaces UTF16.
			SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(this.ConnectionString);
			builder[prop] = val;
			this.ConnectionString = builder.ConnectionString;
		}

		#endregion

		#region Properties

		[
		Browsable(true),
		Category("Initialization"),
		DefaultValue(""),
		ResourceDescription("SQLiteConnection_DataSource"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Editor("JallaRel.SQLite.Design.SQLiteDataSourceEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public string DataSource
		{
			get { return this.DataSourceInternal; }
			set { this.DataSourceInternal = value; }
		}

		protected override string DataSourceInternal
		{
			set
			{
				// An unchanged value does nothing, so an open connection is not cycled.
				if (this.DataSource != value)
				{
					if (this.State == ConnectionState.Open)
					{
						// An open connection is closed, pointed at the new source and reopened, so
						// the change takes effect at once but Open, with its license check, runs
						// again.
						this.Close();								
						this.SetConnectionStringPropertyValue("Data Source", value);
						this.Open();
					}
					else
						this.SetConnectionStringPropertyValue("Data Source", value);
				}
			}

			get
			{
				// While open, the inner connection reports the data source in use; otherwise the
				// parsed options are read, and an empty string comes back if they are not SQLite
				// options.
				SQLiteInnerConnection innerCon = this.InnerConnection as SQLiteInnerConnection;
				if (innerCon != null)
					return innerCon.GetDataSource();
				SQLiteConnectionOptions options = this.ConnectionOptions 
					as SQLiteConnectionOptions;
				return options == null ? "" : options.DataSource;
			}
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public override string Database
		{
			// Always main, SQLite's name for the primary database; ChangeDatabase is not supported
			// either.
			get { return "main"; }
		}

		[
		Category("Initialization"),
		DefaultValue(false),
		ResourceDescription("SQLiteConnection_UTF16"),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public bool UTF16
		{
			get
			{
				SQLiteConnectionOptions options = this.ConnectionOptions 
					as SQLiteConnectionOptions;
				return options == null ? false : options.UTF16;
			}
			set
			{
				if (this.UTF16 != value)
				{
					// Unlike DataSource, a changed UTF16 flag closes a non-closed connection and
					// leaves it closed, so the caller must reopen it.
					if (this.State != ConnectionState.Closed)
						this.Close();

					this.SetConnectionStringPropertyValue("UTF16", value);
				}
			}
		}

		[
		Category("Initialization"),
		DefaultValue(15),
		ResourceDescription("DbConnection_ConnectionTimeout"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public new int ConnectionTimeout
		{
			get { return base.ConnectionTimeout; }
			set
			{
				// The connection string is rewritten only when the value differs; no close or
				// reopen is done here.
				if (this.ConnectionTimeout != value)
					this.SetConnectionStringPropertyValue("Connection Timeout", value);
			}
		}

		protected override int ConnectionTimeoutInternal
		{
			get
			{
				SQLiteConnectionOptions options = this.ConnectionOptions 
					as SQLiteConnectionOptions;
				// 15 is the fallback when no SQLite options are parsed, matching the DefaultValue
				// on ConnectionTimeout.
				return options == null ? 15 : options.ConnectionTimeout;
			}
		}
		
		[
		Browsable(true),
		Category("Source"),
		ResourceDescription("DbConnectionString_ServerVersion")
		]
		public string ServerVersion
		{
			get { return base.ServerVersion; }
		}
		
		#endregion

		#region Public Properties

		[
		Category("Data"),
		DefaultValue(""),
		ResourceDescription("DbConnectionString_ConnectionString"),
		RefreshProperties(RefreshProperties.Repaint),
		Editor("JallaRel.SQLite.Design.SQLiteConnectionStringEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")
		]
		public override string ConnectionString
		{
			get { return base.ConnectionString; }
			set { base.ConnectionString = value; }
		}

		[
		Browsable(true),
		Category("Initialization"),
		DefaultValue(ConnectionState.Closed),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		ResourceDescription("DbConnection_State"),
		Editor("JallaRel.Common.Design.ConnectionStateEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		RefreshProperties(RefreshProperties.Repaint)
		]
		public new ConnectionState State
		{
			get { return base.State; }
			set { this.ConnectionStateInternal = value; }
		}

		[ ResourceDescription("SQLiteConnection_Error") ]
		public event SQLiteErrorEventHandler Error
		{
			add { this.Events.AddHandler(EventError, value); }
			remove { this.Events.RemoveHandler(EventError, value); }
		}

		#endregion

		#region Methods

		public override void ChangeDatabase(string databaseName)
		{
			// Every call throws NotSupportedException.
			throw new NotSupportedException();
		}
		#endregion

		#region Internal Properties

		internal bool BinaryGUID
		{
			get
			{
				SQLiteConnectionOptions options = this.ConnectionOptions as SQLiteConnectionOptions;
				// False when no SQLite options are available.
				return options == null ? false : options.BinaryGUID;
			}
		}

		internal SQLiteTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; }
		}
		#endregion
		
		#region Additional Methods

		public static void CreateFile(string databaseFileName)
		{
			// File.Create makes the file or truncates an existing one to zero bytes, and the
			// stream is closed right away, leaving an empty file.
			FileStream stream = File.Create(databaseFileName);
			stream.Close();
		}
		#endregion

		#region Internal

		internal void OnError(Object sender, SQLiteException e)
		{
			SQLiteErrorEventHandler handler =
				(SQLiteErrorEventHandler)Events[EventError];
			// The handler is null when nobody subscribed; the error is then not reported, though
			// callers still rethrow.
			if (handler != null)
				handler(sender, new SQLiteErrorEventArgs(e));
		}

		#endregion

	}
}
