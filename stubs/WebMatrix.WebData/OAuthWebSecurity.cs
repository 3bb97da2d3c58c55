// Stand-in for Microsoft.Web.WebPages.OAuth (ASP.NET Web Pages OAuth sign-in): the project only names the
// namespace in a using (Filters/InitializeSimpleMembershipAttribute.cs), so this one empty type makes it resolve.
namespace Microsoft.Web.WebPages.OAuth
{
    public static class OAuthWebSecurity
    {
    }
}
