/*
 * Runs SQL text and stored procedures against the connection string from the application config.
 * Each call opens its own connection and closes it before returning, so no connection is shared
 * between calls. Callers get back a filled DataSet, a single scalar, or a procedure's affected-row
 * count.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace OBUCare.Core.Common
{
    /// <summary>
    /// Plain ADO.NET over the OBU_CARE connection string; ISSUE_RPT objects are reached by
    /// three-part names in the SQL text.
    /// </summary>
    public class DatabaseHelper
    {
        /// <summary>
        /// Read when each instance is constructed, so a missing OBU_CAREContext entry fails there
        /// rather than at the first query.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["OBU_CAREContext"].ConnectionString;

        public DataSet ExecuteSqlDataSet(string sql, params SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                // Fill opens and closes the still-closed connection itself, and each result set
                // becomes one table in ds.
                new SqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }

        public object ExecuteScalarSql(string sql)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                // Gives the first column of the first row, null when no row comes back, and
                // DBNull.Value for a SQL NULL.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Output parameters hold their values after the call.
        /// </summary>
        public int ExecuteProc(string procName, SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(procName, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
