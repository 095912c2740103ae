/*
 * Runs SQL against one configured database. Each call opens a new connection from Factory with the
 * static ConnectionString, binds arguments positionally and disposes everything before returning.
 * ConnectionString must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL.Common
{
    /// <summary>
    /// 账套数据库访问帮助类（SQL Server）。参数按顺序命名为 @p0、@p1 …
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// 账套数据库连接字符串
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// 数据提供程序，默认 SQL Server
        /// </summary>
        public static DbProviderFactory Factory { get; set; } = SqlClientFactory.Instance;

        private static DbCommand CreateCommand(DbConnection cnn, string sql, object[] paras)
        {
            DbCommand cmd = cnn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < paras.Length; i++)
            {
                DbParameter p = cmd.CreateParameter();
                // Binding is by position: the i-th argument becomes @p{i}. The SQL must use
                // exactly these names.
                p.ParameterName = "@p" + i;
                // A null argument is sent as DBNull.Value, so it is stored as SQL NULL.
                p.Value = paras[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        private static DbConnection Open()
        {
            DbConnection cnn = Factory.CreateConnection();
            cnn.ConnectionString = ConnectionString;
            cnn.Open();
            return cnn;
        }

        public static int ExecuteNonQuery(string sql, params object[] paras)
        {
            using (DbConnection cnn = Open())
            using (DbCommand cmd = CreateCommand(cnn, sql, paras))
            {
                // Returns the affected row count; callers use 0 to detect a missing row.
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, params object[] paras)
        {
            using (DbConnection cnn = Open())
            using (DbCommand cmd = CreateCommand(cnn, sql, paras))
            {
                // Returns the first column of the first row, or null when there are no rows.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 查询第一列
        /// </summary>
        public static List<string> QueryColumn(string sql, params object[] paras)
        {
            List<string> list = new List<string>();
            using (DbConnection cnn = Open())
            using (DbCommand cmd = CreateCommand(cnn, sql, paras))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Convert.ToString turns a NULL column into an empty string.
                    list.Add(Convert.ToString(reader[0]));
                }
            }
            return list;
        }
    }
}
