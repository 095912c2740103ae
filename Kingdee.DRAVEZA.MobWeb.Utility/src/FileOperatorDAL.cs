/*
 * Static helpers for logging, text and XML files, HTTP posting and downloading, and DES text
 * encryption. Logs are appended to a per-day file under a Log folder; one lock serializes the
 * writes, and any write failure is swallowed. The HTTP helpers report failure through their return
 * values rather than through exceptions. MyDES.CreateDES is the single key setup: the hex pair in
 * FileOperatorDAL and the Base64 pair in DataDES both go through it, so all of them derive key and
 * IV the same way.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// 文件操作、日志、HTTP提交下载、应用平台DES加解密
    /// </summary>
    public static class FileOperatorDAL
    {
        /// <summary>
        /// One lock serves both log kinds, so lines from concurrent writers to the same file are
        /// not interleaved.
        /// </summary>
        private static readonly object m_logLock = new object();

        #region 日志
        /// <summary>
        /// 写管理日志(SYS_PATH\Log\ManageLog_yyyyMMdd.txt)
        /// </summary>
        public static void WriteManageLog(string logContent)
        {
            WriteLog("ManageLog", logContent);
        }

        /// <summary>
        /// 写执行(调试)日志(SYS_PATH\Log\ExecuteLog_yyyyMMdd.txt)
        /// </summary>
        public static void WriteExecuteLog(string logContent)
        {
            WriteLog("ExecuteLog", logContent);
        }

        private static void WriteLog(string logName, string logContent)
        {
            try
            {
                lock (m_logLock)
                {
                    // SYS_PATH is used when set; if it is null, the application base directory is
                    // used instead.
                    string logDir = Path.Combine(WebAPICommon.SYS_PATH ?? AppDomain.CurrentDomain.BaseDirectory, "Log");
                    if (!Directory.Exists(logDir))
                    {
                        Directory.CreateDirectory(logDir);
                    }
                    // The file name combines the log name with the local date, so a new file
                    // starts whenever the date changes.
                    string logFile = Path.Combine(logDir, logName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                    // Each line is the timestamp, two spaces, the content and CRLF, appended as
                    // UTF-8.
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + logContent + "\r\n", Encoding.UTF8);
                }
            }
            catch
            {
                //日志写入失败不影响业务
            }
        }
        #endregion

        #region 文件读写
        /// <summary>
        /// 写文件(覆盖)
        /// </summary>
        public static void WriteFile(string filePath, string content)
        {
            WriteFile(filePath, content, false);
        }

        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="isAppend">true追加 false覆盖</param>
        public static void WriteFile(string filePath, string content, bool isAppend)
        {
            // GetDirectoryName returns empty for a bare file name, which means the current
            // directory, and then no folder is created.
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // isAppend true adds to an existing file; false truncates it. Both modes write UTF-8.
            using (StreamWriter sw = new StreamWriter(filePath, isAppend, Encoding.UTF8))
            {
                sw.Write(content);
            }
        }

        /// <summary>
        /// 读取文本文件(文件不存在返回空串)
        /// </summary>
        public static string ReadTxtFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return "";
            }
            // Encoding.Default is only the fallback; with BOM detection on, a byte order mark
            // overrides it, so UTF-8 files written by WriteFile read back correctly.
            using (StreamReader sr = new StreamReader(filePath, Encoding.Default, true))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// 字符串加载为XML文档
        /// </summary>
        public static XmlDocument LoadXmlFromStr(string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws on malformed text, and nothing here catches it, so callers receive
            // the exception.
            xmlDoc.LoadXml(xmlStr);
            return xmlDoc;
        }
        #endregion

        #region HTTP
        /// <summary>
        /// 表单提交(失败返回空串)
        /// </summary>
        public static string PostDataByWebClient(string url, string formData)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    // With this content type, formData is sent as is, so it must already be
                    // URL-encoded.
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    return client.UploadString(url, "POST", formData);
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the network or from an HTTP error status, is logged
                // with the URL and turned into "". An empty reply and a failure therefore look the
                // same to callers.
                WriteManageLog("提交数据失败：" + url + "\r\n" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// POST提交数据
        /// </summary>
        public static bool PostData(string postUrl, string sData, Encoding dataEncode, out string resultStr)
        {
            resultStr = "";
            try
            {
                // dataEncode encodes the request body here and later decodes the response.
                byte[] postData = dataEncode.GetBytes(sData);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(postUrl));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                // ContentLength must be the encoded byte count, not the character count, so
                // multibyte text is measured after GetBytes.
                request.ContentLength = postData.Length;
                using (Stream outputStream = request.GetRequestStream())
                {
                    outputStream.Write(postData, 0, postData.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader contentReader = new StreamReader(response.GetResponseStream(), dataEncode))
                {
                    resultStr = contentReader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                // On failure resultStr holds the exception message instead of a response, so
                // callers must check the return value before using it.
                resultStr = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 下载文件到本地
        /// </summary>
        public static bool SaveFileFromUrl(string localFile, string url, out string errMsg)
        {
            // Uses a default timeout of 100000 ms, that is, 100 seconds.
            return SaveFileFromUrl(100000, localFile, url, out errMsg);
        }

        /// <summary>
        /// 下载文件到本地
        /// </summary>
        /// <param name="timeOut">超时(毫秒)</param>
        public static bool SaveFileFromUrl(int timeOut, string localFile, string url, out string errMsg)
        {
            errMsg = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Timeout limits the wait for GetResponse; the body copy below is governed by the
                // request's separate read-write timeout.
                request.Timeout = timeOut;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // The folder is created only after a response has arrived, so a failed request
                    // creates no new directory.
                    string dir = Path.GetDirectoryName(localFile);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // FileMode.Create overwrites any existing file at localFile.
                    using (FileStream fs = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                    {
                        stream.CopyTo(fs);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "下载文件失败：" + url + "\r\n" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 应用平台DES加解密
        /// <summary>
        /// DES加密(密钥取前8位，输出大写十六进制)
        /// </summary>
        public static string DESEncodeForKisApPlat(string text, string key)
        {
            // Passing isBase64 false gives uppercase hex, the exact form DESDecodeForKisApPlat
            // parses.
            return MyDES.DESEncodeForDravezaApPlat(text, key, false);
        }

        /// <summary>
        /// DES解密(DESEncodeForKisApPlat的逆运算)
        /// </summary>
        public static string DESDecodeForKisApPlat(string text, string key)
        {
            using (DESCryptoServiceProvider des = MyDES.CreateDES(key))
            {
                // Each pair of hex characters becomes one byte, so "0AFF" gives {0x0A, 0xFF}.
                // Integer division drops an odd trailing character.
                byte[] inputBytes = new byte[text.Length / 2];
                for (int i = 0; i < inputBytes.Length; i++)
                {
                    inputBytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                }
                using (ICryptoTransform transform = des.CreateDecryptor())
                {
                    // TransformFinalBlock also removes the PKCS7 padding. A wrong key or damaged
                    // input throws CryptographicException.
                    byte[] outBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    return Encoding.UTF8.GetString(outBytes);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 应用平台DES加密
    /// </summary>
    public static class MyDES
    {
        internal static DESCryptoServiceProvider CreateDES(string key)
        {
            // The key is padded with '0' characters and cut to 8, so "abc" becomes "abc00000" and
            // "123456789" becomes "12345678". Those UTF-8 bytes serve as both Key and IV. A
            // non-ASCII character makes the key longer than 8 bytes, and DES rejects that length.
            byte[] keyBytes = Encoding.UTF8.GetBytes((key + "00000000").Substring(0, 8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = keyBytes;
            des.IV = keyBytes;
            // CBC with PKCS7 is used for both encryption and decryption; any peer must use the
            // same mode, padding and key-as-IV to interoperate.
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="isBase64">true输出Base64，false输出大写十六进制</param>
        public static string DESEncodeForDravezaApPlat(string text, string key, bool isBase64)
        {
            using (DESCryptoServiceProvider des = CreateDES(key))
            using (ICryptoTransform transform = des.CreateEncryptor())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(text);
                byte[] outBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                if (isBase64)
                {
                    return Convert.ToBase64String(outBytes);
                }
                // Hex output writes two uppercase digits per byte, so 0x0A becomes "0A". The text
                // is twice the cipher length, which is a multiple of 16 characters for 8-byte DES
                // blocks.
                StringBuilder sb = new StringBuilder();
                foreach (byte b in outBytes)
                {
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// 请求数据DES加解密(与移动端约定：密钥前8位作Key和IV，CBC，Base64)
    /// </summary>
    public static class DataDES
    {
        /// <summary>
        /// Base64 variant of the shared DES routine. Note that the key comes first here, unlike in
        /// MyDES.
        /// </summary>
        public static string DesEncrypt(string key, string text)
        {
            return MyDES.DESEncodeForDravezaApPlat(text, key, true);
        }

        public static string DesDecrypt(string key, string text)
        {
            using (DESCryptoServiceProvider des = MyDES.CreateDES(key))
            using (ICryptoTransform transform = des.CreateDecryptor())
            {
                // FromBase64String throws on invalid Base64; the result matches DesEncrypt's input
                // only when the same key is used.
                byte[] inputBytes = Convert.FromBase64String(text);
                byte[] outBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                return Encoding.UTF8.GetString(outBytes);
            }
        }
    }
}
