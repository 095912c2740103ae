/*
 * Shared xUnit fixture for the "biz" collection. It creates a unique temp folder, points
 * WebAPICommon.SYS_PATH at it, creates and updates the database there, and builds one SerExtend
 * with fixed ProName, OrgID and PID values that the tests' raw SQL relies on. BizCollection makes
 * every class marked "biz" share this single instance and run one after another. Dispose deletes
 * the folder and everything in it.
 */
using System;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Xunit;

namespace BizLibrary.Tests
{
    /// <summary>
    /// The start-up of the desktop program against a temp folder: PubDBDAL.InitiaPubConnectString,
    /// APIManagerDBDAL.CreateDB/UpdateDBSet, then SerExtend.CreateInstance (one encrypted
    /// kismobplatform.db per run: SQLliter keeps its password process-wide).
    /// </summary>
    public class BizFixture : IDisposable
    {
        public readonly string Dir;
        public readonly SerExtend Biz;

        public BizFixture()
        {
            // A new GUID folder for each run means the database always starts empty.
            Dir = Path.Combine(Path.GetTempPath(), "biztests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Dir);
            WebAPICommon.SYS_PATH = Dir;
            PubDBDAL.InitiaPubConnectString(WebAPICommon.SYS_PATH);
            string errMsg;
            // CreateDB and UpdateDBSet must both succeed. The && skips the update if creation
            // fails, and errMsg from the failing step becomes the assertion message.
            Assert.True(APIManagerDBDAL.CreateDB(out errMsg) && APIManagerDBDAL.UpdateDBSet(out errMsg), errMsg);
            Biz = SerExtend.CreateInstance("S1S052S001", string.Empty, string.Empty, string.Empty, WebAPICommon.SYS_PATH, "16.0");
            Biz.ProName = "Server";
            Biz.OrgID = "org1";
            Biz.PID = "pid1";
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("biz")]
    public class BizCollection : ICollectionFixture<BizFixture>
    {
    }
}
