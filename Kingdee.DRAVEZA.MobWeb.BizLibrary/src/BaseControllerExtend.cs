/*
 * Implements the extension hooks a host calls when an app is installed, removed, started, stopped
 * or called. Install and removal run the app's InstallSql.sql or UnInstallSql.sql against account
 * databases, record which databases the app is bound to, and write its right entries and right
 * groups. On each call, OnAppBeginCall resolves the user ID and account database from the open ID,
 * the business JSON or the local DB name. When that database is not yet marked as initialized for
 * the app, it also runs the install script and writes rights there. OnAppCheckAuthority and
 * OnAppWriteBizLog rely on the user ID and database name left in the fields, and initiaParam is
 * read without null checks, so IniParam must be set before any hook runs.
 */
namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
    using Kingdee.DRAVEZA.MobAppSer.Foundation;
    using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
    using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
    using Kingdee.DRAVEZA.MobWeb.BizBaseEntity;
    using Kingdee.DRAVEZA.MobWeb.Entity;
    using Kingdee.DRAVEZA.MobWeb.Utility;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;

    [Serializable]
    public class BaseControllerExtend : IBaseControllerExtend
    {
        private AuthJSon authJSon;
        /// <summary>
        /// Target account database for per-call SQL, rights and logs. It can come from ReqDBName,
        /// from the login row in InitiaXTUserInfor, or from the fallbacks in InitiaAcctDBName.
        /// </summary>
        private string bdbName;
        /// <summary>
        /// Supplies AccountDB, the first fallback when bdbName is empty. It must be set before
        /// OnAppBeginCall reaches InitiaAcctDBName with no database name.
        /// </summary>
        private BusinessJSon businessJSon;
        private string extendStr;
        /// <summary>
        /// Local database name, used as the last fallback for bdbName.
        /// </summary>
        private string gldbName;
        /// <summary>
        /// Cache, per instance, of lowercased AppCode+bdbName keys already confirmed as
        /// initialized, so repeat calls skip the database check; IsInitiaSql creates it on first
        /// use.
        /// </summary>
        private Hashtable m_IniSqlHash = null;
        /// <summary>
        /// Key for the login lookup; it is also sent as FClientSoftCode in platform logs.
        /// </summary>
        private string openId;
        private const string sINSTALL_SQL = "InstallSql.sql";
        private const string sUNINSTALL_SQL = "UnInstallSql.sql";
        private string userId;
        private InitiaGLParam initiaParam;
        /// <summary>
        /// When this is kbatH5, OnAppBeginCall skips all per-call setup.
        /// </summary>
        private AppTypeEnum openType;

        /// <summary>
        /// 平台日志地址({0}=guid,{1}=日志内容)
        /// </summary>
        public static string PlatLogUrl = "http://patch.logserver.example/uplog.do?guid={0}&text={1}";

        /// <summary>
        /// Re-binds the app to the given account databases. Existing bindings are cleared, then the
        /// install script runs across the list, base rights are initialized in each database and
        /// the new bindings are added. Each DAL call writes errMsg in turn, so it holds the last
        /// call's message, and false comes back only when an exception is thrown.
        /// </summary>
        public static bool DealInstallSql(string appPath, string productId, string appCode, List<string> acctDBList, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Runs before the list check, so a null or empty list leaves the app with no
                // bindings at all.
                APIManagerDBDAL.DeleteAppBindingAcct(appCode, out errMsg);
                if ((acctDBList != null) && (acctDBList.Count > 0))
                {
                    string fullSql = appPath + @"\InstallSql.sql";
                    // A missing script is not an error; rights initialization and binding still
                    // run.
                    if (WebAPICommon.IsFileExist(fullSql))
                    {
                        string sql = FileOperatorDAL.ReadTxtFile(fullSql);
                        DRAVEZAManagerBizDBDAL.ExecuseAppBuzSql(productId, sql, acctDBList, out errMsg);//执行附加sql
                    }
                    foreach (string item in acctDBList)//初始化产品基础权限信息
                    {
                        DRAVEZAManagerBizDBDAL.InitiaRigthBaseInfor(productId, item, out errMsg);
                    }
                    APIManagerDBDAL.AddAppBindingAcct(appCode, acctDBList, out errMsg);
                }
            }
            catch (Exception exception)
            {
                errMsg = "执行指定应用在安装时需要执行的sql语句异常：" + exception.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the app's right entries from each listed database. A null or empty list does
        /// nothing, and DAL messages are dropped.
        /// </summary>
        private void DeleteAppRight(List<string> acctDBList, string appCodeNum)
        {
            string errMsg = "";
            if ((acctDBList != null) && (acctDBList.Count > 0))
            {
                foreach (string item in acctDBList)
                {
                    DRAVEZAManagerBizDBDAL.DeleteAppRigth(this.initiaParam.ProductID, item, appCodeNum, out errMsg);
                }
            }
        }

        /// <summary>
        /// Runs UnInstallSql.sql from the app path across the listed databases when both the list
        /// and the file exist. Then it deletes the app's bindings whatever the list holds. It
        /// returns false only on an exception.
        /// </summary>
        public bool DealUnInstallSql(List<string> acctDBList, out string errMsg)
        {
            errMsg = "";
            try
            {
                if ((acctDBList != null) && (acctDBList.Count > 0))
                {
                    string fullSql = this.initiaParam.AppPath + @"\UnInstallSql.sql";
                    if (WebAPICommon.IsFileExist(fullSql))
                    {
                        string sql = FileOperatorDAL.ReadTxtFile(fullSql);
                        DRAVEZAManagerBizDBDAL.ExecuseAppBuzSql(this.initiaParam.ProductID, sql, acctDBList, out errMsg);
                    }
                }
                APIManagerDBDAL.DeleteAppBindingAcct(this.initiaParam.AppCode, out errMsg);
            }
            catch (Exception exception)
            {
                errMsg = "执行指定应用在移除时需要执行的sql语句异常：" + exception.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Per-call counterpart of DealInstallSql for bdbName alone. It runs the install script,
        /// initializes base rights and adds a binding, but does not clear the app's other bindings
        /// first. A DAL message left in errMsg goes to the manage log, and true is still returned.
        /// </summary>
        private bool InitiaAcctSql(out string errMsg)
        {
            errMsg = "";
            try
            {
                string fullSql = this.initiaParam.AppPath + @"\InstallSql.sql";
                List<string> li = new List<string> {
                    this.bdbName
                };
                if (WebAPICommon.IsFileExist(fullSql))
                {
                    string item = FileOperatorDAL.ReadTxtFile(fullSql);
                    DRAVEZAManagerBizDBDAL.ExecuseAppBuzSql(this.initiaParam.ProductID, item, li, out errMsg);
                }
                DRAVEZAManagerBizDBDAL.InitiaRigthBaseInfor(this.initiaParam.ProductID, this.bdbName, out errMsg);
                APIManagerDBDAL.AddAppBindingAcct(this.initiaParam.AppCode, li, out errMsg);
            }
            catch (Exception exception)
            {
                errMsg = "执行指定应用在安装时需要执行的sql语句异常：" + exception.Message;
                return false;
            }
            if ((errMsg != null) && (errMsg.Length > 0))
            {
                FileOperatorDAL.WriteManageLog(errMsg);
            }
            return true;
        }

        /// <summary>
        /// Rewrites the app's rights in every listed database. The app right entry is deleted and
        /// re-added, then each configured right item is added along with its group memberships.
        /// Nothing happens when the config has no right list or no databases are given.
        /// </summary>
        private static void AddAppRight(AppCfgInfor appInfor, string productId, List<string> acctDBList, string appCodeNum)
        {
            string errMsg = "";
            if ((appInfor.AppRightInforList != null) && (acctDBList != null) && (acctDBList.Count > 0))
            {
                foreach (string item in acctDBList)
                {
                    if (appInfor.AppRightInforList != null)
                    {
                        DRAVEZAManagerBizDBDAL.DeleteAppRigth(productId, item, appCodeNum, out errMsg);
                        DRAVEZAManagerBizDBDAL.AddAppRigth(productId, item, appCodeNum, appInfor.AppName, out errMsg);
                        foreach (AppCfgRightInfor rightInfor in appInfor.AppRightInforList)
                        {
                            DRAVEZAManagerBizDBDAL.AddAppRigthItem(productId, item, appCodeNum, rightInfor.RightCode, rightInfor.RightMask, rightInfor.Name, rightInfor.Description, out errMsg);
                            // Codes 1, 8 and 9 join group 90001 as well as 90002, and every code
                            // joins 90002. For example, code 8 lands in both groups, while code 2
                            // lands only in 90002.
                            switch (rightInfor.RightCode)
                            {
                                case "1":
                                case "8":
                                case "9":
                                    DRAVEZAManagerBizDBDAL.AddRightGroup(productId, "90001", item, appCodeNum, rightInfor.RightCode, out errMsg);
                                    break;
                            }
                            DRAVEZAManagerBizDBDAL.AddRightGroup(productId, "90002", item, appCodeNum, rightInfor.RightCode, out errMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-call version for bdbName, driven by the web API config in the app path. Old rights
        /// are deleted whenever a right list exists, but new ones are added only when that list has
        /// entries, so an empty list just clears them.
        /// </summary>
        private bool AddAppRight(out string errMsg)
        {
            errMsg = "";
            try
            {
                WebAPICfg webAPICfg = WebAPIConfigDAL.LoadWebAPICfg(this.initiaParam.AppPath, out errMsg);
                // Only the first app entry is used. An empty list gives null and skips all right
                // changes.
                AppCfgInfor appInfor = webAPICfg.AppInforList.FirstOrDefault();
                if ((appInfor != null) && (appInfor.AppRightInforList != null))
                {
                    // Rights are keyed by the number from GetAppCodeNum, not by the raw app code.
                    string appCodeNum = WebAPICommon.GetAppCodeNum(appInfor.AppCode);
                    DRAVEZAManagerBizDBDAL.DeleteAppRigth(this.initiaParam.ProductID, this.bdbName, appCodeNum, out errMsg);
                    if (appInfor.AppRightInforList.Count > 0)
                    {
                        DRAVEZAManagerBizDBDAL.AddAppRigth(this.initiaParam.ProductID, this.bdbName, appCodeNum, appInfor.AppName, out errMsg);
                        foreach (AppCfgRightInfor rightInfor in appInfor.AppRightInforList)
                        {
                            DRAVEZAManagerBizDBDAL.AddAppRigthItem(this.initiaParam.ProductID, this.bdbName, appCodeNum, rightInfor.RightCode, rightInfor.RightMask, rightInfor.Name, rightInfor.Description, out errMsg);
                            switch (rightInfor.RightCode)
                            {
                                case "1":
                                case "8":
                                case "9":
                                    DRAVEZAManagerBizDBDAL.AddRightGroup(this.initiaParam.ProductID, "90001", this.bdbName, appCodeNum, rightInfor.RightCode, out errMsg);
                                    break;
                            }
                            DRAVEZAManagerBizDBDAL.AddRightGroup(this.initiaParam.ProductID, "90002", this.bdbName, appCodeNum, rightInfor.RightCode, out errMsg);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errMsg = "添加权限发送异常：" + exception.Message;
                return false;
            }
            // A DAL message is only logged; the method still reports success.
            if ((errMsg != null) && (errMsg.Length > 0))
            {
                FileOperatorDAL.WriteManageLog(errMsg);
            }
            return true;
        }

        /// <summary>
        /// Fills bdbName only when it is empty, trying AccountDB first and then LocalDBName. For
        /// example, with ReqDBName empty, AccountDB "" and LocalDBName "X", bdbName becomes "X". If
        /// both are empty it stays empty.
        /// </summary>
        private void InitiaAcctDBName()
        {
            if (this.IsDBNameEmpty())
            {
                this.bdbName = this.businessJSon.AccountDB;
                if (this.IsDBNameEmpty())
                {
                    this.bdbName = this.gldbName;
                }
            }
        }

        /// <summary>
        /// Sets the business and public connection strings from the product ID and system path.
        /// Every hook that touches the database calls this first.
        /// </summary>
        private void InitiaGLDBConnection()
        {
            DRAVEZAManagerBizDBDAL.InitiaBizConnectString(this.initiaParam.ProductID);
            PubDBDAL.InitiaPubConnectString(this.initiaParam.SysPath);
        }

        /// <summary>
        /// Reads the login row for openId. When FEnable is "TRUE" in any case, or "1", it copies
        /// FUserID and FDBName into userId and bdbName; otherwise the user counts as disabled and
        /// the method fails. No openId, or no row, counts as success and changes nothing.
        /// </summary>
        private bool InitiaXTUserInfor(out string errMsg)
        {
            bool success = true;
            errMsg = "";
            if ((this.openId != null) && (this.openId.Length > 0))
            {
                DataTable dataTable = PubDBDAL.GetLoginInforByOpenID(this.initiaParam.ProductID, this.openId);
                if ((dataTable != null) && (dataTable.Rows.Count > 0))
                {
                    object enable = dataTable.Rows[0]["FEnable"];
                    if ((enable != null) && ((enable.ToString().ToUpper() == "TRUE") || (enable.ToString() == "1")))
                    {
                        this.userId = dataTable.Rows[0]["FUserID"].ToString();
                        this.bdbName = dataTable.Rows[0]["FDBName"].ToString();
                    }
                    else
                    {
                        success = false;
                        errMsg = "授权用户已被禁用！";
                    }
                    // Runs whether or not the user is enabled. If the stored password fails
                    // CheckAccessPassWord, its message replaces any earlier one.
                    if ((dataTable.Rows[0]["FPassWord"] != null) && (dataTable.Rows[0]["FPassWord"].ToString().Length > 0))
                    {
                        if (!DRAVEZAManagerBizDBDAL.CheckAccessPassWord(this.bdbName, dataTable.Rows[0]["FPassWord"].ToString(), this.userId, out errMsg))
                        {
                            success = false;
                            errMsg = "授权用户的密码已修改，请重新授权！";
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Null and zero length both count as empty; whitespace does not.
        /// </summary>
        private bool IsDBNameEmpty()
        {
            if ((this.bdbName == null) || (this.bdbName.Length == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the app is known to be initialized in bdbName, from the cache or else
        /// from the database check. A positive database answer is then cached. It returns false
        /// with an empty errMsg when the database is not initialized, and false with a message on
        /// an exception.
        /// </summary>
        private bool IsInitiaSql(out string errMsg)
        {
            errMsg = "";
            try
            {
                if (this.m_IniSqlHash == null)
                {
                    this.m_IniSqlHash = new Hashtable();
                }
                // Lowercasing makes the cache treat names that differ only in case as the same
                // entry.
                if (!this.m_IniSqlHash.ContainsKey(this.initiaParam.AppCode.ToLower() + this.bdbName.ToLower()))
                {
                    if (!APIManagerDBDAL.IsSpecifyDBInitiaSql(this.initiaParam.AppCode, this.bdbName))
                    {
                        return false;
                    }
                    this.m_IniSqlHash.Add(this.initiaParam.AppCode.ToLower() + this.bdbName.ToLower(), "");
                }
            }
            catch (Exception exception)
            {
                errMsg = "执行的sql之前的准备失败：" + exception.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Install hook. It fetches the databases the app is installed in, re-runs install SQL and
        /// bindings there, then rewrites rights from the given config. Right-writing errors are not
        /// reported; false comes only from DealInstallSql.
        /// </summary>
        public bool OnAppBeginAdd(AppCfgInfor appInfor, out string errMsg)
        {
            this.InitiaGLDBConnection();
            List<string> installDBList = APIManagerDBDAL.GetInstallDBList(this.initiaParam.ProductID, this.initiaParam.AppCode, out errMsg);
            if (!DealInstallSql(this.initiaParam.AppPath, this.initiaParam.ProductID, this.initiaParam.AppCode, installDBList, out errMsg))
            {
                return false;
            }
            string appCodeNum = WebAPICommon.GetAppCodeNum(this.initiaParam.AppCode);
            AddAppRight(appInfor, this.initiaParam.ProductID, installDBList, appCodeNum);
            return true;
        }

        /// <summary>
        /// Per-request setup. It connects, resolves the user and database, and initializes the app
        /// in that database when needed.
        /// </summary>
        public bool OnAppBeginCall(out string errMsg)
        {
            errMsg = "";
            if (this.openType == AppTypeEnum.kbatH5)
            {
                return true;
            }
            this.InitiaGLDBConnection();
            if (!this.InitiaXTUserInfor(out errMsg))
            {
                return false;
            }
            this.InitiaAcctDBName();
            // IsInitiaSql runs only for a non-empty name, and both of its false cases lead into
            // initialization. The else branch is reached with an empty name or an already
            // initialized database. There it fails only if errMsg still holds text from
            // InitiaXTUserInfor, so an empty database name by itself passes.
            if (!this.IsDBNameEmpty() && !this.IsInitiaSql(out errMsg))
            {
                if (!this.InitiaAcctSql(out errMsg))
                {
                    return false;
                }
                if (!this.AddAppRight(out errMsg))
                {
                    return false;
                }
            }
            else if (errMsg.Length > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs userId and bdbName, set by OnAppBeginCall or by the ReqUserID and ReqDBName
        /// setters. A non-numeric user ID parses to 0 and is checked as user 0. Rejections are
        /// logged with the product, database, user and app code.
        /// </summary>
        public bool OnAppCheckAuthority(List<UserOperateType> rigthTypes, out string errMsg)
        {
            errMsg = "";
            if ((this.userId == null) || (this.userId.Length == 0))
            {
                errMsg = "请求的业务用户信息为空，访问验权失败！";
                FileOperatorDAL.WriteManageLog("ReqUserID为空：\r\n" + errMsg);
                return false;
            }
            if (this.IsDBNameEmpty())
            {
                FileOperatorDAL.WriteManageLog("ReqDBName为空：\r\n" + errMsg);
                errMsg = "请求的业务账套信息为空，访问验权失败！";
                return false;
            }
            long result = 0L;
            long.TryParse(this.userId, out result);
            if (!SecurityInfo.RightCheck(this.initiaParam.ProductID, this.bdbName, result, this.initiaParam.AppCode, rigthTypes, out errMsg))
            {
                FileOperatorDAL.WriteManageLog(string.Concat(new object[] { "产品ID:", this.initiaParam.ProductID, "账套DB:", this.bdbName, "UserId:", result, "AppCode:", this.initiaParam.AppCode, "\r\n错误信息：\r\n", errMsg }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing to do after install; success is reported.
        /// </summary>
        public bool OnAppEndAdd()
        {
            return true;
        }

        public bool OnAppEndCall()
        {
            return true;
        }

        /// <summary>
        /// Removal hook. For the databases listed for uninstall, it deletes the app's rights before
        /// running the uninstall script and dropping the bindings. It always returns true, and
        /// errMsg holds the last message from DealUnInstallSql.
        /// </summary>
        public bool OnAppRemove(out string errMsg)
        {
            errMsg = "";
            this.InitiaGLDBConnection();
            List<string> unInstallDBList = APIManagerDBDAL.GetUnInstallDBList(this.initiaParam.AppCode, out errMsg);
            string appCodeNum = WebAPICommon.GetAppCodeNum(this.initiaParam.AppCode);
            this.DeleteAppRight(unInstallDBList, appCodeNum);
            this.DealUnInstallSql(unInstallDBList, out errMsg);
            return true;
        }

        /// <summary>
        /// Start and stop need no work and report success.
        /// </summary>
        public bool OnAppStart()
        {
            return true;
        }

        public bool OnAppStop()
        {
            return true;
        }

        /// <summary>
        /// Writes bizDes to the product log only when both the user and the database are known; a
        /// non-numeric user ID is logged as 0. It reports success either way.
        /// </summary>
        public bool OnAppWriteBizLog(string bizDes)
        {
            if (((this.userId != null) && (this.userId.Length != 0)) && !this.IsDBNameEmpty())
            {
                long lUserId = 0L;
                long.TryParse(this.userId, out lUserId);
                SecurityInfo.WriteProductLog(this.initiaParam.ProductID, this.bdbName, lUserId, this.initiaParam.AppCode, this.initiaParam.AppName, bizDes);
            }
            return true;
        }

        /// <summary>
        /// Sends up to ten log lines to the platform. The entity is serialized to JSON, encrypted
        /// with the DES helper and URL-encoded, then posted. Results and exceptions go only to the
        /// manage log, and the method returns true in every case; a null or empty list sends
        /// nothing.
        /// </summary>
        public bool OnAppWritePlatLog(List<string> logList)
        {
            if (logList != null && logList.Count != 0)
            {
                try
                {
                    PlatLogEntity entity = this.CreatePlatLogEntity(logList);
                    string url = PlatLogUrl;
                    string sJson = JsonConvert.SerializeObject(entity);
                    sJson = HttpUtility.UrlEncode(MyDES.DESEncodeForDravezaApPlat(sJson, "YOUR_DES_KEY", false));
                    string result = "";
                    // PlatLogUrl fills {0} with a new GUID and {1} with the encoded payload. A
                    // placeholder index above 1 would throw FormatException, which the catch logs.
                    // The same payload is also passed as the post body.
                    url = string.Format(url, Guid.NewGuid(), sJson);
                    if (GFunction.PostData(url, sJson, Encoding.UTF8, out result))
                    {
                        FileOperatorDAL.WriteManageLog("平台写日志成功！");
                    }
                    else
                    {
                        FileOperatorDAL.WriteManageLog("平台写日志失败：\r\n" + result);
                    }
                }
                catch (Exception ex)
                {
                    FileOperatorDAL.WriteManageLog("往平台写日志异常：" + ex.Message);
                }
            }
            return true;
        }

        public AuthJSon AuJSon
        {
            get
            {
                return this.authJSon;
            }
            set
            {
                this.authJSon = value;
            }
        }

        public BusinessJSon BizJSon
        {
            get
            {
                return this.businessJSon;
            }
            set
            {
                this.businessJSon = value;
            }
        }

        public string ExtendStr
        {
            get
            {
                return this.extendStr;
            }
            set
            {
                this.extendStr = value;
            }
        }

        public InitiaGLParam IniParam
        {
            get
            {
                return this.initiaParam;
            }
            set
            {
                this.initiaParam = value;
            }
        }

        public AppTypeEnum AppOpenType
        {
            get
            {
                return this.openType;
            }
            set
            {
                this.openType = value;
            }
        }

        public string LocalDBName
        {
            get
            {
                return this.gldbName;
            }
            set
            {
                this.gldbName = value;
            }
        }

        public string OpenId
        {
            get
            {
                return this.openId;
            }
            set
            {
                this.openId = value;
            }
        }

        /// <summary>
        /// A value set here can be overwritten by FDBName when OnAppBeginCall finds an enabled
        /// login row.
        /// </summary>
        public string ReqDBName
        {
            get
            {
                return this.bdbName;
            }
            set
            {
                this.bdbName = value;
            }
        }

        /// <summary>
        /// Set directly or from FUserID during OnAppBeginCall; it should parse as a long for rights
        /// checks and logs.
        /// </summary>
        public string ReqUserID
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }
        /// <summary>
        /// Fills the product, registration, version and server codes from initiaParam, the client
        /// code from openId, a fixed task code and an empty account name. Lines past the tenth are
        /// dropped. For example, three lines fill FField1 to FField3 and leave the other seven as
        /// empty strings.
        /// </summary>
        private PlatLogEntity CreatePlatLogEntity(List<string> logList)
        {
            PlatLogEntity entity = new PlatLogEntity();
            entity.FProductID = this.initiaParam.ProductID;
            entity.FProductRegNO = this.initiaParam.SerProSNO;
            entity.FAccountName = "";
            entity.FClientSoftCode = this.openId;
            entity.FProductVer = this.initiaParam.SerVersion;
            entity.FServerSoftCode = this.initiaParam.SerSoftCode;
            entity.FTaskCode = "KISTASK001";
            FieldEntity item = new FieldEntity();
            //第n条日志(logList[n-1])在列表多于n-1条时写入FFieldn
            if (logList.Count > 0)
            {
                item.FField1 = logList[0];
            }
            if (logList.Count > 1)
            {
                item.FField2 = logList[1];
            }
            if (logList.Count > 2)
            {
                item.FField3 = logList[2];
            }
            if (logList.Count > 3)
            {
                item.FField4 = logList[3];
            }
            if (logList.Count > 4)
            {
                item.FField5 = logList[4];
            }
            if (logList.Count > 5)
            {
                item.FField6 = logList[5];
            }
            if (logList.Count > 6)
            {
                item.FField7 = logList[6];
            }
            if (logList.Count > 7)
            {
                item.FField8 = logList[7];
            }
            if (logList.Count > 8)
            {
                item.FField9 = logList[8];
            }
            if (logList.Count > 9)
            {
                item.FField10 = logList[9];
            }
            // The entity always carries exactly one FieldEntity row.
            entity.FDataList.Add(item);
            return entity;
        }
    }
}
