using System;
using System.Data;
using System.IO;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	/// <summary>
	/// The public Open throws, so these tests open through TestConnections.Open.
	/// </summary>
	public class ConnectionTests
	{
		[Fact]
		public void OpensAndClosesADatabaseFile()
		{
			string path = TestConnections.NewDatabase();
			var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False;UTF16=True;Connection Timeout=7");
			Assert.Equal(ConnectionState.Closed, connection.State);
			// UTF16 and the timeout are read from the string while the connection is still closed.
			// Database is "main".
			Assert.True(connection.UTF16);
			Assert.Equal(7, connection.ConnectionTimeout);
			Assert.Equal("main", connection.Database);
			TestConnections.Open(connection);
			Assert.Equal(ConnectionState.Open, connection.State);
			Assert.Equal(path, connection.DataSource);
			Assert.StartsWith("3.", connection.ServerVersion);
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "PRAGMA encoding";
				// UTF16=True gives a UTF-16 little-endian file; SQLite fixes the encoding when a
				// file is created, so this needs a new database.
				Assert.Equal("UTF-16le", command.ExecuteScalar());
			}
			Assert.Throws<NotSupportedException>(() => connection.ChangeDatabase("other"));

			// Setting State to Closed closes the connection; ServerVersion then throws because it
			// needs an open handle.
			connection.State = ConnectionState.Closed;
			Assert.Equal(ConnectionState.Closed, connection.State);
			Assert.Throws<InvalidOperationException>(() => connection.ServerVersion);
			// DataSource may be set while closed, and it is written back into ConnectionString.
			connection.DataSource = "other.db";
			Assert.Contains("other.db", connection.ConnectionString);

			// Clone copies the connection string, not the open state.
			var clone = (SQLiteConnection)connection.Clone();
			Assert.Equal(connection.ConnectionString, clone.ConnectionString);
			Assert.Equal(ConnectionState.Closed, clone.State);
		}

		[Fact]
		public void ConnectionStringSettingsTakeEffectOnOpen()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
			// A fresh unique path, so the file surely does not exist. Without FailIfMissing=False,
			// opening it fails with CantOpen and creates nothing.
			var error = Assert.Throws<SQLiteException>(() => TestConnections.Open("Data Source=" + path + ";Pooling=False"));
			Assert.Equal(SQLiteErrorCode.CantOpen, error.ErrorCode);
			Assert.False(File.Exists(path));

			using (var connection = TestConnections.Open("Data Source=" + path + ";Pooling=False;FailIfMissing=False;Page Size=8192;Cache Size=123;Synchronous=Off;Locking=Exclusive;Temp Store=Memory"))
			{
				Assert.True(File.Exists(path));
				Assert.Equal(8192L, Pragma(connection, "page_size"));
				Assert.Equal(123L, Pragma(connection, "cache_size"));
				Assert.Equal(0L, Pragma(connection, "synchronous"));
				Assert.Equal("exclusive", Pragma(connection, "locking_mode"));
				// SQLite reports Synchronous Off as 0 and Temp Store Memory as 2.
				Assert.Equal(2L, Pragma(connection, "temp_store"));
			}
		}

		private static object Pragma(SQLiteConnection connection, string name)
		{
			using (var command = new SQLiteCommand("PRAGMA " + name, connection))
				return command.ExecuteScalar();
		}

		[Fact]
		public void PooledConnectionsAreReusedUntilThePoolIsCleared()
		{
			string connectionString = "Data Source=" + TestConnections.NewDatabase() + ";Cache Size=321";
			var connection = TestConnections.Open(connectionString);
			// Equal inner references mean the pool handed back the same native handle.
			var inner = connection.GetInnerConnection();
			Assert.Equal(321L, Pragma(connection, "cache_size"));
			// Closed inside an open transaction. The reused handle must be out of it, or
			// BeginTransaction on the second connection would fail.
			connection.BeginTransaction();
			connection.Close();

			// The reused handle is out of the transaction its last connection left open.
			var second = TestConnections.Open(connectionString);
			Assert.Same(inner, second.GetInnerConnection());
			second.BeginTransaction().Commit();
			second.Close();

			// ClearPool drops the pooled handles for this string, so the third open gets a new
			// handle. Cache Size is still applied to it.
			SQLiteConnection.ClearPool(second);
			var third = TestConnections.Open(connectionString);
			var thirdInner = third.GetInnerConnection();
			Assert.NotSame(inner, thirdInner);
			Assert.Equal(321L, Pragma(third, "cache_size"));
			third.Close();

			// ClearAllPools also drops the handle the third connection returned.
			SQLiteConnection.ClearAllPools();
			var fourth = TestConnections.Open(connectionString);
			Assert.NotSame(thirdInner, fourth.GetInnerConnection());
			fourth.Close();
		}

		[Fact]
		public void ThePublicOpenRefusesWithoutALicence()
		{
			var connection = new SQLiteConnection("Data Source=" + TestConnections.NewDatabase());
			Assert.Throws<SQLiteException>(() => connection.Open());
			// Setting State to Open goes through the same refusal and leaves the connection
			// closed.
			Assert.Throws<SQLiteException>(() => connection.State = ConnectionState.Open);
			Assert.Equal(ConnectionState.Closed, connection.State);

			// Changing the file of an open connection reopens it through the same gate.
			TestConnections.Open(connection);
			Assert.Throws<SQLiteException>(() => connection.DataSource = TestConnections.NewDatabase());
			// The failed reopen leaves the connection closed, not open on the old file.
			Assert.Equal(ConnectionState.Closed, connection.State);
		}

		[Fact]
		public void TransactionsCommitAndRollBack()
		{
			using (var connection = TestConnections.OpenNew("CREATE TABLE t (x INTEGER)"))
			{
				// Every mode begins a transaction the connection tracks as current, and Rollback
				// clears it.
				foreach (SQLiteTransactionMode mode in Enum.GetValues(typeof(SQLiteTransactionMode)))
				{
					var transaction = connection.BeginTransaction(mode);
					Assert.Same(transaction, connection.Transaction);
					new SQLiteCommand("INSERT INTO t VALUES (1)", connection).ExecuteNonQuery();
					transaction.Rollback();
					Assert.Null(connection.Transaction);
				}
				Assert.Equal(0L, new SQLiteCommand("SELECT count(*) FROM t", connection).ExecuteScalar());

				var committed = connection.BeginTransaction();
				Assert.Equal(IsolationLevel.Serializable, committed.IsolationLevel);
				new SQLiteCommand("INSERT INTO t VALUES (1)", connection).ExecuteNonQuery();
				committed.Commit();
				// A finished transaction cannot be committed again.
				Assert.Throws<InvalidOperationException>(() => committed.Commit());

				connection.BeginTransaction(IsolationLevel.ReadCommitted);
				new SQLiteCommand("INSERT INTO t VALUES (2)", connection).ExecuteNonQuery();
				connection.Rollback();
				connection.Transaction = null;
				connection.BeginTransaction();
				new SQLiteCommand("INSERT INTO t VALUES (3)", connection).ExecuteNonQuery();
				connection.Commit();
				// 4 = 1 + 3; the insert of 2 was rolled back.
				Assert.Equal(4L, new SQLiteCommand("SELECT sum(x) FROM t", connection).ExecuteScalar());
			}
		}

		[Fact]
		public void AFailedCommitLeavesTheTransaction()
		{
			using (var connection = TestConnections.OpenNew(
				"PRAGMA foreign_keys = ON",
				"CREATE TABLE p (id INTEGER PRIMARY KEY)",
				"CREATE TABLE c (p INTEGER REFERENCES p(id) DEFERRABLE INITIALLY DEFERRED)"))
			{
				SQLiteException reported = null;
				connection.Error += (sender, e) => reported = e.Exception;
				var transaction = connection.BeginTransaction();
				// The foreign key is deferred, so inserting a row with a missing parent succeeds
				// here and fails only at Commit.
				new SQLiteCommand("INSERT INTO c VALUES (5)", connection).ExecuteNonQuery();
				var error = Assert.Throws<SQLiteException>(() => transaction.Commit());
				Assert.Equal(SQLiteErrorCode.Constraint, error.ErrorCode);
				// The Error event receives the same exception object that is thrown.
				Assert.Same(error, reported);
				Assert.Null(connection.Transaction);
				// The database left the transaction too: a new one begins.
				connection.BeginTransaction().Commit();
				Assert.Equal(0L, new SQLiteCommand("SELECT count(*) FROM c", connection).ExecuteScalar());
			}
		}
	}
}
