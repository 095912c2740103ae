/*
 * Checks whether a user may perform given operations on an application in an account set's
 * business database, and records product log entries there. RightCheck opens the database and lets
 * administrators through via IsAdministrator. Otherwise it merges the access-control masks of the
 * user and the user's groups and tests them against the per-operation masks that
 * GetRightInfoByIndex looks up. WriteProductLog registers the function code in t_logfunction if
 * needed, then inserts a t_Log row stamped with this host's name and address. Failures become a
 * false result, and RightCheck and IsAdministrator also write them to the manage log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using System.Net;
using System.Net.Sockets;
using System.Data;

namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    public class SecurityInfo
    {
        private const string OBJECTTYPE = "99999";
        
        /// <summary>
        /// 验证用户是否具有某个应用某个操作的权限
        /// </summary>
        /// <param name="productID">产品ID</param>
        /// <param name="acctName">账套名</param>
        /// <param name="userID">用户ID</param>
        /// <param name="appCode">应用编码</param>
        /// <param name="rightIndex">Right类型</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool RightCheck(string productID, string acctName, long userID, string appCode, List<UserOperateType> rightIndex, out string msg)
        {
            msg = "当前用户未设置该应用权限";
            try
            {
                // An empty or null operation list is rejected before any database work, with its
                // own message.
                if (rightIndex == null || rightIndex.Count == 0)
                {
                    msg = "没有指定具体的权限";
                    return false;
                }
                // The connection string is resolved from the account set name and product ID; the
                // same helper serves the administrator check and all later queries.
                string connString = DBCommon.DBCommonHelper.GetBizDBCnnString(acctName, productID, "");
                SQLDBHelper sqlHelper = new SQLDBHelper(connString);
                // An administrator passes without any mask check. IsAdministrator resets msg to
                // empty, or to its error text if its query threw, so later false returns carry
                // that value rather than the default.
                if (IsAdministrator(sqlHelper, productID, acctName, userID, out msg))
                {
                    return true;
                }

                // 取得权限类型
                int objectID = Convert.ToInt16(appCode.Substring(3));
                // The object ID is appCode without its first three characters, e.g. "ABC12" gives
                // 12; a non-numeric tail or one above 32767 throws into the catch. Rows match this
                // object or object 0, for the user or any group containing the user, and the
                // lowest access type sorts first.
                StringBuilder strSql = new StringBuilder();
                strSql.Append("select FUserID, FAccessType, FAccessMask from  t_AccessControl \n Where FObjectType=99999");
                strSql.Append(" and (FObjectID = " + objectID.ToString() + " Or FObjectID = 0) \n");
                strSql.Append(" and (FUserID = " + userID.ToString() + " or FUserID in (select FGroupID from t_Group where FUserID = " + userID.ToString() + ")) \n ");
                strSql.Append(" order by FAccessType");

                DataTable dataTable = sqlHelper.QueryToDataTable(strSql.ToString());
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    // No matching rows means no right was set, so the check fails.
                    return false;
                }

                // 检查每一项权限是否存在
                // The first row's access type decides; the masks of all rows of that type (the
                // user's own and the groups', object 0 and the application) are combined.
                int accType = Convert.ToInt32(dataTable.Rows[0]["FAccessType"]);
                // Each mask is read as Int32 and widened into this Int64, so a negative stored
                // mask is sign-extended and sets bit 31. Example: type-1 rows with masks 0x3 and
                // 0x4 combine to 0x7.
                Int64 rmask = 0;
                foreach (DataRow row in dataTable.Rows)
                    if (Convert.ToInt32(row["FAccessType"]) == accType) rmask |= Convert.ToInt32(row["FAccessMask"]);
                if (accType == 1)   //Grant
                {
                    // Bit 0x80000000 on the combined mask is read as the management right; when
                    // it is set, no per-operation right is looked up and every requested operation
                    // passes.
                    if ((rmask & 0x80000000) != 0) // 如果设置了管理权限，后续不再进行验证
                    {
                        return true;
                    }
                    // Each requested operation's enum numeric value, taken with ToString("d"), is
                    // the FIndex of its right.
                    for (int i = 0; i < rightIndex.Count; i++)
                    {
                        ObjectRightTypeInfo find = GetRightInfoByIndex(productID, sqlHelper, objectID, Convert.ToInt16(((UserOperateType)rightIndex[i]).ToString("d")));
                        // An operation with no t_ObjectAccessType row comes back with RightMask 0
                        // and is skipped, so it does not block the check.
                        if (find.RightMask != 0 && find.EnableMask)
                        {
                            // Every bit of the operation's mask must be present. With rmask 0x7, a
                            // required 0x6 passes, while with rmask 0x5 it fails and the right's
                            // name is reported.
                            if ((rmask & find.RightMask) != find.RightMask)  //不存在该权限
                            {
                                msg = "该用户没有对该应用的【" + find.Name + "】权限";
                                FileOperatorDAL.WriteManageLog(msg);
                                return false;
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    // For any access type other than 1, the user passes only when the management
                    // bit is clear in the combined mask of those rows.
                    return ((rmask & 0x80000000) == 0);
                }
            }
            catch (Exception Err)
            {
                // Any exception, including one rethrown by GetRightInfoByIndex, is reported
                // through msg and logged, and access is denied.
                msg = Err.Message;
                FileOperatorDAL.WriteManageLog("查询权限异常：\r\n" + msg);
                return false;
            }
        }

        /// <summary>
        /// 根据索引值取权限
        /// </summary>
        /// <param name="index">索引值</param>
        private static ObjectRightTypeInfo GetRightInfoByIndex(string productId, SQLDBHelper sqlHelper, long objectID, int index)
        {
            // RightMask 0 is the "not found" result that RightCheck skips.
            ObjectRightTypeInfo result = new ObjectRightTypeInfo();
            result.RightMask = 0;
            try
            {
                string sql;
                // For these three product IDs the query returns a constant 1 as FEnableMask
                // instead of the column.
                if (productId.ToUpper() == "S1S006S001" || productId.ToUpper() == "S1S013S001"
                    || productId.ToUpper() == "S1S011S001"
                ) //9.0 8.x 11.x不控制启用
                {
                    sql = "Select FAccessMask,FName,1 as FEnableMask From t_ObjectAccessType Where FObjectType=99999 and FObjectID=" + objectID + " and FIndex=" + index;

                }
                else
                {
                    sql = "Select FAccessMask,FName,FEnableMask From t_ObjectAccessType Where FObjectType=99999 and FObjectID=" + objectID + " and FIndex=" + index;
                }

                DataTable dataTable = sqlHelper.QueryToDataTable(sql);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result.RightMask = Convert.ToInt32( dataTable.Rows[0]["FAccessMask"]);
                    result.Name = dataTable.Rows[0]["FName"].ToString();
                    // EnableMask is set true for any found row; the FEnableMask value the query
                    // returns is not read.
                    result.EnableMask = true;
                }
                return result;
            }
            catch
            {
                // Errors propagate to RightCheck, whose catch turns them into a denial.
                throw;
            }
        }

        /// <summary>
        /// 验证用户是否是系统主管
        /// </summary>
        /// <param name="sqlHelper"></param>
        /// <param name="productID">产品ID</param>
        /// <param name="acctName">账套名</param>
        /// <param name="userID">用户ID</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool IsAdministrator(SQLDBHelper sqlHelper, string productID, string acctName, long userID, out string msg)
        {
            msg = "";
            try
            {
                // For a product ID outside both case lists, strSql stays empty and is still passed
                // to QueryToDataTable.
                string strSql = "";
                //K3、KIS股份、旗舰版 、专业版、KIS管理通
                switch (productID.ToUpper())
                {
                    // For these products, an administrator is a user listed in t_Group under group
                    // 1.
                    case "S1S006S001":
                    case "S1S013S001":
                    case "S1S011S001":
                        strSql = "Select 1 from t_Group inner join t_User on t_Group.FUserID = t_User.FUserID ";
                        strSql += " Where t_Group.FGroupID = 1 and  t_User.FUserID=" + userID.ToString();
                        break;
                    case "S1S003S002":
                    case "S1S003S001":
                    case "S1S003S003":
                    case "S1S003S007":
                    case "S1S003S004":
                        // For these products, an administrator is a user whose primary group is 1.
                        strSql = "select FPrimaryGroup from t_user where  FPrimaryGroup=1 and FUserID=" + userID.ToString();
                        break;
                }

                DataTable dataTable = sqlHelper.QueryToDataTable(strSql);
                // Any returned row counts as administrator.
                return (dataTable != null && dataTable.Rows.Count > 0);
            }
            catch (Exception Err)
            {
                msg = Err.Message;
                FileOperatorDAL.WriteManageLog("查询是否管理员时异常：\r\n" + msg);
                return false;
            }
        }

        /// <summary>
        /// 写产品日志
        /// </summary>
        /// <returns></returns>
        public static bool WriteProductLog(string productID, string acctName, long userID, string appCode, string appName, string action)
        {
            try
            {
                string connString = DBCommon.DBCommonHelper.GetBizDBCnnString(acctName, productID, "");
                SQLDBHelper sqlHelper = new SQLDBHelper(connString);
                /* 如果t_logfunction不存在，插入新记录 */
                StringBuilder strSql = new System.Text.StringBuilder();
                // The function row is inserted only when its code is absent, so repeated logging
                // does not duplicate it. FFunctionKey is the product ID followed by the
                // application code.
                strSql.Append("if not Exists(select 1 from t_logfunction where FFunctionID='" + SqlQuote(appCode) + "') \n");
                strSql.Append("Insert Into t_logfunction(FFunctionID,FFunctionName,FFunctionName_CHT,FFunctionName_EN,FSubSysID,FNeedSend,FFunctionKey) \n");
                strSql.Append("Values ('" + SqlQuote(appCode) + "','" + SqlQuote(appName) + "','" + SqlQuote(appName) + "','" + SqlQuote(appName) + "',1,0,'" + SqlQuote(productID) + SqlQuote(appCode) + "')");
                sqlHelper.ExecuteSQL(strSql.ToString());

                /* 插入t_log */
                strSql.Clear();
                strSql.Append("INSERT INTO t_Log (FDate,FUserID,FFunctionID,FStatement,FDescription,FMachineName,FIPAddress) \n");
                // FStatement is always 5, the description is the action text, and the timestamp
                // comes from the database server's GetDate().
                strSql.Append("VALUES (GetDate()," + userID.ToString() + ",'" + SqlQuote(appCode) + "',5,'" + SqlQuote(action));
                string mName = Environment.MachineName;
                // Machine name and IP belong to the host running this code, not to the calling
                // client.
                string ipAddress = GetLocalIP();
                strSql.Append("','" + SqlQuote(mName) + "','" + SqlQuote(ipAddress) + "')");
                sqlHelper.ExecuteSQL(strSql.ToString());
                return true;
            }
            catch
            {
                // Any failure returns false without writing to the manage log.
                return false;
            }
        }

        /// <summary>
        /// Single quotes are doubled so values can sit inside SQL string literals, e.g. it's
        /// becomes it''s; null becomes an empty string.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private static string GetLocalIP()
        {
            try
            {
                string HostName = Dns.GetHostName(); //得到主机名
                IPHostEntry IpEntry = Dns.GetHostEntry(HostName);
                for (int i = 0; i < IpEntry.AddressList.Length; i++)
                {
                    //从IP地址列表中筛选出IPv4类型的IP地址
                    //AddressFamily.InterNetwork表示此IP为IPv4,
                    //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                    if (IpEntry.AddressList[i].AddressFamily == AddressFamily.InterNetworkV6)
                        continue;
                    return IpEntry.AddressList[i].ToString();
                }
                return "0.0.0.1";
            }
            catch
            {
                return "0.0.0.0";
            }
        }

    }
}
