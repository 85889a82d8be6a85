using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using JallaRel.Common;
using JallaRel.SQLite;

namespace CrmDemo
{
    /// <summary>
    /// The demo's window: crmDemoDataSet holds the orders of the demo's database, which an
    /// OrderFormControl edits; the navigator moves between the orders and saves them.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The database file beside the program; created with CrmDemo.sql when it is missing.
        /// </summary>
        private static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

        private SQLiteDataSet crmDemoDataSet;
        private BindingNavigator ordersNavigator;
        private ToolStripButton saveButton;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private OrderFormControl orderFormControl;
        private string error;

        public MainForm()
            : this(new SQLiteConnection("Data Source=" + Path.Combine(folder, "CrmDemo.db")))
        {
        }

        /// <summary>
        /// A closed connection is opened here; an open one is used as it is.
        /// </summary>
        public MainForm(SQLiteConnection connection)
        {
            InitializeComponent();
            crmDemoDataSet.Connection = connection;
            // OrderFormControl finds the tables by name.
            GlobalComponentsCache.Add("MainForm.crmDemoDataSet", crmDemoDataSet);
            LoadData();
            orderFormControl = new OrderFormControl();
            // The product cells of the lines edit with ProductEditingControl, which tells
            // OrderFormControl of a pick on Mono too.
            DataGridView lines = (DataGridView)orderFormControl.Controls["ordersDataGridView"];
            DataGridViewComboBoxColumn products = (DataGridViewComboBoxColumn)lines.Columns[0];
            ProductCell productCell = new ProductCell();
            productCell.DataSource = products.DataSource;
            productCell.DisplayMember = products.DisplayMember;
            productCell.ValueMember = products.ValueMember;
            productCell.DisplayStyleForCurrentCellOnly = products.DisplayStyleForCurrentCellOnly;
            products.CellTemplate = productCell;
            lines.Columns[1].CellTemplate = new NumberCell();
            lines.Columns[2].CellTemplate = new NumberCell();
            // Mono's grid keeps a new line uncommitted when an edit in it ends, and fails as it
            // moves on from it: a line with a product is committed then, with the picked product's
            // id and price, and the grid ends its new row there; one without waits for its product
            // with the new row off.
            BindingSource details = (BindingSource)lines.DataSource;
            lines.CellEndEdit += delegate(object sender, DataGridViewCellEventArgs e)
            {
                DataRowView line = lines.Rows[e.RowIndex].DataBoundItem as DataRowView;
                if (line == null || !line.IsNew)
                    return;
                if (line["ProductID"] == DBNull.Value)
                    DisallowNew(details);
                else
                {
                    // Quietly: the list's notice of the added line would give the grid a second row.
                    details.RaiseListChangedEvents = false;
                    try
                    {
                        details.EndEdit();
                    }
                    catch (ConstraintException)
                    {
                        // A product that the order has already: the pick is refused, and the line
                        // waits for another.
                        line["ProductID"] = DBNull.Value;
                        DisallowNew(details);
                        return;
                    }
                    finally
                    {
                        details.RaiseListChangedEvents = true;
                    }
                    EndNewRow(lines);
                }
            };
            // Mono's grid also fails as it leaves a new line without a product for another line,
            // or moves between the cells of an empty one, and as the grid is left: the line is
            // taken away first.
            lines.MouseDown += delegate(object sender, MouseEventArgs e)
            {
                // Ended first, as the grid does next, so that a line that gets its product is
                // committed before it is looked at.
                lines.EndEdit();
                DataRowView line = details.Current as DataRowView;
                if (line == null || !line.IsNew)
                    return;
                DataGridView.HitTestInfo target = lines.HitTest(e.X, e.Y);
                bool empty = line["Quantity"] == DBNull.Value && line["Price"] == DBNull.Value;
                if (target.RowIndex != lines.CurrentCell.RowIndex || empty && target.ColumnIndex != lines.CurrentCell.ColumnIndex)
                    DropNewRow(lines);
            };
            lines.Leave += delegate
            {
                DataRowView line = details.Current as DataRowView;
                if (line != null && line.IsNew)
                    DropNewRow(lines);
            };
            BindNullDate((DateTimePicker)orderFormControl.Controls["orderDateDateTimePicker"]);
            BindNullDate((DateTimePicker)orderFormControl.Controls["shipDateDateTimePicker"]);
            foreach (Control control in orderFormControl.Controls)
                if (control is TextBox)
                    control.DataBindings[0].Parse += ParseEmptyAsNull;
            orderFormControl.Dock = DockStyle.Fill;
            Controls.Add(orderFormControl);
            Controls.SetChildIndex(orderFormControl, 0);
            ordersNavigator.BindingSource = orderFormControl.DataLink;
            // Mono's navigator moves without first validating the focused control, as .NET's does,
            // so an unfinished edit of a line would end in the next order's line: its buttons end
            // the edits first, the navigator's own handler (taken off and set again) after them.
            ToolStripItem[] moves = { ordersNavigator.MoveFirstItem, ordersNavigator.MovePreviousItem, ordersNavigator.MoveNextItem,
                ordersNavigator.MoveLastItem, ordersNavigator.AddNewItem, ordersNavigator.DeleteItem };
            ordersNavigator.MoveFirstItem = ordersNavigator.MovePreviousItem = ordersNavigator.MoveNextItem =
                ordersNavigator.MoveLastItem = ordersNavigator.AddNewItem = ordersNavigator.DeleteItem = null;
            foreach (ToolStripItem item in moves)
                item.Click += delegate { EndEdits(this); };
            ordersNavigator.MoveFirstItem = moves[0];
            ordersNavigator.MovePreviousItem = moves[1];
            ordersNavigator.MoveNextItem = moves[2];
            ordersNavigator.MoveLastItem = moves[3];
            ordersNavigator.AddNewItem = moves[4];
            ordersNavigator.DeleteItem = moves[5];
        }

