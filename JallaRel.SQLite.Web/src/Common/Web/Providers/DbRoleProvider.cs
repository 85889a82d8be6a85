/*
 * Implements ASP.NET role management over a users table, a roles table and a user-role link table,
 * using an injected DbProviderFactory. A derived class supplies the factory, the provider data
 * and, where needed, the parameter, field and SQL hooks. Initialize must run first, because it
 * stores the application name and connection string that every query uses. Each query or update
 * creates its own connection, builds SQL through CreateCommand and parameters through
 * CreateParameter, and closes the connection in a finally block; the bulk add and remove run
 * inside one transaction. Names are matched case-insensitively by lowercasing both the stored
 * column and the argument.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Web.Configuration;
using System.Web.Security;
using System.Configuration.Provider;
using System.Collections;
using System.Data.Common;

namespace JallaRel.Common.Web.Providers
{
    // Summary: RoleProvider for storing data using the ADO.NET data access framework.
    public abstract class DbRoleProvider : RoleProvider
    {
        #region Static const
        /// <summary>
        /// Message for the ArgumentException raised when a user name is null or empty.
        /// AddUsersToRoles and RemoveUsersFromRoles raise it per element, so any pairs already
        /// handled in the transaction are rolled back.
        /// </summary>
        const string UserNameRequired = "User name must be defined.";
        /// <summary>
        /// CreateRole also raises this message when a name contains a comma.
        /// </summary>
        private const string RoleNameRequired = "Role name must be defined.";
        # endregion
        #region Instance fields
        /// <summary>
        /// Factory for every connection, command and parameter; it is fixed at construction.
        /// </summary>
        private readonly DbProviderFactory _provider;
        /// <summary>
        /// Filled by GetData at the end of Initialize.
        /// </summary>
        private DbProviderData _data;
        private ConnectionStringSettings _settings;
        /// <summary>
        /// Set only by Initialize, so the data methods need Initialize to have run first.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Used as the provider name when Initialize gets none, and as the event log source.
        /// </summary>
        private readonly string _defaultName;
        private readonly string _defaultDesc;
        private string _applicationName;
        /// <summary>
        /// Event log that WriteToEventLog writes to; nothing in this class changes it.
        /// </summary>
        private string _eventLog = "Application";
        /// <summary>
        /// Generic text that callers see in wrapped ProviderExceptions; the original exception is
        /// kept as the inner exception.
        /// </summary>
        private string exceptionMessage = "An exception occurred. Please contact your administrator.";
        /// <summary>
        /// This flag turns logging on, and in CreateRole, DeleteRole, AddUsersToRoles and
        /// RemoveUsersFromRoles it also chooses between wrapping other exceptions (true) and
        /// rethrowing them unchanged (false). The query methods always wrap.
        /// </summary>
        private bool _WriteExceptionsToEventLog;
        #endregion

        /// <summary>
        /// Called once, at the end of Initialize, after ApplicationName and the connection string
        /// are set.
        /// </summary>
        abstract internal DbProviderData GetData();

        #region Protected Members
        // Returns:
        //     The symbol that is used at the start of a parameter name. The default behavior
        //     is to return the ":" symbol. Override this method in a derived class to provide
        //     a different symbol.
        protected virtual String GetParameterPlaceHolder()
        {
            // CreateCommand replaces every colon in the SQL text with this value, so the SQL here
            // must use colons only as parameter markers.
            return ":";
        }

        // Parameters:
        //   name:
        //     The parameter name. This parameter may include the leading
        //     placeholder symbol.
        //
        // Returns:
        //     A parameter name formatted to include the placeholder.
        protected virtual String FormatParameterName(String name)
        {
            // The base returns the name unchanged, so the marker ":applicationname" gets a
            // parameter named "applicationname", with no prefix.
            return name;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Derived classes pass the fallback provider name, the fallback description and the
        /// factory for all database objects.
        /// </summary>
        protected DbRoleProvider(string defaultName, string defaultDescription, DbProviderFactory provider)
        {
            _defaultName = defaultName;
            _defaultDesc = defaultDescription;
            _provider = provider;
        }

        // Optional properties.
        public bool WriteExceptionsToEventLog
        {
            get { return _WriteExceptionsToEventLog; }
            set { _WriteExceptionsToEventLog = value; }
        }

        public override string ApplicationName
        {
            get
            {
                // Every query lowercases this before comparing, while CreateRole stores it as
                // given.
                return _applicationName;
            }
            set
            {
                _applicationName = value;
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // A null or empty name falls back to the default name given to the constructor.
            if (String.IsNullOrEmpty(name))
            {
                name = _defaultName;
            }

            // Initialize the abstract base class.
            if (String.IsNullOrEmpty(config["description"]))
            {
                // Removing first leaves a single description entry when the key exists with an
                // empty value.
                config.Remove("description");
                config.Add("description", _defaultDesc);
            }

            base.Initialize(name, config);

            // Both reads run before CheckUnknownAttributes, which sees the configuration as they
            // leave it.
            _applicationName = ProviderConfigReader.GetApplicationName(config);
            _connectionString = ProviderConfigReader.GetConnectionString(config);

            ProviderConfigReader.CheckUnknownAttributes(config);

            // Runs last, so a derived GetData can use the configured ApplicationName.
            _data = GetData();

        }


        // Role management
        public override bool IsUserInRole(string username, string roleName)
        {
            // Both names are lowercased here and compared against LOWER(...) in SQL, so "Admin"
            // and "admin" match.
            if (String.IsNullOrEmpty(roleName))
                throw new ArgumentException(RoleNameRequired);

            if (String.IsNullOrEmpty(username))
                throw new ArgumentException(UserNameRequired);

            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            // Counts link rows that join this user and this role within the current application;
            // the join on applicationname keeps out the roles of other applications.
            string sqlStatement = "SELECT COUNT(*) FROM aspnet_users u, aspnet_roles r, aspnet_usersinroles ur WHERE LOWER(u.applicationname) = :applicationname AND LOWER(r.applicationname) = LOWER(u.applicationname) AND u.userid = ur.userid AND r.roleid = ur.roleid AND LOWER(username) = :username AND LOWER(rolename) = :rolename";

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255, ApplicationName.ToLower()));
            // The user and role parameters use the overload that sets no size.
            cmd.Parameters.Add(
                CreateParameter("username", DbType.String, username.ToLower()));
            cmd.Parameters.Add(
                CreateParameter("rolename", DbType.String, roleName.ToLower()));

            // Stays 0 if the reader returns no row.
            int n = 0;
            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        n = rdr.GetInt32(0);
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "GetAllUsers");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }
            // Example: a count of 1 returns true at once. A count of 0 costs up to two more
            // queries, which throw for an unknown user first and then for an unknown role; false
            // comes back only when both exist.
            if (n > 0)
                return true;
            if (!UserExists(username))
            {
                throw new ProviderException("Invalid user name");
            }
            if (!RoleExists(roleName))
            {
                throw new ProviderException("Invalid role name");
            }
            return false;
        }


        public override string[] GetRolesForUser(string username)
        {
            if (String.IsNullOrEmpty(username))
                throw new ArgumentException(UserNameRequired);

            // Lists the role names linked to the lowercased user name; a null pattern means
            // RetrieveStringValues adds no LIKE clause.
            string[] roleNames = RetrieveStringValues(
                "rolename", /* return rolenames */
                "username",
                username.ToLower(), /* for a specific username */
                null /* rolename isn't specified */
                );

            // Only an empty answer costs the extra query that tells an unknown user from one
            // without roles.
            if (roleNames.Length == 0)
            {
                if (!UserExists(username))
                {
                    throw new ProviderException("Invalid user name");
                }
            }

            return roleNames;
        }

        public override string[] GetUsersInRole(string roleName)
        {
            if (String.IsNullOrEmpty(roleName)) throw new ArgumentException(RoleNameRequired);

            // Same query as GetRolesForUser with the columns swapped: it returns user names and
            // matches on the role name.
            string[] usernames = RetrieveStringValues(
                "username",
                "rolename",
                roleName.ToLower(),
                null
                );

            // RoleExists runs only on an empty answer, so an unknown role raises an error.
            if (usernames.Length == 0 && !RoleExists(roleName))
            {
                throw new ProviderException("Invalid role name");
            }

            return usernames;
        }

        public override string[] GetAllRoles()
        {
            // Role names come back as stored, not lowercased. No rows give an empty array, and no
            // existence check runs.
            ArrayList tmpRoleNames = new ArrayList();
            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            string sqlStatement = "SELECT rolename FROM aspnet_roles " +
                " WHERE LOWER(applicationname) = :applicationname";

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255,
                    ApplicationName.ToLower()));

            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        tmpRoleNames.Add(rdr.GetString(0));
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "QueryRoles");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }

            // ToArray(typeof(String)) builds a typed string array from the ArrayList.
            return (String[])tmpRoleNames.ToArray(typeof(String));
        }

        public override bool RoleExists(string roleName)
        {
            if (String.IsNullOrEmpty(roleName))
                throw new ArgumentException(RoleNameRequired);

            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            // Case-insensitive lookup within the current application; any count above zero means
            // the role exists.
            string sqlStatement = "SELECT COUNT(*) FROM aspnet_roles " +
                "WHERE LOWER(applicationname) = :applicationname " +
                "AND LOWER(rolename) = :rolename";

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255, ApplicationName.ToLower()));
            cmd.Parameters.Add(
                CreateParameter("rolename", DbType.String, 255, roleName.ToLower()));

            int n = 0;
            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        n = rdr.GetInt32(0);
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "RoleExists");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }

            return n > 0;
        }

        /// <summary>
        /// Counterpart of RoleExists for users; IsUserInRole and GetRolesForUser use it to raise
        /// their unknown-user errors.
        /// </summary>
        private bool UserExists(string username)
        {
            if (String.IsNullOrEmpty(username))
                throw new ArgumentException(UserNameRequired);

            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            string sqlStatement = "SELECT COUNT(*) FROM aspnet_users " +
                "WHERE LOWER(applicationname) = :applicationname " +
                "AND LOWER(username) = :username";

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255, ApplicationName.ToLower()));
            cmd.Parameters.Add(
                CreateParameter("username", DbType.String, 255, username.ToLower()));

            int n = 0;
            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        n = rdr.GetInt32(0);
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "UserExists");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }

            return n > 0;
        }


        public override void CreateRole(string roleName)
        {
            // A name containing a comma is rejected with the same ArgumentException as an empty
            // name.
            if (String.IsNullOrEmpty(roleName) || roleName.IndexOf(',') >= 0)
                throw new ArgumentException(RoleNameRequired);
            // The existence check runs on its own connection before the insert, and RoleExists
            // wraps its own failures in a ProviderException.
            if (RoleExists(roleName))
                throw new ProviderException("Role exists");

            DbConnection conn = _provider.CreateConnection();
            try
            {
                conn.ConnectionString = _connectionString;

                // The role id is generated here, not by the database.
                Guid roleId = Guid.NewGuid();

                string sqlStatement = "INSERT INTO aspnet_roles " +
                    " (applicationname, roleid, rolename) " +
                    " VALUES (:applicationname, :roleid, :rolename)";

                IDbCommand cmd = CreateCommand(sqlStatement, conn);
                // Application and role names are stored as given. GetAllRoles returns the stored
                // case, while lookups lowercase both sides and so ignore it.
                cmd.Parameters.Add(CreateParameter("applicationname", DbType.String, 255,
                    ApplicationName));
                cmd.Parameters.Add(CreateParameter("roleid", DbType.Guid, 255, roleId));
                cmd.Parameters.Add(CreateParameter("rolename", DbType.String, 255, roleName));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "CreateRole");
                    throw new ProviderException(exceptionMessage, e);
                }
                else
                {
                    // With logging off, the original exception, including a driver error, reaches
                    // the caller unchanged.
                    throw;
                }
            }
            finally
            {
                conn.Close();
            }
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            if (String.IsNullOrEmpty(roleName)) throw new ArgumentException(RoleNameRequired);

            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            bool rowUpdated = false;

            try
            {
                // RoleHasUsers opens its own connection, and this check runs before conn is
                // opened.
                if (RoleHasUsers("rolename", roleName.ToLower(), false, false))
                {
                    // With throwOnPopulatedRole false, a populated role falls through and its
                    // links are deleted along with it. The exception thrown here goes through the
                    // catch below, which replaces its message with the generic one when logging is
                    // on.
                    if (throwOnPopulatedRole)
                        throw new ProviderException("There are users currently associated with the role");
                }

                // Link rows are deleted first, found through a subquery on the role id, so no
                // user-role rows are left pointing at the deleted role.
                IDbCommand cmd = CreateCommand(SqlDeleteRole, conn);
                cmd.Parameters.Add(CreateParameter("applicationname", DbType.String, 255,
                    ApplicationName.ToLower()));
                cmd.Parameters.Add(CreateParameter("rolename", DbType.String, 255,
                    roleName.ToLower()));

                conn.Open();

                cmd.ExecuteNonQuery();

                cmd = CreateCommand("DELETE FROM aspnet_roles " +
                    "WHERE LOWER(applicationname) = :applicationname " +
                    "AND LOWER(rolename) = :rolename", conn);
                cmd.Parameters.Add(CreateParameter("applicationname", DbType.String, 255,
                    ApplicationName.ToLower()));
                cmd.Parameters.Add(CreateParameter("rolename", DbType.String, 255, roleName.ToLower()));
                // True only if the role row itself was deleted; an unknown role returns false
                // without error.
                rowUpdated = (cmd.ExecuteNonQuery() > 0);
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "DeleteRole");
                    throw new ProviderException(exceptionMessage, e);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                conn.Close();
            }
            return rowUpdated;
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            DbConnection conn = _provider.CreateConnection();
            try
            {
                conn.ConnectionString = _connectionString;

                conn.Open();
                // All inserts share one ReadCommitted transaction, so the whole cross product of
                // users and roles is added or none of it is.
                DbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                try
                {
                    /*
                     * Look up both ids by username and rolename, then insert the association
                     */
                    IDbCommand grabKeys = CreateCommand("SELECT u.userid, r.roleid " +
                        "FROM aspnet_users u, aspnet_roles r " +
                        "WHERE LOWER(u.applicationname) = :applicationname " +
                        "and LOWER(u.applicationname) = LOWER(r.applicationname) " +
                        "AND LOWER(u.username) = :username " +
                        "AND LOWER(r.rolename) = :rolename", conn);
                    grabKeys.Transaction = tran;

                    DbParameter pApplicationName = CreateParameter("applicationname", DbType.String, 255,
                        ApplicationName.ToLower());
                    // Empty placeholders that each loop pass overwrites; the same commands and
                    // parameter objects serve every pair.
                    DbParameter pUserName = CreateParameter("username", DbType.String, 255, "");
                    DbParameter pRoleName = CreateParameter("rolename", DbType.String, 255, "");

                    grabKeys.Parameters.Add(pApplicationName);
                    grabKeys.Parameters.Add(pUserName);
                    grabKeys.Parameters.Add(pRoleName);

                    IDbCommand associate = CreateCommand("INSERT INTO aspnet_usersinroles " +
                        "(userid, roleid) VALUES (:userid, :roleid)", conn);
                    associate.Transaction = tran;

                    // These stay null until a pair is found.
                    DbParameter pUserid = CreateParameter("userid", DbType.Guid, 255, null);
                    DbParameter pRoleid = CreateParameter("roleid", DbType.Guid, 255, null);

                    associate.Parameters.Add(pUserid);
                    associate.Parameters.Add(pRoleid);

                    // Example: 2 users and 3 roles give 6 lookups and 6 inserts. An empty second
                    // user name fails after the first user's 3 inserts, and the rollback undoes
                    // them.
                    for (int i = 0; i < usernames.Length; i++)
                    {
                        string username = usernames[i];
                        if (String.IsNullOrEmpty(username))
                            throw new ArgumentException(UserNameRequired);

                        for (int j = 0; j < roleNames.Length; j++)
                        {
                            string roleName = roleNames[j];
                            if (String.IsNullOrEmpty(roleName))
                                throw new ArgumentException(RoleNameRequired);

                            pUserName.Value = username.ToLower();
                            pRoleName.Value = roleName.ToLower();

                            // The reader must be closed before the insert on the same connection,
                            // and before the rollback when the pair is not found.
                            IDataReader rdrIds = grabKeys.ExecuteReader();
                            // No row means the user name, the role name, or both are unknown in
                            // this application.
                            if (rdrIds.Read())
                            {
                                // ReadField lets a derived class convert stored ids, but the cast
                                // needs a Guid back.
                                Guid userId = (Guid)ReadField(rdrIds, 0, DbType.Guid);
                                Guid roleId = (Guid)ReadField(rdrIds, 1, DbType.Guid);

                                // Resets both type and value on the reused parameters.
                                ApplyParameterInfo(pUserid, DbType.Guid, userId);
                                ApplyParameterInfo(pRoleid, DbType.Guid, roleId);
                                rdrIds.Close();

                                associate.ExecuteNonQuery();
                            }
                            else
                            {
                                rdrIds.Close();
                                throw new ProviderException(String.Format(
                                    "User {0} or role {1} was not found", username, roleName));
                            }
                        }
                    }

                    // Reached only after every pair has been inserted.
                    tran.Commit();
                }
                catch
                {
                    // Any failure, argument errors included, rolls back before the outer handlers
                    // see it.
                    tran.Rollback();
                    throw;
                }
            }
            catch (ProviderException e)
            {
                // ProviderExceptions, such as the not-found error, are logged but reach the caller
                // unwrapped, with their own message.
                if (WriteExceptionsToEventLog)
                    WriteToEventLog(e, "AddUsersToRoles");
                throw;
            }
            catch (Exception e)
            {
                // Other exceptions are wrapped only when logging is on.
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "AddUsersToRoles");
                    throw new ProviderException(exceptionMessage, e);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                conn.Close();
            }
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            if (String.IsNullOrEmpty(roleName))
                throw new ArgumentException(RoleNameRequired);
            if (String.IsNullOrEmpty(usernameToMatch))
                throw new ArgumentException(UserNameRequired);

            // The lowercased usernameToMatch is used as a LIKE pattern with no wildcards added, so
            // "jo" matches only "jo", while "jo%" matches names that start with "jo".
            string[] usernames = RetrieveStringValues(
                "username", "rolename", roleName.ToLower(), usernameToMatch.ToLower());

            // An empty result triggers a role check, so an unknown role throws instead of
            // returning nothing.
            if (usernames.Length == 0 && !RoleExists(roleName))
            {
                throw new ProviderException("Invalid role name");
            }

            return usernames;
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            DbConnection conn = _provider.CreateConnection();
            try
            {
                conn.ConnectionString = _connectionString;

                conn.Open();
                DbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                try
                {
                    // Runs one DELETE per user-role pair inside a ReadCommitted transaction; a
                    // pair with no link deletes nothing and raises no error.
                    IDbCommand cmd = CreateCommand(SqlRemoveUsersFromRoles, conn);
                    cmd.Transaction = tran;

                    // Both application name parameters carry the same lowercased value. All four
                    // parameters are added in the order their markers appear in the SQL text.
                    DbParameter pAppName1 = CreateParameter("applicationname1", DbType.String, 255,
                        ApplicationName.ToLower());
                    DbParameter pRolename = CreateParameter("rolename", DbType.String, 255, "");
                    DbParameter pAppName2 = CreateParameter("applicationname2", DbType.String, 255,
                        ApplicationName.ToLower());
                    DbParameter pUsername = CreateParameter("username", DbType.String, 255, "");

                    cmd.Parameters.Add(pAppName1);
                    cmd.Parameters.Add(pRolename);
                    cmd.Parameters.Add(pAppName2);
                    cmd.Parameters.Add(pUsername);

                    for (int i = 0; i < usernames.Length; i++)
                    {
                        string username = usernames[i];
                        if (String.IsNullOrEmpty(username))
                            throw new ArgumentException(UserNameRequired);

                        for (int j = 0; j < roleNames.Length; j++)
                        {
                            string roleName = roleNames[j];
                            if (String.IsNullOrEmpty(roleName))
                                throw new ArgumentException(RoleNameRequired);

                            pRolename.Value = roleName.ToLower();
                            pUsername.Value = username.ToLower();

                            // Example: users {a, b} and role {x} run two deletes. An unknown name
                            // makes its scalar subquery yield no row, so that comparison is never
                            // true and nothing is deleted.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every delete made by this call is undone before any logging or rethrow.
                    tran.Rollback();
                    if (WriteExceptionsToEventLog)
                    {
                        WriteToEventLog(e, "RemoveUsersFromRoles");
                        throw new ProviderException(exceptionMessage, e);
                    }
                    else
                    {
                        // Rethrowing with "throw e" resets the stack trace; the outer catch
                        // rethrows it as it is.
                        throw e;
                    }
                }

                // Reached only when every pair has run.
                tran.Commit();
            }
            catch (Exception e)
            {
                // A ProviderException here was logged and wrapped by the inner catch already.
                if (WriteExceptionsToEventLog && !(e is ProviderException))
                {
                    WriteToEventLog(e, "RemoveUsersFromRoles");
                    throw new ProviderException(exceptionMessage, e);
                }
                else
                {
                    throw e;
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns one text column for rows whose match column equals Value. SqlColumnName and
        /// SqlMatchColumn go straight into the SQL text and also serve as parameter names, so
        /// callers pass the fixed names "rolename" or "username".
        /// </summary>
        private String[] RetrieveStringValues(string SqlColumnName, string SqlMatchColumn,
            string Value, string ValueToMatch)
        {
            ArrayList tmpValues = new ArrayList();
            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            string sqlStatement = "SELECT " + SqlColumnName + " " +
                "from aspnet_users u, aspnet_roles r, aspnet_usersinroles ur " +
                "WHERE LOWER(u.applicationname) = :applicationname " +
                "AND LOWER(r.applicationname) = LOWER(u.applicationname) " +
                "AND u.userid = ur.userid " +
                "AND r.roleid = ur.roleid " +
                "AND LOWER(" + SqlMatchColumn + ") = :" + SqlMatchColumn;

            // Example: ("username", "rolename", "admin", "jo%") appends "AND LOWER(username) LIKE
            // :username". The role value goes in the parameter rolename and the pattern in the
            // parameter username.
            if (ValueToMatch != null)
            {
                sqlStatement += " AND LOWER(" + SqlColumnName + ") LIKE :" + SqlColumnName;
            }

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255, ApplicationName.ToLower()));
            // Value is passed as given, and callers lowercase it first.
            cmd.Parameters.Add(CreateParameter(SqlMatchColumn, DbType.String, Value));

            if (ValueToMatch != null)
            {
                cmd.Parameters.Add(CreateParameter(SqlColumnName, DbType.String, ValueToMatch));
            }

            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        tmpValues.Add(rdr.GetString(0));
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "GetAllUsers");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }

            return (String[])tmpValues.ToArray(typeof(String));
        }

        /// <summary>
        /// With caseSensitive false, the column is compared through LOWER; useLikeComparison picks LIKE
        /// instead of "=".
        /// </summary>
        private bool RoleHasUsers(string columnName, string columnValue, bool useLikeComparison, bool caseSensitive)
        {
            DbConnection conn = _provider.CreateConnection();
            conn.ConnectionString = _connectionString;

            string sqlStatement = "SELECT COUNT(*) " +
                "FROM aspnet_users u, aspnet_roles r, aspnet_usersinroles ur " +
                "WHERE LOWER(u.applicationname) = :applicationname " +
                "AND LOWER(r.applicationname) = LOWER(u.applicationname) " +
                "AND u.userid = ur.userid " +
                "AND r.roleid = ur.roleid AND ";

            // Example: DeleteRole passes ("rolename", "admin", false, false), which appends
            // "LOWER(rolename) = :rolename".
            if (caseSensitive)
            {
                if (!useLikeComparison)
                {
                    sqlStatement += columnName + " = :" + columnName;
                }
                else
                {
                    sqlStatement += columnName + " LIKE :" + columnName;
                }
            }
            else
            {
                if (!useLikeComparison)
                {
                    sqlStatement += "LOWER(" + columnName + ") = :" + columnName;
                }
                else
                {
                    sqlStatement += "LOWER(" + columnName + ") LIKE :" + columnName;
                }
            }

            IDbCommand cmd = CreateCommand(sqlStatement, conn);

            cmd.Parameters.Add(
                CreateParameter("applicationname", DbType.String, 255,
                                      ApplicationName.ToLower()));
            // The parameter is named after the column to match the marker built above, and no size
            // is set.
            cmd.Parameters.Add(CreateParameter(columnName, DbType.String, columnValue));

            int n = 0;
            try
            {
                conn.Open();

                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        n = rdr.GetInt32(0);
                    }
                }
            }
            catch (Exception e)
            {
                if (WriteExceptionsToEventLog)
                {
                    WriteToEventLog(e, "HasUsersRoles");
                }
                throw new ProviderException(exceptionMessage, e);
            }
            finally
            {
                conn.Close();
            }

            return n > 0;
        }

        /// <summary>
        /// Creates a new EventLog on each call, with the default provider name as source and
        /// _eventLog as the log. The entry holds the action label and the full exception text.
        /// </summary>
        private void WriteToEventLog(Exception e, string sAction)
        {
            EventLog ELog = new EventLog();

            ELog.Source = _defaultName;
            ELog.Log = _eventLog;

            string sMessage = "An exception occurred communicating with the data source.\n\n";
            sMessage += "Action: " + sAction + "\n\n";
            sMessage += "Exception: " + e.ToString();

            ELog.WriteEntry(sMessage);
        }

        private DbCommand CreateCommand(string sqlStatement, DbConnection cn)
        {
            DbCommand cmd = _provider.CreateCommand();
            cmd.Connection = cn;
            // Every colon is replaced, not only the parameter markers; with the default ":" the
            // text stays the same.
            cmd.CommandText = sqlStatement.Replace(":", GetParameterPlaceHolder());
            return cmd;
        }

        private DbParameter CreateParameter(string name, DbType dbType, object value)
        {
            DbParameter parameter = _provider.CreateParameter();
            // FormatParameterName lets a derived class adjust the bare name, for example by adding
            // its prefix.
            parameter.ParameterName = FormatParameterName(name);
            ApplyParameterInfo(parameter, dbType, value);
            return parameter;
        }

        private DbParameter CreateParameter(string name, DbType dbType, int size, object value)
        {
            DbParameter parameter = _provider.CreateParameter();
            parameter.ParameterName = FormatParameterName(name);
            // Size is set before the type and value are applied.
            parameter.Size = size;
            ApplyParameterInfo(parameter, dbType, value);
            return parameter;
        }
        #endregion

        protected virtual object ReadField(IDataReader reader, int i, DbType dbType) {
            // The base returns the raw reader value, which AddUsersToRoles casts straight to Guid.
            return reader.GetValue(i);
        }

        /// <summary>
        /// Used both when parameters are created and when AddUsersToRoles refills its reused
        /// parameters, so an override affects both.
        /// </summary>
        protected virtual void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value) 
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        protected virtual string SqlDeleteRole
        {
            get
            {
                // DeleteRole binds applicationname and rolename, so a replacement must keep those
                // marker names.
                return "DELETE FROM aspnet_usersinroles " +
                    "WHERE roleid = " +
                    "(SELECT roleid FROM aspnet_roles " +
                    "WHERE LOWER(applicationname) = :applicationname AND LOWER(rolename) = :rolename)";
            }
        }

        protected virtual string SqlRemoveUsersFromRoles
        {
            get
            {
                // RemoveUsersFromRoles binds applicationname1, rolename, applicationname2 and
                // username in this order, so a replacement must keep those markers.
                return "DELETE FROM aspnet_usersinroles " +
                    "WHERE roleid = " +
                    "(SELECT roleid FROM aspnet_roles WHERE LOWER(applicationname) = :applicationname1 " +
                    "AND LOWER(rolename) = :rolename) " +
                    " AND userid = (SELECT userid FROM aspnet_users WHERE LOWER(applicationname) = :applicationname2 " +
                    "AND LOWER(username) = :username)";
            }
        }
    }
}
