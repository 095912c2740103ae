/*
 * Runs database work for account management: SqlServRunner talks to the local SQL Server through
 * Windows authentication, and AccessRunner reads .mdb files through the Jet OLE DB provider. Every
 * SqlServRunner call opens its own connection from the string fixed in the constructor, so an
 * instance holds no open connection between calls. Non-query commands go through the private
 * Execute. It can wrap the batch in a transaction, reports failure as false plus a message, and
 * writes the failing SQL to the account log. Database names are bracket-quoted into the text,
 * while values travel as SqlParameter objects.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// 数据库执行接口
    /// </summary>
    public interface IDBRunner
    {
        bool ExistsDataBase(string dbName);
        bool BackupDataBase(string dbName, string fileName, out string smsg);
        bool RemoveDataBase(string dbName, out string smsg);
        DataTable QueryToDataTable(string sql, params SqlParameter[] paras);
        bool ExecuteSQL(string sql, bool bTrans, params SqlParameter[] paras);
        bool ExecuteSQLWithoutTimeOut(string sql, bool bTrans);
        string GetVersion();
    }

    /// <summary>
    /// 本机SQL Server(Windows身份验证)
    /// </summary>
    public class SqlServRunner : IDBRunner
    {
        private string m_connectionString;

        public SqlServRunner(string dbName)
        {
            // The instance part from WebAPICommon.GetSQLDefultInstance is appended straight after
            // '.', the local machine, with no separator added here. A null or empty dbName
            // connects to master.
            m_connectionString = string.Format("Data Source=.{0};Initial Catalog={1};Integrated Security=SSPI",
                WebAPICommon.GetSQLDefultInstance(), string.IsNullOrEmpty(dbName) ? "master" : dbName);
        }

        public bool ExistsDataBase(string dbName)
        {
            // The master.. prefix makes the lookup work whatever catalog the connection opened.
            // Any matching row means the database exists.
            DataTable dt = QueryToDataTable("select name from master..sysdatabases where name=@name", new SqlParameter("@name", dbName));
            return dt.Rows.Count > 0;
        }

        public bool BackupDataBase(string dbName, string fileName, out string smsg)
        {
            // A closing bracket in the name is doubled, so a]b becomes [a]]b]. WITH INIT
            // overwrites backup sets already in the file. The command runs outside a transaction
            // with no timeout, which matters because BACKUP is not allowed inside a user
            // transaction.
            return Execute("backup database [" + dbName.Replace("]", "]]") + "] to disk=@file with init", false, 0, out smsg, new SqlParameter("@file", fileName));
        }

        public bool RemoveDataBase(string dbName, out string smsg)
        {
            string name = "[" + dbName.Replace("]", "]]") + "]";
            // Switching to single-user with immediate rollback disconnects other sessions, so the
            // DROP in the same batch can proceed.
            return Execute("alter database " + name + " set single_user with rollback immediate drop database " + name, false, 0, out smsg);
        }

        public DataTable QueryToDataTable(string sql, params SqlParameter[] paras)
        {
            // The connection is never opened here; SqlDataAdapter.Fill opens and closes it itself.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(paras);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        public bool ExecuteSQL(string sql, bool bTrans, params SqlParameter[] paras)
        {
            string smsg;
            // Uses a 30-second timeout and discards the message, so callers see only the bool. The
            // error text still reaches the log through Execute.
            return Execute(sql, bTrans, 30, out smsg, paras);
        }

        public bool ExecuteSQLWithoutTimeOut(string sql, bool bTrans)
        {
            string smsg;
            return Execute(sql, bTrans, 0, out smsg);
        }

        /// <summary>
        /// 主版本号(如 10、11)，对应账套模板 AcctData{版本}_Data.Dat
        /// </summary>
        public string GetVersion()
        {
            DataTable dt = QueryToDataTable("select cast(serverproperty('productversion') as varchar(50)) as ver");
            string ver = dt.Rows[0]["ver"].ToString();
            // For a product version such as 11.0.2100.60 this returns 11, the digits before the
            // first dot.
            return ver.Substring(0, ver.IndexOf('.'));
        }

        private bool Execute(string sql, bool bTrans, int timeOut, out string smsg, params SqlParameter[] paras)
        {
            smsg = "";
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                SqlTransaction trans = null;
                try
                {
                    conn.Open();
                    if (bTrans)
                    {
                        trans = conn.BeginTransaction();
                    }
                    SqlCommand cmd = new SqlCommand(sql, conn, trans);
                    // A timeout of 0 means the command waits without limit.
                    cmd.CommandTimeout = timeOut;
                    cmd.Parameters.AddRange(paras);
                    cmd.ExecuteNonQuery();
                    if (trans != null)
                    {
                        // Committing only after ExecuteNonQuery finishes makes a multi-statement
                        // batch all-or-nothing when bTrans is true.
                        trans.Commit();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    smsg = e.Message;
                    GFunction.WriteAcctLog("执行SQL出错：" + e.Message + "\r\n" + sql);
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Access(.mdb)查询
    /// </summary>
    public class AccessRunner
    {
        private string m_connectionString;

        /// <param name="dbFile">数据库文件</param>
        /// <param name="sysDBFile">工作组信息文件(与数据库文件相同时不另设)</param>
        public AccessRunner(string dbFile, string sysDBFile)
        {
            m_connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbFile;
            // The paths are compared case-insensitively. Paths that differ only in letter case
            // count as the same file, and no workgroup file is added.
            if (!string.Equals(dbFile, sysDBFile, StringComparison.OrdinalIgnoreCase))
            {
                m_connectionString += ";Jet OLEDB:System Database=" + sysDBFile;
            }
        }

        public DataTable QueryToDataTable(string sql)
        {
            using (OleDbConnection conn = new OleDbConnection(m_connectionString))
            {
                DataTable dt = new DataTable();
                new OleDbDataAdapter(sql, conn).Fill(dt);
                return dt;
            }
        }
    }
}
