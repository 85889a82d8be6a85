// Stand-in for Microsoft.VisualStudio.Data.DataConnectionUIControl and DataConnectionProperties
// (Visual Studio's Add Connection dialog, not served by NuGet): a control that holds the
// connection properties it is initialized with, and properties that the control reads and writes
// by name and that give the connection string.
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Data
{
	public abstract class DataConnectionProperties
	{
		public abstract object this[string propertyName] { get; set; }

		public abstract bool Remove(string propertyName);

		/// <summary>
		/// Loads the properties from a connection string, as the dialog does for an existing connection.
		/// </summary>
		public abstract void Parse(string connectionString);
	}

	public abstract class DataConnectionUIControl : UserControl
	{
		private DataConnectionProperties connectionProperties;

		public DataConnectionProperties ConnectionProperties
		{
			get { return connectionProperties; }
		}

		public virtual void Initialize(DataConnectionProperties connectionProperties)
		{
			this.connectionProperties = connectionProperties;
		}

		public abstract void LoadProperties();
	}
}
