/*
 * Turns a password into 16 bytes by taking the MD5 digest of its UTF-8 encoding, so the same
 * password always gives the same bytes; the provider is disposed after each call.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    internal partial class DES
    {
        /// <summary>
        /// 由口令得到16字节的 AES 密钥/向量（MD5）
        /// </summary>
        private static byte[] HashPasswordToKey(string password)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
    }
}
