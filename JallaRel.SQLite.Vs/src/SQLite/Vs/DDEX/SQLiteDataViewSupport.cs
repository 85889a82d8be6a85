using System.Data.Common;
using System.Reflection;
using System.Security;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using JallaRel.Common;
using JallaRel.SQLite;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// Implements the SQLiteDataViewSupport class.
    /// </summary>
    internal class SQLiteDataViewSupport : DataViewSupport
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteDataViewSupport" /> class.
        /// </summary>
        public SQLiteDataViewSupport()
            : base("JallaRel.SQLite.Vs.SQLiteDataViewSupport", typeof(SQLiteDataViewSupport).Assembly)
        {
        }
    }
}
