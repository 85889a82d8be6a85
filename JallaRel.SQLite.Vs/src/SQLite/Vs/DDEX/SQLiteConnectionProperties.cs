using Microsoft.VisualStudio.Data.AdoDotNet;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// The connection page's properties, kept in a SQLiteConnectionStringBuilder: its indexer gives
    /// the typed values (bool for "utf16", SQLiteDateFormats for "DateTimeFormat") and ToString()
    /// gives the connection string.
    /// </summary>
    internal class SQLiteConnectionProperties : AdoDotNetConnectionProperties
    {
        public SQLiteConnectionProperties()
            : base(new SQLiteConnectionStringBuilder())
        {
        }
    }
}
