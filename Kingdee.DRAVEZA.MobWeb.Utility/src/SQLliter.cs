/*
 * Wraps access to one SQLite database file whose encryption key is derived from that file's
 * creation time. The constructor builds the connection string and computes the key. Each query or
 * statement method then opens its own keyed connection through GetSQLiteCnn and disposes it when
 * done. The transaction methods are the exception: OpenTrans hands back a transaction whose
 * connection the caller must commit and close. SetSQLitePassWord is the step that first applies
 * the key to a plain file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    public class SQLliter
    {
        private string m_dbCnnSqlPath;
        private string m_dbPath;
        /// <summary>
        /// Static, so all instances share it: the first key computed is kept for every later
        /// instance, whatever path that instance was given.
        /// </summary>
        private static string m_dbPassword;
        public SQLliter(string sqliteDbPath)
        {
            m_dbPath = sqliteDbPath;
            m_dbCnnSqlPath = string.Format("Data Source = {0}; Version = 3;", sqliteDbPath);
            // Must run after m_dbPath is set, because the key comes from that file's timestamp; if
            // the file does not exist yet, no key is computed.
            CalcDBPassword();
        }

        public void SetSQLitePassWord()
        {
            // Opens without SetPassword, so it expects an unencrypted file; ChangePassword then
            // encrypts it with the derived key, which later connections from GetSQLiteCnn rely on.
            using (SQLiteConnection cnn = new SQLiteConnection(m_dbCnnSqlPath))
            {
                cnn.Open();
                cnn.ChangePassword(m_dbPassword);
                cnn.Close();
            }
        }

        public SQLiteConnection GetSQLiteCnn()
        {
            // Returns an already opened connection, which the caller owns and must dispose.
            SQLiteConnection cnn = new SQLiteConnection(m_dbCnnSqlPath);
            cnn.SetPassword(m_dbPassword);
            cnn.Open();
            return cnn;
        }
        public object ExecuteScalar(string sqltxt)
        {
            return this.ExecuteScalar(sqltxt, null);
        }
        public object ExecuteScalar(string sqltxt, Dictionary<string, string> paras)
        {
            using (SQLiteConnection cnn = GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqltxt;
                if (paras != null)
                {
                    foreach (KeyValuePair<string, string> p in paras)
                    {
                        // Every value is bound as a string under its key as given, so the
                        // dictionary keys must match the parameter names in the SQL text, such as
                        // "@id".
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    }
                }
                return cmd.ExecuteScalar();
            }
        }
        public void ExecuteSQL(string sqltxt)
        {
            ExecuteSQL_Para(sqltxt, null);
        }
        public void ExecuteSQL_Para(string sqltxt, Dictionary<string, string> paras /*参数列表*/)
        {
            using (SQLiteConnection cnn = GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqltxt;
                if (paras != null)
                {
                    foreach (KeyValuePair<string, string> p in paras)
                    {
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    }
                }
                cmd.ExecuteNonQuery();
            }
        }
        public void ExecuteSQL(string sqltxt, SQLiteTransaction trans)
        {
             // Runs on the transaction's own connection and does not commit; pair it with
             // OpenTrans and CommitTrans.
             SQLiteCommand cmd = trans.Connection.CreateCommand();
             cmd.CommandText = sqltxt;
             cmd.Transaction = trans;
             cmd.ExecuteNonQuery();
        }
        public DataTable QueryToDataTable_Para(string sqltxt, Dictionary<string, string> paras /*参数列表*/)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection cnn = GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqltxt;
                if (paras != null)
                {
                    foreach (KeyValuePair<string, string> p in paras)
                    {
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    }
                }
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                adapter.Fill(table);
            }
            return table;
        }
        public DataTable QueryToDataTable(string sqltxt)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection cnn = GetSQLiteCnn())
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqltxt, cnn);
                adapter.Fill(table);
            }
            return table;
        }
        public SQLiteTransaction OpenTrans()
        {
            // The connection is not closed here; it lives until the caller disposes
            // trans.Connection.
            SQLiteConnection cnn = GetSQLiteCnn();
            return cnn.BeginTransaction();
        }
        public void CommitTrans(SQLiteTransaction trans)
        {
            // Only commits; the connection opened by OpenTrans stays open.
            trans.Commit();
        }
        public void ExecuteSQLInTrans(string sqltxt)
        {
            SQLiteTransaction trans = OpenTrans();
            // The using blocks dispose trans before cnn, so if ExecuteNonQuery throws, the
            // transaction is disposed uncommitted and its changes are rolled back.
            using (SQLiteConnection cnn = trans.Connection)
            using (trans)
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqltxt;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
        }
        private void CalcDBPassword()
        {
            if (string.IsNullOrEmpty(m_dbPassword) && File.Exists(m_dbPath))
            {
                // Formatted to the second in UTC, so the key depends entirely on this timestamp,
                // and anything that changes it yields a different key.
                var creationTime = File.GetCreationTimeUtc(m_dbPath).ToString("yyyy-MM-dd HH:mm:ss");
                var mcrypt = new MD5CryptoServiceProvider();
                // BitConverter writes uppercase hex pairs joined by dashes, so once the dashes are
                // removed 32 hex characters remain, and the first 16 are kept before the fixed
                // suffix is appended.
                creationTime = BitConverter.ToString(mcrypt.ComputeHash(Encoding.Default.GetBytes(creationTime)));
                creationTime = creationTime.Replace("-", "");
                creationTime = creationTime.Substring(0,16) + "<DB_PASSWORD_SALT>";
                creationTime = BitConverter.ToString(mcrypt.ComputeHash(Encoding.Default.GetBytes(creationTime)));
                // The second hash is trimmed the same way, which gives a 16-character uppercase
                // hex key.
                creationTime = creationTime.Replace("-", "").Substring(0, 16); //16位数密码
                m_dbPassword = creationTime;
            }
        }
    }
}
