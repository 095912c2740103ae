/*
 * Wraps the local encrypted SQLite file kismobplatform.db through a new SQLliter helper on each
 * call. The file path comes from InitiaPubConnectString or, failing that, from
 * WebAPICommon.SYS_PATH on the first GetSQLliter call. Writes through ExecuteWrite and
 * BindUserAppAuth are wrapped in the host-assigned IsDBBusy, SetDBBusy and SetDBUnBusy delegates,
 * so writers can wait for one another; reads skip that step. CheckDB and InitiaPubTable create
 * missing tables and columns. The other methods handle dictionary entries, sub-license trial
 * records, device bindings, app code groups and user app authorisations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 判断本地库是否忙
    /// </summary>
    public delegate bool IsDBBusyHandler();

    /// <summary>
    /// 设置本地库忙
    /// </summary>
    public delegate void SetDBBusyHandler();

    /// <summary>
    /// 设置本地库空闲
    /// </summary>
    public delegate void SetDBUnBusyHandler();

    /// <summary>
    /// 服务器公共库(SYS_PATH\kismobplatform.db，加密SQLite)：
    /// 字典、云产品子许可、设备绑定、应用分组、用户应用授权
    /// </summary>
    public static class PubDBDAL
    {
        /// <summary>
        /// File name only; InitiaPubConnectString joins it to the system directory.
        /// </summary>
        private const string DB_FILE_NAME = "kismobplatform.db";

        /// <summary>
        /// Full path of the database file. While it is empty, GetSQLliter falls back to the system
        /// path.
        /// </summary>
        private static string m_dbPath = string.Empty;

        /// <summary>
        /// Public field set by the host. When it is null, BeginWrite does not wait at all.
        /// </summary>
        public static IsDBBusyHandler IsDBBusy;

        /// <summary>
        /// Called before each write to mark the database busy; when null, no mark is set.
        /// </summary>
        public static SetDBBusyHandler SetDBBusy;

        /// <summary>
        /// Called from a finally block after each write, so the busy mark is cleared even when the
        /// statement throws.
        /// </summary>
        public static SetDBUnBusyHandler SetDBUnBusy;

        /// <summary>
        /// 本地库各表(t_ns_users/t_ns_UsingRec/t_ns_SubLicInfor 与 ServerManager 共用)
        /// </summary>
        private static readonly string[] m_tableSqls = new string[] {
            "create table if not exists t_ns_Dictionary (FKey text primary key, FValue text)",
            "create table if not exists t_ns_users (FUserID text primary key, FOrgID text, FUserName text, FEmailOrPhone text, FPassword text, FKDPassport text, FKDPassportStatus text, FUsingStatus integer, FCreateTime datetime, FIsAdmin integer, FLoginID text)",
            "create table if not exists t_ns_UsingRec (FRecID integer primary key autoincrement, FPID text, FAcctUserName text, FModuleID text, FWorkStation text, FIP text, FLogType integer, FGroupID text, FUpdateTime datetime)",
            "create table if not exists t_ns_SubLicInfor (FID integer primary key autoincrement, FPID text, FLicType text, FLicName text, FEncryptID text, FIsAll text default '0', FSubLicSNO text, FMaxUseCount text, FLicEndDate text, FTrialStatus text, FLicStartDate text)",
            "create table if not exists t_ns_SubLicEqBindInfor (FID integer primary key autoincrement, FYZJUser text, FEncryptID text, FPID text, FForbidden text default '0')",
            "create table if not exists t_ns_BetaAppCodes (FAppCode text primary key, FValue text)",
            "create table if not exists t_ns_GroupAppCodes (FID integer primary key autoincrement, FGroupID text, FGroupName text, FAppID text, FAppBetaUrl text, FAppCode text, FBaseServ text)",
            "create table if not exists t_ns_UserAppAuth (FID integer primary key autoincrement, FProductID text, FOpenID text, FUserID text, FDBName text, FPassWord text, FEnable text)",
            "create table if not exists t_ns_OperationLog (FID integer primary key autoincrement, FPID text, FUserName text, FOpCaption text, FOpTime text)",
            "create table if not exists t_ns_AutoBackupSet (FID integer primary key autoincrement, FPID text, FAcctNumber text, FAcctName text, FAutoBakSet text default '', FSettingTime text, FAutoBakTime text, FAutoBakLog text, FIsBatch integer default 0)",
            "create table if not exists t_ns_CloudAutoBackupSet (FID integer primary key autoincrement, FPID text, FAcctNumber text, FBKPath text, FBKSetTimeHour text, FBKSetTimeMin text, FAutoStatus integer default 0, FLastBKTime text, FLastAutoBakLog text)",
            "create table if not exists t_ns_SystemProfile (FCategory text, FKey text, FValue text, FDescription text, primary key (FCategory, FKey))"
        };

        /// <summary>
        /// 设备绑定表后加的列(应用平台建表时只有前几列)
        /// </summary>
        private static readonly string[] m_eqBindColumns = new string[] {
            "FSubLicSNO", "FEncryptType", "FYZJUserDis", "FLocalIP", "FSource", "FEquipmentName", "FLastOpDate"
        };

        /// <summary>
        /// 初始化公共库连接(系统目录)
        /// </summary>
        public static void InitiaPubConnectString(string sysPath)
        {
            // Only builds the path; the file is neither opened nor created here.
            m_dbPath = Path.Combine(sysPath, DB_FILE_NAME);
        }

        internal static SQLliter GetSQLliter()
        {
            // Lazy fallback: a caller that never initialised the path still reaches
            // kismobplatform.db under SYS_PATH, and later calls reuse that path.
            if (string.IsNullOrEmpty(m_dbPath))
            {
                InitiaPubConnectString(WebAPICommon.SYS_PATH);
            }
            // Each call returns a new helper bound to the same file, so no helper state carries
            // over between calls.
            return new SQLliter(m_dbPath);
        }

        /// <summary>
        /// 写库前等待其他写入完成，并标记忙
        /// </summary>
        private static void BeginWrite()
        {
            if (IsDBBusy != null)
            {
                // Polls at most 30 times, 100 ms apart. If IsDBBusy stays true, the loop gives up
                // after about 30 × 100 ms = 3 s and goes on to mark the database busy anyway.
                for (int i = 0; i < 30 && IsDBBusy(); i++)
                {
                    Thread.Sleep(100);
                }
            }
            if (SetDBBusy != null)
            {
                SetDBBusy();
            }
        }

        private static void EndWrite()
        {
            if (SetDBUnBusy != null)
            {
                SetDBUnBusy();
            }
        }

        internal static void ExecuteWrite(string sqlText, Dictionary<string, string> paras)
        {
            // The busy mark is set before the try, so the finally below always has a matching mark
            // to clear.
            BeginWrite();
            try
            {
                // Exceptions from the statement pass to the caller after EndWrite has run.
                GetSQLliter().ExecuteSQL_Para(sqlText, paras);
            }
            finally
            {
                EndWrite();
            }
        }

        #region 数据库检查/建表
        /// <summary>
        /// 检查本地库能否打开，并补齐表结构；打不开(损坏或密码不符)返回false
        /// </summary>
        public static bool CheckDB()
        {
            try
            {
                // A trivial read of sqlite_master forces the file to open, so a damaged file or a
                // wrong password fails here with its own log entry instead of during table
                // creation.
                GetSQLliter().ExecuteScalar("select count(*) from sqlite_master");
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("本地库检查失败：" + ex.Message);
                return false;
            }
            string errMsg;
            // Tables and columns are filled in only after the open check succeeds. InitiaPubTable
            // logs its own error text, and the text is dropped here.
            return InitiaPubTable(out errMsg);
        }

        /// <summary>
        /// 建立(补齐)本地库的表
        /// </summary>
        internal static bool InitiaPubTable(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Every table statement uses create if not exists, so rerunning them keeps
                // existing tables and their data.
                SQLliter sqlHelper = GetSQLliter();
                foreach (string sqlText in m_tableSqls)
                {
                    sqlHelper.ExecuteSQL(sqlText);
                }
                DataTable cols = sqlHelper.QueryToDataTable("pragma table_info(t_ns_SubLicEqBindInfor)");
                List<string> colNames = new List<string>();
                foreach (DataRow row in cols.Rows)
                {
                    colNames.Add(row["name"].ToString().ToLower());
                }
                foreach (string col in m_eqBindColumns)
                {
                    // Each absent column is added as text. For example, a table created with only
                    // its five base columns gets all seven listed columns, while one that already
                    // has FSubLicSNO gets the other six.
                    if (!colNames.Contains(col.ToLower()))
                    {
                        sqlHelper.ExecuteSQL("alter table t_ns_SubLicEqBindInfor add column " + col + " text");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "初始化本地库表结构失败：" + ex.Message;
                // The failure is written to the management log and also returned through errMsg.
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }
        #endregion

        #region 字典
        /// <summary>
        /// 读字典项，没有时返回空串
        /// </summary>
        public static string GetDictionaryFromDB(string key)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FKey", key);
            // A null scalar and a DBNull scalar both map to an empty string, so a missing key and
            // a NULL value read the same.
            object o = GetSQLliter().ExecuteScalar("select FValue from t_ns_Dictionary where FKey=@FKey", paras);
            return o == null || o == DBNull.Value ? string.Empty : o.ToString();
        }

        /// <summary>
        /// 写字典项(有则改，无则增)
        /// </summary>
        public static void SetDictionaryToDB(string key, string value)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FKey", key);
            paras.Add("@FValue", value);
            // insert or replace works because FKey is the primary key: an existing key's row is
            // replaced and a new key adds a row.
            ExecuteWrite("insert or replace into t_ns_Dictionary(FKey,FValue) values(@FKey,@FValue)", paras);
        }

        /// <summary>
        /// 删除字典项
        /// </summary>
        public static void RemoveDictionaryFromDB(string key)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FKey", key);
            // Deleting a key that is not present changes no rows and raises no error from this
            // code.
            ExecuteWrite("delete from t_ns_Dictionary where FKey=@FKey", paras);
        }
        #endregion

        #region 云产品子许可
        /// <summary>
        /// Shared filter for sub-license rows: the genuine-license methods pass FLicType '1' and
        /// the trial methods pass '2'. A null encryptId drops the FEncryptID condition, while an
        /// empty string still filters on FEncryptID = ''. Rows come back in FID order, which
        /// follows insertion order for the autoincrement key.
        /// </summary>
        private static DataTable QuerySubLic(string pid, string licType, string encryptId)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FPID", pid);
            paras.Add("@FLicType", licType);
            string sqlText = "select * from t_ns_SubLicInfor where FPID=@FPID and FLicType=@FLicType";
            if (encryptId != null)
            {
                sqlText += " and FEncryptID=@FEncryptID";
                paras.Add("@FEncryptID", encryptId);
            }
            return GetSQLliter().QueryToDataTable_Para(sqlText + " order by FID", paras);
        }

        /// <summary>
        /// 正式子许可记录
        /// </summary>
        public static DataTable GetSubLicGenuineDataList(string pid)
        {
            // All genuine rows for the product, with no encrypt-id filter. Exceptions reach the
            // caller.
            return QuerySubLic(pid, "1", null);
        }

        /// <summary>
        /// 正式子许可的产品(不重复的FEncryptID及名称)
        /// </summary>
        public static DataTable GetSubLicGenuineEncryptIDList(string pid)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FPID", pid);
            // Grouping by FEncryptID lists each product once, and max(FLicName) picks a single
            // name when that product's rows carry different names.
            return GetSQLliter().QueryToDataTable_Para("select FEncryptID,max(FLicName) as FLicName from t_ns_SubLicInfor where FPID=@FPID and FLicType='1' group by FEncryptID", paras);
        }

        /// <summary>
        /// 指定产品的正式子许可记录
        /// </summary>
        public static DataTable GetSpecialSubLicGenuineDataList(string pid, string encryptId)
        {
            // Narrows the genuine rows to one encrypt id. A null encryptId gives the same rows as
            // GetSubLicGenuineDataList.
            return QuerySubLic(pid, "1", encryptId);
        }

        /// <summary>
        /// 指定产品的试用子许可记录
        /// </summary>
        public static DataTable GetSpecialSubLicTrialDataList(string pid, string encryptId)
        {
            // Same filter for trial rows (FLicType '2'); exceptions reach the caller.
            return QuerySubLic(pid, "2", encryptId);
        }

        /// <summary>
        /// 试用子许可记录，失败返回null
        /// </summary>
        public static DataTable GetSubLicTrialData(string pid, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Unlike the methods above, failures here are caught and reported as null plus
                // errMsg.
                return QuerySubLic(pid, "2", null);
            }
            catch (Exception ex)
            {
                errMsg = "获取云产品试用信息异常：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 更新试用子许可(键：pid, encryptid, licstartdate, licenddate, maxusecount, trialstatus)；
        /// 人数与到期日以Base64保存，没有该试用记录时新增
        /// </summary>
        public static bool UpdateSubLicTrialData(Dictionary<string, string> dicParam, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                // dicParam must hold all six lowercase keys. A missing key makes the indexer
                // throw, which is caught and returned as false.
                paras.Add("@FPID", dicParam["pid"]);
                paras.Add("@FEncryptID", dicParam["encryptid"]);
                paras.Add("@FLicStartDate", dicParam["licstartdate"]);
                // End date and maximum count are stored through GFunction.Base64Encrypt, and
                // GetSubLicTrialItemList decodes them. The start date and status are stored as
                // given.
                paras.Add("@FLicEndDate", GFunction.Base64Encrypt(dicParam["licenddate"]));
                paras.Add("@FMaxUseCount", GFunction.Base64Encrypt(dicParam["maxusecount"]));
                paras.Add("@FTrialStatus", dicParam["trialstatus"]);
                SQLliter sqlHelper = GetSQLliter();
                // Picks insert or update: a null result means no trial row exists for this pid and
                // encrypt id. The lookup is a read and runs without the busy handshake.
                object id = sqlHelper.ExecuteScalar("select FID from t_ns_SubLicInfor where FPID=@FPID and FEncryptID=@FEncryptID and FLicType='2'", paras);
                if (id == null)
                {
                    // A new trial row gets an empty name, FIsAll '0' and an empty FSubLicSNO.
                    ExecuteWrite("insert into t_ns_SubLicInfor(FPID,FLicType,FLicName,FEncryptID,FIsAll,FSubLicSNO,FMaxUseCount,FLicEndDate,FTrialStatus,FLicStartDate) values(@FPID,'2','',@FEncryptID,'0','',@FMaxUseCount,@FLicEndDate,@FTrialStatus,@FLicStartDate)", paras);
                }
                else
                {
                    // The update leaves FLicName as it was.
                    ExecuteWrite("update t_ns_SubLicInfor set FLicStartDate=@FLicStartDate,FLicEndDate=@FLicEndDate,FMaxUseCount=@FMaxUseCount,FTrialStatus=@FTrialStatus where FPID=@FPID and FEncryptID=@FEncryptID and FLicType='2'", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "更新云产品试用信息异常：" + ex.Message;
                // Logged as well as returned, so a failure stays visible to callers that ignore
                // errMsg.
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }

        /// <summary>
        /// 用云端的子产品试用列表初始化本地试用记录：本地没有的新增；已有的只更新名称，
        /// 云端标记需更新(ISUpdate为"Y")的再更新起止日期、人数与状态
        /// </summary>
        public static bool InitiaSubLicTrialData(string pid, List<SubLicTrialItem> trialItems, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                SQLliter sqlHelper = GetSQLliter();
                // Each cloud item is written separately with no transaction spanning them. A
                // failure stops the loop, and earlier items stay written.
                foreach (SubLicTrialItem item in trialItems)
                {
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    paras.Add("@FPID", pid);
                    paras.Add("@FEncryptID", item.EncryptID);
                    paras.Add("@FLicName", item.LicName);
                    paras.Add("@FLicStartDate", item.TrialData.StartTime);
                    paras.Add("@FLicEndDate", GFunction.Base64Encrypt(item.TrialData.EndTime));
                    paras.Add("@FMaxUseCount", GFunction.Base64Encrypt(item.MaxUseCount));
                    paras.Add("@FTrialStatus", item.TrialStatus);
                    // Looks for an existing trial row for this product and encrypt id; a null
                    // result sends the item to the insert below.
                    object id = sqlHelper.ExecuteScalar("select FID from t_ns_SubLicInfor where FPID=@FPID and FEncryptID=@FEncryptID and FLicType='2'", paras);
                    if (id == null)
                    {
                        // New rows take the cloud name, dates, count and status. The end date and
                        // count are encoded as in UpdateSubLicTrialData.
                        ExecuteWrite("insert into t_ns_SubLicInfor(FPID,FLicType,FLicName,FEncryptID,FIsAll,FSubLicSNO,FMaxUseCount,FLicEndDate,FTrialStatus,FLicStartDate) values(@FPID,'2',@FLicName,@FEncryptID,'0','',@FMaxUseCount,@FLicEndDate,@FTrialStatus,@FLicStartDate)", paras);
                    }
                    else if (item.ISUpdate == "Y")
                    {
                        // Only an ISUpdate of exactly "Y" overwrites dates, count and status. Any
                        // other value, including "y" or null, falls through to the name-only
                        // update.
                        ExecuteWrite("update t_ns_SubLicInfor set FLicName=@FLicName,FLicStartDate=@FLicStartDate,FLicEndDate=@FLicEndDate,FMaxUseCount=@FMaxUseCount,FTrialStatus=@FTrialStatus where FPID=@FPID and FEncryptID=@FEncryptID and FLicType='2'", paras);
                    }
                    else
                    {
                        // Existing rows keep their local dates, count and status; only the name
                        // follows the cloud.
                        ExecuteWrite("update t_ns_SubLicInfor set FLicName=@FLicName where FPID=@FPID and FEncryptID=@FEncryptID and FLicType='2'", paras);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "初始化云产品试用信息异常：" + ex.Message;
                // Unlike UpdateSubLicTrialData, this failure is only returned and not logged.
                return false;
            }
        }

        /// <summary>
        /// 本地试用记录转成发给云端的试用列表(TrialData.TryCount为尚可使用的人数)
        /// </summary>
        public static List<SubLicTrialItem> GetSubLicTrialItemList(string pid)
        {
            List<SubLicTrialItem> toRtn = new List<SubLicTrialItem>();
            // Every trial row of the product is read, and used counts are fetched once for all
            // encrypt ids rather than per row.
            DataTable dt = QuerySubLic(pid, "2", null);
            Dictionary<string, string> dicUsed = GetSubLicSiteTrialUsingCount(pid);
            foreach (DataRow row in dt.Rows)
            {
                SubLicTrialItem item = new SubLicTrialItem();
                item.EncryptID = row["FEncryptID"].ToString();
                item.LicName = row["FLicName"].ToString();
                // Decodes the values that UpdateSubLicTrialData and InitiaSubLicTrialData stored
                // encoded.
                item.MaxUseCount = Foundation.GFunction.Base64Decrypt(row["FMaxUseCount"].ToString());
                item.TrialStatus = row["FTrialStatus"].ToString();
                item.TrialData.StartTime = row["FLicStartDate"].ToString();
                item.TrialData.EndTime = Foundation.GFunction.Base64Decrypt(row["FLicEndDate"].ToString());
                int maxCount, usedCount;
                int.TryParse(item.MaxUseCount, out maxCount);
                int.TryParse(dicUsed.ContainsKey(item.EncryptID) ? dicUsed[item.EncryptID] : "0", out usedCount);
                // Remaining seats = decoded maximum minus distinct active users. For example, a
                // maximum of "10" with 3 bound users gives "7". An encrypt id with no bindings
                // counts as 0 used. A maximum that does not parse counts as 0, so with 3 users the
                // result is "-3".
                item.TrialData.TryCount = (maxCount - usedCount).ToString();
                toRtn.Add(item);
            }
            return toRtn;
        }

        /// <summary>
        /// 各试用产品已绑定的设备(用户)数
        /// </summary>
        public static Dictionary<string, string> GetSubLicSiteTrialUsingCount(string pid)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FPID", pid);
            // Counts distinct users, not devices, among bindings that are enabled (FForbidden '0')
            // and of trial type (FEncryptType '2'). Rows whose FEncryptType is NULL never match.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select FEncryptID,count(distinct(FYZJUser)) as FCount from t_ns_SubLicEqBindInfor where FForbidden='0' and FEncryptType='2' and FPID=@FPID group by FEncryptID", paras);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (DataRow row in dt.Rows)
            {
                // Counts stay as strings, and GetSubLicTrialItemList parses them; a missing
                // encrypt id means zero.
                dic[row["FEncryptID"].ToString()] = row["FCount"].ToString();
            }
            return dic;
        }
        #endregion

        #region 设备绑定
        /// <summary>
        /// A correlated subquery attaches a license name from t_ns_SubLicInfor. limit 1 takes one
        /// row when several sub-licenses share the product, and FLicName is NULL when none matches.
        /// </summary>
        private const string BIND_SELECT = "select b.*,(select s.FLicName from t_ns_SubLicInfor s where s.FEncryptID=b.FEncryptID and s.FPID=b.FPID limit 1) as FLicName from t_ns_SubLicEqBindInfor b";

        /// <summary>
        /// 按产品查设备绑定
        /// </summary>
        public static DataTable GetEncryptUserBindInfoByEncrypID(string encryptId, string pid)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FEncryptID", encryptId);
            paras.Add("@FPID", pid);
            // Bindings come back in FID order, the order in which they were created.
            return GetSQLliter().QueryToDataTable_Para(BIND_SELECT + " where b.FEncryptID=@FEncryptID and b.FPID=@FPID order by b.FID", paras);
        }

        /// <summary>
        /// 按子许可序列号查设备绑定
        /// </summary>
        public static DataTable GetEncryptUserBindInfoByLicSNO(string subLicSNO, string pid)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FSubLicSNO", subLicSNO);
            paras.Add("@FPID", pid);
            // Same projection, filtered by sub-license serial number within the product instead of
            // by encrypt id.
            return GetSQLliter().QueryToDataTable_Para(BIND_SELECT + " where b.FSubLicSNO=@FSubLicSNO and b.FPID=@FPID order by b.FID", paras);
        }

        /// <summary>
        /// 删除一条设备绑定
        /// </summary>
        public static bool DeleteBindInforByID(string bindId, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FID", bindId);
                // An id that does not exist deletes nothing and still returns true.
                ExecuteWrite("delete from t_ns_SubLicEqBindInfor where FID=@FID", paras);
                return true;
            }
            catch (Exception ex)
            {
                // Reported only through errMsg; nothing is logged here.
                errMsg = "删除设备绑定信息异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 禁用("1")/启用("0")一条设备绑定
        /// </summary>
        public static bool UpdateEquipmentBindForbiddenByID(string bindId, string forbidden, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FID", bindId);
                paras.Add("@FForbidden", forbidden);
                // FLastOpDate records the local time as sortable text. forbidden is written as
                // given, so any value other than "0" also drops the binding from
                // GetSubLicSiteTrialUsingCount.
                paras.Add("@FLastOpDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                ExecuteWrite("update t_ns_SubLicEqBindInfor set FForbidden=@FForbidden,FLastOpDate=@FLastOpDate where FID=@FID", paras);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "更新设备绑定状态异常：" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 应用编码(测试应用、应用分组)
        /// <summary>
        /// 清空测试应用编码
        /// </summary>
        public static void DeleteBetaAppCodes()
        {
            // Passes null parameters because the statement has no placeholders.
            ExecuteWrite("delete from t_ns_BetaAppCodes", null);
        }

        /// <summary>
        /// 保存测试应用编码
        /// </summary>
        public static void AddBetaAppCodes(Dictionary<string, string> betaAppCodes)
        {
            foreach (KeyValuePair<string, string> item in betaAppCodes)
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FAppCode", item.Key);
                paras.Add("@FValue", item.Value);
                // Each code is a separate write with its own busy handshake. Because FAppCode is
                // the key, a code already in the table is overwritten, and only codes outside the
                // dictionary survive from earlier calls.
                ExecuteWrite("insert or replace into t_ns_BetaAppCodes(FAppCode,FValue) values(@FAppCode,@FValue)", paras);
            }
        }

        /// <summary>
        /// 清空应用分组
        /// </summary>
        public static void DeleteGroupAppCodes()
        {
            // Removes every group row. AddGroupAppCodes only appends, so this must run before it
            // to replace the groups rather than add duplicates.
            ExecuteWrite("delete from t_ns_GroupAppCodes", null);
        }

        /// <summary>
        /// 保存应用分组(每个应用编码一行)
        /// </summary>
        public static void AddGroupAppCodes(List<AppGroupEntity> groupInfors)
        {
            foreach (AppGroupEntity group in groupInfors)
            {
                foreach (AppCodeEntity code in group.AppCodeData)
                {
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    paras.Add("@FGroupID", group.GroupID);
                    paras.Add("@FGroupName", group.GroupName);
                    paras.Add("@FAppID", group.AppID);
                    paras.Add("@FAppBetaUrl", group.AppBetaUrl);
                    paras.Add("@FAppCode", code.AppCode);
                    paras.Add("@FBaseServ", code.BaseServ);
                    // One row per app code, with the group's id, name, app id and beta url
                    // repeated on each row. A group with no codes adds nothing.
                    ExecuteWrite("insert into t_ns_GroupAppCodes(FGroupID,FGroupName,FAppID,FAppBetaUrl,FAppCode,FBaseServ) values(@FGroupID,@FGroupName,@FAppID,@FAppBetaUrl,@FAppCode,@FBaseServ)", paras);
                }
            }
        }

        /// <summary>
        /// 与该应用同组的全部应用编码(键为大写应用编码，值为空串)
        /// </summary>
        public static Dictionary<string, string> GetAppCodesByGroup(string appCode)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAppCode", appCode);
            // Finds every group that contains the app code, ignoring case, then returns all
            // distinct codes in those groups, including the given one. Example: groups G1 = {A, B}
            // and G2 = {B, C} with appCode "b" give A, B and C. An unknown code gives an empty
            // dictionary.
            DataTable dt = GetSQLliter().QueryToDataTable_Para("select distinct FAppCode from t_ns_GroupAppCodes where FGroupID in (select FGroupID from t_ns_GroupAppCodes where upper(FAppCode)=upper(@FAppCode))", paras);
            return ToAppCodeDic(dt);
        }

        /// <summary>
        /// 所有分组中的应用编码(键为大写应用编码，值为空串)
        /// </summary>
        public static Dictionary<string, string> GetAllAppCodesByGroup()
        {
            // Every distinct code across all groups, whatever group it is in.
            DataTable dt = GetSQLliter().QueryToDataTable("select distinct FAppCode from t_ns_GroupAppCodes");
            return ToAppCodeDic(dt);
        }

        private static Dictionary<string, string> ToAppCodeDic(DataTable dt)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (DataRow row in dt.Rows)
            {
                // Keys are uppercased, so codes differing only in case merge into one entry.
                // Values are always empty, and the keys carry the data.
                dic[row["FAppCode"].ToString().ToUpper()] = "";
            }
            return dic;
        }
        #endregion

        #region 用户应用授权
        /// <summary>
        /// 用业务库的应用授权(列 FProductID, FOpenID, FUserID, FDBName, FPassWord, FEnable)替换本地授权
        /// </summary>
        public static bool BindUserAppAuth(DataTable dt, out string errMsg)
        {
            errMsg = string.Empty;
            // Taken before the try so the EndWrite in finally always pairs with it.
            BeginWrite();
            try
            {
                // The delete and all inserts share one transaction. A failure on any row, such as
                // a column missing from dt, means Commit is never reached and the old
                // authorisations remain.
                using (SQLiteConnection cnn = GetSQLliter().GetSQLiteCnn())
                using (SQLiteTransaction trans = cnn.BeginTransaction())
                {
                    SQLiteCommand cmd = cnn.CreateCommand();
                    cmd.Transaction = trans;
                    cmd.CommandText = "delete from t_ns_UserAppAuth";
                    cmd.ExecuteNonQuery();
                    // An empty dt commits just the delete, which clears every local authorisation.
                    foreach (DataRow row in dt.Rows)
                    {
                        cmd = cnn.CreateCommand();
                        cmd.Transaction = trans;
                        cmd.CommandText = "insert into t_ns_UserAppAuth(FProductID,FOpenID,FUserID,FDBName,FPassWord,FEnable) values(@FProductID,@FOpenID,@FUserID,@FDBName,@FPassWord,@FEnable)";
                        // Values are stored as text; a DBNull cell becomes an empty string through
                        // ToString.
                        cmd.Parameters.AddWithValue("@FProductID", row["FProductID"].ToString());
                        cmd.Parameters.AddWithValue("@FOpenID", row["FOpenID"].ToString());
                        cmd.Parameters.AddWithValue("@FUserID", row["FUserID"].ToString());
                        cmd.Parameters.AddWithValue("@FDBName", row["FDBName"].ToString());
                        cmd.Parameters.AddWithValue("@FPassWord", row["FPassWord"].ToString());
                        cmd.Parameters.AddWithValue("@FEnable", row["FEnable"].ToString());
                        cmd.ExecuteNonQuery();
                    }
                    // Nothing is visible to other connections until this commit succeeds.
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The busy mark is still cleared by the finally below.
                errMsg = "保存应用授权异常：" + ex.Message;
                return false;
            }
            finally
            {
                EndWrite();
            }
        }

        /// <summary>
        /// 按云之家OpenID取授权用户(FEnable, FUserID, FDBName, FPassWord)
        /// </summary>
        public static DataTable GetLoginInforByOpenID(string productId, string openId)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FProductID", productId);
            paras.Add("@FOpenID", openId);
            // The product id is compared without regard to case, and the OpenID must match
            // exactly.
            return GetSQLliter().QueryToDataTable_Para("select FEnable,FUserID,FDBName,FPassWord from t_ns_UserAppAuth where lower(FProductID)=lower(@FProductID) and FOpenID=@FOpenID", paras);
        }
        #endregion
    }
}
