/*
 * Reads and writes a product's public business database on SQL Server: admin profile values,
 * employee rows and public log entries. InitiaBizConnectString must run first, because every query
 * builds its connection string from the stored product id. Each call opens and disposes its own
 * connection through QueryToDataTable or ExecuteSQL, so no connection is shared between calls.
 * InitiaBizTable has PubDBDAL create the local SQLite tables first, and only then creates the
 * three SQL Server tables if they are missing. Most public methods catch exceptions and report
 * them through errMsg with an empty, null or false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Kingdee.DRAVEZA.MobWeb.DBCommon;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 产品公共业务库(本机SQL Server，按产品取公共库连接)：系统管理参数(管理员密码等)、
    /// 云之家员工、公共日志；InitiaBizTable 同时补齐本地库(kismobplatform.db)的表
    /// </summary>
    public static class BizDBDAL
    {
        /// <summary>
        /// Product id that selects the public database. It stays empty until InitiaBizConnectString
        /// is called and is handed to DBCommonHelper on every query.
        /// </summary>
        private static string m_productId = string.Empty;

        /// <summary>
        /// Each statement creates its table only when object_id returns null, so rerunning them on
        /// an existing database changes nothing; an existing table is left as it is.
        /// </summary>
        private static readonly string[] m_tableSqls = new string[] {
            @"if object_id('t_ad_SvrMgrProfile') is null create table t_ad_SvrMgrProfile (FCategory varchar(50) not null, FKey varchar(50) not null, FValue nvarchar(500) null, primary key (FCategory, FKey))",
            @"if object_id('t_ad_YZJEmployee') is null create table t_ad_YZJEmployee (FEmpID varchar(100) not null primary key, FEID varchar(50) null, FName nvarchar(100) null, FPhone varchar(50) null, FEmail varchar(100) null,
                FGender varchar(10) null, FDepartment nvarchar(200) null, FRegSource varchar(50) null, FOpenID varchar(100) null, FZYJPwd varchar(200) null, FUserID varchar(50) null, FDBName varchar(100) null)",
            @"if object_id('t_ad_PubLog') is null create table t_ad_PubLog (FID int identity(1,1) primary key, FProductID varchar(50) null, FEID varchar(50) null, FUserID varchar(50) null, FFunctionKey varchar(100) null,
                FFunctionMsg nvarchar(2000) null, FIP varchar(200) null, FSoftCode varchar(100) null, FLogTime datetime not null default(getdate()))"
        };

        /// <summary>
        /// 设置产品(决定公共库)
        /// </summary>
        public static void InitiaBizConnectString(string productId)
        {
            // Only stores the id; no connection is opened or checked here.
            m_productId = productId;
        }

        /// <summary>
        /// Resolved anew on every call, so calling InitiaBizConnectString again moves all later
        /// queries to that product's public database.
        /// </summary>
        private static string GetCnnString()
        {
            return DBCommonHelper.GetPublicDBCnnString(m_productId);
        }

        /// <summary>
        /// Runs a parameterised query and returns every row. SqlDataAdapter.Fill opens a closed
        /// connection itself and closes it again, so no Open call is needed here. A query with no
        /// matches gives a table with its columns and zero rows.
        /// </summary>
        internal static DataTable QueryToDataTable(string sql, params SqlParameter[] paras)
        {
            using (SqlConnection cnn = new SqlConnection(GetCnnString()))
            using (SqlCommand cmd = new SqlCommand(sql, cnn))
            {
                // When no parameters are passed, params yields an empty array and AddRange adds
                // nothing.
                cmd.Parameters.AddRange(paras);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Opens a fresh connection for one statement and returns the affected row count;
        /// exceptions reach the caller.
        /// </summary>
        internal static int ExecuteSQL(string sql, params SqlParameter[] paras)
        {
            using (SqlConnection cnn = new SqlConnection(GetCnnString()))
            using (SqlCommand cmd = new SqlCommand(sql, cnn))
            {
                cmd.Parameters.AddRange(paras);
                cnn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 补齐本地库的表，再补齐公共业务库的表
        /// </summary>
        public static bool InitiaBizTable(string sysPath, out string errMsg)
        {
            // The local tables come first. If they fail, errMsg already holds PubDBDAL's message
            // and no SQL Server table is touched.
            if (!PubDBDAL.InitiaPubTable(out errMsg))
            {
                return false;
            }
            try
            {
                // Statements run in array order, each on its own connection with no transaction,
                // so a failure partway leaves the earlier tables in place.
                foreach (string sql in m_tableSqls)
                {
                    ExecuteSQL(sql);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Replaces the empty errMsg left by the successful local step with the SQL Server
                // error.
                errMsg = "初始化公共业务库表结构失败：" + ex.Message;
                return false;
            }
        }

        #region 系统管理参数
        /// <summary>
        /// Returns FValue of the (category, key) row, or an empty string when there is no such row.
        /// A NULL FValue also ends up empty, because DBNull.ToString returns an empty string.
        /// </summary>
        internal static string GetProfile(string category, string key)
        {
            DataTable dt = QueryToDataTable("select FValue from t_ad_SvrMgrProfile where FCategory=@cat and FKey=@key",
                new SqlParameter("@cat", category), new SqlParameter("@key", key));
            return dt.Rows.Count == 0 ? string.Empty : dt.Rows[0][0].ToString();
        }

        internal static void SetProfile(string category, string key, string value)
        {
            // Update-or-insert in one batch on the composite key. A null value is stored as an
            // empty string, so GetProfile cannot tell the two apart.
            ExecuteSQL(@"if exists(select 1 from t_ad_SvrMgrProfile where FCategory=@cat and FKey=@key)
                    update t_ad_SvrMgrProfile set FValue=@value where FCategory=@cat and FKey=@key
                else insert into t_ad_SvrMgrProfile(FCategory,FKey,FValue) values(@cat,@key,@value)",
                new SqlParameter("@cat", category), new SqlParameter("@key", key), new SqlParameter("@value", value ?? string.Empty));
        }

        /// <summary>
        /// 管理员(离线登录)密码，已编码；读不到返回空串
        /// </summary>
        public static string GetAdminPWD(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // This category and key pair must match the one written in UpdateAdminPWD.
                return GetProfile("Admin", "AdminPWD");
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 设置管理员(离线登录)密码(已编码)
        /// </summary>
        public static bool UpdateAdminPWD(string encodePwd, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                SetProfile("Admin", "AdminPWD", encodePwd);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 未设置管理员密码
        /// </summary>
        public static bool IsAdminPWDNull()
        {
            string errMsg;
            // A missing row and a read failure both count as not set, because GetAdminPWD returns
            // an empty string in both cases and its error text is dropped here.
            return string.IsNullOrEmpty(GetAdminPWD(out errMsg));
        }

        /// <summary>
        /// 数据库服务器版本
        /// </summary>
        public static string GetDBServerVersion()
        {
            try
            {
                // A select without FROM always returns one row, so Rows[0] is read directly. Any
                // failure, such as an unreachable server, is logged and yields an empty string.
                DataTable dt = QueryToDataTable("select cast(serverproperty('ProductVersion') as varchar(50))");
                return dt.Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("获取数据库版本失败：" + ex.Message);
                return string.Empty;
            }
        }
        #endregion

        #region 云之家员工
        /// <summary>
        /// 企业的员工(列 name, phone, email, gender, openId, msgId, department, regSource, password)
        /// </summary>
        public static DataTable GetEmployees(string eid, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Columns are aliased to the lowercase names listed in the summary, and FEmpID
                // comes back as msgId. A null eid is sent as an empty string, so only rows whose
                // FEID is '' match.
                return QueryToDataTable(@"select FName as name,FPhone as phone,FEmail as email,FGender as gender,FOpenID as openId,FEmpID as msgId,
                    FDepartment as department,FRegSource as regSource,FZYJPwd as password from t_ad_YZJEmployee where FEID=@eid", new SqlParameter("@eid", eid ?? string.Empty));
            }
            catch (Exception ex)
            {
                errMsg = "获取员工资料失败：" + ex.Message;
                // Returns null rather than an empty table, so callers must test for null before
                // reading rows.
                return null;
            }
        }

        /// <summary>
        /// 回写云之家OpenID(员工ID -> OpenID)
        /// </summary>
        public static bool ResetEmployees(Dictionary<string, string> dicPid, out string errMsg)
        {
            return UpdateEmployees("FOpenID", dicPid, out errMsg);
        }

        /// <summary>
        /// 回写云之家默认密码(员工ID -> 密码)
        /// </summary>
        public static bool ResetEmployeesZYJPWD(Dictionary<string, string> dicZYJPwd, out string errMsg)
        {
            return UpdateEmployees("FZYJPwd", dicZYJPwd, out errMsg);
        }

        /// <summary>
        /// Updates one employee per dictionary entry, matched on FEmpID. field is joined into the
        /// SQL text and comes only from the two column names passed by ResetEmployees and
        /// ResetEmployeesZYJPWD. Each update uses its own connection with no transaction, so a
        /// failure leaves the earlier entries updated and skips the rest. An id that matches no row
        /// updates nothing and is not reported.
        /// </summary>
        private static bool UpdateEmployees(string field, Dictionary<string, string> values, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                foreach (KeyValuePair<string, string> item in values)
                {
                    ExecuteSQL("update t_ad_YZJEmployee set " + field + "=@value where FEmpID=@id", new SqlParameter("@value", item.Value), new SqlParameter("@id", item.Key));
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "更新员工资料失败：" + ex.Message;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 写公共日志
        /// </summary>
        public static bool InsertPubLog(string productId, string eid, string userId, string functionKey, string functionMsg, string ip, string softCode, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Each null argument is stored as an empty string. FID and FLogTime come from the
                // identity column and the getdate() default in the table definition.
                ExecuteSQL("insert into t_ad_PubLog(FProductID,FEID,FUserID,FFunctionKey,FFunctionMsg,FIP,FSoftCode) values(@pid,@eid,@uid,@key,@msg,@ip,@soft)",
                    new SqlParameter("@pid", productId ?? string.Empty), new SqlParameter("@eid", eid ?? string.Empty), new SqlParameter("@uid", userId ?? string.Empty),
                    new SqlParameter("@key", functionKey ?? string.Empty), new SqlParameter("@msg", functionMsg ?? string.Empty),
                    new SqlParameter("@ip", ip ?? string.Empty), new SqlParameter("@soft", softCode ?? string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
    }
}
