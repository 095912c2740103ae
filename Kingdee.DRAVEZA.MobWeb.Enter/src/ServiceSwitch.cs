/*
 * Hosts a Web API server on a background thread and loads and unloads the app modules it serves.
 * Start stops any previous host, configures WebAPIStart with the port and callback, and runs
 * StartServer on the thread held in m_apiThread. StartInner loads the "App000000" module from
 * SysWebAPIConfig.xml, while StartUser reads the main config under WebAPICommon.SYS_PATH and
 * starts each app that has a routed detail or is a system app. The license methods stop a failing
 * app by setting its NeedRoute values to "0" and saving the config back, so the next user load
 * skips it. The stop paths release DLLs and app domains through ReomoteLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Policy;
using System.Threading;

using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;

namespace Kingdee.DRAVEZA.MobWeb.Enter
{
    /// <summary>
    /// M1服务应用程序启动器
    /// </summary>
    public class ServiceSwitch
    {
        /// <summary>
        /// Thread that runs WebAPIStart.StartServer. StopAPIThread always resets it to null, so
        /// each Start builds a new thread.
        /// </summary>
        private Thread m_apiThread = null;

        /// <summary>
        /// 启动
        /// </summary>
        public bool Start(string serPort, GetSysSerInfoHanlder getSysSerInfo, out string errMsg)
        {
            errMsg = "";
            // Unloads user and inner modules, releases all services and stops the server first, so
            // a repeated Start does not leave an old thread or old domains loaded.
            StopAPIThread();
            // Must come before the thread starts, because StartAPI calls StartServer with whatever
            // WebAPIStart holds at that moment.
            WebAPIStart.InitiaConfig(serPort, getSysSerInfo);
            StartAPIThread();

            // Returns true without checking the steps above; errors inside StartServer occur on
            // the background thread and never reach errMsg.
            return true;
        }

        /// <summary>
        /// 加载（启动）内置系统服务
        /// </summary>
        public bool StartInner(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";

            // InitiaInnerAPIInfor catches its own exceptions and turns them into false plus
            // errMsg.
            return InitiaInnerAPIInfor(iniParam, out errMsg);
        }

        /// <summary>
        /// 加载（启动）用户应用服务
        /// </summary>
        public bool StartUser(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";
            try
            {
                // errMsg may be set even when true is returned, because InitiaUserAPIInfor passes
                // it to PostAllBindFrontInfor last.
                return InitiaUserAPIInfor(iniParam, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = "启动异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public bool Stop(out string errMsg)
        {
            errMsg = "";

            try
            {
                // Runs the same shutdown sequence Start uses, and leaves m_apiThread null so a
                // later Start creates a new thread.
                StopAPIThread();
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 云之家平台权限到期，强制关闭
        /// </summary>
        public bool BreakByPlatValid(string productId)
        {
            try
            {
                string errMsg = string.Empty;

                // A null config means the file could not be read, and that is reported as false.
                WebAPICfg oldCfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
                if (oldCfg == null)
                {
                    return false;
                }

                // An empty app list is treated as nothing to stop.
                if (oldCfg.AppInforList == null || oldCfg.AppInforList.Count == 0)
                {
                    return true;
                }

                foreach (AppCfgInfor appItem in oldCfg.AppInforList)
                {
                    // Standalone and system apps are exempt from this platform shutdown.
                    if (APILicenseManager.IsAloneApp(appItem.AppCode) || APILicenseManager.IsSysApp(appItem.AppCode))
                    {
                        continue;
                    }

                    //停止本地应用服务
                    APIManagerEnter.SetDBLocalAppInfoToStop(productId, appItem.AppCode); //修改平台服务信息

                    //更新服务配置参数
                    foreach (AppCfgDetailInfor itemInfor in appItem.AppDetailInforList)
                    {
                        // InitiaUserAPIInfor starts a non-system app only if some detail has
                        // NeedRoute "1", so setting every detail to "0" keeps the app down after a
                        // restart.
                        itemInfor.NeedRoute = "0";

                        //释放资源
                        ReomoteLoader.UnLoadAppDLL(appItem.AppCode, itemInfor.RouteName);
                    }

                    //释放服务
                    ReomoteLoader.UnLoadAppDomain(appItem.AppCode);

                    //记录日志
                    FileOperatorDAL.WriteManageLog("【" + appItem.AppName + "】：由于应用模块验权失败，服务被关闭！");
                }

                //更新本地API源数据中本地服务API的启动停止状态参数
                WebAPIConfigDAL.SaveWebAPICfg(oldCfg, WebAPICommon.SYS_PATH, out errMsg);

                // Reached after the save call; the errMsg from SaveWebAPICfg is not checked before
                // returning true.
                return true;
            }
            catch (Exception ex)
            {
                // Changes made to oldCfg before the exception are not saved, since the save comes
                // after the loop.
                FileOperatorDAL.WriteManageLog("停止web api 异常：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 检查应用模块是否已得到授权（包含检查当前是否有效和剩余使用天数）
        /// </summary>
        public void CheckAPIListLicense(string productId, string productVer, string productSerialNO, string softCode, DateTime serverDate,
                                    out Dictionary<string, int> leaveDaysDic, out bool needRefresh)
        {
            // Holds remaining days keyed by AppCode. A duplicate AppCode makes Add throw, and the
            // catch then returns without saving.
            leaveDaysDic = new Dictionary<string, int>();
            needRefresh = false;
            string errMsg = "";

            try
            {
                WebAPICfg infoCfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
                if (infoCfg == null || infoCfg.AppInforList == null || infoCfg.AppInforList.Count == 0)
                {
                    // Empty or unreadable config leaves an empty dictionary and needRefresh false.
                    return;
                }

                List<AppCfgInfor> otherAddAppInfor = new List<AppCfgInfor>();
                UsufructType usufructType = UsufructType.utUnknow;
                // Set by every CheckAppLicense call through its out parameter, so each entry holds
                // the value from that app's own check.
                int leaveDays = 0;

                foreach (AppCfgInfor appItem in infoCfg.AppInforList)
                {
                    // Apps with no details, and standalone, free or system apps, are not checked
                    // and get no dictionary entry.
                    if (appItem.AppDetailInforList == null || appItem.AppDetailInforList.Count == 0
                        || APILicenseManager.IsAloneApp(appItem.AppCode) || APILicenseManager.IsFreeApp(appItem.AppCode) || APILicenseManager.IsSysApp(appItem.AppCode))
                    {
                        continue;
                    }

                    if (!APIManagerEnter.IsAppExistLocal(productId, appItem.AppCode))
                    {
                        // Apps not registered locally for productId are kept aside and removed
                        // from the config before it is saved.
                        otherAddAppInfor.Add(appItem);
                        continue;
                    }

                    //验证本地应用服务，并获取权限类型
                    if (!APILicenseManager.CheckAppLicense(productVer, productSerialNO, softCode, appItem.AppCode, serverDate,
                                        out usufructType, out leaveDays, out errMsg))
                    {
                        //停止本地服务
                        APIManagerEnter.SetDBLocalAppInfoToStop(productId, appItem.AppCode); //修改平台服务信息

                        //更新服务配置参数
                        foreach (AppCfgDetailInfor itemInfor in appItem.AppDetailInforList)
                        {
                            // Marks every route off. Unlike BreakByPlatValid, this branch leaves
                            // the app's loaded DLLs and domain in place.
                            itemInfor.NeedRoute = "0";
                        }

                        //记录日志
                        FileOperatorDAL.WriteManageLog("【" + appItem.AppName + "】：由于应用验权失败，服务被关闭！\r\n" + errMsg);

                        // Tells the caller that at least one app was switched off.
                        needRefresh = true;
                    }

                    // Runs for failed apps too, so a stopped app still reports the days its check
                    // returned.
                    leaveDaysDic.Add(appItem.AppCode, leaveDays);
                }

                if (otherAddAppInfor.Count > 0)
                {
                    //移除用于添加的其他服务配置
                    foreach (AppCfgInfor item in otherAddAppInfor)
                    {
                        // The removals wait until after the main foreach, because removing items
                        // while enumerating AppInforList would modify the collection
                        // mid-enumeration.
                        infoCfg.AppInforList.Remove(item);
                    }
                }

                //更新本地API源数据中本地服务API的启动停止状态参数
                WebAPIConfigDAL.SaveWebAPICfg(infoCfg, WebAPICommon.SYS_PATH, out errMsg);

            }
            catch (Exception ex)
            {
                // Outputs keep any entries and needRefresh value set before the exception, and the
                // config is not saved.
                FileOperatorDAL.WriteManageLog("应用API License检查：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                return;
            }
        }

        #region 服务管理

        /// <summary>
        /// 停止（启动）内置系统服务
        /// </summary>
        public bool StopInner(out string errMsg)
        {
            errMsg = string.Empty;

            try
            {
                // ResureInnerAPIInfor logs its own failures and returns false; that bool is not
                // used, so this returns true unless something escapes it.
                ResureInnerAPIInfor();
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "关闭系统内置服务异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 停止（启动）用户应用服务
        /// </summary>
        public bool StopUser(out string errMsg)
        {
            errMsg = string.Empty;

            try
            {
                // Like StopInner, the bool result of ResureUserAPIInfor is not used here.
                ResureUserAPIInfor();
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "关闭系统内置服务异常：" + ex.Message;
                return false;
            }
        }

        #region System API Methods

        /// <summary>
        /// 加载内置系统服务
        /// </summary>
        private bool InitiaInnerAPIInfor(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";

            try
            {
                //加载服务配置信息
                WebAPICfg appCfg = WebAPIConfigDAL.LoadWebAPICfgByFileName(WebAPICommon.SYS_PATH, "SysWebAPIConfig.xml", out errMsg);
                // errMsg carries the loader's message when the config cannot be read.
                if (appCfg == null)
                {
                    return false;
                }

                // The app code is matched case-insensitively, and a missing entry counts as
                // success with nothing loaded.
                AppCfgInfor appInforItem = appCfg.AppInforList.Where(t => t.AppCode.ToLower() == "App000000".ToLower()).FirstOrDefault();
                if (appInforItem == null)
                {
                    return true;
                }

                //加载服务
                ReomoteLoader.LoadAppDomain(WebAPICommon.SYS_PATH, "App000000");
                // A null AppDetailInforList throws and is reported through the outer catch as a
                // start exception.
                foreach (AppCfgDetailInfor appItemInfor in appInforItem.AppDetailInforList)
                {
                    // Details marked "0" get neither a route nor a DLL load.
                    if (appItemInfor.NeedRoute == "0")
                    {
                        continue;
                    }

                    // An exception for one detail is swallowed and the loop moves on, but a false
                    // return from LoadAppDll ends the whole load.
                    try
                    {
                        // The route is added before its DLL is loaded; any errMsg from AddRoute is
                        // replaced by LoadAppDll's.
                        WebAPIStart.AddRoute("App000000", appItemInfor.RouteName, appItemInfor.RouteName, out errMsg);

                        iniParam.AppCode = "App000000";
                        iniParam.AppName = "系统基础服务";
                        // iniParam is changed in place and the caller keeps these values; for
                        // example, a SysPath of C:\Sys gives C:\Sys\AppService\App000000.
                        iniParam.AppPath = iniParam.SysPath + "\\AppService\\" + iniParam.AppCode.ToString();

                        if (!ReomoteLoader.LoadAppDll(iniParam, appInforItem,
                                                      appItemInfor.RouteName, appItemInfor.DllName, appItemInfor.IsEncrypt,
                                                      out errMsg))
                        {
                            // Unloads only this route's DLL and then the whole App000000 domain,
                            // so later details are not tried.
                            ReomoteLoader.UnLoadAppDLL("App000000", appItemInfor.RouteName);
                            ReomoteLoader.UnLoadAppDomain("App000000");
                            FileOperatorDAL.WriteManageLog("启动系统基础服务失败：原因" + appItemInfor.DllName + " 加载失败！" + errMsg);
                            return false;
                        }
                    }
                    catch
                    {
                    }
                }
                // The success line is written only in debug mode.
                if (iniParam.IsDebug)
                {
                    FileOperatorDAL.WriteManageLog("启动系统基础服务成功！");
                }
                return true;
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("系统基础服务启动异常：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                errMsg = "启动系统基础服务异常:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 加载用户应用服务
        /// </summary>
        private bool InitiaUserAPIInfor(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";

            try
            {
                //加载服务配置信息
                WebAPICfg appCfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
                if (appCfg == null)
                {
                    return false;
                }
                // Runs before the empty-list check, so it receives the config even when no apps
                // are configured.
                APIManagerEnter.ServerStartSet(appCfg);

                if (appCfg.AppInforList == null || appCfg.AppInforList.Count == 0)
                {
                    return true;
                }
                bool isExistStart = false;
                foreach (AppCfgInfor appInforItem in appCfg.AppInforList)
                {
                    if (appInforItem.AppDetailInforList == null || appInforItem.AppDetailInforList.Count == 0)
                    {
                        continue;
                    }

                    //启动[需要验权]或[为系统服务]的服务
                    AppCfgDetailInfor appDetailInfor = appInforItem.AppDetailInforList.Where(appItemInfor => appItemInfor.NeedRoute == "1").FirstOrDefault();
                    // Starts an app if any detail has NeedRoute "1", or if it is a system app
                    // whatever its flags. For example, a non-system app whose details are "0" and
                    // "0" is skipped.
                    if (appDetailInfor != null || APILicenseManager.IsSysApp(appInforItem.AppCode))
                    {
                        try
                        {
                            // iniParam is shared across iterations, so after the loop AppCode
                            // holds the last app attempted.
                            iniParam.AppCode = appInforItem.AppCode;
                            // The result is not checked; only an exception counts the app as not
                            // started.
                            APIManagerEnter.StartSingleAppByPath(iniParam, out errMsg);//单个应用启动
                        }
                        catch
                        {
                            continue;
                        }

                        // Set only when StartSingleAppByPath did not throw.
                        isExistStart = true;
                    }
                }

                //用于输出是否存在启动的情况
                if (isExistStart == false)
                {
                    // The no-services message is written only in debug mode.
                    if (iniParam.IsDebug)
                    {
                        FileOperatorDAL.WriteManageLog("没有需要启动的服务！");
                    }
                }

                //云之家特殊处理 记录发起启动服务后的推送信息
                APIManagerEnter.PostAllBindFrontInfor(iniParam.SerEID, iniParam.ProductID, iniParam.PlatVersion, iniParam.SerVersion,
                                                     iniParam.AppServerIP, iniParam.NetID, out errMsg);

                // Returns true even if PostAllBindFrontInfor fails, and its message stays in
                // errMsg.
                return true;
            }
            catch (Exception ex)
            {
                // errMsg is replaced here, so the caller sees the exception text rather than any
                // earlier message.
                FileOperatorDAL.WriteManageLog("启动本地应用服务出错：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                errMsg = "启动本地应用服务异常:" + ex.Message;
                return false;
            }
        }

        #endregion

        #region Private Methods

        private void StartAPIThread()
        {
            if (m_apiThread == null)
            {
                // A Thread can be started only once, so Start relies on StopAPIThread having
                // cleared the field beforehand.
                m_apiThread = new Thread(StartAPI);
                // A background thread does not keep the process alive once foreground threads end.
                m_apiThread.IsBackground = true;
            }
            m_apiThread.Start();
        }

        private void StartAPI()
        {
            WebAPIStart.StartServer();
        }

        private void StopAPIThread()
        {
            // Shutdown order is user modules, inner module, CleanAll, server stop, then thread
            // abort; an exception at any step skips the remaining steps and is swallowed.
            try
            {
                //关闭（停止）外部服务
                ResureUserAPIInfor();

                //关闭（停止）内部服务
                ResureInnerAPIInfor();
                
                //释放所有服务
                ReomoteLoader.CleanAll();

                WebAPIStart.StopServer();

                if (m_apiThread != null)
                {
                    m_apiThread.Abort();
                }
            }
            catch
            {
            }
            finally
            {
                // Cleared even after a failure, so the next StartAPIThread always builds a new
                // thread.
                m_apiThread = null;
            }
        }

        /// <summary>
        /// 释放内置系统的服务
        /// </summary>
        private bool ResureInnerAPIInfor()
        {
            string errMsg;

            try
            {
                //加载服务配置信息
                errMsg = string.Empty;
                // Reads the same SysWebAPIConfig.xml that InitiaInnerAPIInfor loads from, so the
                // same routes are released.
                WebAPICfg appCfg = WebAPIConfigDAL.LoadWebAPICfgByFileName(WebAPICommon.SYS_PATH, "SysWebAPIConfig.xml", out errMsg);
                if (appCfg == null)
                {
                    return false;
                }

                //获取
                AppCfgInfor appInforItem = appCfg.AppInforList.Where(t => t.AppCode.ToLower() == "App000000".ToLower()).FirstOrDefault();
                if (appInforItem == null)
                {
                    // No App000000 entry means nothing was loaded, which counts as success.
                    return true;
                }

                //释放程序集
                foreach (AppCfgDetailInfor appItemInfor in appInforItem.AppDetailInforList)
                {
                    // Every route DLL is unloaded, whatever its NeedRoute value.
                    ReomoteLoader.UnLoadAppDLL("App000000", appItemInfor.RouteName);
                }
                // The domain is unloaded only after all its DLLs.
                ReomoteLoader.UnLoadAppDomain("App000000");
                
                return true;
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("停止系统基础应用服务异常：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// 释放用户应用的服务
        /// </summary>
        private bool ResureUserAPIInfor()
        {
            try
            {
                //加载服务配置信息
                string errMsg = string.Empty;
                WebAPICfg appCfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
                if (appCfg == null)
                {
                    return false;
                }

                // Nothing configured means nothing to release.
                if (appCfg.AppInforList == null || appCfg.AppInforList.Count == 0)
                {
                    return true;
                }

                //释放程序集
                foreach (AppCfgInfor appInforItem in appCfg.AppInforList)
                {
                    // A null AppDetailInforList throws into the catch, and apps after it are not
                    // unloaded.
                    foreach (AppCfgDetailInfor appItemInfor in appInforItem.AppDetailInforList)
                    {
                        ReomoteLoader.UnLoadAppDLL(appInforItem.AppCode, appItemInfor.RouteName);
                    }
                    // Each app's domain is unloaded after its route DLLs, matching the order used
                    // for the inner module.
                    ReomoteLoader.UnLoadAppDomain(appInforItem.AppCode);
                }

                return true;
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("退出web api 异常：\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }

        }

        #endregion

        #endregion
    }
}
