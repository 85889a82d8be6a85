using System;
using System.Diagnostics;
using JallaRel.DbMonitor;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Before or after the traced event.
	/// </summary>
	internal enum MonitorTracePoint
	{
		BeforeEvent,
		AfterEvent
	}

	/// <summary>
	/// Writes the provider's commits, rollbacks and errors to System.Diagnostics.Trace while State
	/// is Enabled. The monitor program that would show them is not part of this product.
	/// </summary>
	internal static class SQLiteMonitor
	{
		internal static MonitorState State;

		internal static void TraceCommit(MonitorTracePoint point, SQLiteConnection connection)
		{
			Write(point + " COMMIT " + connection.DataSource);
		}

		internal static void TraceRollback(MonitorTracePoint point, SQLiteConnection connection)
		{
			Write(point + " ROLLBACK " + connection.DataSource);
		}

		internal static void TraceException(Exception exception, SQLiteInnerConnection connection)
		{
			Write("Error " + connection.GetDataSource() + ": " + exception.Message);
		}

		private static void Write(string message)
		{
			if (State == MonitorState.Enabled)
				Trace.WriteLine(message, "JallaRel.SQLite");
		}
	}
}
