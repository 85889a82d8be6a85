using JallaRel.Common.Design;

namespace JallaRel.SQLite.Addin
{
    /// <summary>
    /// The licence information dialog for the SQLite provider.
    /// </summary>
    internal class SQLiteLicenseInformationDialog : LicenseInformationDialog
    {
        public SQLiteLicenseInformationDialog()
        {
            ProductName = ((Microsoft.VisualStudio.Shell.ProvideLoadKeyAttribute)System.Attribute.GetCustomAttribute(
                typeof(JallaRel.SQLite.Vs.SQLiteDataProviderPackage), typeof(Microsoft.VisualStudio.Shell.ProvideLoadKeyAttribute))).ProductName;
            ProductSuffix = "SQLite";
            ConnectionPrefix = "SQLite";
            VersionNumber = ProductInfo.Version;
            HostType = typeof(SQLiteConnection);
            TitleLabel.Text = ProductName;
        }

        protected override string HelpUrl
        {
            get { return "http://www.contoso.example/dotconnect/sqlite/licensing.html"; }
        }
    }
}
