/*
 * Builds a new temp sys folder in which system app App000000 loads the account-manager DLL, starts
 * the server on it, and posts Router calls to it. The constructor copies the DLLs, writes both
 * WebAPI config XML files, points the static WebAPICommon.SYS_PATH at the folder and creates the
 * API manager database; it throws if that fails. Start must run before Call: it starts the switch
 * on the port shared by the process, then StartInner. Dispose stops the switch and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Enter;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq;

namespace AcctManager.Tests
{
    /// <summary>
    /// A sys folder whose system app App000000 is 014's DLL, and the server started on it through ServiceSwitch (loopback).
    /// </summary>
    internal sealed class AcctServer : IDisposable
    {
        /// <summary>
        /// The trailing "/" is needed because later paths are joined with plain "+" (SysPath +
        /// "AppService/..."). The Guid gives each instance its own folder, so the File.Copy calls
        /// below, which do not overwrite, find no existing files.
        /// </summary>
        public readonly string SysPath = Path.Combine(Path.GetTempPath(), "acctsrv-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly ServiceSwitch Switch = new ServiceSwitch();
        private readonly HttpClient m_client = new HttpClient();
        // WebAPIStart keeps the host configuration (and so the port) of its first start for the whole process
        private static readonly int m_port = FreePort();

        public AcctServer()
        {
            string binDir = AppDomain.CurrentDomain.BaseDirectory;
            string appDir = SysPath + "AppService/App000000/";
            Directory.CreateDirectory(appDir);
            // ReomoteLoader creates the app's proxy from SYS_PATH; the app's domain finds its DLLs in the app folder
            File.Copy(Path.Combine(binDir, "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.dll"), SysPath + "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.dll");
            // Every DLL in the test output is copied, the test assembly included, so the app
            // folder holds the controller DLL named below together with everything it references.
            foreach (string dll in Directory.GetFiles(binDir, "*.dll"))
            {
                File.Copy(dll, appDir + Path.GetFileName(dll));
            }
            WebAPICfg sysCfg = new WebAPICfg();
            AppCfgInfor app = new AppCfgInfor { AppCode = "App000000", AppName = "AcctManager", AllowDel = "0", AllowStop = "0" };
            // RouteName "acct" is the third segment of the method name that Call sends
            // (X.App000000.acct.AcctManageControler.action), and DllName is the assembly loaded
            // for it.
            app.AppDetailInforList.Add(new AppCfgDetailInfor { RouteName = "acct", NeedRoute = "1", DllName = "Kingdee.DRAVEZA.MobWeb.AcctManager.dll" });
            sysCfg.AppInforList.Add(app);
            WebAPICommon.SaveCfgToXml(sysCfg, SysPath, "SysWebAPIConfig.xml");
            WebAPICommon.SaveCfgToXml(new WebAPICfg(), SysPath, "WebAPIConfig.xml");
            // SYS_PATH is static and is set before CreateDB and UpdateDBSet. Dispose does not
            // reset it, so it keeps pointing at this folder, and the next instance or test sets
            // its own.
            WebAPICommon.SYS_PATH = SysPath;
            string errMsg;
            if (!APIManagerDBDAL.CreateDB(out errMsg) || !APIManagerDBDAL.UpdateDBSet(out errMsg))
            {
                throw new InvalidOperationException(errMsg);
            }
        }

        public void Start()
        {
            string errMsg;
            // The lambda builds a new dictionary on each call, so currdate is the time of that
            // call, not the time Start ran.
            Switch.Start(m_port.ToString(), () => new Dictionary<string, string> { { "currdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "signkey", "K" }, { "setseconds", "3600" }, { "localip", "" }, { "pcname", "SERVERPC" }, { "eid", "E1" }, { "checksecurity", "1" } }, out errMsg);
            // AppServerIP asks FreePort for a second port. It is free when asked, and nothing in
            // this class listens on it.
            InitiaGLParam iniParam = new InitiaGLParam { ProductID = "S1S003S001", PID = "P1", SysPath = SysPath, SerPort = m_port.ToString(),
                AppServerIP = "http://127.0.0.1:" + FreePort(), DicInfo = new Dictionary<string, string>() };
            if (!Switch.StartInner(iniParam, out errMsg))
            {
                throw new InvalidOperationException("StartInner: " + errMsg);
            }
        }

        /// <summary>
        /// POST /Webapi/Router: method=X.App000000.acct.AcctManageControler.{action}, custdata={"Data":data}
        /// </summary>
        public JObject Call(string action, string data)
        {
            // Data is placed in the JObject as a string, so data such as "[]" travels as the JSON
            // text "[]" inside custdata. The whole value is URL-encoded because the body is
            // form-encoded.
            string custdata = HttpUtility.UrlEncode(new JObject { { "Data", data } }.ToString());
            string body = "method=X.App000000.acct.AcctManageControler." + action + "&custdata=" + custdata;
            // A refused connection surfaces from .Result as an AggregateException. The filter
            // catches it for i = 0..99 with a 50 ms pause each time, about 5 s in all, and attempt
            // i = 100 lets it through. A reply that is not JSON throws at once.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var response = m_client.PostAsync("http://127.0.0.1:" + m_port + "/Webapi/Router",
                        new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result)
                    {
                        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (AggregateException) when (i < 100)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public void Dispose()
        {
            string errMsg;
            Switch.Stop(out errMsg);
            m_client.Dispose();
            // Errors while deleting are swallowed so that Dispose itself never throws.
            try { Directory.Delete(SysPath, true); } catch { }
        }

        /// <summary>
        /// Binding port 0 makes the OS choose a free loopback port. The listener is stopped before
        /// returning, so the port is only free at that moment, not reserved.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
