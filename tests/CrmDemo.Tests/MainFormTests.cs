using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrmDemo;
using JallaRel.Common;
using JallaRel.SQLite;
using JallaRel.SQLite.Tests;
using Xunit;

namespace CrmDemo.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Searches all nested controls by name; Single throws unless exactly one control has that
		/// name.
		/// </summary>
		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		private static object[] Quantities(DataGridView grid)
		{
			// Column 2 holds the quantity; the grid's placeholder row for a new line is skipped,
			// so an order with no lines gives an empty array.
			return grid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => row.Cells[2].Value).ToArray();
		}

		private static object Scalar(SQLiteConnection connection, string sql)
		{
			// Also used for INSERT and UPDATE, whose result is ignored.
			return new SQLiteCommand(sql, connection).ExecuteScalar();
		}

		/// <summary>
		/// Types into a line's cell and leaves its editor open.
		/// </summary>
		private static void Type(DataGridView grid, int column, int row, string text)
		{
			// The grid takes the focus first so that the editor opens as it does for a user. The
			// typed text stays uncommitted until the grid ends the edit.
			grid.Focus();
			grid.CurrentCell = grid[column, row];
			grid.BeginEdit(true);
			grid.EditingControl.Text = text;
		}

		/// <summary>
		/// Opens the editor of a line's cell and leaves it for another field.
		/// </summary>
		private static void OpenAndLeave(Form form, DataGridView grid, int column, int row)
		{
			grid.Focus();
			grid.CurrentCell = grid[column, row];
			grid.BeginEdit(true);
			// Moving the focus out of the grid with the editor open is what the grid must treat as
			// leaving the cell.
			Find<TextBox>(form, "freightTextBox").Focus();
		}

		/// <summary>
		/// Presses the mouse on a cell, as the grid takes it from the window.
		/// </summary>
		private static void Click(DataGridView grid, int column, int row)
		{
			// The point is two pixels inside the cell's top-left corner, so it falls in the cell
			// and not on its border.
			var cell = grid.GetCellDisplayRectangle(column, row, false);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0) });
		}

		/// <summary>
		/// Presses a key in a control with the focus, as the window's message loop hands it on.
		/// </summary>
		private static void Press(Control target, Keys key)
		{
			// A key-down message. PreProcessControlMessage runs first because dialog keys such as
			// Tab, Enter and Escape are handled there. Only a message it does not consume goes on
			// to the protected WndProc.
			var message = Message.Create(target.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			if (target.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { message });
		}

		[Fact]
		public void StartsOnANewDatabaseWithTheRowsOfItsScript()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				var set = (DataSet)GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet");
				Assert.Same(set.Tables["Orders"], GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.Orders"));
				// Row counts of the script's tables, in the order of the data set's tables.
				Assert.Equal(new[] { 3, 3, 3, 2, 3 }, set.Tables.Cast<DataTable>().Select(table => table.Rows.Count));
				var control = form.Controls.OfType<OrderFormControl>().Single();
				Assert.Same(set, control.MainDataSet);
				form.Show();
				// Lets the bindings fill the controls before they are read.
				Application.DoEvents();
				Assert.Equal("1", Find<TextBox>(control, "orderIDTextBox").Text);
				Assert.Equal("Northwind Traders", Find<ComboBox>(control, "companyNameComboBox").Text);
				Assert.Equal("Anna", Find<ComboBox>(control, "firstNameComboBox").Text);
				Assert.Equal("Blue Sky Freight", Find<ComboBox>(control, "companyNameComboBox1").Text);
				Assert.Equal(new DateTime(2024, 3, 1), Find<DateTimePicker>(control, "orderDateDateTimePicker").Value);
				// Order 1 has two lines, with quantities 4 and 10.
				Assert.Equal(new object[] { 4L, 10L }, Quantities(Find<DataGridView>(control, "ordersDataGridView")));
			}
		}

		[Fact]
		public void EditsAnOrderAndItsLinesAndSavesThem()
		{
			using (var connection = TestConnections.OpenNew())
			{
				using (var form = new MainForm(connection))
				{
					form.Show();
					Application.DoEvents();
					var control = form.Controls.OfType<OrderFormControl>().Single();
					var grid = Find<DataGridView>(control, "ordersDataGridView");
					control.DataLink.MoveNext();
					Application.DoEvents();
					Assert.Equal("2", Find<TextBox>(control, "orderIDTextBox").Text);
					Assert.Equal("Green Valley Foods", Find<ComboBox>(control, "companyNameComboBox").Text);
					Assert.Equal(new object[] { 6L }, Quantities(grid));

					var freight = Find<TextBox>(control, "freightTextBox");
					freight.Focus();
					freight.Text = "9.25";
					grid.Focus();
					grid.CurrentCell = grid[0, 0];
					grid.BeginEdit(true);
					var product = (DataGridViewComboBoxEditingControl)grid.EditingControl;
					product.SelectedIndex = 2;
					// Picking the product sets the line's price at once, before the edit ends.
					Assert.Equal(3.25, grid[1, 0].Value);
					grid.EndEdit();
					// Set directly, so no editor is involved.
					grid[2, 0].Value = 7L;
					form.Save();
					Assert.Equal(9.25, Scalar(connection, "SELECT Freight FROM Orders WHERE OrderID = 2"));
					// Product index 2 is ProductID 3.
					Assert.Equal("3,3.25,7", Scalar(connection, "SELECT ProductID || ',' || Price || ',' || Quantity FROM OrderDetails WHERE OrderID = 2"));
				}
				// A database that has its tables keeps its rows.
				using (var form = new MainForm(connection))
				{
					var set = (DataSet)GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet");
					// The key column is read as a long, so Find needs 2L and not 2.
					Assert.Equal(9.25, set.Tables["Orders"].Rows.Find(2L)["Freight"]);
					// Saved while the field is still being typed.
					form.Show();
					var discount = Find<TextBox>(form, "discountTextBox");
					discount.Focus();
					discount.Text = "0.1";
					form.Save();
					Assert.Equal(0.1, Scalar(connection, "SELECT Discount FROM Orders WHERE OrderID = 1"));
				}
			}
		}

		[Fact]
		public void MovesFromASelectedLineToOrdersWithFewerLinesOrNone()
		{
			using (var connection = TestConnections.OpenNew())
			{
				// The first form creates the tables and the script's rows; the next statement adds
				// order 3 as a copy of order 2 with no lines.
				using (new MainForm(connection))
				{
				}
				Scalar(connection, "INSERT INTO Orders SELECT 3, CompanyID, ContactID, OrderDate, Freight, ShipDate, ShipCompanyID, Discount FROM Orders WHERE OrderID = 2");
				using (var form = new MainForm(connection))
				{
					form.Show();
					var grid = Find<DataGridView>(form, "ordersDataGridView");
					var navigator = Find<BindingNavigator>(form, "ordersNavigator");
					grid.Focus();
					// The current cell is on order 1's second line. Order 2 has only one line, so
					// the grid must move the current row when the order changes.
					grid.CurrentCell = grid[2, 1];
					navigator.MoveNextItem.PerformClick();
					Application.DoEvents();
					Assert.Equal("2", Find<TextBox>(form, "orderIDTextBox").Text);
					Assert.Equal(new object[] { 6L }, Quantities(grid));
					navigator.MoveNextItem.PerformClick();
					Assert.Empty(Quantities(grid));
					navigator.MoveFirstItem.PerformClick();
					Assert.Equal(new object[] { 4L, 10L }, Quantities(grid));
				}
			}
		}

		[Fact]
		public void AnUnfinishedLineEditStaysInItsOrderAsTheNavigatorMoves()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				var navigator = Find<BindingNavigator>(form, "ordersNavigator");
				// Left uncommitted. It must be kept in order 1 and not carried into order 2's
				// first line.
				Type(grid, 2, 0, "9");
				navigator.MoveNextItem.PerformClick();
				Assert.Equal(new object[] { 6L }, Quantities(grid));
				navigator.MovePreviousItem.PerformClick();
				Assert.Equal(new object[] { 9L, 10L }, Quantities(grid));
				// Towards an order with fewer lines.
				Type(grid, 2, 1, "7");
				navigator.MoveNextItem.PerformClick();
				Assert.Equal(new object[] { 6L }, Quantities(grid));
				navigator.Items["saveButton"].PerformClick();
				// 9 and 7 replace order 1's 4 and 10; order 2 keeps 6.
				Assert.Equal("9,7,6", Scalar(connection, "SELECT group_concat(Quantity) FROM OrderDetails"));
			}
		}

		[Fact]
		public void ANewLineWaitsForItsProductAndIsDroppedWithoutOne()
		{
			using (var connection = TestConnections.OpenNew())
			{
				using (new MainForm(connection))
				{
				}
				// Order 3 has no lines.
				Scalar(connection, "INSERT INTO Orders (OrderID, CompanyID) VALUES (3, 1)");
				using (var form = new MainForm(connection))
				{
					form.Show();
					var grid = Find<DataGridView>(form, "ordersDataGridView");
					var navigator = Find<BindingNavigator>(form, "ordersNavigator");
					// Into the new line and out to another, and into it again as the order moves on.
					Click(grid, 2, 2);
					Click(grid, 2, 0);
					Assert.Equal(new object[] { 4L, 10L }, Quantities(grid));
					Click(grid, 2, 2);
					navigator.MoveNextItem.PerformClick();
					// The quantity first, then the product.
					Type(grid, 2, 1, "2");
					grid.CurrentCell = grid[0, 1];
					grid.BeginEdit(true);
					((ComboBox)grid.EditingControl).SelectedIndex = 0;
					Click(grid, 1, 0);
					// Order 2's 6, and the new line with quantity 2, which is kept once its
					// product is set.
					Assert.Equal(new object[] { 6L, 2L }, Quantities(grid));
					// The quantity editor of a new line left without a value, and the product editor.
					OpenAndLeave(form, grid, 2, 2);
					Assert.False(grid.IsCurrentCellInEditMode);
					navigator.MoveNextItem.PerformClick();
					OpenAndLeave(form, grid, 0, 0);
					Assert.False(grid.IsCurrentCellInEditMode);
					Assert.Empty(Quantities(grid));
					navigator.Items["saveButton"].PerformClick();
					// The product at index 0 is ProductID 1; its price, 12.5, comes with the pick.
					Assert.Equal("2,1,12.5,2", Scalar(connection, "SELECT group_concat(OrderID || ',' || ProductID || ',' || Price || ',' || Quantity) FROM OrderDetails WHERE ProductID = 1 AND OrderID > 1"));
					Assert.Equal(0L, Scalar(connection, "SELECT count(*) FROM OrderDetails WHERE OrderID = 3"));
				}
			}
		}

		[Fact]
		public void EscapeTabOrEnterInTheProductEditorOfANewLineTakesItAway()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				// In a new order, which has no lines.
				Find<BindingNavigator>(form, "ordersNavigator").AddNewItem.PerformClick();
				// The same check runs for each key on the same new order.
				foreach (var key in new[] { Keys.Escape, Keys.Tab, Keys.Enter })
				{
					grid.Focus();
					grid.CurrentCell = grid[0, 0];
					grid.BeginEdit(true);
					Press(grid.EditingControl, key);
					Assert.False(grid.IsCurrentCellInEditMode);
					Assert.True(Assert.Single(grid.Rows.Cast<DataGridViewRow>()).IsNewRow);
				}
				form.Save();
				// 3 is the script's count, so none of the keys added a line.
				Assert.Equal(3L, Scalar(connection, "SELECT count(*) FROM OrderDetails"));
			}
		}

		[Fact]
		public void UpOrShiftTabFromANewLineWithAQuantityAndNoProductTakesItAway()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				// A quantity typed in the new line, its edit ended by Tab, then Up on the grid.
				Type(grid, 2, 2, "2");
				Press(grid.EditingControl, Keys.Tab);
				Press(grid, Keys.Up);
				// The line with a quantity and no product is dropped, so Up lands on the last
				// saved line.
				Assert.Equal(1, grid.CurrentCell.RowIndex);
				// In the open product editor, where Mono's grid keeps the focus: the key first changes
				// the pick, from Tea to Coffee, which the order has.
				Type(grid, 2, 2, "2");
				grid.CurrentCell = grid[0, 2];
				grid.BeginEdit(true);
				((ComboBox)grid.EditingControl).SelectedIndex = 1;
				Press(grid, Keys.Up);
				Assert.Equal(1, grid.CurrentCell.RowIndex);
				// Shift+Tab from the line's first cell goes to the last cell of the line above.
				Type(grid, 2, 2, "2");
				grid.CurrentCell = grid[0, 2];
				Press(grid, Keys.Shift | Keys.Tab);
				Assert.Equal(new[] { 2, 1 }, new[] { grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex });
				form.Save();
				// Order 1 keeps only its two script lines after all three attempts.
				Assert.Equal(2L, Scalar(connection, "SELECT count(*) FROM OrderDetails WHERE OrderID = 1"));
			}
		}

		[Fact]
		public void APickOfAProductThatTheOrderHasAlreadyIsRefused()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				// A line's product, and a new line's, picked as Sugar that the second line has.
				grid[1, 0].Value = 11.0;
				grid.Focus();
				grid.CurrentCell = grid[0, 0];
				grid.BeginEdit(true);
				((ComboBox)grid.EditingControl).SelectedIndex = 2;
				// The editor shows the line's own product again after the refused pick.
				Assert.Equal("Coffee", grid.EditingControl.Text);
				grid.CurrentCell = grid[0, 2];
				grid.BeginEdit(true);
				((ComboBox)grid.EditingControl).SelectedIndex = 2;
				form.Save();
				// Product 1 keeps the hand-set price 11.0. No line is saved for the new row's
				// Sugar pick.
				Assert.Equal("1,11.0,4;3,3.25,10", Scalar(connection,
					"SELECT group_concat(ProductID || ',' || Price || ',' || Quantity, ';') FROM OrderDetails WHERE OrderID = 1"));
			}
		}

		[Fact]
		public void ShowsAndPicksTheProductsOfLinesByName()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				// The product cells show names while their values stay product ids.
				Assert.Equal(new object[] { "Coffee", "Sugar" }, new[] { grid[0, 0].FormattedValue, grid[0, 1].FormattedValue });
				grid.Focus();
				grid.CurrentCell = grid[0, 1];
				grid.BeginEdit(true);
				Assert.Equal("Sugar", grid.EditingControl.Text);
				((ComboBox)grid.EditingControl).SelectedIndex = 1;
				grid.CurrentCell = grid[2, 1];
				// Leaving the cell commits the pick and is not cancelled.
				Assert.Same(grid[2, 1], grid.CurrentCell);
				Assert.Equal("Tea", grid[0, 1].FormattedValue);
				// The next editor starts on its own line's product and leaves the picked line as it is.
				grid.CurrentCell = grid[0, 0];
				grid.BeginEdit(true);
				Assert.Equal("Coffee", grid.EditingControl.Text);
				grid.CurrentCell = grid[2, 0];
				// Tea is product 2.
				Assert.Equal(new object[] { 1L, 2L }, new[] { grid[0, 0].Value, grid[0, 1].Value });
			}
		}

		[Fact]
		public void SaveGivesAFieldThatDoesNotParseItsValueBack()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var freight = Find<TextBox>(form, "freightTextBox");
				freight.Focus();
				freight.Text = "fifty";
				var discount = Find<TextBox>(form, "discountTextBox");
				discount.Focus();
				discount.Text = "0.2";
				Find<BindingNavigator>(form, "ordersNavigator").Items["saveButton"].PerformClick();
				// The text that did not parse is replaced by the stored freight, and the valid
				// discount is still saved.
				Assert.Equal("10", freight.Text);
				Assert.Equal("10.0,0.2", Scalar(connection, "SELECT Freight || ',' || Discount FROM Orders WHERE OrderID = 1"));
			}
		}

		[Fact]
		public void SavesANewLineWithThePickedProduct()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var grid = Find<DataGridView>(form, "ordersDataGridView");
				grid.Focus();
				grid.CurrentCell = grid[0, 2];
				grid.BeginEdit(true);
				((ComboBox)grid.EditingControl).SelectedIndex = 1;
				// The quantity editor is still open at save, so the save must end the edit.
				grid.CurrentCell = grid[2, 2];
				grid.BeginEdit(true);
				grid.EditingControl.Text = "5";
				Find<BindingNavigator>(form, "ordersNavigator").Items["saveButton"].PerformClick();
				// Product index 1 is ProductID 2; its price, 8.0, comes with the pick.
				Assert.Equal("8.0,5", Scalar(connection, "SELECT Price || ',' || Quantity FROM OrderDetails WHERE OrderID = 1 AND ProductID = 2"));
			}
		}

		[Fact]
		public void ShowsAndSavesAMissingShipDateAsAnUncheckedBox()
		{
			using (var connection = TestConnections.OpenNew())
			{
				using (new MainForm(connection))
				{
				}
				// Run after the first form has made the tables, so the second form reads a missing
				// ship date.
				Scalar(connection, "UPDATE Orders SET ShipDate = NULL WHERE OrderID = 2");
				using (var form = new MainForm(connection))
				{
					form.Show();
					var shipDate = Find<DateTimePicker>(form, "shipDateDateTimePicker");
					var navigator = Find<BindingNavigator>(form, "ordersNavigator");
					Assert.True(shipDate.Checked);
					navigator.MoveNextItem.PerformClick();
					Assert.False(shipDate.Checked);
					navigator.Items["saveButton"].PerformClick();
					// The unchecked box is saved as NULL, not as a date.
					Assert.Equal(DBNull.Value, Scalar(connection, "SELECT ShipDate FROM Orders WHERE OrderID = 2"));
				}
			}
		}

		[Fact]
		public void DeletesAndAddsOrdersWithTheNavigator()
		{
			using (var connection = TestConnections.OpenNew())
			using (var form = new MainForm(connection))
			{
				form.Show();
				var navigator = Find<BindingNavigator>(form, "ordersNavigator");
				navigator.DeleteItem.PerformClick();
				navigator.AddNewItem.PerformClick();
				// The new order takes 3, after the highest id 2. The deleted 1 is not used again.
				Assert.Equal("3", Find<TextBox>(form, "orderIDTextBox").Text);
				Find<ComboBox>(form, "companyNameComboBox").SelectedIndex = 2;
				Find<ComboBox>(form, "firstNameComboBox").SelectedIndex = 1;
				var orderDate = Find<DateTimePicker>(form, "orderDateDateTimePicker");
				orderDate.Checked = true;
				orderDate.Value = new DateTime(2024, 4, 1);
				var freight = Find<TextBox>(form, "freightTextBox");
				freight.Focus();
				freight.Text = "3.5";
				navigator.Items["saveButton"].PerformClick();
				Assert.Equal("2,3", Scalar(connection, "SELECT group_concat(OrderID) FROM Orders"));
				Assert.Equal("3,2,2024-04-01 00:00:00.000,3.5", Scalar(connection,
					"SELECT CompanyID || ',' || ContactID || ',' || OrderDate || ',' || Freight FROM Orders WHERE OrderID = 3"));
				// Only order 2's line is left, so order 1's lines went with it.
				Assert.Equal(1L, Scalar(connection, "SELECT count(*) FROM OrderDetails"));
				// The new order's empty discount lets the window close.
				form.Close();
				Assert.True(form.IsDisposed);
			}
		}

		[Fact]
		public void ShowsTheLicenceRefusalAndStaysEmpty()
		{
			string path = TestConnections.NewDatabase();
			using (var form = new MainForm(new SQLiteConnection("Data Source=" + path)))
			{
				var status = Find<StatusStrip>(form, "statusStrip").Items["statusLabel"];
				// With this unopened connection, the form reports a refused open, binds no orders
				// and never writes to the file, which stays at zero bytes.
				Assert.StartsWith("Open refused", status.Text);
				var control = form.Controls.OfType<OrderFormControl>().Single();
				Assert.Equal(0, control.DataLink.Count);
				Assert.Equal(0L, new System.IO.FileInfo(path).Length);
			}
		}
	}
}
