/*
 * Builds a web API configuration holding one app with a route, a register entry and a right, saves
 * it to a fresh temporary folder, loads it back and checks that each nested list survives the
 * round trip. It then asks for a system configuration file that was never written, expecting null
 * and an error message, and finally deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Xunit;

namespace MobWeb.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void WebAPIConfig_is_saved_and_read_back_with_apps_and_routes()
        {
            // A GUID-named folder under the temp path keeps repeated or parallel runs from reading
            // each other's saved files.
            string dir = Path.Combine(Path.GetTempPath(), "mobweb_cfg_" + Guid.NewGuid().ToString("N"));
            WebAPICfg cfg = new WebAPICfg();
            AppCfgInfor app = new AppCfgInfor { AppCode = "App004918", AppName = "授权", AllowDel = "1" };
            app.AppDetailInforList.Add(new AppCfgDetailInfor { RouteName = "appauth", NeedRoute = "1", DllName = "Auth.dll", IsEncrypt = true });
            app.AppDetailInforList[0].AppRegisterInforList.Add(new AppCfgRegisterInfor { FileName = "a.ocx" });
            app.AppRightInforList.Add(new AppCfgRightInfor { RightCode = "1", RightMask = "1", Name = "查询", Description = "d" });
            cfg.AppInforList.Add(app);
            string errMsg;
            Assert.True(WebAPIConfigDAL.SaveWebAPICfg(cfg, dir, out errMsg), errMsg);

            // errMsg is reused here; the save's message is no longer needed once the assertion
            // above has passed.
            WebAPICfg back = WebAPIConfigDAL.LoadWebAPICfg(dir, out errMsg);
            AppCfgInfor b = back.AppInforList[0];
            Assert.Equal("App004918", b.AppCode);
            Assert.Equal("1", b.AllowDel);
            Assert.Equal("appauth", b.AppDetailInforList[0].RouteName);
            Assert.True(b.AppDetailInforList[0].IsEncrypt);
            Assert.Equal("a.ocx", b.AppDetailInforList[0].AppRegisterInforList[0].FileName);
            Assert.Equal("查询", b.AppRightInforList[0].Name);

            // 系统应用配置文件不存在时返回null并给出错误
            Assert.Null(WebAPIConfigDAL.LoadWebAPICfgByFileName(dir, "SysWebAPIConfig.xml", out errMsg));
            // Only a non-empty message is required, so its wording can change without breaking
            // this test.
            Assert.NotEqual("", errMsg);
            Directory.Delete(dir, true);
        }
    }
}
