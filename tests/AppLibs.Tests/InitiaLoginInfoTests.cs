/*
 * Builds a fake Program Files tree in a temp folder, with BinaryFormatter-serialized Server.cfg
 * files for two products and a running process for one, and points both ProgramFiles variables at
 * it. The test then checks that InitiaLoginInfo writes each PID with its running state into
 * Config.ini. It relies on /bin/sleep and /bin/chmod, so it needs a Unix system.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Kingdee.KISCloud.InitiaLoginInfo;
using Xunit;

namespace AppLibs.Tests
{
    // 027: the login-info program on a Program Files folder holding the products' Server.cfg files.
    public class InitiaLoginInfoTests
    {
        static void Save(string file, object cfg)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var fs = File.Create(file)) new BinaryFormatter().Serialize(fs, cfg);
        }

        [Fact]
        public void Writes_the_pids_and_running_state_into_Config_ini()
        {
            string pf = Path.Combine(Path.GetTempPath(), "applibs-" + Guid.NewGuid().ToString("N"));
            string plus = Path.Combine(pf, "Common Files", "kingdee", "KIS", "KISServerPlatForm", "kis_plus");
            Save(Path.Combine(plus, "S1S052S003", "Server.cfg"), new Kingdee.DRAVEZA.UESystemSer.Foundation.ServiceConfig { PID = "U1" });
            Save(Path.Combine(plus, "S1S052S002", "Server.cfg"), new Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceConfig { PID = "P2" });
            // S1S052S001 is not installed; Pro runs from its folder (a copy of sleep under the built exe's name)
            string exe = Path.Combine(plus, "S1S052S002", "Kingdee.DRAVEZA.MobAppSer");
            File.Copy("/bin/sleep", exe);
            Process running = Process.Start(new ProcessStartInfo("/bin/chmod", "+x \"" + exe + "\"") { UseShellExecute = false });
            running.WaitForExit();
            // With argument 30, sleep keeps the process alive longer than the test, so it counts
            // as running during the check.
            running = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false });
            try
            {
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", pf);
                Environment.SetEnvironmentVariable("ProgramFiles", pf);
                string home = pf + Path.DirectorySeparatorChar;
                Assert.True(CommonBiz.InitiaLoginInfo(home));
                // U1 (S1S052S003, not running) gets 0 and P2 (S1S052S002, running) gets 1.
                // S1S052S001 has no Server.cfg and gets no entry.
                Assert.Equal(new[] { "[SysProLoginInfo]", "PIDS=U1:0,P2:1" }, File.ReadAllLines(home + "Config.ini"));
            }
            finally
            {
                // The process is killed and waited for before the folder holding its executable is
                // deleted. The environment variables are not restored.
                running.Kill();
                running.WaitForExit();
                Directory.Delete(pf, true);
            }
        }
    }
}
