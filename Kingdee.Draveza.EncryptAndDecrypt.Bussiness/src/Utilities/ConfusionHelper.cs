/*
 * Turns any string into the 32-character lowercase hexadecimal MD5 digest of its UTF-8 bytes.
 * Those 32 characters encode to 32 bytes, the AES-256 key length that AESGCMHelper accepts.
 */
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 数据表达式混淆帮助类
    /// </summary>
    public class ConfusionHelper
    {
        /// <summary>
        /// 还原混淆表达式为密钥：32 位小写 MD5 十六进制串（AES-256 密钥文本）
        /// </summary>
        public static string Decrypt(string data)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(data)))
                {
                    // "x2" pads each byte to two lowercase digits, so 0x0a becomes "0a" and the 16
                    // digest bytes always give 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
