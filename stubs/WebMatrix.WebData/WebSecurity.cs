// Stand-in for WebMatrix.WebData.WebSecurity (ASP.NET Simple Membership): only InitializeDatabaseConnection,
// as Filters/InitializeSimpleMembershipAttribute.cs calls it. It does nothing: the program signs in through its own login.
namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn, string userNameColumn, bool autoCreateTables)
        {
        }
    }
}
