/*
 * Owns the single self-hosted Web API server of the process. InitiaConfig builds the shared
 * configuration and maps the fixed router, ping and auth routes. AddRoute and RemoveRoute then add
 * or remove one route per app route, each served by an OuterRouteMessageHandler. StartServer opens
 * the server and blocks its thread, and StopServer clears the routes and closes the server;
 * AddRoute depends on the configuration and the system-info delegate that InitiaConfig stores.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.SelfHost;
using System.Web.Http;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// KIS移动服务平台WebAPI启动（用于加载服务和处理接口）
    /// </summary>
    public static class WebAPIStart
    {
        /// <summary>
        /// SSH驻留服务
        /// </summary>
        private static HttpSelfHostServer m_hostServer = null;

        /// <summary>
        /// 自管理服务的配置
        /// </summary>
        public static HttpSelfHostConfiguration m_hostConfig = null;

        /// <summary>
        /// 获取WebAPI通信信息
        /// </summary>
        private static GetSysSerInfoHanlder m_getSysSerInfo = null;


        /// <summary>
        /// 初始化相关配置信息
        /// </summary>
        /// <param name="apiPort"></param>
        public static void InitiaConfig(string apiPort, GetSysSerInfoHanlder getSysSerInfo)
        {
            // Request bodies and buffers are capped at 1 MiB (1048576 bytes); the self-host
            // refuses larger messages.
            int MaxContentLength = 1048576;//1M 
            // The configuration is created only once; later calls reuse it, so a different apiPort
            // passed later is ignored.
            if (m_hostConfig == null)
            {
                m_hostConfig = new HttpSelfHostConfiguration("http://localhost:" + apiPort + "/")
                {
                    MaxBufferSize = MaxContentLength,
                    MaxReceivedMessageSize = MaxContentLength
                };
            }

            if (m_hostConfig == null)
            {
                return;
            }
            // Global handlers are reset before MyMessageHandler is added, so repeated calls leave
            // only one instance.
            m_hostConfig.MessageHandlers.Clear();
            m_hostConfig.MessageHandlers.Add(new MyMessageHandler());

            m_getSysSerInfo = getSysSerInfo;
            //Action路由的初始化
            m_hostConfig.Routes.MapHttpRoute("actiondefault", "Webapi/Router", null, null, new ActionRouteMessageHandler(m_getSysSerInfo));
            m_hostConfig.Routes.MapHttpRoute("actionPing", "Webapi/Ping", null, null, new PingRouteMessageHandler());
            m_hostConfig.Routes.MapHttpRoute("serviceauth", "Service/Auth", null, null, new AuthRouteMessageHandler());
        }

        /// <summary>
        /// 是否加载了服务(当在线开启后，只是Close掉服务，但控制器管理器会一直运行，直到停止程序)
        /// </summary>
        /// <returns></returns>
        public static bool IsBaseServerStart()
        {
            return m_hostConfig != null;
        }

        /// <summary>
        /// 添加路由
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="routeName"></param>
        /// <returns></returns>
        public static bool AddRoute(string appCode, string routeName,string routePath, out string errMsg)
        {
            errMsg = "";
            // Returns false with an empty message when InitiaConfig has not run.
            if (m_hostConfig == null)
            {
                return false;
            }

            try
            {
                // The route name appCode_routeName is the name RemoveRoute deletes, and a name
                // already in use makes MapHttpRoute throw, which is reported through errMsg. The
                // template has four segments, so a matching path splits into the five parts
                // InitiaBaseData expects. The segment after the app code becomes the route name
                // for the proxy lookup, so routePath must equal the routeName given to
                // ReomoteLoader.LoadAppDll for requests to reach the app.
                m_hostConfig.Routes.MapHttpRoute(appCode + "_" + routeName, appCode + "/" + routePath + "/{controller}/{action}", null, null, new OuterRouteMessageHandler(m_getSysSerInfo));
                return true;
            }
            catch (Exception e)
            {
                errMsg = "添加路由失败：" + routeName + "--" + e.Message;
                return false;
            }
        }


        /// <summary>
        /// 移除路由
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="routeName"></param>
        public static void RemoveRoute(string appCode, string routeName)
        {
            if (m_hostConfig == null)
            {
                return;
            }
            try
            {
                // Returns silently whether or not the route existed.
                m_hostConfig.Routes.Remove(appCode + "_" + routeName);
            }
            catch { }
        }





        /// <summary>
        /// 停止服务
        /// </summary>
        public static void StopServer()
        {
            try
            {
                if (m_hostServer == null)
                {
                    return;
                }
                // Configuration is the shared m_hostConfig, so this also drops the fixed routes
                // from InitiaConfig; InitiaConfig and AddRoute have to run again before a
                // restarted server serves them.
                m_hostServer.Configuration.Routes.Clear();
                m_hostServer.CloseAsync().Wait();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public static void StartServer()
        {
            try
            {

                // Uses whatever m_hostConfig holds, so InitiaConfig must run first.
                m_hostServer = new HttpSelfHostServer(m_hostConfig);
                m_hostServer.OpenAsync().Wait();
                // Blocks this thread forever after opening, so StartServer has to run on a
                // dedicated thread. It ends only through an exception such as a thread abort,
                // which is not logged.
                while (true)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                if (!(e is System.Threading.ThreadAbortException))
                {
                    FileOperatorDAL.WriteManageLog("启动WebAPI服务失败：" + e.GetBaseException().Message);
                }
            }
        }

    }
}
