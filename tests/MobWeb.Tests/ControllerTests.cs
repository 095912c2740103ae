using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Xunit;

namespace MobWeb.Tests
{
    public class ControllerTests
    {
        private class AcctController : BaseController
        {
            public override string GetDefaultAcctDB() { return "AIS001"; }
        }

        [Fact]
        public void Business_data_reaches_the_controller_or_answers_early()
        {
            AcctController ctl = new AcctController();
            Assert.True(ctl.InitiaSetting(new InitiaGLParam { ProductID = "S1S003S001", AppPath = "/tmp/app", SerEID = "10001" }));
            Assert.Equal("S1S003S001", ctl.ProductID);

            Assert.Equal("", ctl.DoBeforeBiz(new InvokeAPIParam { BusinessJSonStr = "{\"EID\":\"10001\",\"Data\":\"[1]\"}" }));
            Assert.Equal("[1]", ctl.BizJSon.Data.ToString());
            Assert.Equal("AIS001", ctl.BizJSon.AccountDB);

            Assert.Contains("\"205\"", ctl.DoBeforeBiz(new InvokeAPIParam { BusinessJSonStr = "{bad" }));
        }
    }
}
