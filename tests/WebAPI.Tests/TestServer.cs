/*
 * Builds a throwaway sys folder for the WebAPI server and runs the server on it through
 * ServiceSwitch. The constructor compiles an echo plug-in into each app's folder, writes
 * SysWebAPIConfig.xml with App000000 and WebAPIConfig.xml with the given user apps, points
 * WebAPICommon.SYS_PATH at the folder and creates the database. Start then brings up the server
 * and waits for Ping to answer. Every instance uses the same static ServerPort, and each IniParam
 * carries a fresh unbound port for AppServerIP. Package builds the zip the test store serves, and
 * Dispose stops the server and deletes the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Ionic.Zip;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Enter;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Microsoft.CSharp;

namespace WebAPI.Tests
{
    /// <summary>
    /// A sys folder with the config files and a plug-in compiled from source, and the server started on it through ServiceSwitch.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// The echo action returns "hello " + BizJSon.Data + " in " + the current AppDomain's name,
        /// so each answer shows which app's domain ran it.
        /// </summary>
        private const string PluginSource = @"
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
namespace TestApp.Plugin
{
    public class EchoController : BaseController
    {
        public ResponseJSon Hello()
        {
            return new ResponseJSon { Result = ""200"", ErrMsg = """", Data = ""hello "" + BizJSon.Data + "" in "" + System.AppDomain.CurrentDomain.FriendlyName };
        }
    }
}";

        // WebAPIStart keeps the host configuration (and so the port) of its first start for the whole process
        private static readonly int ServerPort = FreePort();

        /// <summary>
        /// The path ends with "/" because file and folder names are added to it by simple
        /// concatenation.
        /// </summary>
        public readonly string SysPath;
        public readonly int Port;
        public readonly ServiceSwitch Switch = new ServiceSwitch();
        public readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// These are the start parameters passed to StartInner, StartUser and the single-app calls;
        /// tests set AppCode on them before a single-app call.
        /// </summary>
        public readonly InitiaGLParam IniParam;

        /// <param name="userApps">app code → route name, written to WebAPIConfig.xml (NeedRoute "1")</param>
        public TestServer(Dictionary<string, string> userApps)
        {
            // A new folder is created per instance under the temp path, named with a GUID so that
            // instances never share files.
            SysPath = Path.Combine(Path.GetTempPath(), "webapi-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(SysPath);
            string binDir = AppDomain.CurrentDomain.BaseDirectory;
            // ReomoteLoader creates each app's proxy from SYS_PATH + this file name
            File.Copy(Path.Combine(binDir, "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.dll"), SysPath + "Kingdee.DRAVEZA.MobWeb.APIManager.Utility.dll");

            // The system config always holds App000000 on route "ServMan", the app that the Router
            // tests call.
            WebAPICfg sysCfg = new WebAPICfg();
            sysCfg.AppInforList.Add(AppCfg("App000000", "ServMan"));
            // Each app gets its own folder containing the bin DLLs and the compiled plug-in.
            CompilePlugin(binDir, SysPath + "AppService/App000000/");
            WebAPICfg userCfg = new WebAPICfg();
            foreach (var app in userApps)
            {
                userCfg.AppInforList.Add(AppCfg(app.Key, app.Value));
                CompilePlugin(binDir, SysPath + "AppService/" + app.Key + "/");
            }
            WebAPICommon.SaveCfgToXml(sysCfg, SysPath, "SysWebAPIConfig.xml");
            WebAPICommon.SaveCfgToXml(userCfg, SysPath, "WebAPIConfig.xml");

            // The static path now points at this folder until the next TestServer sets it.
            WebAPICommon.SYS_PATH = SysPath;
            string errMsg;
            // UpdateDBSet runs only if CreateDB succeeded, and either failure throws with its
            // message.
            Assert(APIManagerDBDAL.CreateDB(out errMsg) && APIManagerDBDAL.UpdateDBSet(out errMsg), errMsg);
            // Every instance uses the one port chosen when the class was first used.
            Port = ServerPort;
            // AppServerIP gets a newly picked free port that nothing listens on; the licence tests
            // use it as a host that never answers.
            IniParam = new InitiaGLParam { ProductID = "S1S006S001", SysPath = SysPath, SerPort = Port.ToString(), AppServerIP = "http://127.0.0.1:" + FreePort(), DicInfo = new Dictionary<string, string>() };
        }

        /// <summary>
        /// Each call builds a new dictionary, so a test can change its copy without affecting
        /// others. The sign key is "K", the timestamp window is 3600 seconds, security checks are
        /// on and localip is empty.
        /// </summary>
        public static Dictionary<string, string> SysInfo()
        {
            return new Dictionary<string, string> { { "currdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "signkey", "K" }, { "setseconds", "3600" },
                { "localip", "" }, { "pcname", "SERVERPC" }, { "eid", "E1" }, { "checksecurity", "1" } };
        }

        public void Start()
        {
            string errMsg;
            // The result of Start is not checked; the StartInner result is, and a failure throws
            // with its message.
            Switch.Start(Port.ToString(), SysInfo, out errMsg);
            Assert(Switch.StartInner(IniParam, out errMsg), "StartInner: " + errMsg);
            // Ping is polled up to 100 times at 50 ms intervals (5 seconds); any HTTP answer
            // counts as up. If the server never answers, the method returns anyway and later calls
            // fail.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    Client.GetAsync(Url("/Webapi/Ping")).Result.Dispose();
                    return;
                }
                catch
                {
                    Thread.Sleep(50);
                }
            }
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + path;
        }

        public string Post(string path, string body)
        {
            // The body is sent as a URL-encoded form, and the response text is returned whatever
            // the status code.
            using (var response = Client.PostAsync(Url(path), new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result)
            {
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Binding the port on loopback succeeds only if nothing else holds it.
        /// </summary>
        public static bool IsPortFree(int port)
        {
            try
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            string errMsg;
            Switch.Stop(out errMsg);
            Client.Dispose();
            // Folder cleanup errors are ignored, so Dispose never throws from the delete.
            try { Directory.Delete(SysPath, true); } catch { }
        }

        /// <summary>
        /// An app package as the store serves it: the plug-in and a WebAPIConfig.xml naming its route, zipped.
        /// </summary>
        public static byte[] Package(string appCode, string routeName)
        {
            // The package is built in its own temp folder, which is deleted once zipped, so only
            // the bytes remain.
            string dir = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N")) + "/";
            CompilePlugin(AppDomain.CurrentDomain.BaseDirectory, dir);
            WebAPICfg cfg = new WebAPICfg();
            cfg.AppInforList.Add(AppCfg(appCode, routeName));
            WebAPICommon.SaveCfgToXml(cfg, dir, "WebAPIConfig.xml");
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                // DotNetZip's AddDirectory with no archive path puts the folder's contents at the
                // root of the zip.
                zip.AddDirectory(dir);
                zip.Save(stream);
                Directory.Delete(dir, true);
                return stream.ToArray();
            }
        }

        private static AppCfgInfor AppCfg(string appCode, string routeName)
        {
            // Each app is marked as allowed to be deleted and stopped, with one route that needs
            // routing to the compiled plug-in DLL.
            AppCfgInfor app = new AppCfgInfor { AppCode = appCode, AppName = appCode, AllowDel = "1", AllowStop = "1" };
            app.AppDetailInforList.Add(new AppCfgDetailInfor { RouteName = routeName, NeedRoute = "1", DllName = "TestApp.Plugin.dll" });
            return app;
        }

        /// <summary>
        /// Every DLL from the test's bin folder is copied next to the plug-in so it can load its
        /// references from its own folder. The plug-in is then compiled to disk, and the first
        /// compiler error is reported if the compile fails.
        /// </summary>
        private static void CompilePlugin(string binDir, string appDir)
        {
            Directory.CreateDirectory(appDir);
            foreach (string dll in Directory.GetFiles(binDir, "*.dll"))
            {
                File.Copy(dll, appDir + Path.GetFileName(dll));
            }
            CompilerParameters parameters = new CompilerParameters { OutputAssembly = appDir + "TestApp.Plugin.dll", GenerateInMemory = false };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add(Path.Combine(binDir, "Kingdee.DRAVEZA.MobWeb.APIBaseLibrary.dll"));
            parameters.ReferencedAssemblies.Add(Path.Combine(binDir, "Kingdee.DRAVEZA.MobWeb.Entity.dll"));
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, PluginSource);
                Assert(!results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
            }
        }

        /// <summary>
        /// Binding port 0 lets the operating system choose a free port, which is read and then
        /// released; the port was free only at that moment.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// This check throws InvalidOperationException on failure, because this file does not use
        /// xUnit.
        /// </summary>
        private static void Assert(bool ok, string message)
        {
            if (!ok)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
