/*
 * Adapts a SQLite connection to the Reporting Services data-extension interface by handing a new
 * SQLiteConnection to ConnectionWrapper. Impersonation, user name and password settings are
 * accepted and discarded, integrated security always reads false, and the display name comes from
 * a fixed static string.
 */
namespace JallaRel.SQLite.ReportingServices
{
    using Microsoft.ReportingServices.DataExtensions;
    using Microsoft.ReportingServices.DataProcessing;
    using Microsoft.ReportingServices.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The attribute refers to the static property SQLiteProviderLocalizedName by name, so renaming
    /// that property requires changing this string too.
    /// </summary>
    [ExtensionLocalizedName(typeof(SQLiteConnectionWrapper), "SQLiteProviderLocalizedName")]
    public class SQLiteConnectionWrapper : ConnectionWrapper, IDbConnectionExtension
    {
        public SQLiteConnectionWrapper()
            : base(new SQLiteConnection())
        {
        }

        public override string LocalizedName
        {
            get
            {
                return SQLiteProviderLocalizedName;
            }
        }
        public string Impersonate
        {
            set { }
        }
        public bool IntegratedSecurity
        {
            get { return false; }
            set { }
        }
        public string Password
        {
            set { }
        }
        public string UserName
        {
            set { }
        }

        public static string SQLiteProviderLocalizedName
        {
            get
            {
                return "JallaRel.SQLite";
            }
        }
    }
}
