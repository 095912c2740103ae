using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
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
            var a = new RijndaelManaged { Key = Encoding.UTF8.GetBytes("AES_KEY_16_BYTES"), IV = Encoding.UTF8.GetBytes("AES_IV_16_BYTES_"), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            return enc ? a.CreateEncryptor() : a.CreateDecryptor();
        }
        static string Enc(string s) { byte[] b = Encoding.UTF8.GetBytes(s); return Convert.ToBase64String(Aes(true).TransformFinalBlock(b, 0, b.Length)); }
        static string Dec(string s) { byte[] b = Convert.FromBase64String(s); return Encoding.UTF8.GetString(Aes(false).TransformFinalBlock(b, 0, b.Length)); }
        static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        // Account info for the request, and a licence server that checks the request's hash and
        // answers with a licence for the tunnel of the account it was sent.
        static string Servers(Req r)
        {
            if (r.Path == "/api/CustInfo")
                return "{\"success\":true,\"data\":{\"custName\":\"甲\",\"email\":\"a@b.c\",\"name\":\"张三\",\"phone\":\"139\"}}";
            JObject p;
            try { p = JObject.Parse(Dec(r.Query["cipher"])); } catch { return Enc("{\"ret\":400,\"msg\":\"无效请求\"}"); }
            if ((string)p["hashkey"] != KConnectorHelper.MD5Encrypt((string)p["c"] + "YOUR_PUBLIC_KEY" + (string)p["state"]))
                return Enc("{\"ret\":403,\"msg\":\"签名错误\"}");
            string cmd = B64("-R #lport#:127.0.0.1:22 " + (string)p["mid"] + " " + (string)p["cust_name"]);
            string lic = "VERSIONKEY:" + B64("2.1") + "\r\nCOMMANDLINE:2\r\n" + cmd.Substring(0, 8) + "\r\n" + cmd.Substring(8) + "\r\n";
            return Enc(new JObject { ["ret"] = 200, ["msg"] = "", ["license"] = lic }.ToString());
        }

        [Fact]
        public void Licence_is_requested_saved_and_parsed()
        {
            string dir = Path.Combine(Path.GetTempPath(), "applibs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var srv = new Loopback(Servers))
            {
                try
                {
                    GFunction.CloudServerAddr = srv.Addr;
                    var cfg = new ServiceConfig();
                    cfg.CloudCfg.CloudUserName = "M100";
                    cfg.CloudCfg.CloudPwd = "pw";
                    var helper = new KConnectorHelper(cfg, dir);
                    string url = "http://" + srv.Addr + "/KISWebapi/getKISPlatLicense", err;
                    Assert.Equal("0", helper.GetLocalSSHLicenseVersion());

                    Assert.False(helper.LoadLicense("M100", "", url, "not-a-cipher", out err));
                    Assert.Equal("无效请求", err);

                    string param = helper.GetParamOfLoadLicense("S1S052S002", "SOFT-1");
                    Assert.True(helper.LoadLicenseInforToLocal("M100", "kisaddconnector", url, param, out err));
                    Assert.Equal("2.1", helper.GetLocalSSHLicenseVersion());
                    Assert.Equal("-R 15999:127.0.0.1:22 M100 甲", helper.GetPLinkCommand(""));
                    Assert.Equal("-R 2222:127.0.0.1:22 M100 甲", helper.GetPLinkCommand("2222"));
                }
                finally { Directory.Delete(dir, true); }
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
                signed = r.Path == "/KISWebapi/checkListenPort" && r.Query["EID"] == "M100" && r.Query["SoftCode"] == "SOFT-1"
                    && r.Query["Sign"] == KConnectorHelper.MD5Encrypt("SOFT-1YOUR_PUBLIC_KEY" + r.Query["State"]);
                return "{\"ret\":" + code + ",\"msg\":\"busy\"}";
            }))
            {
                var cfg = new ServiceConfig();
                cfg.CloudCfg.CloudUserName = "M100";
                var shown = new List<string>();
                var user = new Dictionary<string, string> { { "ProductID", "S1S052S002" }, { "SoftCode", "SOFT-1" }, { "GUID", "G" } };
                var svc = new KConnectorService(cfg, shown.Add, user, new Dictionary<string, string>(), false);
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
