/*
 * Symmetric string encryption helpers: DES decryption of hex text, DES key generation, a DES
 * encode/decode pair that exchanges Base64 text, and two AES (Rijndael) encryptors that return
 * Base64. Every DES routine uses the ASCII bytes of the same key string as both key and IV, so a
 * key must be 8 ASCII characters. The KisApPlat pair first passes the key through GetRealKey
 * unless the caller says it is already converted, and returns an empty string on any failure. The
 * other methods let exceptions reach the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Microsoft.VisualBasic;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    internal partial class DES
    {
        /// <summary>
        /// Parses the input two hex digits at a time into bytes, e.g. "0aFF" gives 0x0A, 0xFF; an
        /// odd trailing digit is ignored and a non-hex pair throws FormatException.
        /// </summary>
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
            for (int x = 0; x < pToDecrypt.Length / 2; x++)
            {
                int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }

            des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock processes the last block and removes padding; it throws
            // CryptographicException when the key does not match or the data length is not a
            // multiple of 8.
            cs.FlushFinalBlock();
            // The plaintext bytes are decoded with the system default code page, so the resulting
            // text depends on the machine's ANSI settings.
            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }

        /// <summary>
        /// Creates a random 8-byte DES key; s receives it as 16 lowercase hex digits, and the
        /// return value is the same bytes read as ASCII.
        /// </summary>
        public static string GenerateKey(out string s)
        {

            DESCryptoServiceProvider desProvider = (DESCryptoServiceProvider)(DESCryptoServiceProvider.Create());
            s = "";
            foreach (byte b in desProvider.Key)
            {
                s += ((int)b).ToString("x2");
            }
            return System.Text.Encoding.ASCII.GetString(desProvider.Key);
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static string RebackKey(string s)
        {
            string a = s;
            return a;
        }

        /// <summary>
        /// KisApPlat项目加解密方式
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string EncodeForKisApPlat(string str, string key, bool bRealKey = false)
        {
            try
            {
                // Unless bRealKey is true, the key is converted first, so encode and decode must
                // be called with the same key and flag to derive the same bytes.
                if (!bRealKey)
                    key = GetRealKey(key);
                var des = new DESCryptoServiceProvider();
                byte[] data = Encoding.Default.GetBytes(str);
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);

                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(data, 0, data.Length);
                cs.FlushFinalBlock();
                // Output is Base64 of the padded ciphertext, which is a multiple of 8 bytes, e.g.
                // 5 input bytes become 8 cipher bytes and 12 Base64 characters.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                // Any failure, including a key whose ASCII form is not 8 bytes long, yields an
                // empty string instead of an exception.
                return "";
            }
        }

        /// <summary>
        /// KisApPlat项目加解密方式
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DecodeForKisApPlat(string str, string key, bool bRealKey = false)
        {
            try
            {
                if (!bRealKey)
                    key = GetRealKey(key);
                var des = new DESCryptoServiceProvider();
                // Expects the Base64 text produced by EncodeForKisApPlat with the same key and
                // bRealKey setting; invalid Base64 or a mismatched key lands in the catch and
                // returns an empty string.
                byte[] data = Convert.FromBase64String(str);
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);

                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(data, 0, data.Length);
                cs.FlushFinalBlock();
                return Encoding.Default.GetString(ms.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Visual Basic StrConv with the locale ID 1028 turns simplified Chinese characters into
        /// traditional ones and leaves ASCII characters as they are; callers then read the result
        /// as ASCII, where any remaining non-ASCII character becomes '?'.
        /// </summary>
        private static string GetRealKey(string key)
        {
            return Strings.StrConv(key, VbStrConv.TraditionalChinese, 1028);
        }

        /// <summary>
        /// Uses the UTF-8 bytes of key and iv directly, so key must encode to 16, 24 or 32 bytes
        /// and iv to 16 bytes, or setting them throws; PKCS7 padding makes the ciphertext a
        /// multiple of 16 bytes, e.g. 5 input bytes give 16 bytes and 24 Base64 characters.
        /// </summary>
        public static string AESEncrypt(string toEcryptStr, string key, string iv)
        {
            try
            {
                byte[] myKey = System.Text.Encoding.UTF8.GetBytes(key);
                byte[] myIv = System.Text.Encoding.UTF8.GetBytes(iv);
                byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEcryptStr);
                RijndaelManaged rm = new RijndaelManaged
                {
                    Key = myKey,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    IV = myIv
                };

                ICryptoTransform cTransform;
                byte[] resultArray;

                cTransform = rm.CreateEncryptor();

                resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same CBC/PKCS7 encryption as AESEncrypt, but the key and IV bytes come from
        /// HashPasswordToKey, so the lengths accepted here depend on what that method returns.
        /// </summary>
        public static string AESEncrypt1(string toEcryptStr, string key, string iv)
        {
            try
            {
                byte[] myKey = HashPasswordToKey(key);
                byte[] myIv = HashPasswordToKey(iv);
                byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEcryptStr);

                RijndaelManaged rm = new RijndaelManaged
                {
                    Key = myKey,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    IV = myIv
                };

                ICryptoTransform cTransform;
                byte[] resultArray;

                cTransform = rm.CreateEncryptor();

                resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
