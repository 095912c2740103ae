using System;
using Kingdee.DRAVEZA.MobWeb.AcctManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AcctManager.Tests
{
    /// <summary>
    /// 014's account-set controller as the server loads it (its own AppDomain, found by base type BaseController) and calls it over /Webapi/Router.
    /// No SQL Server here: the set template cannot be loaded, the controller still starts.
    /// </summary>
    [Collection("acct")]
    public class AcctManagerTests
    {
        [Fact]
        public void ControllerLoadedFromItsDllAnswersOverRouter()
        {
            using (AcctServer server = new AcctServer())
            {
                server.Start();
                JObject backups = server.Call("GetBackupAcctList", "");
                Assert.Equal("200", (string)backups["Result"]);
                Assert.Equal("200", (string)backups["DataJson"]["Result"]);
            }
        }

        [Fact]
        public void DefaultAcctNumUsesThe24HourClock()
        {
            // DefaultAcctNum answers a plain string (a helper for the app, not a Router action: the Router wants a ResponseJSon)
            string before = DateTime.Now.ToString("yyyyMMddHH");
            string acctNum = new AcctManageControler().DefaultAcctNum();
            string after = DateTime.Now.ToString("yyyyMMddHH");
            Assert.Matches("^AIS[0-9]{14}$", acctNum);
            Assert.Contains(acctNum.Substring(3, 10), new[] { before, after });
        }

        [Fact]
        public void BadInputAndMissingTemplateAnswerTheirCodes()
        {
            using (AcctServer server = new AcctServer())
            {
                server.Start();

                JObject notNumber = server.Call("GetAcct", "{\"Acctsys\":\"x\"}");
                Assert.Equal("201", (string)notNumber["DataJson"]["Result"]);
                Assert.Equal("获取查询条件出错", (string)notNumber["DataJson"]["ErrMsg"]);
                JObject noSys = server.Call("GetAcct", "{\"Acctsys\":\"\"}");
                Assert.Equal("没有选择会计科目体系", (string)noSys["DataJson"]["ErrMsg"]);

                JObject emptyList = server.Call("DeleteAcct", "[]");
                Assert.Equal("205", (string)emptyList["DataJson"]["Result"]);

                // the set template was not loaded at start (no install path / SQL Server): create reaches the DAL, which refuses
                JObject create = server.Call("CreateNewAcctSys", "[{\"AcctNumber\":\"AIS1\"}]");
                Assert.Equal("206", (string)create["DataJson"]["Result"]);
                Assert.Contains("AIS1:账套模板文件不存在", (string)create["DataJson"]["ErrMsg"]);
            }
        }
    }
}
