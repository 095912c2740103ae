/*
 * Wraps the local SQLite database kismobplatform.db under WebAPICommon.SYS_PATH. Simple queries go
 * through SQLliter. Parameterised queries, non-queries and scalars each take a connection from
 * SQLliter.GetSQLiteCnn and dispose it when their using block ends. No connection is kept between
 * calls, so one runner can be reused. AddRecord writes one logon usage row. AddRecords stores a
 * set of licensed modules inside one transaction, so either all of the rows are committed or none
 * are.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 本地库 kismobplatform.db 的访问（经 Utility.SQLliter 打开加密连接）
    /// </summary>
    internal class SQLliteRunner
    {
        /// <summary>
        /// Created once in the constructor; every method gets its connections through it.
        /// </summary>
        private SQLliter mSQLliter;

        public SQLliteRunner()
        {
            mSQLliter = new SQLliter(WebAPICommon.SYS_PATH + "kismobplatform.db");
        }

        private static void AddParameters(SQLiteCommand cmd, SQLiteParameter[] sqlParams)
        {
            // A null array adds nothing, so commands without parameters can pass null.
            if (sqlParams != null)
            {
                foreach (SQLiteParameter p in sqlParams)
                {
                    cmd.Parameters.Add(p);
                }
            }
        }

        public DataTable QueryToDataTable(string sqlText)
        {
            return mSQLliter.QueryToDataTable(sqlText);
        }

        /// <summary>
        /// 参数名不带 @ 前缀
        /// </summary>
        public DataTable QueryToDataTable_Para(string sqlText, Dictionary<string, object> paramList)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection cnn = mSQLliter.GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqlText;
                foreach (KeyValuePair<string, object> p in paramList)
                {
                    // Keys must be bare names because '@' is added here; for example, key "id"
                    // binds @id.
                    cmd.Parameters.AddWithValue("@" + p.Key, p.Value);
                }
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                // Fill runs the query and loads the rows before the connection is disposed. An
                // empty result gives a table with no rows.
                adapter.Fill(table);
            }
            return table;
        }

        public void ExecuteSQL(string sqlText)
        {
            mSQLliter.ExecuteSQL(sqlText);
        }

        public int ExecuteNonQuery(string sqlText, SQLiteParameter[] sqlParams, CommandType cmdType)
        {
            using (SQLiteConnection cnn = mSQLliter.GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqlText;
                cmd.CommandType = cmdType;
                AddParameters(cmd, sqlParams);
                // Returns the number of rows changed, which AddRecord compares with 0.
                return cmd.ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery(string sqlText, SQLiteParameter sqlParam)
        {
            // Wraps the one parameter in an array and runs the command as CommandType.Text.
            return this.ExecuteNonQuery(sqlText, new SQLiteParameter[] { sqlParam }, CommandType.Text);
        }

        public object ExecuteScalar(string sqlText, SQLiteParameter[] sqlParams)
        {
            using (SQLiteConnection cnn = mSQLliter.GetSQLiteCnn())
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = sqlText;
                AddParameters(cmd, sqlParams);
                // Returns the first column of the first row, or null when no row comes back.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 满足条件的记录数
        /// </summary>
        public int RecCountWhere(string tableName, string whereText, params SQLiteParameter[] sqlParams)
        {
            // tableName and whereText are joined into the SQL as text, and only the values in
            // sqlParams are bound. For example, ("t", "FPID=@FPID", p) runs "select count(*) from
            // t where FPID=@FPID".
            object o = this.ExecuteScalar("select count(*) from " + tableName + " where " + whereText, sqlParams);
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 增加用户使用记录（FRecID 由库自动生成）
        /// </summary>
        public bool AddRecord(LogonUserInfo logonUserInfo)
        {
            // FRecID is left out of the column list, so the database assigns it.
            string sqlText = "insert into " + RecTableNames.UserUsingRec
                + " (FPID,FAcctUserName,FModuleID,FWorkStation,FIP,FLogType,FGroupID,FUpdateTime)"
                + " values (@FPID,@FAcctUserName,@FModuleID,@FWorkStation,@FIP,@FLogType,@FGroupID,@FUpdateTime)";
            SQLiteParameter[] sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@FPID", logonUserInfo.PID),
                new SQLiteParameter("@FAcctUserName", logonUserInfo.AcctUserName),
                new SQLiteParameter("@FModuleID", logonUserInfo.ModuleID),
                new SQLiteParameter("@FWorkStation", logonUserInfo.WorkStation),
                new SQLiteParameter("@FIP", logonUserInfo.IP),
                new SQLiteParameter("@FLogType", logonUserInfo.LogType),
                new SQLiteParameter("@FGroupID", logonUserInfo.GroupID),
                new SQLiteParameter("@FUpdateTime", logonUserInfo.UpdateTime) };
            // Returns true only when at least one row was inserted. An insert that fails throws
            // instead of returning false.
            return this.ExecuteNonQuery(sqlText, sqlParams, CommandType.Text) > 0;
        }

        /// <summary>
        /// 保存授权模块到 t_ns_SubLicInfor（一个事务）。正式模块 FLicType=1，试用模块 FLicType=2；
        /// 人数、到期日以 Base64 保存。
        /// </summary>
        public bool AddRecords(ModuleCollection modules, out string errMsg)
        {
            errMsg = string.Empty;
            // FIsAll is written as the literal '0' for every module, not as a parameter.
            string sqlText = "insert into " + RecTableNames.SubLicInfor
                + " (FPID,FLicType,FLicName,FEncryptID,FIsAll,FSubLicSNO,FMaxUseCount,FLicEndDate,FTrialStatus)"
                + " values (@FPID,@FLicType,@FLicName,@FEncryptID,'0',@FSubLicSNO,@FMaxUseCount,@FLicEndDate,@FTrialStatus)";
            try
            {
                using (SQLiteConnection cnn = mSQLliter.GetSQLiteCnn())
                using (SQLiteTransaction trans = cnn.BeginTransaction())
                {
                    // An empty collection inserts nothing, commits, and returns true.
                    foreach (ModuleInfo module in modules)
                    {
                        string trialStatus = string.Empty;
                        // ERItemType values 3, 4, 5 and 11 map to trial status 0 to 3. Any other
                        // value leaves trialStatus empty, which marks the module as a full
                        // licence. For example, "4" gives FTrialStatus "1" with FLicType "2", and
                        // "7" gives "" with FLicType "1".
                        switch (module.ERItemType)
                        {
                            case "3": trialStatus = "0"; break;
                            case "4": trialStatus = "1"; break;
                            case "5": trialStatus = "2"; break;
                            case "11": trialStatus = "3"; break;
                            default: break;
                        }
                        SQLiteCommand cmd = cnn.CreateCommand();
                        // Each insert is enlisted in trans, so all rows become permanent together
                        // at trans.Commit.
                        cmd.Transaction = trans;
                        cmd.CommandText = sqlText;
                        cmd.Parameters.AddWithValue("@FPID", CommonDefinition.PID);
                        cmd.Parameters.AddWithValue("@FLicType", trialStatus == string.Empty ? "1" : "2");
                        cmd.Parameters.AddWithValue("@FLicName", module.GroupName);
                        cmd.Parameters.AddWithValue("@FEncryptID", module.ID);
                        cmd.Parameters.AddWithValue("@FSubLicSNO", module.SubLicSNO);
                        cmd.Parameters.AddWithValue("@FMaxUseCount", GFunction.Base64Encrypt(module.MaxSiteCount.ToString()));
                        cmd.Parameters.AddWithValue("@FLicEndDate", GFunction.Base64Encrypt(module.ServiceEndDate));
                        cmd.Parameters.AddWithValue("@FTrialStatus", trialStatus);
                        cmd.ExecuteNonQuery();
                    }
                    // Commit runs only after every insert has succeeded. An exception before this
                    // point leaves the transaction uncommitted, and disposing it discards the
                    // earlier inserts.
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures to open the connection or to insert a row are reported as errMsg plus
                // false instead of being thrown.
                errMsg = "保存云产品授权信息异常： " + ex.Message;
                return false;
            }
        }
    }
}
