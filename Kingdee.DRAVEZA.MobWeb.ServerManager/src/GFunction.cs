/*
 * Static helpers for a server manager: reading and writing registry values, comparing version
 * strings with an optional SP suffix, reading INI values through the Win32 profile API,
 * MD5-hashing text or files into hex, Base64 conversion of text, and sending an HTTP GET. The
 * methods share no state and can be called in any order; GetFileMD5String hands an open file
 * stream to MD5String. Several methods catch failures and return an empty string, false or the
 * exception text instead of throwing, so callers must inspect the returned value.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Management;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobAppSer.DealShield;
using System.Security.Cryptography;

using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 包含一些公用算法及字符串处理
    /// </summary>
    internal class GFunction
    {
        /// <summary>
        /// Native import used only by IniReadValue.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 读键
        /// </summary>
        /// <param name="mainKey"></param>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetRegisterKey(RegistryKey mainKey, string path, string key)
        {
            string result = "";
            try
            {
                RegistryKey subKeys = mainKey.OpenSubKey(path);
                if (subKeys != null)
                {
                    // If the subkey exists but the value does not, GetValue yields null and
                    // ToString throws; the catch below then leaves the result as "".
                    result = subKeys.GetValue(key).ToString();
                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// 写键
        /// </summary>
        /// <param name="mainKey"></param>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        static bool WriteRegisterKey(RegistryKey mainKey, string path, string key, string value)
        {
            try
            {
                //创建中间键
                string[] arrSubKey = path.Split('\\');
                string sSubKey = "";
                for (int i = 0; i < arrSubKey.Length; i++)
                {
                    if (arrSubKey[i] != "")
                    {
                        sSubKey += arrSubKey[i] + "\\";
                        if (mainKey.OpenSubKey(sSubKey) == null)
                        {
                            mainKey.CreateSubKey(sSubKey);
                        }
                    }
                }
                // Reopened with write access; if this returns null, SetValue throws and the method
                // returns false.
                RegistryKey RKey = mainKey.OpenSubKey(path, true); //获取子键
                RKey.SetValue(key, value);
                RKey.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// 版本比较
        /// </summary>
        /// <param name="str1">第一个版本</param>
        /// <param name="str2">第二个版本</param>
        /// <returns>返回值-1:first 小于 second 0:first等于second 1:first大于second</returns>
        public static short VersionCompare(string str1, string str2)
        {
            // Null and empty compare equal to each other and lower than any non-empty version.
            if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2)) return 0;
            if (string.IsNullOrEmpty(str1)) return -1;
            if (string.IsNullOrEmpty(str2)) return 1;
            int index;
            short sp1 = 0;
            short sp2 = 0;
            string[] v = new string[] { str1, str2 };
            for (int i = 0; i < 2; i++)
            {
                // For example "V7.5SP2" becomes "7.5SP2", SP is found at index 3, sp is 2 and the
                // text becomes "7.5"; an SP at index 0 is not split off, and an unparsable SP
                // number leaves the count at 0.
                v[i] = v[i].ToUpper().Replace("V", "").Trim();
                index = v[i].IndexOf("SP");
                if (index > 0)
                {
                    if (i == 0) short.TryParse(v[i].Substring(index + 2), out sp1);
                    else short.TryParse(v[i].Substring(index + 2), out sp2);
                    v[i] = v[i].Substring(0, index);
                }
                // Padding makes missing parts count as zero: "7.5" and "7.5.0" become "7.5.0.0.0"
                // and "7.5.0.0.0.0", and the loop stops at the shorter length, so they compare
                // equal.
                v[i] = v[i] + ".0.0.0";
            }
            string[] v0 = v[0].Split('.');
            string[] v1 = v[1].Split('.');
            short vx;
            short v0x;
            short v1x;
            for (vx = 0, index = 0; index < v0.Length && index < v1.Length; index++)
            {
                // A segment where either side does not parse as a short is skipped, so "1.a" and
                // "1.b" compare equal.
                if (short.TryParse(v0[index].Trim(), out v0x) && short.TryParse(v1[index].Trim(), out v1x))
                {
                    if (v0x != v1x)
                    {
                        vx = (short)(v0x > v1x ? 1 : -1);
                        break;
                    }
                }
            }
            // The SP number only breaks ties: "7.5SP1" against "7.5SP2" gives -1, while "7.6"
            // against "7.5SP9" gives 1 from the numeric parts.
            if (vx == 0)
            {
                if (sp1 != sp2)
                {
                    vx = (short)(sp1 > sp2 ? 1 : -1);
                }
            }
            return vx;
        }


        /// <summary>
        /// 用INI文件的方式记录和读取信息
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string IniReadValue(string iniPath, string Section, string Key, int length = 500)
        {
            // The buffer holds at most length characters including the terminator, so longer
            // values come back truncated; a missing section or key yields the default "".
            StringBuilder temp = new StringBuilder(length);
            GetPrivateProfileString(Section, Key, "", temp, length, iniPath);
            return temp.ToString();
        }


        /// <summary>
        /// 获取文件的md5码信 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFileMD5String(string path)
        {
            try
            {
                // On any failure, such as a missing or locked file, the exception text is returned
                // in place of the hash.
                using (System.IO.FileStream FileData = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Delete))
                {
                    return MD5String("", FileData);
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }

        /// <summary>
        /// 字符串MD5加密
        /// </summary>
        /// <param name="str">待加密的字符串</param>
        /// <param name="tempStream"></param>
        /// <returns></returns>
        public static string MD5String(string str, Stream tempStream = null)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] bytes = null;
            if (tempStream != null)
            {
                // When a stream is given it is hashed from its current position and str is
                // ignored.
                bytes = md5Hasher.ComputeHash(tempStream);
            }
            else
            {
                // Encoding.Default is the system code page, so text outside ASCII may hash
                // differently on machines with different settings.
                bytes = md5Hasher.ComputeHash(Encoding.Default.GetBytes(str));
            }

            // BitConverter gives uppercase pairs joined by dashes; removing the dashes leaves 32
            // uppercase hex characters.
            string result = BitConverter.ToString(bytes);
            return result.Replace("-", "");
        }

        /// <summary>
        /// Base64位加密
        /// </summary>
        /// <param name="toEncrypt"></param>
        /// <returns></returns>
        public static string Base64Encrypt(string toEncrypt)
        {
            // Null or empty input returns "" instead of encoding.
            if (string.IsNullOrEmpty(toEncrypt))
            {
                return "";
            }
            byte[] Bsource = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
            return Convert.ToBase64String(Bsource);
        }



        /// <summary>
        /// Base64位解密
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        public static string Base64Decrypt(string toDecrypt)
        {
            if (string.IsNullOrEmpty(toDecrypt))
            {
                return "";
            }
            // Input that is not valid Base64 throws FormatException, which is not caught here.
            byte[] outputb = Convert.FromBase64String(toDecrypt);
            return System.Text.Encoding.UTF8.GetString(outputb);
        }

        /// <summary>
        /// Base64解码 返回Default格式
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        public static string Base64DecryptDefault(string toDecrypt)
        {
            // Unlike Base64Decrypt there is no empty check and the bytes are read with the system
            // code page rather than UTF-8.
            byte[] outputb = Convert.FromBase64String(toDecrypt);
            return System.Text.Encoding.Default.GetString(outputb);
        }




        /// <summary>
        /// 发送HTTPGet
        /// </summary>
        /// <param name="getUrl"></param>
        /// <param name="getDataStr"></param>
        /// <returns></returns>
        public static string HttpGetData(string getUrl, string getDataStr)
        {
            try
            {
                // The query text is appended as is, so it must already be URL-encoded; "?" is
                // added only when it is not "".
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(getUrl + (getDataStr == "" ? "" : "?") + getDataStr);
                objRequest.Method = "GET";
                // Five-second timeout for the request.
                objRequest.Timeout = 5000;
                objRequest.ContentType = "text/html;charset=UTF-8";
                HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();
                Stream stream = objResponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string strResult = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                objResponse.Close();
                return strResult;
            }
            catch (Exception ex)
            {
                // Timeouts and error statuses, which GetResponse raises as exceptions, return the
                // message text, which a caller cannot tell apart from a response body.
                return ex.Message;
            }
        }

    }


}
