/*
 * Action filter that prepares the SimpleMembership store once per application start, before the
 * first filtered action runs. OnActionExecuting calls LazyInitializer.EnsureInitialized, which
 * builds a single SimpleMembershipInitializer under a shared lock. Its constructor turns off the
 * Entity Framework initializer for ISSUE_RPTContext, creates the database if it is missing, and
 * maps WebSecurity onto the OPERATOR table. Any failure is rethrown as an
 * InvalidOperationException that wraps the cause.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading;
using System.Web.Mvc;
using System.Web.Security;
using Microsoft.Web.WebPages.OAuth;
using WebMatrix.WebData;
using OBUCare.Core.DataAccess;
using OBUCare.Web.Models;


namespace OBUCare.Web.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method,
        AllowMultiple = false, Inherited = true)]
    public sealed class InitializeSimpleMembershipAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// These statics are shared by all filter instances. If the initializer's constructor
        /// throws, the flag stays false and the next request tries again.
        /// </summary>
        private static SimpleMembershipInitializer _initializer;
        private static object _initializerLock = new object();
        private static bool _isInitialized;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Ensure ASP.NET Simple Membership is initialized only once per app start
            LazyInitializer.EnsureInitialized(ref _initializer, ref _isInitialized, ref _initializerLock);
        }

        private class SimpleMembershipInitializer
        {
            public SimpleMembershipInitializer()
            {
                // Passing null stops Entity Framework from running its own create or migrate logic
                // when the context is first used.
                Database.SetInitializer<ISSUE_RPTContext>(null);
                
                try
                {
                    using (ISSUE_RPTContext context = new ISSUE_RPTContext())
                    {
                        if (!context.Database.Exists())
                        {
                            // Create the SimpleMembership database without Entity Framework migration schema
                            ((IObjectContextAdapter)context).ObjectContext.CreateDatabase();
                        }
                    }

                    // Points WebSecurity at the OPERATOR table through the ISSUE_RPTContext
                    // connection string. autoCreateTables lets it add its own membership tables
                    // when they are absent.
                    WebSecurity.InitializeDatabaseConnection("ISSUE_RPTContext", "OPERATOR", "OPERATOR_NO", "OPERATOR_PASSWORD", autoCreateTables: true);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("The ASP.NET Simple Membership database could not be initialized. For more information, please see http://go.microsoft.com/fwlink/?LinkId=256588", ex);
                }
            }
        }
    }
}
