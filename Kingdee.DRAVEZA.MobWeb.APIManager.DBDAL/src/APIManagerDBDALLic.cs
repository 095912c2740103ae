/*
 * Reads and updates license-binding and access-token rows in the SQLite platform database, whose
 * file path GetPublicDBCnnString builds under WebAPICommon.SYS_PATH. Every query method opens its
 * own SQLliter on that path and places caller values into the SQL text after EscapeSql doubles
 * their single quotes. NeedUpdateCheckDate and UpdateLicenseCheckDate share the FLicCheckDate
 * column of t_ns_AccessTokens. The first reports whether more than half an hour has passed since
 * that stamp, and the second resets the stamp to local now. Errors become a false or null result,
 * a log line or an errMsg string rather than being thrown.
 */
using System;
using System.Data;
using System.Transactions;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL
{
    public class APIManagerDBDALLic
    {
        /// <summary>
        /// Doubling each quote keeps a value such as it's inside its quoted literal as 'it''s';
        /// null passes through unchanged, and string.Format then writes it as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 许可变更
        public string GetPublicDBCnnString()
        {
            return WebAPICommon.SYS_PATH + "kismobplatform.db";
        }
        /// <summary>
        /// 根据明细表里的用户id和加密id和平台id，判断是否能绑定
        /// </summary>
        public bool IsBindInfoByYZJUser(string yzjUser, string encryptID,string pid)
        {
            try
            {
                SQLliter sqlHelper = new SQLliter(GetPublicDBCnnString());
                string strSql = string.Format("select FID from t_ns_SubLicEqBindInfor where FYZJUser = '{0}' and FEncryptID='{1}' and FPID='{2}' limit 1", EscapeSql(yzjUser), EscapeSql(encryptID), EscapeSql(pid));
                // Any matching row counts as bound, and the FID value itself is not inspected; a
                // failing query falls into the empty catch and reads as not bound.
                object obj = sqlHelper.ExecuteScalar(strSql);
                if (obj != null)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// 判断是否已经被禁用
        /// </summary>
        public bool IsBindInfoForbidden(string yzjUser, string encryptID, string pid)
        {
            try
            {
                SQLliter sqlHelper = new SQLliter(GetPublicDBCnnString());
                string strSql = string.Format("select FForbidden from t_ns_SubLicEqBindInfor where FYZJUser = '{0}' and FEncryptID='{1}' and FPID='{2}' limit 1", EscapeSql(yzjUser), EscapeSql(encryptID), EscapeSql(pid));
                object obj = sqlHelper.ExecuteScalar(strSql);
                // Only a value whose text is exactly "1" counts as forbidden; no row, any other
                // value or a failing query all return false.
                if (obj != null&&obj.ToString()=="1")
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        
        /// <summary>
        /// 根据token获取用户相关信息
        /// </summary>
        public DataTable GetDealLicParamByToken(string token,out string errMsg)
        {
            errMsg = string.Empty;
            try
            {

                SQLliter sqlHelper= new SQLliter(GetPublicDBCnnString());
                string strSql = string.Format("select FYZJUser,FEncryptID from t_ns_AccessTokens where FToken='{0}' ", EscapeSql(token));
                // An unknown token gives an empty table, not null; null is returned only when the
                // query throws, and errMsg is then set.
                return sqlHelper.QueryToDataTable(strSql);
            }
            catch (Exception ex)
            {
                errMsg = "通过Token获取绑定的用户信息失败：" + ex.Message;
            }
            return null;
        }
        /// <summary>
        /// 根据判断时间是否需要去服务器上判断这个用户并绑定的许可配置是否要进行变更
        /// </summary>
        public bool NeedUpdateCheckDate(string token)
        {
            try
            {
                SQLliter sqlHelper = new SQLliter(GetPublicDBCnnString());
                // Both sides use the local clock, matching the localtime stamp written by
                // UpdateLicenseCheckDate, and the difference is in hours. Example: stamped 10:00
                // and now 10:31 gives 0.52 > 0.5, so true; at 10:20 it is 0.33, so false. A NULL
                // FLicCheckDate makes the comparison NULL, so that token reads as not due.
                object objValues = sqlHelper.ExecuteScalar(string.Format("select FID from t_ns_AccessTokens where FToken='{0}' and (julianday(datetime('now', 'localtime'))*24-julianday(FLicCheckDate)*24) > 0.5", EscapeSql(token)));
                if (objValues != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// 保存上一次寻找做审核的时间
        /// </summary>
        public bool UpdateLicenseCheckDate(string token)
        {
            try
            {
                SQLliter sqlHelper = new SQLliter(GetPublicDBCnnString());
                // Returns true even when no row has this token, since the affected row count is
                // not checked.
                sqlHelper.ExecuteSQL(string.Format("update t_ns_AccessTokens set FLicCheckDate = datetime('now', 'localtime') where FToken='{0}'", EscapeSql(token)));
                return true;
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog(ex.Message);
            }
            return false;
        }
        #endregion
    }
}