        /// <summary>
        /// Mono's binding casts a NULL date to the picker's date and fails: a NULL shows as the
        /// picker's box unchecked, and an unchecked box is written back as NULL.
        /// </summary>
        private static void BindNullDate(DateTimePicker picker)
        {
            Binding binding = picker.DataBindings["Value"];
            binding.Format += delegate(object sender, ConvertEventArgs e)
            {
                picker.Checked = e.Value != DBNull.Value;
                if (!picker.Checked)
                    e.Value = picker.Value;
            };
            binding.Parse += delegate(object sender, ConvertEventArgs e)
            {
                if (!picker.Checked)
                    e.Value = DBNull.Value;
            };
        }

        /// <summary>
        /// Mono's binding parses no empty text, so the empty field of a NULL number would fail the
        /// validation of every field as the window closes: it stays NULL.
        /// </summary>
        private static void ParseEmptyAsNull(object sender, ConvertEventArgs e)
        {
            Binding binding = (Binding)sender;
            DataRowView row = (DataRowView)binding.BindingManagerBase.Current;
            if ("".Equals(e.Value) && row[binding.BindingMemberInfo.BindingField] == DBNull.Value)
                e.Value = DBNull.Value;
        }

        private void LoadData()
        {
            SQLiteConnection connection = crmDemoDataSet.Connection;
            if (connection.State != ConnectionState.Open)
            {
                try
                {
                    connection.Open();
                }
                catch (SQLiteException e)
                {
                    error = "Open refused: no licence for this provider. " + e.Message;
                    statusLabel.Text = error;
                    return;
                }
            }
            using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE name = :name", connection))
            {
                command.Parameters.Add("name", SQLiteType.Text).Value = "Orders";
                if (Convert.ToInt64(command.ExecuteScalar()) == 0)
                    new SQLiteScript(File.ReadAllText(Path.Combine(folder, "CrmDemo.sql")), connection).Execute();
            }
            // Parent tables come first in the data set, so that each line finds its order.
            foreach (SQLiteDataTable table in crmDemoDataSet.Tables)
                table.Fill();
        }

