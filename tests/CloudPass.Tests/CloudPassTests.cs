/*
 * Drives the cloud pass client over HTTP against a sign-in service defined in the test. Serve
 * starts an HttpListener on a free loopback port, answers each request on a background thread from
 * the path and the form-decoded body, points GFunction's two cloud addresses at that port, runs
 * the test body, and then closes the listener. SignIn decides the replies: login with password pw
 * gives two organisations for one number and none for any other, there is a token for uid u1 and a
 * fixed server time, licence download and verification codes are refused, and any other path gets
 * HTTP 500. The tests check the codes, entities and messages the client returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Xunit;

namespace CloudPass.Tests
{
    // 007's cloud pass client against a loopback stand-in of the sign-in service (the licence part always refuses).
    public class CloudPassTests
    {
        // Answers each request with respond(path, form) => (http status, body), with the addresses pointed at it.
        static void Serve(Func<string, NameValueCollection, Tuple<int, string>> respond, Action run)
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that the HttpListener
            // can bind it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        Tuple<int, string> answer = respond(ctx.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(body));
                        // Status code and Content-Length are set before any body bytes are
                        // written, because HttpListenerResponse sends headers on the first write.
                        ctx.Response.StatusCode = answer.Item1;
                        byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2);
                        ctx.Response.ContentLength64 = bytes.Length;
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            // Both static addresses are set before run, so every call inside run reaches this
            // port: /kiscloud/ paths through the first address and /kdcloud paths through the
            // second.
            GFunction.KDCMCloudServerAddr = "http://127.0.0.1:" + port + "/kiscloud/";
            GFunction.KDCloudUrl = "http://127.0.0.1:" + port + "/kdcloud";
            // finally closes the listener even when an assertion throws, which ends the thread's
            // loop. Later code can still call the client, as the server-time test does.
            try { run(); }
            finally { listener.Close(); }
        }

        /// <summary>
        /// Ok wraps data in the success envelope with code 200. Refusals also use HTTP 200 but
        /// carry another code in the body.
        /// </summary>
        static Tuple<int, string> Ok(string data) { return Tuple.Create(200, "{\"code\":200,\"msg\":\"\",\"data\":" + data + "}"); }

        static Tuple<int, string> SignIn(string path, NameValueCollection form)
        {
            if (path == "/kiscloud/Login")
            {
                // The password is checked before the user name, so a wrong password gives code 401
                // for any user.
                if (form["Password"] != "pw") return Tuple.Create(200, "{\"code\":401,\"msg\":\"wrong password\"}");
                if (form["UserName"] == "13800000000")
                    return Ok("{\"UID\":\"u1\",\"Name\":\"Li\",\"Sex\":\"1\",\"Token\":\"t1\",\"UidAccessToken\":\"ua1\",\"OrgList\":["
                        + "{\"TID\":\"tid1\",\"EID\":\"e1\",\"OrgName\":\"A\",\"OrgSecret\":\"s1\",\"ProductList\":[{\"PID\":\"p1\",\"NetID\":\"n1\"}]},"
                        + "{\"TID\":\"tid2\",\"EID\":\"e2\",\"OrgName\":\"B\",\"OrgSecret\":\"s2\"}]}");
                return Ok("{\"UID\":\"u2\",\"OrgList\":[]}");
            }
            if (path == "/kiscloud/GetCloudToken" && form["Uid"] == "u1") return Ok("{\"Token\":\"ctk-u1\"}");
            if (path == "/kiscloud/GetServerTime") return Ok("{\"ServerTime\":\"2026-03-04 05:06:07\"}");
            if (path == "/kiscloud/DownloadLicense") return Tuple.Create(200, "{\"code\":403,\"msg\":\"licence refused\"}");
            if (path == "/kiscloud/SendVerCode") return Tuple.Create(200, "{\"code\":-1,\"msg\":\"too many codes\"}");
            return Tuple.Create(500, "server error");
        }

        [Fact]
        public void LoginGivesOrganisationsAndTheTokenFollows()
        {
            Serve(SignIn, () =>
            {
                string logMsg, tipMsg;
                var admin = new AdminOrgsEntity();
                var login = new Dictionary<string, string> { { "ProductID", "S1S052S001" }, { "UserName", "13800000000" }, { "Password", "pw" }, { "Autologin", "N" }, { "Tid", "" } };
                // Login returns 1 when the account has organisations. The second organisation has
                // no ProductList, and only the first one's product is read.
                Assert.Equal(1, DRAVEZACloudPassOPT.Login(login, out logMsg, out tipMsg, ref admin));
                Assert.Equal("ua1", admin.UidAccessToken);
                Assert.Equal(new[] { "tid1", "tid2" }, new[] { admin.OrgList[0].TID, admin.OrgList[1].TID });
                Assert.Equal("s2", admin.OrgList[1].OrgSecret);
                Assert.Equal("n1", admin.OrgList[0].ProductList[0].NetID);

                var token = new Dictionary<string, string> { { "ProductID", "S1S052S001" }, { "UserName", "13800000000" }, { "Password", "pw" }, { "Uid", admin.UID } };
                // The token call sends admin.UID (u1), the only Uid the server answers.
                Assert.Equal("ctk-u1", DRAVEZACloudPassOPT.GetDRAVEZACloudToken(token, out logMsg, out tipMsg));

                // signed in without an organisation: 2 with an empty list; a refused password: -2 with the server's text
                var none = new AdminOrgsEntity();
                login["UserName"] = "13900000000";
                Assert.Equal(2, DRAVEZACloudPassOPT.Login(login, out logMsg, out tipMsg, ref none));
                Assert.Empty(none.OrgList);
                login["Password"] = "bad";
                Assert.Equal(-2, DRAVEZACloudPassOPT.Login(login, out logMsg, out tipMsg, ref none));
                Assert.Equal("wrong password", tipMsg);
            });
        }

        [Fact]
        public void LicenceDownloadIsRefused()
        {
            Serve(SignIn, () =>
            {
                string errMsg, licContent;
                bool ok = DRAVEZACloudPassOPT.DowndloadLicense(new Dictionary<string, string> { { "CDKey", "k" }, { "SNO", "sn" } },
                    new Dictionary<string, string> { { "Uid", "u1" }, { "Token", "ctk-u1" } }, out errMsg, out licContent);
                Assert.False(ok);
                // On refusal licContent is empty and errMsg carries the server's msg.
                Assert.Equal("", licContent);
                Assert.Contains("licence refused", errMsg);
            });
        }

        [Fact]
        public void ServerTimeAndNoTimeWhenTheServerIsGone()
        {
            string tipMsg;
            // All six date and time parts of the server's time string must come through the parse.
            Serve(SignIn, () => Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), DRAVEZACloudPassOPT.GetServerTimeWithIP(out tipMsg)));
            // the listener is closed now: MaxValue means no time held, so the clock timer asks again
            Assert.Equal(DateTime.MaxValue, DRAVEZACloudPassOPT.GetServerTimeWithIP(out tipMsg));
        }

        [Fact]
        public void ErrorRepliesReachTheCaller()
        {
            Serve(SignIn, () =>
            {
                string logMsg, tipMsg;
                // HTTP 500: no token, the busy tip, the address in the log text
                Assert.Equal("", DRAVEZACloudPassOPT.GetKDCloudOrgToken(new Dictionary<string, string> { { "tid", "tid1" } }, out logMsg, out tipMsg));
                Assert.Contains("/kdcloud/oauth/token", logMsg);
                Assert.NotEqual("", tipMsg);
                // a refusing reply: the server's code and text come back
                Assert.Equal(-1, DRAVEZACloudPassOPT.SendVerCode(new Dictionary<string, string> { { "Mobile", "138" } }, out logMsg, out tipMsg));
                Assert.Equal("too many codes", tipMsg);
            });
        }
    }
}
