/*
 * Runs the client side of a cloud login. It copies values from login responses and from the chosen
 * org and product entities into shared static state on GUtility and EncryptGUtility, then saves
 * that state to a binary Server.cfg and to a local dictionary store. CheckCloudLogin authenticates
 * with one retry, and CheckProduct sends the selected org, product and machine identifiers to the
 * cloud for validation. DoAfterOnlineLogin mirrors the session into IniParam and BizExtend, saves
 * the config, and starts background threads for the admin user, cloud folders, forum registration
 * and subscription. InitiaLocalInfor and InitiaExpireTime read the product check's result
 * dictionary, InitiaLogin clears session fields on logout, and the remaining helpers wrap
 * MyMessageBox.
 */
using H.NotifyIcon;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 登录帮助类
    /// </summary>
    public class LoginHelper
    {
        #region 加载用户信息和登录信息
        /// <summary>
        /// 加载用户信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public OrgEntity GetUserOrgInfoByOrgID(string orgId)
        {
            // Searches only the org list cached on GUtility.AdminOrgInfor, which must already be
            // filled by a login; returns null when no org has a TID equal to orgId.
            return GUtility.AdminOrgInfor.OrgList.Where(tempItem => tempItem.TID == orgId).FirstOrDefault();
        }

        /// <summary>
        /// 返回指定的产品实例信息
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="tid"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public ProductEntity GetProInstanceInfoByPID(string pid, string tid, string secret)
        {
            // Asks GUtility for the org's product list on every call, using tid and secret, then
            // returns the first product whose PID matches, or null when none does.
            List<ProductEntity> lstProduct = GUtility.GetProListByTID(tid, secret);

            return lstProduct.Where(tempItem => tempItem.PID == pid).FirstOrDefault();
        }

        /// <summary>
        /// 初始化管理员账户信息
        /// </summary>
        /// <param name="adminEntity"></param>
        public void InitiaAdminInfo(AdminOrgsEntity adminEntity)
        {
            // Copies identity and both tokens from the login response into static state; LoginUID
            // and LoginToken are later sent as "Uid" and "Token" by CheckProduct.
            GUtility.LoginRealName = adminEntity.Name;
            GUtility.LoginUID = adminEntity.UID;
            GUtility.LoginUIDToken = adminEntity.UidAccessToken;
            GUtility.LoginToken = adminEntity.Token;
            //记录用户性别（api返回值sex，性别；0-女 1-男）；
            GUtility.LoginSex = adminEntity.Sex;
        }

        /// <summary>
        /// 初始化企业信息
        /// </summary>
        /// <param name="eID"></param>
        public void InitiaEnterpriseInfo(string eID)
        {
            // EID is later copied into ServiceConfig, IniParam.SerEID and BizExtend.EID, and it is
            // the eid value sent by AutoSubscribePubNO.
            GUtility.EID = eID;
        }

        /// <summary>
        /// 初始化产品信息
        /// </summary>
        /// <param name="proItem"></param>
        public void InitiaProductInfo(ProductEntity proItem)
        {
            // A null product returns early and leaves the previous product fields unchanged, so a
            // failed lookup keeps the earlier instance in effect.
            if (proItem == null)
            {
                return;
            }
            //将网络数据库ID存放在本地；
            GUtility.PID = proItem.PID;
            GUtility.LoginNetID = proItem.NetID;
            GUtility.InstanceName = proItem.ProdName;
            GUtility.CloudProdCode = proItem.CloudProdCode;
            GUtility.CloudProId = proItem.CloudProId;

            // BindShieldId is kept on EncryptGUtility rather than GUtility; CheckProduct passes it
            // to NoNullString together with a generated soft code to build "SoftCode".
            EncryptGUtility.BindShieldId = proItem.BindShieldId;
        }

        /// <summary>
        /// 初始化登录信息
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="loginPWD"></param>
        public void InitiaLoginInfo(string loginName, string loginPWD)
        {
            // The password is held as given; SaveConfigInfo decides whether it reaches the config
            // file, and AutoCreateBizAdmin encodes it before saving the admin user.
            GUtility.LoginName = loginName;
            GUtility.LoginPWD = loginPWD;
        }

        /// <summary>
        /// 初始化组织账户信息
        /// </summary>
        /// <param name="orgItem"></param>
        public void InitiaOrgInfo(OrgEntity orgItem)
        {
            // As with products, a null org returns early and keeps the org fields from before.
            if (orgItem == null)
            {
                return;
            }
            GUtility.OrgID = orgItem.TID;
            GUtility.OrgSecret = orgItem.OrgSecret;
            GUtility.OrgCreator = orgItem.OrgCreator;
            GUtility.OrgName = orgItem.OrgName;
        }
        #endregion

        #region 保存或还原配置信息
        /// <summary>
        /// 还原用户默认设置
        /// </summary>
        public void ResumeSetting()
        {
            try
            {
                // The version file is deleted only on the first login App reports for the day. If
                // deletion throws, SetUnFirstLogin is skipped and the exception is swallowed, so
                // the next call tries again.
                if (App.IsFirstLogin())
                {
                    //若当天首次登录，则恢复版本修改文件默认配置
                    APIManagerDataDAL.DeleteFiles(WebAPICommon.SYS_PATH + "\\VersionModify4.xml");

                    //标识已非当天首次登录
                    App.SetUnFirstLogin();
                }
            }
            catch
            {
                //容错
            }
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        public void SaveConfigInfo()
        {
            // Copies the current session into the ServiceConfig object that is written to disk.
            // GUtility.ServiceConfig must already exist, which LoadServerCfg ensures.
            GUtility.ServiceConfig.OrgID = GUtility.OrgID;
            GUtility.ServiceConfig.OrgSecret = GUtility.OrgSecret;
            GUtility.ServiceConfig.OrgCreator = GUtility.OrgCreator;
            GUtility.ServiceConfig.EID = GUtility.EID;
            GUtility.ServiceConfig.PID = GUtility.PID;
            GUtility.ServiceConfig.NetID = GUtility.LoginNetID;
            GUtility.ServiceConfig.InstanceName = GUtility.InstanceName;
            GUtility.ServiceConfig.LoginName = GUtility.LoginName;
            GUtility.ServiceConfig.CloudProdCode = GUtility.CloudProdCode;
            GUtility.ServiceConfig.CloudProId = GUtility.CloudProId;

            GUtility.ServiceConfig.BindShieldId = EncryptGUtility.BindShieldId;

            // Remember-password setting: a missing or empty value, or "1", keeps the login
            // password. Any other value, for example "0", stores an empty string instead.
            string cfgValue = PubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
            GUtility.ServiceConfig.LoginPWD = string.IsNullOrEmpty(cfgValue) || cfgValue == "1" ? GUtility.LoginPWD : "";

            GUtility.ServiceConfig.LoginUID = GUtility.LoginUID;
            GUtility.ServiceConfig.OrgName = GUtility.OrgName;

            //记录用户性别（api返回值sex，性别；0-女 1-男）；
            GUtility.ServiceConfig.LoginRealName = GUtility.LoginRealName;
            GUtility.ServiceConfig.LoginSex = GUtility.LoginSex;

            GUtility.ServiceConfig.KDCMCloudServerAddr = GFunction.KDCMCloudServerAddr;

            // After writing, LoadServerCfg replaces GUtility.ServiceConfig with what is read back
            // from the file, so the object in memory matches the saved one.
            GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");

            LoadServerCfg();

            // The last org and product IDs go to the dictionary store rather than to Server.cfg.
            PubDBDAL.SetDictionaryToDB("LastLoginOrgID", GUtility.OrgID);
            PubDBDAL.SetDictionaryToDB("LastLoginPID", GUtility.PID);
        }

        /// <summary>
        /// 加载服务器的配置信息
        /// </summary>
        public void LoadServerCfg()
        {
            // The as cast yields null when loading returns nothing or another type. A default
            // ServiceConfig is then created and written at once, so the file exists on the next
            // start.
            GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile("Server.cfg") as ServiceConfig;

            if (GUtility.ServiceConfig == null)
            {
                GUtility.ServiceConfig = new ServiceConfig();
                GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");
            }
        }
        #endregion

        #region 验证产品信息

        /// <summary>
        /// Validates the chosen org and product with the cloud. It sends the session identifiers,
        /// product serial and license IDs, host name, IP and three hardware IDs. Tid, Pid and
        /// SoftCode each come from NoNullString over a selected or bound value and a fallback. The
        /// string result is mapped onto OrgCheckType, and returnDic, logMsg and tipMsg are passed
        /// through from DRAVEZACloudPassOPT.
        /// </summary>
        public OrgCheckType CheckProduct(out Dictionary<string, string> returnDic, out string logMsg, out string tipMsg)
        {
            string cpuId = GetCPUID();
            string biosId = MultiGetBIOSID();
            string macId = MultiGetMACID();//多次获取网卡ID

            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                {"Uid",GUtility.LoginUID},
                {"Tid",GUtility.NoNullString(GUtility.SelOrgID,GUtility.OrgID)},
                {"Pid",GUtility.NoNullString(GUtility.SelectPID,GUtility.PID)},
                {"SoftCode",GUtility.NoNullString(EncryptGUtility.BindShieldId, EncryptGUtility.GetValidSoftCode(false))},
                {"Token",GUtility.LoginToken},
                {"ProductID",GUtility.KISProductID},
                {"EID",GUtility.EID},
                {"ProductSN",EncryptGUtility.BizProductInfo.SerialNo},
                {"ProductLicenseID",EncryptGUtility.BizProductInfo.LicenseID},
                {"ComputerName",GFunction.GetLocalHostName()},
                {"LocalIP",GUtility.ServerIP},
                {"GUID",EncryptGUtility.BizProductInfo.PGUID},
                {"BIOSID",biosId},
                {"MACID",macId},
                {"CPUID",cpuId}
            };
            string orgCheckType = DRAVEZACloudPassOPT.CheckProduct(paramDic, out returnDic, out logMsg, out tipMsg);
            // A null, empty or non-numeric result leaves checkResult at 0, because TryParse sets
            // it to 0 on failure; the cast then gives OrgCheckType value 0. A result of "3" gives
            // (OrgCheckType)3.
            int checkResult = 0;
            if (!string.IsNullOrEmpty(orgCheckType))
            {
                int.TryParse(orgCheckType, out checkResult);
            }

            return (OrgCheckType)checkResult;
        }

        /// <summary>
        /// The CPU serial is cached in the dictionary store under "CPUID" and read from hardware
        /// only when the cache is empty. AutoGetCPUID fills the same key on a background thread.
        /// </summary>
        private static string GetCPUID()
        {
            string cpuId = PubDBDAL.GetDictionaryFromDB("CPUID");

            if (string.IsNullOrEmpty(cpuId))
            {
                cpuId = GFunction.GetCPUSerialNumber();
                PubDBDAL.SetDictionaryToDB("CPUID", cpuId);
            }

            return cpuId;
        }

        /// <summary>
        /// 多次获取网卡ID
        /// </summary>
        /// <returns></returns>
        private static string MultiGetMACID()
        {
            string macId = string.Empty;

            // Makes up to three attempts with no delay and stops calling once a value is found.
            // The loop still runs its remaining passes, and an empty string is returned if all
            // three attempts fail.
            for (int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(macId))
                {
                    macId = GFunction.GetNetCardMACAddress();
                }
            }

            return macId;
        }

        /// <summary>
        /// 多次获取BIOS ID
        /// </summary>
        /// <returns></returns>
        private static string MultiGetBIOSID()
        {
            string biosId = string.Empty;

            // Uses the same three-attempt pattern as MultiGetMACID, this time for the BIOS serial.
            for (int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(biosId))
                {
                    biosId = GFunction.GetBIOSSerialNumber();
                }
            }

            return biosId;
        }
        #endregion

        #region 联网登录处理

        /// <summary>
        /// 登录成功后的联网处理
        /// </summary>
        public void DoAfterOnlineLogin()
        {
            // Each chained assignment writes one value to both IniParam and BizExtend. These must
            // be set before the threads below start, because AutoCreateBizAdmin and
            // NewCloudCommonDir call BizExtend.
            GUtility.IniParam.OrgID = GUtility.BizExtend.OrgID = GUtility.OrgID;
            GUtility.IniParam.KCloudKey = GUtility.BizExtend.OrgSecret = GUtility.OrgSecret;
            GUtility.BizExtend.EID = GUtility.IniParam.SerEID = GUtility.EID;
            GUtility.IniParam.PID = GUtility.BizExtend.PID = GUtility.PID;
            GUtility.BizExtend.UID = GUtility.LoginUID;
            GUtility.IniParam.NetID = GUtility.LoginNetID;

            // SaveConfigInfo runs synchronously. Each Auto helper starts its own thread and
            // returns at once, so the login log below can be sent before any of them finishes.
            SaveConfigInfo();
            //登录成功后创建相应的管理员账户
            AutoCreateBizAdmin();
            //验证产品实例是否存在，产品实例不存在，则新建一个；
            AutoCreateCloudStore();

            //当前序列号是否已经在KIS论坛注册
            AutoRegisterForumUser();

            //自动订阅易登录用户手机版公共号
            AutoSubscribePubNO();

            //发送登录日志
            GUtility.OperatType = "Login";
            GUtility.SendActLogToKCloud();
        }

        /// <summary>
        /// 自动获取CPUID，并保存本地，该操作在单开线程中执行
        /// </summary>
        public void AutoGetCPUID()
        {
            // Repeats GetCPUID's caching on a new thread. Threads created this way are foreground
            // by default and keep the process alive until they end, and any exception is only
            // logged.
            ThreadStart myThreadDelegate = new ThreadStart(() =>
            {
                try
                {
                    string cpuId = PubDBDAL.GetDictionaryFromDB("CPUID");

                    if (string.IsNullOrEmpty(cpuId))
                    {
                        cpuId = GFunction.GetCPUSerialNumber();
                        PubDBDAL.SetDictionaryToDB("CPUID", cpuId);
                    }
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(ex.Message);
                }
            });

            new Thread(myThreadDelegate).Start();
        }

        /// <summary>
        /// 为登录成功的用户自动创建相应的管理员账户如果已经创建，则不创建
        /// </summary>
        public void AutoCreateBizAdmin()
        {
            ThreadStart myThreadDelegate = new ThreadStart(() =>
                {
                    try
                    {
                        // An existing user with the login's real name stops the work. Otherwise
                        // DeleteUser is called with an empty argument, and a new admin is saved
                        // with the encoded password, IsAdmin "true" and KDPassportStatus "2".
                        if (GUtility.BizExtend.CheckUserExists(GUtility.LoginRealName, ""))
                        {
                            return;
                        }

                        string err = string.Empty;
                        // err from DeleteUser is not checked; the SaveUser call below overwrites
                        // it.
                        GUtility.BizExtend.DeleteUser("", out err);

                        UserManInfo userItem = new UserManInfo()
                        {
                            EmailOrPhone = GUtility.LoginName,
                            Password = GUtility.EncodeUserPassword(GUtility.LoginPWD),
                            KDPassport = GUtility.LoginUID,
                            UserName = GUtility.LoginRealName,
                            IsAdmin = "true",
                            KDPassportStatus = "2",
                            OrgID = GUtility.OrgID,
                            //记录用户性别（api返回值sex，性别；0-女 1-男）；
                            Sex =GUtility.LoginSex
                        };
                        string newMsg = GUtility.BizExtend.SaveUser(JsonConvert.SerializeObject(userItem), out err);

                        // An empty return from SaveUser counts as failure, and only the error text
                        // is logged.
                        if (newMsg == "")
                        {
                            GUtility.WriteSerLog(err);
                        }
                    }
                    catch (Exception ex)
                    {
                        GUtility.WriteSerLog(ex.Message);
                    }
                });

            new Thread(myThreadDelegate).Start();
        }

        /// <summary>
        /// 将登录成功的账户信息写入账户管理表
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="loginPwd"></param>
        /// <param name="orgID"></param>
        /// <param name="PID"></param>
        public void SetAcctCtlServerPlatInfo(string loginName, string loginPwd, string orgID, string PID)
        {
            try
            {
                // Any exception is swallowed so that login continues.
                GUtility.BizExtend.SetAcctCtlServerPlatInfo(loginName, loginPwd, orgID, PID);
            }
            catch
            {
                //由于中间服务器的服务可能不存在，容错
            }
        }
        #endregion

        #region 云登录处理

        /// <summary>
        /// 检查登录的信息
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="loginPWD"></param>
        /// <param name="isAutoLogin"></param>
        /// <param name="lastLoginTid"></param>
        /// <param name="logMsg"></param>
        /// <param name="tipMsg"></param>
        /// <param name="adminOrgInfor"></param>
        /// <returns></returns>
        public int CheckCloudLogin(string loginName, string loginPWD, bool isAutoLogin, string lastLoginTid, out string logMsg, out string tipMsg, ref AdminOrgsEntity adminOrgInfor)
        {
            // The out parameters get values before the loop, as C# requires; each login attempt
            // then overwrites them.
            logMsg = string.Empty;
            tipMsg = string.Empty;
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                {"ProductID",GUtility.KISProductID},
                {"UserName", loginName},
                {"Password", loginPWD},
                {"Autologin",isAutoLogin?"Y":"N" },//是否自动登录
                {"Tid",lastLoginTid }
            };

            int checkLogin = 0;
            // Makes at most two attempts, one second apart. Results 1, 2 and -1 end the loop at
            // once, and any other value, such as 0, is retried once. If the second attempt also
            // fails, the method still sleeps one second before returning that value. Results 0
            // then 1 return 1 after about one second.
            for (int i = 0; i < 2; i++)
            {
                //增加重试机制
                checkLogin = DRAVEZACloudPassOPT.Login(paramDic, out logMsg, out tipMsg, ref adminOrgInfor);

                if (checkLogin == 1 || checkLogin == 2
                    || checkLogin == -1)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            return checkLogin;
        }

        /// <summary>
        /// 验证产品实例是否存在，产品实例不存在，则新建一个；
        /// </summary>
        private void AutoCreateCloudStore()
        {
            // Gets an org token first. An empty token logs text 229 with errMsg and stops;
            // otherwise the folder tree is checked or built under that token.
            ThreadStart myThreadDelegate = new ThreadStart(() =>
            {
                try
                {
                    string errMsg, erroCode;
                    string orgToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out errMsg, out erroCode);

                    if (string.IsNullOrEmpty(orgToken))
                    {
                        GUtility.WriteSerLog(GUtility.DisText(229) + errMsg);
                        return;
                    }
                    NewCloudProDir(orgToken);
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText(230) + ex.Message);
                }
            });

            new Thread(myThreadDelegate).Start();
        }

        /// <summary>
        /// 创建跟产品实例目录对应的网盘目录
        /// </summary>
        /// <param name="orgToken"></param>
        private static void NewCloudProDir(string orgToken)
        {
            //获取文件根目录文件名
            string dirErr;
            // The folder name is the product's cloud root name plus "_" plus PID, so root "ROOT"
            // and PID "1001" give "ROOT_1001".
            string folderName = BizCommonDAL.CreateInstance(GUtility.KISProductID).GetCloudRootFileName() + "_" + GUtility.PID;

            Dictionary<string, string> createStoreDic = new Dictionary<string, string>()
            {
                {"uid",GUtility.LoginUID},
                {"access_token",orgToken},
                {"name",folderName}
            };
            // Looks for an existing folder by name and creates one only when the lookup returns no
            // id. dirErr holds the error from the last call made.
            string folderId = DRAVEZACloudPassOPT.GetKDCloudCheckDir(createStoreDic, out dirErr);

            if (string.IsNullOrEmpty(folderId))
            {
                folderId = DRAVEZACloudPassOPT.GetKDCloudNewDir(createStoreDic, out dirErr);
            }
            //修改判断写法，双重判断
            if (string.IsNullOrEmpty(folderId))
            {
                // A failure here is logged only when the IsDebug setting is true.
                if (Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.IsDebug)
                {
                    GUtility.WriteSerLog(GUtility.DisText(231) + dirErr);
                }
            }
            else
            {
                NewCloudCommonDir(orgToken, folderId);
            }
        }

        /// <summary>
        /// 创建公共文件夹以及子文件夹
        /// </summary>
        /// <param name="orgToken"></param>
        /// <param name="folderId"></param>
        private static void NewCloudCommonDir(string orgToken, string folderId)
        {
            // Four subfolders are checked or created under folderId, named by display texts 232,
            // 233, 234 and 573. One dictionary is reused, and only "name" changes, so pfolder_id
            // stays the same.
            string fileName = GUtility.DisText(232);
            Dictionary<string, string> createStoreDic = new Dictionary<string, string>()
            {
                {"uid",GUtility.LoginUID},
                {"access_token",orgToken},
                {"name",fileName},
                {"pfolder_id",folderId}
            };

            // Only the first folder's id is kept; it is the target passed to CloudFileMove.
            string backupFolderId = CreateCommonDir(createStoreDic);

            createStoreDic["name"] = GUtility.DisText(233);
            CreateCommonDir(createStoreDic);
            
            createStoreDic["name"] = GUtility.DisText(234);
            CreateCommonDir(createStoreDic);

            createStoreDic["name"] = GUtility.DisText(573);
            CreateCommonDir(createStoreDic);

            //备份文件夹
            if (string.IsNullOrEmpty(backupFolderId))
            {
                // If that folder could not be found or created, no move is tried.
                return;
            }

            string fileMoveErr = string.Empty;
            bool moved = GUtility.BizExtend.CloudFileMove(backupFolderId, out fileMoveErr);

            // A failed move is logged only in debug mode.
            if (!moved && Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.IsDebug)
            {
                GUtility.WriteSerLog(GUtility.DisText(235) + fileMoveErr);
            }
        }

        /// <summary>
        /// 创建公共文件夹
        /// </summary>
        /// <param name="createStoreDic"></param>
        /// <returns></returns>
        private static string CreateCommonDir(Dictionary<string, string> createStoreDic)
        {
            string dirErr = string.Empty;
            // Returns an existing folder's id, or a newly created one. When both fail, it logs
            // text 236 formatted with the folder name, adds the error, and returns an empty
            // string.
            string folderId = DRAVEZACloudPassOPT.GetKDCloudCheckDir(createStoreDic, out dirErr);

            if (!string.IsNullOrEmpty(folderId))
            {
                return folderId;
            }

            folderId = DRAVEZACloudPassOPT.GetKDCloudNewDir(createStoreDic, out dirErr);

            if (!string.IsNullOrEmpty(folderId))
            {
                return folderId;
            }

            GUtility.WriteSerLog(string.Format(GUtility.DisText(236), createStoreDic["name"]) + dirErr);

            return "";
        }

        /// <summary>
        /// 当前序列号是否已经在KIS论坛注册
        /// </summary>
        private void AutoRegisterForumUser()
        {
            ThreadStart myThreadDelegate = new ThreadStart(() =>
            {
                try
                {
                    // With no serial number there is nothing to register.
                    if (string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SerialNo))
                    {
                        return;
                    }

                    // A value of "1" under the serial's name in the current user's registry marks
                    // registration as done and skips the network check.
                    if (GFunction.GetRegisterKey(Microsoft.Win32.Registry.CurrentUser,
                        "Software\\VB and VBA Program Settings\\KingdeeKIS\\ForumAcctReg\\",
                        EncryptGUtility.BizProductInfo.SerialNo) == "1")
                    {
                        return;
                    }

                    // When the forum user already exists, no registry flag is written, so this
                    // check runs again on the next login.
                    bool regUserExists = APILicenseManager.CheckForumUserExists(EncryptGUtility.BizProductInfo.SerialNo);

                    if (!regUserExists)
                    {
                        string userName = EncryptGUtility.BizProductInfo.SerialNo;
                        // The serial serves as user name, real name and nickname, and the password
                        // is derived from it by GetDefaultPWD.
                        ForumUserInfo item = new ForumUserInfo()
                        {
                            UserName = userName,
                            RealName = userName,
                            EMail = "",
                            Password = GetDefaultPWD(userName),
                            Phone = "",
                            Mobile = "",
                            NickName = userName
                        };
                        string logMsg = string.Empty;
                        bool isRegister = APILicenseManager.RegisterForumUser(GUtility.KISProductID, item, out logMsg);

                        // The registry flag is written only after a successful registration.
                        if (isRegister)
                        {
                            GFunction.WriteRegisterKey(Microsoft.Win32.Registry.CurrentUser,
                                        "Software\\VB and VBA Program Settings\\KingdeeKIS\\ForumAcctReg\\",
                                        EncryptGUtility.BizProductInfo.SerialNo, "1");
                        }
                    }
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText(237) + ex.Message);
                }
            });

            new Thread(myThreadDelegate).Start();
        }

        /// <summary>
        /// 返回论坛账户初始密码
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private string GetDefaultPWD(string pwd)
        {
            // Appends a fixed suffix, Base64-encodes the UTF-8 bytes, hashes the result with
            // WebAPICommon.MD5String, then keeps the first eight characters in upper case. The
            // same serial therefore always gives the same password.
            pwd += "<FORUM_PASSWORD_SALT>";
            pwd = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pwd));
            pwd = WebAPICommon.MD5String(pwd);

            pwd = pwd.ToUpper().Substring(0, 8);
            return pwd;
        }

        /// <summary>
        /// 自动订阅易登录手机版公共号
        /// </summary>
        private void AutoSubscribePubNO()
        {
            ThreadStart myThreadDelegate = new ThreadStart(() =>
            {
                try
                {
                    // Sends a GET to AppServerUrl plus the XTSsb path with the enterprise ID and
                    // ssb=1; the response is not read.
                    string url = Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.AppServerUrl
                                + "/kiscloud/api/XTSsb";
                    string parmData = string.Format(@"eid={0}&ssb=1", GUtility.EID);
                    GFunction.HttpGetData(url, parmData);
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText(238) + ex.Message);
                }
            });

            new Thread(myThreadDelegate).Start();
        }

        #endregion

        #region 后续本地信息读取
        /// <summary>
        /// 初始化本地信息
        /// </summary>
        /// <param name="returnDic"></param>
        internal void InitiaLocalInfor(Dictionary<string, string> returnDic)
        {
            // When a product other than the current one was selected, the selected org and product
            // are looked up and applied, then both selections are cleared. The product lookup uses
            // the found org's TID and secret.
            if (!string.IsNullOrEmpty(GUtility.SelectPID) && GUtility.PID != GUtility.SelectPID)
            {
                OrgEntity org = this.GetUserOrgInfoByOrgID(GUtility.SelOrgID);
                this.InitiaOrgInfo(org);
                ProductEntity pro = this.GetProInstanceInfoByPID(GUtility.SelectPID, org.TID, org.OrgSecret);
                this.InitiaProductInfo(pro);
                GUtility.SelOrgID = "";
                GUtility.SelectPID = "";
            }
            #region 当切换账户和序列号发生变化时执行证书处理
            // 当切换账户和序列号发生变化时执行证书处理；
            if (!string.IsNullOrEmpty(GUtility.SelectPID) && GUtility.PID != GUtility.SelectPID || !EncryptGUtility.IsCloudGenuine)
            {
                DealLocalLic();
            }
            #endregion

            // Null values become empty strings before they are stored and set on BizProductInfo.
            // Each key must be present, because the Dictionary indexer throws KeyNotFoundException
            // for a missing key. WebAppSecret and UrlLife are taken as they are, null included.
            string productSNO = returnDic["productSNO"] != null ? returnDic["productSNO"] : "";
            string cdKey = returnDic["cdKey"] != null ? returnDic["cdKey"] : "";
            PubDBDAL.SetDictionaryToDB("CDKey", cdKey);
            PubDBDAL.SetDictionaryToDB("PROSNO", productSNO);
            EncryptGUtility.BizProductInfo.CDKey = cdKey;
            EncryptGUtility.BizProductInfo.SerialNo = productSNO;
            GUtility.WebAppSecret = returnDic["WebAppSecret"];
            GUtility.UrlLife = returnDic["UrlLife"];
        }


        /// <summary>
        /// 初始化证书过期时间
        /// </summary>
        /// <param name="returnDic"></param>
        internal void InitiaExpireTime(Dictionary<string, string> returnDic)
        {
            // Follows the same pattern for the two expiry strings: null becomes an empty string,
            // and a missing key throws.
            EncryptGUtility.DownLicExpireTime = returnDic["licExpireTime"] != null ? returnDic["licExpireTime"] : "";
            EncryptGUtility.TryExpireTime = returnDic["tryExpireTime"] != null ? returnDic["tryExpireTime"] : "";
        }

        /// <summary>
        /// 处理本地证书
        /// </summary>
        internal void DealLocalLic()
        {
            // 当账户或者序列号发生变化时重新删除本地证书和生成新的证书；
            string dnLicFilePath = EncryptGUtility.BizProductInfo.LicenseFilePath;
            // Acts only when a license file path is set and that file exists. It then deletes the
            // local license and calls LoadSerLicenseUnTip.
            if (!string.IsNullOrEmpty(dnLicFilePath) && File.Exists(dnLicFilePath))
            {
                EncryptGUtility.DeleteLocalLicense("DealLocalLic");
                EncryptGUtility.LoadSerLicenseUnTip();
            }
        }
        #endregion

        #region 其他操作
        /// <summary>
        /// 初始化登录信息，在退出登录的时候进行初始化处理
        /// </summary>
        internal void InitiaLogin()
        {
            // Resets the selection and instance identifiers and BindShieldId on logout. OrgCreator
            // goes back to "0" rather than an empty string, while login name, password, UID and
            // tokens are left as they are.
            GUtility.IsCheckLogin = false;
            ViewModel.ViewModelHelper.StopSSH();
            GUtility.SelOrgID = "";
            GUtility.SelectPID = "";
            GUtility.EID = "";
            GUtility.PID = "";
            GUtility.LoginNetID = "";
            GUtility.InstanceName = "";
            GUtility.OrgID = "";
            EncryptGUtility.BindShieldId = "";
            GUtility.OrgSecret = "";
            GUtility.OrgCreator = "0";
        }

        /// <summary>
        /// 显示登录错误提示信息
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="details">详情（Y）</param>
        internal void ShowLoginErrorMessage(string msg, string details)
        {
            // Empty or null details are replaced with display text 204 before the box is shown.
            if (string.IsNullOrEmpty(details))
            {
                details = GUtility.DisText(204);
            }

            // The message passes through DealMsg before it is displayed.
            MyMessageBox.ShowError(GUtility.DealMsg(msg), details);
        }

        /// <summary>
        /// 显示登录错误提示信息
        /// </summary>
        /// <param name="msg"></param>
        internal void ShowLoginErrorMessage(string msg)
        {
            // Shows the same error box without a details section.
            MyMessageBox.ShowError(GUtility.DealMsg(msg));
        }

        /// <summary>
        /// 显示登录成功提示信息
        /// </summary>
        /// <param name="msg"></param>
        internal void ShowLoginSuccessMessage(string msg)
        {
            // Shows a success box; ShowLoginOKMessage below uses an information box for the same
            // kind of text.
            MyMessageBox.ShowSuccess(GUtility.DealMsg(msg));
        }

        internal void ShowLoginOKMessage(string msg)
        {
            // Like the other helpers except ShowLoginQuestionMessage, it passes msg through
            // DealMsg first.
            MyMessageBox.ShowInformation(GUtility.DealMsg(msg));
        }

        /// <summary>
        /// 提示是或否
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>
        /// MessageBoxResult.None;
        /// MessageBoxResult.OK;
        /// MessageBoxResult.Cancel;
        /// MessageBoxResult.Yes;        
        /// MessageBoxResult.No
        /// </returns>
        internal MessageBoxResult ShowLoginQuestionMessage(string msg,bool showCancel=false)
        {
            // Unlike the other helpers, msg is passed without DealMsg, with an empty caption;
            // showCancel decides whether a Cancel choice is offered.
            MessageBoxResult messageBoxResult = MyMessageBox.ShowQuestion(msg,"",showCancel);

            return messageBoxResult;
        }
        #endregion
    }
}
