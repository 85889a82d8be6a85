using System;
using System.Windows.Forms;
using JallaRel.SQLite.ReportingServices.Design;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

namespace JallaRel.SQLite.ReportingServices.Tests
{
	public class DesignerTests
	{
		[Fact]
		public void TheCommandTypePicksTheDesigner()
		{
			using (var wrapper = new SQLiteConnectionWrapper())
			using (var designer = new SQLiteQueryDesigner())
			{
				IDbCommand command = wrapper.CreateCommand();
				command.CommandText = "SELECT * FROM sale";
				designer.Command = command;
				// A Text command gets a TextBox that holds its SQL.
				Assert.True(designer.InitializeQueryDesigner());
				Assert.Equal("SELECT * FROM sale", Assert.IsType<TextBox>(Assert.Single(designer.Controls)).Text);

				// Initialising again replaces the control, so only one control is ever left.
				command.CommandType = CommandType.TableDirect;
				command.CommandText = "sale";
				Assert.True(designer.InitializeQueryDesigner());
				// A TableDirect command gets a ComboBox that shows the table name.
				Assert.Equal("sale", Assert.IsType<ComboBox>(Assert.Single(designer.Controls)).Text);
			}
		}

		[Fact]
		public void NoDesignerStartsForAnotherCommandTypeOrNoCommand()
		{
			using (var designer = new SQLiteQueryDesigner())
			{
				// With no command set, the designer declines and adds no control.
				Assert.False(designer.InitializeQueryDesigner());
				designer.Command = new StoredProcedureCommand();
				Assert.False(designer.InitializeQueryDesigner());
				Assert.Empty(designer.Controls);
			}
		}

		/// <summary>
		/// A command of a type the provider does not run (it refuses StoredProcedure).
		/// </summary>
		private sealed class StoredProcedureCommand : IDbCommand
		{
			public string CommandText { get; set; } = "report_sales";
			public int CommandTimeout { get; set; }
			public CommandType CommandType { get; set; } = CommandType.StoredProcedure;
			public IDataParameterCollection Parameters { get { return null; } }
			public IDbTransaction Transaction { get; set; }
			public IDataParameter CreateParameter() { throw new NotSupportedException(); }
			public IDataReader ExecuteReader(CommandBehavior behavior) { throw new NotSupportedException(); }
			public void Cancel() { }
			public void Dispose() { }
		}
	}
}
