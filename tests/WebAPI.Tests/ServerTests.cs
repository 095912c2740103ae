/*
 * Starts the server the way the desktop program does, through TestServer and ServiceSwitch, and
 * calls it over HTTP on loopback. It checks the Router and app routes, encrypted custdata, port
 * release on stop, and which apps start when the licence host never answers or the local store is
 * unreadable. StartWithRefusingLicenceHost repeats the program's start order so the licence tests
 * share it.
 */
using System.Collections.Generic;
using System.Web;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebAPI.Tests
{
    /// <summary>
    /// The server as the desktop program starts it (ServiceSwitch), called over HTTP on loopback.
    /// </summary>
    [Collection("server")]
    public class ServerTests
    {
        [Fact]
        public void ServerAnswersItsRoutesAndFreesThePortOnStop()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string> { { "App100001", "approute" } }))
            {
                server.Start();
                string errMsg;
                // StartUser starts the user apps from WebAPIConfig.xml, which is needed before the
                // app route below can answer.
                Assert.True(server.Switch.StartUser(server.IniParam, out errMsg), errMsg);

                JObject ping = JObject.Parse(server.Client.GetStringAsync(server.Url("/Webapi/Ping")).Result);
                Assert.Equal("success", (string)ping["ErrMsg"]);

                // action by name in the plug-in, run inside the app's own AppDomain
                JObject router = JObject.Parse(server.Post("/Webapi/Router",
                    "method=X.App000000.ServMan.EchoController.Hello&custdata=" + HttpUtility.UrlEncode("{\"Data\":\"abc\"}")));
                // The outer Result belongs to the router. DataJson holds the ResponseJSon the
                // action returned.
                Assert.Equal("200", (string)router["Result"]);
                Assert.Equal("200", (string)router["DataJson"]["Result"]);
                Assert.Equal("hello abc in app000000", (string)router["DataJson"]["Data"]);

                // An unknown action still gets a router answer; the failure shows up as Result 201
                // inside DataJson.
                JObject missing = JObject.Parse(server.Post("/Webapi/Router", "method=X.App000000.ServMan.EchoController.Nope&custdata=%7B%7D"));
                Assert.Equal("201", (string)missing["DataJson"]["Result"]);
                Assert.Contains("接口找不到", (string)missing["DataJson"]["ErrMsg"]);

                // app route /<AppCode>/<route>/<controller>/<action>
                string outerBody = HttpUtility.UrlEncode("{\"BizData\":{\"Data\":\"xyz\"},\"AuthData\":{\"EID\":\"E1\",\"IsEncrypt\":\"n\"}}");
                JObject outer = JObject.Parse(server.Post("/App100001/approute/EchoController/Hello", outerBody));
                Assert.Equal("200", (string)outer["Result"]);
                Assert.Equal("hello xyz in app100001", (string)outer["Data"]);

                // An app code with no running app, and a path with a single segment, both answer
                // 4004.
                JObject notStarted = JObject.Parse(server.Client.GetStringAsync(server.Url("/App999999/r/c/a")).Result);
                Assert.Equal("4004", (string)notStarted["Result"]);
                JObject oneSegment = JObject.Parse(server.Client.GetStringAsync(server.Url("/favicon.ico")).Result);
                Assert.Equal("4004", (string)oneSegment["Result"]);

                Assert.True(server.Switch.Stop(out errMsg), errMsg);
                // Binding the port again succeeds only if Stop released the listener.
                Assert.True(TestServer.IsPortFree(server.Port));
            }
        }

        [Fact]
        public void EncryptedCustdataIsDecryptedForTheActionAndTheAnswerIsEncrypted()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string>()))
            {
                server.Start();
                string errMsg;
                // The DES key is derived for EID E1. The encrypted custdata is URL-encoded so that
                // it survives the form body.
                string key = WebAPICommon.GetDESKey("E1", out errMsg);
                string custdata = HttpUtility.UrlEncode(DataDES.DesEncrypt(key, "{\"Data\":\"secret\"}"));

                JObject answer = JObject.Parse(server.Post("/Webapi/Router",
                    "method=X.App000000.ServMan.EchoController.Hello&isencrypt=y&eid=E1&custdata=" + custdata));
                // With isencrypt=y, the encrypted answer comes back in the outer ErrMsg field;
                // decrypting it gives the action's own ResponseJSon.
                ResponseJSon inner = JsonConvert.DeserializeObject<ResponseJSon>(DataDES.DesDecrypt(key, (string)answer["ErrMsg"]));
                Assert.Equal("hello secret in app000000", inner.Data);
            }
        }

        /// <summary>
        /// The program's start order with the licence host on a loopback port nothing listens on:
        /// the app lists, the app-list licence step, then the user apps. Returns the step's needRefresh.
        /// </summary>
        private static bool StartWithRefusingLicenceHost(TestServer server)
        {
            // AppServerIP is a loopback port that FreePort picked and nothing binds, so licence
            // requests fail to connect. The calls below follow the program's order: start the
            // server, download the alone, free and system app codes, run the app-list licence
            // check, then start the user apps.
            APILicenseManager.LicenseServerURL = server.IniParam.AppServerIP + "/api/portal.do";
            server.Start();
            APILicenseManager.DownLoadAloneAppCodes("S1S006S001");
            APILicenseManager.DownLoadFreeAppCodes("S1S006S001");
            APILicenseManager.DownLoadSysAppCodes("S1S006S001");
            Dictionary<string, int> leaveDays;
            bool needRefresh;
            string errMsg;
            server.Switch.CheckAPIListLicense("S1S006S001", "", "SNO", "SOFT", System.DateTime.Now, out leaveDays, out needRefresh);
            server.Switch.StartUser(server.IniParam, out errMsg);
            return needRefresh;
        }

        [Fact]
        public void UnlicensedAppIsNotStartedWhenTheLicenceHostDoesNotAnswer()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string> { { "App100001", "paid" }, { "App100002", "free" } }))
            {
                string errMsg;
                // Both apps are configured and recorded; they differ only in IsFree, so the result
                // shows the licence check applies only to the paid one.
                APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = "S1S006S001", AppCode = "App100001", AppCaption = "Paid app", IsFree = false }, APIManagerDBDAL.APPTYPE_LOCAL, out errMsg);
                APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = "S1S006S001", AppCode = "App100002", AppCaption = "Free app", IsFree = true }, APIManagerDBDAL.APPTYPE_LOCAL, out errMsg);
                // The licence step reports needRefresh when the host does not answer.
                Assert.True(StartWithRefusingLicenceHost(server));
                string body = HttpUtility.UrlEncode("{\"BizData\":{\"Data\":\"x\"},\"AuthData\":{\"EID\":\"E1\",\"IsEncrypt\":\"n\"}}");
                JObject paid = JObject.Parse(server.Post("/App100001/paid/EchoController/Hello", body));
                Assert.Equal("4004", (string)paid["Result"]);
                // The refusal names the app by its caption from the local record.
                Assert.Contains("Paid app", (string)paid["ErrMsg"]);
                JObject free = JObject.Parse(server.Post("/App100002/free/EchoController/Hello", body));
                Assert.Equal("hello x in app100002", (string)free["Data"]);
            }
        }

        [Fact]
        public void NoPaidAppIsStartedWhenTheLocalStoreCannotBeRead()
        {
            using (TestServer server = new TestServer(new Dictionary<string, string> { { "App100001", "paid" } }))
            {
                // Overwriting the database file with text makes the local store unreadable before
                // anything is started.
                System.IO.File.WriteAllText(server.SysPath + "kismobplatform.db", "not a database");
                StartWithRefusingLicenceHost(server);

                Assert.False(APIManagerEnter.IsSingleAppStart("S1S006S001", "App100001"));
                string body = HttpUtility.UrlEncode("{\"BizData\":{\"Data\":\"x\"},\"AuthData\":{\"EID\":\"E1\",\"IsEncrypt\":\"n\"}}");
                // The paid route must not return the echo text in any form.
                Assert.DoesNotContain("hello", server.Post("/App100001/paid/EchoController/Hello", body));
            }
        }
    }
}
