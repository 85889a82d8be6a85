using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace JallaRel.SQLite.Vs
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	///
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[ProvideLoadKey("Standard", "1.0", "dotConnect for SQLite", "Contoso Tools", 1006)]
	[ComVisible(true)]
	[Guid("DD56CDC7-B0AA-4cb2-BADB-E8F78EA7BD4B")]
	[ProvideService(typeof(JallaRel.SQLite.Vs.DDEX.SQLiteProviderObjectFactory),
		ServiceName = "dotConnect for SQLite Provider Object Factory")]
	[ProvideMenuResource(1000, 1)]
	[DefaultRegistryRoot("Microsoft\\VisualStudio\\8.0")]
	internal class SQLiteDataProviderPackage : JallaRel.Common.Vs.PackageBase
	{
	///<summary>
	/// Default constructor of the package.
	/// Inside this method you can place any initialization code that does not require
	/// any Visual Studio service because at this point the package object is created but
	/// not sited yet inside Visual Studio environment. The place to do all the other
	/// initialization is the Initialize method.
	/// </summary>
    public SQLiteDataProviderPackage()
	{
	}
        /// <summary>
        /// The factory is registered with promote set to true, so it is also offered to the parent
        /// container. The callback creates the factory only when it is first requested.
        /// </summary>
        protected override void Initialize()
        {
            ((IServiceContainer)this).AddService(
                typeof(JallaRel.SQLite.Vs.DDEX.SQLiteProviderObjectFactory),
                new ServiceCreatorCallback(this.CreateProviderObjectFactoryService), true);

            // The DTE and the helper are set before base.Initialize runs, so both already exist
            // while the base initializes.
            dte = (EnvDTE.DTE)base.GetService(typeof(EnvDTE.DTE));
            addinHelper = new JallaRel.SQLite.Addin.SqliteAddinHelper(dte);
            base.Initialize();
        }

        private object CreateProviderObjectFactoryService(IServiceContainer container, Type serviceType)
        {
            // Any other service type requested through this callback gets null.
            if (serviceType == typeof(JallaRel.SQLite.Vs.DDEX.SQLiteProviderObjectFactory))
            {
                return new JallaRel.SQLite.Vs.DDEX.SQLiteProviderObjectFactory();
            }
            return null;
        }

        protected override Common.Addin.AddinService AddinHelper
        {
            get
            {
                // When addinHelper.GetLiveDte() returns null, the DTE is fetched again and a new helper
                // replaces addinHelper before it is returned.
                if (addinHelper.GetLiveDte() == null)
                {
                    dte = (EnvDTE.DTE)base.GetService(typeof(EnvDTE.DTE));
                    addinHelper = new JallaRel.SQLite.Addin.SqliteAddinHelper(dte);
                }
                return addinHelper;
            }
        }

        protected override string ProviderName
        {
            get { return "Contoso dotConnect for SQLite"; }
        }

        protected override string ProviderDetails
        {
            get
            {
                return
                    "Contoso dotConnect for SQLite" + "\r\n" +
                    "Copyright (C) 2002 - 2008 Contoso. All rights reserved." + "\r\n" +
                    "Web: www.contoso.example/dotconnect/sqlite" + "\r\n" +
                    "Support: support@contoso.example";
            }
        }

        protected override string ProviderID
        {
            get { return "1.0.1.0"; }
        }

        protected override Guid GuidVsPackageCmdSet
        {
            get
            {
                return new Guid("D154FC86-4EE6-40ff-9321-6FC37D25E46E");
            }
        }
	}
}
