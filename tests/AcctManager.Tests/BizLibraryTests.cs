/*
 * Checks the controller extension's rules that run without SQL Server: the connection string when
 * no UE is installed, the platform log post to a local HttpListener, and per-call user resolution
 * from the OpenId against a database in a temp folder. NewExtend gives every test the same
 * InitiaGLParam, so tests differ only in sys path, open id and app type. The static PlatLogUrl and
 * WebAPICommon.SYS_PATH are set and not restored. Sharing the "acct" collection with
 * AcctManagerTests makes xUnit run these classes one after the other rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AcctManager.Tests
{
    /// <summary>
    /// 019's controller extension: the rules that need no SQL Server.
    /// </summary>
    [Collection("acct")]
    public class BizLibraryTests
    {
        /// <summary>
        /// ProductID "S1S003S001" is what the log test expects back as FProductID, and it matches
        /// the product in the auth rows below.
        /// </summary>
        private static BaseControllerExtend NewExtend(string sysPath, string openId)
        {
            return new BaseControllerExtend
            {
                IniParam = new InitiaGLParam { ProductID = "S1S003S001", AppCode = "App000001", AppName = "Test", SysPath = sysPath, SerProSNO = "SN1", SerVersion = "V1", SerSoftCode = "SC1" },
                OpenId = openId,
                BizJSon = new BusinessJSon()
            };
        }

        /// <summary>
        /// With neither source present, the helper is expected to give an empty string rather than
        /// throw.
        /// </summary>
        [Fact]
        public void UEAccountWithoutAnInstalledUEHasNoConnection()
        {
            // no UE version key in the registry here, and no account control database to read
            Assert.Equal("", Kingdee.DRAVEZA.MobWeb.BizLibrary.DBCommonHelper.GetBizDBCnnString("AIS1", "S1S011S001"));
        }

        [Fact]
        public void PlatformLogSendsEveryEntryDesEncoded()
        {
            int port = AcctServer.FreePort();
            // The URL is a format string: {0} and {1} take the guid and the text. The listener
            // below opens the same FreePort port.
            BaseControllerExtend.PlatLogUrl = "http://127.0.0.1:" + port + "/uplog.do?guid={0}&text={1}";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Count 1 checks that FField2..FField10 come back empty. Count 10 checks that all
                // ten fields carry log1..log10 in order.
                foreach (int count in new[] { 1, 10 })
                {
                    List<string> logList = new List<string>();
                    for (int i = 1; i <= count; i++)
                    {
                        logList.Add("log" + i);
                    }
                    // The accept runs on a background task started before OnAppWritePlatLog, so
                    // the post finds a reader. The task answers with the single byte '1', and with
                    // that reply the call is expected to return true.
                    Task<string> received = Task.Run(() =>
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        context.Response.Close(new byte[] { (byte)'1' }, false);
                        return body;
                    });
                    Assert.True(NewExtend("", "open1").OnAppWritePlatLog(logList));
                    // received.Result blocks until the post has arrived. The whole posted body is
                    // then DES-decoded back to the JSON entity.
                    JObject entity = JObject.Parse(FileOperatorDAL.DESDecodeForKisApPlat(received.Result, "YOUR_DES_KEY"));
                    Assert.Equal("S1S003S001", (string)entity["FProductID"]);
                    Assert.Equal("open1", (string)entity["FClientSoftCode"]);
                    JToken fields = entity["FDataList"][0];
                    for (int i = 1; i <= 10; i++)
                    {
                        Assert.Equal(i <= count ? "log" + i : "", (string)fields["FField" + i]);
                    }
                }
            }
        }

        [Fact]
        public void EachCallResolvesItsUserFromTheOpenId()
        {
            string sysPath = Path.Combine(Path.GetTempPath(), "bizlib-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(sysPath);
            try
            {
                // The order is the same as in AcctServer: SYS_PATH first, then CreateDB and
                // UpdateDBSet. After that PubDBDAL gets its connection for the same folder.
                WebAPICommon.SYS_PATH = sysPath;
                string errMsg;
                Assert.True(APIManagerDBDAL.CreateDB(out errMsg) && APIManagerDBDAL.UpdateDBSet(out errMsg), errMsg);
                PubDBDAL.InitiaPubConnectString(sysPath);
                Assert.True(PubDBDAL.CheckDB());
                // Both rows share product and DB AIS1. open1 maps to user 16394 with FEnable "1",
                // and open2 to 16395 with FEnable "0", so only FEnable decides the two outcomes
                // below.
                DataTable auth = new DataTable();
                foreach (string col in new[] { "FProductID", "FOpenID", "FUserID", "FDBName", "FPassWord", "FEnable" })
                {
                    auth.Columns.Add(col);
                }
                auth.Rows.Add("S1S003S001", "open1", "16394", "AIS1", "", "1");
                auth.Rows.Add("S1S003S001", "open2", "16395", "AIS1", "", "0");
                Assert.True(PubDBDAL.BindUserAppAuth(auth, out errMsg), errMsg);
                // the app's install SQL already ran on AIS1
                Assert.True(APIManagerDBDAL.AddAppBindingAcct("App000001", new List<string> { "AIS1" }, out errMsg), errMsg);

                BaseControllerExtend enabled = NewExtend(sysPath, "open1");
                // Begin-call takes ReqUserID and ReqDBName from the open1 row.
                Assert.True(enabled.OnAppBeginCall(out errMsg), errMsg);
                Assert.Equal("16394", enabled.ReqUserID);
                Assert.Equal("AIS1", enabled.ReqDBName);

                Assert.False(NewExtend(sysPath, "open2").OnAppBeginCall(out errMsg));
                Assert.Equal("授权用户已被禁用！", errMsg);

                // H5 apps are not resolved at all; without a user the rights check refuses
                BaseControllerExtend h5 = NewExtend(sysPath, "open2");
                // This is the same disabled open2 that was refused above; only the app type
                // changed. The refusal then moves to the rights check.
                h5.AppOpenType = AppTypeEnum.kbatH5;
                Assert.True(h5.OnAppBeginCall(out errMsg));
                Assert.False(h5.OnAppCheckAuthority(new List<UserOperateType>(), out errMsg));
                Assert.Equal("请求的业务用户信息为空，访问验权失败！", errMsg);
            }
            finally
            {
                // Cleanup ignores failures so they cannot hide the test's own result.
                try { Directory.Delete(sysPath, true); } catch { }
            }
        }
    }
}
