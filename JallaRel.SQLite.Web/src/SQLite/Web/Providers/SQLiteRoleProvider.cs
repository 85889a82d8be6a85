using System;
using System.Data;
using System.Data.Common;
using JallaRel.Common.Web.Providers;

namespace JallaRel.SQLite.Web.Providers
{
    /// <summary>
    /// Role provider over a SQLite database holding the tables aspnet_users, aspnet_roles and
    /// aspnet_usersinroles (sql/aspnet_providers.sql). Registered under roleManager in web.config,
    /// with a connectionStringName attribute and an optional applicationName.
    /// </summary>
    public class SQLiteRoleProvider : DbRoleProvider
    {
        public SQLiteRoleProvider() : this(SQLiteProviderFactory.Instance)
        {
        }

        /// <summary>
        /// Takes the factory that makes the provider's connections, commands and parameters.
        /// </summary>
        internal SQLiteRoleProvider(DbProviderFactory factory)
            : base("SQLiteRoleProvider", "SQLite role provider", factory)
        {
        }

        internal override DbProviderData GetData()
        {
            return new SQLiteProviderData(this, SQLiteProviderFactory.Instance, ApplicationName);
        }

        /// <summary>
        /// The reader gives a Guid column as text or a blob; the role provider compares Guids.
        /// </summary>
        protected override object ReadField(IDataReader reader, int i, DbType dbType)
        {
            if (dbType == DbType.Guid)
            {
                return reader.GetGuid(i);
            }
            return base.ReadField(reader, i, dbType);
        }
    }
}
