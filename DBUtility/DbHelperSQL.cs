/*
 * Runs SQL Server statements and stored procedures against the connection string read from
 * configuration. Each call opens its own connection and disposes it, except ExecuteReader, which
 * hands ownership to the returned reader. Statement methods pass their parameters through
 * PrepareCommand, which turns null inputs into DBNull. After executing, they clear the command's
 * parameter collection so the same SqlParameter objects can be added to another command. GetSingle
 * feeds Exists, and GetDBName parses the same connection string.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// ADO.NET helper over SQL Server; the connection string is the appSettings key "ConnectionString".
    /// </summary>
    public static class DbHelperSQL
    {
        public static string connectionString
        {
            // The setting is read again on every access, so a configuration change is picked up by
            // the next call.
            get { return ConfigurationManager.AppSettings["ConnectionString"]; }
        }

        /// <summary>
        /// ADO.NET treats a parameter whose Value is null as not supplied. Setting DBNull.Value
        /// sends SQL NULL instead, and this applies only to Input and InputOutput parameters. A
        /// null array adds nothing.
        /// </summary>
        private static void PrepareCommand(SqlCommand cmd, SqlParameter[] cmdParms)
        {
            if (cmdParms == null) return;
            foreach (SqlParameter parm in cmdParms)
            {
                if ((parm.Direction == ParameterDirection.Input || parm.Direction == ParameterDirection.InputOutput) && parm.Value == null)
                    parm.Value = DBNull.Value;
                cmd.Parameters.Add(parm);
            }
        }

        public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            {
                PrepareCommand(cmd, cmdParms);
                connection.Open();
                int rows = cmd.ExecuteNonQuery();
                // A SqlParameter can belong to only one command's collection, so clearing it here
                // lets the caller reuse the parameter array in a later call.
                cmd.Parameters.Clear();
                return rows;
            }
        }

        public static int ExecuteSqlLongTime(string SQLString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            {
                // 600 seconds, instead of the 30-second ADO.NET default, for statements expected
                // to run long. This method takes no parameters.
                cmd.CommandTimeout = 600;
                connection.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            {
                PrepareCommand(cmd, cmdParms);
                connection.Open();
                object obj = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                // ExecuteScalar gives null when there are no rows and DBNull when the first column
                // is NULL. Both become null here, so callers test for a single null.
                return (obj == null || obj == DBNull.Value) ? null : obj;
            }
        }

        public static bool Exists(string strSql, params SqlParameter[] cmdParms)
        {
            object obj = GetSingle(strSql, cmdParms);
            // The first value of the query must parse as an integer. A count of 0, no rows or NULL
            // all give false, any non-zero count gives true, and a non-numeric value throws
            // FormatException.
            return obj != null && int.Parse(obj.ToString()) != 0;
        }

        public static SqlDataReader ExecuteReader(string SQLString, params SqlParameter[] cmdParms)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(SQLString, connection);
            PrepareCommand(cmd, cmdParms);
            connection.Open();
            // With CloseConnection, disposing or closing the returned reader also closes the
            // connection. The caller must do so, because nothing here closes it.
            SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            cmd.Parameters.Clear();
            return reader;
        }

        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                PrepareCommand(cmd, cmdParms);
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, and the result lands in a table
                // named "ds", the DataSet's first table.
                da.Fill(ds, "ds");
                cmd.Parameters.Clear();
                return ds;
            }
        }

        public static int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(storedProcName, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (SqlParameter parameter in parameters)
                {
                    // Unlike PrepareCommand, only pure Input parameters with a null Value get
                    // DBNull here. The loop also requires every element to be a SqlParameter, or
                    // the cast throws.
                    if (parameter.Direction == ParameterDirection.Input && parameter.Value == null)
                        parameter.Value = DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                connection.Open();
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
        }

        public static string GetDBName()
        {
            // Gives the database name from the connection string, or an empty string when it names
            // none.
            return new SqlConnectionStringBuilder(connectionString).InitialCatalog;
        }
    }
}
