using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls.WebParts;

namespace JallaRel.Common.Web.Providers
{
    /// <summary>
    /// Web Parts personalization provider over ADO.NET. The blobs are rows of
    /// aspnet_personalization: one shared row for each page path (user name ''), one row for each
    /// user and path. Paths and user names match regardless of case. A derived class makes the
    /// connection, types the blob parameter and gives the provider data.
    /// </summary>
    public abstract class DbPersonalizationProvider : PersonalizationProvider
    {
        private const string SharedUserName = "";

        /// <summary>
        /// {0} is LIKE for the queries' patterns, = for the names that a reset gives.
        /// </summary>
        private const string StateFilter =
            " WHERE LOWER(applicationname) = :applicationname" +
            " AND (:path IS NULL OR LOWER(path) {0} :path)" +
            " AND (:username IS NULL OR LOWER(username) {0} :username)" +
            " AND (:inactivesince IS NULL OR lastupdateddate <= :inactivesince)";

        private string _applicationName;
        private string _connectionString;
        private DbProviderData _data;

        protected abstract DbConnection CreateConnection();

        protected abstract void SetBlobType(DbParameter parameter);

        /// <summary>
        /// Called once at the end of Initialize, after the application name and connection string
        /// have been read.
        /// </summary>
        internal abstract DbProviderData GetData();

        public override string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (String.IsNullOrEmpty(name))
            {
                name = "DbPersonalizationProvider";
            }
            if (String.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "ADO.NET personalization provider");
            }

            base.Initialize(name, config);

            _applicationName = ProviderConfigReader.GetApplicationName(config);
            _connectionString = ProviderConfigReader.GetConnectionString(config);
            ProviderConfigReader.CheckUnknownAttributes(config);

