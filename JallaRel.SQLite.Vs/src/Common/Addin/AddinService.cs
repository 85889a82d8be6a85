using System;

namespace JallaRel.Common.Addin
{
    /// <summary>
    /// The add-in's hold on Visual Studio's automation object and the add-in's commands.
    /// </summary>
    internal abstract class AddinService
    {
        private EnvDTE.DTE dte;

        protected AddinService(EnvDTE.DTE dte)
        {
            this.dte = dte;
        }

        /// <summary>
        /// The live DTE, or null when there is none or it is stale: a DTE whose IDE has gone
        /// throws on every call.
        /// </summary>
        public EnvDTE.DTE GetLiveDte()
        {
            if (dte == null)
                return null;
            try
            {
                string version = dte.Version;
                return dte;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The add-in command: shows the licence information for the open solution.
        /// </summary>
        public abstract void ShowLicenseInformation();
    }
}
