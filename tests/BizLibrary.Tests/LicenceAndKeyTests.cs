/*
 * Tests licence handling on the shared biz fixture. With no key and no licence file the status
 * stays empty. A licence or temp licence that fails its check leaves the stored status, the
 * sub-licence rows and the license file as they were, and an import without a SoftCode is refused.
 * The temp file, the license file and the planted enc8 row are removed in finally, so other tests
 * see the same state.
 */
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Xunit;

namespace BizLibrary.Tests
{
    [Collection("biz")]
    public class LicenceAndKeyTests
    {
        private readonly BizFixture f;

        public LicenceAndKeyTests(BizFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void NoLicenceFileAndNoKey_LeavesStateToLoginAndReportsNoKey()
        {
            string shieldId, shieldType;
            // No key is attached during the test run, so the shield id comes back empty.
            f.Biz.CheckKeyShield(out shieldId, out shieldType);
            Assert.Equal("", shieldId);

            ProductInfo info = f.Biz.GetProductInfo(true, false);
            Assert.Equal("", info.LicStatus);
            Assert.NotEqual("", info.ErrMsg);
            // The licence is looked for in a file named license directly inside the fixture
            // folder.
            Assert.Equal(Path.Combine(f.Dir, "license"), info.LicenseFilePath);
        }

        [Fact]
        public void TempLicenceThatFailsItsCheck_LeavesTheStatusAsItWas()
        {
            // The status is read before the import, so the comparison holds whatever earlier tests
            // left behind.
            ProductInfo before = f.Biz.GetProductInfo(true, false);
            string temp = Path.Combine(f.Dir, "LicenseValidity.dat");
            File.WriteAllText(temp, "[kingdee kis erp V14.1]\r\nSoftwareName=kingdee kis erp V14.1\r\n");
            try
            {
                string msg;
                // The file has only a section header and a name line, so its check fails and the
                // import returns false.
                Assert.False(f.Biz.ImportTempLicense(temp, out msg));
                ProductInfo info = f.Biz.GetProductInfo(true, false);
                Assert.Equal(before.LicStatus, info.LicStatus);
                Assert.Equal(before.ErrMsg, info.ErrMsg);
                Assert.Equal(before.ExpireDate, info.ExpireDate);
            }
            finally
            {
                File.Delete(temp);
            }
        }

        [Fact]
        public void SubLicGenuine_NotRewrittenFromALicenceThatFailsItsCheck()
        {
            string lic = Path.Combine(f.Dir, "license");
            // An existing genuine row for enc8 is planted first, so the test can show that it is
            // not replaced.
            PubDBDAL.GetSQLliter().ExecuteSQL("insert into t_ns_SubLicInfor(FPID,FLicType,FLicName,FEncryptID,FSubLicSNO) values('pid1','1','Old','enc8','sno8')");
            // The file offers a sub-licence line for sno9/enc9. Because the licence fails its
            // check, the update must neither change the enc8 row nor add an enc9 row.
            File.WriteAllText(lic, "[kingdee kis whb V1.0]\r\nSoftwareName=kingdee kis whb V1.0\r\nSubLicInfo=sno9,99,2099-01-01,enc9,TmV3\r\n");
            try
            {
                string msg;
                Assert.False(f.Biz.UpdateSubLicGenuineInfor(out msg));
                Assert.Equal("sno8", PubDBDAL.GetSpecialSubLicGenuineDataList("pid1", "enc8").Rows[0]["FSubLicSNO"].ToString());
                Assert.Equal(0, PubDBDAL.GetSpecialSubLicGenuineDataList("pid1", "enc9").Rows.Count);
            }
            finally
            {
                File.Delete(lic);
                PubDBDAL.GetSQLliter().ExecuteSQL("delete from t_ns_SubLicInfor where FEncryptID='enc8'");
            }
        }

        [Fact]
        public void ImportLicense_RefusedWithoutKeyAndRolledBackWhenCheckFails()
        {
            string lic = Path.Combine(f.Dir, "import.dat");
            File.WriteAllText(lic, "[kingdee kis erp V14.1]\r\nSoftwareName=kingdee kis erp V14.1\r\nLiberationKey=0000\r\n");
            string msg;
            f.Biz.SoftCode = "";
            // With an empty SoftCode the import is refused with the lock message.
            Assert.False(f.Biz.ImportLicense(lic, out msg));
            Assert.Equal("未识别到有效的安全锁", msg);

            f.Biz.SoftCode = "KEY0001";
            // With a SoftCode set, the import runs and fails its check. The assertions after it
            // show that nothing was kept: no license file, no stored MyLResult, and an empty
            // status.
            Assert.False(f.Biz.ImportLicense(lic, out msg));
            Assert.NotEqual("", msg);
            Assert.False(File.Exists(Path.Combine(f.Dir, "license")));
            Assert.Equal("", PubDBDAL.GetDictionaryFromDB("MyLResult"));
            Assert.Equal("", f.Biz.GetProductInfo(true, false).LicStatus);
        }
    }
}
