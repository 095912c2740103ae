/*
 * Starts a Web API service from the command line and keeps it running until Ctrl+C. It takes the
 * port and system folder as arguments. It prepares the local database, builds the start parameters
 * from app settings, then runs in order: a stop, a start with GetSysSerInfo as callback, inner
 * start, licence code downloads and checks, and user start. Each failure step only prints its
 * error text, and startup continues.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Enter;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace WebApiServer
{
    /// <summary>
    /// 控制台启动WebAPI服务（同桌面程序的服务启动）：mono WebApiServer.exe 端口 系统目录
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono WebApiServer.exe <port> <sys folder>");
                // Fewer than two arguments prints usage and exits with code 1.
                return 1;
            }
            string port = args[0];
            string sysPath = args[1];
            // Adds a trailing separator. Example: "/opt/sys" becomes "/opt/sys/".
            if (!sysPath.EndsWith("/") && !sysPath.EndsWith("\\"))
            {
                sysPath += "/";
            }
            WebAPICommon.SYS_PATH = sysPath;
            string productId = ConfigurationManager.AppSettings["ProductID"];

            //本地应用数据库（应用名称、本地应用、许可）
            string errText;
            // Short-circuits: UpdateDBSet runs only when CreateDB succeeds, and the message shows
            // whichever errText was set last.
            if (!(APIManagerDBDAL.CreateDB(out errText) && APIManagerDBDAL.UpdateDBSet(out errText)))
            {
                Console.WriteLine("kismobplatform.db: " + errText);
            }

            InitiaGLParam iniParam = new InitiaGLParam
            {
                AppCode = string.Empty,
                ProductID = productId,
                SerEID = ConfigurationManager.AppSettings["EID"],
                SysPath = sysPath,
                PlatAuth = "1",
                SerPort = port,
                AppServerIP = ConfigurationManager.AppSettings["AppServerUrl"],
                DicInfo = new Dictionary<string, string>()
            };

            ServiceSwitch serviceSwitch = new ServiceSwitch();
            // Stop is called before Start; its error text is overwritten and not checked.
            serviceSwitch.Stop(out errText);
            // GetSysSerInfo is passed as a method, so its values, including currdate, are built
            // fresh on each call instead of once at startup.
            serviceSwitch.Start(port, GetSysSerInfo, out errText);
            if (!serviceSwitch.StartInner(iniParam, out errText))
            {
                Console.WriteLine("StartInner: " + errText);
            }

            //应用许可检查：单独授权、免费、系统应用编码，再逐个验证应用许可
            APILicenseManager.DownLoadAloneAppCodes(productId);
            APILicenseManager.DownLoadFreeAppCodes(productId);
            APILicenseManager.DownLoadSysAppCodes(productId);
            Dictionary<string, int> leaveDays;
            bool needRefresh;
            // SerVersion, SerProSNO and SerSoftCode are read from iniParam after StartInner has
            // run with it.
            serviceSwitch.CheckAPIListLicense(productId, iniParam.SerVersion, iniParam.SerProSNO, iniParam.SerSoftCode, DateTime.Now, out leaveDays, out needRefresh);

            if (!serviceSwitch.StartUser(iniParam, out errText))
            {
                Console.WriteLine("StartUser: " + errText);
            }

            Console.WriteLine("Web API server: http://localhost:" + port + "/  (Ctrl+C stops)");
            ManualResetEvent stopped = new ManualResetEvent(false);
            // Setting e.Cancel keeps the process alive after Ctrl+C. The wait then ends and Stop
            // runs before exit code 0.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            stopped.WaitOne();
            serviceSwitch.Stop(out errText);
            return 0;
        }

        /// <summary>
        /// 服务通信信息（安全检查用）
        /// </summary>
        private static Dictionary<string, string> GetSysSerInfo()
        {
            // Returns a new dictionary on every call; app-setting values are re-read each time.
            return new Dictionary<string, string>
            {
                { "currdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "productid", ConfigurationManager.AppSettings["ProductID"] },
                { "signkey", ConfigurationManager.AppSettings["SignKey"] },
                { "setseconds", "3600" },
                { "localip", "" },
                { "pcname", Environment.MachineName },
                { "eid", ConfigurationManager.AppSettings["EID"] },
                { "checksecurity", ConfigurationManager.AppSettings["CheckSecurity"] }
            };
        }
    }
}
