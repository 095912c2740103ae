/*
 * Drives the licence check against licence files written into the shared store folder.
 * StoreFixture supplies the folder and the dictionary entry MyLResult, which the check compares
 * with the MD5 of the licence file. The tests cover a missing file, an unset or mismatched MD5, a
 * Checksum line that fails SoftLock's self check, and an expired file refused before its date is
 * read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using MD5 = System.Security.Cryptography.MD5;
using Xunit;

namespace ServerManager.Tests
{
    /// <summary>
    /// Joining the store collection gives every test the same StoreFixture and keeps the tests from
    /// running at once, which matters because they rewrite the same MyLResult entry.
    /// </summary>
    [Collection("store")]
    public class LicenceFileTests
    {
        private readonly StoreFixture m_Store;

        public LicenceFileTests(StoreFixture store)
        {
            m_Store = store;
        }

        // A licence file in the layout SoftLock reads, expired and not signed for this machine.
        private string WriteExpiredLicence(string name)
        {
            // The fixture's Dir ends with a separator, so plain concatenation puts the file
            // directly inside it.
            string path = m_Store.Dir + name;
            File.WriteAllText(path,
                "[kingdee kis erp V14.1]\r\n" +
                "SoftwareName=kingdee kis erp V14.1\r\n" +
                "LiberationKey=0123456789ABCDEF\r\n" +
                "Cells=00010005\r\n" +
                "LicenseType=1\r\n" +
                "LicenseCreateDate=2020-01-01\r\n" +
                "ExpireDate=2021-01-01\r\n" +
                "Checksum=41424344454647484950515253545556FFFFFFFFFFFFFFFF\r\n");
            return path;
        }

        private static string FileMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Produces upper-case hex without dashes; the tests store this string under
                // MyLResult so that the check sees a matching hash.
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
            }
        }

        [Fact]
        public void MissingLicenceFileIsRefusedAsTrial()
        {
            LicStatus status;
            string err;
            // A missing file counts as trial with no error text, and ExpireDate is left at -100.
            bool ok = microdogNew.glCheckSoftwareDog(m_Store.Dir + "no-license", true, true, out status, out err);

            Assert.False(ok);
            Assert.Equal(LicStatus.eTrial, status);
            Assert.Equal(string.Empty, err);
            Assert.Equal(-100L, microdogNew.ExpireDate);
        }

        [Fact]
        public void LicenceFileWithoutRecordedOrWithOtherMD5IsRefused()
        {
            string path = WriteExpiredLicence("license-md5");
            LicStatus status;
            string err;

            // An empty MyLResult means no download was recorded, which is reported with its own
            // message.
            m_Store.SetDictionary("MyLResult", "");
            Assert.False(microdogNew.glCheckSoftwareDog(path, true, true, out status, out err));
            Assert.Equal("Licence文件没有下载成功！", err);

            m_Store.SetDictionary("MyLResult", FileMD5(path));
            // The MD5 is recorded first and the file is changed afterwards, so the hashes differ
            // and the check reports a changed file.
            File.AppendAllText(path, "ExpireDate2=2099-01-01\r\n");
            Assert.False(microdogNew.glCheckSoftwareDog(path, true, true, out status, out err));
            Assert.Equal("Licence文件可能被更改过！", err);
            Assert.Equal(LicStatus.eTrial, status);
        }

        [Fact]
        public void TamperedChecksumFailsTheSelfCheck()
        {
            SoftLock softLock = new SoftLock();
            softLock.SoftwareName = microdogNew.SOFTWARE_NAME;
            softLock.Password = microdogNew.EncryptSoftwarePwd();
            softLock.LicenceFilename = WriteExpiredLicence("license-sum");

            string err;
            // The Checksum line was written by hand, so it does not match what SoftLock computes
            // from the other lines.
            Assert.False(softLock.Checksum(out err));
            Assert.Equal("License checksum self check error", err);
        }

        [Fact]
        public void ExpiredUnsignedLicenceIsRefusedBeforeItsDateIsRead()
        {
            string path = WriteExpiredLicence("license-expired");
            // Recording the true MD5 gets past the download and change checks, leaving the later
            // checks to refuse the file; ExpireDate staying at -100 shows the date was never taken
            // from it.
            m_Store.SetDictionary("MyLResult", FileMD5(path));
            LicStatus status;
            string err;

            Assert.False(microdogNew.glCheckSoftwareDog(path, true, true, out status, out err));
            Assert.Equal(LicStatus.eTrial, status);
            Assert.Equal(-100L, microdogNew.ExpireDate);

            // The second entry point refuses the same file and must give a reason.
            Assert.False(microdogNew.glCheckSoftwareDog2(path, out err, ""));
            Assert.NotEqual(string.Empty, err);
        }
    }
}
