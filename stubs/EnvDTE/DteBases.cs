// Stand-in for Visual Studio's automation objects (the EnvDTE and VSLangProj interfaces from
// NuGet): bases that implement each interface with members that throw NotSupportedException. The
// classes in FolderSolution.cs override the members that the add-in calls. Made from the
// interfaces' signatures.
namespace DteStandIn
{
	internal static class StandIn
	{
		internal static System.Exception NotCalled()
		{
			return new System.NotSupportedException("Not answered by the DTE stand-in.");
		}
	}


	/// <summary>
	/// Every member throws here, whereas Visual Studio's DTE answers them. Only overridden members
	/// give values.
	/// </summary>
	public abstract class DteBase : global::EnvDTE._DTE
	{
		public virtual string Name { get { throw StandIn.NotCalled(); } }
		public virtual string FileName { get { throw StandIn.NotCalled(); } }
		public virtual string Version { get { throw StandIn.NotCalled(); } }
		public virtual object CommandBars { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Windows Windows { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Events Events { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.AddIns AddIns { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Window MainWindow { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Window ActiveWindow { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.vsDisplay DisplayMode { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Solution Solution { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Commands Commands { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties get_Properties(string Category, string Page) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.SelectedItems SelectedItems { get { throw StandIn.NotCalled(); } }
		public virtual string CommandLineArguments { get { throw StandIn.NotCalled(); } }
		public virtual bool get_IsOpenFile(string ViewKind, string FileName) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual int LocaleID { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.WindowConfigurations WindowConfigurations { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Documents Documents { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Document ActiveDocument { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Globals Globals { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.StatusBar StatusBar { get { throw StandIn.NotCalled(); } }
		public virtual string FullName { get { throw StandIn.NotCalled(); } }
		public virtual bool UserControl { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ObjectExtenders ObjectExtenders { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Find Find { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.vsIDEMode Mode { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ItemOperations ItemOperations { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.UndoContext UndoContext { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Macros Macros { get { throw StandIn.NotCalled(); } }
		public virtual object ActiveSolutionProjects { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE MacrosIDE { get { throw StandIn.NotCalled(); } }
		public virtual string RegistryRoot { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE Application { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ContextAttributes ContextAttributes { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.SourceControl SourceControl { get { throw StandIn.NotCalled(); } }
		public virtual bool SuppressUI { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Debugger Debugger { get { throw StandIn.NotCalled(); } }
		public virtual string Edition { get { throw StandIn.NotCalled(); } }
		public virtual void Quit() { throw StandIn.NotCalled(); }
		public virtual object GetObject(string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Window OpenFile(string ViewKind, string FileName) { throw StandIn.NotCalled(); }
		public virtual void ExecuteCommand(string CommandName, string CommandArgs) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams) { throw StandIn.NotCalled(); }
		public virtual string SatelliteDllPath(string Path, string Name) { throw StandIn.NotCalled(); }
	}

	public abstract class SolutionBase : global::EnvDTE.Solution
	{
		/// <summary>
		/// Enumerating throws here, whereas Visual Studio's Solution enumerates its projects. A
		/// foreach over a solution fails unless a subclass overrides this.
		/// </summary>
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE Parent { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual string FileName { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Properties { get { throw StandIn.NotCalled(); } }
		public virtual bool IsDirty { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual string get_TemplatePath(string ProjectType) { throw StandIn.NotCalled(); }
		public virtual string FullName { get { throw StandIn.NotCalled(); } }
		public virtual bool Saved { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Globals Globals { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.AddIns AddIns { get { throw StandIn.NotCalled(); } }
		public virtual object get_Extender(string ExtenderName) { throw StandIn.NotCalled(); }
		public virtual object ExtenderNames { get { throw StandIn.NotCalled(); } }
		public virtual string ExtenderCATID { get { throw StandIn.NotCalled(); } }
		public virtual bool IsOpen { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.SolutionBuild SolutionBuild { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Projects Projects { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project Item(object index) { throw StandIn.NotCalled(); }
		public virtual void SaveAs(string FileName) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Project AddFromFile(string FileName, bool Exclusive) { throw StandIn.NotCalled(); }
		public virtual void Open(string FileName) { throw StandIn.NotCalled(); }
		public virtual void Close(bool SaveFirst) { throw StandIn.NotCalled(); }
		public virtual void Remove(global::EnvDTE.Project proj) { throw StandIn.NotCalled(); }
		public virtual void Create(string Destination, string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem FindProjectItem(string FileName) { throw StandIn.NotCalled(); }
		public virtual string ProjectItemsTemplatePath(string ProjectKind) { throw StandIn.NotCalled(); }
	}

	public abstract class ProjectsBase : global::EnvDTE.Projects
	{
		public virtual global::EnvDTE.DTE Parent { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Properties { get { throw StandIn.NotCalled(); } }
		public virtual string Kind { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project Item(object index) { throw StandIn.NotCalled(); }
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
	}

	public abstract class ProjectBase : global::EnvDTE.Project
	{
		public virtual string Name { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual string FileName { get { throw StandIn.NotCalled(); } }
		public virtual bool IsDirty { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Projects Collection { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual string Kind { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItems ProjectItems { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Properties { get { throw StandIn.NotCalled(); } }
		public virtual string UniqueName { get { throw StandIn.NotCalled(); } }
		public virtual object Object { get { throw StandIn.NotCalled(); } }
		public virtual object get_Extender(string ExtenderName) { throw StandIn.NotCalled(); }
		public virtual object ExtenderNames { get { throw StandIn.NotCalled(); } }
		public virtual string ExtenderCATID { get { throw StandIn.NotCalled(); } }
		public virtual string FullName { get { throw StandIn.NotCalled(); } }
		public virtual bool Saved { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ConfigurationManager ConfigurationManager { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Globals Globals { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItem ParentProjectItem { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.CodeModel CodeModel { get { throw StandIn.NotCalled(); } }
		public virtual void SaveAs(string NewFileName) { throw StandIn.NotCalled(); }
		public virtual void Save(string FileName) { throw StandIn.NotCalled(); }
		public virtual void Delete() { throw StandIn.NotCalled(); }
	}

	public abstract class ProjectItemsBase : global::EnvDTE.ProjectItems
	{
		public virtual object Parent { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual string Kind { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project ContainingProject { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItem Item(object index) { throw StandIn.NotCalled(); }
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddFromFile(string FileName) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddFromTemplate(string FileName, string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddFromDirectory(string Directory) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddFolder(string Name, string Kind) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddFromFileCopy(string FilePath) { throw StandIn.NotCalled(); }
	}

	public abstract class ProjectItemBase : global::EnvDTE.ProjectItem
	{
		public virtual bool IsDirty { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual string get_FileNames(short index) { throw StandIn.NotCalled(); }
		public virtual short FileCount { get { throw StandIn.NotCalled(); } }
		public virtual string Name { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItems Collection { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Properties { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual string Kind { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItems ProjectItems { get { throw StandIn.NotCalled(); } }
		public virtual bool get_IsOpen(string ViewKind) { throw StandIn.NotCalled(); }
		public virtual object Object { get { throw StandIn.NotCalled(); } }
		public virtual object get_Extender(string ExtenderName) { throw StandIn.NotCalled(); }
		public virtual object ExtenderNames { get { throw StandIn.NotCalled(); } }
		public virtual string ExtenderCATID { get { throw StandIn.NotCalled(); } }
		public virtual bool Saved { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ConfigurationManager ConfigurationManager { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.FileCodeModel FileCodeModel { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Document Document { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project SubProject { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project ContainingProject { get { throw StandIn.NotCalled(); } }
		public virtual bool SaveAs(string NewFileName) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Window Open(string ViewKind) { throw StandIn.NotCalled(); }
		public virtual void Remove() { throw StandIn.NotCalled(); }
		public virtual void ExpandView() { throw StandIn.NotCalled(); }
		public virtual void Save(string FileName) { throw StandIn.NotCalled(); }
		public virtual void Delete() { throw StandIn.NotCalled(); }
	}

	public abstract class PropertiesBase : global::EnvDTE.Properties
	{
		public virtual object Application { get { throw StandIn.NotCalled(); } }
		public virtual object Parent { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Property Item(object index) { throw StandIn.NotCalled(); }
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
	}

	public abstract class PropertyBase : global::EnvDTE.Property
	{
		public virtual object Value { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual object get_IndexedValue(object Index1, object Index2, object Index3, object Index4) { throw StandIn.NotCalled(); }
		public virtual void set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object value) { throw StandIn.NotCalled(); }
		public virtual short NumIndices { get { throw StandIn.NotCalled(); } }
		public virtual object Application { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Parent { get { throw StandIn.NotCalled(); } }
		public virtual string Name { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Collection { get { throw StandIn.NotCalled(); } }
		public virtual object Object { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual void let_Value(object lppvReturn) { throw StandIn.NotCalled(); }
	}

	public abstract class ConfigurationManagerBase : global::EnvDTE.ConfigurationManager
	{
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual object Parent { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual object ConfigurationRowNames { get { throw StandIn.NotCalled(); } }
		public virtual object PlatformNames { get { throw StandIn.NotCalled(); } }
		public virtual object SupportedPlatforms { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Configuration ActiveConfiguration { get { throw StandIn.NotCalled(); } }
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Configuration Item(object index, string Platform) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Configurations ConfigurationRow(string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Configurations AddConfigurationRow(string NewName, string ExistingName, bool Propagate) { throw StandIn.NotCalled(); }
		public virtual void DeleteConfigurationRow(string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Configurations Platform(string Name) { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.Configurations AddPlatform(string NewName, string ExistingName, bool Propagate) { throw StandIn.NotCalled(); }
		public virtual void DeletePlatform(string Name) { throw StandIn.NotCalled(); }
	}

	public abstract class ConfigurationBase : global::EnvDTE.Configuration
	{
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ConfigurationManager Collection { get { throw StandIn.NotCalled(); } }
		public virtual string ConfigurationName { get { throw StandIn.NotCalled(); } }
		public virtual string PlatformName { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.vsConfigurationType Type { get { throw StandIn.NotCalled(); } }
		public virtual object Owner { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Properties Properties { get { throw StandIn.NotCalled(); } }
		public virtual bool IsBuildable { get { throw StandIn.NotCalled(); } }
		public virtual bool IsRunable { get { throw StandIn.NotCalled(); } }
		public virtual bool IsDeployable { get { throw StandIn.NotCalled(); } }
		public virtual object Object { get { throw StandIn.NotCalled(); } }
		public virtual object get_Extender(string ExtenderName) { throw StandIn.NotCalled(); }
		public virtual object ExtenderNames { get { throw StandIn.NotCalled(); } }
		public virtual string ExtenderCATID { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.OutputGroups OutputGroups { get { throw StandIn.NotCalled(); } }
	}

	public abstract class VSProjectBase : global::VSLangProj.VSProject
	{
		public virtual global::VSLangProj.References References { get { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.BuildManager BuildManager { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project Project { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItem WebReferencesFolder { get { throw StandIn.NotCalled(); } }
		public virtual string TemplatePath { get { throw StandIn.NotCalled(); } }
		public virtual bool WorkOffline { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.Imports Imports { get { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.VSProjectEvents Events { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.ProjectItem CreateWebReferencesFolder() { throw StandIn.NotCalled(); }
		public virtual global::EnvDTE.ProjectItem AddWebReference(string bstrUrl) { throw StandIn.NotCalled(); }
		public virtual void Refresh() { throw StandIn.NotCalled(); }
		public virtual void CopyProject(string bstrDestFolder, string bstrDestUNCPath, global::VSLangProj.prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword) { throw StandIn.NotCalled(); }
		public virtual void Exec(global::VSLangProj.prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut) { throw StandIn.NotCalled(); }
		public virtual void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile) { throw StandIn.NotCalled(); }
		public virtual string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt) { throw StandIn.NotCalled(); }
	}

	public abstract class ReferencesBase : global::VSLangProj.References
	{
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual object Parent { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project ContainingProject { get { throw StandIn.NotCalled(); } }
		public virtual int Count { get { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.Reference Item(object index) { throw StandIn.NotCalled(); }
		public virtual global::System.Collections.IEnumerator GetEnumerator() { throw StandIn.NotCalled(); }
		public virtual global::VSLangProj.Reference Find(string bstrIdentity) { throw StandIn.NotCalled(); }
		public virtual global::VSLangProj.Reference Add(string bstrPath) { throw StandIn.NotCalled(); }
		public virtual global::VSLangProj.Reference AddActiveX(string bstrTypeLibGuid, int lMajorVer, int lMinorVer, int lLocaleId, string bstrWrapperTool) { throw StandIn.NotCalled(); }
		public virtual global::VSLangProj.Reference AddProject(global::EnvDTE.Project pProject) { throw StandIn.NotCalled(); }
	}

	public abstract class ReferenceBase : global::VSLangProj.Reference
	{
		public virtual global::EnvDTE.DTE DTE { get { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.References Collection { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project ContainingProject { get { throw StandIn.NotCalled(); } }
		public virtual string Name { get { throw StandIn.NotCalled(); } }
		public virtual global::VSLangProj.prjReferenceType Type { get { throw StandIn.NotCalled(); } }
		public virtual string Identity { get { throw StandIn.NotCalled(); } }
		public virtual string Path { get { throw StandIn.NotCalled(); } }
		public virtual string Description { get { throw StandIn.NotCalled(); } }
		public virtual string Culture { get { throw StandIn.NotCalled(); } }
		public virtual int MajorVersion { get { throw StandIn.NotCalled(); } }
		public virtual int MinorVersion { get { throw StandIn.NotCalled(); } }
		public virtual int RevisionNumber { get { throw StandIn.NotCalled(); } }
		public virtual int BuildNumber { get { throw StandIn.NotCalled(); } }
		public virtual bool StrongName { get { throw StandIn.NotCalled(); } }
		public virtual global::EnvDTE.Project SourceProject { get { throw StandIn.NotCalled(); } }
		public virtual bool CopyLocal { get { throw StandIn.NotCalled(); } set { throw StandIn.NotCalled(); } }
		public virtual object get_Extender(string ExtenderName) { throw StandIn.NotCalled(); }
		public virtual object ExtenderNames { get { throw StandIn.NotCalled(); } }
		public virtual string ExtenderCATID { get { throw StandIn.NotCalled(); } }
		public virtual string PublicKeyToken { get { throw StandIn.NotCalled(); } }
		public virtual string Version { get { throw StandIn.NotCalled(); } }
		public virtual void Remove() { throw StandIn.NotCalled(); }
	}
}
