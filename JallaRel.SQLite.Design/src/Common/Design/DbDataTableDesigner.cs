/*
 * Design-time support for DbDataTable components in a Windows Forms designer: it contributes verbs
 * and a smart-tag panel to configure the table, preview its data and build its columns from
 * database metadata. When the table's connection or select command is not set yet but a saved link
 * to it exists, HookComponentAdded subscribes a handler to GlobalComponentsCache.ComponentAdded.
 * That handler assigns the matching component when it appears, re-activates the table and
 * unsubscribes once this succeeds. Column generation runs TryCreateColumns, which calls the
 * table's own CreateColumns by reflection, sites each new column in the designer container and
 * trims the table mapping to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

using System.Windows.Forms;

using System.Data;
using System.Data.Common;

namespace JallaRel.Common.Design
{
    using INameCreationService = System.ComponentModel.Design.Serialization.INameCreationService;

    /// <summary>
    /// Abstract base designer; derived designers supply the provider-specific configuration form
    /// and command object.
    /// </summary>
    internal abstract class DbDataTableDesigner : CRComponentDesigner
    {
        #region Fields
        /// <summary>
        /// Caption of the configure verb, added in CreateVerbs.
        /// </summary>
        const string CONFIG_TEXT = "Configure Data Table...";
        const string DATA_TEXT = "Preview Data...";

        /// <summary>
        /// One delegate instance, created in Initialize, so that the later unsubscriptions remove
        /// exactly the delegate HookComponentAdded added.
        /// </summary>
        ComponentAddedEventHandler _componentAdded;

        #endregion

        #region Abstract methods

        /// <summary>
        /// Called by OnConfigureDataTable with the designed table and the designer host; the
        /// returned form is shown modally and disposed by the caller.
        /// </summary>
        protected abstract Form CreateConfigurationForm(DbDataTable proxy, IDesignerHost host);
        protected abstract IDbCommand CreateCommand();

        #endregion

        #region Overridden methods

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // The delegate only exists after Initialize, so HookComponentAdded relies on
            // Initialize having run first.
            _componentAdded = new ComponentAddedEventHandler(GlobalComponentsCache_ComponentAdded);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Detaches the handler in case the table was disposed while a link was still pending.
            GlobalComponentsCache.ComponentAdded -= _componentAdded;
        }

        /// <summary>
        /// Defines table's column and dependent components
        /// </summary>
        /// <param name="associatedComponents"></param>
        /// <param name="dataTable"></param>
        public static void CollectAssociatedComponents(ArrayList associatedComponents, DataTable dataTable)
        {
            // The table must be sited, because its Container supplies the component set every
            // candidate is checked against.
            IContainer container = dataTable.Container;
            foreach (DataColumn column in dataTable.Columns)
            {
                if (DesignTimeHelper.IsOnSameContainer(container.Components, column))
                {
                    associatedComponents.Add(column);
                }
            }
            DbDataTable tableBase = dataTable as DbDataTable;
            if (tableBase == null)
            {
                return;
            }

            DbCommandBase command;
            command = tableBase.SelectCommand as DbCommandBase;
            // Only commands hidden at design time (DesignTimeVisible false) and sitting in the
            // same container count as owned by the table; visible commands are treated as
            // independent components. The same test repeats for the other three commands.
            if ((command != null) && !command.DesignTimeVisible && DesignTimeHelper.IsOnSameContainer(container.Components, command))
            {
                associatedComponents.Add(command);
            }
            command = tableBase.InsertCommand as DbCommandBase;
            if ((command != null) && !command.DesignTimeVisible && DesignTimeHelper.IsOnSameContainer(container.Components, command))
            {
                associatedComponents.Add(command);
            }
            command = tableBase.UpdateCommand as DbCommandBase;
            if ((command != null) && !command.DesignTimeVisible && DesignTimeHelper.IsOnSameContainer(container.Components, command))
            {
                associatedComponents.Add(command);
            }
            command = tableBase.DeleteCommand as DbCommandBase;
            if ((command != null) && !command.DesignTimeVisible && DesignTimeHelper.IsOnSameContainer(container.Components, command))
            {
                associatedComponents.Add(command);
            }
        }

        public override ICollection AssociatedComponents
        {
            get
            {
                // Returns the collected list only when it has at least one entry; otherwise it
                // falls back to the base designer's set.
                DbDataTable tb = base.Component as DbDataTable;
                if (tb != null)
                {
                    ArrayList associatedComponents = new ArrayList();
                    CollectAssociatedComponents(associatedComponents, tb);
                    if (associatedComponents.Count > 0)
                    {
                        return associatedComponents;
                    }
                }
                return base.AssociatedComponents;
            }
        }
        #endregion

        /// <summary>
        /// Despite the name, it returns ShouldSerializeValue for the named property, i.e. whether
        /// the designer would persist a value for it. The property must exist on the component,
        /// because the descriptor lookup is used without a null check.
        /// </summary>
        bool HasNotSerializedValue(IComponent component, string propertyName)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(component);
            PropertyDescriptor property = properties[propertyName];
            return property.ShouldSerializeValue(component);
        }

        /// <summary>
        /// Scores how well the table can reach a connection and a select command. For each, 1 means
        /// it is set, 0 means it is null but has a value to serialize, and -1 means neither. The
        /// connection is searched on the table, then its SelectCommand, then a DbDataSet owner. The
        /// result is the lower of the two scores. Example: Connection is set (1) and SelectCommand
        /// is null with nothing to serialize (-1), so the result is -1.
        /// </summary>
        public int GetConnectionSourceRank(DbDataTable tb)
        {
            int rankConn; // Connection
            int rankSelect; // SelectCommand

            rankConn = -1; rankSelect = -1;

            if (rankConn == -1) {
                if (tb.Connection != null)
                    rankConn = 1;
                else
                    if (HasNotSerializedValue(tb, "Connection"))
                        rankConn = 0;
            }
            if (rankSelect == -1) {
                if (tb.SelectCommand != null)
                    rankSelect = 1;
                else
                    if (HasNotSerializedValue(tb, "SelectCommand"))
                        rankSelect = 0;
            }

            // Falls back to the select command's connection only when the table itself gave no
            // connection score.
            if ((rankConn == -1) && (tb.SelectCommand != null)) {
                if (tb.SelectCommand.Connection != null)
                    rankConn = 1;
                else
                    if (HasNotSerializedValue(tb.SelectCommand, "Connection"))
                        rankConn = 0;
            }

            // Last fallback: a DbDataSet that owns the table.
            if ((rankConn == -1) && (tb.DataSet is DbDataSet))
            {
                if ((tb.DataSet as DbDataSet).Connection != null)
                    rankConn = 1;
                else
                    if (HasNotSerializedValue(tb.DataSet, "Connection"))
                        rankConn = 0;
            }

            return rankConn < rankSelect ? rankConn : rankSelect;
        }

        /// <summary>
        /// Decides whether to wait for components to be added. Each flag is cleared only when its
        /// property is null and ComponentReferences holds no link for it. The subscription is made
        /// unless both flags end up false, so a table whose connection is already set still
        /// subscribes.
        /// </summary>
        public void HookComponentAdded(DbDataTable tb)
        {
            bool requireResolve;
            bool requireSelect;

            requireResolve = true;
            requireSelect = true;

            if (requireResolve && (tb.Connection == null))
                requireResolve = ComponentReferences.SingletonInstance.GetLink(
                    tb, tb.GetType().GetProperty("Connection", 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) != null;
            if (requireSelect && (tb.SelectCommand == null))
                requireSelect = ComponentReferences.SingletonInstance.GetLink(
                    tb, tb.GetType().GetProperty("SelectCommand", 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) != null;

            // The connection fallbacks are checked only while requireResolve is still true.
            if (requireResolve && (tb.SelectCommand != null) && (tb.SelectCommand.Connection == null))
                requireResolve = ComponentReferences.SingletonInstance.GetLink(
                    tb.SelectCommand, tb.GetType().GetProperty("Connection", 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) != null;

            if (requireResolve && (tb.DataSet is DbDataSet) &&
                ((tb.DataSet as DbDataSet).Connection == null))
                requireResolve = ComponentReferences.SingletonInstance.GetLink(
                    tb.DataSet, tb.GetType().GetProperty("Connection", 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) != null;

            if (requireResolve || requireSelect)
                GlobalComponentsCache.ComponentAdded += _componentAdded;
        }

        /// <summary>
        /// Runs for every component added to GlobalComponentsCache. The sender's key is compared
        /// with the ParentKey of each recorded link in a fixed order: table connection, select
        /// command, the select command's connection, then the DbDataSet's connection. Only the
        /// first match is applied.
        /// </summary>
        void GlobalComponentsCache_ComponentAdded(IComponent sender)
        {
            DbDataTable tb;
            string parentKey;
            bool resolved;

            tb = (DbDataTable)this.Component;
            parentKey = GlobalComponentsCache.GetKeyString(sender);
            resolved = false;
            Link link;

            link = ComponentReferences.SingletonInstance.GetLink(
                tb, tb.GetType().GetProperty("Connection", 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            if ((link != null) && (link.ParentKey == parentKey))
            {
                // An "as" cast, so a sender of the wrong type assigns null rather than throwing.
                tb.Connection = sender as DbConnection;
                resolved = true;
            }

            if (!resolved) {
                link = ComponentReferences.SingletonInstance.GetLink(
                    tb, tb.GetType().GetProperty("SelectCommand", 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                if ((link != null) && (link.ParentKey == parentKey))
                {
                    tb.SelectCommand = sender as DbCommand;
                    resolved = true;
                }
            }

            if (!resolved) {
                if (tb.SelectCommand != null)
                {
                    link = ComponentReferences.SingletonInstance.GetLink(
                        tb.SelectCommand, tb.GetType().GetProperty("Connection", 
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                    if ((link != null) && (link.ParentKey == parentKey))
                    {
                        tb.SelectCommand.Connection = sender as DbConnection;
                        resolved = true;
                    }
                }
            }

            if (!resolved) {
                if (tb.DataSet is DbDataSet)
                {
                    link = ComponentReferences.SingletonInstance.GetLink(
                        tb.DataSet, tb.GetType().GetProperty("Connection", 
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                    if ((link != null) && (link.ParentKey == parentKey))
                    {
                        (tb.DataSet as DbDataSet).Connection = sender as DbConnection;
                        resolved = true;
                    }
                }
            }

            // After an assignment the table is re-initialised with Active reset to true. The
            // handler is unsubscribed only when EndInit succeeds. On failure a warning is shown
            // and the subscription stays, so a later added component can retry.
            if (resolved)
            {
                tb.Active = false;
                tb.BeginInit();
                tb.Active = true;
                try {
                    tb.EndInit();
                    GlobalComponentsCache.ComponentAdded -= _componentAdded;
                }
                catch (Exception ex) {
                    System.Windows.Forms.MessageBox.Show(
                        ex.GetType().ToString() + " occurred in component '" +
                        GlobalComponentsCache.GetKeyString(tb) + "': " + "\n" + ex.Message + ".", "Warning", 
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Verbs are offered only for tables visible at design time; hidden tables get none.
        /// </summary>
        protected override void CreateVerbs(DesignerVerbCollection verbs)
        {
            if (((DbDataTable)Component).DesignTimeVisible)
            {
                verbs.Add(new DesignerVerb(CONFIG_TEXT, new EventHandler(OnConfigureDataTable)));
                verbs.Add(new DesignerVerb(DATA_TEXT, new EventHandler(OnPreviewDataTable)));
                verbs.Add(new DesignerVerb("Create columns", new EventHandler(OnCreateColumns)));
            }
        }

        void OnConfigureDataTable(object sender, EventArgs e)
        {
            Form fm;

            // The designer host is passed so the form can reach other designer services;
            // ComponentChanged is raised only when the dialog returns OK.
            fm = CreateConfigurationForm((DbDataTable)Component, (IDesignerHost)GetService(typeof(IDesignerHost)));
            if (fm.ShowDialog() == DialogResult.OK)
                ComponentChanged();
            fm.Dispose();
        }

        void OnPreviewDataTable(object sender, EventArgs e)
        {
            DbDataTable dt;
            DataPreviewForm frm;

            // The preview runs on a clone of the designed table, which is disposed afterwards. The
            // cast requires Clone to yield a DbDataTable.
            dt = (DbDataTable)((DataTable)Component).Clone();
            frm = new DataPreviewForm(dt, this);
            if (frm.ShowDialog() == DialogResult.OK)
                ComponentChanged();
            frm.Dispose();
            dt.Dispose();
        }

        protected override void OnComponentRemoving(object sender, ComponentEventArgs ce)
        {
            DbDataTable tb;

            // Reacts only when the component being removed is this table. Its four commands are
            // then passed to DestroyInvisibleComponent.
            if (ce.Component == Component)
            {
                tb = (DbDataTable)Component;
                DestroyInvisibleComponent(tb.SelectCommand);
                DestroyInvisibleComponent(tb.InsertCommand);
                DestroyInvisibleComponent(tb.UpdateCommand);
                DestroyInvisibleComponent(tb.DeleteCommand);
            }
        }

        /// <summary>
        /// Appends an increasing number until the name is free in the container. Example: if
        /// "Orders_Id" and "Orders_Id1" are taken, the loop tries suffix 1, then 2, and returns
        /// "Orders_Id2".
        /// </summary>
        private static string NewDataColumnName(ComponentCollection components, string hint)
        {
            int suffix;
            string name;

            suffix = 0;
            name = hint;
            while (components[name] != null)
            {
                suffix++;
                name = hint + suffix;
            }
            return name;
        }

        /// <summary>
        /// Sites every column that has no site yet under a name built as
        /// "&lt;TableName&gt;_&lt;ColumnName&gt;". Nothing happens when the table itself is not
        /// sited.
        /// </summary>
        void GenerateColumnNames()
        {
            DbDataTable tb;
            IContainer cont;
            string hint;
            
            tb = Component as DbDataTable;

            if (tb.Site != null)
            {
                cont = tb.Site.Container;
                foreach (DataColumn c in tb.Columns)
                {
                    if (c.Site == null)
                    {
                        hint = tb.TableName + "_" + c.ColumnName;
                        cont.Add(c, NewDataColumnName(cont.Components, hint));
                    }
                }
            }
        }

        protected override void OnComponentChanged(object sender, ComponentChangedEventArgs ce)
        {
            DbDataTable tb;

            tb = Component as DbDataTable;

            // Triggers when this table's Columns member changes, or when any DataColumn changes
            // whose table has the same TableName. The second case matches by name, not by table
            // instance.
            if (((ce.Component == this.Component) && (ce.Member != null) && (ce.Member.Name == "Columns")) ||
                ((ce.Component is DataColumn) && (((DataColumn)ce.Component).Table != null) &&
                (((DataColumn)ce.Component).Table.TableName == tb.TableName)))
            {
                // EndInit runs before naming so the column set is finalised before new columns are
                // sited.
                tb.EndInit();
                GenerateColumnNames();
            }
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The smart-tag list is added once, on first access, and only for
                // design-time-visible tables.
                if (((DbDataTable)Component).DesignTimeVisible)
                {
                    if (base.ActionLists.Count == 0)
                        base.ActionLists.Add(new TableActionList(this));
                }
                return base.ActionLists;
            }
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            // In a sandbox the Modifiers and GenerateMember entries are removed and the
            // design-time-only Name property is replaced by a copy that is hidden from the grid
            // and not serialized.
            if (DesignTimeHelper.IsInSandbox(Component))
            {
                properties.Remove("Modifiers");
                properties.Remove("GenerateMember");
                foreach (DictionaryEntry entry in properties)
                {
                    PropertyDescriptor property = (PropertyDescriptor)entry.Value;
                    if (property.Name.Equals("Name") && property.DesignTimeOnly)
                    {
                        properties[entry.Key] = TypeDescriptor.CreateProperty(property.ComponentType, property,
                            new BrowsableAttribute(false), DesignerSerializationVisibilityAttribute.Hidden);
                        // The loop stops right after the replacement, so enumeration does not
                        // continue over a dictionary it has just modified.
                        break;
                    }
                }
            }
        }

        protected override void PreFilterAttributes(IDictionary attributes)
        {
            PropertyDescriptor pd;
            DesignTimeVisibleAttribute attribute;

            base.PreFilterAttributes(attributes);
            // Copies the instance's current DesignTimeVisible value into a class-level attribute;
            // keying by TypeId replaces any existing DesignTimeVisibleAttribute.
            pd = TypeDescriptor.GetProperties(Component.GetType()).Find("DesignTimeVisible", false);
            if (pd != null)
            {
                attribute = new DesignTimeVisibleAttribute((bool)pd.GetValue(Component));
                attributes[attribute.TypeId] = attribute;
            }
        }

        /// <summary>
        /// Entry point for column regeneration, used by the verb and the smart-tag action.
        /// </summary>
        internal static void RecreateColumns(IDesignerHost host, DbDataTable tb)
        {
            IComponentChangeService changeSvc;
            PropertyDescriptor propDesc;

            if (tb == null)
                return;

            try
            {
                // Asks for confirmation only when columns already exist; answering No leaves
                // everything untouched.
                if ((tb.Columns.Count > 0) && (MessageBox.Show(String.Format("Press Yes to delete existing columns and create new ones."), 
                    tb.GetType().Name + " Editor", MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Question) == DialogResult.No))
                    return;
                
                foreach (DataColumn c in tb.Columns)
                {
                    // Unsites the existing columns from the designer container; any clearing of
                    // the Columns collection itself happens inside TryCreateColumns.
                    host.Container.Remove(c);
                }

                if (TryCreateColumns(host, tb))
                {
                    changeSvc = (tb.Site == null) ? null :
                        tb.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

                    if (changeSvc != null)
                    {
                        propDesc = TypeDescriptor.GetProperties(tb).Find("Columns", false);
                        // Announces a change to the Columns member, which is the member name
                        // OnComponentChanged tests for.
                        changeSvc.OnComponentChanged(tb, propDesc, null, tb.Columns);
                    }
                }
                else
                {
                    // TryCreateColumns returned false: no table, no connection or no select
                    // command.
                    MessageBox.Show(String.Format("Cannot create columns: table is not configured."), 
                        tb.GetType().Name + " Editor", 
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // CreateColumns is invoked by reflection, so its exceptions arrive wrapped in
                // TargetInvocationException. The inner exception is shown so the user sees the
                // real message.
                System.Reflection.TargetInvocationException tie = ex as System.Reflection.TargetInvocationException;
                if (tie != null)
                    ex = tie.InnerException;
                MessageBox.Show(ex.Message, tb.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void OnCreateColumns(object sender, EventArgs e)
        {
            RecreateColumns((IDesignerHost)GetService(typeof(IDesignerHost)), 
                Component as DbDataTable);
        }

        /// <summary>
        /// Brings the table mapping in line with the table and its columns
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        static bool UpdateTableMapping(DbDataTable tb)
        {
            DataColumnMappingCollection colsMaps;
            int colsMapsCount;

            // Both the source table and the DataSet table names of the mapping are reset to the
            // current TableName.
            if (tb.TableMapping.SourceTable != tb.TableName) {
                tb.TableMapping.SourceTable = tb.TableMapping.DataSetTable = tb.TableName;
            }

            colsMaps = tb.TableMapping.ColumnMappings;
            colsMapsCount = colsMaps.Count;
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet. Example: mappings A, B, C with columns A and C: i=2 keeps C, i=1 removes B, and
            // i=0 keeps A.
            for (int i = colsMapsCount - 1; i >= 0; i--) {
                DataColumnMapping colMap = colsMaps[i];
                if (tb.Columns.IndexOf(colMap.DataSetColumn) < 0) {
                    colsMaps.RemoveAt(i);
                }
            }

            // Always returns true; callers ignore the result.
            return true;
        }

        /// <summary>
        /// Constructs the column set of a table from the MetaData provided from
        /// the DataBase.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="tb"></param>
        /// <returns></returns>
        public static bool TryCreateColumns(IDesignerHost host, DbDataTable tb)
        {
            DbConnection conn;

            if (tb == null)
                return false;

            // Both a connection, from the table or its select command, and a select command are
            // required; otherwise nothing is changed and false is returned.
            conn = GetConnection(tb);
            if (conn == null || tb.SelectCommand == null)
            {
                return false;
            }

            // Remembers whether the table was live, turns it off while the schema is rebuilt, and
            // restores it at the end.
            bool immediateFill = tb.Active;
            tb.Active = false;

            // The primary key, constraints and columns are cleared only when the table's
            // grandparent type is not DbDataTable. For tables two levels below DbDataTable the
            // existing schema is left to CreateColumns.
            if (tb.GetType().BaseType.BaseType != typeof(DbDataTable))
            {
                tb.PrimaryKey = null;
                tb.Constraints.Clear();
                tb.Columns.Clear();
            }

            // Looks up a non-public instance method named CreateColumns on the runtime type. If
            // none exists, no columns are added by this step.
            MethodInfo method = tb.GetType().GetMethod("CreateColumns", BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null)
            {
                method.Invoke(tb, null);
            }


            if (host != null)
            {
                foreach (DataColumn column in tb.Columns)
                {
                    // Requires the table to be sited, since its site name prefixes each column
                    // name. CreateObjectName with a valid identifier keeps names unique within the
                    // host.
                    host.Container.Add(column, DesignTimeHelper.CreateObjectName(host,
                        DesignTimeHelper.MakeValidIdentifier(tb.Site.Name + "_" + column.ColumnName), true));
                }
            }

            // Drops column mappings left over for columns that no longer exist.
            UpdateTableMapping(tb);

            if (immediateFill)
                tb.Active = true;
            
            return true;
        }

        /// <summary>
        /// Returns the connection object being used to load the meta-data.
        /// We look both for this.Connection and this.SelectCommand.Connection
        /// and if they are both non-null, we return this.Connection.
        /// </summary>
        /// <returns>
        /// The connection object being used to load the meta-data.
        /// </returns>
        static DbConnection GetConnection(DbDataTable tb)
        {
            // The table's own connection takes precedence; the select command's connection is used
            // only when the table has none.
            DbConnection conn = tb.Connection;
            if (conn == null && tb.SelectCommand != null)
                conn = tb.SelectCommand.Connection;

            return conn;
        }

        /// <summary>
        /// Smart-tag panel for the table. The property items bind by name to the Connection and
        /// Active properties below, and the method items bind by name to OnConfigure, OnPreviewData
        /// and OnCreateColumns.
        /// </summary>
        private class TableActionList : DbDesignerActionList, IServiceProvider
        {
            internal TableActionList(DbDataTableDesigner designer) : base(designer)
            {
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                items.Add(new DesignerActionPropertyItem(
                    "Connection", "Connection", "Behavior", "Connection used by the table"));
                items.Add(new DesignerActionPropertyItem(
                    "Active", "Active", "Live Data", "Design time live data"));
                items.Add(new DesignerActionMethodItem(this, 
                    "OnConfigure", "Configure Data Table...", "", "Configure DataTable", false));
                items.Add(new DesignerActionMethodItem(this,
                    "OnPreviewData", "Preview Data...", "", "Preview data", false));
                items.Add(new DesignerActionMethodItem(this,
                    "OnCreateColumns", "Create columns", "", "Configure DataTable", false));

                IdeFactory.CreateIde(this);

                return items;
            }

            public void OnConfigure()
            {
                try
                {
                    ((DbDataTableDesigner)designer).OnConfigureDataTable(null, null);
                    // Refreshes the smart-tag panel so it reflects any changes made in the
                    // configuration dialog.
                    DesignerActionUIService des = (DesignerActionUIService)GetService(typeof(DesignerActionUIService));
                    des.Refresh(Component);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Component == null ? String.Empty : Component.GetType().Name,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// Errors from the preview are reported in a message box instead of propagating into
            /// the designer.
            /// </summary>
            public void OnPreviewData()
            {
                try
                {
                    ((DbDataTableDesigner)designer).OnPreviewDataTable(null, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Component == null ? String.Empty : Component.GetType().Name,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// Runs the same confirm-and-regenerate path as the "Create columns" verb, with errors
            /// shown in a message box.
            /// </summary>
            public void OnCreateColumns()
            {
                try
                {
                    ((DbDataTableDesigner)designer).OnCreateColumns(null, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Component == null ? String.Empty : Component.GetType().Name,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// The editor type is resolved by name from another assembly at design time.
            /// </summary>
            [Editor("JallaRel.Common.Design.DbConnectionActionListEditor, JallaRel.Data.Design", 
                "System.Drawing.Design.UITypeEditor, System.Drawing")]
            public IDbConnection Connection
            {
                get
                {
                    return ((DbDataTable)Component).Connection;
                }
                set
                {
                    try
                    {
                        // Set through the property descriptor rather than directly, so the
                        // designer's component-change notifications fire for the assignment.
                        TypeDescriptor.GetProperties(Component)["Connection"].SetValue(Component, value);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Component == null ? String.Empty : Component.GetType().Name,
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            public bool Active
            {
                get
                {
                    return ((DbDataTable)Component).Active;
                }
                set
                {
                    try
                    {
                        // On failure the opposite value is written back to restore the prior
                        // state. Example: switching to true throws, so false is set again and the
                        // error is shown.
                        TypeDescriptor.GetProperties(Component)["Active"].SetValue(Component, value);
                    }
                    catch (Exception ex)
                    {
                        TypeDescriptor.GetProperties(Component)["Active"].SetValue(Component, !value);
                        MessageBox.Show(ex.Message, Component == null ? String.Empty : Component.GetType().Name,
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            /// <summary>
            /// Explicit implementation that forwards to the inherited GetService, exposing the list
            /// itself as a service provider.
            /// </summary>
            object IServiceProvider.GetService(Type serviceType)
            {
                return GetService(serviceType);
            }
        }
    }
}
