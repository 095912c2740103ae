/*
 * Stores and imports data keys for the data encryption feature, and stores maps between encrypted
 * and original text. Each map is saved as one JSON string, and all of them are read back as a list
 * of dictionaries. Imports take the private-cloud or public-cloud key, keep its first
 * comma-separated part, and save it through SaveDataKeyWithMac. Enabling first validates the key,
 * then records tid and creates the iv value only if none exists yet. GetPassWord and
 * GetDataSecretKeyByDecrypt rely on the main key returned by GetMainKeyWithMac.
 */
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness
{
    /// <summary>
    /// 数据加密解密：密钥导入、开启加密与密文对照的存取
    /// </summary>
    public partial class DataEncryptAndDecryptDealBLL
    {
        /// <summary>
        /// 读取保存过的密文与原文对照，每次保存为一条
        /// </summary>
        private Task<List<Dictionary<string, string>>> GetDictDataMaps()
        {
            // The read and the JSON parsing run on a pool thread. Each stored string becomes one
            // dictionary, in the order the DAL returns them.
            return Task.Run(() => DravezaSecretManageDAL.GetDataMaps()
                .Select(x => JsonConvert.DeserializeObject<Dictionary<string, string>>(x)).ToList());
        }

        /// <summary>
        /// 保存密文与原文对照
        /// </summary>
        private void SaveDataMap(Dictionary<string, string> dictDataMap)
        {
            // Each call stores one JSON object, which GetDictDataMaps returns as one list entry.
            DravezaSecretManageDAL.SaveDataMap(JsonConvert.SerializeObject(dictDataMap));
        }

        /// <summary>
        /// 公有云数据密钥明文：与私有云相同的解密，不做导入校验
        /// </summary>
        private string ParsePlaintextData(string mainKey, string dataKey)
        {
            return ParsePrivateCloudPlaintextData(mainKey, dataKey);
        }

        /// <summary>
        /// 开启加密：value 为下发的数据密钥正文。记录启用时的企业ID，没有 iv 时生成一个，并保存数据密钥
        /// </summary>
        private void GenerateDataKey(string value)
        {
            // Validation comes before any save, so an invalid key leaves tid, iv and the stored
            // key untouched.
            if (!CheckEncyptDataKey(value))
                throw new Exception("无效的数据密钥");
            DravezaSecretManageDAL.SaveDravezaTid(tid);
            // Only the first enable creates the value: the 32-character "N" form of a new GUID cut
            // to its first 12 hex characters. Later enables keep the existing value.
            if (string.IsNullOrWhiteSpace(DravezaSecretManageDAL.GetInit()))
                DravezaSecretManageDAL.SaveInit(Guid.NewGuid().ToString("N").Substring(0, 12));
            SaveDataKeyWithMac(value, false);
        }

        /// <summary>
        /// 导入（私有云）：取本周或上周的数据密钥，保存为本周密钥
        /// </summary>
        private bool ImportDataKeyPrivateCloud(out string result)
        {
            try
            {
                // Only the part before the first comma is saved, so "k1,extra" saves "k1". Any
                // exception becomes the result text, and the method returns false.
                SaveDataKeyWithMac(GetDravezaPrivateCloudSecretKey(true).Split(',')[0], true);
                result = "导入成功";
                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 导入（公有云）：取本周或上周的数据密钥，保存为本周密钥
        /// </summary>
        private bool ImportDataKeyPublicCloud(out string result)
        {
            try
            {
                SaveDataKeyWithMac(GetDataSecretKeySingle(true).Split(',')[0], true);
                result = "导入成功";
                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 主密钥须已导入
        /// </summary>
        private string GetPassWord()
        {
            var mainKey = GetMainKeyWithMac(true);
            // Throws instead of returning an empty key, so callers receive the message asking for
            // the key file.
            if (string.IsNullOrWhiteSpace(mainKey))
                throw new Exception("主密钥不存在，请先导入密钥文件");
            return mainKey;
        }

        /// <summary>
        /// 不是下发正文的数据密钥：用主密钥还原的密钥直接解密（密文含 nonce）
        /// </summary>
        private string GetDataSecretKeyByDecrypt(string encryptDataKey, bool isImport)
        {
            // The stored main key is first passed through ConfusionHelper.Decrypt, and the result
            // is used as the AES-GCM key. The nonce is read from encryptDataKey itself.
            return AESGCMHelper.DecryptWithoutIv(ConfusionHelper.Decrypt(GetMainKeyWithMac(isImport)), encryptDataKey);
        }
    }
}
