using System;
using System.Configuration.Provider;
using System.Data.Common;
using JallaRel.Common.Web.Providers;

namespace JallaRel.SQLite.Web.Providers
{
    /// <summary>
    /// Provider data for SQLite, whose SQL names a parameter as ":name".
    /// </summary>
    internal class SQLiteProviderData : DbProviderData
    {
        internal SQLiteProviderData(ProviderBase owner, DbProviderFactory factory, string applicationName)
            : base(owner, factory, applicationName)
        {
        }

        internal override string ParameterPlaceHolder
        {
            get { return ":"; }
        }
    }
}
