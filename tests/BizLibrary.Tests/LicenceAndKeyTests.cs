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
            f.Biz.CheckKeyShield(out shieldId, out shieldType);
            Assert.Equal("", shieldId);

            ProductInfo info = f.Biz.GetProductInfo(true, false);
            Assert.Equal("", info.LicStatus);
            Assert.NotEqual("", info.ErrMsg);
            Assert.Equal(Path.Combine(f.Dir, "license"), info.LicenseFilePath);
        }

        [Fact]
        public void ImportLicense_RefusedWithoutKeyAndRolledBackWhenCheckFails()
        {
            string lic = Path.Combine(f.Dir, "import.dat");
            File.WriteAllText(lic, "[kingdee kis erp V14.1]\r\nSoftwareName=kingdee kis erp V14.1\r\nLiberationKey=0000\r\n");
            string msg;
            f.Biz.SoftCode = "";
            Assert.False(f.Biz.ImportLicense(lic, out msg));
            Assert.Equal("未识别到有效的安全锁", msg);

            f.Biz.SoftCode = "KEY0001";
            Assert.False(f.Biz.ImportLicense(lic, out msg));
            Assert.NotEqual("", msg);
            Assert.False(File.Exists(Path.Combine(f.Dir, "license")));
            Assert.Equal("", PubDBDAL.GetDictionaryFromDB("MyLResult"));
            Assert.Equal("", f.Biz.GetProductInfo(true, false).LicStatus);
        }
    }
}