        /// <summary>
        /// Commits the pending edits of the bound controls and writes all changes to the database.
        /// </summary>
        public void Save()
        {
            Validate();
            EndEdits(this);
            foreach (SQLiteDataTable table in crmDemoDataSet.Tables)
                table.Update();
        }

        private static void EndEdits(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                foreach (Binding binding in control.DataBindings)
                {
                    // The value being typed: Mono's Validate does not write it. One that does not
                    // parse gets the field's value back, as .NET's binding does; Mono's throws.
                    try
                    {
                        binding.WriteValue();
                    }
                    catch (ArgumentException)
                    {
                        binding.ReadValue();
                    }
                }
                DataGridView grid = control as DataGridView;
                if (grid != null && grid.DataSource != null)
                {
                    // A new row that cannot be added (a line without its product) is dropped.
                    try
                    {
                        grid.EndEdit();
                        grid.BindingContext[grid.DataSource, grid.DataMember].EndCurrentEdit();
                    }
                    catch (NoNullAllowedException)
                    {
                        DropNewRow(grid);
                    }
                }
                EndEdits(control);
            }
            // Ended once all are written: ending a new row's edit reads its values back into the
            // controls bound to it.
            foreach (Control control in parent.Controls)
                foreach (Binding binding in control.DataBindings)
                    binding.BindingManagerBase.EndCurrentEdit();
        }

        /// <summary>
        /// The new row goes off without the list reset that BindingSource raises, which Mono's grid
        /// cannot take in the middle of an edit.
        /// </summary>
        private static void DisallowNew(BindingSource rows)
        {
            rows.RaiseListChangedEvents = false;
            rows.AllowNew = false;
            rows.RaiseListChangedEvents = true;
        }

        /// <summary>
        /// Takes away a new line that cannot be added (it has no product). With the new row off,
        /// Mono's grid lets go of the line without starting another.
        /// </summary>
        private static void DropNewRow(DataGridView grid)
        {
            BindingSource rows = (BindingSource)grid.DataSource;
            DisallowNew(rows);
            ((ICancelAddNew)rows).CancelNew(rows.Position);
            EndNewRow(grid);
        }

        /// <summary>
        /// Mono's grid leaves its new-row state only as it moves into a new row again, where it
        /// starts another line: the state is reset, and the grid gets its empty new row back.
        /// </summary>
        private static void EndNewRow(DataGridView grid)
        {
            FieldInfo newRowEditing = typeof(DataGridView).GetField("new_row_editing", BindingFlags.NonPublic | BindingFlags.Instance);
            if (newRowEditing != null)
                newRowEditing.SetValue(grid, false);
            ((BindingSource)grid.DataSource).ResetAllowNew();
            grid.AllowUserToAddRows = false;
            grid.AllowUserToAddRows = true;
        }

        /// <summary>
        /// Mono's grid fails as Esc cancels a new line, since it starts another inside the cancel, and
        /// keeps an empty new line that Tab or Enter leaves: as with the mouse, Esc takes a new line
        /// away, its edit cancelled with the new row off, and Tab or Enter an empty one. It also fails
        /// as Up, Page Up, Ctrl+Home or Shift+Tab from its first cell moves on from a new line without a
        /// product: the line is taken away first, as the mouse takes it, once an open product editor has
        /// taken the key's pick.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            DataGridView lines = (DataGridView)orderFormControl.Controls["ordersDataGridView"];
            DataRowView line = ((BindingSource)lines.DataSource).Current as DataRowView;
            Keys key = keyData & ~(Keys.Shift | Keys.Control);
            IDataGridViewEditingControl editor = lines.EditingControl as IDataGridViewEditingControl;
            // An editor with the focus keeps a key that it takes; Mono's grid with the focus hands the
            // key to its open editor (a product pick) and then moves on, so the editor gets it first.
            bool up = (key == Keys.Up || key == Keys.PageUp || key == Keys.Home && (keyData & Keys.Control) != 0)
                && (editor == null || !editor.EditingControlWantsInputKey(keyData, false) || msg.HWnd == lines.Handle);
            // Shift+Tab leaves the line from its first cell, the product's.
            bool back = keyData == (Keys.Shift | Keys.Tab) && lines.CurrentCell != null && lines.CurrentCell.ColumnIndex == 0;
            if ((keyData == Keys.Escape || keyData == Keys.Tab || keyData == Keys.Enter || up || back) && lines.ContainsFocus && line != null && line.IsNew)
            {
                if (keyData == Keys.Escape)
                {
                    DisallowNew((BindingSource)lines.DataSource);
                    lines.CancelEdit();
                    // The editor went with the focus.
                    lines.Focus();
                }
                else
                {
                    if (up && editor != null && msg.HWnd == lines.Handle)
                    {
                        Message pick = msg;
                        pick.HWnd = lines.EditingControl.Handle;
                        lines.EditingControl.WindowTarget.OnMessage(ref pick);
                    }
                    lines.EndEdit();
                }
                if (line.IsNew && (keyData == Keys.Escape || up || back || line["Quantity"] == DBNull.Value && line["Price"] == DBNull.Value))
                {
                    DropNewRow(lines);
                    // The line above is current once the line is gone, where Up goes, and Shift+Tab to its
                    // last cell; the grid moves on from there for the other keys.
                    if (back && lines.CurrentCell != null)
                        lines.CurrentCell = lines[lines.ColumnCount - 1, lines.CurrentCell.RowIndex];
                    if (!up || (keyData & ~Keys.Shift) == Keys.Up)
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            Save();
            statusLabel.Text = "Saved.";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Mono's combo boxes take their bound value before their list, and then select the
            // list's first item: the values are read again now that all are bound.
            orderFormControl.DataLink.ResetCurrentItem();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (error != null)
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// A product cell of a line whose editing control, as .NET's does and Mono's does not,
        /// raises TextChanged when its selection changes and gives its text as its formatted value,
        /// so that OrderFormControl fills in the picked product's price.
        /// </summary>
        private class ProductCell : DataGridViewComboBoxCell
        {
            public override Type EditType
            {
                get { return typeof(ProductEditingControl); }
            }

            // Mono's combo cell maps no ValueMember to DisplayMember: the cell shows the product's
            // name, its editor starts on it, and a picked name is written back as its id.
            public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
            {
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
                ComboBox products = (ComboBox)DataGridView.EditingControl;
                products.SelectedIndex = products.FindStringExact((string)initialFormattedValue);
            }

            protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
                TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
            {
                DataRowView product = Find(ValueMember, value);
                return base.GetFormattedValue(product == null ? value : product[DisplayMember], rowIndex, ref cellStyle,
                    valueTypeConverter, formattedValueTypeConverter, context);
            }

            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
                TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
            {
                // No pick is no product.
                if ("".Equals(formattedValue))
                    return DBNull.Value;
                DataRowView product = Find(DisplayMember, formattedValue);
                return product == null ? base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter)
                    : product[ValueMember];
            }

            private DataRowView Find(string member, object value)
            {
                foreach (DataRowView product in (IList)DataSource)
                    if (Equals(product[member], value))
                        return product;
                return null;
            }
        }

        /// <summary>
        /// A price or quantity cell of a line, whose empty text is no value, as .NET's cells take
        /// it; Mono's cell fails to parse it and ends the line's edit, which fails on a new line.
        /// </summary>
        private class NumberCell : DataGridViewTextBoxCell
        {
            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
                TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
            {
                return "".Equals(formattedValue) ? DBNull.Value
                    : base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
            }
        }

        private class ProductEditingControl : DataGridViewComboBoxEditingControl
        {
            public override object EditingControlFormattedValue
            {
                get { return Text; }
            }

            /// <summary>
            /// True while a refused pick is taken back.
            /// </summary>
            private bool refusing;

            // Mono's grid writes the pick into a line at once, where .NET's holds it in the line's
            // edit until the line is left: it is held here, and a product that the order has already
            // is refused, the line and the list keeping their product, as the grid keeps its value
            // for one that it cannot store.
            protected override void OnSelectedIndexChanged(EventArgs e)
            {
                base.OnSelectedIndexChanged(e);
                if (refusing)
                    return;
                DataRowView line = EditingControlDataGridView == null ? null
                    : EditingControlDataGridView.Rows[EditingControlRowIndex].DataBoundItem as DataRowView;
                if (line == null || line.IsNew)
                {
                    OnTextChanged(e);
                    return;
                }
                line.BeginEdit();
                try
                {
                    OnTextChanged(e);
                    line.EndEdit();
                }
                catch (ConstraintException)
                {
                    line.CancelEdit();
                    refusing = true;
                    SelectedValue = line["ProductID"];
                    refusing = false;
                }
            }

            // Mono leaves a closed editor on the products link, where it would take the next
            // editor's picks into its own line.
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    DataSource = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Adds a table that fills itself with all rows of the database table of its name; the
        /// columns come in pairs of name and type.
        /// </summary>
        private SQLiteDataTable AddTable(string name, params object[] columns)
        {
            SQLiteDataTable table = new SQLiteDataTable(name);
            table.SelectCommand = new SQLiteCommand("SELECT * FROM " + name);
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            crmDemoDataSet.Tables.Add(table);
            return table;
        }

        private void InitializeComponent()
        {
            this.crmDemoDataSet = new JallaRel.SQLite.SQLiteDataSet();
            this.ordersNavigator = new System.Windows.Forms.BindingNavigator(true);
            this.saveButton = new System.Windows.Forms.ToolStripButton();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.SuspendLayout();
            // 
            // crmDemoDataSet
            // 
            this.crmDemoDataSet.DataSetName = "CrmDemoDataSet";
            AddTable("Company", "CompanyID", typeof(long), "CompanyName", typeof(string));
            AddTable("PersonContact", "ContactID", typeof(long), "CompanyID", typeof(long), "FirstName", typeof(string),
                "LastName", typeof(string));
            AddTable("Products", "ProductID", typeof(long), "ProductName", typeof(string), "Price", typeof(double));
            DataTable orders = AddTable("Orders", "OrderID", typeof(long), "CompanyID", typeof(long), "ContactID", typeof(long),
                "OrderDate", typeof(DateTime), "Freight", typeof(double), "ShipDate", typeof(DateTime),
                "ShipCompanyID", typeof(long), "Discount", typeof(double));
            // A new order takes the id after the highest one filled.
            orders.Columns["OrderID"].AutoIncrement = true;
            DataTable orderDetails = AddTable("OrderDetails", "OrderID", typeof(long), "ProductID", typeof(long),
                "Price", typeof(double), "Quantity", typeof(long));
            this.crmDemoDataSet.Relations.Add("OrderDetails_Order", orders.Columns["OrderID"], orderDetails.Columns["OrderID"]);
            // 
            // ordersNavigator
            // 
            this.ordersNavigator.Items.Add(this.saveButton);
            this.ordersNavigator.Name = "ordersNavigator";
            // 
            // saveButton
            // 
            this.saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveButton.Name = "saveButton";
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.Add(this.statusLabel);
            this.statusStrip.Name = "statusStrip";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 370);
            this.Controls.Add(this.ordersNavigator);
            this.Controls.Add(this.statusStrip);
            this.Name = "MainForm";
            this.Text = "CRM Demo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
