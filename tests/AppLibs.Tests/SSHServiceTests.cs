/*
 * Tests the tunnel service's licence download and its connection-state poll against Loopback
 * servers. Servers answers the account lookup in plain JSON. It answers every licence request with
 * a reply encrypted under the AES-CBC settings built in Aes, so the service has to decrypt the
 * reply to read the refusal. The first test saves tunnel options pointing at the server, starts
 * the service, and waits until its message callback reports the failed load. The theory calls the
 * poll directly and, for each server code, checks both the returned code and the text passed to
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppLibs.Tests
{
    // 012: the tunnel service's licence download and its state polling, against servers on loopback.
    [Collection("cloud")]
    public class SSHServiceTests
    {
        // the exchange cipher 012 uses (its literals)
        static ICryptoTransform Aes(bool enc)
        {
            // Key and IV are the UTF-8 bytes of 16-character literals, which gives a 128-bit key
            // and a 16-byte IV. Each call builds a new object and returns a fresh transform.
            var a = new RijndaelManaged { Key = Encoding.UTF8.GetBytes("AES_KEY_16_BYTES"), IV = Encoding.UTF8.GetBytes("AES_IV_16_BYTES_"), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            return enc ? a.CreateEncryptor() : a.CreateDecryptor();
        }
        /// <summary>
        /// Enc and Dec are inverses: Enc converts to UTF-8, encrypts, then encodes as Base64; Dec
        /// reverses each step.
        /// </summary>
        static string Enc(string s) { byte[] b = Encoding.UTF8.GetBytes(s); return Convert.ToBase64String(Aes(true).TransformFinalBlock(b, 0, b.Length)); }
        static string Dec(string s) { byte[] b = Convert.FromBase64String(s); return Encoding.UTF8.GetString(Aes(false).TransformFinalBlock(b, 0, b.Length)); }
        static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        // Account info for the request, and a licence server that refuses every licence: it
        // answers 403 to a request whose hash does not check, and 401 to one that does.
        static string Servers(Req r)
        {
            if (r.Path == "/api/CustInfo")
                return "{\"success\":true,\"data\":{\"custName\":\"甲\",\"email\":\"a@b.c\",\"name\":\"张三\",\"phone\":\"139\"}}";
            JObject p;
            // A missing cipher parameter, bad Base64, bad padding or invalid JSON all land in the
            // catch and get an encrypted 400 reply.
            try { p = JObject.Parse(Dec(r.Query["cipher"])); } catch { return Enc("{\"ret\":400,\"msg\":\"无效请求\"}"); }
            // The expected hash is MD5Encrypt over c, the literal and state, joined in that order.
            // A different value in any of them gives 403.
            if ((string)p["hashkey"] != KConnectorHelper.MD5Encrypt((string)p["c"] + "YOUR_PUBLIC_KEY" + (string)p["state"]))
                return Enc("{\"ret\":403,\"msg\":\"签名错误\"}");
            // A request whose hash checks out is still refused with 401. The message names the mid
            // from the request, and the test expects that text to be relayed to the callback.
            return Enc("{\"ret\":401,\"msg\":\"企业" + (string)p["mid"] + "没有远程连接授权\"}");
        }

        [Fact]
        public void Refused_licence_leaves_the_tunnel_stopped()
        {
            // AutoLoginNum is static and shared with other tests. It is saved here, set to 1 for
            // this run, and restored in finally.
            int tries = GFunction.AutoLoginNum;
            string optFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "S1S052S002.xml");
            using (var srv = new Loopback(Servers))
            {
                try
                {
                    GFunction.CloudServerAddr = srv.Addr;
                    GFunction.AutoLoginNum = 1;
                    // the tunnel options as the desktop program saves them, pointing the licence request here
                    ConstCls.KCONNECTOR = "S1S052S002";
                    Assert.True(GFunction.SaveCfgToXml(new KConnectorServiceOption { SSH_URL = srv.Addr }, ConstCls.KCONNECTOR + ".xml"));
                    var cfg = new ServiceConfig();
                    cfg.CloudCfg.CloudUserName = "M100";
                    cfg.CloudCfg.CloudPwd = "pw";
                    var shown = new List<string>();
                    var done = new ManualResetEvent(false);
                    var user = new Dictionary<string, string> { { "ProductID", "S1S052S002" }, { "SoftCode", "SOFT-1" }, { "GUID", "G" } };
                    // The callback collects every message. Of the two expected messages, only the
                    // second starts with the prefix tested here, so done is set by the failure
                    // message and not by the progress message.
                    var svc = new KConnectorService(cfg, m => { shown.Add(m); if (m.StartsWith("加载")) done.Set(); }, user, new Dictionary<string, string>(), false);

                    string err;
                    Assert.True(svc.StartService(out err), err);
                    // StartService returning true does not carry the licence result, which arrives
                    // later through the callback. The test therefore waits up to 20 seconds for
                    // it.
                    Assert.True(done.WaitOne(20000));
                    Assert.Equal(new[] { "正在加载授权文件...", "加载M100授权失败:企业M100没有远程连接授权" }, shown);
                    // After the refusal no licence has been stored locally, so the local licence
                    // version reads as "0".
                    Assert.Equal("0", new KConnectorHelper(cfg, WebAPICommon.SYS_PATH).GetLocalSSHLicenseVersion());
                }
                finally
                {
                    GFunction.AutoLoginNum = tries;
                    File.Delete(optFile);
                }
            }
        }

        [Theory]
        [InlineData(200, "服务正常|200")]
        [InlineData(201, "异地已登录，本机服务被禁止|201")]
        [InlineData(202, "服务掉线|202")]
        [InlineData(500, "busy|500")]
        public void State_poll_maps_the_server_code(int code, string expected)
        {
            bool signed = false;
            using (var srv = new Loopback(r =>
            {
                // signed is recomputed on every request. It is true only when the request went to
                // the poll path with the account, the soft code, and an MD5 sign over the soft
                // code, the literal and the State value the client sent.
                signed = r.Path == "/KISWebapi/checkListenPort" && r.Query["EID"] == "M100" && r.Query["SoftCode"] == "SOFT-1"
                    && r.Query["Sign"] == KConnectorHelper.MD5Encrypt("SOFT-1YOUR_PUBLIC_KEY" + r.Query["State"]);
                // The reply code is the theory's input and msg is always "busy". The expected
                // values show that codes 200, 201 and 202 get the client's own wording, while any
                // other code passes the server's msg through. In every case the text is followed
                // by "|" and the code.
                return "{\"ret\":" + code + ",\"msg\":\"busy\"}";
            }))
            {
                var cfg = new ServiceConfig();
                cfg.CloudCfg.CloudUserName = "M100";
                var shown = new List<string>();
                var user = new Dictionary<string, string> { { "ProductID", "S1S052S002" }, { "SoftCode", "SOFT-1" }, { "GUID", "G" } };
                var svc = new KConnectorService(cfg, shown.Add, user, new Dictionary<string, string>(), false);
                // The poll takes its address from this call, not from the static GFunction
                // address.
                svc.SetKDCMCloudPath(srv.Addr);
                string msg;
                Assert.Equal(code, svc.GetIsSSHCnnOKStatus(out msg));
                Assert.Equal(expected, msg);
                Assert.Equal(new[] { expected }, shown);
                Assert.True(signed);
            }
        }
    }
}
