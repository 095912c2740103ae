/*
 * Drives the main screen of the mobile app service manager: it refreshes the product license, logs
 * the organisation out of the cloud service, saves offline-day data, builds the list of app tiles,
 * and reads the product certification status. It keeps no state of its own. It reads and writes
 * the static state held in EncryptGUtility, GUtility and AppGUtility. Failures are written to the
 * manage log through FileOperatorDAL, and most public methods catch exceptions and return false,
 * an empty string or an empty collection instead. Cloud calls need an organisation token first, so
 * each flow that talks to the cloud fetches that token before anything else.
 */
#region Using Directives

using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Enter;

#endregion

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 主界面帮助类
    /// </summary>
    public partial class MainHelper
    {
        /// <summary>
        /// No fields are set here; every method works on shared static utilities, so instances are
        /// interchangeable.
        /// </summary>
        public MainHelper()
        {

        }

        /// <summary>
        /// 判断是否能正常连接外网（始终认为可用）
        /// </summary>
        /// <returns>能=true</returns>
        public bool CanConnectInternet()
        {
            // Unlike InitiaLicenseInfor, which asks GUtility.IsConnectInternet, this method does
            // no network check at all.
            return true;
        }

        #region 初始化License数据
        /// <summary>
        /// 获取Token参数
        /// </summary>
        /// <param name="cdKeys"></param>
        /// <param name="sno"></param>
        /// <param name="expireTime"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRefUrlParam(string cdKeys, string sno, string expireTime)
        {
            // Combines the organisation ID, the current product license ID and the product ID with
            // the caller's CD key, serial number and expiry time, keyed by the names the cloud
            // request expects.
            return new Dictionary<string, string>() 
                {  
                       { "Tid", GUtility.OrgID },                                                              
                       { "ProductLicenseID",EncryptGUtility.BizProductInfo.LicenseID },
                       { "ProductID", GUtility.KISProductID },                                                                                                                          
                       { "ProductCDKey", cdKeys },                                                               
                       { "ProductSN", sno },                                                                    
                       { "LicenseBeginTime", "" },                                                               
                       { "LicenseExpireTime",  expireTime}
                };
        }
        /// <summary>
        /// 判断获取Token是否OK
        /// </summary>
        /// <returns></returns>
        private bool IsDownTokenOk(out string orgToken)
        {
            // Only the log message is kept for the manage log; the tip message from the token call
            // is dropped.
            string logMsg = string.Empty;
            string tipMsg = string.Empty;
            // orgToken is assigned whatever the call returns, so on failure the caller still
            // receives the empty or null value.
            orgToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out logMsg, out tipMsg);
            if (string.IsNullOrEmpty(orgToken))
            {
                FileOperatorDAL.WriteManageLog("下载产品License失败，获取企业Token失败：" + logMsg);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 初始化License数据
        /// </summary>
        /// <param name="licTipMsg">license文件解析失败提示信息错误信息</param>
        /// <returns></returns>
        public bool InitiaLicenseInfor(out string licTipMsg)
        {
            // licTipMsg is only filled by ReLoadProductInfo; every early return leaves it empty.
            licTipMsg = string.Empty;
            bool result = false;
            try
            {
                // Any one of these stops the refresh and returns false: the license has not
                // expired, there is no internet connection, or the CD key or serial number is
                // missing. Example: an expired license with an empty SerialNo returns false
                // without any network call.
                if (!EncryptGUtility.IsLicOvertime || !GUtility.IsConnectInternet() || string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.CDKey) || string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SerialNo)) return result; //未过期,license文件已存在,连不上外网就不用更新license文件               

                // The token must be obtained first, because both the lifetime query and the
                // license download are sent with it.
                string orgToken = string.Empty;
                //从服务器下载Token
                if (!IsDownTokenOk(out orgToken)) return result;

                // tipMsg is reused as a scratch output by the next two calls, and its value is
                // never inspected afterwards.
                string tipMsg = string.Empty;
                //更新产品的生命周期
                EncryptGUtility.DownLicExpireTime = string.IsNullOrEmpty(EncryptGUtility.DownLicExpireTime) ? DRAVEZACloudPassOPT.GetLicenseLife(GetLifeUrlParam(orgToken), out tipMsg) : EncryptGUtility.DownLicExpireTime;

                //下载license文件
                EncryptGUtility.DownloadLicense(EncryptGUtility.BizProductInfo.CDKey, EncryptGUtility.BizProductInfo.SerialNo, EncryptGUtility.BizProductInfo.LicenseFilePath, orgToken, out tipMsg);

                //如果没有绑定过设备，则更新当前硬件信息并验证
                //如果绑定过设备，则根据上次绑定的硬件参数进行验证
                GUtility.BizExtend.SoftCode = string.IsNullOrEmpty(EncryptGUtility.BindShieldId) ? EncryptGUtility.GetValidSoftCode(false) : GUtility.NoNullString(EncryptGUtility.ShieldID, "");

                // Runs after the license download and after SoftCode has been assigned, so the
                // reload happens once both steps are done.
                EncryptGUtility.ReLoadProductInfo(true, out licTipMsg);

                // A non-empty parse message is only logged; the method still returns true once
                // this point is reached.
                if (!String.IsNullOrEmpty(licTipMsg)) FileOperatorDAL.WriteManageLog("license文件解析结果：" + licTipMsg);
            }
            catch (Exception ex)
            {
                // Any exception in the flow, including one from the download or the reload, is
                // logged and turns into a false result.
                FileOperatorDAL.WriteManageLog("InitiaLicenseInfor-初始化License信息异常：" + ex.Message);
                return result;
            }
            // True means the refresh ran through, not that the download succeeded, since
            // DownloadLicense's tip message is not checked.
            return true;
        }
        #endregion

        #region 退出登录
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="logMsg">日志信息</param>
        /// <param name="tipMsg">提示信息</param>
        public bool DRAVEZACloudOrgLogout(out string logMsg, out string tipMsg)
        {
            // Both outputs start empty, and each later cloud call overwrites them, so callers see
            // the messages of the last call made.
            tipMsg = string.Empty;
            logMsg = string.Empty;
            try
            {
                // Fetches a fresh organisation token for this logout, independently of
                // IsDownTokenOk.
                string orgToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out logMsg, out tipMsg);
                if (string.IsNullOrEmpty(orgToken))
                {
                    // An empty token is reported to the user as a busy cloud server, while the
                    // underlying log message goes to the manage log.
                    tipMsg = "更换服务器失败：云服务器繁忙，请稍候再试！";
                    FileOperatorDAL.WriteManageLog("更换服务器失败，获取企业Token失败：" + logMsg);
                    return false;
                }

                // The token call signals that the logged-in user's data changed with the literal
                // value "-1". No logout is attempted then, and the user is asked to log in again.
                if (orgToken == "-1")
                {
                    tipMsg = "系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！";
                    return false;
                }

                // The logout request combines the token just obtained with the current login user
                // ID, the PID and the EID from GUtility.
                Dictionary<string, string> orgLiParam = new Dictionary<string, string>()
                {
                    {"Uid",GUtility.LoginUID},
                    {"Pid",GUtility.PID},
                    {"Token",orgToken},
                    {"EID",GUtility.EID}
                };

                int operatorResult = DRAVEZACloudPassOPT.OrgLogout(orgLiParam, out logMsg, out tipMsg);
                // Only a result code of 200 counts as success; every other code is logged and
                // returns false.
                if (operatorResult == 200) return true;

                FileOperatorDAL.WriteManageLog("更换服务器失败：" + logMsg);
                return false;

            }
            catch (Exception ex)
            {
                // On an exception only logMsg is replaced. tipMsg keeps whatever the last cloud
                // call set, which may be empty.
                logMsg = ex.Message;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 保存离线天数信息到注册表（离线体验和正式授权需要保存）
        /// </summary>
        /// <param name="isUpdateShield">是否判断注册表机器码</param>
        public void SaveOfflineInfor(bool isUpdateShield)
        {
            // Both dates start as today. lastDate is passed unchanged in the trial branch.
            DateTime expireDate = DateTime.Today;
            DateTime lastDate = DateTime.Today;

            #region 正式授权
            // These four authorization types use the product info's expiry and creation dates;
            // every other type is treated as a trial.
            if (EncryptGUtility.SerAuth == ServAuthType.eGenuine
                || EncryptGUtility.SerAuth == ServAuthType.eOverTime
                || EncryptGUtility.SerAuth == ServAuthType.eWhb
                || EncryptGUtility.SerAuth == ServAuthType.eWhbOverTime)
            {
                // The shield-based save runs only when asked for and when a non-empty current
                // ShieldID equals the bound one. The shield-free save below runs in either case.
                if (isUpdateShield && !string.IsNullOrEmpty(EncryptGUtility.ShieldID) && !string.IsNullOrEmpty(EncryptGUtility.BindShieldId) && EncryptGUtility.ShieldID == EncryptGUtility.BindShieldId)
                    SetOfflineInfoByShield(EncryptGUtility.BizProductInfo.ExpireDate, GUtility.GetServerDate(), EncryptGUtility.BizProductInfo.CreateDate);

                SetOfflineInfoNoShield(EncryptGUtility.BizProductInfo.ExpireDate, GUtility.GetServerDate(), EncryptGUtility.BizProductInfo.CreateDate);
            }
            #endregion
            #region 体验授权
            else
            {
                // If TryExpireTime does not parse, TryParse sets expireDate to DateTime.MinValue
                // rather than leaving it at today.
                DateTime.TryParse(EncryptGUtility.TryExpireTime, out expireDate);
                SetOfflineInfoNoShield(expireDate, GUtility.GetServerDate(), lastDate);
            }
            #endregion
        }

        /// <summary>
        /// 获取指定应用的购买地址
        /// </summary>
        /// <param name="appCode">应用编码</param>
        /// <returns>带新老论坛免登录的购买地址</returns>
        public string GetAppBuyUrl(string appCode)
        {
            // Starts empty, so a missing app, an empty BuyURL or an exception all return an empty
            // string.
            string retUrl = string.Empty;

            try
            {
                //从web DB获取原始的购买地址
                StoreAppInfor appInfo = APIManagerDBDAL.GetSingleStoreAppInfor(appCode, GUtility.KISProductID);
                // An app record with an empty AppCode is treated as not found.
                if (appInfo != null && appInfo.AppCode != "")
                    retUrl = appInfo.BuyURL ?? "";

                if (!string.IsNullOrEmpty(retUrl))
                {
                    // The serial number is appended even when it is empty. Example: BuyURL "x?a=1"
                    // with serial "S1" becomes "x?a=1&psn=S1" before the forum login info is
                    // added.
                    retUrl = retUrl + "&psn=" + EncryptGUtility.BizProductInfo.SerialNo; //新增产品序列号

                    //新老论坛免登录
                    if (EncryptGUtility.BizProductInfo.SerialNo != "")
                        retUrl = APILicenseManager.GetUrlWithForumLoginInfo(GUtility.KISProductID, retUrl, EncryptGUtility.BizProductInfo.SerialNo);
                }
            }
            catch (Exception ex)
            {
                // An exception after the URL was read still returns whatever retUrl held at that
                // point.
                FileOperatorDAL.WriteManageLog("GetAppBuyUrl-获取购买地址异常：" + ex.Message);
            }

            return retUrl;

        }

        /// <summary>
        /// 判断指定服务是否有更新
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        public bool IsAppUpdate(string appCode)
        {
            // A null update table means no app is reported as updatable.
            if (AppGUtility.UpdateAppCodes == null) return false;

            // The lookup uses appCode exactly as given, with no lower-casing.
            return AppGUtility.UpdateAppCodes.ContainsKey(appCode);
        }

        #region 初始化应用列表

        /// <summary>
        /// Gathers the four inputs for the tile list: locally installed apps, system-pushed local
        /// apps, operation buttons and pushed display apps. The list is then built from them. Any
        /// exception, for example from a null source table, is logged and yields an empty list.
        /// </summary>
        public ObservableCollection<AppInfo> InitiaAppInfoList(bool isServiceStartOk, Hashtable appLeaveDays, Hashtable isProgessApp)
        {
            try
            {
                return CreateAppInfoList(
                    APIManagerDBDAL.GetLocalAppInfos(GUtility.KISProductID),
                    APIManagerDBDAL.GetLocalPushSysAppInfos(GUtility.KISProductID),
                    APIManagerEnter.GetAppOpButtons(),
                    APIManagerDBDAL.GetLocalPushShowAppInfos(GUtility.KISProductID),
                    isServiceStartOk,
                    appLeaveDays,
                    isProgessApp);
            }
            catch (Exception ex)
            {
                // ex.Source is logged along with the message to help locate which data call
                // failed.
                FileOperatorDAL.WriteManageLog("InitiaAppInfoList-获取应用列表异常：" + ex.Message + "\r\n" + ex.Source);
                return new ObservableCollection<AppInfo>();
            }
        }

        /// <summary>
        /// 创建服务列表
        /// </summary>
        /// <param name="localApps">本地安装应用</param>
        /// <param name="localSysCodes">系统推送本地安装应用,客户端已不需要展示此列表所以先不用了</param>
        /// <param name="appOpButtons">应用操作按钮</param>
        /// <param name="pushShowApps">系统推送展示应用</param>
        /// <returns>服务列表</returns>
        private ObservableCollection<AppInfo> CreateAppInfoList(List<LocalAppInfor> localApps, Hashtable localSysCodes, Hashtable appOpButtons, List<LocalAppInfor> pushShowApps,
            bool isServiceStartOk, Hashtable appLeaveDays, Hashtable isProgessApp)
        {
            // Tiles appear in order: installed apps first, then pushed display apps.
            ObservableCollection<AppInfo> retApps = new ObservableCollection<AppInfo>();
            // Logo images live under the AppService folder, one sub-folder per app code.
            string imageBasePath = WebAPICommon.SYS_PATH + "AppService"; //图片保存在本地应用服务中
            // Keys are lower-cased app codes already turned into tiles, used to skip the same app
            // in the pushed list.
            Hashtable hasShowInfo = new Hashtable();//已经展示的应用编码列表

            LocalAppInfor ainfor;

            #region 添加本地安装的应用
            if (localApps != null)
            {
                foreach (var ai in localApps)
                {
                    ainfor = ai;

                    //增加判断 过滤掉一个应用，需要同时出现在两个列表，客户端只展现一次
                    if (!localSysCodes.ContainsKey(ai.AppCode.ToLower()))
                    {
                        // When the service failed to start, each installed app shown is marked
                        // with status 2. This changes the LocalAppInfor object itself, not a copy.
                        if (!isServiceStartOk) ainfor.Status = 2;   //将应用设置为异常状态
                        // An app whose lower-cased code is in the system-pushed table is left out
                        // here and also in the pushed list below.
                        retApps.Add(CreateLocalInstallAppItem(ainfor, imageBasePath, appOpButtons, appLeaveDays, isProgessApp));

                        //记录下已经展示的应用
                        hasShowInfo.Add(ai.AppCode.ToLower(), "");
                    }
                }
            }
            #endregion

            #region 添加获授的本地推送应用
            // Pushed apps get display-only tiles with no operation button or trial-days text.
            if (pushShowApps != null)
            {
                foreach (var ai in pushShowApps)
                {
                    ainfor = ai;

                    //增加判断 已经展示了的应用，就不用展示
                    //增加判断 2014/9/15 添加了服务状态判断后，这边代码逻辑不需要变化
                    if (!localSysCodes.ContainsKey(ai.AppCode.ToLower()) && !hasShowInfo.ContainsKey(ai.AppCode.ToLower()))
                        retApps.Add(CreatePushShowAppItem(ainfor, imageBasePath, isProgessApp));
                }
            }
            #endregion

            // Returns an empty collection when both app lists are null.
            return retApps;
        }

        /// <summary>
        /// 创建本地安装应用的模型
        /// </summary>
        /// <param name="ainfo"></param>
        /// <param name="imageBasePath"></param>
        /// <param name="appOpButtons"></param>
        /// <returns></returns>
        public AppInfo CreateLocalInstallAppItem(LocalAppInfor ainfo, string imageBasePath, Hashtable appOpButtons,Hashtable appLeaveDays,Hashtable isProgessApp)
        {
            // IsServiceStarted is true only for status 1. Trial days and the progress bar are
            // looked up by the exact app code, while operation buttons are looked up by the
            // lower-cased code.
            AppInfo ai = new AppInfo()
            {
                AppName = ainfo.AppCaption,
                Description = ainfo.Description,
                Status = ainfo.Status,
                AppImageFileName = string.Format("{0}\\{1}\\logo.png", imageBasePath, ainfo.AppCode),
                AppCode = ainfo.AppCode,
                IsServiceStarted = ainfo.Status == 1,
                ServiceUseStatusText = ainfo.IsFree ? "免费" : "付费",
                IsServiceUpdate = this.IsAppUpdate(ainfo.AppCode),
                AppLeaveDays =GetAppLeaveDays(appLeaveDays,ainfo.AppCode),
                IsFree = ainfo.IsFree,
                IsOnlyShow = false,
                IsShowProgressBar=IsProgressShow(isProgessApp,ainfo.AppCode)
            };

            // Computed after the initializer because it reads the started, update and free flags
            // just set on ai.
            ai.ServiceProStatus = this.GetAppProStatus(ai.IsServiceStarted, ai.IsServiceUpdate, ai.IsFree);

            #region 设置App操作按钮
            // Button data comes from the AppOpButtonInfor stored under the lower-cased code.
            // Without an entry the button is hidden.
            if (appOpButtons.ContainsKey(ainfo.AppCode.ToLower()))
            {
                ai.IsShowOpButton = true;
                ai.OpButtonText = ((AppOpButtonInfor)appOpButtons[ainfo.AppCode.ToLower()]).ButtonText;
                ai.OpButtonClass = ((AppOpButtonInfor)appOpButtons[ainfo.AppCode.ToLower()]).ClassName;
                ai.OpButtonRouteName = ((AppOpButtonInfor)appOpButtons[ainfo.AppCode.ToLower()]).RouteName;
            }
            else
                ai.IsShowOpButton = false;
            #endregion

            return ai;
        }

        /// <summary>
        /// 创建获授推送应用的模型
        /// </summary>
        /// <param name="ainfo"></param>
        /// <param name="imageBasePath"></param>
        /// <returns></returns>
        public AppInfo CreatePushShowAppItem(LocalAppInfor ainfo, string imageBasePath,Hashtable isProgessApp)
        {
            // Pushed apps are shown only: IsOnlyShow is true, the update flag is false, and trial
            // days are the literal "0" instead of the text from GetAppLeaveDays.
            return new AppInfo()
            {
                AppName = ainfo.AppCaption,
                Description = ainfo.Description ,
                Status = ainfo.Status,
                AppImageFileName = string.Format("{0}\\{1}\\logo.png", imageBasePath, ainfo.AppCode),
                AppCode = ainfo.AppCode,
                IsServiceStarted = ainfo.Status == 1,
                ServiceUseStatusText = ainfo.IsFree ? "免费" : "付费",
                IsServiceUpdate = false,
                AppLeaveDays = "0",
                IsFree = ainfo.IsFree,
                IsOnlyShow = true,                               
                IsShowProgressBar=IsProgressShow(isProgessApp,ainfo.AppCode)
            };
        }
        /// <summary>
        /// 判断是否显示进度条
        /// </summary>
        /// <param name="isProgessApp"></param>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private bool IsProgressShow(Hashtable isProgessApp,string appCode)
        {
            // The lookup uses the exact app code, and a null table throws.
            return isProgessApp.ContainsKey(appCode) ;
        }

        /// <summary>
        /// Maps the paid, started and update flags to a status code "0" to "7". Paid apps take "0"
        /// to "3" and free apps "4" to "7". Example: free, paused, with an update gives "7"; paid,
        /// running, no update gives "1".
        /// </summary>
        private string GetAppProStatus(bool isServiceStarted, bool isServiceUpdate, bool isFree)
        {
            #region 添加了收费状态
            //（正常使用，付费，有更新）
            if (isFree == false && isServiceStarted == true && isServiceUpdate == true) return "0";
            //（正常使用，付费，没有更新）
            if (isFree == false && isServiceStarted == true && isServiceUpdate == false) return "1";
            //（暂停使用，付费，没有更新）
            if (isFree == false && isServiceStarted == false && isServiceUpdate == false) return "2";
            //（暂停使用，付费，有更新）
            if (isFree == false && isServiceStarted == false && isServiceUpdate == true) return "3";
            //（正常使用，免费，有更新）
            if (isFree == true && isServiceStarted == true && isServiceUpdate == true) return "4";
            //（正常使用，免费，没有更新）
            if (isFree == true && isServiceStarted == true && isServiceUpdate == false) return "5";
            //（暂停使用，免费，没有更新）
            if (isFree == true && isServiceStarted == false && isServiceUpdate == false) return "6";
            //（暂停使用，免费，有更新）
            if (isFree == true && isServiceStarted == false && isServiceUpdate == true) return "7";

            return "";
            #endregion
        }

        /// <summary>
        /// 删除无效的服务信息
        /// </summary>
        public void DeleteInValidAppInfor()
        {
            try
            {
                // Only installed apps for the current product are checked. An empty or null list
                // ends the method with nothing deleted.
                List<LocalAppInfor> localApps = APIManagerDBDAL.GetLocalAppInfos(GUtility.KISProductID);
                if (localApps == null || localApps.Count == 0) return;

                string imageBasePath = WebAPICommon.SYS_PATH + "AppService"; //图片保存在本地应用服务中

                foreach (var ai in localApps)
                {
                    // Example: app code "abc" is kept only if SYS_PATH followed by
                    // "AppService\abc\WebAPIConfig.xml" exists. Otherwise its database record is
                    // removed.
                    if (!IsAppValid(ai.AppCode, imageBasePath))
                        APIManagerDBDAL.DeleteLocalAppInfo(ai.AppCode, GUtility.KISProductID);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so apps after the failing one are not checked on
                // this run.
                FileOperatorDAL.WriteManageLog("DeleteInValidAppInfor-删除无效的服务异常：" + ex.Message);
            }
        }

        private bool IsAppValid(string appCode, string appPath)
        {
            // An app is considered valid as long as its WebAPIConfig.xml file exists; the file's
            // contents are not read.
            string configFile = string.Format("{0}\\{1}\\{2}", appPath, appCode, "WebAPIConfig.xml");
            if (!WebAPICommon.IsFileExist(configFile))
            {
                // Each app found invalid is logged with its full config path before the caller
                // deletes its record.
                FileOperatorDAL.WriteManageLog(configFile + "--应用无效，被删除！");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Example: a table entry "abc" with value 7 gives "(试用剩余7天)". A null table or a missing
        /// code gives an empty string.
        /// </summary>
        public string GetAppLeaveDays(Hashtable appLeaveDays,string appCode)
        {
            if (appLeaveDays != null && appLeaveDays.ContainsKey(appCode))
            {
                return "(试用剩余" + appLeaveDays[appCode] + "天)";
            }
            else
            {
                return "";
            }
                
        }
        #endregion

        #region 获取产品认证状态
        /// <summary>
        /// 获取产品认证状态
        /// </summary>
        /// <param name="isInternetOk"></param>
        /// <param name="orgName"></param>
        /// <returns></returns>
        public int GetAttestationStatus(bool isInternetOk, out string orgName)
        {
            // Codes used: 0 certified, 1 in progress, 2 not certified.
            orgName = string.Empty;
            //【先从本地DB获取，0=》已认证，1=》认证中，2=》未认证】
            var dbStatus = PubDBDAL.GetDictionaryFromDB("AttestationStatus");
            // With nothing stored, an online query is made, or 0 is returned when offline.
            if (string.IsNullOrEmpty(dbStatus))
                return isInternetOk ? GetAttestationStatusCommon(out orgName) : 0;

            // A stored 2 is returned as is, without asking the cloud again, even when online.
            if (dbStatus == "2")
                return 2;
            // When offline, the stored value must be an integer string, since Int32.Parse throws
            // on anything else.
            return isInternetOk ? GetAttestationStatusCommon(out orgName) : Int32.Parse(dbStatus);
        }
        /// <summary>
        /// 获取产品认证状态(公共部分)
        /// </summary>
        /// <returns></returns>
        private int GetAttestationStatusCommon(out string orgName)
        {
            orgName = string.Empty;
            string passportOrgId = string.Empty;
            string logMsg = string.Empty;
            // Certification is checked with the pass token, not with the organisation token used
            // elsewhere in this class.
            string passportToken = DRAVEZACloudPassOPT.GetKingdeePassToken(GUtility.GetUserTokenParamDic(), out logMsg, out passportOrgId);
            if (string.IsNullOrEmpty(passportToken))
            {
                FileOperatorDAL.WriteManageLog("获取产品认证状态失败，获取通行证Token失败：" + logMsg);
                // A failed token request returns 0 and leaves the stored status unchanged.
                return 0;
            }
            var reqParamDic = new Dictionary<string, string>() { { "AccessToken", passportToken }, { "Tid", GUtility.OrgID } };
            var returnStatus = DRAVEZACloudPassOPT.GetAttestationStatus(reqParamDic, out orgName, out logMsg);
            //将结果保存到DB
            PubDBDAL.SetDictionaryToDB("AttestationStatus", returnStatus.ToString());
            // Negative results are reported as 0. Example: a result of -1 is stored as "-1" but
            // returned as 0.
            return returnStatus < 0 ? 0 : returnStatus;
           
        }
        #endregion
    }
}
