using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.IO;
using JallaRel.SQLite.Web.Providers;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	/// <summary>
	/// The role provider as web.config sets it up: connection string "roles" (App.config) on a
	/// database made from the shipped schema script. Each test works in its own application name
	/// (outside a web host, Mono's default for it, HostingEnvironment, turns the configuration to
	/// web.config's).
	/// </summary>
	public class RoleProviderTests
	{
		private static readonly Lazy<string> database = new Lazy<string>(CreateDatabase);

		private static string CreateDatabase()
		{
			var builder = new SQLiteConnectionStringBuilder(ConfigurationManager.ConnectionStrings["roles"].ConnectionString);
			if (File.Exists(builder.DataSource))
				File.Delete(builder.DataSource);
			SQLiteConnection.CreateFile(builder.DataSource);
			using (var connection = TestConnections.Open(builder.ConnectionString))
				new SQLiteScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "aspnet_providers.sql")),
					connection).Execute();
			return builder.ConnectionString;
		}

		private readonly string application = Guid.NewGuid().ToString("N");

		private SQLiteRoleProvider NewProvider(params string[] users)
		{
			using (var connection = TestConnections.Open(database.Value))
				foreach (string user in users)
					using (var command = new SQLiteCommand("INSERT INTO aspnet_users VALUES (:id, :name, :app)", connection))
					{
						command.Parameters.Add("id", Guid.NewGuid());
						command.Parameters.Add("name", user);
						command.Parameters.Add("app", application);
						command.ExecuteNonQuery();
					}
			var provider = new SQLiteRoleProvider(GateFactory.Instance);
			provider.Initialize(null, new NameValueCollection { { "connectionStringName", "roles" }, { "applicationName", application } });
			return provider;
		}

		[Fact]
		public void ManagesRolesAndTheirUsers()
		{
			var roles = NewProvider("Ann", "Bob", "Abe");
			roles.CreateRole("Admins");
			roles.CreateRole("Staff");
			Assert.True(roles.RoleExists("admins"));
			Assert.False(roles.RoleExists("Guests"));

			roles.AddUsersToRoles(new[] { "ann", "Abe" }, new[] { "Admins", "Staff" });
			roles.AddUsersToRoles(new[] { "Bob" }, new[] { "Staff" });
			Assert.True(roles.IsUserInRole("ANN", "Admins"));
			Assert.False(roles.IsUserInRole("Bob", "Admins"));
			Assert.Equal(new[] { "Admins", "Staff" }, Sorted(roles.GetRolesForUser("Ann")));
			Assert.Equal(new[] { "Abe", "Ann", "Bob" }, Sorted(roles.GetUsersInRole("Staff")));
			Assert.Equal(new[] { "Abe", "Ann" }, Sorted(roles.FindUsersInRole("Staff", "a%")));
			Assert.Equal(new[] { "Admins", "Staff" }, Sorted(roles.GetAllRoles()));

			roles.RemoveUsersFromRoles(new[] { "Ann" }, new[] { "Staff" });
			Assert.Equal(new[] { "Abe", "Bob" }, Sorted(roles.GetUsersInRole("Staff")));
			Assert.True(roles.DeleteRole("Staff", false));
			Assert.Equal(new[] { "Admins" }, roles.GetAllRoles());
			Assert.Equal(new[] { "Admins" }, roles.GetRolesForUser("Abe"));
		}

		[Fact]
		public void RefusesMissingNamesAndPopulatedRolesAndRollsBackABatch()
		{
			var roles = NewProvider("Ann");
			roles.CreateRole("Admins");
			Assert.Throws<ProviderException>(() => roles.CreateRole("ADMINS"));
			Assert.Throws<ArgumentException>(() => roles.CreateRole(""));
			Assert.Throws<ArgumentException>(() => roles.IsUserInRole("", "Admins"));
			Assert.Equal("Invalid user name", Assert.Throws<ProviderException>(() => roles.IsUserInRole("Zed", "Admins")).Message);
			Assert.Equal("Invalid role name", Assert.Throws<ProviderException>(() => roles.IsUserInRole("Ann", "Guests")).Message);

			// One missing role undoes the pairs added before it.
			Assert.Throws<ProviderException>(() => roles.AddUsersToRoles(new[] { "Ann" }, new[] { "Admins", "Guests" }));
			Assert.Empty(roles.GetRolesForUser("Ann"));

			roles.AddUsersToRoles(new[] { "Ann" }, new[] { "Admins" });
			Assert.Throws<ProviderException>(() => roles.DeleteRole("Admins", true));
			Assert.True(roles.RoleExists("Admins"));
		}

		[Fact]
		public void InitializeRefusesAnUnknownAttribute()
		{
			var config = new NameValueCollection { { "connectionStringName", "roles" }, { "applicationName", application }, { "colour", "red" } };
			Assert.Equal("Unrecognized attribute: colour",
				Assert.Throws<ProviderException>(() => new SQLiteRoleProvider().Initialize("r", config)).Message);
		}

		private static string[] Sorted(string[] values)
		{
			Array.Sort(values, StringComparer.Ordinal);
			return values;
		}
	}
}
