using System;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using JallaRel.Common.Vs.DDEX;
using JallaRel.SQLite.Vs.DDEX;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;
using Xunit;

namespace JallaRel.SQLite.Vs.Tests
{
	/// <summary>
	/// The DDEX services, each started from the object factory as Visual Studio starts it.
	/// </summary>
	public class DdexTests
	{
		private static readonly SQLiteProviderObjectFactory factory = new SQLiteProviderObjectFactory();

		private static T Create<T>() where T : class
		{
			return (T)factory.CreateObject(typeof(T));
		}

		private static T Field<T>(Control control, string name) where T : Control
		{
			return (T)control.Controls.Find(name, true)[0];
		}

		[Fact]
		public void ConnectionPageLoadsAndWritesBackTheProperties()
		{
			var properties = Create<DataConnectionProperties>();
			properties.Parse("Data Source=a.db;UTF16=True;DateTime Format=Ticks");
			Assert.Equal(true, properties["utf16"]);
			Assert.Equal(SQLiteDateFormats.Ticks, properties["DateTimeFormat"]);

			using (var page = Create<DataConnectionUIControl>())
			{
				page.Initialize(properties);
				page.LoadProperties();
				Assert.Equal("a.db", Field<TextBox>(page, "tbDataSource").Text);
				Assert.True(Field<RadioButton>(page, "rbUtf16").Checked);
				Assert.True(Field<RadioButton>(page, "rbTicks").Checked);

				Field<RadioButton>(page, "rbUtf8").Checked = true;
				Field<RadioButton>(page, "rbIso8601").Checked = true;
				var dataSource = Field<TextBox>(page, "tbDataSource");
				dataSource.Text = "b.db";
				typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dataSource, new object[] { EventArgs.Empty });

				Assert.Equal(false, properties["utf16"]);
				Assert.Equal(SQLiteDateFormats.ISO8601, properties["DateTimeFormat"]);
				Assert.Equal("Data Source=b.db", properties.ToString());
				Assert.Equal(properties.ToString(), Field<TextBox>(page, "tbConnectionString").Text);
			}
		}

		[Fact]
		public void ConverterSplitsAndFormatsIdentifiers()
		{
			var converter = Create<DataObjectIdentifierConverter>();
			Assert.Equal(new object[] { "", "t", "c" }, converter.ConvertToArray("Column", "t.c"));
			Assert.Equal(new object[] { "main", "my.table" }, converter.ConvertToArray("Table", "main.\"my.table\""));
			Assert.Equal(new object[] { "temp", "a\"b" }, converter.ConvertToArray("Table", "temp.\"a\"\"b\""));
			Assert.Equal("\"main\".\"my table\"", converter.ConvertToString("Table", new object[] { "main", "my table" }));
			Assert.Equal("t.c", converter.ConvertToString("Column", new object[] { "", "t", "c" }));
			string quoted = converter.ConvertToString("Table", new object[] { "temp", "Sales\".2026" });
			Assert.Equal("\"temp\".\"Sales\"\".2026\"", quoted);
			Assert.Equal(new object[] { "temp", "Sales\".2026" }, converter.ConvertToArray("Table", quoted));

			Assert.Throws<FormatException>(() => converter.ConvertToArray("Table", "a.b.c"));
			Assert.Throws<NotSupportedException>(() => converter.ConvertToArray("Trigger", "a"));
		}

		[Fact]
		public void ResolverExpandsOnItsSite()
		{
			var resolver = Create<DataObjectIdentifierResolver>();
			((IObjectWithSite)resolver).SetSite(new DataConnection());
			Assert.Equal(new object[] { "main", "t" }, resolver.ExpandIdentifier("Table", new object[] { "main", "t" }, false));
			Assert.Null(resolver.ExpandIdentifier("Table", null, false));
			Assert.Throws<ArgumentNullException>(() => resolver.ExpandIdentifier(null, new object[0], false));
			Assert.Throws<InvalidCastException>(() => ((IObjectWithSite)resolver).SetSite(new object()));
		}

		[Fact]
		public void ConceptMapperMapsNativeTypes()
		{
			var mapper = Create<DbObjectConceptMapper>();
			Assert.Equal(DbType.String, mapper.MapValuesToConcept("DbType", new object[] { "VARCHAR(20)" }));
			Assert.Equal(typeof(long), mapper.MapValuesToConcept("FrameworkType", new object[] { "INTEGER" }));
			Assert.Equal((int)SQLiteType.Int64, mapper.MapValuesToConcept("ProviderType", new object[] { "INTEGER" }));
			Assert.Equal(typeof(object), mapper.MapValuesToConcept("FrameworkType", new object[] { "WHATEVER" }));
		}

		[Fact]
		public void ServerExplorerViewAndCommands()
		{
			var view = Create<DataViewSupport>();
			XmlNodeList selections = view.Document.SelectNodes("//Selection");
			Assert.NotEmpty(selections);
			foreach (XmlElement selection in selections)
				Assert.True(SQLiteDataObjectIdentifierResolver.GetIdentifierLength(selection.GetAttribute("type")) > 0);
			foreach (XmlElement command in view.Document.SelectNodes("//Command"))
			{
				Assert.Equal(SQLiteDataViewCommands.guidDataCmdSet, new Guid(command.GetAttribute("guid")));
				int id = int.Parse(command.GetAttribute("cmdid"));
				Assert.True(id == SQLiteDataViewCommands.cmdidBrowseData || id == SQLiteDataViewCommands.cmdidNewQuery);
			}

			var host = new ServiceContainer();
			var menus = new MenuCommandService(host);
			host.AddService(typeof(IMenuCommandService), menus);
			string ran = null;
			menus.AddCommand(new MenuCommand((s, e) => ran = "browse", new CommandID(SQLiteDataViewCommands.guidDataCmdSet, SQLiteDataViewCommands.cmdidBrowseData)));
			menus.AddCommand(new MenuCommand((s, e) => ran = "query", new CommandID(SQLiteDataViewCommands.guidDataCmdSet, SQLiteDataViewCommands.cmdidNewQuery)));

			var handler = Create<DataViewCommandHandler>();
			handler.DataViewHierarchyAccessor = new DataViewHierarchyAccessor(host);
			var status = handler.GetCommandStatus(new[] { 1 }, new OleCommand(SQLiteDataViewCommands.guidDataCmdSet, SQLiteDataViewCommands.cmdidNewQuery), OleCommandTextType.None, new OleCommandStatus());
			Assert.True(status.Supported && status.Visible && status.Enabled);
			status = handler.GetCommandStatus(new[] { 1 }, new OleCommand(SQLiteDataViewCommands.guidDataCmdSet, 1), OleCommandTextType.None, new OleCommandStatus());
			Assert.False(status.Supported);

			handler.ExecuteCommand(1, new OleCommand(SQLiteDataViewCommands.guidDataCmdSet, SQLiteDataViewCommands.cmdidBrowseData), OleCommandExecutionOption.DoDefault, null);
			Assert.Equal("browse", ran);
			handler.ExecuteCommand(1, new OleCommand(SQLiteDataViewCommands.guidDataCmdSet, SQLiteDataViewCommands.cmdidNewQuery), OleCommandExecutionOption.DoDefault, null);
			Assert.Equal("query", ran);
		}
	}
}
