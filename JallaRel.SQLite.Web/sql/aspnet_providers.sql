-- Tables of the web part's providers (JallaRel.SQLite.Web). Run once on the database that the
-- providers' connection string names. Users are rows of aspnet_users; the role provider reads
-- them and does not create them.

-- SQLiteRoleProvider
CREATE TABLE aspnet_users (
  userid GUID NOT NULL PRIMARY KEY,
  username VARCHAR(255) NOT NULL,
  applicationname VARCHAR(255) NOT NULL
);

CREATE TABLE aspnet_roles (
  roleid GUID NOT NULL PRIMARY KEY,
  rolename VARCHAR(255) NOT NULL,
  applicationname VARCHAR(255) NOT NULL
);

CREATE TABLE aspnet_usersinroles (
  userid GUID NOT NULL,
  roleid GUID NOT NULL,
  PRIMARY KEY (userid, roleid)
);

-- SQLitePersonalizationProvider: one row per page path for the shared blob (username ''),
-- and one per user and path for a user's blob.
CREATE TABLE aspnet_personalization (
  applicationname VARCHAR(255) NOT NULL,
  path VARCHAR(255) NOT NULL,
  username VARCHAR(255) NOT NULL,
  pagesettings BLOB,
  lastupdateddate DATETIME NOT NULL,
  PRIMARY KEY (applicationname, path, username)
);
