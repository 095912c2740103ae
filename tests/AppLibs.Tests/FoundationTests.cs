/*
 * Checks BehaviorLog's HTTP posts against a Loopback server that is built with a reply function
 * and whose received bodies are read back from Seen. Each test points the static MGLOG_URL or
 * ACTIVELOG_URL at that server and does not restore it. Results of SendMgLog arrive through the
 * FinishSendLog event, so the tests wait on a ManualResetEvent for up to 10 s before checking.
 */
using System;
using System.Threading;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppLibs.Tests
{
    // 006: BehaviorLog's posts.
    public class FoundationTests
    {
        /// <summary>
        /// Every test uses the same constructor arguments. "SNO-1" is the serial that the
        /// active-log XML is checked for.
        /// </summary>
        static BehaviorLog NewLog() { return new BehaviorLog("http://", "S1S052S002", "3.0", "V9.0", "SNO-1", "SOFT-1"); }

        [Fact]
        public void SendMgLog_posts_the_counters_and_reports_success()
        {
            using (var srv = new Loopback(req => "x#1#"))
            {
                BehaviorLog.MGLOG_URL = "http://" + srv.Addr + "/logCustom.do";
                var done = new ManualResetEvent(false);
                bool ok = false;
                var log = NewLog();
                log.FinishSendLog += (s, m) => { ok = s; done.Set(); };
                // The entry with the empty key is expected to be dropped, which is why only 2
                // FFunctions remain. The "1@2" value passes through unchanged.
                var kv = new System.Collections.Hashtable { { "OpenApp", "3" }, { "", "dropped" }, { "Backup", "1@2" } };
                log.SendMgLog("S1S052S002", "3.0", kv);
                Assert.True(done.WaitOne(10000));
                Assert.True(ok);

                // The body is a form: guid must be non-empty and text holds the JSON entity.
                var form = HttpUtility.ParseQueryString(srv.Seen[0].Body);
                Assert.NotEmpty(form["guid"]);
                JObject text = JObject.Parse(form["text"]);
                Assert.Equal("S1S052S002", (string)text["FProductID"]);
                Assert.Equal("3.0", (string)text["FVersioninfo"]);
                var funs = (JArray)text["FOperationDays"][0]["FFunctions"];
                Assert.Equal(2, funs.Count);
                Assert.Contains(funs, f => (string)f["FFunctionKey"] == "OpenApp" && (string)f["FFunctionValue"] == "3");
                Assert.Contains(funs, f => (string)f["FFunctionKey"] == "Backup" && (string)f["FFunctionValue"] == "1@2");
            }
        }

        /// <summary>
        /// A reply of "x#1#" counts as success in the test above. "x#0#busy" is expected to fail
        /// with the text after the second '#', and an empty reply to fail with the fixed message.
        /// </summary>
        [Theory]
        [InlineData("x#0#busy", "busy")]
        [InlineData("", "服务器返回空")]
        public void SendMgLog_reports_failure_replies(string reply, string expectedMsg)
        {
            using (var srv = new Loopback(req => reply))
            {
                BehaviorLog.MGLOG_URL = "http://" + srv.Addr + "/logCustom.do";
                var done = new ManualResetEvent(false);
                bool ok = true; string msg = null;
                var log = NewLog();
                log.FinishSendLog += (s, m) => { ok = s; msg = m; done.Set(); };
                log.SendMgLog("S1S052S002", "3.0", "k", "v");
                Assert.True(done.WaitOne(10000));
                Assert.False(ok);
                Assert.Equal(expectedMsg, msg);
            }
        }

        [Fact]
        public void SendActiveLog_posts_the_client_login_record()
        {
            var got = new ManualResetEvent(false);
            // There is no completion event to wait on here, so the reply function itself signals
            // that the post arrived.
            using (var srv = new Loopback(req => { got.Set(); return ""; }))
            {
                BehaviorLog.ACTIVELOG_URL = "http://" + srv.Addr + "/api/portal.do";
                NewLog().SendActiveLog("EID9", "Org9", 1);
                Assert.True(got.WaitOne(10000));
                var form = HttpUtility.ParseQueryString(srv.Seen[0].Body);
                Assert.Equal("client.login", form["action"]);
                string xml = form["clientInfo"];
                Assert.Contains("<from>EID9</from>", xml);
                Assert.Contains("<aSubVersion>1</aSubVersion>", xml);
                Assert.Contains("<serialNumber>SNO-1</serialNumber>", xml);
            }
        }
    }
}
