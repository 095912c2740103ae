/*
 * Encrypts and decrypts UTF-8 text with AES in GCM mode through BouncyCastle. All three public
 * methods pass their work to Process. The key and nonce are the raw UTF-8 bytes of the given
 * strings, so the key text must encode to 16, 24 or 32 bytes. The ciphertext travels as Base64
 * with the 16-byte authentication tag appended. DecryptWithoutIv reads the nonce from the front of
 * the decoded data instead of taking it as an argument.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// AES-GCM加密解密帮助类
    /// 密钥、iv 为 UTF-8 文本（密钥 16/24/32 字节），密文为 Base64（含 128 位认证标签）
    /// </summary>
    public class AESGCMHelper
    {
        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string key, string iv, string plainText)
        {
            return Convert.ToBase64String(Process(true, Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv), Encoding.UTF8.GetBytes(plainText)));
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decrypt(string key, string iv, string cipherText)
        {
            return Encoding.UTF8.GetString(Process(false, Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv), Convert.FromBase64String(cipherText)));
        }

        /// <summary>
        /// 解密：密文前 12 字节为 nonce
        /// </summary>
        public static string DecryptWithoutIv(string key, string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            // The decoded bytes are split at 12: for example, 40 decoded bytes give a 12-byte
            // nonce and 28 bytes of ciphertext, which is 12 data bytes plus the 16-byte tag.
            return Encoding.UTF8.GetString(Process(false, Encoding.UTF8.GetBytes(key), data.Take(12).ToArray(), data.Skip(12).ToArray()));
        }

        private static byte[] Process(bool forEncryption, byte[] key, byte[] nonce, byte[] input)
        {
            GcmBlockCipher cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(forEncryption, new AeadParameters(new KeyParameter(key), 128, nonce));
            // GetOutputSize adds the 16-byte tag when encrypting and subtracts it when decrypting,
            // so 5 plaintext bytes become 21 output bytes and 21 come back as 5.
            byte[] output = new byte[cipher.GetOutputSize(input.Length)];
            int len = cipher.ProcessBytes(input, 0, input.Length, output, 0);
            // DoFinal writes the tag when encrypting. When decrypting it checks the tag and throws
            // InvalidCipherTextException on a mismatch, so altered data or a wrong key fails here
            // instead of returning bytes.
            cipher.DoFinal(output, len);
            return output;
        }
    }
}
