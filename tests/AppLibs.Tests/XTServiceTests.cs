/*
 * Tests the message-send helper against a Loopback message service that reads a form-encoded POST
 * body. The first test saves the account to Server.cfg and calls the short overload, which takes
 * no credentials. It then inspects the form fields that the server recorded. The remaining cases
 * use the overload that takes account, password and address directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.XTService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppLibs.Tests
{
    // 013: the message send against a message service on loopback.
    public class XTServiceTests
    {
        // Accepts a message that names recipients, refuses one without; anything but the send path gets plain text.
        static string MessageService(Req r)
        {
            // Any other path gets a plain-text body, which is not JSON.
            if (r.Path != "/api/XTSend") return "not found";
            var form = HttpUtility.ParseQueryString(r.Body);
            var msg = JObject.Parse(form["strRecieveBody"]);
            // Only the first recipient group's user list is counted. An empty list is refused with
            // result "False", and the client reports the reply's errormsg.
            return ((JArray)msg["to"][0]["user"]).Count > 0 ? "{\"result\":\"true\"}" : "{\"result\":\"False\",\"errormsg\":\"no receiver\"}";
        }

        [Fact]
        public void SendXTMsg_posts_the_message_and_reads_the_reply()
        {
            using (var srv = new Loopback(MessageService))
            {
                // the enterprise account as the desktop program keeps it in Server.cfg
                var cfg = new ServiceConfig { CloudServerAddr = srv.Addr };
                cfg.CloudCfg.CloudUserName = "M100";
                cfg.CloudCfg.CloudPwd = "pw";
                // The short overload is given no account or address, yet the form below carries
                // M100 and pw, so it reads them from this saved file. The file is deleted even if
                // the send fails.
                Assert.True(GFunction.SaveCfgToBinaryFile(cfg, "Server.cfg"));
                var body = new XTMsgBody { title = "备份完成", text = "账套已备份", date = "2024-01-02" };
                string err;
                try { Assert.True(XTMsgHelper.SendXTMsg(body, new List<string> { "open1", "open2" }, "pub1", out err), err); }
                finally { File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.cfg")); }

                var form = HttpUtility.ParseQueryString(srv.Seen[0].Body);
                // Account and password travel AES-encrypted and are decrypted here with the same
                // GFunction routine.
                Assert.Equal("M100", GFunction.AESDecrypt(form["u"]));
                Assert.Equal("pw", GFunction.AESDecrypt(form["p"]));
                var msg = JObject.Parse(form["strRecieveBody"]);
                Assert.Equal("pub1", (string)msg["pub"]);
                Assert.Equal("M100", (string)msg["to"][0]["no"]);
                // to[0] holds the account number, code "0", and the open ids in the order they
                // were given.
                Assert.Equal("0", (string)msg["to"][0]["code"]);
                Assert.Equal(new[] { "open1", "open2" }, msg["to"][0]["user"].ToObject<string[]>());
                Assert.Equal("备份完成", (string)msg["list"][0]["title"]);

                Assert.False(XTMsgHelper.SendXTMsg(body, new List<string>(), "M100", "pw", srv.Addr, "pub1", out err));
                Assert.Equal("no receiver", err);
            }
        }

        [Fact]
        public void SendXTMsg_fails_on_a_non_json_reply_or_without_account()
        {
            using (var srv = new Loopback(r => "gateway down"))
            {
                string err;
                Assert.False(XTMsgHelper.SendXTMsg(new XTMsgBody(), new List<string> { "o" }, "M100", "pw", srv.Addr, "p", out err));
                // A reply that is not JSON fails the send, and its raw body becomes the error
                // text.
                Assert.Equal("gateway down", err);
                Assert.False(XTMsgHelper.SendXTMsg(new XTMsgBody(), new List<string> { "o" }, "M100", "", srv.Addr, "p", out err));
                Assert.Equal("未登录企业号，不能发送消息", err);
                // Only the first call reached the server: with an empty password the helper
                // returns the not-logged-in error without sending.
                Assert.Single(srv.Seen);
            }
        }
    }
}
