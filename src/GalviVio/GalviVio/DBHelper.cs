/*
 * Static ADO.NET helpers for SQL Server. Each query method builds a connection from the shared
 * ConnectionString, opens it, runs one command with a one-hour timeout, and disposes the
 * connection when its using block ends, so no connection outlives a call. The overloads come in
 * pairs, with and without a SqlParameter array, and in two kinds: stored-procedure name or T-SQL
 * text. Results are returned as affected-row counts, a scalar, a filled DataTable, or that table's
 * first row. Small extension methods let commands and parameters be configured in one chained
 * expression.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GalviVio
{
    public static class DBHelper
    {
        /// <summary>
        /// Read on each GetConnection call, so assigning it at startup changes all later
        /// connections.
        /// </summary>
        public static string ConnectionString = "Server=db.example;Database=<database>;User ID=<user>;Password=<password>";

        public static SqlConnection GetConnection()
        {
            // Returns an unopened connection; the caller opens it and owns its disposal.
            return new SqlConnection(DBHelper.ConnectionString);
        }

        /// <summary>
        /// CommandTimeout is in seconds, so 3600 lets a command run up to one hour before SqlClient
        /// throws; returning cmd allows chaining straight after the constructor.
        /// </summary>
        public static SqlCommand AddTimeout(this SqlCommand cmd)
        {
            cmd.CommandTimeout = 3600;
            return cmd;
        }

        /// <summary>
        /// Fills a new DataTable through SqlDataAdapter. Every caller passes a command whose
        /// connection is already open; Fill leaves an open connection open, and the caller's using
        /// block closes it. An empty result gives a table with zero rows, not null.
        /// </summary>
        public static DataTable ExecuteDataTable(this SqlCommand cmd)
        {
            DataTable dt = new DataTable();

            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
            {
                sda.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Sets Value and returns the same parameter, so it can be built inside an argument list.
        /// </summary>
        public static SqlParameter SetValue(this SqlParameter sp, object value)
        {
            sp.Value = value;
            return sp;
        }

        /// <summary>
        /// Also returns the same instance; setting DbType adjusts the parameter's SqlDbType to
        /// match.
        /// </summary>
        public static SqlParameter SetDbType(this SqlParameter sp, DbType dbType)
        {
            sp.DbType = dbType;
            return sp;
        }

        #region 执行存储过程

        /// <summary>
        /// 执行不含参数的存储过程，并返回结果
        /// </summary>
        /// <param name="proc">过程名</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery_ForProc(string proc)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                // proc is a procedure name, not SQL text; the returned count comes from the server
                // and is -1 when the procedure sets NOCOUNT ON.
                cmd.CommandType = CommandType.StoredProcedure;

                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行有参数的存储过程，并返回结果
        /// </summary>
        /// <param name="proc">过程名</param>
        /// <param name="spArr">参数数组</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery_ForProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                cmd.CommandType = CommandType.StoredProcedure;
                // A SqlParameter can belong to only one command, so each call needs fresh
                // parameter objects, as the callers here build inline.
                cmd.Parameters.AddRange(spArr);

                return cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region 执行脚本语句，并返回结果

        /// <summary>
        /// 执行非查询语句，并返回结果
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                // Affected-row count for INSERT, UPDATE and DELETE; -1 for other statements.
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行非查询语句，并返回结果
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <param name="spArr">参数数组</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                cmd.Parameters.AddRange(spArr);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询语句，并返回查询结果
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <returns>返回object类型的查询结果</returns>
        public static object ExecuteScalar(string sql)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                // First column of the first row; any other rows and columns are ignored.
                object res = cmd.ExecuteScalar();
                return res;
            }
        }

        /// <summary>
        /// 执行查询语句，并返回查询结果
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <param name="spArr">参数数组</param>
        /// <returns>返回object类型的查询结果</returns>
        public static object ExecuteScalar(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                cmd.Parameters.AddRange(spArr);
                // null when no row matches and DBNull.Value when the cell is SQL NULL; messageHelp
                // treats null as an unknown lab id.
                object res = cmd.ExecuteScalar();
                return res;
            }
        }

        #endregion

        #region 获得数据表格

        #region 存储过程

        /// <summary>
        /// 执行不带参数的存储过程，并返回数据表格
        /// </summary>
        /// <param name="proc">存储过程名</param>
        /// <returns>查询记录，并返回DataTable</returns>
        public static DataTable GetDataTableByProc(string proc)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                cmd.CommandType = CommandType.StoredProcedure;
                // The connection is still open here, which ExecuteDataTable needs; the using block
                // closes it after the table is filled.
                DataTable dt = cmd.ExecuteDataTable();
                return dt;
            }
        }

        /// <summary>
        /// 执行带参数的存储过程，并返回数据表格
        /// </summary>
        /// <param name="proc">存储过程名</param>
        /// <param name="spArr">参数数组</param>
        /// <returns>查询记录，并返回DataTable</returns>
        public static DataTable GetDataTableByProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddRange(spArr);

                DataTable dt = cmd.ExecuteDataTable();
                return dt;
            }
        }
        #endregion

        #region 脚本


        /// <summary>
        /// 执行脚本查询语句，并返回DataTable
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <returns>返回DataTable类型的查询结果</returns>
        public static DataTable GetDataTableBySql(string sql)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                DataTable dt = cmd.ExecuteDataTable();
                return dt;
            }
        }

        /// <summary>
        /// 获得第一张表的第一行
        /// </summary>
        public static DataRow GetDataRowBySql(string sql)
        {
            // The whole result is loaded before row 0 is taken; an empty result returns null.
            DataTable dt = GetDataTableBySql(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // The row keeps its table's columns, so values can be read by column name.
                return dt.Rows[0];
            }
        }

        /// <summary>
        /// 执行脚本查询，并返回DataTable
        /// </summary>
        /// <param name="sql">T-SQL脚本</param>
        /// <param name="spArr">参数数组</param>
        /// <returns>返回DataTable类型的查询结果</returns>
        public static DataTable GetDataTableBySql(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                cmd.Parameters.AddRange(spArr);
                DataTable dt = cmd.ExecuteDataTable();
                return dt;
            }
        }

        /// <summary>
        /// 获得第一张表的第一行
        /// </summary>
        public static DataRow GetDataRowBySql(string sql, params SqlParameter[] spArr)
        {
            // Parameterized form of the overload above; null means no row matched.
            DataTable dt = GetDataTableBySql(sql, spArr);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.Rows[0];
            }
        }
        #endregion

        #endregion
    }
}
