/*
 * Manages accounting databases on the local SQL Server. Most operations (backup, shrink, upgrade,
 * delete, create, user lists) go through a new AcctManagerDBDal on each call, so no dal state
 * carries from one call to the next. The registry methods query and update t_ad_kdAccount_gl in
 * AcctCommerce and master..sysdatabases directly. Listing methods merge registry rows with the
 * local backup plans from GetAutoBackInfo. Automatic backups call BackupDB and then record the
 * outcome through the log methods kept with the backup settings. Most methods turn errors into a
 * false result with the text in msg, but ExistDB, UpdateDBName, GetAcctNameByNum and GetAccSys let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.AcctManager;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 账套管理(本机SQL Server)：创建、删除、备份、压缩、升级、注册、用户与云盘上传交给
    /// AcctManager.AcctManagerDBDal；账套注册表 AcctCommerce.dbo.t_ad_kdAccount_gl
    /// </summary>
    public partial class SerExtend
    {
        /// <summary>
        /// Database holding the account registry table; every GetPubRunner query and update runs
        /// against it.
        /// </summary>
        private const string ACCT_PUBDBNAME = "AcctCommerce";

        /// <summary>
        /// Copies the instance's identity values into the dal's Params, with null replaced by an
        /// empty string so all six keys are always present. CreateNewAcct overwrites pid
        /// afterwards.
        /// </summary>
        private AcctManagerDBDal GetAcctDal()
        {
            AcctManagerDBDal dal = new AcctManagerDBDal();
            dal.Params["pid"] = PID ?? string.Empty;
            dal.Params["productid"] = ProductId ?? string.Empty;
            dal.Params["prover"] = ProVersion ?? string.Empty;
            dal.Params["uid"] = UID ?? string.Empty;
            dal.Params["tid"] = OrgID ?? string.Empty;
            dal.Params["secret"] = OrgSecret ?? string.Empty;
            return dal;
        }

        private static SqlServRunner GetPubRunner()
        {
            return new SqlServRunner(ACCT_PUBDBNAME);
        }

        /// <summary>
        /// Builds one line per failed entry, using the message or, when it is empty, the key.
        /// Example: {"001": "", "002": "in use"} gives "001\r\nin use".
        /// </summary>
        private static string FailListText(Dictionary<string, string> failList)
        {
            List<string> msgs = new List<string>();
            foreach (KeyValuePair<string, string> item in failList)
            {
                msgs.Add(string.IsNullOrEmpty(item.Value) ? item.Key : item.Value);
            }
            return string.Join("\r\n", msgs.ToArray());
        }

        #region 交给AcctManagerDBDal
        /// <summary>
        /// The methods in this region pass their arguments unchanged to a fresh dal and return its
        /// result and msg as they are.
        /// </summary>
        public bool BackupDB(string backFileName, string path, string sourceDB, string sourceDBName, bool bZipFile, out string msg)
        {
            return GetAcctDal().BackupDB(backFileName, path, sourceDB, sourceDBName, bZipFile, out msg);
        }

        public bool ShrinkDB(string acctNum, out string msg)
        {
            return GetAcctDal().ShrinkDB(acctNum, out msg);
        }

        public bool BeforeUpgradeDB(string acctID, string acctNum, string acctVer, out string msg)
        {
            return GetAcctDal().BeforeUpgradeDB(acctID, acctNum, acctVer, out msg);
        }

        public bool UpgradeAcct(string acctID, string acctNum, string acctVer, BackgroundWorker bkWorker, out string msg)
        {
            return GetAcctDal().UpgradeAcct(acctID, acctNum, acctVer, bkWorker, out msg);
        }

        public bool ExecSQL(string sqlFile, string acctNum, out string msg)
        {
            return GetAcctDal().ExecSQL(sqlFile, acctNum, out msg);
        }

        public bool SaveAcctUserList(string userName, string acctIDList, out string msg)
        {
            return GetAcctDal().SaveAcctUserList(userName, acctIDList, out msg);
        }

        /// <summary>
        /// 用户可用的账套(JSON放在 msg)
        /// </summary>
        public bool GetAcctlistForUser(string userName, out string msg)
        {
            return GetAcctDal().AcctlistForUser(userName, out msg);
        }

        /// <summary>
        /// 备份并压缩账套，供上传云盘；返回压缩文件路径
        /// </summary>
        public string UpgradeCloudDiskAcct(string totalPath, string backFileName, string dateTimeDir, string sourceDB, string sourceDBName, out bool bTip, out string msg)
        {
            return GetAcctDal().UpgradeCloudDiskAcct(totalPath, backFileName, dateTimeDir, sourceDB, sourceDBName, out bTip, out msg);
        }

        /// <summary>
        /// 删除账套
        /// </summary>
        public bool DeleteAcct(string acctNum, bool bForceDel, out string msg)
        {
            Dictionary<string, string> failList;
            // DeleteDB takes a list, so the single account is wrapped in one. msg stays empty on
            // success and lists the failures otherwise.
            bool ok = GetAcctDal().DeleteDB(new List<string> { acctNum }, bForceDel, out failList);
            msg = ok ? string.Empty : FailListText(failList);
            return ok;
        }

        /// <summary>
        /// 新建账套(参数 AcctNumber, AcctName, AcctCompany, AcctPath, OrgID 等)
        /// </summary>
        public bool CreateNewAcct(Dictionary<string, string> acctParams, BackgroundWorker bkWorker, out string msg)
        {
            msg = string.Empty;
            try
            {
                AcctManagerDBDal dal = GetAcctDal();
                // The account is tied to the OrgID in acctParams, not to PID. A missing OrgID,
                // AcctNumber, AcctPath or AcctName key throws KeyNotFoundException, which the
                // catch below turns into msg.
                dal.Params["pid"] = acctParams["OrgID"];
                // Init runs only while GAcctManagerCommon.NewAcctDataByte is null, so later
                // creations skip it.
                if (GAcctManagerCommon.NewAcctDataByte == null)
                {
                    dal.Init();
                }
                // Progress steps are 10 before creation, 80 after CreateDB and 100 at the end.
                ReportProgress(bkWorker, 10);
                string acctNum = acctParams["AcctNumber"];
                Dictionary<string, string> failList;
                if (!dal.CreateDB(new List<string> { acctNum }, acctParams["AcctPath"], false, out failList))
                {
                    msg = FailListText(failList);
                    return false;
                }
                ReportProgress(bkWorker, 80);
                string company;
                // AcctCompany is optional. When it is absent, an empty company name is written
                // both to the registry and to the new database.
                acctParams.TryGetValue("AcctCompany", out company);
                // CreateDB's registry row is then given the name and company, matched by account
                // number.
                GetPubRunner().ExecuteSQL("update t_ad_kdAccount_gl set FAcctName=@name,FCompanyName=@company where FAcctNumber=@num", false,
                    new SqlParameter("@name", acctParams["AcctName"]), new SqlParameter("@company", company ?? string.Empty), new SqlParameter("@num", acctNum));
                // Copies the company into the new database's own t_SystemProfile CompanyName
                // entry, so it matches the registry.
                new SqlServRunner(acctNum).ExecuteSQL("update t_SystemProfile set FValue=@company where FCategory='General' and FKey='CompanyName'", false,
                    new SqlParameter("@company", company ?? string.Empty));
                ReportProgress(bkWorker, 100);
                return true;
            }
            catch (Exception ex)
            {
                // The inner exception's message is used when there is one, because it usually
                // names the actual SQL or IO error.
                msg = (ex.InnerException ?? ex).Message;
                return false;
            }
        }

        /// <summary>
        /// BackgroundWorker.ReportProgress throws InvalidOperationException when
        /// WorkerReportsProgress is false, so reporting is skipped in that case and when no worker
        /// is given.
        /// </summary>
        private static void ReportProgress(BackgroundWorker bkWorker, int percent)
        {
            if (bkWorker != null && bkWorker.WorkerReportsProgress)
            {
                bkWorker.ReportProgress(percent);
            }
        }
        #endregion

        #region 账套注册表
        /// <summary>
        /// 当前产品实例的账套(AcctManInfo列表的JSON放在 msg)，带本地自动备份设置
        /// </summary>
        public bool GetAcctManList(out string msg, string mainParam)
        {
            try
            {
                // The left join keeps registered accounts whose database is not attached. Their
                // AcctPath becomes empty because DBNull.ToString() is empty. Only rows of the
                // current PID are read, in FAcctID order.
                DataTable dt = GetPubRunner().QueryToDataTable(@"select a.FAcctID,a.FAcctNumber,a.FAcctName,a.FVersion,a.FCreateTime,a.FBackupTime,a.FCompanyName,b.filename 
                    from t_ad_kdAccount_gl a left join master..sysdatabases b on a.FDBName=b.name where a.FPID=@pid order by a.FAcctID", new SqlParameter("@pid", PID ?? string.Empty));
                Dictionary<string, JObject> plans = new Dictionary<string, JObject>();
                string planJson;
                // If the plan lookup fails, accounts are still listed, just without plan fields.
                if (GetAutoBackInfo(string.Empty, out planJson))
                {
                    foreach (JObject plan in JArray.Parse(planJson))
                    {
                        // Plans are keyed by account number. If two plans share a number, the
                        // later one wins.
                        plans[(string)plan["AcctNumber"]] = plan;
                    }
                }
                JArray list = new JArray();
                foreach (DataRow row in dt.Rows)
                {
                    JObject item = new JObject();
                    item["AcctID"] = row["FAcctID"].ToString();
                    item["AcctNumber"] = row["FAcctNumber"].ToString();
                    item["AcctName"] = row["FAcctName"].ToString();
                    item["AcctVer"] = row["FVersion"].ToString();
                    item["AcctPath"] = row["filename"].ToString();
                    item["AcctCreateTime"] = row["FCreateTime"].ToString();
                    item["AcctRecentBackTime"] = row["FBackupTime"].ToString();
                    item["Company"] = row["FCompanyName"].ToString();
                    JObject plan;
                    // Accounts without a plan get none of the plan keys at all, rather than empty
                    // values.
                    if (plans.TryGetValue(row["FAcctNumber"].ToString(), out plan))
                    {
                        // AutoBackUpRate and HappenDay both carry the plan's HappenDay, and
                        // AutoBackUpTime and HappenTime both carry HappenTime. The first of each
                        // pair is cast to string; the second is the copied JSON token.
                        item["AutoBackUpRate"] = (string)plan["HappenDay"];
                        item["AutoBackUpTime"] = (string)plan["HappenTime"];
                        item["HappenDay"] = plan["HappenDay"];
                        item["HappenTime"] = plan["HappenTime"];
                        item["BackPath"] = plan["BackPath"];
                        item["AutoBackTime"] = plan["AutoBackTime"];
                        item["AutoBackLog"] = plan["AutoBackLog"];
                    }
                    list.Add(item);
                }
                msg = list.ToString(Formatting.None);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 已注册账套(AcctManInfo列表的JSON)
        /// </summary>
        public bool GetRegisterAcct(out string msg)
        {
            return GetAcctManList(out msg, "0");
        }

        /// <summary>
        /// 本机尚未注册的账套数据库(有 t_SystemProfile 表的用户库)
        /// </summary>
        public bool GetUnRegisterAcct(out string msg)
        {
            try
            {
                // dbid>4 skips the SQL Server system databases (master, tempdb, model, msdb).
                // Databases already in the registry and the named shared databases are excluded
                // too.
                DataTable dt = GetPubRunner().QueryToDataTable(@"select name,filename from master..sysdatabases where dbid>4 
                    and name not in (select FDBName from t_ad_kdAccount_gl) and name not in ('AcctCommerce','AcctCtl','AcctRetail','AcctOEM','AcctCtl_KEE','AcctCtlUE')");
                JArray list = new JArray();
                foreach (DataRow row in dt.Rows)
                {
                    string dbName = row["name"].ToString();
                    try
                    {
                        // A candidate counts only if it contains t_SystemProfile. A database that
                        // cannot be opened or queried is skipped instead of failing the whole
                        // list.
                        if (new SqlServRunner(dbName).QueryToDataTable("select 1 from sysobjects where name='t_SystemProfile'").Rows.Count == 0)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    JObject item = new JObject();
                    // There is no registry row yet, so AcctID is "0". Number and name both take
                    // the database name, which RegisterAcct later stores as FAcctNumber and
                    // FDBName.
                    item["AcctID"] = "0";
                    item["AcctNumber"] = dbName;
                    item["AcctName"] = dbName;
                    item["AcctPath"] = row["filename"].ToString();
                    list.Add(item);
                }
                msg = list.ToString(Formatting.None);
                return true;
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty msg, and the error text goes only to the
                // manage log.
                msg = string.Empty;
                FileOperatorDAL.WriteManageLog("获取未注册账套失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 注册已有的账套数据库(AcctManInfo的JSON)
        /// </summary>
        public bool RegisterAcct(string acctInfo, out string msg)
        {
            msg = string.Empty;
            try
            {
                JObject item = JObject.Parse(acctInfo);
                string acctNum = (string)item["AcctNumber"];
                string version = string.Empty;
                // Opens a database named after AcctNumber, so the number must equal the database
                // name. If there is no ServicePack row, FVersion is stored empty.
                DataTable dt = new SqlServRunner(acctNum).QueryToDataTable("select FValue from t_SystemProfile where FCategory='Base' and FKey='ServicePack'");
                if (dt.Rows.Count > 0)
                {
                    version = dt.Rows[0][0].ToString();
                }
                // FAcctNumber and FDBName are both bound to @num. FServer is this machine's host
                // name and FCreateTime is the date only. AcctName defaults to the number; Company
                // and Desc default to empty.
                return GetPubRunner().ExecuteSQL(@"insert into t_ad_kdAccount_gl (FPID,FAcctNumber,FAcctName,FConnectString,FNodeID,FDBType,FServer,FSysUser,FSysPwd,FDBName,FVersion,FLevel,FCreator,FCreateTime,FCompanyName,FDescription,FEdition,FIndustryType) 
                    values(@pid,@num,@name,'',0,1,@server,'KISAdminNew','',@num,@ver,1,'',@date,@company,@desc,4,0)", false,
                    new SqlParameter("@pid", PID ?? string.Empty), new SqlParameter("@num", acctNum), new SqlParameter("@name", (string)item["AcctName"] ?? acctNum),
                    new SqlParameter("@server", Dns.GetHostName()), new SqlParameter("@ver", version), new SqlParameter("@date", DateTime.Now.ToString("yyyy-MM-dd")),
                    new SqlParameter("@company", (string)item["Company"] ?? string.Empty), new SqlParameter("@desc", (string)item["Desc"] ?? string.Empty));
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 取消注册(保留数据库)
        /// </summary>
        public bool UnRegisterAcct(string acctNum, out string msg)
        {
            msg = string.Empty;
            try
            {
                // Matches by number only, across every FPID. The database itself is left in place.
                return GetPubRunner().ExecuteSQL("delete from t_ad_kdAccount_gl where FAcctNumber=@num", false, new SqlParameter("@num", acctNum));
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 按条件(t_ad_kdAccount_gl 的 where 子句)判断账套是否存在
        /// </summary>
        public bool ExistDB(string condition)
        {
            // condition is pasted unchanged after where, so it must be a complete predicate.
            // Example: "FAcctNumber='001'" gives "select 1 from t_ad_kdAccount_gl where
            // FAcctNumber='001'".
            return GetPubRunner().QueryToDataTable("select 1 from t_ad_kdAccount_gl where " + condition).Rows.Count > 0;
        }

        /// <summary>
        /// 账套数据库是否有连接在用
        /// </summary>
        public bool IsAcctUsed(string acctID, out string msg)
        {
            msg = string.Empty;
            try
            {
                // Counts sessions in the account's database, excluding this query's own connection
                // (spid<>@@spid).
                DataTable dt = GetPubRunner().QueryToDataTable(@"select count(*) from master..sysprocesses where spid<>@@spid and dbid=db_id((select FDBName from t_ad_kdAccount_gl where FAcctID=@id))",
                    new SqlParameter("@id", acctID));
                if (Convert.ToInt32(dt.Rows[0][0]) > 0)
                {
                    msg = "账套正在使用中";
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // A failed check returns true, so callers treat the account as in use.
                msg = ex.Message;
                return true;
            }
        }

        /// <summary>
        /// 其他账套已用该名称时返回true
        /// </summary>
        public bool IsDBNameExist(string acctID, string acctName, out string msg)
        {
            msg = string.Empty;
            try
            {
                // Limited to the current PID, and the account's own row is excluded, so keeping
                // its current name passes.
                return GetPubRunner().QueryToDataTable("select 1 from t_ad_kdAccount_gl where FAcctName=@name and FAcctID<>@id and FPID=@pid",
                    new SqlParameter("@name", acctName), new SqlParameter("@id", acctID), new SqlParameter("@pid", PID ?? string.Empty)).Rows.Count > 0;
            }
            catch (Exception ex)
            {
                // An error reports the name as taken, which blocks the rename.
                msg = ex.Message;
                return true;
            }
        }

        /// <summary>
        /// Matches by FAcctID without a PID filter; exceptions propagate to the caller.
        /// </summary>
        public bool UpdateDBName(string acctID, string acctName)
        {
            return GetPubRunner().ExecuteSQL("update t_ad_kdAccount_gl set FAcctName=@name where FAcctID=@id", false,
                new SqlParameter("@name", acctName), new SqlParameter("@id", acctID));
        }

        /// <summary>
        /// 账套号 -> 账套名；acctNums 为 'a','b' 形式的列表
        /// </summary>
        public Dictionary<string, string> GetAcctNameByNum(string acctNums)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            List<SqlParameter> paras = new List<SqlParameter>();
            List<string> names = new List<string>();
            // Each item is trimmed of spaces and single quotes and bound as its own parameter.
            // Example: "'001', '002'" gives @n0=001 and @n1=002 and "in (@n0,@n1)". Numbers not
            // found in the registry are absent from the result.
            foreach (string num in acctNums.Split(','))
            {
                // The name is taken before the parameter is added, so both use the same index.
                names.Add("@n" + paras.Count);
                paras.Add(new SqlParameter("@n" + paras.Count, num.Trim().Trim('\'')));
            }
            DataTable dt = GetPubRunner().QueryToDataTable("select FAcctNumber,FAcctName from t_ad_kdAccount_gl where FAcctNumber in (" + string.Join(",", names.ToArray()) + ")", paras.ToArray());
            foreach (DataRow row in dt.Rows)
            {
                dic[row["FAcctNumber"].ToString()] = row["FAcctName"].ToString();
            }
            return dic;
        }

        /// <summary>
        /// 检查账套数据库的完整性
        /// </summary>
        public bool DbccCheckdb(string acctNum, out string msg)
        {
            msg = string.Empty;
            try
            {
                // The name is bracket-quoted with ] doubled. Example: a]b becomes [a]]b]. The
                // result is whatever ExecuteSQLWithoutTimeOut returns.
                return new SqlServRunner(string.Empty).ExecuteSQLWithoutTimeOut("dbcc checkdb([" + acctNum.Replace("]", "]]") + "])", false);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 默认目录：剩余空间最大的本地磁盘下的 folderName
        /// </summary>
        public string GetDefaultDBPath(string folderName)
        {
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Keeps the fixed, ready drive with the most free space. When two drives tie, the
                // earlier one is kept.
                if (drive.DriveType == DriveType.Fixed && drive.IsReady && (best == null || drive.AvailableFreeSpace > best.AvailableFreeSpace))
                {
                    best = drive;
                }
            }
            // Falls back to SysPath when no drive qualifies. Example: C: with 20 GB free and D:
            // with 100 GB free give D:\folderName.
            return Path.Combine(best == null ? SysPath : best.RootDirectory.FullName, folderName);
        }

        /// <summary>
        /// 行业类型(安装目录 Account.mdb 的 TradeType)
        /// </summary>
        public Dictionary<int, string> GetAccSys()
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();
            // Account.mdb is read from the install path the dal reports.
            string mdbFile = Path.Combine(GetAcctDal().GetInstallPath(), "Account.mdb");
            DataTable dt = new AccessRunner(mdbFile, mdbFile).QueryToDataTable("select * from TradeType order by FType");
            foreach (DataRow row in dt.Rows)
            {
                // If FType values repeat, the later row's name wins.
                dic[Convert.ToInt32(row["FType"])] = row["FTypeName"].ToString();
            }
            return dic;
        }

        /// <summary>
        /// 新建账套后重建账套用户汇总(T_AcctAllUser)
        /// </summary>
        public void AcctRightsSynch(out bool isSuccess)
        {
            try
            {
                // The object_id guard makes a missing procedure a no-op instead of an error.
                // isSuccess is whatever ExecuteSQL returns.
                isSuccess = GetPubRunner().ExecuteSQL("if object_id('Pro_BuildAcctAllUser') is not null exec Pro_BuildAcctAllUser", false);
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("同步账套用户失败：" + ex.Message);
                isSuccess = false;
            }
        }

        /// <summary>
        /// 全部账套用户名(字符串列表的JSON)
        /// </summary>
        public bool GetAcctAllUser(out string msg)
        {
            try
            {
                DataTable dt = GetPubRunner().QueryToDataTable("select FUserName from T_AcctAllUser order by FUserName");
                List<string> users = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    users.Add(row[0].ToString());
                }
                msg = JsonConvert.SerializeObject(users);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 样例账套归到当前产品实例
        /// </summary>
        public void UpdateSamplePID()
        {
            // Every registry row whose number starts with the dal's AppPrefix moves to the current
            // PID, matched with LIKE prefix%.
            GetPubRunner().ExecuteSQL("update t_ad_kdAccount_gl set FPID=@pid where FAcctNumber like @prefix", false,
                new SqlParameter("@pid", PID ?? string.Empty), new SqlParameter("@prefix", GetAcctDal().AppPrefix() + "%"));
        }

        /// <summary>
        /// 离线时建立的账套(FPID=offlinePID)归到当前产品实例
        /// </summary>
        public void UpdateOfflineAcctPID(string offlinePID)
        {
            // Moves every row still under offlinePID to the current PID.
            GetPubRunner().ExecuteSQL("update t_ad_kdAccount_gl set FPID=@pid where FPID=@offlinePID", false,
                new SqlParameter("@pid", PID ?? string.Empty), new SqlParameter("@offlinePID", offlinePID));
        }
        #endregion

        #region 自动备份
        /// <summary>
        /// 执行一个账套的自动备份(AcctManInfo的JSON)：备份压缩到 BackPath，按设置删除过期备份，记录结果
        /// </summary>
        public bool AutoBakUpDB(string acctInfo)
        {
            // Parsing happens before the try, so malformed JSON throws to the caller and nothing
            // is logged.
            JObject item = JObject.Parse(acctInfo);
            string acctNum = (string)item["AcctNumber"];
            string msg;
            string backPath = (string)item["BackPath"] ?? string.Empty;
            // Makes the folder path end with a separator. An empty BackPath therefore becomes the
            // separator alone.
            if (!backPath.EndsWith("\\") && !backPath.EndsWith("/"))
            {
                backPath += Path.DirectorySeparatorChar;
            }
            // The name is FileName (or the account number when FileName is empty) plus a
            // second-resolution timestamp, for example 001_yyyyMMddHHmmss.
            string fileName = (string.IsNullOrEmpty((string)item["FileName"]) ? acctNum : (string)item["FileName"]) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            try
            {
                Directory.CreateDirectory(backPath);
                bool ok = BackupDB(fileName, backPath, acctNum, (string)item["AcctName"], true, out msg);
                // Old backups are removed only after a successful backup, and only when IsDel is
                // exactly "1".
                if (ok && (string)item["IsDel"] == "1")
                {
                    int overDay;
                    // If overday does not parse, nothing is deleted. With overday 7, files last
                    // written more than 7 days before now are removed.
                    if (int.TryParse((string)item["overday"], out overDay))
                    {
                        // Every .ADF file in BackPath is matched by last write time, not by file
                        // name.
                        foreach (FileInfo file in new DirectoryInfo(backPath).GetFiles("*.ADF"))
                        {
                            if (file.LastWriteTime < DateTime.Now.AddDays(-overDay))
                            {
                                file.Delete();
                            }
                        }
                    }
                }
                // The result is recorded on the account's setting row. Success also stamps the
                // backup time.
                UpdateAutoBakLog(acctNum, ok, ok ? "自动备份成功" : "自动备份失败：" + msg);
                return ok;
            }
            catch (Exception ex)
            {
                UpdateAutoBakLog(acctNum, false, "自动备份失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 云端自动备份的本地备份：备份压缩到 BKPath\SpecialFolder\，setPath 为压缩文件
        /// </summary>
        public bool CloudAutoBackupToLocal(string dbName, Dictionary<string, string> setPars, out string setPath)
        {
            // No try here, so missing BKPath, SpecialFolder or AcctName keys throw to the caller.
            string dir = Path.Combine(setPars["BKPath"], setPars["SpecialFolder"]) + Path.DirectorySeparatorChar;
            string fileName = dbName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            // setPath is built as folder plus fileName plus ".ADF", and is cleared if the backup
            // fails.
            setPath = dir + fileName + ".ADF";
            string msg;
            Directory.CreateDirectory(dir);
            if (!BackupDB(fileName, dir, dbName, setPars["AcctName"], true, out msg))
            {
                // Only a failure is written to the cloud log here; success writes nothing.
                UpdateCloudAutoBakLog(dbName, "云端自动备份本地备份失败：" + msg);
                setPath = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 全部账套及其云端自动备份方案(FAcctName, FDBName, FVersion, FBKPath, FBKSetTimeHour, FBKSetTimeMin,
        /// FAutoStatus("True"/"False"), FLastBKTime, FLastAutoBakLog)；失败返回null
        /// </summary>
        public DataTable GetAutoCloudBKAcctSetList(out string msg, string mainParam)
        {
            return GetCloudBakSetTable(false, out msg, mainParam);
        }

        /// <summary>
        /// 已启用云端自动备份的账套及方案；失败返回null
        /// </summary>
        public DataTable GetValidAutoCloudBakSetList(out string msg, string mainParam)
        {
            return GetCloudBakSetTable(true, out msg, mainParam);
        }

        private DataTable GetCloudBakSetTable(bool onlyValid, out string msg, string mainParam)
        {
            string acctJson;
            // If the account list fails, its error text becomes msg and the table is null.
            if (!GetAcctManList(out acctJson, mainParam))
            {
                msg = acctJson;
                return null;
            }
            msg = string.Empty;
            Dictionary<string, DataRow> sets = GetCloudBakSets();
            DataTable dt = new DataTable();
            // All nine columns are untyped string columns.
            foreach (string col in new string[] { "FAcctName", "FDBName", "FVersion", "FBKPath", "FBKSetTimeHour", "FBKSetTimeMin", "FAutoStatus", "FLastBKTime", "FLastAutoBakLog" })
            {
                dt.Columns.Add(col);
            }
            foreach (JObject acct in JArray.Parse(acctJson))
            {
                DataRow set;
                sets.TryGetValue((string)acct["AcctNumber"], out set);
                // A plan counts as enabled only when FAutoStatus reads "1". It is reported as
                // "True" or "False".
                bool autoStatus = set != null && set["FAutoStatus"].ToString() == "1";
                if (onlyValid && !autoStatus)
                {
                    continue;
                }
                // The FDBName column holds the account number. Accounts without a cloud plan get
                // empty strings.
                dt.Rows.Add((string)acct["AcctName"], (string)acct["AcctNumber"], (string)acct["AcctVer"],
                    set == null ? "" : set["FBKPath"].ToString(), set == null ? "" : set["FBKSetTimeHour"].ToString(),
                    set == null ? "" : set["FBKSetTimeMin"].ToString(), autoStatus ? "True" : "False",
                    set == null ? "" : set["FLastBKTime"].ToString(), set == null ? "" : set["FLastAutoBakLog"].ToString());
            }
            return dt;
        }
        #endregion
    }
}
