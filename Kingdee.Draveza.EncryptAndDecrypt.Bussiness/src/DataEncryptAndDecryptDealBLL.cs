/*
 * Encrypts and decrypts chosen fields of JSON record lists with AES-GCM, masks decrypted fields,
 * and stores and restores the keys this needs. DataEncrypt and DataDecrypt deserialize {Data,
 * Key}, split a "cipher,key,iv" string obtained from GetSecretKey or the cloud key methods,
 * transform each field named in Key, and return JSON whose Code is "200" on success or "500" with
 * the exception message. The data key ciphertext is kept in a registry value named by company ID,
 * year and week, and in the database. The main key is split into three pieces, kept in the
 * registry, an INI file and a database JSON map keyed by a per-machine registry value.
 * GetSecretKey and GetMainKeyWithMac read back what SaveDataKeyWithMac and SaveMainKeyWithMac
 * wrote, so a key import such as ImportDataKeyFile comes first.
 */
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness.DravezaYun;
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities;
using System;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using static Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities.IniFileHelper;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Kingdee.BOS.Encrypt.WEB.Utils;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness
{
    public partial class DataEncryptAndDecryptDealBLL
    {
        /// <summary>
        /// Input to both DataEncrypt and DataDecrypt: Data is a list of records mapping field names
        /// to string values, and Key lists which fields to transform and how to mask them.
        /// </summary>
        public class OrginalDataModel
        {
            /// <summary>
            /// 数据
            /// </summary>
            public List<Dictionary<string, string>> Data { get; set; }


            /// <summary>
            /// 数据脱敏密钥
            /// </summary>
            public List<DataKeyModel> Key { get; set; }
        }

        /// <summary>
        /// One field to process: Name must match a record key exactly for that field to be touched,
        /// and Type is parsed with Convert.ToInt32 and passed to DataDesensityHelper as the masking
        /// type during decryption.
        /// </summary>
        public class DataKeyModel
        {
            public string Name { get; set; }


            /// <summary>
            /// A non-numeric Type throws during masking, which DataDecrypt reports as code "500".
            /// </summary>
            public string Type { get; set; }
        }

        /// <summary>
        /// 解密返回结果集
        /// </summary>
        public class DecryptDataModel
        {
            /// <summary>
            /// 脱敏数据
            /// </summary>
            public List<Dictionary<string, string>> DesenData { get; set; }

            /// <summary>
            /// 解密数据
            /// </summary>
            public List<Dictionary<string, string>> DecodeData { get; set; }

            /// <summary>
            /// 状态码
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string Msg { get; set; }
        }

        /// <summary>
        /// 加密返回结果集
        /// </summary>
        public class EncryptDataModel
        {          

            /// <summary>
            /// 加密数据
            /// </summary>
            public List<Dictionary<string, string>> EncryptData { get; set; }

            /// <summary>
            /// 状态码
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string Msg { get; set; }
        }


        /// <summary>
        /// Company ID. It is compared with down_tid in imported key payloads when none is stored
        /// yet, and it forms part of the registry and INI value names for keys.
        /// </summary>
        private string tid;
        private bool isPublic;
        /// <summary>
        /// A non-blank pid selects the private-cloud branches in ImportDataKey and GetSecretKey.
        /// </summary>
        private string pid;
        /// <summary>
        /// Appended to the main key value names, so each account keeps its own main key pieces.
        /// </summary>
        private string acctNumber;
        /// <summary>
        /// Chooses which registry location holds the first main key piece, both when saving and
        /// when reading it.
        /// </summary>
        private IniFileHelper.DravezaVersion dravezaVersion;
        /// <summary>
        /// dravezaVersion must be a numeric string. Convert.ToInt32 throws FormatException
        /// otherwise, and a null value becomes 0 before the cast to the enum.
        /// </summary>
        public DataEncryptAndDecryptDealBLL(string acctNumber,string tid, bool isPublic, string pid, string dravezaVersion, string tag)
        {
            this.tid = tid;
            this.isPublic = isPublic;
            this.pid = pid;
            this.acctNumber = acctNumber;
            this.dravezaVersion =(IniFileHelper.DravezaVersion)Convert.ToInt32(dravezaVersion);
           
        }

        #region 主体业务

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="orginalDataJson"></param>
        /// <returns></returns>
        public string DataDecrypt(string orginalDataJson)
        {
            // Deserialization runs before the outer try, so malformed JSON throws to the caller
            // instead of returning code "500".
            OrginalDataModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<OrginalDataModel>(orginalDataJson);
            DecryptDataModel decryptDataModel = new DecryptDataModel();
            decryptDataModel.DesenData= new List<Dictionary<string, string>>();
            decryptDataModel.DecodeData= new List<Dictionary<string, string>>();

            List<Dictionary<string, string>> dictDataMaps = new List<Dictionary<string, string>>();
            string secretKey = string.Empty;
            string iv = string.Empty;
            try
            {
                // Any failure inside this inner try is swallowed, so secretKey and iv keep
                // whatever values they had reached, and processing continues with them.
                try
                {
                    // Blocks on the task's Result. If this throws, or returns an empty list,
                    // dictDataMaps is empty and the first record fails with code "500" no later
                    // than the dictDataMaps[0] lookup.
                    dictDataMaps = GetDictDataMaps().Result;
                    // A data key found in the registry in the form "cipher,iv" is used as it is.
                    // Otherwise GetSecretKey supplies "cipher,key,iv", as for encryption.
                    var dataKeyWithMac = GetDataKeyWithMac(false);
                    if (!string.IsNullOrWhiteSpace(dataKeyWithMac) && dataKeyWithMac.Contains(","))
                    {
                        // If splitting or GetDataSecretKeyByEncrypt throws, the empty catch leaves
                        // secretKey and iv unchanged.
                        try
                        {
                            var secretKeyTemp = dataKeyWithMac.Split(',');
                            secretKey = GetDataSecretKeyByEncrypt(secretKeyTemp[0]);
                            iv = secretKeyTemp[1];
                        }
                        catch { }
                    }
                    else
                    {
                        // Same selection as DataEncrypt: field 0 is checked after passing through
                        // GetDataSecretKeyByEncrypt, and only when that check fails is the key
                        // fetched again with GetDataSecretKeySingle. The iv is taken from field 2
                        // in both cases.
                        string keyWithMac = GetSecretKey();
                        //秘钥密文、秘钥、iv
                        var secretKeyTemp = keyWithMac.Split(',');
                        var encryptDataKey = secretKeyTemp[0];
                        var secretKeyTemp1 = GetDataSecretKeyByEncrypt(encryptDataKey);
                        if (!CheckEncyptDataKey(secretKeyTemp1))
                        {
                            secretKey = GetDataSecretKeySingle(false);
                        }
                        else
                        {
                            secretKey = secretKeyTemp[1];
                        }
                        iv = secretKeyTemp[2];
                    }

                    
                }
                catch { }

                
                // A null data.Data or data.Key throws here and yields code "500".
                foreach (var item in data.Data)
                {
                    Dictionary<string, string> dataDict = item;

                    // Fields listed in Key but absent from the record are skipped. Each present
                    // field is replaced in place with its decrypted value, so the deserialized
                    // record itself is modified.
                    data.Key.Where(x => dataDict.ContainsKey(x.Name)).ToList().ForEach(key =>
                        dataDict[key.Name] = Decrypt(dataDict[key.Name], secretKey, iv));
                    // dictDataMap is the first map object itself, not a copy, so merging adds the
                    // other maps' entries into dictDataMaps[0]. On a duplicate key the first map's
                    // value wins, and the merge repeats for every record. Example:
                    // [{a:1},{a:2,b:""}] merges to {a:1,b:""}.
                    var dictDataMap = dictDataMaps[0];
                    if(dictDataMaps.Count>1)
                        dictDataMaps.ForEach(x =>
                        {
                            foreach(var t in x)
                            {
                                if(!dictDataMap.ContainsKey(t.Key))
                                    dictDataMap.Add(t.Key, t.Value);
                            }
                        });
                
                    // Dropping null or empty keys and values turns {a:1,b:""} into {a:1}. Masking
                    // below runs only when something is left, so with no usable map entries
                    // DesenData holds the plain decrypted values.
                    dictDataMap = dictDataMap.Where(x=>x.Key!=""&&x.Key!=null&&x.Value!=""&&x.Value!=null).ToDictionary(x=>x.Key,x=>x.Value);
                    // DecodeData gets a copy of the decrypted record before masking, DesenData one
                    // after it, so later changes to dataDict don't reach the result.
                    decryptDataModel.DecodeData.Add(dataDict.ToDictionary(x => x.Key, y => y.Value));
                    if (dictDataMap.Count > 0)
                    {
                        // Type is parsed per field, and the masked value replaces the decrypted
                        // one in dataDict.
                        data.Key.Where(x => dataDict.ContainsKey(x.Name)).ToList().ForEach(key =>
                            dataDict[key.Name] = Desensity(dataDict[key.Name], Convert.ToInt32(key.Type)));
                    }

                    decryptDataModel.DesenData.Add(dataDict.ToDictionary(x => x.Key, y => y.Value));
                }
                // Code "200" is set only after every record is processed. Any exception sets "500"
                // and the message instead, and the partly filled lists are still serialized.
                decryptDataModel.Code = "200";
                decryptDataModel.Msg = "成功";
            }
            catch(Exception e)
            {
                decryptDataModel.Code = "500";
                decryptDataModel.Msg = e.Message;
            }
   
            return Newtonsoft.Json.JsonConvert.SerializeObject(decryptDataModel);
        }

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="orginalDataJson"></param>
        /// <returns></returns>
        public string DataEncrypt(string orginalDataJson)
        {
            EncryptDataModel encryptDataModel = new EncryptDataModel();
            // Unlike DataDecrypt, key retrieval and JSON parsing run outside the try, so their
            // exceptions reach the caller instead of becoming code "500".
            string keyWithMac = GetSecretKey();
            //秘钥密文、秘钥、iv
            var secretKeyTemp = keyWithMac.Split(',');
            var encryptDataKey = secretKeyTemp[0];
            var secretKeyTemp1 = GetDataSecretKeyByEncrypt(encryptDataKey);
            string secretKey="";
            if (!CheckEncyptDataKey(secretKeyTemp1))
            {
                secretKey = GetDataSecretKeySingle(false);
            }
            else
            {
                secretKey = secretKeyTemp[1];
            }

            // A key string with fewer than three comma-separated fields throws
            // IndexOutOfRangeException here.
            string iv = secretKeyTemp[2];
            
            OrginalDataModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<OrginalDataModel>(orginalDataJson);
            try
            {

                encryptDataModel.EncryptData = new List<Dictionary<string, string>>();
                // One map serves the whole call. It collects ciphertext → plaintext pairs from
                // every record processed so far, and keeps the first plaintext when two fields
                // encrypt to the same ciphertext.
                Dictionary<string, string> dictDataMap = new Dictionary<string,string>();
                foreach (var item in data.Data)
                {
                    Dictionary<string, string> dataDict = item;
              
                    data.Key.Where(x => dataDict.ContainsKey(x.Name)).ToList().ForEach(key =>
                    {
                        var source = dataDict[key.Name];
                        dataDict[key.Name] = Encrypt(dataDict[key.Name], secretKey, iv);
                        if (!dictDataMap.ContainsKey(dataDict[key.Name]))
                        {
                            dictDataMap.Add(dataDict[key.Name], source);
                        }                      
                    });


                    #region 保存数据
                    try
                    {
                        // Runs once per record with the accumulated map, so earlier pairs are
                        // passed again each time. Any failure is ignored and doesn't change the
                        // result.
                        SaveDataMap(dictDataMap);
                    }
                    catch { }
                    #endregion

                    // A copy is added, so later changes to dataDict don't alter the result.
                    encryptDataModel.EncryptData.Add(dataDict.ToDictionary(x => x.Key, y => y.Value));
                }
                encryptDataModel.Code = "200";
                encryptDataModel.Msg = "成功";
            }
            catch (Exception e)
            {
                encryptDataModel.Code = "500";
                encryptDataModel.Msg = e.Message;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(encryptDataModel);
        }
        #endregion

        #region 非对齐脱敏/非无缝脱敏
       /// <summary>
       /// A non-blank pid routes to the private-cloud import, otherwise the public one. Both result
       /// and the return value come from the chosen method.
       /// </summary>
       public bool ImportDataKey(out string result)
        {
            if (!string.IsNullOrWhiteSpace(pid))
            {
              return ImportDataKeyPrivateCloud(out result);
            }
            else
            {
               return ImportDataKeyPublicCloud(out result);
            }

        }
        #endregion

        #region 开启加密数据
        public void OpenEncrypt(string value)
        {
            GenerateDataKey(value);
        }

        public bool CheckExistEncryptData()
        {
            return DravezaSecretManageDAL.CheckIsExistEncryptData();
        }
        #endregion

        #region 获取秘钥
        /// <summary>
        /// Builds the "cipher,key,iv" string that the encrypt and decrypt paths split on commas. A
        /// stored "cipher,iv" value gives both parts directly, while a single value takes its iv
        /// from DravezaSecretManageDAL.GetInit. The key is recovered by
        /// ParsePrivateCloudPlaintextData from the rebuilt main key, so stored "C,V" returns "C," +
        /// parsed key + ",V". With nothing stored, pid chooses the private or public cloud method.
        /// </summary>
        public string GetSecretKey()
        {           
            var getDataKey = GetDataKeyWithMac(false);
            if (!string.IsNullOrWhiteSpace(getDataKey))
            {
                var encryptDataKey = "";
                var iv = "";
                if (getDataKey.Split(',').Length > 1)
                {
                    encryptDataKey= getDataKey.Split(',')[0];
                    iv = getDataKey.Split(',')[1];
                }
                else
                {
                    encryptDataKey = getDataKey;
                    iv= DravezaSecretManageDAL.GetInit();
                }
                return encryptDataKey + "," + ParsePrivateCloudPlaintextData(GetMainKeyWithMac(false), encryptDataKey) + "," + iv;

            }
            else
            {
                if (!string.IsNullOrWhiteSpace(pid))
                {
                    return GetDravezaPrivateCloudSecretKey(false);
                }
                else
                {
                    return GetDravezaPublicCloudSecretKey(false);
                }
            }
            
        }

        #region 脱敏和解密的操作方法
        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="orginalData"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        private string Decrypt(string orginalData, string secretKey,string iv)
        {
            // AESGCMHelper takes key and iv before the data, the reverse of this method's own
            // parameter order.
            return AESGCMHelper.Decrypt(secretKey, iv, orginalData);
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="orginalData"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        private string Encrypt(string orginalData, string secretKey, string iv)
        {
            return AESGCMHelper.Encrypt(secretKey, iv, orginalData);
        }

        /// <summary>
        /// 数据脱敏
        /// </summary>
        /// <param name="orginalData"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string Desensity(string orginalData, int type)
        {
            return DataDesensityHelper.DataDesensity(orginalData, type);
        }
        #endregion


        #region 公有云获取秘钥处理页面操作
        /// <summary>
        /// 获取私有云秘钥
        /// </summary>
        /// <returns>秘钥(密文,秘钥,iv)</returns>
        public string GetDravezaPrivateCloudSecretKey(bool isImport)
        {
            // With isImport, GetPassWord runs first, and the rest is the same call as the
            // public-cloud path. Failures are logged with their stack trace and rethrown as a new
            // Exception with a prefixed message and no inner exception.
            try
            {
                if (isImport)
                {
                    GetPassWord();
                }

                return GetDravezaPublicCloudSecretKey(isImport);
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取密钥失败_" + ex.Message + ex.StackTrace, LogHelper.LogType.OperateLog);
                throw new Exception("获取密钥失败_" + ex.Message);
            }
        }

        /// <summary>
        /// The key file is draveza.key in the given folder. Line 0 is the data key, line 1 the
        /// main key, and an optional line 2 is stored through SaveInit.
        /// </summary>
        public bool ImportDataKeyFile(string path)
        {
         
               #region 导入秘钥文件
                // File.ReadAllLines throws if the file is missing, and a file with fewer than two
                // lines throws IndexOutOfRangeException.
                var secretKeyInfo = File.ReadAllLines(path+ "\\draveza.key");
                // Both checks run in import mode, so an expired key or a company ID mismatch
                // throws before anything is stored. The result of this first check is what the
                // method returns.
                bool bl=CheckEncyptDataKey(secretKeyInfo[0], true);
                ParsePrivateCloudPlaintextData(secretKeyInfo[1], secretKeyInfo[0], true);
                // A first import, with no company ID stored yet, has checked the file against tid:
                // it is stored as when encryption is enabled, so the keys are saved and read under it.
                if (string.IsNullOrWhiteSpace(DravezaSecretManageDAL.GetDravezaTid()))
                    DravezaSecretManageDAL.SaveDravezaTid(tid);
                // Both save methods read the stored company ID in import mode, which is set by
                // this point.
                SaveDataKeyWithMac(secretKeyInfo[0], true);
                SaveMainKeyWithMac(secretKeyInfo[1], true);
                if(secretKeyInfo.Length>2)
                     DravezaSecretManageDAL.SaveInit(secretKeyInfo[2]);
                return bl;
                #endregion
            
        }

        /// <summary>
        /// 获取秘钥
        /// </summary>
        /// <returns></returns>
        private string GetDataSecretKeySingle(bool isImport)
        {
            // Same steps as GetDravezaPrivateCloudSecretKey: optional GetPassWord, then the
            // public-cloud key, with failures logged and rethrown under the same prefix.
            try
            {
                if (isImport)
                {
                    GetPassWord();
                }

                return GetDravezaPublicCloudSecretKey(isImport);
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取密钥失败_" + ex.Message + ex.StackTrace, LogHelper.LogType.OperateLog);
                throw new Exception("获取密钥失败_" + ex.Message);
            }           
        }

        /// <summary>
        /// 获取公有云秘钥
        /// </summary>
        /// <returns>秘钥(密文,秘钥,iv)</returns>
        private string GetDravezaPublicCloudSecretKey(bool isImport)
        {
            try
            {
                // The stored data key passes through GetDataSecretKeyByEncrypt before validation.
                // The third field of the returned string is the value from GetMainKeyWithMac,
                // which callers read as the iv.
                var encryptDataKey = GetDataSecretKeyByEncrypt(GetDataKeyWithMac(isImport));

                // An invalid or expired payload takes the GetDataSecretKeyByDecrypt branch. A
                // valid one has its key parsed from the main key by ParsePlaintextData.
                if (!CheckEncyptDataKey(encryptDataKey, isImport))
                {
                    return encryptDataKey + "," + GetDataSecretKeyByDecrypt(encryptDataKey, isImport) + "," + GetMainKeyWithMac(false);
                }
                return encryptDataKey + "," + ParsePlaintextData(GetMainKeyWithMac(false), encryptDataKey) + "," + GetMainKeyWithMac(false);
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取密钥失败_" + ex.Message + ex.StackTrace, LogHelper.LogType.OperateLog);
                throw new Exception("获取密钥失败_" + ex.Message);
            }
        }

        /// <summary>
        /// 检测数据加密key是否合法
        /// </summary>
        /// <param name="encryptDataKey">数据key 正文</param>
        private bool CheckEncyptDataKey(string encryptDataKey,bool isImport=false)
        {
            // The key is Base64 text of a JSON payload. Errors from decoding or parsing aren't
            // caught here and reach the caller.
            var encryptDataKeyModel = Newtonsoft.Json.JsonConvert.DeserializeObject<EncryptKeyDataPayload>(SafeCommonHelper.Base64Decording(encryptDataKey));
            if (encryptDataKeyModel == null || string.IsNullOrWhiteSpace(encryptDataKeyModel.encipher_data))
                return false;
            // exp is compared with the current time as converted by DateTimeToUnixTimestamp. An
            // expired key throws in import mode and returns false otherwise.
            if (encryptDataKeyModel.exp < TimeConvertHelper.DateTimeToUnixTimestamp(DateTime.Now))
            {
                if (isImport)
                {
                    throw new Exception("秘钥文件已过期，请您获取新的秘钥文件进行导入");
                }
                return false;
            }

            // Import mode also requires the payload's down_tid to match the stored company ID, or
            // the tid field when none is stored yet. A mismatch throws with the expected ID in the
            // message.
            if (isImport)
            {
                var tidTemp = DravezaSecretManageDAL.GetDravezaTid();
                if (string.IsNullOrWhiteSpace(tidTemp))
                {
                    if (tid != encryptDataKeyModel.down_tid)
                        throw new Exception("密钥文件所属企业ID和当前账套所属企业ID不一致。请您使用企业ID为" + tid + "的密钥文件进行导入");
                }
                else
                {
                    if (tidTemp != encryptDataKeyModel.down_tid)
                        throw new Exception("密钥文件所属企业ID和账套启用加密时企业ID不一致。请您使用企业ID为" + tidTemp + "的密钥文件进行导入");
                }

            }
            return true;
        }

        /// <summary>
        ///获取数据秘钥明文
        /// </summary>
        /// <param name="encryptDataKey">数据秘钥密文</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private string GetDataSecretKeyByEncrypt(string encryptDataKey)
        {
            return PrivateSecretUtil.GetIndexDataKeyValue(encryptDataKey);
        }

        /// <summary>
        /// Recovers the plaintext data key from Base64 JSON main-key and data-key payloads. Each
        /// payload must parse, be unexpired and carry its secret field, or a specific exception is
        /// thrown; import mode uses the key-file expiry message instead.
        /// </summary>
        public string ParsePrivateCloudPlaintextData(string mainKey, string dataKey, bool isImport = false)
        {
            MianKeyPayload mianKeyData;
            try
            {
                mianKeyData = JsonConvert.DeserializeObject<MianKeyPayload>(SafeCommonHelper.Base64Decording(mainKey));
            }
            catch (Exception)
            {
                throw new Exception("无效的主密钥");
            }

            if (mianKeyData.exp < TimeConvertHelper.DateTimeToUnixTimestamp(DateTime.Now))
            {
                if (isImport)
                {
                    throw new Exception("秘钥文件已过期，请您获取新的秘钥文件进行导入");
                }
                throw new Exception("主密钥已过期");
            }
            if (string.IsNullOrWhiteSpace(mianKeyData.confuse_decipher_key))
                throw new Exception("主密钥为空");

            EncryptKeyDataPayload dataKeyData;
            try
            {
                dataKeyData = JsonConvert.DeserializeObject<EncryptKeyDataPayload>(SafeCommonHelper.Base64Decording(dataKey));
            }
            catch (Exception)
            {
                throw new Exception("无效的数据密钥");
            }

            if (dataKeyData.exp < TimeConvertHelper.DateTimeToUnixTimestamp(DateTime.Now))
            {
                if (isImport)
                {
                    throw new Exception("秘钥文件已过期，请您获取新的秘钥文件进行导入");
                }
                throw new Exception("数据密钥已过期");
            }
            if (string.IsNullOrWhiteSpace(dataKeyData.encipher_data))
                throw new Exception("数据密钥为空");

            // Two nested layers. The confusion-decoded data key string and the main key's
            // confuse_decipher_key go through DecryptWithoutIv. That output is confusion-decoded
            // and used with encipher_data in a second DecryptWithoutIv, and data_key is taken from
            // the JSON result.
            var dataMap = JsonConvert.DeserializeObject<PrivateDataKeyData>(AESGCMHelper.DecryptWithoutIv(
                ConfusionHelper.Decrypt(AESGCMHelper.DecryptWithoutIv(ConfusionHelper.Decrypt(dataKey),
                mianKeyData.confuse_decipher_key)), dataKeyData.encipher_data));


            // The company ID check runs after decryption, so a file with valid keys but the wrong
            // down_tid still throws in import mode.
            if (isImport)
            {
                var tidTemp = DravezaSecretManageDAL.GetDravezaTid();
                if (string.IsNullOrWhiteSpace(tidTemp))
                {
                    if (tid != dataKeyData.down_tid)
                        throw new Exception("密钥文件所属企业ID和当前账套所属企业ID不一致。请您使用企业ID为" + tid + "的密钥文件进行导入");
                }
                else
                {
                    if (tidTemp != dataKeyData.down_tid)
                        throw new Exception("密钥文件所属企业ID和账套启用加密时企业ID不一致。请您使用企业ID为" + tidTemp + "的密钥文件进行导入");
                }

            }
            return dataMap.data_key;
        }

        public string GetMainKey(bool isImport)
        {
           return GetMainKeyWithMac(isImport);
        }

        #endregion
        #endregion


        #region 加密数据存储到注册表和加密文件

        /// <summary>
        /// 保存数据密钥
        /// </summary>
        /// <param name="dataKey"></param>
        private void SaveDataKeyWithMac(string dataKey, bool isImport)
        {
            //获取今天是第几周
            var week = 1 + ((DateTime.Now.DayOfYear - DateTime.Now.DayOfWeek.GetHashCode()) / 7);

            // The registry value name joins "wx", company ID, "S", year, "@" and a week number.
            // The week is 1 + (DayOfYear − day-of-week number) / 7 with integer division: day 10
            // on a Wednesday (3) gives 1 + 7/7 = 2. The name therefore changes weekly, and
            // non-import reads look only under the current week's name.
            var temp = "";
            if (isImport)
            {
                temp = "wx" + DravezaSecretManageDAL.GetDravezaTid() + "S" + DateTime.Now.Year + "@"+ week;
            }
            else
            {
                temp = "wx" + tid + "S" + DateTime.Now.Year + "@"+ week;
            }

            // The same value is also stored through DravezaSecretManageDAL.SaveDataKey.
            SaveDravezaTwoRegisterVal("datakey", temp, dataKey);


            DravezaSecretManageDAL.SaveDataKey(dataKey);
        }

        /// <summary>
        /// 获取数据秘钥密文
        /// </summary> 
        /// <returns></returns>
        private string GetDataKeyWithMac(bool isImport)
        {
            //获取今天是第几周
            var week = 1 + ((DateTime.Now.DayOfYear - DateTime.Now.DayOfWeek.GetHashCode()) / 7);
            var temp = "";
            if (isImport)
            {
                temp = "wx" + DravezaSecretManageDAL.GetDravezaTid() + "S" + DateTime.Now.Year + "@" + week;
            }
            else
            {
                temp = "wx" + tid + "S" + DateTime.Now.Year + "@" + week;
            }
            // The DAL receives the current year and week, the year and week of seven days ago,
            // then the current year and week again. The Window_Name of each returned entry is a
            // candidate registry name.
            var userNameList = DravezaSecretManageDAL.GetDataKeyByDate(DateTime.Now.Year, week, DateTime.Now.AddDays(-7).Year, 1 + ((DateTime.Now.AddDays(-7).DayOfYear - DateTime.Now.AddDays(-7).DayOfWeek.GetHashCode()) / 7), DateTime.Now.Year, week);
            var dataKey = ReadDravezaTwoRegisterVal("datakey", temp);
            // Only import mode consults the list. A value stored under this week's name must have
            // a matching entry, or this throws. With no value this week, the first listed name
            // that has a registry value is returned as "name,value". Non-import calls return this
            // week's value as read.
            if (isImport)
            {
                if (!string.IsNullOrWhiteSpace(dataKey) && userNameList.Where(x => x.Window_Name == temp).ToList().Count <= 0)
                {
                    throw new Exception("当前账套密钥版本不存在，请清理缓存等待最多10分钟后重新操作");
                }

                if (string.IsNullOrWhiteSpace(dataKey))
                {
                    foreach(var x in userNameList)
                    {
                      var dt =ReadDravezaTwoRegisterVal("datakey", x.Window_Name);
                        if (!string.IsNullOrWhiteSpace(dt))
                        {
                            return x.Window_Name + "," + dt;
                        }
                    }
                }
            }
            return dataKey;
        }

        /// <summary>
        /// 保存主密钥密文
        /// </summary>
        /// <param name="mainKey"></param>
        private void SaveMainKeyWithMac(string mainKey, bool isImport = false)
        {
            // A blank main key is ignored without touching any store.
            if (string.IsNullOrWhiteSpace(mainKey))
            {
                return;
            }
            // Splits into thirds by integer division: length 10 gives 3, so characters 0–2 go to
            // the registry, 3–5 to the INI file and 6–9, the remainder, to the database map.
            int mainKeyNum = mainKey.Length / 3;
            var tidTemp = tid;
            if (isImport)
            {              
                  tidTemp = DravezaSecretManageDAL.GetDravezaTid();              
            }        
            // The subkey is opened writable. OpenSubKey returns null if it doesn't exist, and the
            // SetValue call then throws NullReferenceException.
            var softKey = (dravezaVersion == DravezaVersion.输出版本
                    ? Registry.LocalMachine.OpenSubKey("SOFTWARE\\KINGDEE\\KDPRODUCT\\KEE", true) : Registry.LocalMachine.OpenSubKey("SOFTWARE\\KINGDEE\\KISPRODUCT", true));
                softKey.SetValue("datakey_mainKey_" + tidTemp + "_" + acctNumber, mainKey.Substring(0, mainKeyNum));


            IniFileHelper.WriteIniData("datakey", "mainKey_" + tidTemp + "_" + acctNumber, mainKey.Substring(mainKeyNum, mainKeyNum),
                        IniFileHelper.IniFile.DataKey, dravezaVersion);
           
            // Existing JSON that can't be parsed, or that parses to null, is replaced by an empty
            // map, so entries for other machines are dropped when it is saved.
            var mainKeyWithMac = DravezaSecretManageDAL.GetMainSecretKey();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(mainKeyWithMac))
            {
                try
                {
                    dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(mainKeyWithMac);
                }
                catch
                {

                }
            }
 
            if (dict == null)
                dict = new Dictionary<string, string>();

            // The per-machine value from getmac is the map key, and an existing entry for this
            // machine is overwritten with the LZString-compressed last piece.
            var macTemp = getmac();
            //保存主密钥
            if (dict.ContainsKey(macTemp))
            {
                dict[macTemp] = new LZString().compressToBase64(mainKey.Substring(mainKeyNum * 2)); 
            }
            else
            {
                dict.Add(macTemp, new LZString().compressToBase64(mainKey.Substring(mainKeyNum*2))); 
            }
            
            DravezaSecretManageDAL.SaveMainKey(JsonConvert.SerializeObject(dict));
        }

        /// <summary>
        /// 根据唯一标识获取主key密文
        /// </summary>
        private string GetMainKeyWithMac(bool isImport)
        {
            // A blank database value is returned as is, before any registry read.
            var mainKeyWithMac = DravezaSecretManageDAL.GetMainSecretKey();
            if (string.IsNullOrWhiteSpace(mainKeyWithMac))
                return mainKeyWithMac;
            var result = "";
            try
            {
                var tidTemp = tid;
                if (isImport)
                {
                    tidTemp = DravezaSecretManageDAL.GetDravezaTid();
                }
                // Fetched up front for the fallback below, with the current year, the year of
                // twenty days ago, and the current year again.
                var dictDataMaps = DravezaSecretManageDAL.GetMainKeyByDatas(DateTime.Now.Year, DateTime.Now.AddDays(-20).Year,DateTime.Now.Year);
                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(mainKeyWithMac);
                // The three pieces are rejoined in the order SaveMainKeyWithMac split them. First
                // comes the registry piece, then the piece read by ReadDravezaTwoRegisterVal under
                // the section and name WriteIniData used, then the decompressed database piece.
                // The registry location follows the same dravezaVersion test as on save.
                if (dict.ContainsKey(getmac()))
                {
                    var result1 = dict[getmac()];
                    result = dravezaVersion == DravezaVersion.输出版本
                   ? ReadDravezaRegisterVal(DravezaReadRegisterKey.SoftKeyKE, "datakey_mainKey_" + tidTemp + "_" + acctNumber)
                   : ReadDravezaRegisterVal(DravezaReadRegisterKey.SoftKeyDRAVEZA, "datakey_mainKey_" + tidTemp + "_" + acctNumber);
                    result = result + ReadDravezaTwoRegisterVal("datakey", "mainKey_" + tidTemp + "_" + acctNumber); 
                    result1 = new LZString().decompressFromBase64(result1);
                    result = result + result1;
                }

                // When this machine has no entry in the current map, the first historical map that
                // has one supplies the main key. Its decompressed value is used whole, without the
                // registry and INI pieces.
                if (string.IsNullOrWhiteSpace(result))
                {
                    foreach(var x in dictDataMaps)
                    {
                        if (x.ContainsKey(getmac()))
                        {
                            var result2 = x[getmac()];
                            result2 = new LZString().decompressFromBase64(result2);
                            result = result2;
                            
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a getmac error or bad JSON, is replaced by this one
                // generic exception, so the original cause is not kept.
                throw new Exception("当前账套密钥版本不存在，请清理缓存等待最多10分钟后重新操作");
            }

            return result;
        }
        
        /// <summary>
        /// 获取mac地址
        /// </summary>
        /// <returns></returns>
        private string getmac()
        {
            try
            {
                // The value is read from the registry and serves as this machine's key in the main
                // key map. Read failures are logged and rethrown with a prefixed message.
                return ReadDravezaRegisterVal(DravezaReadRegisterKey.SoftKey, DravezaReadRegisterKey.Guid);
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取mac地址失败_" + ex.Message + ex.StackTrace, LogHelper.LogType.OperateLog);
                throw new Exception("获取mac地址失败_" + ex.Message);
            }
        }
        #endregion
    }
}
