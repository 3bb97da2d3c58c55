/*
 * Defines an Entity Framework context that exposes OPERATOR rows as user profiles, plus a plain
 * holder for one external login's provider and user id.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Web.Security;
using WebMatrix.WebData;
using System.Web.Caching;
using OBUCare.Core.Models;
using System.Transactions;

namespace OBUCare.Web.Models
{
    public class UsersContext : DbContext
    {
        /// <summary>
        /// Entity Framework reads "ISSUE_RPTContext" as a connection string name or a database
        /// name.
        /// </summary>
        public UsersContext()
            : base("ISSUE_RPTContext")
        {
        }

        public DbSet<OPERATOR> UserProfiles { get; set; }
    }

    public class ExternalLogin
    {
        public string Provider { get; set; }
        public string ProviderDisplayName { get; set; }
        public string ProviderUserId { get; set; }
    }
}
