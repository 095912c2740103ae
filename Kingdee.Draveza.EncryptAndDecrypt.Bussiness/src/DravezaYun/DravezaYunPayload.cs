namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.DravezaYun
{
    /// <summary>
    /// 主密钥正文（Base64 JSON）
    /// </summary>
    public class MianKeyPayload
    {
        /// <summary>
        /// 过期时间（Unix 秒）
        /// </summary>
        public long exp { get; set; }

        /// <summary>
        /// 混淆后的解密密钥
        /// </summary>
        public string confuse_decipher_key { get; set; }
    }

    /// <summary>
    /// 数据密钥正文（Base64 JSON）
    /// </summary>
    public class EncryptKeyDataPayload
    {
        /// <summary>
        /// 过期时间（Unix 秒）
        /// </summary>
        public long exp { get; set; }

        /// <summary>
        /// 加密的数据密钥
        /// </summary>
        public string encipher_data { get; set; }

        /// <summary>
        /// 下发的企业ID
        /// </summary>
        public string down_tid { get; set; }
    }

    /// <summary>
    /// 解密后的数据密钥
    /// </summary>
    public class PrivateDataKeyData
    {
        public string data_key { get; set; }
    }
}
