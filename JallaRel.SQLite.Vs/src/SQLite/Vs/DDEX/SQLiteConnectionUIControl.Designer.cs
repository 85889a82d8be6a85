namespace JallaRel.SQLite.Vs.DDEX
{
  internal partial class SQLiteConnectionUIControl
  {
    /// <summary>
    /// 设计器所需的变量。
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// 清理所有正在使用的资源。
    /// </summary>
    /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region 组件设计器生成的代码

    /// <summary>
    /// 设计器支持所需的方法 - 不要
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
      this.gbEncoding = new System.Windows.Forms.GroupBox();
      this.rbUtf16 = new System.Windows.Forms.RadioButton();
      this.rbUtf8 = new System.Windows.Forms.RadioButton();
      this.dgDateTimeFormat = new System.Windows.Forms.GroupBox();
      this.rbTicks = new System.Windows.Forms.RadioButton();
      this.rbIso8601 = new System.Windows.Forms.RadioButton();
      this.dgDataSource = new System.Windows.Forms.GroupBox();
      this.tbDataSource = new System.Windows.Forms.TextBox();
      this.btBrowse = new System.Windows.Forms.Button();
      this.lbConnectionString = new System.Windows.Forms.Label();
      this.tbConnectionString = new System.Windows.Forms.TextBox();
      this.gbEncoding.SuspendLayout();
      this.dgDateTimeFormat.SuspendLayout();
      this.dgDataSource.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbEncoding
      // 
      this.gbEncoding.Controls.Add(this.rbUtf16);
      this.gbEncoding.Controls.Add(this.rbUtf8);
      this.gbEncoding.Location = new System.Drawing.Point(3, 89);
      this.gbEncoding.Name = "gbEncoding";
      this.gbEncoding.Size = new System.Drawing.Size(146, 98);
      this.gbEncoding.TabIndex = 7;
      this.gbEncoding.TabStop = false;
      this.gbEncoding.Text = "Database Encoding";
      // 
      // rbUtf16
      // 
      this.rbUtf16.AutoSize = true;
      this.rbUtf16.Location = new System.Drawing.Point(6, 44);
      this.rbUtf16.Name = "rbUtf16";
      this.rbUtf16.Size = new System.Drawing.Size(60, 17);
      this.rbUtf16.TabIndex = 1;
      this.rbUtf16.TabStop = true;
      this.rbUtf16.Text = "UTF-16";
      this.rbUtf16.UseVisualStyleBackColor = true;
      this.rbUtf16.CheckedChanged += new System.EventHandler(this.encoding_Changed);
      // 
      // rbUtf8
      // 
      this.rbUtf8.AutoSize = true;
      this.rbUtf8.Checked = true;
      this.rbUtf8.Location = new System.Drawing.Point(7, 21);
      this.rbUtf8.Name = "rbUtf8";
      this.rbUtf8.Size = new System.Drawing.Size(54, 17);
      this.rbUtf8.TabIndex = 0;
      this.rbUtf8.TabStop = true;
      this.rbUtf8.Text = "UTF-8";
      this.rbUtf8.UseVisualStyleBackColor = true;
      this.rbUtf8.CheckedChanged += new System.EventHandler(this.encoding_Changed);
      // 
      // dgDateTimeFormat
      // 
      this.dgDateTimeFormat.Controls.Add(this.rbTicks);
      this.dgDateTimeFormat.Controls.Add(this.rbIso8601);
      this.dgDateTimeFormat.Location = new System.Drawing.Point(163, 89);
      this.dgDateTimeFormat.Name = "dgDateTimeFormat";
      this.dgDateTimeFormat.Size = new System.Drawing.Size(146, 98);
      this.dgDateTimeFormat.TabIndex = 8;
      this.dgDateTimeFormat.TabStop = false;
      this.dgDateTimeFormat.Text = "Date/Time Format";
      // 
      // rbTicks
      // 
      this.rbTicks.AutoSize = true;
      this.rbTicks.Location = new System.Drawing.Point(6, 44);
      this.rbTicks.Name = "rbTicks";
      this.rbTicks.Size = new System.Drawing.Size(48, 17);
      this.rbTicks.TabIndex = 1;
      this.rbTicks.TabStop = true;
      this.rbTicks.Text = "Ticks";
      this.rbTicks.UseVisualStyleBackColor = true;
      this.rbTicks.CheckedChanged += new System.EventHandler(this.datetime_Changed);
      // 
      // rbIso8601
      // 
      this.rbIso8601.AutoSize = true;
      this.rbIso8601.Checked = true;
      this.rbIso8601.Location = new System.Drawing.Point(7, 21);
      this.rbIso8601.Name = "rbIso8601";
      this.rbIso8601.Size = new System.Drawing.Size(71, 17);
      this.rbIso8601.TabIndex = 0;
      this.rbIso8601.TabStop = true;
      this.rbIso8601.Text = "ISO-8601";
      this.rbIso8601.UseVisualStyleBackColor = true;
      this.rbIso8601.CheckedChanged += new System.EventHandler(this.datetime_Changed);
      // 
      // dgDataSource
      // 
      this.dgDataSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      this.dgDataSource.Controls.Add(this.tbDataSource);
      this.dgDataSource.Controls.Add(this.btBrowse);
      this.dgDataSource.Location = new System.Drawing.Point(3, 0);
      this.dgDataSource.Name = "dgDataSource";
      this.dgDataSource.Size = new System.Drawing.Size(306, 83);
      this.dgDataSource.TabIndex = 8;
      this.dgDataSource.TabStop = false;
      this.dgDataSource.Text = "Database file name (new or existing)";
      // 
      // tbDataSource
      // 
      this.tbDataSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tbDataSource.Location = new System.Drawing.Point(6, 20);
      this.tbDataSource.Name = "tbDataSource";
      this.tbDataSource.Size = new System.Drawing.Size(294, 21);
      this.tbDataSource.TabIndex = 0;
      this.tbDataSource.Leave += new System.EventHandler(this.tbDataSource_Leave);
      // 
      // btBrowse
      // 
      this.btBrowse.Location = new System.Drawing.Point(6, 47);
      this.btBrowse.Name = "btBrowse";
      this.btBrowse.Size = new System.Drawing.Size(75, 23);
      this.btBrowse.TabIndex = 1;
      this.btBrowse.Text = "&Browse ...";
      this.btBrowse.UseVisualStyleBackColor = true;
      this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
      // 
      // lbConnectionString
      // 
      this.lbConnectionString.AutoSize = true;
      this.lbConnectionString.Location = new System.Drawing.Point(3, 195);
      this.lbConnectionString.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
      this.lbConnectionString.Name = "lbConnectionString";
      this.lbConnectionString.Size = new System.Drawing.Size(92, 13);
      this.lbConnectionString.TabIndex = 10;
      this.lbConnectionString.Text = "&Connection String";
      // 
      // tbConnectionString
      // 
      this.tbConnectionString.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tbConnectionString.Location = new System.Drawing.Point(3, 211);
      this.tbConnectionString.Name = "tbConnectionString";
      this.tbConnectionString.ReadOnly = true;
      this.tbConnectionString.Size = new System.Drawing.Size(306, 21);
      this.tbConnectionString.TabIndex = 9;
      // 
      // SQLiteConnectionUIControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.lbConnectionString);
      this.Controls.Add(this.tbConnectionString);
      this.Controls.Add(this.dgDataSource);
      this.Controls.Add(this.dgDateTimeFormat);
      this.Controls.Add(this.gbEncoding);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "SQLiteConnectionUIControl";
      this.Size = new System.Drawing.Size(312, 234);
      this.gbEncoding.ResumeLayout(false);
      this.gbEncoding.PerformLayout();
      this.dgDateTimeFormat.ResumeLayout(false);
      this.dgDateTimeFormat.PerformLayout();
      this.dgDataSource.ResumeLayout(false);
      this.dgDataSource.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.TextBox tbDataSource;
    private System.Windows.Forms.Button btBrowse;
    private System.Windows.Forms.RadioButton rbUtf16;
    private System.Windows.Forms.RadioButton rbUtf8;
    private System.Windows.Forms.RadioButton rbTicks;
    private System.Windows.Forms.RadioButton rbIso8601;
    protected System.Windows.Forms.Label lbConnectionString;
    protected System.Windows.Forms.TextBox tbConnectionString;
    private System.Windows.Forms.GroupBox gbEncoding;
    private System.Windows.Forms.GroupBox dgDateTimeFormat;
    private System.Windows.Forms.GroupBox dgDataSource;
  }
}
