/*
 * Tests the local store through PubDBDAL and the SerExtend instance on the shared biz fixture:
 * dictionary keys, sub-licence trial rows and device bindings, users and logons, local and cloud
 * backup plans, and the operation log. Each test writes under its own keys, pids or account names.
 * Several tests insert binding or logon rows with raw SQL and then read them back through the DAL
 * methods to check mapping, update-in-place and counting rules. Because the database lives for the
 * whole collection, some tests delete or clear what they added at the end.
 */
using System.Collections.Generic;
using System.Data;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BizLibrary.Tests
{
    [Collection("biz")]
    public class StoreTests
    {
        private readonly BizFixture f;

        public StoreTests(BizFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void Dictionary_SetGetRemove()
        {
            PubDBDAL.SetDictionaryToDB("IsFirLogin", "123");
            // A second set on the same key overwrites the value instead of adding a row. A removed
            // key reads as an empty string, not null.
            PubDBDAL.SetDictionaryToDB("IsFirLogin", "456");
            Assert.Equal("456", PubDBDAL.GetDictionaryFromDB("IsFirLogin"));
            PubDBDAL.RemoveDictionaryFromDB("IsFirLogin");
            Assert.Equal("", PubDBDAL.GetDictionaryFromDB("IsFirLogin"));
            Assert.True(PubDBDAL.CheckDB());
        }

        [Fact]
        public void SubLicTrial_SavedBase64AndReadBackWithBindings()
        {
            string err;
            Dictionary<string, string> dic = new Dictionary<string, string> {
                { "licstartdate", "2026-01-01" }, { "licenddate", "2026-12-31" }, { "maxusecount", "5" },
                { "pid", "pid1" }, { "encryptid", "enc1" }, { "trialstatus", "1" } };
            // The second call with the same pid and encryptid updates the existing row, as the
            // single-row count below shows.
            Assert.True(PubDBDAL.UpdateSubLicTrialData(dic, out err), err);
            dic["trialstatus"] = "2";
            Assert.True(PubDBDAL.UpdateSubLicTrialData(dic, out err), err);

            DataTable dt = PubDBDAL.GetSpecialSubLicTrialDataList("pid1", "enc1");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("2", dt.Rows[0]["FTrialStatus"].ToString());
            // maxusecount is stored Base64-encoded, so "5" is stored as NQ==.
            Assert.Equal("NQ==", dt.Rows[0]["FMaxUseCount"].ToString());
            Assert.Equal(1, PubDBDAL.GetSubLicTrialData("pid1", out err).Rows.Count);
            // Trial rows are kept apart from genuine rows, so the genuine list for enc1 stays
            // empty.
            Assert.Equal(0, PubDBDAL.GetSpecialSubLicGenuineDataList("pid1", "enc1").Rows.Count);

            PubDBDAL.GetSQLliter().ExecuteSQL("insert into t_ns_SubLicEqBindInfor(FYZJUser,FEncryptID,FPID,FForbidden,FEncryptType,FSubLicSNO) values('u1','enc1','pid1','0','2','sno1')");
            DataTable bind = PubDBDAL.GetEncryptUserBindInfoByEncrypID("enc1", "pid1");
            Assert.Equal(1, bind.Rows.Count);
            // One binding that is not forbidden counts as one in use. The count is returned as a
            // string keyed by encrypt id.
            Assert.Equal("1", PubDBDAL.GetSubLicSiteTrialUsingCount("pid1")["enc1"]);
            string id = bind.Rows[0]["FID"].ToString();
            Assert.True(PubDBDAL.UpdateEquipmentBindForbiddenByID(id, "1", out err));
            Assert.Equal("1", PubDBDAL.GetEncryptUserBindInfoByLicSNO("sno1", "pid1").Rows[0]["FForbidden"].ToString());
            // Once the binding is forbidden it no longer counts, and enc1 drops out of the
            // dictionary instead of showing 0.
            Assert.False(PubDBDAL.GetSubLicSiteTrialUsingCount("pid1").ContainsKey("enc1"));
            Assert.True(PubDBDAL.DeleteBindInforByID(id, out err));
            Assert.Equal(0, PubDBDAL.GetEncryptUserBindInfoByEncrypID("enc1", "pid1").Rows.Count);
        }

        [Fact]
        public void SubLicTrial_CloudListInitsLocalRowsAndIsSentBackWithFreeCount()
        {
            string err;
            SubLicTrialItem item = new SubLicTrialItem { EncryptID = "enc7", LicName = "Backup", MaxUseCount = "3", TrialStatus = "0" };
            // The first call inserts the row. The second call updates the name but keeps the
            // stored status "0". Only the later call with ISUpdate "Y" changes the status and end
            // time, as the list read below shows.
            Assert.True(PubDBDAL.InitiaSubLicTrialData("pid7", new List<SubLicTrialItem> { item }, out err), err);
            item.TrialStatus = "1";
            item.LicName = "Backup2";
            Assert.True(PubDBDAL.InitiaSubLicTrialData("pid7", new List<SubLicTrialItem> { item }, out err), err);
            DataTable dt = PubDBDAL.GetSpecialSubLicTrialDataList("pid7", "enc7");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("0", dt.Rows[0]["FTrialStatus"].ToString());
            Assert.Equal("Backup2", dt.Rows[0]["FLicName"].ToString());
            item.ISUpdate = "Y";
            item.TrialData.EndTime = "2026-12-31";
            Assert.True(PubDBDAL.InitiaSubLicTrialData("pid7", new List<SubLicTrialItem> { item }, out err), err);

            // One active binding for enc7 is inserted before the list is built for sending.
            PubDBDAL.GetSQLliter().ExecuteSQL("insert into t_ns_SubLicEqBindInfor(FYZJUser,FEncryptID,FPID,FForbidden,FEncryptType) values('u1','enc7','pid7','0','2')");
            List<SubLicTrialItem> sent = PubDBDAL.GetSubLicTrialItemList("pid7");
            Assert.Single(sent);
            Assert.Equal("1", sent[0].TrialStatus);
            Assert.Equal("2026-12-31", sent[0].TrialData.EndTime);
            // TryCount is the free count: maxusecount 3 minus the one active binding gives 2.
            Assert.Equal("2", sent[0].TrialData.TryCount);
        }

        [Fact]
        public void UsersAndLogons_SavedAndReadBack()
        {
            string msg;
            string json = "{\"UserName\":\"Admin Li\",\"EmailOrPhone\":\"13800000000\",\"Password\":\"pw\",\"KDPassport\":\"uid1\",\"KDPassportStatus\":\"2\",\"IsAdmin\":\"true\",\"OrgID\":\"org1\"}";
            // SaveUser returns the new id. When that id is passed to CheckUserExists, the user
            // itself is excluded, so the name counts as taken only against other ids.
            string userId = f.Biz.SaveUser(json, out msg);
            Assert.NotEqual("", userId);
            Assert.True(f.Biz.CheckUserExists("Admin Li", ""));
            Assert.False(f.Biz.CheckUserExists("Admin Li", userId));
            JArray users = JArray.Parse(f.Biz.GetUserList(out msg));
            Assert.Single(users);
            Assert.Equal("true", (string)users[0]["IsAdmin"]);
            Assert.Equal(userId, (string)users[0]["UserID"]);

            // A logon row is inserted directly with the current local time. Logout then matches it
            // on workstation, IP and module, and the list becomes empty.
            PubDBDAL.GetSQLliter().ExecuteSQL("insert into t_ns_UsingRec(FPID,FAcctUserName,FModuleID,FWorkStation,FIP,FLogType,FGroupID,FUpdateTime) values('pid1','Admin Li','m1','PC1','10.0.0.2',1,'g1',datetime('now','localtime'))");
            JArray logons = JArray.Parse(f.Biz.GetLogonUserList(out msg));
            Assert.Single(logons);
            Assert.Equal("PC1", (string)logons[0]["WorkStation"]);
            Assert.True(f.Biz.Logout("PC1", "10.0.0.2", "m1", out msg));
            Assert.Empty(JArray.Parse(f.Biz.GetLogonUserList(out msg)));

            // DeleteUser with an empty id removes the user saved above, as the empty list after it
            // shows.
            Assert.True(f.Biz.DeleteUser("", out msg));
            Assert.Empty(JArray.Parse(f.Biz.GetUserList(out msg)));
        }

        [Fact]
        public void LocalAutoBackupPlan_SavedReadBackAndSamePlanFound()
        {
            string msg;
            // The plan is a single comma-separated string of key=value pairs. GetAutoBackInfo
            // returns it as JSON under other names: HappendTime becomes HappenTime, BKDir becomes
            // BackPath and OverDay becomes overday.
            Assert.True(f.Biz.SetAutoBackInfo("AIS001", "FAcctName=Shop,FDBName=AIS001,BKDir=/bak,FileName=Shop,HappendDay=7,HappendTime=12:00:00,IsDel=1,OverDay=30,IsAutoBackUp=0", out msg), msg);
            Assert.True(f.Biz.GetAutoBackInfo("AIS001", out msg));
            JObject plan = (JObject)JArray.Parse(msg)[0];
            Assert.Equal("12:00:00", (string)plan["HappenTime"]);
            Assert.Equal("/bak", (string)plan["BackPath"]);
            Assert.Equal("30", (string)plan["overday"]);

            // A plan for another account at the same time is found, and its account name Shop
            // comes back in msg. Neither the same account nor a different time counts as a clash.
            Assert.True(f.Biz.HasSameBackupPlan("AIS002", "12:00:00", out msg));
            Assert.Equal("Shop", msg);
            Assert.False(f.Biz.HasSameBackupPlan("AIS001", "12:00:00", out msg));
            Assert.False(f.Biz.HasSameBackupPlan("AIS002", "13:00:00", out msg));

            // An empty setting string clears the plan, after which GetAutoBackInfo with an empty
            // account returns an empty array.
            Assert.True(f.Biz.SetAutoBackInfo("AIS001", "", out msg));
            Assert.True(f.Biz.GetAutoBackInfo("", out msg));
            Assert.Empty(JArray.Parse(msg));
        }

        [Fact]
        public void CloudAutoBackupPlan_CountsStartedPlansAndStopsAll()
        {
            string msg;
            Dictionary<string, string> set = new Dictionary<string, string> { { "AutoStatus", "1" }, { "BKPath", "/bak" }, { "BKSetTimeHour", "02" }, { "BKSetTimeMin", "30" } };
            Assert.True(f.Biz.SetCloudAutoBackSetInfo("C001", set, out msg), msg);
            Assert.True(f.Biz.SetCloudAutoBackSetInfo("C002", set, out msg), msg);
            // Both plans set AutoStatus 1, so the total count of valid plans is 2.
            Assert.Equal(2, f.Biz.GetAutoStatusValidTotalCount());
            Assert.Equal(1, f.Biz.GetAutoStatusCountByStart("C001", out msg));
            // C002, set to the same hour and minute, is reported in msg as the clash for C001.
            Assert.True(f.Biz.HasSameCloudBackupPlan("C001", "02", "30", out msg));
            Assert.Equal("C002", msg);
            Assert.True(f.Biz.StopAllCloudAutoBackSet(out msg));
            Assert.False(f.Biz.ExistValidAutoCloudBakSet("0"));
            // Stopping all plans leaves no valid plan. Clearing C002 then removes the clash for
            // 02:30 entirely.
            Assert.True(f.Biz.ClearCloudAutoBackSetInfor("C002", out msg));
            Assert.False(f.Biz.HasSameCloudBackupPlan("C001", "02", "30", out msg));
        }

        [Fact]
        public void OperationLog_WrittenAndReadBack()
        {
            string err;
            Assert.True(f.Biz.InsertOperationDes("admin", "backup AIS001", out err), err);
            Assert.True(f.Biz.InsertOperationDes("admin", "shrink AIS001", out err), err);
            DataTable dt = f.Biz.GetOperationLog(out err);
            // The log reads newest first, so row 0 holds the second entry and row 1 the first.
            Assert.Equal("shrink AIS001", dt.Rows[0]["FOpCaption"].ToString());
            Assert.Equal("admin", dt.Rows[1]["FUserName"].ToString());
        }
    }
}
