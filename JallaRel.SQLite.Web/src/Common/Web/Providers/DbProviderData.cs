using System;
using System.Configuration.Provider;
using System.Data.Common;

namespace JallaRel.Common.Web.Providers
{
    /// <summary>
    /// What a provider needs to reach its database through ADO.NET: the factory that makes its
    /// commands and parameters, and the symbol that the database puts before a parameter name.
    /// </summary>
    internal abstract class DbProviderData
    {
        private readonly DbProviderFactory _factory;

        protected DbProviderData(ProviderBase owner, DbProviderFactory factory, string applicationName)
        {
            _factory = factory;
        }

        /// <summary>
        /// Replaces the ":" before each parameter name in the SQL text.
        /// </summary>
        internal abstract string ParameterPlaceHolder { get; }

        /// <summary>
        /// A command on the connection, with ":" in the text replaced by the placeholder.
        /// </summary>
        internal DbCommand CreateCommand(string sqlStatement, DbConnection connection)
        {
            DbCommand cmd = _factory.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandText = sqlStatement.Replace(":", ParameterPlaceHolder);
            return cmd;
        }

        internal DbParameter AddParameter(DbCommand cmd, string name, object value)
        {
            DbParameter parameter = _factory.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
            return parameter;
        }
    }
}
