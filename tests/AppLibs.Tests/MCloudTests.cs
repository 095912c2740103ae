/*
 * Tests the enterprise-account client calls (login, registration, account info and app lists)
 * against the Account callback served by Loopback. Each test starts its own server and points
 * GFunction.CloudServerAddr at it. It then checks both a success reply and a refusal, including
 * the error text that the client passes back or substitutes. The class is in the "cloud"
 * collection, so xUnit does not run it in parallel with SSHServiceTests, which sets the same
 * static address.
 */
using System;
using System.Data;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.MCloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppLibs.Tests
{
    // 008: the enterprise-account API client against an account server on loopback.
    [Collection("cloud")]
    public class MCloudTests
    {
        // Account server: one account M100/pw, one existing company name "Taken".
        static string Account(Req r)
        {
            // Routing is by path alone and every argument comes from the query. An unknown path
            // gets an empty body.
            var q = r.Query;
            switch (r.Path)
            {
                case "/api/validatePWD":
                    return q["mID"] == "M100" && q["password"] == "pw" ? "{\"success\":true}" : "{\"success\":false,\"errorCode\":\"1002\",\"error\":\"密码错误\"}";
                case "/api/Register":
                    // The refusal sends success as the string "false" rather than a boolean. The
                    // register test expects the client to report its own message here instead of
                    // the server's error text.
                    return q["custName"] == "Taken" ? "{\"success\":\"false\",\"errorCode\":\"1001\",\"error\":\"exists\"}"
                        : new JObject { ["success"] = true, ["data"] = new JObject { ["mID"] = "M" + q["phone"] } }.ToString();
                case "/api/CustInfo":
                    return q["password"] != "pw" ? "{\"success\":false,\"error\":\"密码错误\"}"
                        : "{\"success\":true,\"data\":{\"custName\":\"公司\\\"甲\",\"email\":\"a@b.c\",\"name\":\"张三\",\"phone\":\"139\"}}";
                case "/api/custAppList":
                    // Type 2 gives the bought app A1 with two licence records, one of them created
                    // by self-service. Any other type gives A2 with no records.
                    return q["type"] == "2"
                        ? "{\"success\":true,\"data\":[{\"appId\":\"A1\",\"appName\":\"销售\",\"licenceQuantity\":\"5\",\"usedQuantity\":2,\"effectiveDate\":\"2020-01-01\",\"expiredDate\":\"2030-01-01\",\"record\":[" +
                          "{\"createUser\":\"客户自助\",\"effectiveDate\":\"2020-01-01\",\"expiredDate\":\"2040-01-01\",\"licenceQuantity\":1,\"createDate\":\"2020-01-01\"}," +
                          "{\"createUser\":\"ops\",\"effectiveDate\":\"2020-01-01\",\"expiredDate\":\"2030-01-01\",\"licenceQuantity\":5,\"createDate\":\"2020-01-01\"}]}]}"
                        : "{\"success\":true,\"data\":[{\"appId\":\"A2\",\"appName\":\"库存\",\"record\":[]}]}";
                case "/api/moreApp":
                    return "{\"success\":true,\"data\":[{\"appId\":\"A3\",\"appName\":\"财务\"}]}";
            }
            return "";
        }

        [Fact]
        public void Login_checks_the_password_with_the_server()
        {
            using (var srv = new Loopback(Account))
            {
                GFunction.CloudServerAddr = srv.Addr;
                string err;
                // The padded id still logs in even though the server compares against M100
                // exactly, so the client trims the id before sending it.
                Assert.True(MCloudUserOPT.Login(" M100 ", "pw", out err));
                Assert.False(MCloudUserOPT.Login("M100", "bad", out err));
                Assert.Equal("密码错误", err);
            }
        }

        [Fact]
        public void Register_returns_the_new_id_or_the_name_exists_error()
        {
            using (var srv = new Loopback(Account))
            {
                GFunction.CloudServerAddr = srv.Addr;
                string mID, err;
                Assert.True(MCloudUserOPT.RegistUser("新公司", "a@b.c", "pw", "张三", "139", out mID, out err));
                Assert.Equal("M139", mID);
                Assert.False(MCloudUserOPT.RegistUser("Taken", "a@b.c", "pw", "张三", "139", out mID, out err));
                Assert.Equal("企业名称已存在,请重新输入", err);
            }
        }

        [Fact]
        public void Account_info_is_read_into_MIDObj()
        {
            using (var srv = new Loopback(Account))
            {
                GFunction.CloudServerAddr = srv.Addr;
                string err;
                MIDObj o = MCloudUserOPT.GetEIDInfor("M100", "pw", out err, 1);
                Assert.Equal("公司\"甲", o.CustName);
                Assert.Equal("张三", o.ContactName);
                Assert.Equal("139", o.Phone);
                Assert.Null(MCloudUserOPT.GetEIDInfor("M100", "bad", out err, 1));
                Assert.Equal("密码错误", err);
            }
        }

        [Fact]
        public void App_lists_join_bought_trial_and_more_apps()
        {
            using (var srv = new Loopback(Account))
            {
                GFunction.CloudServerAddr = srv.Addr;
                DataTable dt; string err;
                Assert.True(MCloudAppOPT.GetAppList("M100", out dt, out err));
                // Three rows come back in this order: A1 from the type-2 list, A2 from the other
                // list, then A3 from moreApp.
                Assert.Equal(3, dt.Rows.Count);
                // licenceQuantity arrives as the string "5" and usedQuantity as the number 2, yet
                // both read back as int, so the client converts them. The bought app gets AppState
                // 2.
                Assert.Equal(new object[] { "A1", 5, 2, 2, "正式购买" }, new[] { dt.Rows[0]["appId"], dt.Rows[0]["licenceQuantity"], dt.Rows[0]["usedQuantity"], dt.Rows[0]["AppState"], dt.Rows[0]["AppStateDesc"] });
                // A2's reply has no licenceQuantity, and it reads as 0 with AppState 3. A3 from
                // moreApp gets AppState 0.
                Assert.Equal(new object[] { "A2", 0, 3, "正在试用" }, new[] { dt.Rows[1]["appId"], dt.Rows[1]["licenceQuantity"], dt.Rows[1]["AppState"], dt.Rows[1]["AppStateDesc"] });
                Assert.Equal(new object[] { "A3", 0, "申请试用" }, new[] { dt.Rows[2]["appId"], dt.Rows[2]["AppState"], dt.Rows[2]["AppStateDesc"] });
                // self-service records are left out of the purchase record
                var bought = (DataTable)MCloudAppOPT.HsAppBuyedInforDt["A1"];
                // Of A1's two records only the non-self-service one is kept, so the expiry is
                // 2030-01-01 rather than 2040-01-01. The reply's expiredDate is read back under
                // the column name expireDate.
                Assert.Equal(1, bought.Rows.Count);
                Assert.Equal("2030-01-01", bought.Rows[0]["expireDate"]);
            }
        }
    }
}
