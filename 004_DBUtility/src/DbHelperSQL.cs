/*
 * Wraps ADO.NET calls against SQL Server using one connection string read from configuration. Each
 * public method opens its own connection, sends the command through PrepareCommand to set text,
 * transaction and parameters, runs it, and then clears the parameter list so the caller's
 * SqlParameter objects are free to be added to another command. ExecuteReader is the exception:
 * its connection stays open until the caller closes the returned reader. Batch writes go through
 * ExecuteSqlTranWithIndentity, which shares one command and one transaction across all statements.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// 数据访问类(SQL Server),连接串取 connectionStrings 的 ConnectionString
    /// </summary>
    public static class DbHelperSQL
    {
        /// <summary>
        /// Read once when the type initializes. The null-conditional yields null instead of
        /// throwing when the ConnectionString entry is absent.
        /// </summary>
        public static readonly string connectionString = ConfigurationManager.ConnectionStrings["ConnectionString"]?.ConnectionString;

        /// <summary>
        /// 当前连接的数据库名
        /// </summary>
        public static string GetDBName()
        {
            // Parses the connection string rather than asking the server, so it returns the
            // Initial Catalog keyword value, or an empty string when the string sets none.
            return new SqlConnectionStringBuilder(connectionString).InitialCatalog;
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
        {
            // Fixed 30-second command timeout for ordinary statements.
            return Execute(SQLString, 30, cmdParms);
        }

        /// <summary>
        /// 执行耗时的SQL语句(升级表结构等)，不限超时
        /// </summary>
        public static int ExecuteSqlLongTime(string SQLString)
        {
            // A CommandTimeout of 0 makes the command wait indefinitely. No parameters are passed,
            // so the SQL must be complete text.
            return Execute(SQLString, 0);
        }

        /// <summary>
        /// Shared body of ExecuteSql and ExecuteSqlLongTime. The timeout is set after
        /// PrepareCommand, which does not touch it.
        /// </summary>
        private static int Execute(string SQLString, int timeout, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                cmd.CommandTimeout = timeout;
                // Returns the number of rows affected. SQL Server reports -1 for statements that
                // count no rows, such as DDL.
                int rows = cmd.ExecuteNonQuery();
                // Detaches the parameters, because a SqlParameter still held by one command's
                // collection cannot be added to another.
                cmd.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列；无行或为DBNull时返回null
        /// </summary>
        public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                object obj = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                // Both no rows (ExecuteScalar gives null) and a SQL NULL in the first cell come
                // back as null, so callers test for null alone.
                return (obj == null || obj == DBNull.Value) ? null : obj;
            }
        }

        /// <summary>
        /// select count(1) 语句，计数大于0为真
        /// </summary>
        public static bool Exists(string strSql, params SqlParameter[] cmdParms)
        {
            object obj = GetSingle(strSql, cmdParms);
            // Convert.ToInt64 accepts int, bigint or decimal counts. Null, meaning no row, counts
            // as false.
            return obj != null && Convert.ToInt64(obj) > 0;
        }

        /// <summary>
        /// 返回SqlDataReader，关闭Reader时关闭连接
        /// </summary>
        public static SqlDataReader ExecuteReader(string SQLString, params SqlParameter[] cmdParms)
        {
            // The connection is not in a using block because the reader must outlive this method.
            // CommandBehavior.CloseConnection hands the connection to the reader, so closing the
            // reader closes it.
            SqlConnection connection = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return myReader;
            }
            catch
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is closed here before the original exception is rethrown.
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// 执行查询语句，返回DataSet
        /// </summary>
        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            // The adapter runs the select through cmd. PrepareCommand has already opened the
            // connection, so Fill leaves it open and the using block closes it.
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                DataSet ds = new DataSet();
                // The first result set becomes table "ds". Any further result sets become ds1, ds2
                // and so on.
                da.Fill(ds, "ds");
                cmd.Parameters.Clear();
                return ds;
            }
        }

        /// <summary>
        /// 在一个事务中依次执行多条SQL语句，出错时回滚
        /// </summary>
        public static void ExecuteSqlTranWithIndentity(List<CommandInfo> SQLStringList)
        {
            // The connection is opened before BeginTransaction. Each PrepareCommand call then
            // finds it open and only attaches trans.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlTransaction trans = conn.BeginTransaction())
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        // Statements run in list order on one reused command. Clearing after each
                        // statement lets the next CommandInfo bring its own parameters. An empty
                        // list simply commits an empty transaction.
                        foreach (CommandInfo myDE in SQLStringList)
                        {
                            PrepareCommand(cmd, conn, trans, myDE.CommandText, myDE.Parameters);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        // A failure in any statement undoes every earlier statement in the list,
                        // and the original exception goes on to the caller.
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 执行存储过程，返回影响的行数
        /// </summary>
        public static int RunProcedure(string storedProcName, SqlParameter[] parameters)
        {
            int rowsAffected;
            // Discards the procedure's RETURN value and hands back only the affected-row count.
            RunProcedure(storedProcName, parameters, out rowsAffected);
            return rowsAffected;
        }

        /// <summary>
        /// 执行存储过程，返回存储过程的返回值，rowsAffected 为影响的行数
        /// </summary>
        public static int RunProcedure(string storedProcName, SqlParameter[] parameters, out int rowsAffected)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand())
            {
                PrepareCommand(command, connection, null, storedProcName, parameters);
                // Must follow PrepareCommand, which always resets CommandType to Text.
                command.CommandType = CommandType.StoredProcedure;
                // An extra Int parameter captures the procedure's RETURN code. It is appended
                // after the caller's parameters and read back by the name ReturnValue.
                command.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
                // Counts rows changed by statements inside the procedure. It is -1 when no counted
                // statement runs, for example under SET NOCOUNT ON.
                rowsAffected = command.ExecuteNonQuery();
                object ret = command.Parameters["ReturnValue"].Value;
                // A procedure with no RETURN statement yields 0 from SQL Server. A value that is
                // not an int also falls back to 0.
                int result = ret is int ? (int)ret : 0;
                command.Parameters.Clear();
                return result;
            }
        }

        /// <summary>
        /// Common setup for every command. It opens the connection only when it is not already
        /// open, which lets the transaction path pass an open connection with a live transaction.
        /// </summary>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {
                foreach (SqlParameter parameter in cmdParms)
                {
                    // Null entries in the array are skipped rather than added.
                    if (parameter == null) continue;
                    // A C# null Value would make SQL Server treat the parameter as not supplied.
                    // DBNull.Value sends SQL NULL instead. Output and return parameters are left
                    // as they are.
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && parameter.Value == null)
                        parameter.Value = DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
            }
        }
    }
}
