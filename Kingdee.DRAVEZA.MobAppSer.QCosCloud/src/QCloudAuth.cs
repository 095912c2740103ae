/*
 * Computes the Authorization string for the object storage XML API from the method, the path, the
 * chosen headers and query parameters, and a secret pair. AppSignV5 normalises headers and
 * parameters with FormatList and hashes the resulting request string. It then derives a signing
 * key from the validity window and signs with it through HmacSha1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// 对象存储(XML API)请求签名
    /// </summary>
    public static class QCloudAuth
    {
        /// <summary>
        /// 生成V5签名（Authorization）
        /// </summary>
        /// <param name="httpMethod">小写的请求方式</param>
        /// <param name="httpURI">请求路径，以/开头</param>
        /// <param name="httpHeaders">参与签名的请求头</param>
        /// <param name="httpParameters">参与签名的请求参数</param>
        /// <param name="secretId"></param>
        /// <param name="secretKey"></param>
        /// <param name="expired">有效时长（秒）</param>
        /// <returns></returns>
        public static string AppSignV5(string httpMethod, string httpURI, SortedList httpHeaders, SortedList httpParameters, string secretId, string secretKey, int expired)
        {
            long startTime = TimeStampDal.ConvertDateTimeInt(DateTime.Now);
            // The validity window is "start;end" in the units of TimeStampDal.ConvertDateTimeInt;
            // with start 1000 and expired 600 it is "1000;1600", and it is used both as the sign
            // time and as the key time.
            string keyTime = startTime + ";" + (startTime + expired);
            string headerList, headerString, paramList, paramString;
            FormatList(httpHeaders, out headerList, out headerString);
            FormatList(httpParameters, out paramList, out paramString);
            string httpString = httpMethod + "\n" + httpURI + "\n" + paramString + "\n" + headerString + "\n";
            string stringToSign = "sha1\n" + keyTime + "\n" + EnAndDescrypt.SHA1(httpString).ToLower() + "\n";
            // The HMAC runs in two steps: the secret key signs the window, and the lowercase hex
            // result, taken as UTF-8 text, becomes the key that signs stringToSign.
            string signKey = HmacSha1(secretKey, keyTime);
            string signature = HmacSha1(signKey, stringToSign);
            return "q-sign-algorithm=sha1&q-ak=" + secretId
                + "&q-sign-time=" + keyTime + "&q-key-time=" + keyTime
                + "&q-header-list=" + headerList + "&q-url-param-list=" + paramList
                + "&q-signature=" + signature;
        }

        /// <summary>
        /// 键转小写后按字典序排列，得到 a;b 形式的键列表和 a=v1&amp;b=v2 形式的键值串（均经UrlEncode）
        /// </summary>
        static void FormatList(SortedList list, out string keyList, out string keyValues)
        {
            // Keys are escaped and lower-cased before an ordinal sort, so the order of the input
            // SortedList is not relied on; keys that match after lower-casing collapse, and the
            // last one wins. Example: {uploadId: "a b", partNumber: "1"} gives
            // "partnumber;uploadid" and "partnumber=1&uploadid=a%20b"; a null value gives "key=".
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (DictionaryEntry item in list)
            {
                dic[Uri.EscapeDataString(item.Key.ToString()).ToLower()] = Uri.EscapeDataString(item.Value == null ? "" : item.Value.ToString());
            }
            List<string> keys = new List<string>();
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> item in dic)
            {
                keys.Add(item.Key);
                pairs.Add(item.Key + "=" + item.Value);
            }
            keyList = string.Join(";", keys);
            keyValues = string.Join("&", pairs);
        }

        static string HmacSha1(string key, string content)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(content));
                // Returns 40 lowercase hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
