/*
 * Acts as the designer for DbDataSet components. Initialize hooks selection and host activation
 * events, and puts the dataset's connection, its tables and any table connection that differs from
 * the dataset's into the nested container so they can be managed from the tray. The tables'
 * CollectionChanged event keeps that container up to date. Selection, activation and the Edit verb
 * turn on an external editor through EnableDesignerServices, which calls a method found by
 * reflection. Deactivation, removal of the component and Dispose turn it off by calling the same
 * method with nulls.
 */
namespace JallaRel.Common.Design
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Data;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	#region DataSetDesigner
	public abstract class DbDataSetDesigner : CRComponentDesigner
	{
		/// <summary>
		/// Set once the editor has been enabled for the current selection and cleared by
		/// OnSelectionChanging. It stops OnSelectionChanged from enabling twice and lets
		/// OnComponentRemoved disable only after an enable.
		/// </summary>
		private bool serviceInitialized;
		/// <summary>
		/// Used in two ways: Component must strictly derive from it (IsSubclassOf is false for the
		/// type itself), and EnableDesignerServices creates an instance with Activator, so it needs
		/// a public parameterless constructor.
		/// </summary>
		protected abstract Type DataSetType { get; }

		/// <summary>
		/// Called by OnEditTable; only a DialogResult.OK from the returned form marks the table as
		/// changed.
		/// </summary>
		protected abstract Form CreateTableForm(DbDataTable table);

		protected abstract string ProviderPrefix { get; }

		protected DbDataSetDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);

			Utils.DesignMode = true;

			// Add events to some services
			ISelectionService selService = (ISelectionService) GetService(typeof(ISelectionService));
			if (selService != null)
			{
				selService.SelectionChanged += new EventHandler(this.OnSelectionChanged);
				selService.SelectionChanging += new EventHandler(this.OnSelectionChanging);
			}

			IDesignerHost host = (IDesignerHost) GetService(typeof(IDesignerHost));
			if (host != null)
			{
				host.Deactivated += new EventHandler(this.OnDesignerDeactivated);
				host.Activated += new EventHandler(this.OnDesignerActivated);
			}

			// Add child components to the nested container
			// so that they can be managed from the component
			// tray when the whole container is selected
			if (Component.GetType().IsSubclassOf(DataSetType))
			{
				DbDataSet dataset = (DbDataSet) Component;
				INestedContainer container;

				container = GetService(typeof(INestedContainer)) as INestedContainer;
				
				if (dataset.Connection != null)
				{
					// The property is looked up by name, so a connection type without
					// DesignTimeVisible is still added but not hidden.
					PropertyDescriptor prop = TypeDescriptor.GetProperties(dataset.Connection)["DesignTimeVisible"];
					if (prop != null)
						prop.SetValue(dataset.Connection, false);

					if (container != null)
						container.Add(dataset.Connection, "Connection");
				}

				if (container != null)
				{
					// Each table is added under its TableName. A table whose own connection
					// differs from the dataset's also adds that connection, named with a suffix:
					// table "Orders" gives "Orders_Connection".
					foreach (DbDataTable item in dataset.Tables)
					{
						item.DesignTimeVisible = false;
						container.Add(item, item.TableName);

                        if (item.Connection != null && dataset.Connection != item.Connection)
                        {
                            PropertyDescriptor prop = TypeDescriptor.GetProperties(item.Connection)["DesignTimeVisible"];
                            if (prop != null)
                                prop.SetValue(item.Connection, false);

                            container.Add(item.Connection, item.TableName + "_Connection");
                        }
					}

					// Only subscribed when a nested container exists; Dispose unsubscribes for any
					// DbDataSet, and removing a handler that was never added does nothing.
					dataset.Tables.CollectionChanged+=new CollectionChangeEventHandler(OnCollectionChanged);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Remove event handlers that where added when the component was
			// initialized. Since the designer keeps the services alive for a
			// while (performance reasons) we must remove the event handlers
			// so that the OnSelectionChanged event doesn't reload the grid
			if (disposing)
			{
				ISelectionService selService = (ISelectionService) GetService(typeof(ISelectionService));
				if (selService != null)
				{
					selService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
					selService.SelectionChanging -= new EventHandler(this.OnSelectionChanging);
				}
				IDesignerHost host = (IDesignerHost) GetService(typeof(IDesignerHost));
				if (host != null)
				{
					host.Deactivated -= new EventHandler(this.OnDesignerDeactivated);
					host.Activated -= new EventHandler(this.OnDesignerActivated);
				}
				if (Component is DbDataSet)
					((DbDataSet) Component).Tables.CollectionChanged -= new CollectionChangeEventHandler(OnCollectionChanged);
			}
			// Runs whether or not disposing is true, so the external editor is always told to
			// release this dataset.
			EnableDesignerServices(false, false);

			base.Dispose(disposing);
		}
		
		protected override void CreateVerbs(DesignerVerbCollection verbs)
		{
			base.CreateVerbs(verbs);

			// Edit is offered only for the edition matching
			// DataAdapterEditorFormBase.ExpressEdition; Preview Data is always offered.
			if (DesignTimeHelper.GetIDEEdition() == DataAdapterEditorFormBase.ExpressEdition)
				verbs.Add(new DesignerVerb("Edit...", new EventHandler(this.OnEditData)));

			verbs.Add(new DesignerVerb("Preview Data...", new EventHandler(this.OnPreviewData)));
		}

		public void OnPreviewData(object sender, EventArgs e)
		{
			try
			{
				// The preview dialog gets the result of Clone rather than the designed component
				// itself; any error is shown in a box titled with the component's type name.
				PreviewForm dlg = new PreviewForm(((DbDataSet) Component).Clone());
				dlg.ShowDialog();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Component.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void OnEditData(object sender, EventArgs e)
		{
			ISelectionService selService = (ISelectionService)GetService(typeof(ISelectionService));
			if (selService != null)
			{
				// Activate the host because the TableSelector control uses a
				// DesignerTransaction to select tables
				if (Component.Site != null)
					((IDesignerHost) Component.Site.Container).Activate();

				// Selecting first means the enable with selectAllColumns true below runs after any
				// enable that the selection events trigger. If the editor assembly is missing
				// (FileNotFoundException), the failure is silent and the flag is left unchanged.
				selService.SetSelectedComponents(new object[] {Component});
			}

			try
			{
				EnableDesignerServices(true, true);
				serviceInitialized = true;
			}
			catch(System.IO.FileNotFoundException)
			{
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, @"JallaRel DataSet Designer", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        public override ICollection AssociatedComponents
        {
            get
            {
				// Returns only tables that are also sited in the dataset's container, each
				// followed by what DbDataTableDesigner collects for it; with none, the base list
				// is used.
				DataSet ds = Component as DbDataSet;
				if (ds != null)
				{
					ArrayList components = new ArrayList();
					IContainer container = ds.Container;
					foreach (DataTable dt in ds.Tables)
					{
						if (DesignTimeHelper.ContainsReference(container.Components, dt))
						{
							components.Add(dt);
							DbDataTableDesigner.CollectAssociatedComponents(components, dt);
						}
					}

					if (components.Count > 0)
						return components;
				}

				return base.AssociatedComponents;
            }
        }

		protected void OnEditTable(object sender, EventArgs e)
		{
			// The editor callbacks pass the table itself as sender.
			Form dlg = CreateTableForm((DbDataTable) sender);

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				ccs.OnComponentChanged(sender, null, null, null);
		}

		protected void OnEditTableQuery(object sender, EventArgs e)
		{
			DbDataTable table = (DbDataTable) sender;

			// The clone borrows the dataset's connection only when it has none of its own and none
			// through SelectCommand, so a table that relies on the dataset's connection can still
			// be previewed.
			DbDataTable parameterlessTable = (DbDataTable) table.Clone();
			if (parameterlessTable.Connection == null && (parameterlessTable.SelectCommand == null || parameterlessTable.SelectCommand.Connection == null))
			{
				DbDataSet dataSet = table.DataSet as DbDataSet;
				if (dataSet != null)
					parameterlessTable.Connection = dataSet.Connection;
			}

			DataPreviewForm f = new DataPreviewForm(parameterlessTable, this);
			if (f.ShowDialog() == DialogResult.OK)
				ccs.OnComponentChanged(sender, null, null, null);
		}

		protected void OnRegisterTable(object sender, EventArgs e)
		{
			DbDataTable tbl = sender as DbDataTable;
			// Any sender that is not a DbDataTable is ignored.
			if (tbl != null)
				DbDataTableDesigner.RecreateColumns((IDesignerHost) GetService(typeof(IDesignerHost)), tbl);
		}

		protected override void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			try
			{
				// Disables only when this designer's own component is removed and the editor was
				// enabled.
				if (serviceInitialized && e.Component == Component)
					EnableDesignerServices(false, false);
			}
			catch(System.IO.FileNotFoundException)
			{
			}

			base.ComponentRemoved(sender, e);
		}

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            ISelectionService selService = GetService(typeof(ISelectionService)) as ISelectionService;
            object selected = selService == null ? null : selService.PrimarySelection;

            // The flag is set before the enable call, so it stays true even if enabling fails;
            // EnableDesignerServices reports its own errors.
            bool selectedTable = selected is DataTable && ((DataTable)selected).DataSet == Component;
            selectedTable &= this.serviceInitialized;

            if (selService != null)
            {
				try
				{
					if (selectedTable || selected == Component)
					{
						if (!this.serviceInitialized)
						{
							this.serviceInitialized = true;
							EnableDesignerServices(true, false);
						}
					}
				}
				catch(System.IO.FileNotFoundException)
				{
				}
            }
        }

        private void OnSelectionChanging(object sender, EventArgs e)
        {
            // Clearing here lets the following SelectionChanged enable the editor again.
            serviceInitialized = false;
        }

        private void OnDesignerActivated(object sender, EventArgs e)
        {
            ISelectionService ss = (ISelectionService) GetService(typeof(ISelectionService));
            if (ss != null)
            {
                // Re-enables only if the component is still selected; the flag is left as it is.
                if (ss.GetComponentSelected(Component))
                {
                    EnableDesignerServices(true, false);
                }
            }
        }

        private void OnDesignerDeactivated(object sender, EventArgs e)
        {
            EnableDesignerServices(false, false);
        }

		private void EnableDesignerServices(bool enable, bool selectAllColumns)
		{
			try
			{
				// A temporary dataset is created only to learn the concrete table type. Its icon
				// is the embedded resource named by the full type name plus ".bmp", so
				// "A.B.MyTable" loads "A.B.MyTable.bmp".
				DbDataSet ds = (DbDataSet) Activator.CreateInstance(DataSetType);
				Type type = ds.CreateDataTable().GetType();

				Image icon = new Bitmap(type.Assembly.GetManifestResourceStream(type + ".bmp"));

				// Both branches pass seven arguments in the same order. Disabling sends nulls but
				// still passes the icon and false.
				if (enable)
				{
					DataSetEditorInitMethod.Invoke(null, new object[] {
						(DbDataSet) Component,
						icon,
						(IUIService) GetService(typeof(IUIService)),
						new EventHandler(this.OnEditTable),
						new EventHandler(this.OnEditTableQuery),
						new EventHandler(this.OnRegisterTable),
						selectAllColumns});
				}
				else
				{
					DataSetEditorInitMethod.Invoke(null, new object[] {
						null,
						icon,
						null,
						null,
						null,
						null,
						false});
				}
			}
			catch(TypeLoadException)
			{
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Each access checks the IDE type, reads the registry, loads the assembly and finds the
		/// type and method again. Invoke is called with a null target, so InitializeEditor must be
		/// public and static.
		/// </summary>
		protected MethodInfo DataSetEditorInitMethod
		{
			get
			{
				if (DesignTimeHelper.GetIDEType() < ColumnKind.Computed)
					throw new System.TypeLoadException("IDE not supported.");
				 
				string asmPath;
				// The package key is chosen by IDE type: Identity maps to the 9.0 hive, any other
				// supported type to 8.0. The key is only read; a missing package shows up as a null
				// key or a null CodeBase.
				using (Microsoft.Win32.RegistryKey vsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format("SOFTWARE\\Microsoft\\VisualStudio\\{0}\\Packages", DesignTimeHelper.GetIDEType() == ColumnKind.Identity ? "9.0" : "8.0") + "\\{074D6159-E0E8-46d6-8ACE-E7D3152BF733}"))
				{					
					asmPath = vsKey == null ? null : (string) vsKey.GetValue("CodeBase", null);
				}

				if (asmPath == null)
					throw new System.TypeLoadException("Can't find assembly path in the registry.");

				Assembly asm = Assembly.LoadFrom(asmPath);

				if (asm == null)
					throw new System.TypeLoadException("Can't load assembly.");

				Type type = asm.GetType("JallaRel.Common.Vs.DataSetEditorHandler");
				if (type == null)
					throw new System.TypeLoadException("Can't load type from assembly.");
				
				MethodInfo method = type.GetMethod("InitializeEditor");
				if (method == null)
					throw new System.TypeLoadException("Can't find method.");

				return method;
			}
		}

		/// <summary>
		/// Added tables are sited under their TableName and removed ones taken out. Other actions
		/// are ignored, and unlike Initialize, added tables are not hidden and their connections
		/// are not added.
		/// </summary>
		private void OnCollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			if (this.Component.GetType().IsSubclassOf(DataSetType))
			{
				INestedContainer container = GetService(typeof(INestedContainer)) as INestedContainer;
				if (container != null)
				{
					if (e.Action == CollectionChangeAction.Add)
						container.Add(e.Element as IComponent, ((DataTable)e.Element).TableName);
					else if (e.Action == CollectionChangeAction.Remove)
						container.Remove(e.Element as IComponent);
				}
			}
		}
	}
	#endregion
}
