/*
 * Builds and shows a modal report on how well each top-level project in the open Visual Studio
 * solution is set up for the product's licensing. Show stores the DTE object and calls
 * FillLicenseInformation. That method collects rows of severity, text, project, file, fix action
 * and parameter into a DataTable. It checks the installation, the editions of the loaded product
 * assemblies and, for each project kind, its licenses.licx files, its embedded .licenses resources
 * and its compiled output. The table goes to a LicenseResultsView that takes the place of the
 * hidden designer grid. A fix button on a row calls OnFixActionClick, which changes a build action
 * or runs a wizard and then rebuilds the whole report.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Data;
using System.Drawing;

using System.Windows.Forms;
using EnvDTE;
using VSLangProj;

namespace JallaRel.Common.Design
{
    /// <summary>
    /// Summary description for LicenseInformationDialog.
    /// </summary>
    internal abstract class LicenseInformationDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Hides Form.ProductName with a plain field; subclasses set it, and it is used as the
        /// message box caption and inside report texts.
        /// </summary>
        protected new string ProductName;
        /// <summary>
        /// Suffix from which every expected assembly name is built: the runtime assembly, its
        /// ".Design" and ".Vs" companions, and the assembly named in licenses.licx entries.
        /// </summary>
        protected string ProductSuffix;
        /// <summary>
        /// Joined with ProductSuffix to form the type name a licenses.licx line must start with:
        /// suffix, a dot, this prefix, then "Connection".
        /// </summary>
        protected string ConnectionPrefix;
        /// <summary>
        /// Expected "Version=" value in a licenses.licx entry; any other version value raises a
        /// version row.
        /// </summary>
        protected string VersionNumber;
        protected string ExtraText;
        /// <summary>
        /// Type whose assembly-qualified name (through LicensedType) is passed to the license
        /// scanner, and which the fix wizard receives.
        /// </summary>
        protected Type HostType;
        /// <summary>
        /// Set by Show before the first fill; FillLicenseInformation reads the solution from it,
        /// and the help button needs it to be non-null.
        /// </summary>
        private _DTE m_dte;
        /// <summary>
        /// Refreshed from m_dte on every fill; CheckLibraryLicenses searches it for projects that
        /// reference a library.
        /// </summary>
        private Solution m_solution;
        /// <summary>
        /// Null until the first fill, then replaced by a new instance on every fill.
        /// </summary>
        private JallaRel.Common.Addin.LicenseResultsView resultsView;
        private Button btnClose;
        private Panel panel1;
        private Label lbEdition;
        protected Label TitleLabel;
        private Button btnHelp;
        /// <summary>
        /// Designer placeholder only: it stays hidden, and its bounds position the first results
        /// view.
        /// </summary>
        private DataGrid dataGrid1;

        /// <summary>
        /// Help topic opened by the Help button or F1; a null or empty value turns help off.
        /// </summary>
        protected abstract string HelpUrl { get; }

        public LicenseInformationDialog()
        {
            // The report is drawn by the results view, so the designer grid is hidden at once and
            // serves only as a layout placeholder.
            this.InitializeComponent();
            dataGrid1.Visible = false;
        }

        ///<summary>
        /// Creates the child control to use in place of the grid and adds it to the form.
        ///</summary>
        private void CreateResultsView()
        {
            // Keeps the previous view, if there is one, so the new view can reuse its bounds after
            // the old one is removed from the form.
            JallaRel.Common.Addin.LicenseResultsView infoControl = null;

            if (resultsView != null)
            {
                infoControl = resultsView;
                this.Controls.Remove(infoControl);
            }

            // Create the finalized child control.
            resultsView = new JallaRel.Common.Addin.LicenseResultsView();

            // Fix buttons in the view raise this handler; each button's Tag is expected to hold
            // its DataRow.
            resultsView.AddFixHandler(new System.EventHandler(this.OnFixActionClick));

            // The first view takes the placeholder grid's bounds; later views take the bounds of
            // the view they replace, so a refill does not move the report.
            if (infoControl == null)
            {
                // Set properties.
                resultsView.Location = this.dataGrid1.Location;
                resultsView.Size = this.dataGrid1.Size;
            }
            else
            {
                resultsView.Location = infoControl.Location;
                resultsView.Size = infoControl.Size;
            }

            // Add the custom control to the form.
            this.Controls.Add(resultsView);
        }

        // Fix actions
        private void OnFixActionClick(object sender, System.EventArgs e)
        {
            try
            {
                // Reads back the row columns written by AddRow; Action holds a ValidationState as
                // an int, and Parameter1 holds whatever object the check attached, or DBNull.
                System.Data.DataRow row = (System.Data.DataRow)((Button)sender).Tag;
                Project project = row["Project"] as Project;
                ValidationState action = (ValidationState)(int)row["Action"];
                string file = row["File"] as string;
                object parameter1 = row["Parameter1"];
                bool flag;

                switch (action)
                {
                    // Parameter1 holds the ProjectItem whose build action is wrong. DTE property
                    // collections are 1-based, so the scan runs from 1 to Count inclusive. The
                    // value 3 is the one the checks in this class treat as "Embedded Resource".
                    case ValidationState.EmbedResource:
                        flag = false;
                        ProjectItem projectItem = parameter1 as ProjectItem;
                        for (int i = 1; i <= projectItem.Properties.Count; i++)
                        {
                            Property property = projectItem.Properties.Item(i);
                            if (property.Name == "BuildAction")
                            {
                                property.Value = 3;
                                flag = true;
                                break;
                            }
                        }
                        if (flag)
                        {
                            MessageBox.Show("Build Action was changed to Embedded Resource for " + file);
                        }
                        else
                        {
                            MessageBox.Show("Cannot change Build Action for " + file);
                        }
                        break;
                    // The three license-setup actions are all handed to the wizard together with
                    // the whole row and HostType; wizard errors are shown with a stop icon and do
                    // not stop the refill.
                    case ValidationState.FixLicense:
                    case ValidationState.AddReference:
                    case ValidationState.AddLicenseFile:
                        try
                        {
                            JallaRel.Common.Wizards.LicenseFixWizard projectCopmiler = new JallaRel.Common.Wizards.LicenseFixWizard();
                            projectCopmiler.Run(row, this.HostType);
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // Failures such as a sender that is not a button with a row Tag, or a missing
                // ProjectItem, end here as a plain message.
                MessageBox.Show(exception.Message, ProductName);
            }
            finally
            {
                try
                {
                    // The report is always rebuilt after a fix attempt, whether or not it
                    // succeeded, so the rows reflect the solution's new state; if the rebuild
                    // itself fails, the message is shown and the exception goes on out of the
                    // click handler.
                    this.FillLicenseInformation();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, ProductName);
                    throw;
                }
            }
        }

        /// <summary>
        /// Designer layout. The Close button returns DialogResult.OK and is also the AcceptButton,
        /// so it ends ShowDialog; Help and the form's KeyUp (for F1) are the only wired events
        /// besides Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnClose = new System.Windows.Forms.Button();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbEdition = new System.Windows.Forms.Label();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(528, 299);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            // 
            // dataGrid1
            // 
            this.dataGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGrid1.DataMember = "";
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(8, 69);
            this.dataGrid1.Name = "dataGridView2";
            this.dataGrid1.Size = new System.Drawing.Size(678, 220);
            this.dataGrid1.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lbEdition);
            this.panel1.Controls.Add(this.TitleLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(694, 63);
            this.panel1.TabIndex = 12;
            // 
            // lbEdition
            // 
            this.lbEdition.AutoSize = true;
            this.lbEdition.Font = new System.Drawing.Font("Tahoma", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbEdition.ForeColor = System.Drawing.Color.Navy;
            this.lbEdition.Location = new System.Drawing.Point(37, 38);
            this.lbEdition.Name = "lbEdition";
            this.lbEdition.Size = new System.Drawing.Size(127, 17);
            this.lbEdition.TabIndex = 4;
            this.lbEdition.Text = "License Information";
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TitleLabel.ForeColor = System.Drawing.Color.Navy;
            this.TitleLabel.Location = new System.Drawing.Point(19, 12);
            this.TitleLabel.Name = "label1";
            this.TitleLabel.Size = new System.Drawing.Size(118, 23);
            this.TitleLabel.TabIndex = 3;
            this.TitleLabel.Text = "Direct .NET";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(610, 299);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 23);
            this.btnHelp.TabIndex = 13;
            this.btnHelp.Text = "&Help";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // LicenseInformationDialog
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(694, 334);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.btnClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(250, 220);
            this.Name = "LicenseInformationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "License Information";
            this.Load += new System.EventHandler(this.LicenseInformationDialog_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LicenseInformationDialog_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void FillLicenseInformation()
        {
            // Column order and types are fixed by the readers: Type holds an EditorMode as an int,
            // Action holds a ValidationState as an int, and Project and Parameter1 hold DTE
            // objects or DBNull.
            DataTable table = new DataTable();
            table.Columns.Add("Type", typeof(int));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("Project", typeof(object));
            table.Columns.Add("File", typeof(string));
            table.Columns.Add("Action", typeof(int));
            table.Columns.Add("Parameter1", typeof(object));

            string edition, description;
            // A result of 0 means the installation is fine and adds no row; 1, 2 and 3 get fixed
            // texts, and any other code is turned into text by GetErrorMessage together with the
            // description out value.
            int result = JallaRel.Common.LicenseManager.GetInstance().CheckInstallation(out edition, out description);
            if (result != 0)
            {
                string description2;
                switch (result)
                {
                    case 1:
                        description2 = ProductName + " is not installed or installed not correctly.";
                        break;
                    case 2:
                        description2 = ProductName + " is installed not correctly.";
                        break;
                    case 3:
                        description2 = "Sorry, your trial period has expired.\r\nTo order registered version please visit JallaRel site";
                        break;
                    default:
                        description2 = JallaRel.Common.LicenseManager.GetInstance().GetErrorMessage(result, description);
                        break;
                }
                AddRow(table, null, EditorMode.Error, description2);
            }

            // The three assemblies whose editions must agree; any that cannot be loaded stay null
            // in the parallel array.
            string[] assemblyNames = new string[]
            {
                "JallaRel." + ProductSuffix,
                "JallaRel." + ProductSuffix + ".Design", 
                "JallaRel." + ProductSuffix + ".Vs"
            };
            Assembly[] assemblies = new Assembly[assemblyNames.Length];
            for (int i = 0; i < assemblyNames.Length; i++)
            {
                try
                {
                    // LoadWithPartialName returns null when nothing is found, so the by-name load
                    // is tried next. Any exception from either load is swallowed, which leaves
                    // that slot null.
                    assemblies[i] = Assembly.LoadWithPartialName(assemblyNames[i]);
                    if (assemblies[i] == null)
                        assemblies[i] = System.AppDomain.CurrentDomain.Load(assemblyNames[i]);
                }
                catch
                {
                }
            }
            // Each code is 0 (null or no edition word), 1 ("standard") or 2 ("trial"), and they
            // are OR-ed together. For example, standard, trial and missing give 1|2|0 = 3, which
            // means both editions are loaded at once.
            int[] codes = new int[assemblyNames.Length];
            int code = 0;
            for (int i = 0; i < assemblyNames.Length; i++)
            {
                codes[i] = CheckCodeToProjectAttributes(assemblies[i]);
                code |= codes[i];
            }

            if (code == 3)
            {
                // Lists each loaded assembly with its configuration string, or "unknown" when it
                // has none.
                string names = "";
                for (int i = 0; i < assemblyNames.Length; i++)
                {
                    Assembly assembly = assemblies[i];
                    if (assembly != null)
                        names += (names != "" ? ", " : "") + assembly.GetName().Name + ": " + (GetConfigurationValue(assemblies[i]) == "" ? "unknown" : GetConfigurationValue(assembly));
                }
                AddRow(table, null, EditorMode.Error, "Incompatible " + ProductName + " assemblies are loaded :" + names);
            }
            if (code == 0)
            {
                // Code is 0 only when every entry is 0, so every assembly name ends up in this
                // list.
                string name = "";
                for (int i = 0; i < assemblyNames.Length; i++)
                    name += (name != "" ? ", " : "") + (codes[i] == 0 ? assemblyNames[i] : "");
                AddRow(table, null, EditorMode.Warning, "Cannot get information about versions for " + name);
            }

            // Requires Show to have set m_dte; this is re-read on every fill so fixes and refills
            // see the current solution.
            m_solution = m_dte.Solution;

            int projectCount = m_solution.Projects.Count;
            // DTE collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int p = 1; p <= projectCount; p++)
            {
                Project project = m_solution.Projects.Item(p);

                // Project kinds are compared as upper-case invariant GUID strings. The four listed
                // kinds get a single info row and skip all other checks.
                switch (project.Kind.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "{D183A3D8-5FD8-494B-B014-37F57B35E655}":
                    case "{D2ABAB84-BF74-430A-B69E-9DC6D40DDA17}":
                    case "{999D2CB9-9277-4465-A902-1604ED3686A3}":
                    case "{F14B399A-7131-4C87-9E4B-1186C45EF12D}":
                        AddRow(table, project, EditorMode.Info, "Application with this project type will run with installed " + ProductName);
                        continue;
                }

                try
                {
                    // Projects without a file name or configuration manager are skipped without a
                    // row. If reading these properties throws, the project is reported as an
                    // unknown type instead.
                    if (project.FileName == null || project.FileName == "" || project.ConfigurationManager == null)
                        continue;
                }
                catch
                {
                    AddRow(table, project, EditorMode.Warning, "Unknown project type. Embed licensing information according to " + ProductName + " documentation");
                    continue;
                }

                // Reference is null when the project does not reference the product assembly.
                // Every licenses.licx item is collected; more than one gives a warning, but all of
                // them are still checked.
                VSLangProj.Reference reference = JallaRel.Common.Design.DteUtils.FindReference(project, "JallaRel." + ProductSuffix);
                ProjectItem[] licenseItem = JallaRel.Common.Design.DteUtils.FindProjectItems(project, "licenses.licx");
                if (licenseItem != null && licenseItem.Length > 1)
                    AddRow(table, project, EditorMode.Warning, "Project has " + licenseItem.Length.ToString() + " licenses.licx files.");

                // Libraries share one checker; its last argument is true for a licensed library,
                // which skips the search for executables that use the library.
                switch (GetProjectKind(project))
                {
                    case FieldType.Unknown:
                        AddRow(table, project, EditorMode.Warning, "Unknown project type. Embed licensing information according to " + ProductName + " documentation");
                        break;
                    case FieldType.WindowsExecutable:
                    case FieldType.ConsoleExecutable:
                        this.CheckExecutableProject(table, project, reference, licenseItem);
                        break;
                    case FieldType.ClassLibrary:
                        this.CheckLibraryProject(table, project, reference, licenseItem, false);
                        break;
                    case FieldType.LicensedLibrary:
                        this.CheckLibraryProject(table, project, reference, licenseItem, true);
                        break;
                    case FieldType.WebSite:
                        this.CheckWebProject(table, project, reference, licenseItem);
                        break;
                    default:
                        AddRow(table, project, EditorMode.Warning, "Unknown project type. Embed licensing information according to " + ProductName + " documentation");
                        break;
                }
            }

            // Only projects that produced no row at all leave the table empty, for example an
            // empty solution or one where every project was skipped.
            if (table.Rows.Count == 0)
            {
                AddRow(table, null, EditorMode.Info, "There is no opened projects.");
            }

            // First fill: the form grows or shrinks by the difference between the placeholder grid
            // and the view's panel, and its height is clamped to 250–500. For example, height 334
            // with grid 220 and panel 420 gives 534, which is clamped to 500.
            if (resultsView == null)
            {
                // Create the grid control.
                this.CreateResultsView();
                resultsView.SetTable(table);
                Size size = this.Size - this.dataGrid1.Size + resultsView.panel.Size;
                size.Height = Math.Max(250, Math.Min(500, size.Height));
                this.Size = size;
                resultsView.UpdateLayout(false);
            }
            else
            {
                // Later fills replace the view at the old view's bounds, shrink it by 3 by 3
                // pixels, and lay it out with true instead of false.
                this.CreateResultsView();
                resultsView.SetTable(table);
                resultsView.Size -= new Size(3, 3);
                resultsView.UpdateLayout(true);
            }
            // Centres the view horizontally. The buttons then move by the same amount so Help's
            // right edge ends one pixel past the view's right edge. For example, view left 8,
            // width 678, Help left 610, width 75 gives a shift of 678+8-610-75+1 = 2.
            resultsView.Location = new Point((ClientSize.Width - resultsView.Width) / 2, resultsView.Location.Y);
            int deltaLeft = resultsView.Width + resultsView.Left - this.btnHelp.Left - this.btnHelp.Width + 1;
            this.btnHelp.Left += deltaLeft;
            this.btnClose.Left += deltaLeft;
            // Centres the buttons vertically in the space below the view. For example, client
            // height 334, view bottom 289 and button height 23 give (334-289-23)/2+289+1 = 301.
            this.btnHelp.Top = (ClientSize.Height - resultsView.Bottom - this.btnHelp.Height) / 2 + resultsView.Bottom + 1;
            this.btnClose.Top = this.btnHelp.Top;
        }

        /// <summary>
        /// Maps the OutputType property (0 Windows executable, 1 console, 2 class library) to a
        /// kind. A WebSiteType property holding an int overrides that kind with WebSite. Any value
        /// that is null or not an int leaves the kind unchanged, so the result can be Unknown.
        /// </summary>
        private static FieldType GetProjectKind(Project project)
        {
            FieldType id = FieldType.Unknown;

            object obj = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "OutputType");
            if (obj != null && obj.GetType() == typeof(int))
            {
                switch ((int)obj)
                {
                    case 0:
                        id = FieldType.WindowsExecutable;
                        break;
                    case 1:
                        id = FieldType.ConsoleExecutable;
                        break;
                    case 2:
                        id = FieldType.ClassLibrary;
                        break;
                }
            }
            obj = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "WebSiteType");
            if (obj != null && obj.GetType() == typeof(int))
            {
                id = FieldType.WebSite;
            }
            return id;
        }

        private static void AddRow(DataTable table, object project, EditorMode type, string description)
        {
            // Short form for rows without a fix action, file or parameter.
            AddRow(table, project, type, description, ValidationState.None, null, null);
        }
        /// <summary>
        /// Linear scan before insertion: when a row with the same type, description and project
        /// already exists, the call does nothing. This keeps messages that the per-item and
        /// per-user loops produce several times from showing twice.
        /// </summary>
        private static void AddRow(DataTable table, object project, EditorMode type, string description, ValidationState action, string file, object parameter1)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                if (object.Equals(row["Type"], (int)type) &&
                object.Equals(row["Description"], description) &&
                object.Equals(row["Project"], project))
                {
                    return;
                }
            }
            DataRow newRow = table.NewRow();
            newRow["Type"] = (int)type;
            newRow["Description"] = description;
            // Null project, file and parameter are stored as DBNull, and OnFixActionClick reads
            // them back with "as" casts.
            newRow["Project"] = project == null ? DBNull.Value : project;
            newRow["Action"] = (int)action;
            newRow["File"] = file == null ? (object)DBNull.Value : file;
            newRow["Parameter1"] = parameter1 == null ? DBNull.Value : parameter1;

            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Runs one pass per licenses.licx item, or a single pass with a null item when the array
        /// is null. Each pass rates the licx file and the .licenses resource: -1 means none
        /// present, 0 means correct, 1 means present with errors.
        /// </summary>
        private void CheckLibraryLicenses(DataTable table, Project project, VSLangProj.Reference reference, ProjectItem[] licenseItem, bool isLibrary)
        {
            // Check project items -->
            int licenseItemCount = licenseItem == null ? 1 : licenseItem.Length;
            for (int i = 0; i < licenseItemCount; i++)
            {
                ProjectItem projectItem = licenseItem == null ? null : licenseItem[i];
                // Calls the single-item overload. Its library flag is true exactly when the
                // project has no product reference.
                int lasterror = GetLicensesStatus(table, project, reference, reference == null, projectItem);

                int licselicxcompilier = GetLicensesLicXCompilerStatus(table, project);

                if (lasterror == 0)
                {
                    AddRow(table, project, EditorMode.Info, "The project has correct licenses.licx file.");
                }
                if (licselicxcompilier == 0)
                {
                    AddRow(table, project, EditorMode.Info, "The project has correct license in *.licenses recourse.");
                }

                // Without a product reference nothing else matters, so the method returns after
                // the first pass, even when there are more licx items.
                if (reference == null)
                {
                    AddRow(table, project, EditorMode.Info, "License is not needed. The library does not have reference to JallaRel." + ProductSuffix + ".");
                    return;
                }
                else if (!isLibrary)
                {
                    ArrayList libraries = new ArrayList();      // List of using libraries
                    string[] licenses = null;       // List of licensed libraries
                    string execname = null;
                    if (projectItem != null)
                    {
                        // The licx file's full path is passed to GetLicensedAssemblies; when there
                        // is no licx item, licenses stays null.
                        execname = JallaRel.Common.Design.DteUtils.GetPropertyValue(projectItem.Properties, "FullPath") as string;
                        licenses = JallaRel.Common.LicenseManager.GetInstance().GetLicensedAssemblies(execname);
                    }
                    ArrayList usedin = new ArrayList();

                    JallaRel.Common.Design.DteUtils.FindReferencingProjects(m_solution, project, usedin);
                    // With no referencing project there is nothing to compare against; a warning
                    // with an add-license-file fix is added and the method returns.
                    if (usedin.Count == 0)
                    {
                        AddRow(table, project, EditorMode.Warning,
                            "The library has a reference to JallaRel." + ProductSuffix + " but cannot check if the library is used by an additional executable.",
                            ValidationState.AddLicenseFile, null, null);
                        return;
                    }

                    for (int i1 = 0; i1 < usedin.Count; i1++)
                    {
                        Project usedProject = usedin[i1] as Project;
                        string assemblyName = JallaRel.Common.Design.DteUtils.GetPropertyValue(usedProject.Properties, "OutputFileName") as string;

                        // Becomes -1 when there is no licensed-assembly list, 0 when the list
                        // exists but does not contain this user's output name, and 1 when it
                        // matches case-insensitively.
                        int licensed = -1;
                        if (licenses != null && licenses.Length > 0)
                        {
                            licensed = 0;
                            if (assemblyName != null)
                            {
                                for (int j1 = 0; j1 < licenses.Length; j1++)
                                {
                                    if (string.Compare(licenses[j1], assemblyName, true) == 0)
                                    {
                                        licensed = 1;
                                        break;
                                    }
                                }
                            }
                        }

                        bool error = false;
                        // Because && binds tighter than ||, the using project is checked itself
                        // when this library does not list it, or when the library has neither a
                        // correct licx nor a correct resource. It counts as an error only if both
                        // of its own checks fail.
                        if (licensed <= 0 || lasterror != 0 && licselicxcompilier != 0)
                        {
                            VSLangProj.Reference reference1 = JallaRel.Common.Design.DteUtils.FindReference(usedProject, "JallaRel." + ProductSuffix);
                            ProjectItem[] licenseItem1 = JallaRel.Common.Design.DteUtils.FindProjectItems(usedProject, "licenses.licx");

                            error = GetLicensesStatus(table, usedProject, reference1, reference1 == null, licenseItem1) != 0
                                && GetLicensesLicXCompilerStatus(table, usedProject) != 0;
                        }
                        if (!error)
                        {
                            libraries.Add(assemblyName);
                        }
                        else
                        {
                            // Error rows: the first when the library has neither licx nor
                            // resource, then one about licenses.config, depending on whether the
                            // list is missing (-1) or just lacks the user (0). All of them carry
                            // the library's licx path and item for the fix wizard.
                            if (lasterror == -1 && licselicxcompilier == -1)
                                AddRow(table, project, EditorMode.Error, "The library is used by " + usedProject.Name + " but licenses.licx is not found in " + project.Name + ".", ValidationState.AddLicenseFile, execname, projectItem);

                            if (licensed == -1)
                                AddRow(table, project, EditorMode.Error, "The library is used by " + usedProject.Name + " but licenses.config is not found in " + project.Name + ".", ValidationState.AddLicenseFile, execname, projectItem);

                            else if (licensed == 0)
                                AddRow(table, project, EditorMode.Error, "The library is used by " + usedProject.Name + " but licenses.config does not have a reference.", ValidationState.AddReference, execname, projectItem);
                        }

                    }

                    // Joins the users that passed into a comma list.
                    string libNames = "";
                    for (int i1 = 0; i1 < libraries.Count; i1++)
                    {
                        if (libNames != "") libNames += ", ";
                        libNames += (string)libraries[i1];
                    }
                    if (licenses != null)
                    {
                        // Adds listed licensed assemblies that are not already in the list. The
                        // test is a case-insensitive substring search. For example, users
                        // "App.exe" and licenses ["APP.EXE", "Tool.exe"] give "App.exe, Tool.exe".
                        string upperNames = ", " + libNames.ToUpper(CultureInfo.InvariantCulture) + ", ";
                        for (int i1 = 0; i1 < licenses.Length; i1++)
                        {
                            if (upperNames.IndexOf(licenses[i1].ToUpper(CultureInfo.InvariantCulture)) < 0)
                            {
                                if (libNames != "")
                                    libNames += ", ";
                                libNames += licenses[i1];
                            }
                        }
                    }
                    if (libNames != "")
                    {
                        AddRow(table, project, EditorMode.Info, "The library can be used by " + libNames + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Rates the embedded &lt;OutputFileName&gt;.licenses items. It returns -1 when the output
        /// name is unknown or when no item yields a result other than 1, 1 when license data is
        /// found but none validates, and 0 when at least one validates.
        /// </summary>
        int GetLicensesLicXCompilerStatus(DataTable table, Project project)
        {
            bool found = false;
            bool compiled = false;

            string assemblyName = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "OutputFileName") as string;
            if (assemblyName == null)
            {
                return -1;
            }

            string filewithoutext = Path.GetFileNameWithoutExtension(assemblyName);

            ProjectItem[] projectItems = JallaRel.Common.Design.DteUtils.FindProjectItems(project, assemblyName + ".licenses", true);

            int projectItemCount = projectItems == null ? 0 : projectItems.Length;
            for (int skipCount = 0; skipCount < projectItemCount; skipCount++)
            {
                ProjectItem projectItem = projectItems[skipCount];
                string filename = JallaRel.Common.Design.DteUtils.GetPropertyValue(projectItem.Properties, "FullPath") as string;
                if (filename != null)
                {
                    object obj = JallaRel.Common.Design.DteUtils.GetPropertyValue(projectItem.Properties, "BuildAction");
                    // 3 is the value treated as "Embedded Resource"; any other int value adds an
                    // error with an EmbedResource fix pointing at this item.
                    if (obj != null && obj.GetType() == typeof(int) && (int)obj != 3)
                    {
                        AddRow(table, project, EditorMode.Error, "Build Action must be \"Embedded Resource\" for " + filename + " file.", ValidationState.EmbedResource, filename, projectItem);
                    }

                    FileStream stream = null;
                    try
                    {
                        stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception)
                    {
                        // An unreadable file gives an error row; the item is then skipped, and it
                        // does not count as found.
                        AddRow(table, project, EditorMode.Error, "Cannot read from file " + filename + ".");
                    }
                    if (stream != null)
                    {
                        try
                        {
                            string ResourceName2;
                            string errorarg = null;
                            // The scanner gets the upper-cased assembly name and the licensed type
                            // name. Only a scanner result of 0 goes on to ValidateLicense, whose
                            // result replaces it.
                            int result = JallaRel.Common.LicenseModuleScanner.GetInstance().ReadLicense(stream, assemblyName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this.LicensedType.AssemblyQualifiedName, out ResourceName2);
                            if (result == 0)
                            {
                                result = JallaRel.Common.LicenseManager.GetInstance().ValidateLicense(ResourceName2, filewithoutext, true, out errorarg);
                            }
                            // A result of 1 is treated as "no license data here", so it neither
                            // marks the item found nor adds a row. For example, result 2 sets
                            // found, adds "not valid" and leaves compiled false, so the method
                            // returns 1.
                            if (result != 1)
                            {
                                found = true;
                            }
                            if (result != 0)
                            {
                                string description;
                                switch (result)
                                {
                                    case 2:
                                        description = "License is not valid in " + filename + " file.";
                                        break;
                                    case 3:
                                        description = "License is expired in " + filename + " file.";
                                        break;
                                    default:
                                        description = JallaRel.Common.LicenseManager.GetInstance().GetErrorMessage(result, errorarg);
                                        break;
                                }
                                AddRow(table, project, EditorMode.Error, description);
                            }
                            else
                            {
                                compiled = true;
                            }
                        }
                        finally
                        {
                            // The file stream is closed on every path once it has been opened.
                            stream.Close();
                        }
                    }
                }
            }
            if (!found)
            {
                return -1;
            }
            if (!compiled)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 for a null assembly or one with no configuration attribute, 2 when the first
        /// attribute's text contains "trial" in any case, 1 when it contains "standard", and
        /// otherwise 0. "trial" is tested first, so "standard trial" gives 2.
        /// </summary>
        int CheckCodeToProjectAttributes(Assembly newAssembly)
        {
            if (newAssembly == null)
                return 0;

            object[] attrs = newAssembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), true);
            if (attrs != null && attrs.Length > 0)
            {
                if (((AssemblyConfigurationAttribute)attrs[0]).Configuration.ToLower(CultureInfo.InvariantCulture).IndexOf("trial") >= 0)
                {
                    return 2;
                }
                else
                {
                    if (((AssemblyConfigurationAttribute)attrs[0]).Configuration.ToLower(CultureInfo.InvariantCulture).IndexOf("standard") >= 0)
                        return 1;
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns the first configuration attribute's text, or an empty string when the assembly
        /// is null or has no such attribute; used only for the mixed-edition message.
        /// </summary>
        string GetConfigurationValue(Assembly newAssembly)
        {
            if (newAssembly == null)
                return "";

            object[] attrs = newAssembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), true);
            if (attrs != null && attrs.Length > 0)
                return ((AssemblyConfigurationAttribute)attrs[0]).Configuration;
            return "";
        }

        /// <summary>
        /// Combines the per-item results. A null array makes one pass with a null item, which gives
        /// -1. The result is -1 when every item is -1, 1 when any item is 1, and otherwise 0. For
        /// example, [-1, 0] gives 0 and [0, 1] gives 1.
        /// </summary>
        private int GetLicensesStatus(DataTable table, Project project, VSLangProj.Reference reference, bool isLibrary, ProjectItem[] licenseItem)
        {
            bool hasLicenses = false;
            bool checkLic = true;
            int licenseItemCount = licenseItem == null ? 1 : licenseItem.Length;
            for (int i = 0; i < licenseItemCount; i++)
            {
                ProjectItem projectItem = licenseItem == null ? null : licenseItem[i];
                int ret = GetLicensesStatus(table, project, reference, isLibrary, projectItem);
                if (ret != -1)
                    hasLicenses = true;
                if (ret == 1)
                    checkLic = false;
            }
            if (!hasLicenses)
                return -1;
            if (!checkLic)
                return 1;
            return 0;
        }

        /// <summary>
        /// Rates one licenses.licx file: -1 for a null item or no matching line, 1 when any problem
        /// row was added or reading failed, and 0 otherwise. A wrong build action adds a row but
        /// does not change the result.
        /// </summary>
        int GetLicensesStatus(DataTable table, Project project, VSLangProj.Reference reference, bool isLibrary, ProjectItem licenseItem)
        {
            if (licenseItem == null)
                return -1;
            bool error = false;
            object BuildAction = JallaRel.Common.Design.DteUtils.GetPropertyValue(licenseItem.Properties, "BuildAction");
            string FullPath = JallaRel.Common.Design.DteUtils.GetPropertyValue(licenseItem.Properties, "FullPath") as string;
            if (BuildAction != null && BuildAction.GetType() == typeof(int) && (int)BuildAction != 3)
            {
                AddRow(table, project, EditorMode.Error, "Build Action must be \"Embedded Resource\" for licenses.licx file.", ValidationState.EmbedResource, FullPath, licenseItem);
            }

            try
            {
                // Unsaved editor changes are written to disk first, so the file read below matches
                // what the user sees.
                if (licenseItem.IsDirty)
                    licenseItem.Save(FullPath);

                StreamReader reader = new StreamReader(FullPath);

                bool found = false;
                try
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        if (line != "")
                        {
                            // Splits on commas and drops empty fields. A full entry has five
                            // fields: type, assembly, Version=, Culture=neutral and
                            // PublicKeyToken=.
                            string[] splitted = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitted.Length >= 1)
                            {
                                string names = splitted[0].Trim();
                                // Only the line naming the expected connection type is checked.
                                // Every such line is checked, and each one sets found.
                                if (names == "JallaRel." + ProductSuffix + "." + ConnectionPrefix + "Connection")
                                {
                                    found = true;
                                    // The second field must be exactly the product assembly name;
                                    // a missing or different assembly gives an invalid-link error
                                    // with a fix action.
                                    if (splitted.Length < 2 || splitted[1].Trim() != "JallaRel." + ProductSuffix)
                                    {
                                        AddRow(table, project, EditorMode.Error,
                                            "Invalid link to JallaRel." + ProductSuffix + "." + ConnectionPrefix
                                            + "Connection in licenses.licx file.",
                                            ValidationState.FixLicense, FullPath, licenseItem);
                                        error = true;
                                    }
                                    else
                                    {
                                        if (splitted.Length != 2)
                                        {
                                            if (splitted.Length >= 3 && splitted[2].Trim().StartsWith("Version") && splitted[2].Trim() != "Version=" + VersionNumber)
                                            {
                                                if (reference != null && reference.Version != "0.0.0.0" && splitted[2].Trim() == "Version=" + reference.Version)
                                                {
                                                    AddRow(table, project, EditorMode.Error,
                                                        "Wrong JallaRel." + ProductSuffix + " version in licenses.licx file.",
                                                        ValidationState.FixLicense, FullPath, licenseItem);
                                                }
                                                else
                                                {
                                                    AddRow(table, project, EditorMode.Warning,
                                                        "Possibly JallaRel." + ProductSuffix + " version is wrong in licenses.licx file.",
                                                        ValidationState.None, FullPath, licenseItem);
                                                }
                                                error = true;
                                            }
                                            // Any entry longer than two fields must have exactly
                                            // five, with the literal culture and token values
                                            // shown here.
                                            if (splitted.Length != 5 ||
                                                splitted[3].Trim() != "Culture=neutral" ||
                                                splitted[4].Trim() != "PublicKeyToken=09af7300eec23701"
                                                )
                                            {
                                                AddRow(table, project, EditorMode.Error,
                                                    "Invalid link to JallaRel." + ProductSuffix + "." + ConnectionPrefix
                                                    + "Connection in licenses.licx file.",
                                                    ValidationState.FixLicense, FullPath, licenseItem);
                                                error = true;
                                            }
                                        }
                                        // Callers pass isLibrary as "no product reference". In
                                        // that case the short assembly-only form (two fields or
                                        // fewer) is an error.
                                        if (isLibrary && splitted.Length <= 2)
                                        {
                                            AddRow(table, project, EditorMode.Error,
                                                "Project does not have a reference to JallaRel." + ProductSuffix +
                                                ". It is recommended to write a complete link to JallaRel." + ProductSuffix + "." + ConnectionPrefix + "Connection in the licenses.licx file.",
                                                ValidationState.FixLicense, FullPath, licenseItem);
                                            error = true;
                                        }
                                    }

                                    // Leading and trailing spaces are tested on the raw line;
                                    // empty lines were skipped above, so indexing the last
                                    // character is in range.
                                    if ((line.Length >= 1 && line[0] == ' ') || line[line.Length - 1] == ' ')
                                    {
                                        AddRow(table, project, EditorMode.Error,
                                            "Link to JallaRel." + ProductSuffix + "." + ConnectionPrefix
                                            + "Connection must have no leading and trailing spaces in the licenses.licx file.",
                                            ValidationState.FixLicense, FullPath, licenseItem);
                                        error = true;
                                    }
                                }
                            }
                        }

                        line = reader.ReadLine();
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
                // A file that reads without any matching line counts as absent, even if a
                // build-action row was added.
                if (!found)
                    return -1;
            }
            catch (Exception exception)
            {
                // Missing files and read or save failures become an error row carrying the
                // exception message, and the result 1.
                AddRow(table, project, EditorMode.Error, exception.Message);
                error = true;
            }
            if (!error) return 0;
            return 1;
        }

        /// <summary>
        /// After the licx checks, the compiled output is inspected only when the project references
        /// the product assembly.
        /// </summary>
        private void CheckLibraryProject(DataTable table, Project project, VSLangProj.Reference reference, ProjectItem[] licenseItem, bool isLibrary)
        {
            this.CheckLibraryLicenses(table, project, reference, licenseItem, isLibrary);
            if (reference != null)
                this.CheckCompiledLibrary(table, project);
        }

        private void CheckExecutableProject(DataTable table, Project project, VSLangProj.Reference reference, ProjectItem[] licenseItem)
        {
            // Check project items -->
            int lasterror = GetLicensesStatus(table, project, reference, reference == null, licenseItem);
            int licselicxcompilier = GetLicensesLicXCompilerStatus(table, project);

            // With neither a licx entry nor a resource, the only question is whether the product
            // is referenced. If it is, an error with a FixLicense action is added, and the
            // compiled output is not examined.
            if (lasterror == -1 && licselicxcompilier == -1)
            {
                if (reference == null)
                {
                    AddRow(table, project, EditorMode.Info, "License is not needed. Application does not have a reference to JallaRel." + ProductSuffix + ".");
                }
                else
                {
                    AddRow(table, project, EditorMode.Error, "The executable has a reference to JallaRel." + ProductSuffix + ". It must have license information inside.", ValidationState.FixLicense, null, null);
                }
                return;
            }
            else
            {
                if (lasterror == 0)
                {
                    AddRow(table, project, EditorMode.Info, "The project has correct licenses.licx file.");
                }
                if (licselicxcompilier == 0)
                {
                    AddRow(table, project, EditorMode.Info, "The project has correct license resource.");
                }

            }

            // When any license source exists, the built executable is also checked.
            if (lasterror != -1 || licselicxcompilier != -1)
                this.CheckCompiledExecutable(table, project);
        }

        private void CheckCompiledExecutable(DataTable table, Project project)
        {
            // A relative OutputPath of the active configuration is combined with the project's
            // FullPath property. For example, FullPath "src\App\", OutputPath "bin\Debug\" and
            // output "App.exe" give "src\App\bin\Debug\App.exe".
            string outputFileName = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "OutputFileName") as string;
            string outputPath = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.ConfigurationManager.ActiveConfiguration.Properties, "OutputPath") as string;
            string output;
            if (Path.IsPathRooted(outputPath))
            {
                output = Path.Combine(outputPath, outputFileName);
            }
            else
            {
                output = Path.Combine(JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "FullPath") as string, Path.Combine(outputPath, outputFileName));
            }

            string filewithoutext = Path.GetFileNameWithoutExtension(outputFileName);

            // A missing build output is only a warning, since the project may not have been built
            // yet.
            if (!System.IO.File.Exists(output))
            {
                AddRow(table, project, EditorMode.Warning, "Cannot check license information in the compiled module, file does not exist: " + output);
                return;
            }

            // A null stream means ReadLicenseResource has already added the reason as a row.
            Stream stream = this.ReadLicenseResource(table, project, output);
            if (stream == null)
                return;

            string ResourceName;
            string errorarg = null;

            // The same scan-then-validate sequence as the resource check. Codes 2 and 3 get fixed
            // texts, and other nonzero codes are turned into text by GetErrorMessage.
            int result = JallaRel.Common.LicenseModuleScanner.GetInstance().ReadLicense(stream, outputFileName.ToUpper(CultureInfo.InvariantCulture), this.LicensedType.AssemblyQualifiedName, out ResourceName);
            if (result == 0)
            {
                result = JallaRel.Common.LicenseManager.GetInstance().ValidateLicense(ResourceName, filewithoutext, true, out errorarg);
            }
            if (result != 0)
            {
                string description;
                switch (result)
                {
                    case 2:
                        description = "License is not valid in " + output + " file.";
                        break;
                    case 3:
                        description = "License is expired in " + output + " file.";
                        break;
                    default:
                        description = JallaRel.Common.LicenseManager.GetInstance().GetErrorMessage(result, errorarg);
                        break;
                }
                AddRow(table, project, EditorMode.Error, "Error in the compiled module: " + description);
            }
            else
            {
                AddRow(table, project, EditorMode.Info, "The compiled module has correct license information.");
            }
            return;
        }
        /// <summary>
        /// Same output-path resolution, missing-file warning and scan-then-validate sequence as
        /// CheckCompiledExecutable. Here the scanner's out value, named errorstr, is what
        /// ValidateLicense receives.
        /// </summary>
        private void CheckCompiledLibrary(DataTable table, Project project)
        {
            string outputFileName = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "OutputFileName") as string;
            string outputPath = JallaRel.Common.Design.DteUtils.GetPropertyValue(project.ConfigurationManager.ActiveConfiguration.Properties, "OutputPath") as string;
            string output;
            if (Path.IsPathRooted(outputPath))
            {
                output = Path.Combine(outputPath, outputFileName);
            }
            else
            {
                output = Path.Combine(JallaRel.Common.Design.DteUtils.GetPropertyValue(project.Properties, "FullPath") as string, Path.Combine(outputPath, outputFileName));
            }

            string filewithoutext = Path.GetFileNameWithoutExtension(outputFileName);

            if (!System.IO.File.Exists(output))
            {
                AddRow(table, project, EditorMode.Warning, "Cannot check license information in the compiled module, file does not exist: " + output);
                return;
            }

            Stream stream = this.ReadLicenseResource(table, project, output);
            if (stream == null)
                return;

            string errorstr;
            string errorarg = null;

            int result = JallaRel.Common.LicenseModuleScanner.GetInstance().ReadLicense(stream, outputFileName.ToUpper(CultureInfo.InvariantCulture), this.LicensedType.AssemblyQualifiedName, out errorstr);
            if (result == 0)
            {
                result = JallaRel.Common.LicenseManager.GetInstance().ValidateLicense(errorstr, filewithoutext, true, out errorarg);
            }
            if (result != 0)
            {
                string description;
                switch (result)
                {
                    case 2:
                        description = "License is not valid in " + output + " file.";
                        break;
                    case 3:
                        description = "License is expired in " + output + " file.";
                        break;
                    default:
                        description = JallaRel.Common.LicenseManager.GetInstance().GetErrorMessage(result, errorarg);
                        break;
                }
                AddRow(table, project, EditorMode.Error, "Error in the compiled module: " + description);
            }
            else
            {
                AddRow(table, project, EditorMode.Info, "The compiled module has correct license information.");
            }
            return;
        }

        private void CheckWebProject(DataTable table, Project project, VSLangProj.Reference reference, ProjectItem[] licenseItem)
        {
            // Check project items -->
            int lasterror = GetLicensesStatus(table, project, reference, false, licenseItem);
            if (lasterror == -1)
            {
                AddRow(table, project, EditorMode.Warning, "The web project does not have JallaRel license.", ValidationState.FixLicense, null, null);
            }
            else if (lasterror == 0)
            {
                AddRow(table, project, EditorMode.Info, "The project has correct licenses.licx file.");
            }

            // Find bin directory -->
            ProjectItem bin = null;

            // Looks only at top-level items for one named "bin", case-insensitively; DTE item
            // collections are 1-based.
            int cnt = project.ProjectItems.Count;
            for (int skipCount = 1; skipCount <= cnt; skipCount++)
            {
                ProjectItem projectItem = project.ProjectItems.Item(skipCount);
                if (projectItem.Name.ToLower(CultureInfo.InvariantCulture) == "bin")
                {
                    bin = projectItem;
                    break;
                }
            }

            ProjectItem[] licensesBinItem = null;
            if (bin != null)
            {
                licensesBinItem = JallaRel.Common.Design.DteUtils.FindProjectItems(bin, "App_Licenses.dll");
            }
            if (licensesBinItem != null && licensesBinItem.Length > 1)
                AddRow(table, project, EditorMode.Warning, "The project has " + licensesBinItem.Length.ToString() + " App_Licenses.dll files.");

            // Without a bin folder or without App_Licenses.dll in it, the project gets a warning
            // and the compiled check ends.
            if (licensesBinItem == null)
            {
                AddRow(table, project, EditorMode.Warning, "The web project does not have App_Licenses.dll file. Please compile this file.");
                return;
            }

            for (int skipCount = 0; skipCount < licensesBinItem.Length; skipCount++)
            {
                ProjectItem projectItem = licensesBinItem[skipCount];
                string filename = JallaRel.Common.Design.DteUtils.GetPropertyValue(projectItem.Properties, "FullPath") as string;
                Stream stream = this.ReadLicenseResource(table, project, filename);
                if (stream == null)
                    continue;

                string errorstr;
                string errorarg = null;
                // Each App_Licenses.dll is scanned and validated under fixed names instead of the
                // project's output name. A result of 1 here means the file holds no product
                // license data.
                int result = JallaRel.Common.LicenseModuleScanner.GetInstance().ReadLicense(stream, "APP_LICENSES.DLL", this.LicensedType.AssemblyQualifiedName, out errorstr);
                if (result == 0)
                {
                    result = JallaRel.Common.LicenseManager.GetInstance().ValidateLicense(errorstr, "App_Licenses", true, out errorarg);
                }
                if (result != 0)
                {
                    string description;
                    switch (result)
                    {
                        case 1:
                            description = ProductName + "App_Licenses.dll file has no information about " + ProductName + ".";
                            break;
                        case 2:
                            description = "License is not valid in App_Licenses.dll file.";
                            break;
                        case 3:
                            description = "License is expired in App_Licenses.dll file.";
                            break;
                        default:
                            description = JallaRel.Common.LicenseManager.GetInstance().GetErrorMessage(result, errorarg);
                            break;
                    }
                    AddRow(table, project, EditorMode.Error, description);
                }
                else
                {
                    AddRow(table, project, EditorMode.Info, "The project has correct license in App_Licenses.dll file.");
                }
            }
        }

        /// <summary>
        /// Checks only the embedded .licenses resource: -1 gives an info or an error row depending
        /// on the product reference, 0 gives an info row, and 1 leaves the error rows already
        /// added.
        /// </summary>
        private void CheckModuleLicenses(DataTable table, Project project, VSLangProj.Reference reference, ProjectItem[] licenseItem)
        {
            // Check project items -->
            int lasterror = GetLicensesLicXCompilerStatus(table, project);

            if (lasterror == -1)
            {
                if (reference == null)
                {
                    AddRow(table, project, EditorMode.Info, "License is not needed. The module does not have a reference to JallaRel." + ProductSuffix + ".");
                }
                else
                {
                    AddRow(table, project, EditorMode.Error, "The module has a reference to JallaRel." + ProductSuffix + ". It must have license information inside. Recompile the project.");
                }
            }
            else if (lasterror == 0)
            {
                AddRow(table, project, EditorMode.Info, "The project has correct license resource.");
            }
        }

        /// <summary>
        /// The DTE must be stored before filling. If filling throws, the message is shown, the
        /// exception is rethrown and the dialog never opens; otherwise the report is shown modally.
        /// </summary>
        public void Show(_DTE dte)
        {
            m_dte = dte;

            try
            {
                this.FillLicenseInformation();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, ProductName);
                throw;
            }
            ShowDialog();
        }

        private Stream ReadLicenseResource(DataTable table, Project project, string filename)
        {
            AssemblyLoader loader;
            // Loads the file through AssemblyLoader, which returns an AppDomain and a loader. The
            // finally block unloads that domain on every path out of the try; the returned stream
            // wraps the byte array obtained before the unload.
            AppDomain appDomain = AssemblyLoader.LoadAssembly(filename, out loader);
            try
            {
                try
                {
                    string assemblyFileName = loader.AssemblyFileName;
                    string fileWithoutExt = Path.GetFileNameWithoutExtension(assemblyFileName);
                    string ext = Path.GetExtension(assemblyFileName).ToUpper(CultureInfo.InvariantCulture);
                    string ResourceName1;
                    byte[] licInfo;
                    // For .exe and .dll files the resource is named after the file plus
                    // ".licenses". For any other extension, "<name>.exe.licenses" and then
                    // "<name>.dll.licenses" are tried. For example, "App.tmp" tries
                    // "App.exe.licenses" first.
                    if (ext == ".EXE" || ext == ".DLL")
                    {
                        ResourceName1 = assemblyFileName + ".licenses";
                        licInfo = loader.GetAssemblyLicenseResource(ResourceName1);
                    }
                    else
                    {
                        assemblyFileName = fileWithoutExt + ".exe";
                        ResourceName1 = assemblyFileName + ".licenses";
                        licInfo = loader.GetAssemblyLicenseResource(ResourceName1);
                        if (licInfo == null)
                        {
                            assemblyFileName = fileWithoutExt + ".dll";
                            ResourceName1 = assemblyFileName + ".licenses";
                            licInfo = loader.GetAssemblyLicenseResource(ResourceName1);
                        }
                    }
                    // A module with no such resource gets a warning row, and null tells callers to
                    // stop checking it.
                    if (licInfo == null)
                    {
                        AddRow(table, project, EditorMode.Warning, "The compilled module does not have license information.");
                        return null;
                    }
                    return new System.IO.MemoryStream(licInfo);
                }
                catch (Exception exception)
                {
                    // Exceptions from the loader become an error row, and the method falls through
                    // to return null.
                    AddRow(table, project, EditorMode.Error, exception.Message);
                }
            }
            finally
            {
                AppDomain.Unload(appDomain);
            }
            return null;
        }

        /// <summary>
        /// License scans identify the licensed type through this property, which simply returns
        /// HostType.
        /// </summary>
        private Type LicensedType
        {
            get { return this.HostType; }
        }

        private void LicenseInformationDialog_Load(object sender, EventArgs e)
        {
        }

        private void LicenseInformationDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 opens the same help topic as the Help button.
            if (e.KeyCode == Keys.F1)
            {
                this.btnHelp_Click(null, null);
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Help needs a non-empty HelpUrl and a DTE. A "Help" object that is missing or of
            // another type silently does nothing.
            if (this.HelpUrl != null && this.HelpUrl != string.Empty && m_dte != null)
            {
                Microsoft.VisualStudio.VSHelp.Help help = m_dte.GetObject("Help") as Microsoft.VisualStudio.VSHelp.Help;
                if (help != null)
                {
                    help.DisplayTopicFromURL(this.HelpUrl);
                }
            }
        }
    }
}
