/*
 * Keeps the application platform's local records in one encrypted SQLite file: installed and
 * pushed applications, cached store listings, the account databases each application is bound to,
 * and one license row per application. CreateDB makes and encrypts the file once, and UpdateDBSet
 * must then run to add any missing tables before the other methods can query them. Each method
 * opens its own SQLliter helper, so no connection or transaction state carries over between calls.
 * Product IDs, application codes and account database names are matched case-insensitively by
 * applying lower() to both the column and the parameter. Methods with an errMsg out parameter
 * catch the error, log it and return false or an empty list; the rest let exceptions reach the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL
{
    /// <summary>
    /// 应用平台本地数据库(SYS_PATH\kismobplatform.db，加密SQLite)：
    /// 本地应用、商店应用、应用绑定账套、应用许可
    /// </summary>
    public static class APIManagerDBDAL
    {
        /// <summary>本地安装的应用</summary>
        public const int APPTYPE_LOCAL = 0;
        /// <summary>需要推送激活码的系统应用</summary>
        public const int APPTYPE_PUSHSYS = 1;
        /// <summary>推送展示(未安装)的应用</summary>
        public const int APPTYPE_PUSHSHOW = 2;

        /// <summary>
        /// Appended to WebAPICommon.SYS_PATH by plain concatenation, so that path needs its own
        /// trailing separator.
        /// </summary>
        private const string DB_FILE_NAME = "kismobplatform.db";

        private static string GetDBPath()
        {
            return WebAPICommon.SYS_PATH + DB_FILE_NAME;
        }

        private static SQLliter GetSQLliter()
        {
            // A fresh helper is made on each call and nothing is cached, so methods can be called
            // in any order once the tables exist.
            return new SQLliter(GetDBPath());
        }

        #region 数据库创建/升级
        /// <summary>
        /// 创建本地数据库文件(不存在时创建并加密)
        /// </summary>
        public static bool CreateDB(out string errMsg)
        {
            // Stays empty on success; only the catch block below fills it.
            errMsg = "";
            try
            {
                string dbPath = GetDBPath();
                // An existing file is left untouched and is not encrypted again, so calling
                // CreateDB a second time is harmless.
                if (!File.Exists(dbPath))
                {
                    // The empty file has to exist before SQLliter can open it and set the
                    // password.
                    SQLiteConnection.CreateFile(dbPath);
                    new SQLliter(dbPath).SetSQLitePassWord();
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "创建本地数据库失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }

        /// <summary>
        /// 创建(补齐)本地数据库的表
        /// </summary>
        public static bool UpdateDBSet(out string errMsg)
        {
            errMsg = "";
            try
            {
                SQLliter sqlHelper = GetSQLliter();
                // create table if not exists only adds tables that are missing; a table that
                // already exists keeps its old columns, so a column added to one of these
                // statements never reaches an existing database.
                sqlHelper.ExecuteSQL("create table if not exists t_ns_LocalAppInfo(FID integer primary key autoincrement, FOrderIndex integer default 0, FProductID text, FAppCode text, FAppCaption text, FLocalPackageVer text, FSetupDate text, FCreateDate text, FStatus integer default 0, FDescription text, FIsFree integer default 1, FAppType integer default 0)");
                // FIsFree defaults to 0 here but to 1 in t_ns_LocalAppInfo, and FAppType is text
                // here but integer there, so the two mapping methods treat a NULL FIsFree
                // differently.
                sqlHelper.ExecuteSQL("create table if not exists t_ns_StoreAppInfo(FID integer primary key autoincrement, FProductID text, FAppCode text, FAppCaption text, FPackageVersion text, FPrice text, FProvider text, FDescription text, FReleDownloadURL text, FReleVersion text, FBetaDownloadURL text, FBetaVersion text, FDetailURL text, FOrderURL text, FBuyURL text, FDate text, FImageURL text, FIsFree integer default 0, FAppType text, FMainFileName text, FFuncControl text, FGroupName text, FSortIndex text, FAddType text)");
                sqlHelper.ExecuteSQL("create table if not exists t_ns_AppBindingAcct(FID integer primary key autoincrement, FAppCode text, FAcctDBName text)");
                sqlHelper.ExecuteSQL("create table if not exists t_ns_AppLicense(FID integer primary key autoincrement, FAppCode text, FType text, FActiveCode text, FLicense text, FEndDate text, FProperties text)");
                sqlHelper.ExecuteSQL("create table if not exists t_ns_SubLicEqBindInfor(FID integer primary key autoincrement, FYZJUser text, FEncryptID text, FPID text, FForbidden text default '0')");
                sqlHelper.ExecuteSQL("create table if not exists t_ns_AccessTokens(FID integer primary key autoincrement, FToken text, FYZJUser text, FEncryptID text, FLicCheckDate text)");
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "更新本地数据库结构失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }
        #endregion

        #region 本地应用
        /// <summary>
        /// Maps one t_ns_LocalAppInfo row. A NULL FOrderIndex or FStatus becomes 0, and NULL text
        /// columns become an empty string because DBNull.ToString returns one. FAppType is not
        /// copied into the object.
        /// </summary>
        private static LocalAppInfor CreateLocalAppInfor(DataRow row)
        {
            LocalAppInfor infor = new LocalAppInfor();
            infor.ID = Convert.ToInt32(row["FID"]);
            infor.OrderIndex = row["FOrderIndex"] == DBNull.Value ? 0 : Convert.ToInt32(row["FOrderIndex"]);
            infor.ProductID = row["FProductID"].ToString();
            infor.AppCode = row["FAppCode"].ToString();
            infor.AppCaption = row["FAppCaption"].ToString();
            infor.LocalPackageVer = row["FLocalPackageVer"].ToString();
            infor.SetupDate = row["FSetupDate"].ToString();
            infor.CreateDate = row["FCreateDate"].ToString();
            infor.Status = row["FStatus"] == DBNull.Value ? 0 : Convert.ToInt32(row["FStatus"]);
            infor.Description = row["FDescription"].ToString();
            // NULL counts as free, matching the column default of 1; only NULL or a stored 1 give
            // true, so 0 or 2 give false.
            infor.IsFree = row["FIsFree"] == DBNull.Value || Convert.ToInt32(row["FIsFree"]) == 1;
            return infor;
        }

        private static List<LocalAppInfor> GetLocalAppInfosByType(string productId, int appType)
        {
            List<LocalAppInfor> appList = new List<LocalAppInfor>();
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            paras.Add("@FAppType", appType.ToString());
            // Rows are sorted by FOrderIndex and then FID, so ties keep insertion order. For
            // example, rows with FIDs 1, 2, 3 and order indexes 2, 0, 0 come back as FIDs 2, 3, 1.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select * from t_ns_LocalAppInfo where lower(FProductID)=lower(@FProductID) and FAppType=@FAppType order by FOrderIndex,FID", paras);
            foreach (DataRow row in dt.Rows)
            {
                appList.Add(CreateLocalAppInfor(row));
            }
            return appList;
        }

        /// <summary>
        /// 本地安装的应用列表
        /// </summary>
        public static List<LocalAppInfor> GetLocalAppInfos(string productId)
        {
            return GetLocalAppInfosByType(productId, APPTYPE_LOCAL);
        }

        /// <summary>
        /// 推送展示的应用列表
        /// </summary>
        public static List<LocalAppInfor> GetLocalPushShowAppInfos(string productId)
        {
            return GetLocalAppInfosByType(productId, APPTYPE_PUSHSHOW);
        }

        /// <summary>
        /// 需要推送激活码的系统应用(键为小写应用编码，值为LocalAppInfor)
        /// </summary>
        public static Hashtable GetLocalPushSysAppInfos(string productId)
        {
            Hashtable hashCodes = new Hashtable();
            foreach (LocalAppInfor infor in GetLocalAppInfosByType(productId, APPTYPE_PUSHSYS))
            {
                // Keys are lower-cased, so rows whose codes differ only in case share one key, and
                // the row later in FOrderIndex, FID order replaces the earlier one. For example,
                // 'Abc' followed by 'ABC' leaves only the 'ABC' row under the key 'abc'.
                hashCodes[infor.AppCode.ToLower()] = infor;
            }
            return hashCodes;
        }

        /// <summary>
        /// 单个本地安装的应用，不存在返回null
        /// </summary>
        public static LocalAppInfor GetSingleLocalAppInfor(string appCode, string productId)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            paras.Add("@FAppCode", appCode);
            paras.Add("@FAppType", APPTYPE_LOCAL.ToString());
            // Only APPTYPE_LOCAL rows are searched, so an application that exists only as a pushed
            // row returns null here.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select * from t_ns_LocalAppInfo where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode) and FAppType=@FAppType", paras);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            // If several rows match, only the first one returned is used, and with no ORDER BY in
            // the query it is not fixed which row that is.
            return CreateLocalAppInfor(dt.Rows[0]);
        }

        /// <summary>
        /// 本地应用名称
        /// </summary>
        public static string GetSingleLocalAppName(string appCode, string productId)
        {
            LocalAppInfor infor = GetSingleLocalAppInfor(appCode, productId);
            // A missing application gives an empty name instead of null.
            return infor == null ? "" : infor.AppCaption;
        }

        /// <summary>
        /// 保存本地应用(按产品+应用编码+类型新增或更新)
        /// </summary>
        /// <param name="appType">APPTYPE_LOCAL/APPTYPE_PUSHSYS/APPTYPE_PUSHSHOW</param>
        public static bool SaveLocalAppInfo(LocalAppInfor appInfor, int appType, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Every value is bound as text, including the numbers and the 1/0 free flag.
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FOrderIndex", appInfor.OrderIndex.ToString());
                paras.Add("@FProductID", appInfor.ProductID);
                paras.Add("@FAppCode", appInfor.AppCode);
                paras.Add("@FAppCaption", appInfor.AppCaption);
                paras.Add("@FLocalPackageVer", appInfor.LocalPackageVer);
                paras.Add("@FSetupDate", appInfor.SetupDate);
                paras.Add("@FCreateDate", appInfor.CreateDate);
                paras.Add("@FStatus", appInfor.Status.ToString());
                paras.Add("@FDescription", appInfor.Description);
                paras.Add("@FIsFree", appInfor.IsFree ? "1" : "0");
                paras.Add("@FAppType", appType.ToString());
                SQLliter sqlHelper = GetSQLliter();
                // The lookup key is product, code and type together, so one code can have a row
                // for each application type. A null result means there is no row yet and leads to
                // the insert.
                object id = sqlHelper.ExecuteScalar("select FID from t_ns_LocalAppInfo where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode) and FAppType=@FAppType", paras);
                if (id == null)
                {
                    sqlHelper.ExecuteSQL_Para("insert into t_ns_LocalAppInfo(FOrderIndex,FProductID,FAppCode,FAppCaption,FLocalPackageVer,FSetupDate,FCreateDate,FStatus,FDescription,FIsFree,FAppType) values(@FOrderIndex,@FProductID,@FAppCode,@FAppCaption,@FLocalPackageVer,@FSetupDate,@FCreateDate,@FStatus,@FDescription,@FIsFree,@FAppType)", paras);
                }
                else
                {
                    paras.Add("@FID", id.ToString());
                    // The key columns FProductID, FAppCode and FAppType are not updated, so saving
                    // code 'ABC' over an existing 'abc' row keeps the stored spelling 'abc'.
                    sqlHelper.ExecuteSQL_Para("update t_ns_LocalAppInfo set FOrderIndex=@FOrderIndex,FAppCaption=@FAppCaption,FLocalPackageVer=@FLocalPackageVer,FSetupDate=@FSetupDate,FCreateDate=@FCreateDate,FStatus=@FStatus,FDescription=@FDescription,FIsFree=@FIsFree where FID=@FID", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "保存本地应用信息失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }

        /// <summary>
        /// 修改本地应用状态
        /// </summary>
        public static void UpdateLocalAppStatus(string appCode, string productId, int status)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FStatus", status.ToString());
            paras.Add("@FProductID", productId);
            paras.Add("@FAppCode", appCode);
            paras.Add("@FAppType", APPTYPE_LOCAL.ToString());
            // Changes only APPTYPE_LOCAL rows; when nothing matches, no row changes and no error
            // is raised.
            GetSQLliter().ExecuteSQL_Para("update t_ns_LocalAppInfo set FStatus=@FStatus where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode) and FAppType=@FAppType", paras);
        }

        /// <summary>
        /// 删除本地应用(各类型)
        /// </summary>
        public static void DeleteLocalAppInfo(string appCode, string productId)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            paras.Add("@FAppCode", appCode);
            // There is no FAppType condition, so local, pushed-system and pushed-show rows for the
            // code are all removed.
            GetSQLliter().ExecuteSQL_Para("delete from t_ns_LocalAppInfo where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode)", paras);
        }
        #endregion

        #region 商店应用
        private static StoreAppInfor CreateStoreAppInfor(DataRow row)
        {
            // Arguments are passed by position, so their order must follow the StoreAppInfor
            // constructor; the four fields it does not take are set afterwards. Unlike local apps,
            // IsFree is true only for a stored 1, so NULL reads as not free, in line with this
            // table's column default of 0.
            StoreAppInfor infor = new StoreAppInfor(row["FAppCode"].ToString(), row["FAppCaption"].ToString(), row["FPackageVersion"].ToString(),
                row["FPrice"].ToString(), row["FProvider"].ToString(), row["FDescription"].ToString(), row["FReleDownloadURL"].ToString(),
                row["FDetailURL"].ToString(), row["FOrderURL"].ToString(), row["FBuyURL"].ToString(), row["FDate"].ToString(), row["FImageURL"].ToString(),
                row["FIsFree"] != DBNull.Value && Convert.ToInt32(row["FIsFree"]) == 1, row["FAppType"].ToString(), row["FMainFileName"].ToString(),
                row["FFuncControl"].ToString(), row["FGroupName"].ToString(), row["FSortIndex"].ToString(), row["FAddType"].ToString());
            infor.ProductID = row["FProductID"].ToString();
            infor.ReleVersion = row["FReleVersion"].ToString();
            infor.BetaDownloadURL = row["FBetaDownloadURL"].ToString();
            infor.BetaVersion = row["FBetaVersion"].ToString();
            return infor;
        }

        /// <summary>
        /// 保存商店应用(按产品+应用编码新增或替换)
        /// </summary>
        public static bool SaveStoreAppInfor(StoreAppInfor appInfor, out string errMsg)
        {
            errMsg = "";
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FProductID", appInfor.ProductID);
                paras.Add("@FAppCode", appInfor.AppCode);
                SQLliter sqlHelper = GetSQLliter();
                // Replacement means delete and then insert, so a re-saved application gets a new
                // FID and moves to the end of the FID order used by GetAllLocalStoreAppInfor. If
                // the insert throws, the method returns false after the old row has already been
                // deleted.
                sqlHelper.ExecuteSQL_Para("delete from t_ns_StoreAppInfo where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode)", paras);
                // The remaining parameters are added only after the delete, which needs just the
                // product and the code.
                paras.Add("@FAppCaption", appInfor.AppCaption);
                paras.Add("@FPackageVersion", appInfor.PackageVersion);
                paras.Add("@FPrice", appInfor.Price);
                paras.Add("@FProvider", appInfor.Provider);
                paras.Add("@FDescription", appInfor.Description);
                paras.Add("@FReleDownloadURL", appInfor.ReleDownloadURL);
                paras.Add("@FReleVersion", appInfor.ReleVersion);
                paras.Add("@FBetaDownloadURL", appInfor.BetaDownloadURL);
                paras.Add("@FBetaVersion", appInfor.BetaVersion);
                paras.Add("@FDetailURL", appInfor.DetailURL);
                paras.Add("@FOrderURL", appInfor.OrderURL);
                paras.Add("@FBuyURL", appInfor.BuyURL);
                paras.Add("@FDate", appInfor.Date);
                paras.Add("@FImageURL", appInfor.ImageURL);
                paras.Add("@FIsFree", appInfor.IsFree ? "1" : "0");
                // AppType is already a string and is stored as text, matching this table's column
                // type.
                paras.Add("@FAppType", appInfor.AppType);
                paras.Add("@FMainFileName", appInfor.MainFileName);
                paras.Add("@FFuncControl", appInfor.FuncControl);
                paras.Add("@FGroupName", appInfor.GroupName);
                paras.Add("@FSortIndex", appInfor.SortIndex);
                paras.Add("@FAddType", appInfor.AddType);
                sqlHelper.ExecuteSQL_Para("insert into t_ns_StoreAppInfo(FProductID,FAppCode,FAppCaption,FPackageVersion,FPrice,FProvider,FDescription,FReleDownloadURL,FReleVersion,FBetaDownloadURL,FBetaVersion,FDetailURL,FOrderURL,FBuyURL,FDate,FImageURL,FIsFree,FAppType,FMainFileName,FFuncControl,FGroupName,FSortIndex,FAddType) "
                    + "values(@FProductID,@FAppCode,@FAppCaption,@FPackageVersion,@FPrice,@FProvider,@FDescription,@FReleDownloadURL,@FReleVersion,@FBetaDownloadURL,@FBetaVersion,@FDetailURL,@FOrderURL,@FBuyURL,@FDate,@FImageURL,@FIsFree,@FAppType,@FMainFileName,@FFuncControl,@FGroupName,@FSortIndex,@FAddType)", paras);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "保存商店应用信息失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }

        /// <summary>
        /// 本地保存的商店应用列表
        /// </summary>
        public static List<StoreAppInfor> GetAllLocalStoreAppInfor(string productId)
        {
            List<StoreAppInfor> appList = new List<StoreAppInfor>();
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            // Ordered by FID, which is the order of saving, because every save inserts the row
            // again.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select * from t_ns_StoreAppInfo where lower(FProductID)=lower(@FProductID) order by FID", paras);
            foreach (DataRow row in dt.Rows)
            {
                appList.Add(CreateStoreAppInfor(row));
            }
            return appList;
        }

        /// <summary>
        /// 单个商店应用，不存在返回null
        /// </summary>
        public static StoreAppInfor GetSingleStoreAppInfor(string appCode, string productId)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            paras.Add("@FAppCode", appCode);
            // SaveStoreAppInfor deletes every case variant of the product and code before it
            // inserts, so rows saved through it leave at most one match here.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select * from t_ns_StoreAppInfo where lower(FProductID)=lower(@FProductID) and lower(FAppCode)=lower(@FAppCode)", paras);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return CreateStoreAppInfor(dt.Rows[0]);
        }

        /// <summary>
        /// 商店应用名称(不区分产品)，没有时取本地应用名称，都没有返回空串
        /// </summary>
        public static string GetSingleStoreAppName(string appCode)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAppCode", appCode);
            SQLliter sqlHelper = GetSQLliter();
            // Not filtered by product, and limit 1 without ORDER BY takes whichever matching row
            // SQLite yields first; a NULL caption is treated the same as a missing row.
            object name = sqlHelper.ExecuteScalar("select FAppCaption from t_ns_StoreAppInfo where lower(FAppCode)=lower(@FAppCode) limit 1", paras);
            if (name == null || name == DBNull.Value)
            {
                // The fallback searches t_ns_LocalAppInfo across all application types and
                // products.
                name = sqlHelper.ExecuteScalar("select FAppCaption from t_ns_LocalAppInfo where lower(FAppCode)=lower(@FAppCode) limit 1", paras);
            }
            return name == null || name == DBNull.Value ? "" : name.ToString();
        }
        #endregion

        #region 应用绑定账套
        /// <summary>
        /// 需要安装应用的账套库(已连接的全部账套)
        /// </summary>
        public static List<string> GetInstallDBList(string productId, string appCode, out string errMsg, string PID = "")
        {
            return DBCommonHelper.GetInstallDBList(productId, "", out errMsg, PID);
        }

        /// <summary>
        /// 应用已绑定(需要卸载)的账套库
        /// </summary>
        public static List<string> GetUnInstallDBList(string appCode, out string errMsg)
        {
            errMsg = "";
            List<string> dbList = new List<string>();
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FAppCode", appCode);
                // Bindings come back in the order they were recorded. On error the returned list
                // is empty, just as when no bindings exist, so callers must check errMsg to tell
                // the two apart.
                DataTable dt = GetSQLliter().QueryToDataTable_Para("select FAcctDBName from t_ns_AppBindingAcct where lower(FAppCode)=lower(@FAppCode) order by FID", paras);
                foreach (DataRow row in dt.Rows)
                {
                    dbList.Add(row["FAcctDBName"].ToString());
                }
            }
            catch (Exception ex)
            {
                errMsg = "获取应用绑定的账套失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
            }
            return dbList;
        }

        /// <summary>
        /// 应用在该账套库是否已执行安装脚本(已记录绑定)
        /// </summary>
        public static bool IsSpecifyDBInitiaSql(string appCode, string acctDBName)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAppCode", appCode);
            paras.Add("@FAcctDBName", acctDBName);
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select FAcctDBName from t_ns_AppBindingAcct where lower(FAppCode)=lower(@FAppCode) and lower(FAcctDBName)=lower(@FAcctDBName)", paras);
            // True as soon as one binding row exists for the pair, with both names compared
            // case-insensitively.
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// 记录应用和账套库的关系
        /// </summary>
        public static bool AddAppBindingAcct(string appCode, List<string> acctDBList, out string errMsg)
        {
            errMsg = "";
            try
            {
                SQLliter sqlHelper = GetSQLliter();
                // One insert per name with no duplicate check: binding 'DB1' twice gives two rows,
                // and GetUnInstallDBList then lists 'DB1' twice. An empty list writes nothing and
                // returns true; a failure part way through keeps the rows already inserted.
                foreach (string acctDB in acctDBList)
                {
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    paras.Add("@FAppCode", appCode);
                    paras.Add("@FAcctDBName", acctDB);
                    sqlHelper.ExecuteSQL_Para("insert into t_ns_AppBindingAcct(FAppCode,FAcctDBName) values(@FAppCode,@FAcctDBName)", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "记录应用绑定的账套失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }

        /// <summary>
        /// 清除应用绑定的账套
        /// </summary>
        public static bool DeleteAppBindingAcct(string appCode, out string errMsg)
        {
            errMsg = "";
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FAppCode", appCode);
                // Removes every binding of the code in one statement, case-insensitively; removing
                // none still counts as success.
                GetSQLliter().ExecuteSQL_Para("delete from t_ns_AppBindingAcct where lower(FAppCode)=lower(@FAppCode)", paras);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "清除应用绑定的账套失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }
        #endregion

        #region 应用许可
        /// <summary>
        /// 应用许可(FAppCode, FType, FActiveCode, FLicense, FEndDate, FProperties)
        /// </summary>
        public static DataTable GetSingleAppLicInfo(string appCode)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAppCode", appCode);
            // Query errors are not caught here and go to the caller.
            return GetSQLliter().QueryToDataTable_Para("select FAppCode,FType,FActiveCode,FLicense,FEndDate,FProperties from t_ns_AppLicense where lower(FAppCode)=lower(@FAppCode)", paras);
        }

        /// <summary>
        /// 保存应用许可(每个应用一条)
        /// </summary>
        public static void UpdateLicenseInfo(string appCode, string type, string activeCode, string license, string endDate, string properties)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAppCode", appCode);
            SQLliter sqlHelper = GetSQLliter();
            // Deleting every case variant of the code before inserting keeps one license row per
            // application. Errors are not caught, so a failed insert leaves the application with
            // no license row.
            sqlHelper.ExecuteSQL_Para("delete from t_ns_AppLicense where lower(FAppCode)=lower(@FAppCode)", paras);
            paras.Add("@FType", type);
            paras.Add("@FActiveCode", activeCode);
            paras.Add("@FLicense", license);
            paras.Add("@FEndDate", endDate);
            paras.Add("@FProperties", properties);
            sqlHelper.ExecuteSQL_Para("insert into t_ns_AppLicense(FAppCode,FType,FActiveCode,FLicense,FEndDate,FProperties) values(@FAppCode,@FType,@FActiveCode,@FLicense,@FEndDate,@FProperties)", paras);
        }
        #endregion
    }

    /// <summary>
    /// 业务账套库操作(与KISManagerBizDBDAL为同一实现)
    /// </summary>
    public class DRAVEZAManagerBizDBDAL : KISManagerBizDBDAL
    {
    }
}
