/*
 * Runs installation and permission SQL against per-account business databases, each reached
 * through a connection string from DBCommonHelper.GetBizDBCnnString built from an account database
 * name and a product id. The permission methods work on object type 99999 and on groups 90001 and
 * 90002, which InitiaRigthBaseInfor creates. AddAppRigth, AddAppRigthItem and AddRightGroup then
 * add an app's object row, its access items and its group links, and DeleteAppRigth removes them.
 * Caller values are formatted into the SQL text after quote doubling, and most methods report
 * failure only through errMsg, which stays empty on success. GetOtherAcctList and
 * CheckAccessPassWord read the static ProdutID instead of taking a parameter, so
 * InitiaBizConnectString must run before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL
{
    public class KISManagerBizDBDAL
    {

        /// <summary>
        /// Shared by every caller in the process; it is empty until InitiaBizConnectString sets it,
        /// and each later call overwrites it.
        /// </summary>
        public static string ProdutID = "";
        public static void InitiaBizConnectString(string productId)
        {
            ProdutID = productId;
        }

        /// <summary>
        /// Doubles single quotes so a value stays within its quoted literal; null is kept and
        /// renders as empty text in string.Format.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 批量执行业务数据库安装sql
        /// <summary>
        /// 传入sql，为每个业务数据库都执行该sql
        /// </summary>
        public static bool ExecuseAppBuzSql(string productId, string sqlTxt, List<string> acctDBList, out string errMsg)
        {
            errMsg = "";
            SQLDBHelper sqlHer = null;
            string connectStr;
            // A null list throws here, outside the try. Each account runs independently, so a
            // failure in one does not stop the rest.
            foreach (string s in acctDBList)
            {
                try
                {
                    connectStr = DBCommonHelper.GetBizDBCnnString(s, productId);
                    sqlHer = new SQLDBHelper(connectStr);
                    sqlHer.ExecuteSqlWithGo(sqlTxt);
                }
                catch (Exception ex)
                {
                    // errMsg is overwritten on each failure, so after the loop it holds only the
                    // last failing account; earlier failures appear only in the manage log.
                    errMsg = "账套【" + s + "】执行安装应用所需的sql发生异常：\r\n " + ex.Message;
                    FileOperatorDAL.WriteManageLog(errMsg);
                }
            }

            // Returns true even when every account failed, so callers must check errMsg to detect
            // failure.
            return true;
        }
        #endregion

        /// <summary>
        /// 初始化基本权限信息
        /// </summary>
        public static void InitiaRigthBaseInfor(string productId, string acctDBName, out string errMsg)
        {
            errMsg = "";
            // Each delete runs before its matching inserts, so running the script again replaces
            // the two groups (masks 1 and 7), the object type row and the two access rows instead
            // of adding copies.
            string sql = " delete from T_Groupaccesstype where FGroupID in (90001,90002)\r\n" +
                        "insert into T_Groupaccesstype (FGroupID,FSubSys,FAccess,FMask,FSubSys_Cht,FSubSys_en,FAccess_Cht,FAccess_en)\r\n" +
                        "values(90001,'轻应用操作','查询权',1,'轻应用操作','轻应用操作','查询权','LightAppSys')\r\n" +
                        "\r\n" +
                        "insert into T_Groupaccesstype (FGroupID,FSubSys,FAccess,FMask,FSubSys_Cht,FSubSys_en,FAccess_Cht,FAccess_en)\r\n" +
                        "values(90002,'轻应用操作','管理权',7,'轻应用操作','轻应用操作','管理权','LightAppSys')\r\n" +
                        "\r\n" +
                        "delete from t_ObjectType where FObjectType =99999 and FObjectID=0\r\n" +
                        "Insert Into t_ObjectType (FObjectType,FObjectID,FName,FDescription,FName_cht,FName_en,FDescription_cht,FDescription_en)\r\n" +
                        "Values (99999,0,'轻应用','轻应用','轻应用','轻应用','','')\r\n" +
                        "\r\n" +
                        "delete from t_ObjectAccess where FGroupID in (90002,90001) and FObjectType=99999 and fObjectID=0\r\n" +
                        "Insert Into t_ObjectAccess (FGroupID,FObjectType,FObjectID,FIndex)\r\n" +
                        "values(90001,99999,0,0)\r\n" +
                        "Insert Into t_ObjectAccess (FGroupID,FObjectType,FObjectID,FIndex)\r\n" +
                        "values(90002,99999,0,0)";
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, productId);
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                sqlHer.ExecuteSqlWithGo(sql);
            }
            catch (Exception ex)
            {
                // The whole script is appended to errMsg so the text that was sent is visible
                // alongside the error.
                errMsg = "InitiaRigthBaseInfor()执行安装添加权限的sql发生异常： " + ex.Message + " sql 内容：" + sql;
            }
        }


        /// <summary>
        /// 添加应用权限对象（注：只是定义权限对象，不在每个权限的项目内容，具体需要的建议内容需要另外操作）
        /// </summary>
        public static void AddAppRigth(string productId, string acctDBName, string appCodeNum, string appName, out string errMsg)
        {
            string sql = "";
            errMsg = "";
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, productId);
                // No delete precedes this insert, unlike InitiaRigthBaseInfor, so redoing an app
                // means calling DeleteAppRigth first. appName fills all six name and description
                // columns.
                sql = "Insert Into t_ObjectType (FObjectType,FObjectID,FName,FDescription,FName_cht,FName_en,FDescription_cht,FDescription_en)\r\n" +
                        "Values (99999,'{0}','{1}','{1}','{1}','{1}','{1}','{1}')";
                sql = string.Format(sql, EscapeSql(appCodeNum), EscapeSql(appName));
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                sqlHer.ExecuteSqlWithGo(sql);
            }
            catch (Exception ex)
            {
                errMsg = "AddAppRigth()执行安装添加权限的sql发生异常： " + ex.Message + " sql 内容：" + sql;
            }
        }

        /// <summary>
        /// 删除应用权限对象，以及权限内容、权限组设置
        /// </summary>
        public static void DeleteAppRigth(string productId, string acctDBName, string appCodeNum, out string errMsg)
        {
            string sql = "";
            errMsg = "";
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, productId);

                // Removes the app's object row, its access items from AddAppRigthItem, and only
                // its links to groups 90001 and 90002; links to any other group id added through
                // AddRightGroup remain.
                sql = " delete from t_ObjectType where FObjectType = 99999 and FObjectID='{0}';\r\n" +
                      "delete from t_ObjectAccessType where FObjectType = 99999 and FObjectID='{0}';\r\n" +
                      "delete from t_ObjectAccess where (FGroupID = 90002 or FGroupID = 90001) and FObjectType = 99999 and FObjectID = '{0}'";
                sql = string.Format(sql, EscapeSql(appCodeNum));
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                sqlHer.ExecuteSqlWithGo(sql);
            }
            catch (Exception ex)
            {
                errMsg = "DeleteAppRigth()执行删除权限的sql发生异常： " + ex.Message + " sql 内容：" + sql;
            }
        }

        /// <summary>
        /// 初始化应用权限（注：添加权限对象后，到时“管理权”还是不允许安装，需要给权限对象添加权限项目，主要添加8和16）
        /// </summary>
        public static void AddAppRigthItem(string productId, string acctDBName, string appCodeNum, string rightIndex, string accessMask, string rightName, string rightDes, out string errMsg)
        {
            string sql = "";
            errMsg = "";
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, productId);
                // FAccessUse is fixed at 0, and the same name and description fill the default,
                // _cht and _en columns; rightIndex and accessMask go in as quoted text.
                sql = " Insert Into t_ObjectAccessType (FObjectType,FObjectID,FIndex,FAccessMask,FAccessUse,FName,FDescription,FName_cht,FName_en,FDescription_cht,FDescription_en)\r\n";
                sql += "Values(99999,'{0}','{1}','{2}',0,'{3}','{4}','{3}','{4}','{3}','{4}')\r\n";
                sql = string.Format(sql, EscapeSql(appCodeNum), EscapeSql(rightIndex), EscapeSql(accessMask), EscapeSql(rightName), EscapeSql(rightDes));
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                sqlHer.ExecuteSqlWithGo(sql);
            }
            catch (Exception ex)
            {
                errMsg = "AddAppRigthItem()执行安装添加权限的sql发生： " + ex.Message + " sql 内容：" + sql;
            }
        }

        /// <summary>
        /// 初始化权限组
        /// </summary>
        public static void AddRightGroup(string productId, string groupID, string acctDBName, string appCodeNum, string rightIndex, out string errMsg)
        {
            string sql = "";
            errMsg = "";
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, productId);
                // groupID is a parameter here, so any group id can be linked to the app's access
                // item, not only 90001 or 90002.
                sql = "Insert Into t_ObjectAccess (FGroupID,FObjectType,FObjectID,FIndex)\r\n" +
                        "values('{0}',99999,'{1}','{2}') ";
                sql = string.Format(sql, EscapeSql(groupID), EscapeSql(appCodeNum), EscapeSql(rightIndex));
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                sqlHer.ExecuteSqlWithGo(sql);
            }
            catch (Exception ex)
            {
                errMsg = "AddRightGroup()执行安装添加权限的sql发生异常： " + ex.Message + " sql 内容：" + sql;
            }
        }
        /// <summary>
        /// 获取账套数据库
        /// </summary>
        public static DataTable GetOtherAcctList(out string errMsg)
        {
            errMsg = ""; DataTable dt = null;
            // The helper is built before the try, so an exception from its construction reaches
            // the caller instead of errMsg; the connection uses the static ProdutID.
            SQLDBHelper sqlHer = new SQLDBHelper(DBCommonHelper.GetPublicDBCnnString(ProdutID));
            try
            {
                // Lists every account row from t_ad_kdAccount_gl in the public database, including
                // its server and stored connection string.
                string sql = " select FAcctID,FAcctName,FDBName,FDBType,FAcctNumber,FServer,FConnectString from t_ad_kdAccount_gl ";
                dt = sqlHer.QueryToDataTable(sql);
            }
            catch (Exception ex)
            {
                errMsg = "应用服务列表获取失败：" + ex.Message;
                return null;
            }

            return dt;
        }

        public static bool CheckAccessPassWord(string acctDBName, string passWord, string userId, out string errMsg)
        {
            errMsg = "";
            bool isRight = false;
            // The stored FSID of the user is compared with passWord after both are trimmed, so
            // outer spaces on either side are ignored. Example: a stored value 'abc ' and a given
            // ' abc' match.
            string strSql = string.Format(" select FSID from T_user where FUserID = '{0}'", EscapeSql(userId));
            try
            {
                string connectStr = DBCommonHelper.GetBizDBCnnString(acctDBName, ProdutID);
                SQLDBHelper sqlHer = new SQLDBHelper(connectStr);
                Object obj = sqlHer.ExecuteScalar(strSql);
                // A missing user returns false with errMsg empty. A null passWord makes Trim throw
                // inside the try, so it returns false with errMsg set, as a query error also does.
                if (obj != null && obj.ToString().Trim() == passWord.Trim())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                errMsg = "执行安装添加权限的sql： " + ex.Message + " sql 内容：" + strSql;
            }
            return isRight;
        }
    }
}
