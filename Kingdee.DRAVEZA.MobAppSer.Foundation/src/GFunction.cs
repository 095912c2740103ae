/*
 * Static helpers for a server process: AES-CBC text encryption, Base64 and MD5 helpers, HTTP
 * GET/POST and file download, XML and binary configuration files kept under the application base
 * directory, registry access, process launching and directory cleanup, and local machine details
 * read from DNS, WMI, the registry and the environment. AESEncrypt and AESDecrypt share one fixed
 * key and IV, so text encrypted by one decrypts with the other in any process using this class.
 * Many methods catch every exception and signal failure with an empty string, false, null or a
 * default object. The address fields and AutoLoginNum are public, static and writable, so all
 * callers share one set of values.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 包含一些公用算法及字符串处理
    /// </summary>
    public static class GFunction
    {
        #region 服务器地址
        /// <summary>
        /// 企业号云服务器地址(不含http://)
        /// </summary>
        public static string CloudServerAddr = "mob.cloudservice.example/KISCloud";

        /// <summary>
        /// 云之家服务器地址
        /// </summary>
        public static string KDCMCloudServerAddr = "";

        /// <summary>
        /// 金蝶云地址
        /// </summary>
        public static string KDCloudUrl = "";

        /// <summary>
        /// 自动登录(重试)次数
        /// </summary>
        public static int AutoLoginNum = 3;
        #endregion

        #region AES加解密
        /// <summary>
        /// Both strings are turned into key and IV by UTF-8 encoding, so each must encode to a
        /// valid AES size or setting Key or IV throws; 16 ASCII characters give 16 bytes, which
        /// means AES-128 and a block-sized IV.
        /// </summary>
        private const string AES_KEY = "AES_KEY_16_BYTES";
        private const string AES_IV = "AES_IV_16_BYTES_";

        /// <summary>
        /// AES加密
        /// </summary>
        public static string AESEncrypt(string toEncrypt)
        {
            // Null and empty input both give an empty string, so an empty result cannot tell
            // "nothing to encrypt" apart from real output.
            if (string.IsNullOrEmpty(toEncrypt))
            {
                return "";
            }
            // A new RijndaelManaged is built on every call, and key, IV, mode and padding are set
            // to match AESDecrypt exactly; changing any one of them here breaks decryption of
            // existing ciphertext.
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = Encoding.UTF8.GetBytes(AES_KEY);
            rDel.IV = Encoding.UTF8.GetBytes(AES_IV);
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
            // With PKCS7 padding, the output is the input length rounded up to the next multiple
            // of 16. A 5-byte string gives 16 bytes, and exactly 16 bytes gives 32, which Base64
            // then turns into 24 or 44 characters.
            byte[] resultArray = rDel.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES解密(解密失败返回空串)
        /// </summary>
        public static string AESDecrypt(string toDecrypt)
        {
            if (string.IsNullOrEmpty(toDecrypt))
            {
                return "";
            }
            try
            {
                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = Encoding.UTF8.GetBytes(AES_KEY);
                rDel.IV = Encoding.UTF8.GetBytes(AES_IV);
                rDel.Mode = CipherMode.CBC;
                rDel.Padding = PaddingMode.PKCS7;
                // Bad Base64, a wrong length or bad padding all throw here or in
                // TransformFinalBlock and end in the catch below.
                byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);
                byte[] resultArray = rDel.CreateDecryptor().TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
            catch
            {
                // A decryption failure returns the same empty string as empty input, so callers
                // cannot tell the two apart.
                return "";
            }
        }

        /// <summary>
        /// 加密企业号和密码(用于消息服务的u/p参数)
        /// </summary>
        public static void EncryptUserAndPwd(string user, string pwd, out string encUser, out string encPwd)
        {
            // Null or empty user or password becomes an empty string, not ciphertext.
            encUser = AESEncrypt(user);
            encPwd = AESEncrypt(pwd);
        }

        /// <summary>
        /// Base64位解密
        /// </summary>
        public static string Base64Decrypt(string toDecrypt)
        {
            if (string.IsNullOrEmpty(toDecrypt))
            {
                return "";
            }
            // Unlike AESDecrypt, this has no catch, so invalid Base64 surfaces to the caller as a
            // FormatException; it only decodes and involves no key.
            byte[] outputb = Convert.FromBase64String(toDecrypt);
            return Encoding.UTF8.GetString(outputb);
        }

        /// <summary>
        /// 获取文件的md5码
        /// </summary>
        public static string GetFileMD5String(string path)
        {
            try
            {
                // FileShare.Delete lets other processes delete or rename the file while it is
                // being hashed.
                using (FileStream fileData = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Delete))
                {
                    byte[] bytes = new MD5CryptoServiceProvider().ComputeHash(fileData);
                    // BitConverter gives dash-separated uppercase hex, so the 16-byte MD5 becomes
                    // 32 uppercase hex characters once the dashes are removed.
                    return BitConverter.ToString(bytes).Replace("-", "");
                }
            }
            catch (Exception ex)
            {
                // On failure the exception text is returned in place of a hash, so a caller
                // comparing hashes gets a mismatch rather than an error.
                return ex.ToString();
            }
        }
        #endregion

        #region 空值处理
        /// <summary>
        /// 空值(null/DBNull)返回默认值,否则返回字符串
        /// </summary>
        public static string RNull(object obj, string defValue)
        {
            // DBNull.Value is checked too, so database column values can be passed directly;
            // anything else, including an empty string, is returned through ToString.
            if (obj == null || obj == DBNull.Value)
            {
                return defValue;
            }
            return obj.ToString();
        }
        #endregion

        #region Http
        /// <summary>
        /// 发送HTTPGet,返回结果串(出错返回空串)
        /// </summary>
        public static string GetWebString(string url, int timeOutSecond)
        {
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
                objRequest.Method = "GET";
                // Timeout is in milliseconds, so 10 seconds becomes 10000; it covers getting the
                // response, not reading the body.
                objRequest.Timeout = timeOutSecond * 1000;
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch
            {
                // Any failure, including timeouts and non-success HTTP status codes that
                // GetResponse throws for, returns the same empty string as an empty body.
                return "";
            }
        }

        /// <summary>
        /// 请求url,成功时result为返回内容,失败时为错误信息
        /// </summary>
        public static bool RequestUrl(string url, out string result)
        {
            result = "";
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
                objRequest.Method = "GET";
                // The timeout is fixed at 30 seconds. On failure the out value holds the exception
                // message, so check the return value before using result.
                objRequest.Timeout = 30000;
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
                {
                    result = sr.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 发送HTTPGet
        /// </summary>
        public static string HttpGetData(string getUrl, string getDataStr)
        {
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(getUrl + (getDataStr == "" ? "" : "?") + getDataStr);
                objRequest.Method = "GET";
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
                // Errors return the exception message through the same channel as a successful
                // body, so the caller cannot tell them apart from the value alone.
                return ex.Message;
            }
        }

        /// <summary>
        /// 模拟http post并返回结果
        /// </summary>
        /// <param name="resultStr">成功时为post后的返回信息，失败时为错误信息</param>
        public static bool PostData(string postUrl, string sData, Encoding dataEncode, out string resultStr)
        {
            // This is a pass-through; timeout, headers and error handling are all set by
            // FileOperatorDAL.PostData.
            return FileOperatorDAL.PostData(postUrl, sData, dataEncode, out resultStr);
        }

        /// <summary>
        /// 下载文件到指定目录,返回下载后的文件全名(失败返回空串)
        /// </summary>
        public static string DownloadFile(string url, string targetDir)
        {
            try
            {
                // The local file name is the last segment of the URL path, with the query dropped.
                // For example ".../a/x.zip?v=1" saves as targetDir\x.zip, and an existing file of
                // that name in targetDir is the target again.
                string fileName = Path.Combine(targetDir, Path.GetFileName(new Uri(url).LocalPath));
                string errMsg;
                // The errMsg from the save is discarded; the caller only sees the full path or an
                // empty string.
                return FileOperatorDAL.SaveFileFromUrl(fileName, url, out errMsg) ? fileName : "";
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region 配置文件
        /// <summary>
        /// 相对路径按程序目录定位
        /// </summary>
        private static string GetCfgFullName(string fileName)
        {
            // If fileName is already absolute, Path.Combine returns it unchanged, so absolute
            // paths bypass the base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// 从XML文件加载配置,文件不存在或出错时返回默认对象
        /// </summary>
        public static object LoadCfgFromXml(Type type, object defaultObj, string fileName)
        {
            try
            {
                // defaultObj is returned only when this call throws; what a missing file produces
                // depends on WebAPICommon.LoadCfgFromXml.
                return WebAPICommon.LoadCfgFromXml(type, AppDomain.CurrentDomain.BaseDirectory, fileName);
            }
            catch
            {
                return defaultObj;
            }
        }

        /// <summary>
        /// 保存配置到XML文件
        /// </summary>
        public static bool SaveCfgToXml(object obj, string fileName)
        {
            try
            {
                WebAPICommon.SaveCfgToXml(obj, AppDomain.CurrentDomain.BaseDirectory, fileName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 从二进制文件加载配置,文件不存在或出错时返回null
        /// </summary>
        public static object LoadCfgFromBianryFile(string fileName)
        {
            try
            {
                // A missing file and a failure to deserialize both return null, so callers must
                // handle null either way.
                string fullName = GetCfgFullName(fileName);
                if (!File.Exists(fullName))
                {
                    return null;
                }
                using (FileStream fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
                {
                    // BinaryFormatter restores the object graph with its full types, so the saved
                    // types must still be loadable and compatible when the file is read back.
                    return new BinaryFormatter().Deserialize(fs);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 保存配置到二进制文件
        /// </summary>
        public static bool SaveCfgToBinaryFile(object obj, string fileName)
        {
            try
            {
                // FileMode.Create truncates an existing file; if Serialize fails partway, a partly
                // written file can remain while false is returned.
                using (FileStream fs = new FileStream(GetCfgFullName(fileName), FileMode.Create, FileAccess.Write))
                {
                    new BinaryFormatter().Serialize(fs, obj);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 注册表
        /// <summary>
        /// 读键
        /// </summary>
        public static string GetRegisterKey(RegistryKey mainKey, string path, string key)
        {
            string result = "";
            try
            {
                RegistryKey subKeys = mainKey.OpenSubKey(path);
                if (subKeys != null)
                {
                    // A missing value makes GetValue return null, and the ToString call then
                    // throws; the empty catch turns that into an empty result, the same as a
                    // missing subkey.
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
        public static bool WriteRegisterKey(RegistryKey mainKey, string path, string key, string value)
        {
            try
            {
                //创建中间键
                RegistryKey rKey = mainKey.CreateSubKey(path);
                // The value is always stored as a string (REG_SZ), whatever it holds.
                rKey.SetValue(key, value);
                rKey.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 进程/文件
        /// <summary>
        /// 启动程序
        /// </summary>
        public static bool RunExe(string fileName, string arguments)
        {
            try
            {
                // Process.Start does not wait for the program, so true only means it launched, not
                // that it ran successfully.
                Process.Start(fileName, arguments);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 注册dll/ocx
        /// </summary>
        public static bool RegistDllOCX(string fileName)
        {
            // The path is quoted so paths with spaces work, and /s suppresses regsvr32's dialogs;
            // as with RunExe, true only means regsvr32 started.
            return RunExe("regsvr32.exe", "/s \"" + fileName + "\"");
        }

        /// <summary>
        /// 删除目录下的文件及子目录
        /// </summary>
        public static void DeleteDirFile(string dirPath)
        {
            try
            {
                // Only the contents are removed and dirPath itself stays; the first file or
                // directory that cannot be deleted ends the whole operation silently, leaving the
                // rest in place.
                if (!Directory.Exists(dirPath))
                {
                    return;
                }
                foreach (string file in Directory.GetFiles(dirPath))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(dirPath))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 本机信息
        /// <summary>
        /// 计算机名
        /// </summary>
        public static string GetLocalHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// 本机IPv4地址列表(逗号分隔)
        /// </summary>
        public static string GetIPAddressList()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (sb.Length > 0) sb.Append(",");
                        sb.Append(ip.ToString());
                    }
                }
            }
            catch
            {
            }
            return sb.ToString();
        }

        /// <summary>
        /// 本机第一个IPv4地址
        /// </summary>
        public static string GetIPAddress()
        {
            // When no IPv4 address is found, Split on the empty list gives a single empty element,
            // so the result is an empty string and not an exception.
            return GetIPAddressList().Split(',')[0];
        }

        /// <summary>
        /// 是否为有效的IPv4地址
        /// </summary>
        public static bool IsValidIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip ?? "", @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        }

        /// <summary>
        /// WMI读取第一个非空属性值
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property, string where = "")
        {
            try
            {
                // The query is built by concatenation, so where must start with a space, as in
                // GetNetCardMACAddress.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass + where))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // Instances whose property is null are skipped, and the first non-null
                        // value, trimmed, is returned. No match or any WMI error gives an empty
                        // string.
                        if (mo[property] != null)
                        {
                            return mo[property].ToString().Trim();
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// CPU序列号
        /// </summary>
        public static string GetCPUSerialNumber()
        {
            return GetWmiValue("Win32_Processor", "ProcessorId");
        }

        /// <summary>
        /// BIOS序列号
        /// </summary>
        public static string GetBIOSSerialNumber()
        {
            return GetWmiValue("Win32_BIOS", "SerialNumber");
        }

        /// <summary>
        /// 网卡MAC地址
        /// </summary>
        public static string GetNetCardMACAddress()
        {
            // Only IP-enabled adapters are queried, and the MAC of the first one WMI returns is
            // used, so on a machine with several adapters the result follows WMI's enumeration
            // order.
            return GetWmiValue("Win32_NetworkAdapterConfiguration", "MACAddress", " WHERE IPEnabled = TRUE");
        }

        /// <summary>
        /// Windows 系统版本
        /// </summary>
        public static string GetWindowsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// IE 浏览器版本
        /// </summary>
        public static string GetIEVersion()
        {
            // svcVersion is read first, and Version only when that read gives an empty string,
            // which covers both a missing key and a missing value.
            string ver = GetRegisterKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion");
            if (ver == "")
            {
                ver = GetRegisterKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "Version");
            }
            return ver;
        }
        #endregion
    }
}
