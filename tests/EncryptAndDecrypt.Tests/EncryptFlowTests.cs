/*
 * Drives DataEncryptAndDecryptDealBLL end to end in a throwaway environment: a static constructor
 * points Mono's file registry at a temporary root, and each test instance gets its own folder with
 * an SQLite database built from Schema. Registry keys, DataKey.ini and DbHelper are shared static
 * state, so the constructor resets or recreates them before building bll. Helpers build base64
 * JSON payloads, a matching data key and main key pair, and draveza.key folders.
 * OpenWithImportedKeys then spreads the main key over the registry, the INI file and the database
 * before the encrypt and decrypt calls run.
 */
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness;
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL.Common;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace EncryptAndDecrypt.Tests
{
    /// <summary>
    /// Field encryption through DataEncryptAndDecryptDealBLL: key storage in registry (Mono's file registry),
    /// DataKey.ini (INI replacement) and the database (SQLite in place of the account-set SQL Server).
    /// </summary>
    public class EncryptFlowTests : IDisposable
    {
        const string Tid = "T100";
        const string DataKey = "fedcba9876543210fedcba9876543210";
        const string Iv = "iv0123456789";
        /// <summary>
        /// Shared by every instance in the run, and unique per run so separate runs never reuse one
        /// registry.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "encrypt-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and
        /// database.
        /// </summary>
        readonly string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        readonly DataEncryptAndDecryptDealBLL bll;

        static readonly string[] Schema =
        {
            "create table t_Draveza_Setting (FKey text not null primary key, FValue text)",
            "create table t_Draveza_DataKey (Window_Name text, FYear int, FWeek int, FDataKey text, FDate datetime)",
            "create table t_Draveza_MainKey (FYear int, FMainKey text, FDate datetime)",
            "create table t_Draveza_DataMap (FDataMap text, FDate datetime)",
        };

        static EncryptFlowTests()
        {
            // This must happen before any Registry access; the static constructor runs before the
            // first instance constructor touches the registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public EncryptFlowTests()
        {
            Directory.CreateDirectory(dir);
            // what an installed product leaves in the registry: the machine id and the product key
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                k.SetValue("MachineGuid", "test-machine");
            // Created empty so that OpenWithImportedKeys can open it for writing; OpenSubKey
            // returns null for a missing key.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\KINGDEE\KISPRODUCT").Close();
            // DataKey.ini lives in the shared base directory rather than in dir, so it is cleared
            // here to keep one test's keys out of the next.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataKey.ini"));
            // DbHelper is static; both settings must be in place before the schema is created and
            // before bll is built.
            DbHelper.Factory = SQLiteFactory.Instance;
            DbHelper.ConnectionString = "Data Source=" + Path.Combine(dir, "acct.db");
            foreach (var sql in Schema)
                DbHelper.ExecuteNonQuery(sql);
            bll = new DataEncryptAndDecryptDealBLL("001", Tid, true, "", "1", "");
        }

        public void Dispose()
        {
            // Removes only this test's folder; the registry under Root and DataKey.ini stay until
            // the next constructor resets them.
            Directory.Delete(dir, true);
        }

        static string B64(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));

        /// <summary>
        /// Puts the nonce's bytes in front of the decoded ciphertext and re-encodes the result; a
        /// 12-character nonce adds a 12-byte prefix.
        /// </summary>
        static string EncWithNonce(string key, string nonce, string plain) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(nonce).Concat(Convert.FromBase64String(AESGCMHelper.Encrypt(key, nonce, plain))).ToArray());

        /// <summary>
        /// encipher_data is a placeholder, so only exp and down_tid matter to the import checks
        /// this feeds.
        /// </summary>
        static string Payload(string tid, DateTime exp) =>
            B64(new { exp = TimeConvertHelper.DateTimeToUnixTimestamp(exp), encipher_data = "x", down_tid = tid });

        string WriteKeyFile(params string[] lines)
        {
            var folder = Path.Combine(dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The file always has the fixed name draveza.key, and the folder path is returned
            // because ImportDataKeyFile takes a folder.
            File.WriteAllLines(Path.Combine(folder, "draveza.key"), lines);
            return folder;
        }

        static string Request(object data) => JsonConvert.SerializeObject(new
        {
            Data = data,
            Key = new[] { new { Name = "name", Type = "1" }, new { Name = "phone", Type = "2" } }
        });

        /// <summary>
        /// An issued data key (holding DataKey, for company Tid) and the main key that opens it.
        /// </summary>
        static void IssuedKeys(out string dataKey, out string mainKey)
        {
            // Both keys expire one day ahead, so import checks of exp pass.
            long exp = TimeConvertHelper.DateTimeToUnixTimestamp(DateTime.Now.AddDays(1));
            const string secret = "confuse-secret";
            // The data key's encipher_data holds the JSON with DataKey, encrypted under
            // ConfusionHelper.Decrypt(secret).
            dataKey = B64(new { exp, encipher_data = EncWithNonce(ConfusionHelper.Decrypt(secret), "nonce0000001", JsonConvert.SerializeObject(new { data_key = DataKey })), down_tid = Tid });
            // The main key carries secret encrypted under a key derived from the data key string
            // itself, so it opens only this data key.
            mainKey = B64(new { exp, confuse_decipher_key = EncWithNonce(ConfusionHelper.Decrypt(dataKey), "nonce0000002", secret) });
        }

        /// <summary>
        /// The form's 开启加密 with the issued data key, then the main key and iv where a passed
        /// draveza.key import leaves them: thirds in the registry, DataKey.ini and the database.
        /// </summary>
        void OpenWithImportedKeys()
        {
            string dataKey, mainKey;
            IssuedKeys(out dataKey, out mainKey);
            bll.OpenEncrypt(dataKey);
            // The last part takes the remainder: a length of 100 gives parts of 33, 33 and 34
            // characters.
            int n = mainKey.Length / 3;
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\KINGDEE\KISPRODUCT", true))
                k.SetValue("datakey_mainKey_" + Tid + "_001", mainKey.Substring(0, n));
            IniFileHelper.SaveDravezaTwoRegisterVal("datakey", "mainKey_" + Tid + "_001", mainKey.Substring(n, n));
            // The third part is LZString-compressed and filed under the MachineGuid that the
            // constructor wrote.
            DravezaSecretManageDAL.SaveMainKey(JsonConvert.SerializeObject(new Dictionary<string, string> { { "test-machine", new LZString().compressToBase64(mainKey.Substring(2 * n)) } }));
            DravezaSecretManageDAL.SaveInit(Iv);
        }

        [Fact]
        public void RecordSet_EncryptsAndDecryptsWithMasks()
        {
            // Nothing is reported before encryption has been opened.
            Assert.False(bll.CheckExistEncryptData());
            OpenWithImportedKeys();
            Assert.True(bll.CheckExistEncryptData());
            string msg;
            // msg is shown as the failure message if the stored parts cannot be reassembled.
            Assert.True(bll.ImportDataKey(out msg), msg);

            var enc = JObject.Parse(bll.DataEncrypt(Request(new[]
            {
                new Dictionary<string, string> { { "name", "张三丰" }, { "phone", "13812345678" }, { "memo", "备注" } },
                new Dictionary<string, string> { { "name", "李四" }, { "memo", "无电话" } },
            })));
            Assert.Equal("200", (string)enc["Code"]);
            // AES-256-GCM of "张三丰" under DataKey and Iv, computed by another implementation
            Assert.Equal("oPUblHIyhnCWjV9tSibPK7U0XUq8BYo8Sg==", (string)enc["EncryptData"][0]["name"]);
            // Fields that are not in the Key list pass through as plain text.
            Assert.Equal("备注", (string)enc["EncryptData"][0]["memo"]);
            // A field that is missing from a record stays missing after encryption.
            Assert.Null(enc["EncryptData"][1]["phone"]);

            // The encrypted output is fed back as input, so this round trip also exercises the map
            // that encryption stored.
            var dec = JObject.Parse(bll.DataDecrypt(Request(enc["EncryptData"])));
            Assert.Equal("200", (string)dec["Code"]);
            Assert.Equal("张三丰", (string)dec["DecodeData"][0]["name"]);
            Assert.Equal("13812345678", (string)dec["DecodeData"][0]["phone"]);
            Assert.Equal("张**", (string)dec["DesenData"][0]["name"]);
            Assert.Equal("138****5678", (string)dec["DesenData"][0]["phone"]);
            Assert.Equal("李*", (string)dec["DesenData"][1]["name"]);
            // DesenData masks only the listed fields and copies the others unchanged.
            Assert.Equal("无电话", (string)dec["DesenData"][1]["memo"]);
        }

        [Fact]
        public void BadRequests_GiveCode500()
        {
            OpenWithImportedKeys();
            // nothing encrypted yet: no stored map
            var cipher = "oPUblHIyQZOLynu6Xh2/CMQUBj/6nw==";
            var dec = JObject.Parse(bll.DataDecrypt(Request(new[] { new Dictionary<string, string> { { "name", cipher } } })));
            Assert.Equal("500", (string)dec["Code"]);

            var enc = JObject.Parse(bll.DataEncrypt(Request(new[] { new Dictionary<string, string> { { "name", "张三" } } })));
            // A fixed key and iv make the output repeatable: the same plaintext always gives the
            // same text.
            Assert.Equal(cipher, (string)enc["EncryptData"][0]["name"]);
            // a value that is not this key's ciphertext
            dec = JObject.Parse(bll.DataDecrypt(Request(new[] { new Dictionary<string, string> { { "name", AESGCMHelper.Encrypt(DataKey.ToUpper(), Iv, "张三") } } })));
            Assert.Equal("500", (string)dec["Code"]);
            Assert.False(string.IsNullOrEmpty((string)dec["Msg"]));
            // no Data
            enc = JObject.Parse(bll.DataEncrypt("{\"Key\":[]}"));
            Assert.Equal("500", (string)enc["Code"]);
        }

        [Fact]
        public void KeyFileImport_FirstImportKeysReadUnderTheCompanyId()
        {
            string dataKey, mainKey;
            IssuedKeys(out dataKey, out mainKey);
            // no company ID stored yet: the file is checked against the account's own
            Assert.True(bll.ImportDataKeyFile(WriteKeyFile(dataKey, mainKey, Iv)));
            // GetMainKey returns the whole key, reassembled from wherever the import stored its
            // parts.
            Assert.Equal(mainKey, bll.GetMainKey(false));
            // The secret key string starts with the raw data key, then the inner DataKey,
            // separated by commas.
            Assert.StartsWith(dataKey + "," + DataKey + ",", bll.GetSecretKey());
        }

        [Fact]
        public void KeyFileImport_RefusesExpiredOtherCompanyOrMissingFile()
        {
            // A current payload for Tid stores the company ID, so the files that follow are
            // checked against it.
            bll.OpenEncrypt(Payload(Tid, DateTime.Now.AddDays(1)));
            var ex = Assert.ThrowsAny<Exception>(() => bll.ImportDataKeyFile(WriteKeyFile(Payload(Tid, DateTime.Now.AddDays(-1)))));
            Assert.Contains("过期", ex.Message);
            ex = Assert.ThrowsAny<Exception>(() => bll.ImportDataKeyFile(WriteKeyFile(Payload("T999", DateTime.Now.AddDays(1)))));
            Assert.Contains(Tid, ex.Message);
            // dir itself holds no draveza.key, because WriteKeyFile puts each file in a subfolder,
            // so reading it fails.
            Assert.ThrowsAny<IOException>(() => bll.ImportDataKeyFile(dir));
            // nothing of the main key was stored
            Assert.Equal("", bll.GetMainKey(false));
        }
    }
}
