/*
 * Prepares one temporary folder for the licence tests. It first points the static paths and ids at
 * that folder, then creates the tables in a plain SQLite file and only then encrypts the file
 * through SQLliter. Every later write, such as SetDictionary, goes through SQLliter on the
 * encrypted file, and Dispose removes the whole folder.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Xunit;

namespace ServerManager.Tests
{
    /// <summary>
    /// One encrypted kismobplatform.db per test run (SQLliter keeps its password process-wide),
    /// with the t_ns_* tables the store reads and writes.
    /// </summary>
    public class StoreFixture : IDisposable
    {
        public readonly string Dir;

        public StoreFixture()
        {
            // Ends with a separator because paths are built by concatenating file names onto it.
            Dir = Path.Combine(Path.GetTempPath(), "smtests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Dir);
            // These statics stay set for the rest of the process; the fixture does not restore
            // them.
            WebAPICommon.SYS_PATH = Dir;
            CommonDefinition.AppPath = Dir;
            CommonDefinition.LicensePath = Dir;
            CommonDefinition.PID = "S1S003S001";
            CommonDefinition.OrgID = "org1";
            string dbFile = Dir + "kismobplatform.db";
            // Tables are created over an unencrypted connection before SetSQLitePassWord runs;
            // once the file is encrypted, a plain connection like this one would no longer read
            // it, so the two steps cannot swap order.
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
            {
                cnn.Open();
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText =
                    "create table t_ns_users (FUserID text primary key, FOrgID text, FUserName text, FEmailOrPhone text, FPassword text, FKDPassport text, FKDPassportStatus text, FUsingStatus integer, FCreateTime datetime, FIsAdmin integer, FLoginID text);" +
                    "create table t_ns_UsingRec (FRecID integer primary key autoincrement, FPID text, FAcctUserName text, FModuleID text, FWorkStation text, FIP text, FLogType integer, FGroupID text, FUpdateTime datetime);" +
                    "create table t_ns_SubLicInfor (FID integer primary key autoincrement, FPID text, FLicType text, FLicName text, FEncryptID text, FIsAll text, FSubLicSNO text, FMaxUseCount text, FLicEndDate text, FTrialStatus text);" +
                    "create table t_ns_Dictionary (FKey text primary key, FValue text);";
                cmd.ExecuteNonQuery();
            }
            new SQLliter(dbFile).SetSQLitePassWord();
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        public void SetDictionary(string key, string value)
        {
            // FKey is the primary key, so insert or replace overwrites any earlier value for the
            // same key.
            new SQLliter(Dir + "kismobplatform.db").ExecuteSQL_Para(
                "insert or replace into t_ns_Dictionary (FKey, FValue) values (@k, @v)",
                new System.Collections.Generic.Dictionary<string, string> { { "@k", key }, { "@v", value } });
        }
    }

    /// <summary>
    /// xUnit builds one StoreFixture for all classes marked with the "store" collection and
    /// disposes it after the last of them has run.
    /// </summary>
    [CollectionDefinition("store")]
    public class StoreCollection : ICollectionFixture<StoreFixture>
    {
    }
}
