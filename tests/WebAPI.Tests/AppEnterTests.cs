/*
 * Drives the app-management entry points against a TestServer sys folder and, for the store cases,
 * a loopback StoreServer that serves canned XML and files by name. Downloading reads the version
 * file, follows its xmlUrl to the app list, saves a store record per app and fetches logos. The
 * push-show, add, start, stop, remove and update-code calls then act on those records and on the
 * running server. APIManagerEnter.AppListURL and APILicenseManager.LicenseServerURL are static, so
 * each test sets them before its calls. The "server" collection keeps these tests from running at
 * the same time as ServerTests, which use the same statics and server port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebAPI.Tests
{
    /// <summary>
    /// The app management facade (APIManagerEnter) as the desktop program calls it.
    /// </summary>
    [Collection("server")]
    public class AppEnterTests
    {
        /// <summary>
        /// This is the same product ID that TestServer puts in IniParam, so records saved here are
        /// the ones the server's calls look up.
        /// </summary>
        private const string ProductId = "S1S006S001";
        /// <summary>
        /// This is the URL-encoded form body for app routes. BizData.Data becomes the text the echo
        /// action returns, and AuthData gives EID E1 with no encryption.
        /// </summary>
        private static readonly string Body = HttpUtility.UrlEncode("{\"BizData\":{\"Data\":\"x\"},\"AuthData\":{\"EID\":\"E1\",\"IsEncrypt\":\"n\"}}");

        [Fact]
        public void AppListIsDownloadedAndANewPushedAppIsShownUntilHidden()
        {
            // With no user apps, the folder holds only the system app, so the download is the only
            // source of apps.
            using (TestServer server = new TestServer(new Dictionary<string, string>()))
            using (StoreServer store = new StoreServer())
            {
                // The version file gives a lastModifyTime and the xmlUrl of the app list, which
                // the download fetches next.
                store.Files["VersionModify4.xml"] = Encoding.UTF8.GetBytes("<response><lastModifyTime>2026-12-01 10:00:00</lastModifyTime><xmlUrl>" + store.Url + "AppInforList.xml</xmlUrl></response>");
                store.Files["AppInforList.xml"] = Encoding.UTF8.GetBytes("<response><apps><mainservice><appName>Store app</appName><appCode>App100005</appCode><version>1.0</version>"
                    + "<appLogo><appproperty><value>" + store.Url + "logo.png</value></appproperty></appLogo>"
                    + "<isFree>true</isFree><appType>2</appType><billPluginApp><url>" + store.Url + "App100005.zip</url></billPluginApp></mainservice></apps></response>");
                // The store's logo is three bytes, while the file written below is one byte, so a
                // length of 3 shows the store's copy replaced it.
                store.Files["logo.png"] = new byte[] { 2, 2, 2 };
                APIManagerEnter.AppListURL = store.Url + "VersionModify4.xml";
                string errMsg;
                string logo = Path.Combine(server.SysPath, "AppService", "App100005", "logo.png");
                Directory.CreateDirectory(Path.GetDirectoryName(logo));
                // A logo already exists in the app's folder before the download.
                File.WriteAllBytes(logo, new byte[] { 1 });

                List<StoreAppInfor> appList, storeList;
                Assert.True(APIManagerEnter.DownLoadAllAppInfors("T1", "P1", ProductId, "6.0", "1", out appList, out storeList, out errMsg), errMsg);
                // the store's logo replaces the one already there
                for (int i = 0; i < 50 && !(File.Exists(logo) && new FileInfo(logo).Length == 3); i++)
                    Thread.Sleep(100);
                // The logo can still be written after DownLoadAllAppInfors returns, which is why
                // the loop above polls up to 50 times at 100 ms (5 seconds) before this check.
                Assert.Equal(new byte[] { 2, 2, 2 }, File.ReadAllBytes(logo));
                Assert.Equal("App100005", Assert.Single(appList).AppCode);
                // The saved store record keeps the billPluginApp url as its download URL.
                Assert.Equal(store.Url + "App100005.zip", APIManagerDBDAL.GetSingleStoreAppInfor("App100005", ProductId).ReleDownloadURL);
                // The downloaded app is not installed, so it is marked to be shown; its caption
                // comes from the list's appName.
                Assert.True(APIManagerEnter.PatchPushShowUnInstall(ProductId, appList, storeList, out errMsg), errMsg);
                Assert.Equal("Store app", Assert.Single(APIManagerDBDAL.GetLocalPushShowAppInfos(ProductId)).AppCaption);
                // Hiding the app by its code removes it from the shown list.
                Assert.True(APIManagerEnter.UpdateSpecialPushShowApp("App100005"));
                Assert.Empty(APIManagerDBDAL.GetLocalPushShowAppInfos(ProductId));

                // the list is unchanged (same version file): nothing new, so the hidden app stays hidden
                Assert.True(APIManagerEnter.DownLoadAllAppInfors("T1", "P1", ProductId, "6.0", "1", out appList, out storeList, out errMsg), errMsg);
                Assert.Empty(appList);
            }
        }

        [Fact]
        public void PaidAppAddedFromTheStoreIsNotStartedWhenTheLicenceHostRefuses()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string>()))
            using (StoreServer store = new StoreServer())
            {
                store.Files["VersionModify4.xml"] = Encoding.UTF8.GetBytes("<response><lastModifyTime>2026-12-01 10:00:00</lastModifyTime><xmlUrl>" + store.Url + "AppInforList.xml</xmlUrl></response>");
                store.Files["AppInforList.xml"] = Encoding.UTF8.GetBytes("<response><apps><mainservice><appName>Paid app</appName><appCode>App100006</appCode><version>1.0</version>"
                    + "<isFree>false</isFree><billPluginApp><url>" + store.Url + "App100006.zip</url></billPluginApp></mainservice></apps></response>");
                // This is the zip the add step downloads: the compiled plug-in plus a
                // WebAPIConfig.xml routing App100006 to "paid".
                store.Files["App100006.zip"] = TestServer.Package("App100006", "paid");
                APIManagerEnter.AppListURL = store.Url + "VersionModify4.xml";
                APILicenseManager.LicenseServerURL = server.IniParam.AppServerIP + "/api/portal.do"; // loopback port nothing listens on
                server.Start();
                string errMsg;
                List<StoreAppInfor> appList, storeList;
                Assert.True(APIManagerEnter.DownLoadAllAppInfors("T1", "P1", ProductId, "6.0", "1", out appList, out storeList, out errMsg), errMsg);

                // AddSingleApp and StartSingleApp take the app to act on from IniParam.AppCode.
                server.IniParam.AppCode = "App100006";
                // The add itself reports success even though the licence host never answers; the
                // next two checks show that the app was not started and that its route answers
                // 4004.
                Assert.Equal(DealResult.增加应用成功, APIManagerEnter.AddSingleApp(server.IniParam, out errMsg));
                Assert.False(APIManagerEnter.IsSingleAppStart(ProductId, "App100006"));
                Assert.Equal("4004", (string)JObject.Parse(server.Post("/App100006/paid/EchoController/Hello", Body))["Result"]);
            }
        }

        [Fact]
        public void SingleAppStopsStartsAndIsRemoved()
        {
            // One user app, App100001, is routed under "approute" in WebAPIConfig.xml.
            using (TestServer server = new TestServer(new Dictionary<string, string> { { "App100001", "approute" } }))
            {
                string errMsg;
                // The local record starts with Status 1; the stop below must set it to 0 and the
                // start must set it back.
                APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = ProductId, AppCode = "App100001", AppCaption = "App one", Status = 1 }, APIManagerDBDAL.APPTYPE_LOCAL, out errMsg);
                server.Start();
                // StartUser brings up the user apps, so there is a running app to stop.
                server.Switch.StartUser(server.IniParam, out errMsg);
                Assert.True(APIManagerEnter.StopSingleApp("E1", ProductId, "App100001", server.IniParam.AppServerIP, "N1", out errMsg), errMsg);
                Assert.False(APIManagerEnter.IsSingleAppStart(ProductId, "App100001"));
                Assert.Equal(0, APIManagerDBDAL.GetSingleLocalAppInfor("App100001", ProductId).Status);
                // Once stopped, the route answers 4004, the same result an unknown app code gets.
                Assert.Equal("4004", (string)JObject.Parse(server.Post("/App100001/approute/EchoController/Hello", Body))["Result"]);

                server.IniParam.AppCode = "App100001";
                Assert.True(APIManagerEnter.StartSingleApp(server.IniParam, out errMsg), errMsg);
                Assert.True(APIManagerEnter.IsSingleAppStart(ProductId, "App100001"));
                Assert.Equal(1, APIManagerDBDAL.GetSingleLocalAppInfor("App100001", ProductId).Status);
                // The echo ends with the app domain's name, so "app100001" shows the action ran in
                // that app's own domain.
                Assert.Equal("hello x in app100001", (string)JObject.Parse(server.Post("/App100001/approute/EchoController/Hello", Body))["Data"]);

                // Removal clears the route, the local record and the app's entry in
                // WebAPIConfig.xml, as the three checks below confirm.
                Assert.True(APIManagerEnter.RemoveSingleApp("E1", ProductId, "App100001", server.IniParam.AppServerIP, "N1", out errMsg), errMsg);
                Assert.Equal("4004", (string)JObject.Parse(server.Post("/App100001/approute/EchoController/Hello", Body))["Result"]);
                Assert.Null(APIManagerDBDAL.GetSingleLocalAppInfor("App100001", ProductId));
                Assert.Empty(WebAPIConfigDAL.LoadWebAPICfg(server.SysPath, out errMsg).AppInforList);
            }
        }

        [Fact]
        public void UpdateCodesListTheLocalAppsWithANewerStoreVersion()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string>()))
            {
                string errMsg;
                // Each row holds the app code, the local version and the store version. Only
                // App100001 has a newer store version: 1.10 is later than 1.9 when the parts are
                // compared as numbers, although a plain string compare would put "1.10" first.
                // App100002 has equal versions and App100003 is newer locally.
                string[,] versions = { { "App100001", "1.9", "1.10" }, { "App100002", "2.0", "2.0" }, { "App100003", "2.0", "1.5" } };
                for (int i = 0; i < versions.GetLength(0); i++)
                {
                    APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = ProductId, AppCode = versions[i, 0], LocalPackageVer = versions[i, 1] }, APIManagerDBDAL.APPTYPE_LOCAL, out errMsg);
                    APIManagerDBDAL.SaveStoreAppInfor(new StoreAppInfor { ProductID = ProductId, AppCode = versions[i, 0], PackageVersion = versions[i, 2] }, out errMsg);
                }

                // The result maps each app code to the newer store version.
                Dictionary<string, string> updateCodes = APIManagerEnter.RefreshUpdateAppCodes(ProductId);

                Assert.Equal(new[] { "App100001" }, updateCodes.Keys);
                Assert.Equal("1.10", updateCodes["App100001"]);
            }
        }

        /// <summary>
        /// A loopback app store that serves the files it holds by name.
        /// </summary>
        private sealed class StoreServer : IDisposable
        {
            /// <summary>
            /// The listener serves the Files dictionary at Url. Tests fill the dictionary before
            /// pointing the program at the store.
            /// </summary>
            private readonly HttpListener listener = new HttpListener();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            /// <summary>
            /// The port comes from TestServer.FreePort, and the listener binds it in the
            /// constructor.
            /// </summary>
            public readonly string Url = "http://127.0.0.1:" + TestServer.FreePort() + "/";

            public StoreServer()
            {
                listener.Prefixes.Add(Url);
                listener.Start();
                // Only one request is awaited at a time; OnRequest asks for the next one.
                listener.BeginGetContext(OnRequest, null);
            }

            private void OnRequest(IAsyncResult ar)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.EndGetContext(ar);
                    // The next request is requested before this one is answered, so later requests
                    // are not held up while this body is written.
                    listener.BeginGetContext(OnRequest, null);
                }
                catch
                {
                    // EndGetContext throws once Dispose has closed the listener, and the callback
                    // then ends without serving anything.
                    return;
                }
                byte[] body;
                // The key is the path without its leading slash, so "/AppInforList.xml" looks up
                // "AppInforList.xml". A name that is not held gets a 404 with no body.
                if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }

            public void Dispose()
            {
                // Closing ends the pending BeginGetContext, whose callback then ends in the catch
                // above.
                listener.Close();
            }
        }
    }
}
