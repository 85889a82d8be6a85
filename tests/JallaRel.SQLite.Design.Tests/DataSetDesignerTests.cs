using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using JallaRel.Common.Design;
using JallaRel.SQLite.Tests;
using Xunit;

namespace JallaRel.SQLite.Design.Tests
{
	/// <summary>
	/// A typed data set: dept without a connection (it uses the data set's), emp with its own.
	/// </summary>
	public class DeptDataSet : SQLiteDataSet
	{
		/// <summary>
		/// A public parameterless constructor, so the type can be created by name.
		/// </summary>
		public DeptDataSet()
		{
		}

		public static DeptDataSet Create()
		{
			const string create = "CREATE TABLE dept (id INTEGER PRIMARY KEY, name TEXT)";
			DeptDataSet dataSet = new DeptDataSet();
			dataSet.Connection = TestConnections.OpenNew(create, "INSERT INTO dept VALUES (1, 'Sales')", "INSERT INTO dept VALUES (2, 'Research')");
			SQLiteDataTable dept = new SQLiteDataTable();
			dept.TableName = "dept";
			dept.SelectCommand = new SQLiteCommand("SELECT * FROM dept");
			SQLiteDataTable emp = new SQLiteDataTable();
			emp.TableName = "emp";
			// emp gets its own connection, to a second new database.
			emp.Connection = TestConnections.OpenNew(create);
			dataSet.Tables.Add(dept);
			dataSet.Tables.Add(emp);
			return dataSet;
		}
	}

	public class DataSetDesignerTests
	{
		/// <summary>
		/// A minimal context: no container and no services, only the edited instance.
		/// </summary>
		class Context : ITypeDescriptorContext
		{
			public object Instance { get; set; }
			public IContainer Container { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get; set; }
			public void OnComponentChanged() { }
			public bool OnComponentChanging() { return true; }
			public object GetService(Type serviceType) { return null; }
		}

		[Fact]
		public void NestsTablesAndConnectionsAndPreviewsTheRows()
		{
			using (Surface surface = new Surface())
			{
				DeptDataSet dataSet = surface.Add(DeptDataSet.Create(), "dataSet1");
				ComponentDesigner designer = (ComponentDesigner)surface.Host.GetDesigner(dataSet);
				Assert.IsType<SQLiteDataSetDesigner>(designer);
				INestedContainer nested = (INestedContainer)dataSet.Site.GetService(typeof(INestedContainer));
				Assert.Equal(new[] { "Connection", "dept", "emp", "emp_Connection" },
					nested.Components.Cast<IComponent>().Select(c => c.Site.Name).OrderBy(n => n));
				Assert.Same(dataSet.Tables["emp"], nested.Components["emp"]);
				Assert.False(((SQLiteDataTable)dataSet.Tables["dept"]).DesignTimeVisible);

				// -1 shows whether the preview form was ever shown.
				int rows = -1;
				Surface.AnswerModal<PreviewForm>(form =>
				{
					rows = ((System.Data.DataTable)form.grid.DataSource).Rows.Count;
					return DialogResult.Cancel;
				});
				designer.Verbs.Cast<DesignerVerb>().Single(v => v.Text == "Preview Data...").Invoke();
				Assert.Equal(2, rows);
				// The preview's two rows go to a separate table; the data set's own dept table
				// stays empty.
				Assert.Equal(0, dataSet.Tables["dept"].Rows.Count);
			}
		}

		[Fact]
		public void TablesEditorOpensTheDesignersEditing()
		{
			using (Surface surface = new Surface())
			{
				DeptDataSet dataSet = surface.Add(DeptDataSet.Create(), "dataSet1");
				ISelectionService selection = (ISelectionService)surface.GetService(typeof(ISelectionService));
				// The root is selected first, so the check below shows that the editor moved the
				// selection to the data set.
				selection.SetSelectedComponents(new object[] { surface.Host.RootComponent });
				DbDataSetTablesEditor editor = new DbDataSetTablesEditor();
				Context context = new Context { Instance = dataSet };
				// The editor hands back the same collection it was given.
				Assert.Same(dataSet.Tables, editor.EditValue(context, surface, dataSet.Tables));
				Assert.Same(dataSet, selection.PrimarySelection);
			}
		}

		class Project : IIdeProject
		{
			public string[] Paths = { typeof(DeptDataSet).Assembly.Location };
			public string[] GetReferencedAssembliesPaths() { return Paths; }
		}

		[Fact]
		public void TypedDataSetComboBoxKeepsItsChoiceWhileDisabledAndAfterAFailedScan()
		{
			Project project = new Project();
			string name = typeof(DeptDataSet).FullName;
			using (TypedDataSetComboBox box = new TypedDataSetComboBox(project, false, typeof(SQLiteDataSet)))
			{
				box.SetUntyped(true);
				box.SetSelectedTypeName(name);
				box.Enabled = false;
				box.SetDefaultText("(none)");
				// The choice survives disabling and the default text set while disabled.
				Assert.Equal(name, box.GetSelectedTypeName());
				box.Enabled = true;
				Assert.Equal(new object[] { "(none)", name }, box.Items.Cast<object>());
				Assert.Equal(name, box.Text);

				box.SetShowReferences(true);
				project.Paths = null;
				// With null paths, the selection at index 2 throws. The box must still work
				// afterwards: one later selection gives exactly one change.
				Assert.Throws<NullReferenceException>(() => box.SelectedIndex = 2);
				int changes = 0;
				box.AddValueChangedHandler(delegate { changes++; });
				box.SelectedIndex = 0;
				Assert.Equal(1, changes);
			}
		}

		[Fact]
		public void ToolboxItemCreatesADataSetOnTheSurface()
		{
			using (Surface surface = new Surface())
			{
				IComponent[] created = new SQLiteDataSetToolboxItem().CreateComponents(surface.Host);
				SQLiteDataSet dataSet = Assert.IsType<SQLiteDataSet>(Assert.Single(created));
				// Created components are sited in the host that is passed in.
				Assert.Same(surface.Host, dataSet.Site.Container);
				Assert.IsType<SQLiteDataSetDesigner>(surface.Host.GetDesigner(dataSet));
				Assert.Equal(typeof(SQLiteDataSet).FullName, new SQLiteDataSetToolboxItem(typeof(SQLiteDataSet), null).TypeName);
			}
		}
	}
}
