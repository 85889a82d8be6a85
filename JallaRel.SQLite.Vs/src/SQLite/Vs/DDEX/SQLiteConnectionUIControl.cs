#region

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;

#endregion

namespace JallaRel.SQLite.Vs.DDEX
{
  [ToolboxItem(false)]
  partial class SQLiteConnectionUIControl : DataConnectionUIControl
  {
    public SQLiteConnectionUIControl()
    {
      InitializeComponent();
    }

    #region Overrides

    private void btBrowse_Click(object sender, EventArgs e)
    {
      try
      {
        using (OpenFileDialog ofdDialog = new OpenFileDialog())
        {
          ofdDialog.Filter = "db files (*.db)|*.db|All files (*.*)|*.*";
          // FilterIndex is 1-based, so 2 preselects "All files".
          ofdDialog.FilterIndex = 2;
          ofdDialog.FileName = tbDataSource.Text;
          // Both existence checks are off so the user can name a new database file as well as an
          // existing one.
          ofdDialog.CheckFileExists = false;
          ofdDialog.CheckPathExists = false;
          if (ofdDialog.ShowDialog() == DialogResult.OK)
          {
            tbDataSource.Text = ofdDialog.FileName;
            // Setting Text in code does not raise Leave, so the handler is called directly to store
            // the chosen file and refresh the connection string.
            tbDataSource_Leave(sender,e);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }


    /// <summary>
    /// Take a connection string and makes it "pretty" 
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    private string GetUsersConnectionString(string connectionString)
    {
      SQLiteConnectionStringBuilder cnnStrBuilder = 
        new SQLiteConnectionStringBuilder(connectionString);
      return cnnStrBuilder.ToString();
    }

    public override void LoadProperties()
    {
      if (base.ConnectionProperties == null)
      {
        // The property lookups below need a properties object to exist.
        Initialize(new SQLiteConnectionProperties());
      }
      // Set Data Source
      tbDataSource.Text = ConnectionProperties["Data Source"] as string;
      // Set Encoding
      rbUtf16.Checked = (bool) ConnectionProperties["utf16"];
      // Clearing rbUtf16 does not check rbUtf8 by itself, so both are set; each change also runs
      // encoding_Changed.
      rbUtf8.Checked = !rbUtf16.Checked;
      // Set DatetimeFormat
      if ((SQLiteDateFormats)ConnectionProperties["DateTimeFormat"] ==
          SQLiteDateFormats.ISO8601)
      {
        rbIso8601.Checked = true;
        rbTicks.Checked = false;
      }
      else
      {
        rbIso8601.Checked = false;
        rbTicks.Checked = true;
      }
      // Set ConnectionString
      tbConnectionString.Text = GetUsersConnectionString(ConnectionProperties.ToString());
    }
    #endregion

    #region Event Handler

    private void encoding_Changed(object sender, EventArgs e)
    {
      if (rbUtf8.Checked)
      {
        // With UTF-8 selected, the "utf16" key is removed, so it drops out of the connection
        // string.
        ConnectionProperties.Remove("utf16");
      }
      else
      {
        ConnectionProperties["utf16"] = rbUtf16.Checked.ToString();
      }
      tbConnectionString.Text = GetUsersConnectionString(ConnectionProperties.ToString());
    }

    private void datetime_Changed(object sender, EventArgs e)
    {
      if (rbIso8601.Checked)
      {
        ConnectionProperties.Remove("DateTimeFormat");
      }
      else
      {
        ConnectionProperties["DateTimeFormat"] = "Ticks";
      }
      tbConnectionString.Text = GetUsersConnectionString(ConnectionProperties.ToString());
    }

    private void tbDataSource_Leave(object sender, EventArgs e)
    {
      ConnectionProperties["Data Source"] = tbDataSource.Text;
      tbConnectionString.Text = GetUsersConnectionString(ConnectionProperties.ToString());
    }

    #endregion
  }
}
