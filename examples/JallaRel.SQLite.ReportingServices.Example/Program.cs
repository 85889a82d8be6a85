using System;
using System.IO;
using JallaRel.SQLite;
using JallaRel.SQLite.ReportingServices;
using JallaRel.SQLite.ReportingServices.Design;
using Microsoft.ReportingServices.DataProcessing;

namespace JallaRel.SQLite.ReportingServices.Example
{
	/// <summary>
	/// Does the report designer's and the report server's part: starts the query designer for a
	/// dataset's command of each type, then opens the data extension and runs a report query with a
	/// parameter.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "report.db");
			SQLiteConnection.CreateFile(file);
			using (var connection = new SQLiteConnectionWrapper())
			{
				connection.ConnectionString = "Data Source=" + file;
				connection.UserName = "report";
				connection.Password = "secret";
				connection.IntegratedSecurity = false;
				Console.WriteLine("Data extension: " + connection.LocalizedName);

				using (var designer = new SQLiteQueryDesigner())
				{
					foreach (CommandType type in new[] { CommandType.Text, CommandType.TableDirect, CommandType.StoredProcedure })
					{
						IDbCommand command = connection.CreateCommand();
						command.CommandText = type == CommandType.Text ? "SELECT * FROM sale" : "sale";
						try
						{
							command.CommandType = type;
						}
						catch (NotSupportedException)
						{
							// The provider has no stored procedures: the dataset has no command.
							command = null;
						}
						designer.Command = command;
						bool started = designer.InitializeQueryDesigner();
						Console.WriteLine("{0}: designer started: {1} {2}", type, started, started ? designer.Controls[0].GetType().Name : "");
					}
				}

				try
				{
					connection.Open();
				}
				catch (SQLiteException e)
				{
					Console.WriteLine("Open refused: no licence for this provider. " + e.Message);
					return 1;
				}

				IDbCommand query = connection.CreateCommand();
				query.CommandText = "SELECT :region AS region, length(:region) AS letters";
				IDataParameter region = query.CreateParameter();
				region.ParameterName = "region";
				region.Value = "north";
				query.Parameters.Add(region);
				using (IDataReader reader = query.ExecuteReader(CommandBehavior.SingleResult))
				{
					while (reader.Read())
						Console.WriteLine("{0}={1} {2}={3}", reader.GetName(0), reader.GetValue(0), reader.GetName(1), reader.GetValue(1));
				}
			}
			return 0;
		}
	}
}
