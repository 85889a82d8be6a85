using JallaRel.Common.Addin;

namespace JallaRel.SQLite.Addin
{
    internal class SqliteAddinHelper : AddinService
    {
        public SqliteAddinHelper(EnvDTE.DTE dte)
            : base(dte)
        {
        }

        public override void ShowLicenseInformation()
        {
            using (SQLiteLicenseInformationDialog dialog = new SQLiteLicenseInformationDialog())
            {
                dialog.Show((EnvDTE._DTE)GetLiveDte());
            }
        }
    }
}
