/*
 * Wraps ADO.NET access to SQL Server around one stored connection string, running raw SQL text.
 * Most methods open a fresh SqlConnection per call and close it before returning. BeginTrans
 * instead hands out a transaction whose connection stays open; the caller finishes it with
 * CommitTrans or RollbackTrans, which close that connection, and may pass it to the transactional
 * ExecuteSqlWithGo overload in between. The script methods split text at go lines and run each
 * batch in turn, on a given transaction, on autocommit, or inside a transaction of their own. Most
 * methods rethrow a SqlException as a plain Exception carrying only its message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
   public class SQLDBHelper
    {
        /// <summary>
        /// Every connection is built from this value at call time, so changing it affects only
        /// later calls.
        /// </summary>
        public string m_connectionString = "";
        public SQLDBHelper(string sConn)
        {
            m_connectionString = sConn;
        }
        #region 查询数据,返回DataTable
        /// <summary>
        /// 查询数据,返回DataTable
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public DataTable QueryToDataTable(string sql)
        {
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                // Created outside the try so it can be returned after the finally block. A query
                // with no rows still yields a table with its columns but no rows.
                DataTable dt = new DataTable();
                try
                {
                    connection.Open();
                    SqlDataAdapter da = new SqlDataAdapter(sql, connection);
                da.Fill(dt);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Only the message text is carried on; the SqlException itself, with its error
                    // number, is not attached.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();

                }
                return dt;
            }

        }

        #endregion

        #region 事务
        /// <summary>
        /// 开始一个事务
        /// </summary>
        /// <returns></returns>
        public SqlTransaction BeginTrans()
        {
            // Not disposed here: the connection lives on through the returned transaction's
            // Connection property until CommitTrans or RollbackTrans closes it.
            SqlConnection connection = new SqlConnection(m_connectionString);
            connection.Open();

            return connection.BeginTransaction();
        }

        /// <summary>
        /// 回滚一个事务
        /// </summary>
        /// <param name="sqlTrans"></param>
        public void RollbackTrans(SqlTransaction sqlTrans)
        {
            SqlConnection connection = sqlTrans.Connection;
            sqlTrans.Rollback();

            // After Commit or Rollback completes, SqlTransaction.Connection returns null, so the
            // connection is taken beforehand and closed here.
            if (connection != null)
            {
                connection.Close();
                connection.Dispose();
            }

            sqlTrans.Dispose();
        }

        /// <summary>
        /// 提交一个事务
        /// </summary>
        /// <param name="sqlTrans"></param>
        public void CommitTrans(SqlTransaction sqlTrans)
        {
            // Taken before Commit for the same reason given in RollbackTrans.
            SqlConnection connection = sqlTrans.Connection;
            sqlTrans.Commit();

            if (connection != null)
            {
                connection.Close();
                connection.Dispose();
            }

            sqlTrans.Dispose();
        }
        #endregion

        #region 执行增删改SQL
        /// <summary>
        /// 执行增删改Sql语句
        /// </summary>
        /// <param name="sql"></param>
        public void ExecuteSQL(string sql)
        {
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = connection.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();

                }
            }
        }
        public object ExecuteScalar(string sql)
        {
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = connection.CreateCommand();
                    cmd.CommandText = sql;
                    // Yields the first column of the first row, or null when there are no rows;
                    // the finally block still closes the connection after the value is produced.
                    return cmd.ExecuteScalar();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();

                }
            }
        }
        #endregion

        #region 带Go的sql语句执行
        /// <summary>
        /// 执行带go的脚本语句
        /// </summary>
        /// <param name="sqlTrans">事务</param>
        /// <param name="sql">脚本语句</param>
        public void ExecuteSqlWithGo(SqlTransaction sqlTrans, string sql)
        {
            try
            {
                // The command uses the caller's transaction and its open connection, so nothing is
                // committed or closed here; the caller must still call CommitTrans or
                // RollbackTrans.
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = sqlTrans.Connection;
                cmd.Transaction = sqlTrans;
                // Splits at a CRLF followed by optional whitespace and go in any case. For "select
                // 1\r\nGO\r\nselect 2" the parts are "select 1" and "\r\nselect 2". Only CRLF
                // breaks match, and a go on the very first line is not a split point because Trim
                // removed any break before it.
                string[] tSplit = Regex.Split(sql.Trim(), "\r\n\\s*go", RegexOptions.IgnoreCase);
                foreach (string splitsql in tSplit)
                {
                    // Parts whose trimmed text is empty or one character long are skipped, so a
                    // trailing go leaves no empty batch to execute.
                    if (splitsql.Trim().Length > 1 && splitsql.Trim() != "\r\n")
                    {
                        // One command object is reused; each batch replaces its text and runs in
                        // order, and an exception stops the remaining batches.
                        cmd.CommandText = splitsql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 执行带go的脚本语句，不开启事务
        /// </summary>
        /// <param name="sql"></param>
        public void ExecuteSqlWithGo(string sql)
        {
            int iResult = 0;
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;                
                try
                {
                    // Same splitting as the transactional overload, but with no transaction each
                    // batch commits on its own, so batches run before a failure stay applied.
                    string[] tSplit = Regex.Split(sql.Trim(), "\r\n\\s*go", RegexOptions.IgnoreCase);
                    foreach (string splitsql in tSplit)
                    {
                        if (splitsql.Trim().Length > 1 && splitsql.Trim() != "\r\n")
                        {
                            cmd.CommandText = splitsql;
                            iResult = cmd.ExecuteNonQuery();
                        }
                    }                    
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// 开启事务进行支持批量操作需要回滚的，服务端需要
        /// </summary>
        /// <param name="sql"></param>
        public void ExecuteSqlWithGoUseTran(string sql)
        {
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                // All batches share this one transaction, so they commit together only after the
                // last batch succeeds.
                SqlTransaction tran = connection.BeginTransaction();
                cmd.Transaction = tran;
                try
                {
                    string[] tSplit = Regex.Split(sql.Trim(), "\r\n\\s*go", RegexOptions.IgnoreCase);
                    foreach (string splitsql in tSplit)
                    {
                        if (splitsql.Trim().Length > 1 && splitsql.Trim() != "\r\n")
                        {
                            cmd.CommandText = splitsql;
                            cmd.ExecuteNonQuery();

                        }
                    }
                    tran.Commit();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Rolls back before rethrowing, so changes from batches that already ran are
                    // undone, not only the failing one.
                    tran.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
        }
        #endregion
    }
}
