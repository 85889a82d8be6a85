/*
 * Adapts the shared DbPersonalizationProvider to SQLite: it supplies SQLite connections, gives
 * blob parameters the SQLite blob type, and builds provider data from the SQLite factory and the
 * current ApplicationName.
 */
using System.Data.Common;

namespace JallaRel.SQLite.Web.Providers
{
    public class SQLitePersonalizationProvider : JallaRel.Common.Web.Providers.DbPersonalizationProvider
    {

        protected override DbConnection CreateConnection() {
            return new SQLiteConnection();
        }

        protected override void SetBlobType(DbParameter parameter) {
            ((SQLiteParameter) parameter).SQLiteType = SQLiteType.Blob;
        }

        internal override JallaRel.Common.Web.Providers.DbProviderData GetData()
        {
            return new SQLiteProviderData(this, SQLiteProviderFactory.Instance, ApplicationName);
        }
    }
}
