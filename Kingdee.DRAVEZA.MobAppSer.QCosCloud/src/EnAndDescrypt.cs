/*
 * Computes the SHA-1 hash of a string and returns it as hex text; the one-argument overload
 * encodes the text as UTF-8.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// 加解密类
    /// </summary>
    public class EnAndDescrypt
    {
        /// <summary>
        /// sha1加密，默认utf8编码
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string SHA1(string content)
        {
            return SHA1(content, Encoding.UTF8);
        }

        /// <summary>
        /// sha1加密
        /// </summary>
        /// <param name="content"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        public static string SHA1(string content, Encoding encode)
        {
            try
            {
                SHA1 sha1 = new SHA1CryptoServiceProvider();
                byte[] bytes_in = encode.GetBytes(content);
                byte[] bytes_out = sha1.ComputeHash(bytes_in);
                sha1.Dispose();
                // BitConverter writes the 20 hash bytes as uppercase hex pairs joined by dashes;
                // removing the dashes leaves 40 characters.
                string result = BitConverter.ToString(bytes_out);
                result = result.Replace("-", "");
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
