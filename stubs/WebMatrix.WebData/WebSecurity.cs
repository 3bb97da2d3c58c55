// Stand-in for WebMatrix.WebData.WebSecurity (ASP.NET Simple Membership): only InitializeDatabaseConnection,
// as Filters/InitializeSimpleMembershipAttribute.cs calls it. It keeps what it is given and does nothing else.
namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        internal static string ConnectionStringName, UserTableName, UserIdColumn, UserNameColumn;
        internal static bool AutoCreateTables;

        public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn, string userNameColumn, bool autoCreateTables)
        {
            ConnectionStringName = connectionStringName;
            UserTableName = userTableName;
            UserIdColumn = userIdColumn;
            UserNameColumn = userNameColumn;
            AutoCreateTables = autoCreateTables;
        }
    }
}
