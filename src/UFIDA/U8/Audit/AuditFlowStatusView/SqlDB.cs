/*
 * Static helpers that run SQL through either SqlClient or OLE DB against one connection string
 * held in the static field constr. Callers must set constr through _ConnectString before using any
 * overload without a conStr argument. The SqlClient methods pass constr through OleToSqlCon to
 * strip the provider part, while the OleDb methods use constr as is. The overloads taking conStr
 * pass that string unchanged to either provider. Non-query and DataSet methods open and close
 * their own connection per call; reader methods leave the connection open and tie its lifetime to
 * the returned reader.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// Summary description for SqlDB.
    /// </summary>
    public class SqlDB
    {
        /// <summary>
        /// Static, so it is shared by every caller in the process, and setting it changes the
        /// connection for all later calls.
        /// </summary>
        private static string constr;

        static SqlDB()
        {
            //连接字符串可用静态方法设置
        }

        public static string _ConnectString
        {
            get
            {
                return constr;
            }
            set
            {
                constr = value;
            }
        }
        /// <summary>
        /// 执行一个不返回任何结果的SQL语句
        /// </summary>
        /// <param name="sqlStr"></param>
        public static void ExecNonQuery(string sqlStr)
        {
            // A connection is opened per call and closed in finally whether or not the command
            // succeeds. Conn stays null if the SqlConnection constructor throws, which is why it
            // is checked first.
            SqlConnection Conn = null;
            try
            {
                Conn = new SqlConnection(OleToSqlCon(constr));
                Conn.Open();
                SqlCommand cmd = new SqlCommand(sqlStr, Conn);
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }
        }
        /// <summary>
        /// 执行一条非查询SqlCommand
        /// </summary>
        /// <param name="cmd"></param>
        public static void ExecNonQuery(SqlCommand cmd)
        {
            SqlConnection Conn = null;
            try
            {
                Conn = new SqlConnection(OleToSqlCon(constr));
                Conn.Open();
                // The caller's command is given this connection, which is closed when the method
                // returns. The command must be given another open connection before it can run
                // again.
                cmd.Connection = Conn;
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }

        }
        /// <summary>
        /// 执行一个不返回任何结果的SQL语句
        /// </summary>
        /// <param name="sqlStr"></param>
        public static void ExecNonQuery(string conStr, string sqlStr)
        {
            SqlConnection Conn = null;
            try
            {
                // conStr goes to SqlConnection unchanged, so it must already be a SqlClient string
                // with no Provider entry.
                Conn = new SqlConnection(conStr);
                Conn.Open();
                SqlCommand cmd = new SqlCommand(sqlStr, Conn);
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }
        }
        /// <summary>
        /// 返回结果集,关闭连接时自动关闭Reader
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public static SqlDataReader GetDataReader(string sqlStr)
        {
            SqlConnection Conn = null;
            try
            {
                Conn = new SqlConnection(OleToSqlCon(constr));
                Conn.Open();
                SqlCommand cmd = new SqlCommand(sqlStr, Conn);
                // With CommandBehavior.CloseConnection the connection stays open after return and
                // is closed when the caller closes the reader. The caller therefore owns the
                // reader and must close it to release the connection.
                SqlDataReader sqlReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return sqlReader;
            }
            catch (SqlException e)
            {
                throw e;
            }

        }
        /// <summary>
        /// 返回结果集,关闭连接时自动关闭Reader
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public static SqlDataReader GetDataReader(SqlCommand cmd)
        {
            SqlConnection Conn = null;
            try
            {
                Conn = new SqlConnection(OleToSqlCon(constr));
                Conn.Open();
                cmd.Connection = Conn;
                SqlDataReader sqlReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return sqlReader;
            }
            catch (SqlException e)
            {
                throw e;
            }

        }
        /// <summary>
        /// 返回结果集DataSet
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public static DataSet GetDataSet(string sqlStr)
        {
            SqlConnection Conn = null;
            try
            {
                Conn = new SqlConnection(OleToSqlCon(constr));
                Conn.Open();
                SqlCommand cmd = new SqlCommand(sqlStr, Conn);
                // The adapter builds its own command from sqlStr and the open connection. Fill
                // reads all rows into a table named "t", and the DataSet stays usable after
                // finally closes the connection.
                SqlDataAdapter sqlAda = new SqlDataAdapter(sqlStr, Conn);
                DataSet ds = new DataSet();
                sqlAda.Fill(ds, "t");
                return ds;
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                Conn.Close();
            }
        }
        /// <summary>
        /// 执行一个不返回任何结果的SQL语句
        /// </summary>
        /// <param name="sqlStr"></param>
        public static void ExecOleNonQuery(string sqlStr)
        {
            OleDbConnection Conn = null;
            try
            {
                // constr is given to OleDbConnection as is, so it must keep its Provider entry.
                Conn = new OleDbConnection(constr);
                Conn.Open();
                OleDbCommand cmd = new OleDbCommand(sqlStr, Conn);
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }
        }
        /// <summary>
        /// 执行一条非查询OleDbCommand
        /// </summary>
        /// <param name="cmd"></param>
        public static void ExecOleNonQuery(OleDbCommand cmd)
        {
            OleDbConnection Conn = null;
            try
            {
                Conn = new OleDbConnection(constr);
                Conn.Open();
                cmd.Connection = Conn;
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }

        }
        /// <summary>
        /// 执行一个不返回任何结果的SQL语句
        /// </summary>
        /// <param name="sqlStr"></param>
        public static void ExecOleNonQuery(string conStr, string sqlStr)
        {
            OleDbConnection Conn = null;
            try
            {
                Conn = new OleDbConnection(conStr);
                Conn.Open();
                OleDbCommand cmd = new OleDbCommand(sqlStr, Conn);
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                if (Conn != null)
                {
                    Conn.Close();
                }
            }
        }
        /// <summary>
        /// 返回结果集,关闭连接时自动关闭Reader
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public static OleDbDataReader GetOleDbDataReader(string sqlStr)
        {
            OleDbConnection Conn = null;
            try
            {
                Conn = new OleDbConnection(constr);
                Conn.Open();
                OleDbCommand cmd = new OleDbCommand(sqlStr, Conn);
                // As with GetDataReader, the connection stays open until the caller closes the
                // returned reader.
                OleDbDataReader sqlReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return sqlReader;
            }
            catch (OleDbException oleDbe)
            {
                throw oleDbe;
            }

        }
        /// <summary>
        /// 返回结果集,关闭连接时自动关闭Reader
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public static OleDbDataReader GetOleDbDataReader(OleDbCommand cmd)
        {
            OleDbConnection Conn = null;
            try
            {
                Conn = new OleDbConnection(constr);
                Conn.Open();
                cmd.Connection = Conn;
                // ModelWriter's writeFile closes the reader it gets from here, and with
                // CloseConnection that also closes this connection.
                OleDbDataReader sqlReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return sqlReader;
            }
            catch (SqlException e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Drops everything up to the first ';', the OLE DB Provider part, so SqlConnection accepts
        /// the rest. With no ';', IndexOf returns -1 and the whole string is kept.
        /// </summary>
        private static string OleToSqlCon(string con)
        {
            // For example, "Provider=P;Data Source=S" gives index 10 and returns "Data Source=S".
            // If the first entry is not the provider, that entry is dropped instead.
            int index = con.IndexOf(";");
            string retstr = con.Substring(index + 1);
            return retstr;
        }

    }
}
