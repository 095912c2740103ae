/*
 * Keeps process-wide registries of one isolated AppDomain per app code and one ProxyObject per app
 * code and route, both keyed in lower case. LoadAppDomain must run for an app before LoadAppDll,
 * because CreateProxy looks the domain up in a dictionary that only LoadAppDomain creates.
 * LoadAppDll then creates the proxy inside that domain, loads and initializes the app's assembly,
 * and runs the app's install SQL and right setup for each account database.
 * GetProxyObjectByRouteName is the lookup the request handlers use, and UnLoadAppDLL,
 * UnLoadAppDomain and CleanAll undo the registrations.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// KIS移动服务平台应用程序集远程加载器/返回器
    /// </summary>
    public static class ReomoteLoader
    {
        /// <summary>
        /// 指定应用的程序集代理字典
        /// </summary>
        private static Dictionary<string, AppDomain> m_appDomainDic = null;

        /// <summary>
        /// 指定应用路由的代理类字典
        /// </summary>
        private static Dictionary<string, ProxyObject> m_proxyObjDic = null;
        
        #region 程序域调度实现
        /// <summary>
        /// 创建一个调用对象
        /// </summary>
        /// <param name="iniParam"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static ProxyObject CreateProxy(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";
            AppDomain tempAppDomain = null;
            // m_appDomainDic is null until LoadAppDomain has run once, and this call then throws;
            // an unknown app code returns null with an empty errMsg.
            if (m_appDomainDic.TryGetValue(iniParam.AppCode.ToLower(), out tempAppDomain))
            {
                try
                {
                    // The callback object is stored in the target domain under "domainarg" before
                    // the proxy is created there, so code in that domain can read it with
                    // AppDomain.GetData.
                    tempAppDomain.SetData("domainarg", iniParam.CallBackObj);
                    // The proxy is created inside the app's domain from the Utility assembly found
                    // at SysPath.
                    ProxyObject po = (ProxyObject)tempAppDomain.CreateInstanceFromAndUnwrap(iniParam.SysPath + "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.dll", "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.ProxyObject");
                    po.IsDebug = iniParam.IsDebug;
                    po.IniParam = iniParam;
                    return po;
                }
                catch(Exception e)
                {
                    errMsg ="创建跨域调用失败："+e.Message;              
                    return null;
                }
            }
            return null;
        }

        public static bool LoadAppDomain(string sysPath, string appCode)
        {
            try
            {
                // The private bin path keeps appCode's original case, while the dictionary key and
                // the domain name use the lower-cased code.
                string privateBinPath = sysPath + "\\AppService\\" + appCode;

                if (m_appDomainDic == null)
                {
                    m_appDomainDic = new Dictionary<string, AppDomain>();
                }

                appCode = appCode.ToLower();
                // An existing domain for the code is kept, and the call still returns true.
                if (!m_appDomainDic.ContainsKey(appCode.ToLower()))
                {                  
                    AppDomainSetup setup = new AppDomainSetup();
                    setup.PrivateBinPath = privateBinPath;
                    // Shadow copying loads the app's DLLs from copies, so the files on disk are
                    // not locked while the domain runs.
                    setup.ShadowCopyFiles = "true"; //允许影子复制

                    //创建程序域
                    AppDomain domain = AppDomain.CreateDomain(appCode, null, setup);

                    //因为程序域之间隔离，所以每隔程序域要定义事件
                    domain.UnhandledException += new UnhandledExceptionEventHandler(domain_UnhandledException);

                    m_appDomainDic.Add(appCode, domain);
                }
            }
            catch
            {
                // Any failure is reported only as false, with no message.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 处理程序域中未处理的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs, and errors while logging are swallowed so the handler itself does not
            // throw.
            try
            {
                Exception ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    FileOperatorDAL.WriteManageLog("程序域未被捕获的异常：\r\n" + ex.Message + "\r\n" + ex.Source + "\r\n" + ex.StackTrace);
                }
                else
                {
                    FileOperatorDAL.WriteManageLog("程序域未被捕获的异常：\r\n" + e.ExceptionObject.ToString());
                }
            }
            catch { }
        }

        #region 指定应用的初始化
        /// <summary>
        /// Creates the proxy, registers it under the lower-cased "appCode_routeName", loads the
        /// assembly (passing isEncrpyt through), initializes it, then sets up the account
        /// databases. A failed step returns false with errMsg, but the registration made before
        /// LoadAssembly is not undone here; UnLoadAppDLL removes it.
        /// </summary>
        public static bool LoadAppDll(InitiaGLParam iniParam, AppCfgInfor appInfor, string routeName, string dllName, bool isEncrpyt, out string errMsg)
        {
            errMsg = "";
            ProxyObject tempObj = CreateProxy(iniParam, out errMsg);
            if (tempObj == null)
            {
                return false;
            }

            if (m_proxyObjDic == null)
            {
                m_proxyObjDic = new Dictionary<string, ProxyObject>();
            }

            string appRouteKey = (iniParam.AppCode+"_"+routeName).ToLower();
            // If the key is already registered, the earlier proxy stays in the dictionary.
            if (!m_proxyObjDic.ContainsKey(appRouteKey))
            {
                m_proxyObjDic.Add(appRouteKey, tempObj);
            }

            if (!tempObj.LoadAssembly(dllName, isEncrpyt,out errMsg))
            {
                return false;
            }

            bool outIsControlError = false;
            if (!tempObj.InitiaDll(out errMsg, out outIsControlError))
            {
                // Errors the app reports as controlled are passed on unchanged; other errors get a
                // prefix naming the app.
                if (!outIsControlError)//控制下的异常去掉提示出现应用名称
                {
                    if (string.IsNullOrEmpty(iniParam.AppName) || iniParam.AppName.Length == 0)
                    {
                        errMsg = "加载应用异常:应用代码--" + iniParam.AppName + "\r\n" + errMsg;
                    }
                    else
                    {
                        errMsg = "加载应用异常:应用名称--" + iniParam.AppName + " 应用代码--" + iniParam.AppCode + "\r\n" + errMsg;
                    }
                }
                return false;
            }
            return InitiaDBAcctDatas(iniParam,appInfor,out errMsg);

        }

        /// <summary>
        /// Account databases are fetched only when the app ships InstallSql.sql in its AppPath or
        /// declares rights; an empty or missing database list means there is nothing to install and
        /// counts as success.
        /// </summary>
        private static bool InitiaDBAcctDatas(InitiaGLParam iniParam, AppCfgInfor appInfor, out string errMsg)
        {
            errMsg = string.Empty;
            string sqlFilePath = iniParam.AppPath + "\\InstallSql.sql";
            List<string> acctDBList = null;
            if (WebAPICommon.IsFileExist(sqlFilePath) || (appInfor.AppRightInforList != null && appInfor.AppRightInforList.Count > 0))
            {
                acctDBList = APIManagerDBDAL.GetInstallDBList(iniParam.ProductID, iniParam.AppCode, out errMsg, iniParam.PID);
            }

            if (acctDBList == null || acctDBList.Count == 0)
            {
                return true;
            }
            if (WebAPICommon.IsFileExist(sqlFilePath))
            {
                if (!DealInstallSql(sqlFilePath, iniParam.ProductID, iniParam.AppCode, acctDBList, out errMsg))
                {
                    return false;
                }
            }

            #region 处理应用的用户权限
            if (appInfor.AppRightInforList != null && appInfor.AppRightInforList.Count > 0)
            {
                // Rights are keyed by the value GetAppCodeNum derives from the app code, not by
                // the code itself.
                string appCodeNum = WebAPICommon.GetAppCodeNum(iniParam.AppCode);
                AddAppRight(appInfor, iniParam.ProductID, acctDBList, appCodeNum);
            }
            #endregion

            // Right setup reports no result, so it cannot turn the load into a failure.
            return true;
        }

        private static bool DealInstallSql(string filePath, string productId, string appCode, List<string> acctDBList, out string errMsg)
        {
            errMsg = "";
            try
            {
                //初始化指定应用在安装时需要的账套库的SQL语句（APIManager-DRAVEZA Cloud)
                //处理前需要根据应用删除原有记录
                APIManagerDBDAL.DeleteAppBindingAcct(appCode, out errMsg);
                //处理实际账套相关sql
                string sqlStr = FileOperatorDAL.ReadTxtFile(filePath);
                // The out messages from these calls overwrite one another and are not checked;
                // only an exception makes this method return false, with errMsg replaced by the
                // exception text.
                DRAVEZAManagerBizDBDAL.ExecuseAppBuzSql(productId,sqlStr, acctDBList, out errMsg);
                //记录应用和账套库的关系
                APIManagerDBDAL.AddAppBindingAcct(appCode, acctDBList, out errMsg);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "执行指定应用在安装时需要执行的sql语句异常：" + e.Message;
                return false;
            }
        }

        /// <summary>
        /// 添加用户权限
        /// </summary>
        private static void AddAppRight(AppCfgInfor appInfor, string productId, List<string> acctDBList, string appCodeNum)
        {
            string msg = "";
            // Every out message is ignored, so a failing database does not stop the others.
            foreach (string dbId in acctDBList)
            {
                DRAVEZAManagerBizDBDAL.DeleteAppRigth(productId, dbId, appCodeNum, out msg);//这里先要删除应用权限一次，因为设置权限位数多会出现 属性“G10003”由于重复存在，无法完成添加操作
                DRAVEZAManagerBizDBDAL.AddAppRigth(productId, dbId, appCodeNum, appInfor.AppName, out msg);//1.添加模块
                //处理应用下的权限项
                foreach (AppCfgRightInfor appRightInfor in appInfor.AppRightInforList)
                {
                    DRAVEZAManagerBizDBDAL.AddAppRigthItem(productId, dbId, appCodeNum, appRightInfor.RightCode, appRightInfor.RightMask, appRightInfor.Name, appRightInfor.Description, out msg);//应用添加权限
                    // Each right item goes to group 90002, and items with RightCode 1, 8 or 9 also
                    // go to group 90001. Example: codes 1 and 3 give group 90001 one entry (1) and
                    // group 90002 two (1 and 3) in every account database.
                    switch (appRightInfor.RightCode)
                    {
                        case "1":
                        case "8":
                        case "9":
                            DRAVEZAManagerBizDBDAL.AddRightGroup(productId, "90001", dbId, appCodeNum, appRightInfor.RightCode, out msg);//系统管理员
                            break;
                        default:
                            break;
                    }
                    DRAVEZAManagerBizDBDAL.AddRightGroup(productId, "90002", dbId, appCodeNum, appRightInfor.RightCode, out msg);//默认用户
                }
            }
        }
        #endregion

        /// <summary>
        /// 判断指定应用的程序集域是否已经加载
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        public static bool IsExistAppDomain(string appCode)
        {
            if (m_appDomainDic == null)
            {
                return false;
            }

            // Case-insensitive check that matches the lower-cased keys written by LoadAppDomain.
            return m_appDomainDic.ContainsKey(appCode.ToLower());
        }

        /// <summary>
        /// 卸载指定应用的程序集域
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        public static bool UnLoadAppDomain(string appCode)
        {
            try
            {

                if (m_appDomainDic == null)
                {
                    return true;
                }

                appCode = appCode.ToLower();
                AppDomain tempAppDomain = null;
                if (m_appDomainDic.TryGetValue(appCode, out tempAppDomain))
                {
                     
                    // The entry is removed only after Unload succeeds; if Unload throws, the entry
                    // stays and false is returned. Proxies registered for the app in m_proxyObjDic
                    // are not removed here.
                    AppDomain.Unload(tempAppDomain);
                    m_appDomainDic.Remove(appCode);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion


        #region 程序集的调用与调度处理
        /// <summary>
        /// 指定应用的读取
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="routeName"></param>
        /// <returns></returns>
        public static ProxyObject GetProxyObjectByRouteName(string appCode, string routeName)
        {
            // Lookup is case-insensitive because the key is lower-cased the same way as in
            // LoadAppDll; null means the route was never loaded or has been unloaded.
            string appRouteKey = (appCode + "_" + routeName).ToLower();
            if (m_proxyObjDic != null && m_proxyObjDic.ContainsKey(appRouteKey))
            {
                return m_proxyObjDic[appRouteKey];
            }
            return null;
        }

        /// <summary>
        /// 卸载指定应用的程序集代理类
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        public static bool UnLoadAppDLL(string appCode, string routeName)
        {
            try
            {
                if (m_proxyObjDic == null)
                {
                    return true;
                }
                string appRouteKey = (appCode + "_" + routeName).ToLower();
               
                if (m_proxyObjDic.ContainsKey(appRouteKey))
                {
                    string errmsg = "";
                    // The proxy is removed even when UnInitiaDll fails; that failure is only
                    // logged.
                    if (!m_proxyObjDic[appRouteKey].UnInitiaDll(out errmsg))
                    {
                        FileOperatorDAL.WriteManageLog("服务停止异常：" + errmsg);
                    }
                    m_proxyObjDic.Remove(appRouteKey);
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 清理所有缓存数据
        /// </summary>
        public static void CleanAll()
        {
            // Only forgets the entries: domains are not unloaded and UnInitiaDll is not called, so
            // UnLoadAppDLL and UnLoadAppDomain must be used first when those effects are needed.
            if (m_appDomainDic != null)
            {
                m_appDomainDic.Clear();
            }
            if (m_proxyObjDic != null)
            {
                m_proxyObjDic.Clear();
            }
        }
    }
}
