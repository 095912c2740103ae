/*
 * Downloads and reads the local license that drives the SSH connector. GetParamOfLoadLicense looks
 * up the enterprise record with the stored cloud credentials. It builds a JSON request signed with
 * an MD5 hash of the soft code, a fixed key and a random state, then AES-encrypts it.
 * LoadLicenseInforToLocal and LoadLicense send that request, AES-decrypt the reply and write its
 * license text to skdlicense under the path given to the constructor. GetLocalSSHLicenseVersion
 * and GetPLinkCommand later scan that same file line by line and Base64-decode what they find.
 * Until the file has been downloaded they return "0", an empty string or an error.
 */
using System;
using System.Text;
using System.Web;
using System.IO;
using System.Threading;
using Kingdee.DRAVEZA.MobAppSer.MCloud;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer.SSHService
{
    /// <summary>
    /// Each instance is bound to one license file. The static MD5Encrypt and GetRondomNum are also
    /// called by KConnectorService to sign its status checks.
    /// </summary>
    public class KConnectorHelper
    {
        /// <summary>
        /// Supplies the cloud user name and password for the enterprise lookup in
        /// GetParamOfLoadLicense.
        /// </summary>
        ServiceConfig m_sConfig = null;
        string m_licenseFileTotalName = "";
        string m_appPath = "";
     
        public KConnectorHelper(ServiceConfig sConfig, string licensePath)
        {
            m_appPath = licensePath;
            m_sConfig = sConfig;
            // Joined with a backslash, so the path is Windows style. For example, licensePath
            // C:\app gives C:\app\skdlicense. LoadLicense writes this one path and both readers
            // read it.
            m_licenseFileTotalName = licensePath + "\\" + "skdlicense";
        }


        #region MD5/AES加解密

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        private  string AESEncryptor(string toDecrypt)
        {
            // Key and IV are the UTF-8 bytes of fixed strings. With Rijndael's default 128-bit
            // block, the IV must be 16 bytes and the key 16, 24 or 32 bytes, or the assignments
            // throw. AESDecrypt uses the same pair, so the reply from the license server must be
            // encrypted with it too.
            string sKey = "AES_KEY_16_BYTES";
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(sKey);
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toDecrypt);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV =  UTF8Encoding.UTF8.GetBytes("AES_IV_16_BYTES_");
            
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;  //创建AES加密器

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            // PKCS7 always pads up to a whole 16-byte block. A 20-byte input gives 32 bytes of
            // cipher text, which becomes a 44-character Base64 string.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length); //加密

            return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        private string AESDecrypt(string toDecrypt)
        {
            string sKey = "AES_KEY_16_BYTES";
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(sKey);
            // The input must be Base64 of whole cipher blocks. Bad Base64 or bad padding throws,
            // and LoadLicense's catch turns that into a failed attempt.
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
            System.Security.Cryptography.RijndaelManaged rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = UTF8Encoding.UTF8.GetBytes("AES_IV_16_BYTES_");
            rDel.Mode = System.Security.Cryptography.CipherMode.CBC;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;  //创建AES解密器
            System.Security.Cryptography.ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length); //解密
            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// base64解密
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        private string Base64Decrypt(string toDecrypt)
        {
            // No cipher here, only Base64 to UTF-8 text. Empty input gives an empty string.
            // Invalid Base64 throws FormatException, which GetPLinkCommand catches but
            // GetLocalSSHLicenseVersion passes on to its caller.
            byte[] resultArray = System.Convert.FromBase64String(toDecrypt);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
        #endregion

        /// <summary>
        /// 获取本地license文件中的SSH版本
        /// 如果对应文件夹下不存在license，则返回0
        /// </summary>
        /// <returns></returns>
        public string GetLocalSSHLicenseVersion()
        {
            string result = "";
            // If the file exists but has no VERSIONKEY line, the lookup returns empty and so does
            // this method, not "0".
            if (File.Exists(m_licenseFileTotalName))
            {
                result = Base64Decrypt(GetLicenseInforByKeyName("VERSIONKEY"));
            }
            else
            {
                result = "0";
            }
            return result;
        }
        /// <summary>
        /// 获取连接命令
        /// </summary>
        /// <param name="localPort">本地端口，值为："" 或者null，则为15999；其他，为映射端口；</param>
        /// <returns></returns>
        public string GetPLinkCommand( string localPort)
        {
            string lineCommond = "";
            try
            {
                // The command is stored over several lines after a COMMANDLINE:n marker. Those
                // lines are joined first and only then Base64-decoded.
                string comandStr = GetLicenseSpecialInforByKeyName("COMMANDLINE");
                lineCommond =  Base64Decrypt(comandStr);

                if (lineCommond != null && lineCommond.Length > 0)
                {
                    // The #lport# placeholder in the decoded command becomes the local port.
                    // KConnectorService passes its SSH_Port option here; null or empty falls back
                    // to 15999.
                    if (localPort == null || localPort == "")
                    {
                        localPort = "15999";
                    }
                    lineCommond = lineCommond.Replace("#lport#", localPort); 
                }                
            }
            catch (Exception ex)
            {
                // Any failure, such as bad Base64, is logged and the command stays empty.
                // ConnectSSHServer treats an empty command as a missing license and returns -1.
                FileOperatorDAL.WriteManageLog("启动服务错误：" + ex.Message);
            }

            return lineCommond;
        }

        public string GetParamOfLoadLicense(string productID,string srvSoftCode)
        {
            string message = "";
            // A null enterprise record stops the build and yields an empty string.
            // StartKConnectorService checks for that empty result and does not download.
            MIDObj  eidInfor =  MCloudUserOPT.GetEIDInfor(m_sConfig.CloudCfg.CloudUserName, m_sConfig.CloudCfg.CloudPwd, out message, 3);
            if (eidInfor == null)
            {
                return "";
            }
            FileOperatorDAL.WriteManageLog(string.Format("加载License文件时的机器码{0}", srvSoftCode));
            #region state，6位以上，10位以下
            // GetRondomNum yields ten digits. The same value goes into the state field and into
            // the hashkey input, so both carry it.
            string state = GetRondomNum();
            // The JSON is assembled by hand, so each value is placed between quotes exactly as it
            // stands. begin_date, expire_date and count are sent as empty strings.
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"mid\":");
            sb.Append("\"" + eidInfor.MID + "\",");
            sb.Append("\"c\":");
            sb.Append("\"" + srvSoftCode + "\",");
            sb.Append("\"f\":");
            sb.Append("\"s\",");
            sb.Append("\"appkey_id\":");
            sb.Append("\"YOUR_APP_KEY_ID\",");
            sb.Append("\"hashkey\":");

            //HashKey MD5(softcode+公共密钥+State)（MD5加密后转换成16进制的string格式的）
            string hashKey = MD5Encrypt(srvSoftCode + "YOUR_PUBLIC_KEY" + state);

            sb.Append("\"" + hashKey + "\",");
            sb.Append("\"state\":");
            sb.Append("\"" + state + "\",");
            sb.Append("\"begin_date\":");
            sb.Append("\"\",");
            sb.Append("\"expire_date\":");
            sb.Append("\"\",");
            sb.Append("\"count\":");
            sb.Append("\"\",");
            sb.Append("\"product_code\":");
            sb.Append("\"KIS00600\",");
            sb.Append("\"cust_name\":");
            sb.Append("\"" + eidInfor.CustName + "\",");
            sb.Append("\"email\":");
            sb.Append("\"" + eidInfor.Email + "\",");
            sb.Append("\"name\":");
            sb.Append("\"" + eidInfor.ContactName + "\",");
            sb.Append("\"phone\":");
            sb.Append("\"" + eidInfor.Phone + "\"");
            sb.Append("}");
            #endregion state
            // The whole JSON text is AES-encrypted and Base64-encoded. LoadLicense later
            // URL-encodes this result as the cipher form value.
            string sEncrypted = AESEncryptor(sb.ToString());

            return sEncrypted;
        }

        /// <summary>
        /// Produces lowercase hex of the MD5 of the UTF-8 bytes. MD5 gives 16 bytes, so the result
        /// is always 32 characters.
        /// </summary>
        public static string MD5Encrypt(string hashKey)
        {
            string cl = hashKey;
            string pwd = "";
            MD5 md5 = MD5.Create(); //实例化一个md5对像
            // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] s = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cl));
            // Each byte becomes two hex digits. "x" drops a leading zero and PadLeft restores it,
            // so 0x0A gives "a" and then "0a".
            for (int i = 0; i < s.Length; i++)
            {
                // 通过使用循环，将字节类型的数组转换为字符串，此字符串是常规字符格式化所得
                pwd = pwd + s[i].ToString("x").PadLeft(2, '0');
            }
            return pwd;
        }

        public static string GetRondomNum()
        {
            try
            {
                byte[] randomBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // The unsigned value mod 899999999 lies in 0..899999998. Adding 100000000 gives
                // 100000000..999999998, which always has nine digits.
                int rondomNum = 100000000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 899999999u);

                string rondomStr = rondomNum.ToString();
                int leftLen = rondomStr.Length;
                // The loop bound re-reads the growing string. Starting from nine digits, i=0
                // appends "0", the length becomes 10 and the loop ends. So 123456789 becomes
                // 1234567890: the result is always ten digits ending in 0.
                if (leftLen < 10)
                {
                    for (int i = 0; i < 10 - rondomStr.Length; i++)
                    {
                        rondomStr = rondomStr + i;
                    }
                }

                return rondomStr;
            }
            catch(Exception e)
            {
                // Any failure of the generator returns this fixed ten-digit string instead.
                return "8888888888";
            }
        }

        /// <summary>
        /// 返回结果为false，则err的说明为：网络问题（请重启软件），license异常
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="licensePath"></param>
        /// <param name="url"></param>
        /// <param name="urlParam"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool LoadLicenseInforToLocal(string mid, string licensePath, string url, string urlParam,out string err)
        {
            #region 网络不稳总是报错，添加机制，失败后多次尝试
            bool result = false;
            //获得重试次数
            int tryAgainCount = GFunction.AutoLoginNum;
            err = "";
            for (int i = 0; i < tryAgainCount; i++)
            {
                err = "";
                // Stops at the first success. After every failed try, including the last, it waits
                // 2 seconds. err keeps only the message of the last try.
                if ((result =  LoadLicense(mid, licensePath, url, urlParam, out err)) == true)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(2000);
                }
            }
            #endregion
            return result;
        }
        /// <summary>
        /// 下载License并保存到本地（单次尝试）
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="licensePath"></param>
        /// <param name="url"></param>
        /// <param name="urlParam"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool LoadLicense(string mid, string licensePath, string url, string urlParam, out string err)
        {
            bool result = false;
            err = "";
            try
            {
                // The encrypted parameter is URL-encoded because Base64 can contain +, / and =,
                // which have their own meaning in a form value.
                string sPostData = "cipher=" + HttpUtility.UrlEncode(urlParam);
                string resultStr = GFunction.HttpGetData(url, sPostData);
                if (resultStr != null && resultStr.Length > 0)
                {
                    // The reply must be AES cipher text under the same key and IV. A non-Base64
                    // reply throws into the catch below. Text that decrypts but is not valid JSON
                    // makes GetJsonLicenseResult return null.
                    JsonLicenseResult jlR = GetJsonLicenseResult(AESDecrypt(resultStr));
                    if (jlR != null)
                    {
                        // Only ret 200 saves a file. Any other code leaves the previous license
                        // file as it was.
                        if (jlR.ret == 200)   
                        {
                            #region 保存License
                            //再次加载，把之前的License文件删除，
                            if (File.Exists(m_licenseFileTotalName))
                            {
                                // Deleting first is needed because FileMode.OpenOrCreate does not
                                // truncate. Without it, a shorter license written over a longer
                                // one would keep the old trailing bytes.
                                File.Delete(m_licenseFileTotalName);
                            }
                            using (FileStream fsWrite = new FileStream(m_licenseFileTotalName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                            {
                                using (StreamWriter sw = new StreamWriter(fsWrite))
                                {
                                    // The license text is stored exactly as received. The readers
                                    // below expect KEY:value lines and COMMANDLINE:n blocks in it.
                                    sw.Write(jlR.license);
                                    sw.Close();
                                }
                            }
                            #endregion
                            result = true;
                            FileOperatorDAL.WriteManageLog("下载SSH license成功！");
                        }
                        else
                        {
                            // err takes the server's msg, with a fixed text passed to
                            // GFunction.RNull as the alternative.
                            err = GFunction.RNull(jlR.msg, "License返回结果异常!");
                            FileOperatorDAL.WriteManageLog("下载服务文件失败：错误代码：" + jlR.ret + ",错误信息：" + jlR.msg);
                        }
                    }
                    else 
                    {
                        err = "下载授权文件异常";
                        FileOperatorDAL.WriteManageLog("下载服务文件出现异常：返回值为空");
                    }
                }
                else
                {
                    err = "下载授权文件异常";
                    FileOperatorDAL.WriteManageLog("下载授权文件异常：resultStr jlR为空");
                }
                return result;
            }
            catch (Exception ee)
            {
                err = "LoadLicense异常";
                FileOperatorDAL.WriteManageLog("LoadLicense异常:" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// 根据KEY值获取相应值
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private string GetLicenseInforByKeyName(string keyName)
        {//server#:value
            // keyName is compared with the upper-cased line, so it must itself be upper case. The
            // first line containing it anywhere, not only at the start, is used. With no match the
            // loop ends with serverIP null and the result stays empty.
            string result = "";
            try
            {
                string serverIP = "";
                using (FileStream fsWrite = new FileStream(m_licenseFileTotalName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fsWrite))
                    {
                        while ((serverIP = sr.ReadLine()) != null)
                        {
                            if (serverIP.ToUpper().Contains(keyName))
                            {
                                sr.Close();
                                break;
                            }
                        }
                    }
                }
                if (serverIP != null && serverIP.Length > 0)
                {
                    // Only the text between the first and second colon is kept. KEY:abc:def yields
                    // abc, and a line without a colon yields empty.
                    string[] v = serverIP.Split(new char[] { ':' });
                    if (v.Length > 1)
                    {
                        result = v[1];
                    }
                }
            }
            catch (Exception ee)
            {
                // A missing file throws FileNotFoundException at the open. It is logged and the
                // method returns empty.
                FileOperatorDAL.WriteManageLog("启动服务错误：" + ee.Message);
            }
            return result;
        }
        /// <summary>
        /// 获取标记行之后指定行数的内容
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private string GetLicenseSpecialInforByKeyName(string keyName)
        {
            // Worked example: lines COMMANDLINE:2, aa, bb, cc give "aabb". The marker sets the
            // count, the next two lines are appended without line breaks, and cc is skipped.
            StringBuilder sbResult = new StringBuilder();
            try
            {
                //1.读取标记内容行数
                using (FileStream fsWrite = new FileStream(m_licenseFileTotalName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fsWrite))
                    {
                        string markStr = "";
                        int lineCount = 0;
                        bool beginCount = false;
                        int r = 0;
                        while ((markStr = sr.ReadLine()) != null)
                        {
                            // Matched against the upper-cased line, like GetLicenseInforByKeyName,
                            // so the marker's own line is never appended.
                            if (markStr.ToUpper().Contains(keyName))
                            {//countline:n
                                beginCount = true;
                                if (markStr != null && markStr.Length > 0)
                                {
                                    string[] linvv = markStr.Split(new char[] { ':' });
                                    if (linvv.Length > 1)
                                    {
                                        // A non-numeric count throws. The catch logs it and
                                        // returns what was collected so far, which is empty at
                                        // this point.
                                        lineCount = Int32.Parse(linvv[1]);
                                    }
                                }
                                continue;
                            }
                            else if (beginCount == true && r < lineCount)
                            {
                                sbResult.Append(markStr);
                                r++;
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                FileOperatorDAL.WriteManageLog("启动服务错误：" + ee.Message);
            }
            return sbResult.ToString();
        }
        /// <summary>
        /// 解析json格式
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        private JsonLicenseResult GetJsonLicenseResult(string jsonStr)
        {
            try
            {
                // Newtonsoft maps the keys ret, msg and license to the same-named properties. A
                // missing ret stays 0, which LoadLicense treats as failure. Malformed JSON is
                // caught and returns null.
                JsonLicenseResult jo = JsonConvert.DeserializeObject(jsonStr, typeof(JsonLicenseResult)) as JsonLicenseResult;
                return jo;
            }
            catch
            {
                return null;
            }
        }
    }
}
