/*
 * Tests the user and sub-licence store through UserDBDAL and SubLicInfoDAL. Users are added,
 * looked up by name and ID, updated, given a passport and marked deleted. Usage records are added,
 * queried, counted and cleared. Sub-licence rows written as ModuleInfo items are read back as
 * modules. The tests share the "store" collection, so xUnit runs them one after another, and the
 * usage and sub-licence tests clear their tables before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using Xunit;

namespace ServerManager.Tests
{
    [Collection("store")]
    public class StoreTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit sets up the store before any test runs; nothing
        /// is kept from it.
        /// </summary>
        public StoreTests(StoreFixture store)
        {
        }

        [Fact]
        public void UsersAreSavedReadAndMarkedDeleted()
        {
            UserDBDAL dal = new UserDBDAL();
            UserInfo user = new UserInfo { OrgID = "org1", UserName = "Alice", EmailOrPhone = "13800000000", Password = "p1", UsingStatus = 1 };
            string userID = dal.AddUser(user);

            Assert.True(dal.CheckUserExists("Alice"));
            // The second argument excludes that user ID from the check, so a user's own name does
            // not count as taken by someone else.
            Assert.False(dal.CheckUserExists("Alice", userID));
            // The name is looked up in lower case and still finds "Alice", so this overload
            // matches names without regard to case.
            Assert.Equal(userID, dal.GetUserInfo("alice", false).UserID);

            user.Password = "p2";
            dal.SaveUser(user);
            dal.SetKDPassport(userID, "alice@kd", "1");
            UserInfo read = dal.GetUserInfo(userID);
            Assert.Equal("p2", read.Password);
            Assert.Equal("alice@kd", read.KDPassport);

            dal.DeleteUser(userID);
            // Deleting keeps the row and sets UsingStatus to Deleted, which is why the user is
            // still found in GetUserList.
            Assert.Equal((int)UserUsingStatus.Deleted, dal.GetUserList().Single(u => u.UserID == userID).UsingStatus);
        }

        [Fact]
        public void UsageRecordsAreSavedCountedAndCleared()
        {
            UserDBDAL dal = new UserDBDAL();
            // Clearing first means the counts below see only the two records this test adds.
            dal.ClearAllProductLogonUser();
            dal.AddModuleRecord(new LogonUserInfo { PID = CommonDefinition.PID, AcctUserName = "bob", ModuleID = "M1", WorkStation = "PC1", IP = "127.0.0.1", LogType = 1, GroupID = "G1", UpdateTime = DateTime.Now });
            dal.AddModuleRecord(new LogonUserInfo { PID = CommonDefinition.PID, AcctUserName = "bob", ModuleID = "M1", WorkStation = "PC2", IP = "127.0.0.2", LogType = 1, GroupID = "G1", UpdateTime = DateTime.Now });

            List<LogonUserInfo> list = dal.GetLogonUserList("bob", "M1");
            Assert.Equal(2, list.Count);
            Assert.Equal("PC1", list[0].WorkStation);
            Assert.True(dal.CheckUsingRecord("M1", "PC2", "127.0.0.2"));
            Assert.Equal(1, dal.GetWHBLogonUserCount("PC1", "127.0.0.1"));
            // The two M1 records are counted per module ID, giving 2 as a short.
            Assert.Equal((short)2, dal.GetAllSiteUsingInfo()["M1"]);

            dal.ClearAllProductLogonUser();
            // Once the table is empty, the parameterless list call returns null, not an empty
            // list.
            Assert.Null(dal.GetLogonUserList());
        }

        [Fact]
        public void SubLicenceRowsComeBackAsModules()
        {
            UserDBDAL dal = new UserDBDAL();
            string err;
            // Earlier rows are removed so that the query returns exactly the two modules below.
            dal.DeleteSubLicAllInfor(out err);
            ModuleCollection modules = new ModuleCollection
            {
                new ModuleInfo { SubLicSNO = "SNO1", GroupName = "云进销存", ID = "E1", ServiceEndDate = "2030-12-31", MaxSiteCount = 5, ERItemType = "2" },
                new ModuleInfo { SubLicSNO = "SNO2", GroupName = "云报表", ID = "E2", ServiceEndDate = "2030-06-30", MaxSiteCount = 2, ERItemType = "4" }
            };
            Assert.True(dal.AddSubLicInfor(modules, out err), err);

            // The date passed is later than both end dates, and both rows still come back, in the
            // order they were added.
            ModuleCollection list = new SubLicInfoDAL().GetWHBSubLicInfoList("2031-01-01");

            Assert.Equal(2, list.Count);
            Assert.Equal("2", list[0].ERItemType);
            // The module name is built as the GroupName followed by the SNO in parentheses.
            Assert.Equal("云进销存(SNO1)", list[0].ModuleName);
            Assert.Equal((short)5, list[0].MaxSiteCount);
            Assert.Equal("2030-12-31", list[0].ServiceEndDate);
            Assert.Equal("4", list[1].ERItemType);
            Assert.Equal("E2", list[1].ID);
            Assert.Equal((short)2, list[1].MaxSiteCount);
        }
    }
}
