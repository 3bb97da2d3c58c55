/*
 * Sends info and error messages to a single log4net logger named OBUCare.
 */
using System;
using log4net;

namespace OBUCare.Core.Common
{
    /// <summary>
    /// Writes through log4net, configured once from the application's config file.
    /// </summary>
    public static class TraceHelper
    {
        private static readonly ILog log;

        /// <summary>
        /// The static constructor makes sure the configuration is read before log is first used.
        /// </summary>
        static TraceHelper()
        {
            log4net.Config.XmlConfigurator.Configure();
            log = LogManager.GetLogger("OBUCare");
        }

        public static void TraceInfo(string format, params object[] args)
        {
            // format follows string.Format rules, so args must match its placeholders.
            log.InfoFormat(format, args);
        }

        public static void TraceError(string message, Exception ex)
        {
            log.Error(message, ex);
        }
    }
}
