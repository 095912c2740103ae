/*
 * Manages locally installed apps. Each public method passes the file and app-domain work to
 * APIManagerDataDAL and the local status records to APIManagerDBDAL. It then posts bind
 * information with state 1 (installed or started), 0 (stopped) or -1 (removed). Every store
 * install goes through InstallStoreApp, which reads the store record and decides whether the app
 * may start. It then installs the package, saves the local record and posts state 1. The list-sync
 * methods PatchPushShowUnInstall, PatchPushInstall and PatchPushSysAppInstall take the new and
 * previous store lists that DownLoadAllAppInfors returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// 应用服务管理入口（启动、停止、状态、推送）
    /// </summary>
    public static class APIManagerEnter
    {
        /// <summary>
        /// 本地应用服务信息改为停止状态
        /// </summary>
        public static void SetDBLocalAppInfoToStop(string productId, string appCode)
        {
            // The arguments go appCode first, then productId, the reverse of this method's
            // parameters. Status 0 only changes the stored record; a loaded app domain is not
            // touched here.
            APIManagerDBDAL.UpdateLocalAppStatus(appCode, productId, 0);
        }

        /// <summary>
        /// 应用在本地是否存在
        /// </summary>
        public static bool IsAppExistLocal(string productId, string appCode)
        {
            string appName;
            // The caption is discarded. A failed database read also yields false through this
            // overload.
            return IsAppExistLocal(productId, appCode, out appName);
        }

        /// <summary>
        /// 应用在本地是否存在，并返回本地应用名称（本地库读取失败时按不存在）
        /// </summary>
        public static bool IsAppExistLocal(string productId, string appCode, out string appName)
        {
            LocalAppInfor localApp = null;
            // A read failure is logged and treated as not installed. Callers such as AddSingleApp
            // then go on to an install attempt instead of throwing.
            try
            {
                localApp = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, productId);
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("读取本地应用失败：" + ex.Message);
            }
            appName = localApp == null ? "" : localApp.AppCaption;
            // A returned row with an empty AppCode still counts as absent, although appName then
            // carries that row's caption.
            return localApp != null && !string.IsNullOrEmpty(localApp.AppCode);
        }

        /// <summary>
        /// 服务启动时的处理：清除上次安装失败（需重启服务才能删除）的文件
        /// </summary>
        public static void ServerStartSet(WebAPICfg apiCfg)
        {
            APIManagerDataDAL.RemoveFailFiles(apiCfg);
        }

        /// <summary>
        /// 按应用路径启动单个应用
        /// </summary>
        public static bool StartSingleAppByPath(InitiaGLParam iniParam, out string errMsg)
        {
            // Unlike StartSingleApp below, this only loads the app: no status is written and no
            // bind information is posted.
            return APIManagerDataDAL.StartSingleApp(iniParam, out errMsg);
        }

        /// <summary>
        /// 推送全部应用的绑定信息
        /// </summary>
        public static bool PostAllBindFrontInfor(string EID, string productId, string appServerVer, string productVer, string appServerIP, string netID, out string errMsg)
        {
            return APIManagerDataDAL.PostAllBindFrontInfor(EID, productId, appServerVer, productVer, appServerIP, netID, out errMsg);
        }

        /// <summary>
        /// 单独授权（不受平台授权限制）的应用编码（键为小写应用编码）
        /// 返回空表：全部应用按平台授权和应用许可检查
        /// </summary>
        public static Hashtable GetAloneAppCodes(string productId)
        {
            return new Hashtable();
        }

        #region 启动、停止、增加、升级、移除单个应用

        /// <summary>
        /// 启动单个应用，并记录为启动状态
        /// </summary>
        public static bool StartSingleApp(InitiaGLParam iniParam, out string errMsg)
        {
            // Nothing is recorded when loading fails, so the stored status keeps its previous
            // value.
            if (!APIManagerDataDAL.StartSingleApp(iniParam, out errMsg))
            {
                return false;
            }

            // The status is written before the post, and PostSingleBindFrontInfor drops the post
            // result. A failed push therefore still leaves the record marked 1 and the method
            // returning true.
            APIManagerDBDAL.UpdateLocalAppStatus(iniParam.AppCode, iniParam.ProductID, 1);
            PostSingleBindFrontInfor(iniParam, "1");
            return true;
        }

        /// <summary>
        /// 停止单个应用，并记录为停止状态
        /// </summary>
        public static bool StopSingleApp(string EID, string productId, string appCode, string appServerIP, string netID, out string errMsg)
        {
            if (!APIManagerDataDAL.StopSingleApp(WebAPICommon.SYS_PATH, appCode, out errMsg))
            {
                return false;
            }

            // The record is set to 0 only after the app domain was stopped; a failed stop leaves
            // the stored status unchanged.
            SetDBLocalAppInfoToStop(productId, appCode);
            string postMsg;
            // Posts state 0 with empty platform and server versions. postMsg is not read, so a
            // failed push does not change the true result.
            APIManagerDataDAL.PostSingleBindFrontInfor(EID, productId, appCode, "0", "", "", appServerIP, netID, out postMsg);
            return true;
        }

        /// <summary>
        /// 应用是否已经启动（应用域已加载）
        /// </summary>
        public static bool IsSingleAppStart(string productId, string appCode)
        {
            // Only the app code is checked and productId takes no part, so an app domain with that
            // code counts as started for any product.
            return ReomoteLoader.IsExistAppDomain(appCode);
        }

        /// <summary>
        /// 从应用商店增加（安装，免费或验权通过的并启动）一个应用
        /// </summary>
        public static DealResult AddSingleApp(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";
            // An existing local record short-circuits. Because a failed read counts as absent, a
            // database error leads to an install attempt.
            if (IsAppExistLocal(iniParam.ProductID, iniParam.AppCode))
            {
                return DealResult.应用不需要增加;
            }

            // An empty LocalAppInfor is passed so InstallStoreApp fills and saves a new record.
            // needStart is true, so the app starts if it is free or licensed.
            return InstallStoreApp(InstallType.Add, iniParam, new LocalAppInfor(), true, APIManagerDBDAL.APPTYPE_LOCAL, DealResult.增加应用成功, out errMsg);
        }

        /// <summary>
        /// 升级一个应用（应用商店有新版本时重新安装，免费或验权通过的并启动）
        /// </summary>
        public static DealResult ResetSingleApp(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";
            // A missing local record is replaced by an empty one, so an upgrade can also act as a
            // first install.
            LocalAppInfor localApp = APIManagerDBDAL.GetSingleLocalAppInfor(iniParam.AppCode, iniParam.ProductID) ?? new LocalAppInfor();
            StoreAppInfor storeApp = APIManagerDBDAL.GetSingleStoreAppInfor(iniParam.AppCode, iniParam.ProductID);
            string serverVersion, downLoadURL;
            // With no store record the version check is skipped. InstallStoreApp then reports the
            // missing app as DealException with its own message.
            if (storeApp != null && !APIManagerDataDAL.IsAppNeedUpdate(localApp, storeApp, out serverVersion, out downLoadURL))
            {
                return DealResult.应用不需要升级;
            }

            return InstallStoreApp(InstallType.Reset, iniParam, localApp, true, APIManagerDBDAL.APPTYPE_LOCAL, DealResult.升级应用成功, out errMsg);
        }

        /// <summary>
        /// 移除（卸载）一个应用
        /// </summary>
        public static bool RemoveSingleApp(string EID, string productId, string appCode, string appServerIP, string netID, out string errMsg)
        {
            // Any result other than AllSuccessful returns false and keeps the local record and the
            // posted state as they were.
            if (APIManagerDataDAL.RemoveSingleApp(productId, WebAPICommon.SYS_PATH, appCode, out errMsg) != DealResult.AllSuccessful)
            {
                return false;
            }

            // The row is deleted only after the files and app domain are gone. State -1 is then
            // posted and its result ignored.
            APIManagerDBDAL.DeleteLocalAppInfo(appCode, productId);
            string postMsg;
            APIManagerDataDAL.PostSingleBindFrontInfor(EID, productId, appCode, "-1", "", "", appServerIP, netID, out postMsg);
            return true;
        }

        /// <summary>
        /// 下载应用商店中该应用的应用包并安装，记录为本地应用；needStart时免费、系统支撑或验权通过的应用才启动
        /// </summary>
        private static DealResult InstallStoreApp(InstallType insType, InitiaGLParam iniParam, LocalAppInfor localApp, bool needStart, int appType, DealResult okResult, out string errMsg)
        {
            // The store record is read here rather than passed in, so every caller only needs to
            // supply the app code in iniParam.
            StoreAppInfor storeApp = APIManagerDBDAL.GetSingleStoreAppInfor(iniParam.AppCode, iniParam.ProductID);
            if (storeApp == null)
            {
                errMsg = "应用商店中没有找到应用【" + iniParam.AppCode + "】，请先刷新应用列表！";
                return DealResult.DealException;
            }

            //收费应用验权通过才启动（系统支撑应用不验权）
            UsufructType usufructType;
            int leaveDays;
            // needStart stays true only when requested and the app is a system support app, free,
            // or passes CheckAppLicense. The || order means the license call runs only for paid
            // non-system apps. Example: a paid app whose license check fails is still installed,
            // but not started.
            needStart = needStart && (appType == APIManagerDBDAL.APPTYPE_PUSHSYS || storeApp.IsFree
                || APILicenseManager.CheckAppLicense(iniParam.SerVersion, iniParam.SerProSNO, iniParam.SerSoftCode, storeApp.AppCode, DateTime.Now, out usufructType, out leaveDays, out errMsg));

            string serverVersion, downLoadURL;
            // The bool result is ignored. The call is made only to obtain serverVersion and
            // downLoadURL for the install and for LocalPackageVer.
            APIManagerDataDAL.IsAppNeedUpdate(localApp, storeApp, out serverVersion, out downLoadURL);
            // AppName is written to the caller's iniParam, which InstallSingleApp receives next.
            iniParam.AppName = storeApp.AppCaption;

            DealResult result = APIManagerDataDAL.InstallSingleApp(insType, iniParam, downLoadURL, needStart, out errMsg);
            // Three results count as installed. Any other result is returned as is, with
            // InstallSingleApp's errMsg, and nothing is saved or posted.
            if (result != DealResult.AllSuccessful && result != DealResult.AddSuccessful && result != DealResult.RestartToSuccessful)
            {
                return result;
            }

            localApp.ProductID = iniParam.ProductID;
            localApp.AppCode = iniParam.AppCode;
            localApp.AppCaption = storeApp.AppCaption;
            localApp.LocalPackageVer = serverVersion;
            // SetupDate is refreshed on every install, while CreateDate keeps its first value, so
            // an upgrade preserves the original creation time.
            localApp.SetupDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (string.IsNullOrEmpty(localApp.CreateDate))
            {
                localApp.CreateDate = localApp.SetupDate;
            }
            // Status reflects whether the app domain actually loaded. An app that was refused
            // start, for example for lack of a license, is saved as 0.
            localApp.Status = ReomoteLoader.IsExistAppDomain(iniParam.AppCode) ? 1 : 0;
            localApp.Description = storeApp.Description;
            localApp.IsFree = storeApp.IsFree;
            // appType decides how the row is stored: APPTYPE_LOCAL for user and push installs,
            // APPTYPE_PUSHSYS for system support apps. A save failure returns DealException after
            // the files are already installed.
            if (!APIManagerDBDAL.SaveLocalAppInfo(localApp, appType, out errMsg))
            {
                return DealResult.DealException;
            }

            // State 1 is posted for every successful install, including one that did not start.
            PostSingleBindFrontInfor(iniParam, "1");
            // RestartToSuccessful replaces okResult with a restart message. Callers comparing
            // against okResult, such as PatchPushInstall, therefore count it as a failure.
            if (result == DealResult.RestartToSuccessful)
            {
                errMsg = "应用已安装，部分文件被占用，请重启服务后完成更新！";
                return result;
            }
            return okResult;
        }

        /// <summary>
        /// 推送单个应用的绑定信息（1：安装、更新或启用；0：停用；-1：删除）
        /// </summary>
        private static void PostSingleBindFrontInfor(InitiaGLParam iniParam, string appStatu)
        {
            string postMsg;
            // The platform and server versions come from iniParam. The push message is dropped, so
            // pushing never fails the caller.
            APIManagerDataDAL.PostSingleBindFrontInfor(iniParam.SerEID, iniParam.ProductID, iniParam.AppCode, appStatu, iniParam.PlatVersion, iniParam.SerVersion,
                iniParam.AppServerIP, iniParam.NetID, out postMsg);
        }

        #endregion

        #region 应用的操作按钮

        /// <summary>
        /// 应用的操作按钮（键为小写应用编码，值为AppOpButtonInfor）
        /// 返回空表：不显示按钮
        /// </summary>
        public static Hashtable GetAppOpButtons()
        {
            return new Hashtable();
        }

        /// <summary>
        /// 执行应用操作按钮的事件（由应用中的控制器处理）
        /// </summary>
        public static void DoAppOpButtonEvent(string appCode, string routeName, string className, out bool isRefreshParent, out bool isShowMessage, out string showMessage)
        {
            // The proxy is found by app code and route, and the named controller class inside the
            // app sets all three out values.
            ProxyObject proxyObj = ReomoteLoader.GetProxyObjectByRouteName(appCode, routeName);
            proxyObj.InvokeOpButtonAction(className, out isRefreshParent, out isShowMessage, out showMessage);
        }

        #endregion

        #region 应用列表下载、推送安装、更新

        /// <summary>
        /// 应用列表（版本控制文件VersionModify4.xml）的下载地址：宿主程序appSettings的AppListURL，未配置时为默认地址
        /// </summary>
        public static string AppListURL = System.Configuration.ConfigurationManager.AppSettings["AppListURL"] ?? "https://api.appstore.example/appcenter/VersionModify4.xml";

        /// <summary>
        /// 应用列表中appType的推送方式
        /// </summary>
        private const string PUSH_INSTALL = "1";   //推送安装
        private const string PUSH_SHOW = "2";      //推送展示（不安装）
        private const string PUSH_SYSAPP = "3";    //系统支撑应用（推送安装，激活码由平台推送）

        /// <summary>
        /// 下载应用商店的应用列表（应用列表有变化时），保存到本地
        /// </summary>
        /// <param name="appList">下载的应用列表（没有变化时为空表）</param>
        /// <param name="storeList">下载前本地保存的应用列表</param>
        public static bool DownLoadAllAppInfors(string orgId, string pid, string productId, string productVer, string serAuth,
            out List<StoreAppInfor> appList, out List<StoreAppInfor> storeList, out string errMsg)
        {
            // The previous list is read before any new rows are saved, so it can later tell which
            // apps are newly pushed.
            storeList = APIManagerDBDAL.GetAllLocalStoreAppInfor(productId);

            // Each query value is URL-encoded, so values containing & or spaces cannot break the
            // query string.
            string downLoadUrl = AppListURL + "?tid=" + HttpUtility.UrlEncode(orgId) + "&pid=" + HttpUtility.UrlEncode(pid)
                + "&productId=" + HttpUtility.UrlEncode(productId) + "&productVer=" + HttpUtility.UrlEncode(productVer)
                + "&serAuth=" + HttpUtility.UrlEncode(serAuth);
            // A null list becomes empty. A non-empty errMsg means failure and returns false before
            // anything is saved.
            appList = APIManagerDataDAL.GetAllAPIInfors(productId, WebAPICommon.SYS_PATH, downLoadUrl, true, productVer, out errMsg) ?? new List<StoreAppInfor>();
            if (errMsg != "")
            {
                return false;
            }

            foreach (StoreAppInfor storeApp in appList)
            {
                // Saving stops at the first failure, leaving earlier apps saved and later ones
                // not.
                if (!APIManagerDBDAL.SaveStoreAppInfor(storeApp, out errMsg))
                {
                    return false;
                }
            }

            // Images are fetched last, from the new and previous lists, and that call alone
            // decides the final result.
            return APIManagerDataDAL.DownLoadImagesByOnline(appList, storeList, out errMsg);
        }

        /// <summary>
        /// 新推送展示的应用（不在下载前的列表中、本地没有安装）记录到本地，在应用管理中展示
        /// </summary>
        public static bool PatchPushShowUnInstall(string productId, List<StoreAppInfor> appList, List<StoreAppInfor> storeList, out string errMsg)
        {
            errMsg = "";
            foreach (StoreAppInfor storeApp in appList)
            {
                // An app is skipped unless it is push-show, not installed, and absent from the
                // previous list, matching codes case-insensitively. A push-show app is therefore
                // recorded only on its first appearance. One removed through
                // UpdateSpecialPushShowApp is not re-added while its code stays in the stored
                // list.
                if (storeApp.AppType != PUSH_SHOW || IsAppExistLocal(productId, storeApp.AppCode)
                    || storeList.Exists(oldApp => oldApp.AppCode.ToLower() == storeApp.AppCode.ToLower()))
                {
                    continue;
                }

                // Only descriptive fields are filled; no version, setup date or status is set,
                // because the app is shown but not installed.
                LocalAppInfor showApp = new LocalAppInfor();
                showApp.ProductID = productId;
                showApp.AppCode = storeApp.AppCode;
                showApp.AppCaption = storeApp.AppCaption;
                showApp.CreateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                showApp.Description = storeApp.Description;
                showApp.IsFree = storeApp.IsFree;
                if (!APIManagerDBDAL.SaveLocalAppInfo(showApp, APIManagerDBDAL.APPTYPE_PUSHSHOW, out errMsg))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 安装推送安装的应用（本地没有安装的）
        /// </summary>
        public static bool PatchPushInstall(InitiaGLParam iniParam, List<StoreAppInfor> appList, List<StoreAppInfor> storeList, bool needStart, out string errMsg)
        {
            // Runs the shared loop for push type 1 and records each install as an ordinary local
            // app.
            return PatchPushInstall(PUSH_INSTALL, APIManagerDBDAL.APPTYPE_LOCAL, iniParam, appList, needStart, out errMsg);
        }

        /// <summary>
        /// 安装系统支撑应用（本地没有安装的），记录为需要推送激活码的系统应用
        /// </summary>
        public static bool PatchPushSysAppInstall(InitiaGLParam iniParam, List<StoreAppInfor> appList, List<StoreAppInfor> storeList, bool needStart, out string errMsg)
        {
            // Runs the same loop for push type 3. Saving as APPTYPE_PUSHSYS also lets
            // InstallStoreApp start these apps without a license check.
            return PatchPushInstall(PUSH_SYSAPP, APIManagerDBDAL.APPTYPE_PUSHSYS, iniParam, appList, needStart, out errMsg);
        }

        private static bool PatchPushInstall(string pushType, int appType, InitiaGLParam iniParam, List<StoreAppInfor> appList, bool needStart, out string errMsg)
        {
            errMsg = "";
            bool isOk = true;
            string appErrMsg;
            // Keys are lowercase app codes, hence the ToLower below. A system app already recorded
            // is skipped even when IsAppExistLocal does not find it.
            Hashtable sysApps = APIManagerDBDAL.GetLocalPushSysAppInfos(iniParam.ProductID);
            foreach (StoreAppInfor storeApp in appList)
            {
                if (storeApp.AppType != pushType || IsAppExistLocal(iniParam.ProductID, storeApp.AppCode) || sysApps.ContainsKey(storeApp.AppCode.ToLower()))
                {
                    continue;
                }

                // iniParam is reused for each app: AppCode here and AppName inside InstallStoreApp
                // are overwritten. The caller's object ends up holding the last app attempted.
                iniParam.AppCode = storeApp.AppCode;
                DealResult result = InstallStoreApp(InstallType.Add, iniParam, new LocalAppInfor(), needStart, appType, DealResult.增加应用成功, out appErrMsg);
                // One failure does not stop the loop. Example: three apps where the second fails
                // returns false with one error line, while the first and third stay installed.
                if (result != DealResult.增加应用成功)
                {
                    isOk = false;
                    errMsg += "【" + storeApp.AppCaption + "】" + appErrMsg + "\r\n";
                    FileOperatorDAL.WriteManageLog("推送安装应用失败：【" + storeApp.AppCaption + "】" + appErrMsg);
                }
            }
            return isOk;
        }

        /// <summary>
        /// 需要升级的本地应用（键为应用编码，值为应用商店的版本）
        /// </summary>
        public static Dictionary<string, string> RefreshUpdateAppCodes(string productId)
        {
            Dictionary<string, string> updateAppCodes = new Dictionary<string, string>();
            string serverVersion, downLoadURL;
            foreach (LocalAppInfor localApp in APIManagerDBDAL.GetLocalAppInfos(productId))
            {
                StoreAppInfor storeApp = APIManagerDBDAL.GetSingleStoreAppInfor(localApp.AppCode, productId);
                // Local apps missing from the store list are skipped. The indexer assignment keeps
                // the last version if two records share a code.
                if (storeApp != null && APIManagerDataDAL.IsAppNeedUpdate(localApp, storeApp, out serverVersion, out downLoadURL))
                {
                    updateAppCodes[localApp.AppCode] = serverVersion;
                }
            }
            return updateAppCodes;
        }

        /// <summary>
        /// 删除推送展示的应用（不在应用管理中展示，不卸载）
        /// </summary>
        public static bool UpdateSpecialPushShowApp(string appCode)
        {
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FAppCode", appCode);
                paras.Add("@FAppType", APIManagerDBDAL.APPTYPE_PUSHSHOW.ToString());
                // Only push-show rows are deleted and codes match case-insensitively, so an
                // installed app with the same code stays. The database file under SYS_PATH is
                // opened directly.
                new SQLliter(WebAPICommon.SYS_PATH + "kismobplatform.db").ExecuteSQL_Para("delete from t_ns_LocalAppInfo where lower(FAppCode)=lower(@FAppCode) and FAppType=@FAppType", paras);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false; nothing is thrown to the caller.
                FileOperatorDAL.WriteManageLog("删除推送展示应用失败：" + ex.Message);
                return false;
            }
        }

        #endregion
    }
}
