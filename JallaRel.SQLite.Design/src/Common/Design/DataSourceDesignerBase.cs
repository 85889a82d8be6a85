using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;
using System.Windows.Forms;

using JallaRel.Common.Web;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Designer of a provider's web data source: its design connection, the provider's command,
	/// parameter, connection and adapter, the command and adapter editors, and the smart-tag list
	/// whose Connection opens the connection editor. Built on SqlDataSourceDesigner, which Mono's
	/// System.Design does not have: only this class and its subclasses need it.
	/// </summary>
	internal abstract class DataSourceDesignerBase : SqlDataSourceDesigner
	{
		private readonly DesignConnection designConnection = new DesignConnection();
		private DesignerActionListCollection actionLists;

		internal abstract DbCommand GetCommand();

		internal abstract DbParameter GetParameter();

		internal abstract DbConnection GetConnection();

		internal abstract JallaRel.Common.DbDataAdapter GetAdapter();

		internal abstract CommandEditorForm GetForm();

		internal abstract DataAdapterEditorForm GetDataAdapterDesignerForm(IContainer components, string adapterName);

		public abstract ConnectionHelperService ConnectionHelperService { get; }

		public DesignConnection DesignConnection
		{
			get { return designConnection; }
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			designConnection.ConnectionString = ((DbSqlDataSource)component).ConnectionString;
		}

		public override DesignerActionListCollection ActionLists
		{
			get
			{
				if (actionLists == null)
				{
					actionLists = new DesignerActionListCollection();
					actionLists.Add(new DbSqlDataSourceActionList(this));
					actionLists.AddRange(base.ActionLists);
				}
				return actionLists;
			}
		}

		/// <summary>
		/// The data source's designer, through its site's host.
		/// </summary>
		public static DataSourceDesignerBase FromComponent(IComponent component)
		{
			IDesignerHost host = component.Site == null ? null : (IDesignerHost)component.Site.GetService(typeof(IDesignerHost));
			return host == null ? null : host.GetDesigner(component) as DataSourceDesignerBase;
		}

		/// <summary>
		/// Tells the change service that the data source's connection is about to change.
		/// </summary>
		public void UpdateDesignConnection()
		{
			IComponentChangeService changes = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (changes != null)
				changes.OnComponentChanging(Component, TypeDescriptor.GetProperties(Component)["ConnectionString"]);
		}

		/// <summary>
		/// A connection stored under a name is referred to by the expression that reads it.
		/// </summary>
		public static void RefreshDesignConnection(DesignConnection connection)
		{
			connection.PropertyReference = String.IsNullOrEmpty(connection.StoredConnectionStringName) ? null :
				"ConnectionStrings:" + connection.StoredConnectionStringName;
		}

		/// <summary>
		/// The data source's connection string is bound to the stored connection string of that
		/// name, or to none.
		/// </summary>
		public static void RefreshPropertyValues(DbSqlDataSource dataSource, string storedConnectionStringName)
		{
			ExpressionBindingCollection expressions = ((IExpressionsAccessor)dataSource).Expressions;
			expressions.Remove("ConnectionString");
			if (!String.IsNullOrEmpty(storedConnectionStringName))
				expressions.Add(new ExpressionBinding("ConnectionString", typeof(string), "ConnectionStrings", storedConnectionStringName));
			IComponentChangeService changes = dataSource.Site == null ? null :
				(IComponentChangeService)dataSource.Site.GetService(typeof(IComponentChangeService));
			if (changes != null)
				changes.OnComponentChanged(dataSource, TypeDescriptor.GetProperties(dataSource)["ConnectionString"], null, null);
		}

		public static void RefreshSchema(DbSqlDataSource dataSource)
		{
			DataSourceDesignerBase designer = FromComponent(dataSource);
			if (designer != null && designer.CanRefreshSchema)
				designer.RefreshSchema(true);
		}

		public static CommandType GetCommandType(SqlDataSourceCommandType commandType)
		{
			return commandType == SqlDataSourceCommandType.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
		}

		public static SqlDataSourceCommandType GetCommandType(CommandType commandType)
		{
			return commandType == CommandType.StoredProcedure ? SqlDataSourceCommandType.StoredProcedure : SqlDataSourceCommandType.Text;
		}

		/// <summary>
		/// The data source's parameters become those of the command, their values as defaults.
		/// </summary>
		public void CopyToParameterCollection(IDataParameterCollection source, ParameterCollection target)
		{
			target.Clear();
			foreach (IDataParameter parameter in source)
			{
				object value = parameter.Value;
				target.Add(new System.Web.UI.WebControls.Parameter(parameter.ParameterName, parameter.DbType,
					value == null || value == DBNull.Value ? null : Convert.ToString(value)));
			}
		}

		/// <summary>
		/// The command's parameters become provider parameters for the data source's ones.
		/// </summary>
		public void CopyToDbParameterCollection(ParameterCollection source, DbParameterCollection target)
		{
			target.Clear();
			foreach (System.Web.UI.WebControls.Parameter parameter in source)
			{
				DbParameter dbParameter = GetParameter();
				dbParameter.ParameterName = parameter.Name;
				dbParameter.DbType = parameter.GetDatabaseType();
				dbParameter.Direction = parameter.Direction;
				dbParameter.Value = parameter.DefaultValue == null ? (object)DBNull.Value : parameter.DefaultValue;
				target.Add(dbParameter);
			}
		}

		/// <summary>
		/// The query properties that the base designer shows edit in the command text editor.
		/// </summary>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);
			foreach (string name in new string[] { "SelectQuery", "InsertQuery", "UpdateQuery", "DeleteQuery" })
			{
				PropertyDescriptor property = (PropertyDescriptor)properties[name];
				if (property != null)
					properties[name] = TypeDescriptor.CreateProperty(property.ComponentType, property,
						new EditorAttribute(typeof(DbSqlDataSourceCommandTextEditor), typeof(System.Drawing.Design.UITypeEditor)));
			}
		}

		public override bool CanConfigure
		{
			get { return true; }
		}

		/// <summary>
		/// Edits the four queries in the data adapter editor, on an adapter that holds them.
		/// </summary>
		public override void Configure()
		{
			DbSqlDataSource dataSource = (DbSqlDataSource)Component;
			const string adapterName = "adapter";
			JallaRel.Common.DbDataAdapter adapter = GetAdapter();
			DbConnection connection = GetConnection();
			connection.ConnectionString = dataSource.ConnectionString;
			string[] texts = { dataSource.SelectCommand, dataSource.InsertCommand, dataSource.UpdateCommand, dataSource.DeleteCommand };
			DbCommand[] commands = new DbCommand[4];
			for (int i = 0; i < 4; i++)
			{
				commands[i] = GetCommand();
				commands[i].CommandText = texts[i];
				commands[i].Connection = connection;
			}
			adapter.SelectCommand = commands[0];
			adapter.InsertCommand = commands[1];
			adapter.UpdateCommand = commands[2];
			adapter.DeleteCommand = commands[3];
			using (Container components = new Container())
			{
				components.Add(adapter, adapterName);
				using (DataAdapterEditorForm form = GetDataAdapterDesignerForm(components, adapterName))
				{
					if (DesignTimeHelper.ShowDialog(Component.Site, form) != DialogResult.OK)
						return;
				}
			}
			UpdateDesignConnection();
			dataSource.SelectCommand = commands[0].CommandText;
			dataSource.InsertCommand = commands[1].CommandText;
			dataSource.UpdateCommand = commands[2].CommandText;
			dataSource.DeleteCommand = commands[3].CommandText;
			RefreshSchema(dataSource);
		}
	}

	/// <summary>
	/// Smart-tag list of a web data source: its connection, chosen in the connection editor.
	/// </summary>
	internal class DbSqlDataSourceActionList : DesignerActionList
	{
		private readonly DataSourceDesignerBase designer;

		public DbSqlDataSourceActionList(DataSourceDesignerBase designer) : base(designer.Component)
		{
			this.designer = designer;
		}

		public override DesignerActionItemCollection GetSortedActionItems()
		{
			DesignerActionItemCollection items = new DesignerActionItemCollection();
			items.Add(new DesignerActionPropertyItem("Connection", "Connection", "Data", "Connection used by the data source"));
			return items;
		}

		[Editor(typeof(DbSqlDataSourceConnectionActionListEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public object Connection
		{
			get
			{
				DesignConnection connection = designer.DesignConnection;
				return connection.ConnectionComponent != null ? connection.ConnectionComponent : connection;
			}
			set { designer.DesignConnection.ConnectionComponent = value; }
		}
	}
}
