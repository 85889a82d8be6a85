using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Hosting;

namespace JallaRel.Common.Web.Providers
{
    /// <summary>
    /// Reads the attributes of a provider's configuration entry. Each read removes its attribute,
    /// so whatever is left when CheckUnknownAttributes runs is unknown to the provider.
    /// </summary>
    internal static class ProviderConfigReader
    {
        /// <summary>
        /// The "applicationName" attribute; without it, the web application's virtual path, or "/"
        /// outside a hosted application.
        /// </summary>
        internal static string GetApplicationName(NameValueCollection config)
        {
            string applicationName = config["applicationName"];
            config.Remove("applicationName");
            if (String.IsNullOrEmpty(applicationName))
            {
                applicationName = HostingEnvironment.ApplicationVirtualPath;
            }
            return String.IsNullOrEmpty(applicationName) ? "/" : applicationName;
        }

        /// <summary>
        /// The connection string that the "connectionStringName" attribute names in the
        /// connectionStrings section.
        /// </summary>
        internal static string GetConnectionString(NameValueCollection config)
        {
            string name = config["connectionStringName"];
            config.Remove("connectionStringName");
            if (String.IsNullOrEmpty(name))
            {
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
            }

            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null || String.IsNullOrEmpty(settings.ConnectionString))
            {
                throw new ProviderException("The connection string '" + name + "' was not found or is empty.");
            }
            return settings.ConnectionString;
        }

        internal static void CheckUnknownAttributes(NameValueCollection config)
        {
            if (config.Count > 0)
            {
                throw new ProviderException("Unrecognized attribute: " + config.GetKey(0));
            }
        }
    }
}
