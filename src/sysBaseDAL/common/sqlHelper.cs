/*
 * Runs query text against the stored SQL Server connection string, returning results as a DataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace sysBaseDAL.common
{
    public class sqlHelper
    {
        private string connectionString;

        public sqlHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet getTablesData(string strSql)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlDataAdapter da = new SqlDataAdapter(strSql, conn);
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself; each result set becomes one table.
                da.Fill(ds);
                return ds;
            }
        }
    }
}
