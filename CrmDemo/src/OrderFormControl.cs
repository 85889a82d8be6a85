/*
 * A Windows Forms user control that edits one order. Text boxes, date pickers and three drop-down
 * lists are bound to the inherited dataLink, and the lists take their entries from Company and
 * PersonContact sources looked up by name in a global cache. The grid is bound to a child relation
 * of dataLink, so it follows whichever order is current. While a product cell is being edited, its
 * editor's text changes trigger a lookup in the Products table that fills in that row's price and
 * product ID. Entering the grid first ends the pending edit on the order row.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using JallaRel.Data;
using System.Data;

namespace CrmDemo
{
    /// <summary>
    /// Edits one Orders row through the inherited dataLink; the grid shows that order's lines
    /// through the OrderDetails_Order relation.
    /// </summary>
    public class OrderFormControl : BaseControl
    {
        private TextBox orderIDTextBox;
        private Label orderIDLabel;
        private Label companyLabel;
        private Label contactLabel;
        private DateTimePicker orderDateDateTimePicker;
        private Label orderDateLabel;
        private TextBox freightTextBox;
        private Label freightLabel;
        private DateTimePicker shipDateDateTimePicker;
        private Label shipDateLabel;
        private Label shipCompanyLabel;
        private TextBox discountTextBox;
        private Label discountLabel;
        private DataLink orderDetails_OrderLink;
        private DataGridView ordersDataGridView;
        private DataLink productsLink;
        private DataLink companyLink;
        private ComboBox companyNameComboBox;
        private DataLink personContactLink;
        private ComboBox firstNameComboBox;
        private ComboBox companyNameComboBox1;
        private DataLink shipCompanyLink;
        /// <summary>
        /// Although named as a text box column, this is a combo column that shows ProductName and
        /// stores ProductID; it must stay at index 0 because both grid handlers use that index.
        /// </summary>
        private DataGridViewComboBoxColumn productIDDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn priceDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn quantityDataGridViewTextBoxColumn;
        /// <summary>
        /// True except while Control_TextChanged is writing grid cells.
        /// </summary>
        private bool toChange = true;
        private IContainer components = null;

        public OrderFormControl()
        {
            // InitializeComponent must run first, because it creates the single binding that each
            // of these text boxes reads as DataBindings[0].
            InitializeComponent();
            // To prevent formatting errors
            orderIDTextBox.DataBindings[0].FormattingEnabled = false;
            freightTextBox.DataBindings[0].FormattingEnabled = false;
            discountTextBox.DataBindings[0].FormattingEnabled = false;
        }

        private void ordersDataGridView_Enter(object sender, EventArgs e)
        {
            // To accept pending changes in the data set
            dataLink.EndEdit();
        }

        /// <summary>
        /// Column 0 is the Product combo column; only its editing control gets the handler.
        /// </summary>
        private void ordersDataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // To track changes in Products text box; the grid shows the same editing control again,
            // so a handler added before is taken off first
            e.Control.TextChanged -= new EventHandler(Control_TextChanged);
            // This checks the grid's current cell, so the price and quantity editors get no
            // handler.
            if (ordersDataGridView.CurrentCell.ColumnIndex == 0)
                e.Control.TextChanged +=
                    new EventHandler(Control_TextChanged);
        }

        private void Control_TextChanged(object sender, EventArgs e)
        {
            DataGridViewComboBoxEditingControl cb =
                (DataGridViewComboBoxEditingControl)sender;
            // Get product name
            string prName = cb.EditingControlFormattedValue.ToString();
            // Empty text means no product is chosen yet, so there is nothing to look up.
            if ((prName != "") && toChange)
            {
                // Seek product with such name
                string filter = "ProductName = '" + prName.Replace("'", "''") + "'";
                // The filter is an exact name match, with quotes doubled; for example, O'Brien
                // becomes ProductName = 'O''Brien'. If several products share a name, the first
                // row is used.
                DataRow[] dataRows = MainDataSet.Tables["Products"].Select(filter);
                // Set price and product ID into appropriate cells
                toChange = false;
                // This is the grid row of the cell being edited, so both writes go to that same
                // order line.
                int index = cb.EditingControlRowIndex;
                ordersDataGridView[1, index].Value = dataRows[0]["Price"];
                // Column 1 holds the price and column 0 the product ID, matching the column order
                // added in InitializeComponent.
                ordersDataGridView[0, index].Value = dataRows[0]["ProductID"];
                // Writing cell 0 can raise TextChanged again. The flag is false while the cells
                // are set, which stops that nested lookup, and restoring it lets the next user
                // edit be looked up.
                toChange = true;
            }
        }

        /// <summary>
        /// Disposes the designer container when it was set, then the controls through the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.orderIDTextBox = new System.Windows.Forms.TextBox();
            this.orderIDLabel = new System.Windows.Forms.Label();
            this.companyLabel = new System.Windows.Forms.Label();
            this.contactLabel = new System.Windows.Forms.Label();
            this.orderDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.orderDateLabel = new System.Windows.Forms.Label();
            this.freightTextBox = new System.Windows.Forms.TextBox();
            this.freightLabel = new System.Windows.Forms.Label();
            this.shipDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.shipDateLabel = new System.Windows.Forms.Label();
            this.shipCompanyLabel = new System.Windows.Forms.Label();
            this.discountTextBox = new System.Windows.Forms.TextBox();
            this.discountLabel = new System.Windows.Forms.Label();
            this.orderDetails_OrderLink = new JallaRel.Data.DataLink();
            this.ordersDataGridView = new System.Windows.Forms.DataGridView();
            this.productIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.productsLink = new JallaRel.Data.DataLink();
            this.priceDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.quantityDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.companyLink = new JallaRel.Data.DataLink();
            this.companyNameComboBox = new System.Windows.Forms.ComboBox();
            this.personContactLink = new JallaRel.Data.DataLink();
            this.firstNameComboBox = new System.Windows.Forms.ComboBox();
            this.companyNameComboBox1 = new System.Windows.Forms.ComboBox();
            this.shipCompanyLink = new JallaRel.Data.DataLink();
            ((System.ComponentModel.ISupportInitialize)(this.dataLink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.orderDetails_OrderLink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ordersDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.productsLink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.companyLink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.personContactLink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.shipCompanyLink)).BeginInit();
            this.SuspendLayout();
            // 
            // dataLink
            // 
            this.dataLink.DataSource = JallaRel.Common.GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.Orders");
            // 
            // orderIDTextBox
            // 
            this.orderIDTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.orderIDTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dataLink, "OrderID", true));
            this.orderIDTextBox.Location = new System.Drawing.Point(113, 6);
            this.orderIDTextBox.Name = "orderIDTextBox";
            this.orderIDTextBox.Size = new System.Drawing.Size(313, 20);
            this.orderIDTextBox.TabIndex = 0;
            // 
            // orderIDLabel
            // 
            this.orderIDLabel.AutoSize = true;
            this.orderIDLabel.Location = new System.Drawing.Point(12, 9);
            this.orderIDLabel.Name = "orderIDLabel";
            this.orderIDLabel.Size = new System.Drawing.Size(50, 13);
            this.orderIDLabel.TabIndex = 1;
            this.orderIDLabel.Text = "Order ID:";
            // 
            // companyLabel
            // 
            this.companyLabel.AutoSize = true;
            this.companyLabel.Location = new System.Drawing.Point(12, 34);
            this.companyLabel.Name = "companyLabel";
            this.companyLabel.Size = new System.Drawing.Size(54, 13);
            this.companyLabel.TabIndex = 3;
            this.companyLabel.Text = "Company:";
            // 
            // contactLabel
            // 
            this.contactLabel.AutoSize = true;
            this.contactLabel.Location = new System.Drawing.Point(12, 59);
            this.contactLabel.Name = "contactLabel";
            this.contactLabel.Size = new System.Drawing.Size(47, 13);
            this.contactLabel.TabIndex = 5;
            this.contactLabel.Text = "Contact:";
            // 
            // orderDateDateTimePicker
            // 
            this.orderDateDateTimePicker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.orderDateDateTimePicker.Checked = false;
            this.orderDateDateTimePicker.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.dataLink, "OrderDate", true));
            this.orderDateDateTimePicker.Location = new System.Drawing.Point(113, 81);
            this.orderDateDateTimePicker.Name = "orderDateDateTimePicker";
            this.orderDateDateTimePicker.ShowCheckBox = true;
            this.orderDateDateTimePicker.Size = new System.Drawing.Size(313, 20);
            this.orderDateDateTimePicker.TabIndex = 6;
            // 
            // orderDateLabel
            // 
            this.orderDateLabel.AutoSize = true;
            this.orderDateLabel.Location = new System.Drawing.Point(12, 84);
            this.orderDateLabel.Name = "orderDateLabel";
            this.orderDateLabel.Size = new System.Drawing.Size(62, 13);
            this.orderDateLabel.TabIndex = 7;
            this.orderDateLabel.Text = "Order Date:";
            // 
            // freightTextBox
            // 
            this.freightTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.freightTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dataLink, "Freight", true));
            this.freightTextBox.Location = new System.Drawing.Point(113, 106);
            this.freightTextBox.Name = "freightTextBox";
            this.freightTextBox.Size = new System.Drawing.Size(313, 20);
            this.freightTextBox.TabIndex = 8;
            // 
            // freightLabel
            // 
            this.freightLabel.AutoSize = true;
            this.freightLabel.Location = new System.Drawing.Point(12, 109);
            this.freightLabel.Name = "freightLabel";
            this.freightLabel.Size = new System.Drawing.Size(42, 13);
            this.freightLabel.TabIndex = 9;
            this.freightLabel.Text = "Freight:";
            // 
            // shipDateDateTimePicker
            // 
            this.shipDateDateTimePicker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.shipDateDateTimePicker.Checked = false;
            this.shipDateDateTimePicker.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.dataLink, "ShipDate", true));
            this.shipDateDateTimePicker.Location = new System.Drawing.Point(113, 131);
            this.shipDateDateTimePicker.Name = "shipDateDateTimePicker";
            this.shipDateDateTimePicker.ShowCheckBox = true;
            this.shipDateDateTimePicker.Size = new System.Drawing.Size(313, 20);
            this.shipDateDateTimePicker.TabIndex = 10;
            // 
            // shipDateLabel
            // 
            this.shipDateLabel.AutoSize = true;
            this.shipDateLabel.Location = new System.Drawing.Point(12, 134);
            this.shipDateLabel.Name = "shipDateLabel";
            this.shipDateLabel.Size = new System.Drawing.Size(57, 13);
            this.shipDateLabel.TabIndex = 11;
            this.shipDateLabel.Text = "Ship Date:";
            // 
            // shipCompanyLabel
            // 
            this.shipCompanyLabel.AutoSize = true;
            this.shipCompanyLabel.Location = new System.Drawing.Point(12, 159);
            this.shipCompanyLabel.Name = "shipCompanyLabel";
            this.shipCompanyLabel.Size = new System.Drawing.Size(78, 13);
            this.shipCompanyLabel.TabIndex = 13;
            this.shipCompanyLabel.Text = "Ship Company:";
            // 
            // discountTextBox
            // 
            this.discountTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.discountTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dataLink, "Discount", true));
            this.discountTextBox.Location = new System.Drawing.Point(113, 181);
            this.discountTextBox.Name = "discountTextBox";
            this.discountTextBox.Size = new System.Drawing.Size(313, 20);
            this.discountTextBox.TabIndex = 14;
            // 
            // discountLabel
            // 
            this.discountLabel.AutoSize = true;
            this.discountLabel.Location = new System.Drawing.Point(12, 184);
            this.discountLabel.Name = "discountLabel";
            this.discountLabel.Size = new System.Drawing.Size(52, 13);
            this.discountLabel.TabIndex = 15;
            this.discountLabel.Text = "Discount:";
            // 
            // orderDetails_OrderLink
            // 
            this.orderDetails_OrderLink.DataMember = "OrderDetails_Order";
            this.orderDetails_OrderLink.DataSource = this.dataLink;
            // 
            // ordersDataGridView
            // 
            this.ordersDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ordersDataGridView.AutoGenerateColumns = false;
            this.ordersDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ordersDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.productIDDataGridViewTextBoxColumn,
            this.priceDataGridViewTextBoxColumn,
            this.quantityDataGridViewTextBoxColumn});
            this.ordersDataGridView.DataSource = this.orderDetails_OrderLink;
            this.ordersDataGridView.Location = new System.Drawing.Point(16, 207);
            this.ordersDataGridView.Name = "ordersDataGridView";
            this.ordersDataGridView.Size = new System.Drawing.Size(410, 101);
            this.ordersDataGridView.TabIndex = 16;
            this.ordersDataGridView.Enter += new System.EventHandler(this.ordersDataGridView_Enter);
            this.ordersDataGridView.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.ordersDataGridView_EditingControlShowing);
            // 
            // productIDDataGridViewTextBoxColumn
            // 
            this.productIDDataGridViewTextBoxColumn.DataPropertyName = "ProductID";
            this.productIDDataGridViewTextBoxColumn.DataSource = this.productsLink;
            this.productIDDataGridViewTextBoxColumn.DisplayMember = "ProductName";
            this.productIDDataGridViewTextBoxColumn.DisplayStyleForCurrentCellOnly = true;
            this.productIDDataGridViewTextBoxColumn.HeaderText = "Product";
            this.productIDDataGridViewTextBoxColumn.Name = "productIDDataGridViewTextBoxColumn";
            this.productIDDataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.productIDDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.productIDDataGridViewTextBoxColumn.ValueMember = "ProductID";
            this.productIDDataGridViewTextBoxColumn.Width = 150;
            // 
            // productsLink
            // 
            this.productsLink.DataSource = JallaRel.Common.GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.Products");
            // 
            // priceDataGridViewTextBoxColumn
            // 
            this.priceDataGridViewTextBoxColumn.DataPropertyName = "Price";
            this.priceDataGridViewTextBoxColumn.HeaderText = "Price";
            this.priceDataGridViewTextBoxColumn.Name = "priceDataGridViewTextBoxColumn";
            // 
            // quantityDataGridViewTextBoxColumn
            // 
            this.quantityDataGridViewTextBoxColumn.DataPropertyName = "Quantity";
            this.quantityDataGridViewTextBoxColumn.HeaderText = "Quantity";
            this.quantityDataGridViewTextBoxColumn.Name = "quantityDataGridViewTextBoxColumn";
            // 
            // companyLink
            // 
            this.companyLink.DataSource = JallaRel.Common.GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.Company");
            // 
            // companyNameComboBox
            // 
            this.companyNameComboBox.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this.dataLink, "CompanyID", true));
            this.companyNameComboBox.DataSource = this.companyLink;
            this.companyNameComboBox.DisplayMember = "CompanyName";
            this.companyNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.companyNameComboBox.FormattingEnabled = true;
            this.companyNameComboBox.Location = new System.Drawing.Point(113, 31);
            this.companyNameComboBox.Name = "companyNameComboBox";
            this.companyNameComboBox.Size = new System.Drawing.Size(313, 21);
            this.companyNameComboBox.TabIndex = 2;
            this.companyNameComboBox.ValueMember = "CompanyID";
            // 
            // personContactLink
            // 
            this.personContactLink.DataSource = JallaRel.Common.GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.PersonContact");
            // 
            // firstNameComboBox
            // 
            this.firstNameComboBox.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this.dataLink, "ContactID", true));
            this.firstNameComboBox.DataSource = this.personContactLink;
            this.firstNameComboBox.DisplayMember = "FirstName";
            this.firstNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.firstNameComboBox.FormattingEnabled = true;
            this.firstNameComboBox.Location = new System.Drawing.Point(113, 56);
            this.firstNameComboBox.Name = "firstNameComboBox";
            this.firstNameComboBox.Size = new System.Drawing.Size(313, 21);
            this.firstNameComboBox.TabIndex = 4;
            this.firstNameComboBox.ValueMember = "ContactID";
            // 
            // companyNameComboBox1
            // 
            this.companyNameComboBox1.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this.dataLink, "ShipCompanyID", true));
            this.companyNameComboBox1.DataSource = this.shipCompanyLink;
            this.companyNameComboBox1.DisplayMember = "CompanyName";
            this.companyNameComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.companyNameComboBox1.FormattingEnabled = true;
            this.companyNameComboBox1.Location = new System.Drawing.Point(113, 156);
            this.companyNameComboBox1.Name = "companyNameComboBox1";
            this.companyNameComboBox1.Size = new System.Drawing.Size(313, 21);
            this.companyNameComboBox1.TabIndex = 12;
            this.companyNameComboBox1.ValueMember = "CompanyID";
            // 
            // shipCompanyLink
            // 
            this.shipCompanyLink.DataSource = JallaRel.Common.GlobalComponentsCache.GetObjectByName("MainForm.crmDemoDataSet.Company");
            // 
            // OrderFormControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.companyNameComboBox1);
            this.Controls.Add(this.firstNameComboBox);
            this.Controls.Add(this.companyNameComboBox);
            this.Controls.Add(this.ordersDataGridView);
            this.Controls.Add(this.discountLabel);
            this.Controls.Add(this.discountTextBox);
            this.Controls.Add(this.shipCompanyLabel);
            this.Controls.Add(this.shipDateLabel);
            this.Controls.Add(this.shipDateDateTimePicker);
            this.Controls.Add(this.freightLabel);
            this.Controls.Add(this.freightTextBox);
            this.Controls.Add(this.orderDateLabel);
            this.Controls.Add(this.orderDateDateTimePicker);
            this.Controls.Add(this.contactLabel);
            this.Controls.Add(this.companyLabel);
            this.Controls.Add(this.orderIDLabel);
            this.Controls.Add(this.orderIDTextBox);
            this.Name = "OrderFormControl";
            this.Size = new System.Drawing.Size(435, 321);
            ((System.ComponentModel.ISupportInitialize)(this.dataLink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.orderDetails_OrderLink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ordersDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.productsLink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.companyLink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.personContactLink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.shipCompanyLink)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
