using System;
using System.IO;
using System.Reflection.Emit;
using JallaRel.Common;
using JallaRel.SQLite;

namespace JallaRel.SQLite.Tests
{
	/// <summary>
	/// Opens connections behind the licence check: runs DbConnectionBase.Open non-virtually, then
	/// what SQLiteConnection.Open does after base.Open.
	/// </summary>
	internal static class TestConnections
	{
		private static readonly Action<DbConnectionBase> baseOpen = CreateBaseOpen();

		private static Action<DbConnectionBase> CreateBaseOpen()
		{
			var open = typeof(DbConnectionBase).GetMethod("Open", Type.EmptyTypes);
			var method = new DynamicMethod("BaseOpen", null, new[] { typeof(DbConnectionBase) }, typeof(DbConnectionBase), true);
			var il = method.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, open);
			il.Emit(OpCodes.Ret);
			return (Action<DbConnectionBase>)method.CreateDelegate(typeof(Action<DbConnectionBase>));
		}

		internal static SQLiteConnection Open(SQLiteConnection connection)
		{
			baseOpen(connection);
			var inner = connection.GetInnerConnection();
			if (!inner.GetOptions().Pooling)
				inner.InitializeConnection();
			return connection;
		}

		internal static SQLiteConnection Open(string connectionString)
		{
			return Open(new SQLiteConnection(connectionString));
		}

		/// <summary>
		/// A new empty database file.
		/// </summary>
		internal static string NewDatabase()
		{
			string path = Path.Combine(Path.GetTempPath(), "jallarel-" + Guid.NewGuid().ToString("N") + ".db");
			SQLiteConnection.CreateFile(path);
			return path;
		}

		/// <summary>
		/// An open unpooled connection on a new database file, with the statements run.
		/// </summary>
		internal static SQLiteConnection OpenNew(params string[] statements)
		{
			var connection = Open("Data Source=" + NewDatabase() + ";Pooling=False");
			foreach (string sql in statements)
				using (var command = new SQLiteCommand(sql, connection))
					command.ExecuteNonQuery();
			return connection;
		}
	}
}
