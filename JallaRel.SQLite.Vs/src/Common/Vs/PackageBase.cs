using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using JallaRel.Common.Addin;

namespace JallaRel.Common.Vs
{
    /// <summary>
    /// The base of a provider's package: it holds the DTE and the add-in helper, shows
    /// the provider in Visual Studio's About box through IVsInstalledProduct, and adds the add-in's
    /// command that shows the licence information dialog.
    /// </summary>
    internal abstract class PackageBase : Package, IVsInstalledProduct
    {
        protected EnvDTE.DTE dte;
        protected AddinService addinHelper;

        protected override void Initialize()
        {
            base.Initialize();
            IMenuCommandService commands = GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            if (commands != null)
            {
                commands.AddCommand(new MenuCommand(new EventHandler(OnLicenseInformation),
                    new CommandID(GuidVsPackageCmdSet, (int)AddinCommandIds.CommandId256)));
            }
        }

        private void OnLicenseInformation(object sender, EventArgs e)
        {
            AddinHelper.ShowLicenseInformation();
        }

        protected abstract AddinService AddinHelper { get; }

        protected abstract string ProviderName { get; }

        protected abstract string ProviderDetails { get; }

        protected abstract string ProviderID { get; }

        protected abstract Guid GuidVsPackageCmdSet { get; }

        #region IVsInstalledProduct Members

        int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp)
        {
            pIdBmp = 0;
            return VSConstants.E_NOTIMPL;
        }

        int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco)
        {
            pIdIco = 0;
            return VSConstants.E_NOTIMPL;
        }

        int IVsInstalledProduct.OfficialName(out string pbstrName)
        {
            pbstrName = ProviderName;
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails)
        {
            pbstrProductDetails = ProviderDetails;
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductID(out string pbstrPID)
        {
            pbstrPID = ProviderID;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
