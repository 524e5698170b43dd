/*
 * Runs one query on SQL Server and hands its rows back in a new DataTable through the ref
 * argument, disposing the connection and adapter afterwards.
 */
using System.Data;
using System.Data.SqlClient;

namespace Kingdee.ERP.BI.Data
{
    /// <summary>
    /// 数据库访问
    /// </summary>
    public class DbUtils
    {
        /// <summary>
        /// 执行查询，结果放入新的DataTable
        /// </summary>
        public static void RunSelectCommand(string connectionString, string sql, ref DataTable dt)
        {
            // Replaces whatever table the caller passed, so earlier rows never mix in.
            dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection))
            {
                adapter.Fill(dt);
            }
        }
    }
}
