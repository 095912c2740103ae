using System;
using System.Collections.Generic;
using System.Net.Http;
using System.ServiceModel.Channels;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Xunit;

namespace WebAPI.Tests
{
    /// <summary>
    /// BaseMessageHandler.CheckSecurity: which callers pass without a signature, and what a signed request must hold.
    /// </summary>
    public class SecurityCheckTests
    {
        private class Probe : BaseMessageHandler
        {
            /// <summary>
            /// The base handler reads the system settings through a function; this one returns the
            /// dictionary each case has adjusted.
            /// </summary>
            public Probe(Dictionary<string, string> info) : base(() => info)
            {
            }

            public bool Check(string clientAddress, AuthJSon auth, bool isSSHAccess, string appCode, out string errMsg)
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/Webapi/Router");
                // CheckSecurity takes the caller's address from this property. Only the address
                // varies between cases.
                request.Properties[RemoteEndpointMessageProperty.Name] = new RemoteEndpointMessageProperty(clientAddress, 50000);
                return CheckSecurity(request, auth, isSSHAccess, appCode, out errMsg);
            }
        }

        private static AuthJSon Signed(string eid, string timestamp, string signKey)
        {
            AuthJSon auth = new AuthJSon { EID = eid, Method = "X.App100001.r.c.a", Timestamp = timestamp, State = "s", IsEncrypt = "n" };
            // The signature is the lower-case MD5 of EID + sign key + Method + Timestamp + State.
            // Signing with "K" matches SysInfo's signkey.
            auth.Sign = WebAPICommon.MD5String(auth.EID + signKey + auth.Method + auth.Timestamp + auth.State).ToLower();
            return auth;
        }

        [Theory]
        [InlineData("system app", true, "")]
        [InlineData("loopback", true, "")]
        [InlineData("checks off", true, "")]
        [InlineData("server's own ip", true, "")]
        [InlineData("app route from another host", false, "非SSH通道")]
        [InlineData("host whose ip is part of the server's", false, "非SSH通道")]
        [InlineData("no timestamp", false, "时间戳")]
        [InlineData("other EID", false, "企业不匹配")]
        [InlineData("stale timestamp", false, "超出有效范围")]
        [InlineData("wrong sign key", false, "签名")]
        [InlineData("signed", true, "")]
        public void RemoteCallersNeedAValidSignature(string caseName, bool passes, string messagePart)
        {
            Dictionary<string, string> info = TestServer.SysInfo();
            // The timestamp uses the same format as SysInfo's currdate.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string client = "10.20.30.40";
            string appCode = "App100001";
            bool isSSHAccess = false;
            // By default the request is signed for E1 with key "K", matching SysInfo's eid and
            // signkey, so only the change made in each case can make it fail.
            AuthJSon auth = Signed("E1", now, "K");
            switch (caseName)
            {
                case "system app": appCode = "App000000"; auth = null; isSSHAccess = true; break;
                case "loopback": client = "127.0.0.1"; auth = null; isSSHAccess = true; break;
                case "checks off": info["checksecurity"] = "0"; auth = null; break;
                // The caller's address equals the server's localip, so the call passes without
                // auth.
                case "server's own ip": info["localip"] = "10.20.30.40"; auth = null; isSSHAccess = true; break;
                case "app route from another host": isSSHAccess = true; break;
                case "host whose ip is part of the server's": info["localip"] = "10.20.30.40"; client = "10.20.30.4"; isSSHAccess = true; break;
                case "no timestamp": auth.Timestamp = ""; break;
                case "other EID": auth = Signed("E2", now, "K"); break;
                // Two hours back is outside setseconds, 3600 seconds, from SysInfo.
                case "stale timestamp": auth = Signed("E1", DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss"), "K"); break;
                case "wrong sign key": auth = Signed("E1", now, "other"); break;
            }

            string errMsg;
            Assert.Equal(passes, new Probe(info).Check(client, auth, isSSHAccess, appCode, out errMsg));
            if (passes)
                Assert.Equal("", errMsg);
            else
                Assert.Contains(messagePart, errMsg);
        }
    }
}
