/*
 * Runs the local platform store and the connection-string helpers against real files. Each store
 * test goes through WithStore, which points the static WebAPICommon.SYS_PATH at a new temporary
 * folder, creates and configures the database there, runs the body and restores the previous path.
 * The store tests cover encryption on disk, case-insensitive app lookups, licence updates, push
 * app types and account bindings, while the connection-string tests only inspect the returned
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.DBCommon;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Xunit;

namespace MobWeb.Tests
{
    public class LocalStoreTests
    {
        /// <summary>
        /// Shared by all WithStore calls so that one body never changes SYS_PATH while another is
        /// still using it.
        /// </summary>
        private static readonly object m_lock = new object();

        /// <summary>
        /// SYS_PATH must be set before CreateDB and UpdateDBSet, because the store file is then
        /// looked up under that folder; both calls must succeed before act runs.
        /// </summary>
        private static void WithStore(Action act)
        {
            lock (m_lock)
            {
                string oldPath = WebAPICommon.SYS_PATH;
                // The trailing separator is needed because callers build file paths by plain
                // concatenation, as in SYS_PATH + "kismobplatform.db".
                string dir = Path.Combine(Path.GetTempPath(), "mobweb_db_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(dir);
                WebAPICommon.SYS_PATH = dir;
                try
                {
                    string errMsg;
                    Assert.True(APIManagerDBDAL.CreateDB(out errMsg), errMsg);
                    Assert.True(APIManagerDBDAL.UpdateDBSet(out errMsg), errMsg);
                    act();
                }
                finally
                {
                    // Restored in finally so that a failing assertion inside act does not leave
                    // later code pointed at the temporary folder.
                    WebAPICommon.SYS_PATH = oldPath;
                }
            }
        }

        [Fact]
        public void Store_is_encrypted_and_keeps_local_app_and_licence()
        {
            WithStore(() =>
            {
                byte[] head = new byte[16];
                // An unencrypted SQLite file starts with the text "SQLite format 3" followed by a
                // zero byte; seeing anything else in the first bytes shows the store is written
                // encrypted.
                using (FileStream fs = File.OpenRead(WebAPICommon.SYS_PATH + "kismobplatform.db")) { fs.Read(head, 0, 16); }
                Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(head, 0, 15));

                string errMsg;
                LocalAppInfor app = new LocalAppInfor { ProductID = "S1S009S005", AppCode = "App004918", AppCaption = "授权", Status = 1, IsFree = false };
                Assert.True(APIManagerDBDAL.SaveLocalAppInfo(app, APIManagerDBDAL.APPTYPE_LOCAL, out errMsg), errMsg);
                // The codes use different letter case on save, update and read (App004918,
                // app004918, APP004918), so the assertions below pass only if lookups ignore case.
                APIManagerDBDAL.UpdateLocalAppStatus("app004918", "S1S009S005", 0);

                LocalAppInfor back = APIManagerDBDAL.GetSingleLocalAppInfor("APP004918", "s1s009s005");
                Assert.Equal("授权", back.AppCaption);
                Assert.Equal(0, back.Status);
                Assert.False(back.IsFree);
                Assert.Single(APIManagerDBDAL.GetLocalAppInfos("S1S009S005"));
                Assert.Equal("授权", APIManagerDBDAL.GetSingleStoreAppName("App004918"));
                // An app code that was never saved yields null rather than an empty object.
                Assert.Null(APIManagerDBDAL.GetSingleLocalAppInfor("App000001", "S1S009S005"));

                // There are two updates for the same app, first with type "0" and then with "1". A
                // single row afterwards carrying lic2 and type 1 shows that the second call
                // replaces the first instead of adding a row.
                APIManagerDBDAL.UpdateLicenseInfo("App004918", "0", "ac", "lic1", "enc", "p");
                APIManagerDBDAL.UpdateLicenseInfo("App004918", "1", "ac", "lic2", "enc", "p");
                DataTable lic = APIManagerDBDAL.GetSingleAppLicInfo("App004918");
                Assert.Equal(1, lic.Rows.Count);
                Assert.Equal("lic2", lic.Rows[0]["FLicense"].ToString());
                Assert.Equal("1", lic.Rows[0]["FType"].ToString());
            });
        }

        [Fact]
        public void Push_apps_are_kept_apart_from_installed_apps()
        {
            WithStore(() =>
            {
                string errMsg;
                // Apps saved with either push type must stay out of GetLocalAppInfos, which lists
                // installed apps only.
                APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = "P1", AppCode = "App000010" }, APIManagerDBDAL.APPTYPE_PUSHSYS, out errMsg);
                APIManagerDBDAL.SaveLocalAppInfo(new LocalAppInfor { ProductID = "P1", AppCode = "App000011" }, APIManagerDBDAL.APPTYPE_PUSHSHOW, out errMsg);
                Assert.Empty(APIManagerDBDAL.GetLocalAppInfos("P1"));
                // The push-sys dictionary is keyed by the lower-case app code, so App000010 is
                // found as app000010.
                Assert.True(APIManagerDBDAL.GetLocalPushSysAppInfos("P1").ContainsKey("app000010"));
                Assert.Equal("App000011", APIManagerDBDAL.GetLocalPushShowAppInfos("P1")[0].AppCode);
                APIManagerDBDAL.DeleteLocalAppInfo("App000010", "P1");
                Assert.False(APIManagerDBDAL.GetLocalPushSysAppInfos("P1").ContainsKey("app000010"));
            });
        }

        [Fact]
        public void App_is_bound_to_account_databases_and_unbound()
        {
            WithStore(() =>
            {
                string errMsg;
                Assert.True(APIManagerDBDAL.AddAppBindingAcct("App004918", new List<string> { "AIS001", "AIS002" }, out errMsg), errMsg);
                // The databases come back in the order they were bound, and the lower-case code
                // still finds the binding.
                Assert.Equal(new[] { "AIS001", "AIS002" }, APIManagerDBDAL.GetUnInstallDBList("app004918", out errMsg).ToArray());
                Assert.True(APIManagerDBDAL.DeleteAppBindingAcct("App004918", out errMsg), errMsg);
                Assert.Empty(APIManagerDBDAL.GetUnInstallDBList("App004918", out errMsg));
            });
        }
    }

    public class ConnectStringTests
    {
        [Fact]
        public void Public_database_follows_product_id()
        {
            // The product id picks the public catalog regardless of case (lower-case s1s003s002
            // still matches), and an unrecognised id falls back to AcctCtl.
            Assert.Contains("Initial Catalog=AcctCommerce;", DBCommonHelper.GetPublicDBCnnString("s1s003s002"));
            Assert.Contains("Initial Catalog=AcctRetail;", DBCommonHelper.GetPublicDBCnnString("S1S004S001"));
            Assert.Contains("Initial Catalog=AcctOEM;", DBCommonHelper.GetPublicDBCnnString("S1S013S001"));
            Assert.Contains("Initial Catalog=AcctCtl;", DBCommonHelper.GetPublicDBCnnString("unknown"));
        }

        [Fact]
        public void Business_database_string_names_the_account_database()
        {
            // With an empty third argument the string still begins with the catalog followed by a
            // data source starting with ".", and it carries a connect timeout.
            string cnn = DBCommonHelper.GetBizDBCnnString("AIS20240101", "S1S003S001", "");
            Assert.StartsWith("Initial Catalog=AIS20240101;Data Source=.", cnn);
            Assert.Contains("Connect Timeout=", cnn);
        }
    }
}