            _data = GetData();
        }

        protected override void LoadPersonalizationBlobs(WebPartManager webPartManager, string path,
            string userName, ref byte[] sharedDataBlob, ref byte[] userDataBlob)
        {
            sharedDataBlob = null;
            userDataBlob = null;
            using (DbConnection conn = OpenConnection())
            {
                DbCommand cmd = CreateCommand("SELECT username, pagesettings FROM aspnet_personalization" +
                    " WHERE LOWER(applicationname) = :applicationname AND LOWER(path) = :path" +
                    " AND (username = '' OR LOWER(username) = :username)", conn, path, userName);
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        byte[] blob = ReadBlob(rdr, 1);
                        if (rdr.GetString(0).Length == 0)
                            sharedDataBlob = blob;
                        else
                            userDataBlob = blob;
                    }
                }
            }
        }

        /// <summary>
        /// A null user name saves the page's shared blob.
        /// </summary>
        protected override void SavePersonalizationBlob(WebPartManager webPartManager, string path,
            string userName, byte[] dataBlob)
        {
            using (DbConnection conn = OpenConnection())
            using (DbTransaction tran = conn.BeginTransaction())
            {
                DbCommand cmd = CreateCommand("UPDATE aspnet_personalization" +
                    " SET pagesettings = :pagesettings, lastupdateddate = :lastupdateddate" +
                    " WHERE LOWER(applicationname) = :applicationname AND LOWER(path) = :path" +
                    " AND LOWER(username) = :username", conn, path, userName ?? SharedUserName);
                cmd.Transaction = tran;
                AddBlobAndDate(cmd, dataBlob);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd = _data.CreateCommand("INSERT INTO aspnet_personalization" +
                        " (applicationname, path, username, pagesettings, lastupdateddate)" +
                        " VALUES (:applicationname, :path, :username, :pagesettings, :lastupdateddate)", conn);
                    cmd.Transaction = tran;
                    _data.AddParameter(cmd, "applicationname", ApplicationName);
                    _data.AddParameter(cmd, "path", path);
                    _data.AddParameter(cmd, "username", userName ?? SharedUserName);
                    AddBlobAndDate(cmd, dataBlob);
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
        }

        protected override void ResetPersonalizationBlob(WebPartManager webPartManager, string path, string userName)
        {
            using (DbConnection conn = OpenConnection())
            {
                CreateCommand("DELETE FROM aspnet_personalization" +
                    " WHERE LOWER(applicationname) = :applicationname AND LOWER(path) = :path" +
                    " AND LOWER(username) = :username", conn, path, userName ?? SharedUserName).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared scope lists each path's shared blob with the size and count of the users' blobs
        /// on that path; user scope lists the users' blobs. PathToMatch and UsernameToMatch are
        /// LIKE patterns; the users' last activity is the time their blob was last saved.
        /// </summary>
        public override PersonalizationStateInfoCollection FindState(PersonalizationScope scope,
            PersonalizationStateQuery query, int pageIndex, int pageSize, out int totalRecords)
        {
            PersonalizationStateInfoCollection states = new PersonalizationStateInfoCollection();
            using (DbConnection conn = OpenConnection())
            {
                totalRecords = CountState(conn, scope, query);
                string sql = scope == PersonalizationScope.Shared
                    ? "SELECT path, lastupdateddate, LENGTH(pagesettings)," +
                        " (SELECT COALESCE(SUM(LENGTH(u.pagesettings)), 0) FROM aspnet_personalization u" +
                        " WHERE LOWER(u.applicationname) = LOWER(s.applicationname)" +
                        " AND LOWER(u.path) = LOWER(s.path) AND u.username <> '')," +
                        " (SELECT COUNT(*) FROM aspnet_personalization u" +
                        " WHERE LOWER(u.applicationname) = LOWER(s.applicationname)" +
                        " AND LOWER(u.path) = LOWER(s.path) AND u.username <> '')," +
                        " username FROM aspnet_personalization s"
                    : "SELECT path, lastupdateddate, LENGTH(pagesettings), 0, 0, username FROM aspnet_personalization";
                DbCommand cmd = CreateStateCommand(sql, " ORDER BY path, username LIMIT :pagesize OFFSET :offset",
                    conn, scope, query);
                _data.AddParameter(cmd, "pagesize", pageSize);
                _data.AddParameter(cmd, "offset", pageIndex * pageSize);
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string path = rdr.GetString(0);
                        DateTime lastUpdated = rdr.GetDateTime(1).ToLocalTime();
                        int size = rdr.IsDBNull(2) ? 0 : Convert.ToInt32(rdr.GetValue(2));
                        if (scope == PersonalizationScope.Shared)
                            states.Add(new SharedPersonalizationStateInfo(path, lastUpdated, size,
                                Convert.ToInt32(rdr.GetValue(3)), Convert.ToInt32(rdr.GetValue(4))));
                        else
                            states.Add(new UserPersonalizationStateInfo(path, lastUpdated, size,
                                rdr.GetString(5), lastUpdated));
                    }
                }
            }
            return states;
        }

        public override int GetCountOfState(PersonalizationScope scope, PersonalizationStateQuery query)
        {
            using (DbConnection conn = OpenConnection())
            {
                return CountState(conn, scope, query);
            }
        }

        /// <summary>
        /// Deletes the shared blobs of the paths, or the users' blobs of the paths and user names;
        /// a null array stands for all. Returns the number of blobs deleted.
        /// </summary>
        public override int ResetState(PersonalizationScope scope, string[] paths, string[] usernames)
        {
            string[] allPaths = paths ?? new string[] { null };
            string[] allUsers = scope == PersonalizationScope.Shared || usernames == null
                ? new string[] { null } : usernames;
            int count = 0;
            using (DbConnection conn = OpenConnection())
            using (DbTransaction tran = conn.BeginTransaction())
            {
                foreach (string path in allPaths)
                {
                    foreach (string username in allUsers)
                    {
                        DbCommand cmd = CreateStateCommand("DELETE FROM aspnet_personalization", "", conn, scope,
                            "=", path == null ? null : path.ToLower(), username == null ? null : username.ToLower(), null);
                        cmd.Transaction = tran;
                        count += cmd.ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
            return count;
        }

        /// <summary>
        /// Deletes the users' blobs, on one path or (path null) on all, last saved at or before the
        /// given time.
        /// </summary>
        public override int ResetUserState(string path, DateTime userInactiveSinceDate)
        {
            using (DbConnection conn = OpenConnection())
            {
                return CreateStateCommand("DELETE FROM aspnet_personalization", "", conn, PersonalizationScope.User,
                    "=", path == null ? null : path.ToLower(), null, userInactiveSinceDate.ToUniversalTime())
                    .ExecuteNonQuery();
            }
        }

        private DbConnection OpenConnection()
        {
            DbConnection conn = CreateConnection();
            conn.ConnectionString = _connectionString;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// A command with the lower-cased application name, path and user name as parameters.
        /// </summary>
        private DbCommand CreateCommand(string sql, DbConnection conn, string path, string userName)
        {
            DbCommand cmd = _data.CreateCommand(sql, conn);
            _data.AddParameter(cmd, "applicationname", ApplicationName.ToLower());
            _data.AddParameter(cmd, "path", path.ToLower());
            _data.AddParameter(cmd, "username", userName == null ? (object)DBNull.Value : userName.ToLower());
            return cmd;
        }

        private void AddBlobAndDate(DbCommand cmd, byte[] dataBlob)
        {
            DbParameter blob = _data.AddParameter(cmd, "pagesettings", null);
            SetBlobType(blob);
            blob.Value = dataBlob;
            _data.AddParameter(cmd, "lastupdateddate", DateTime.UtcNow);
        }

        private int CountState(DbConnection conn, PersonalizationScope scope, PersonalizationStateQuery query)
        {
            return Convert.ToInt32(CreateStateCommand("SELECT COUNT(*) FROM aspnet_personalization", "", conn,
                scope, query).ExecuteScalar());
        }

        private DbCommand CreateStateCommand(string sql, string tail, DbConnection conn,
            PersonalizationScope scope, PersonalizationStateQuery query)
        {
            string path = null, username = null;
            object inactiveSince = null;
            if (query != null)
            {
                path = query.PathToMatch == null ? null : query.PathToMatch.ToLower();
                if (scope == PersonalizationScope.User)
                {
                    username = query.UsernameToMatch == null ? null : query.UsernameToMatch.ToLower();
                    if (query.UserInactiveSinceDate != DateTime.MaxValue)
                        inactiveSince = query.UserInactiveSinceDate.ToUniversalTime();
                }
            }
            return CreateStateCommand(sql, tail, conn, scope, "LIKE", path, username, inactiveSince);
        }

        /// <summary>
        /// The statement filtered to the scope's rows of this application; a null path, user name
        /// or date leaves its condition out.
        /// </summary>
        private DbCommand CreateStateCommand(string sql, string tail, DbConnection conn, PersonalizationScope scope,
            string comparison, string path, string username, object inactiveSince)
        {
            DbCommand cmd = _data.CreateCommand(sql + String.Format(StateFilter, comparison) +
                (scope == PersonalizationScope.Shared ? " AND username = ''" : " AND username <> ''") + tail, conn);
            _data.AddParameter(cmd, "applicationname", ApplicationName.ToLower());
            _data.AddParameter(cmd, "path", (object)path ?? DBNull.Value);
            _data.AddParameter(cmd, "username", (object)username ?? DBNull.Value);
            _data.AddParameter(cmd, "inactivesince", inactiveSince ?? DBNull.Value);
            return cmd;
        }

        private static byte[] ReadBlob(DbDataReader rdr, int i)
        {
            if (rdr.IsDBNull(i))
                return null;
            byte[] blob = new byte[rdr.GetBytes(i, 0, null, 0, 0)];
            rdr.GetBytes(i, 0, blob, 0, blob.Length);
            return blob;
        }
    }
}
