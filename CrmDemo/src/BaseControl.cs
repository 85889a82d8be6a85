using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using JallaRel.Data;

namespace CrmDemo
{
    /// <summary>
    /// The base of the demo's editing controls. dataLink, the link to the edited rows, exists
    /// before the derived control's InitializeComponent sets it up.
    /// </summary>
    public class BaseControl : UserControl
    {
        protected DataLink dataLink = new DataLink();

        /// <summary>
        /// The link to the edited rows; the main form moves through them with it.
        /// </summary>
        [Browsable(false)]
        public DataLink DataLink
        {
            get { return dataLink; }
        }

        /// <summary>
        /// The data set that holds the edited table.
        /// </summary>
        [Browsable(false)]
        public DataSet MainDataSet
        {
            get
            {
                DataTable table = dataLink.DataSource as DataTable;
                return table == null ? null : table.DataSet;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dataLink.Dispose();
            base.Dispose(disposing);
        }
    }
}
