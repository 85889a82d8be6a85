<%@ Page Language="C#" %>
<%@ Import Namespace="System.Configuration.Provider" %>
<%@ Import Namespace="JallaRel.SQLite" %>
<script runat="server">
    // The Roles API goes to the role provider that web.config registers. The licence check in
    // SQLiteConnection.Open refuses here; the provider hands the refusal on as the inner exception.
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Roles.RoleExists("Admins"))
                Roles.CreateRole("Admins");
            Result.Text = "Roles: " + Server.HtmlEncode(String.Join(", ", Roles.GetAllRoles()));
        }
        catch (ProviderException ex)
        {
            Result.Text = Server.HtmlEncode(Roles.Provider.Name + ": " + ex.Message + " " +
                (ex.InnerException is SQLiteException ? "Open refused: no licence for this provider. " : "") +
                (ex.InnerException != null ? ex.InnerException.Message : ""));
        }
    }
</script>
<html>
<head><title>Roles</title></head>
<body>
    <h1>Roles</h1>
    <p><asp:Label ID="Result" runat="server" /></p>
    <p><a href="Default.aspx">Items</a></p>
</body>
</html>
