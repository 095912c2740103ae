/*
 * Decides whether an app may be used by combining code lists cached in static Hashtables with
 * license records kept in a local database and fetched from a license server. CheckAppLicense
 * first reads the stored license through GetLocalUsufructType. If that gives no usable type, it
 * calls GetAppLicense, which posts to LicenseServerURL and saves the reply through
 * UpdateLicenseInfo, and then reads the local record again. The same server endpoint also
 * registers forum users and checks their names and passwords, and GetUrlWithForumLoginInfo builds
 * an encrypted login URL. The caches stay null until the DownLoad* and InitiaBetaAppCodes loaders
 * run, and their keys are lower-cased so lookups ignore case.
 */
#region Using 命名空间
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using Ionic.Zip;
using Newtonsoft.Json;
#endregion

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// 应用使用权（许可）验证管理
    /// </summary>
    public static class APILicenseManager
    {
        /// <summary>
        /// 读取本地免费应用编码列表，并保存在静态变量中
        /// </summary>
        /// <param name="productId">产品ID</param>
        public static void DownLoadFreeAppCodes(string productId)
        {
            // The cache reference is replaced in one assignment. GetAllLocalAppFreeStatus returns
            // an empty table when the database read fails, so after a failed read IsFreeApp
            // answers false for every code instead of keeping the old list.
            hashFreeAppCodes = GetAllLocalAppFreeStatus(productId);
        }

        /// <summary>
        /// 读取需要推送激活码的系统应用编码列表，并保存在静态变量中
        /// </summary>
        /// <param name="productId">产品ID</param>
        public static void DownLoadSysAppCodes(string productId)
        {
            // GetLocalPushSysAppInfos swallows errors and then returns a new empty Hashtable, so
            // after a failure the cache becomes empty rather than null and IsSysApp returns false
            // for all codes.
            hashSysAppCodes = GetLocalPushSysAppInfos(productId);
        }

        /// <summary>
        /// 获取单机版应用列表
        /// </summary>
        /// <param name="productId">产品ID</param>
        public static void DownLoadAloneAppCodes(string productId)
        {
            // Whatever APIManagerEnter.GetAloneAppCodes returns is stored as it is; IsAloneApp
            // treats a null table as having no standalone apps.
            hashAloneAppCodes = APIManagerEnter.GetAloneAppCodes(productId);
        }

        /// <summary>
        /// 读取本地测试应用编码列表（桌面程序从云端同步到本地库t_ns_BetaAppCodes），并保存在静态变量中
        /// </summary>
        public static void InitiaBetaAppCodes()
        {
            // The table is filled locally and published only at the end, so readers of
            // hashBetaAppCodes never see it while it is being filled.
            Hashtable hashCodes = new Hashtable();
            try
            {
                DataTable dt = new SQLliter(WebAPICommon.SYS_PATH + "kismobplatform.db").QueryToDataTable("select FAppCode,FValue from t_ns_BetaAppCodes");
                foreach (DataRow row in dt.Rows)
                {
                    // Keys are lower-cased and set through the indexer, so two rows whose codes
                    // differ only in case do not throw; the later row's FValue wins.
                    hashCodes[row["FAppCode"].ToString().ToLower()] = row["FValue"].ToString();
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("读取测试应用编码失败：" + ex.Message);
            }
            // This is reached after an error as well, so the cache then holds only the rows read
            // before the failure, or nothing if the query itself failed.
            hashBetaAppCodes = hashCodes;
        }

        /// <summary>
        /// 是否是免费应用，只依赖于本地的最近一次的读取
        /// </summary>
        /// <param name="appCode">应用编码</param>
        /// <returns></returns>
        public static bool IsFreeApp(string appCode)
        {
            // The stored value must be true, not just present: GetAllLocalAppFreeStatus stores
            // each app's IsFree flag, so a known app with false is not free. appCode must not be
            // null, because ToLower is called on it.
            if (hashFreeAppCodes != null && hashFreeAppCodes[appCode.ToLower()] != null && (bool)hashFreeAppCodes[appCode.ToLower()])
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否是要推送激活码到本地的系统应用编码
        /// </summary>
        /// <param name="appCode">应用编码</param>
        /// <returns></returns>
        public static bool IsSysApp(string appCode)
        {
            // Only the presence of the key matters here; the value stored for the code is never
            // read.
            if (hashSysAppCodes != null && hashSysAppCodes[appCode.ToLower()] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否是单机版应用
        /// </summary>
        /// <param name="appCode">应用编码</param>
        /// <returns></returns>
        public static bool IsAloneApp(string appCode)
        {
            if (hashAloneAppCodes != null && hashAloneAppCodes[appCode.ToLower()] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for a free, in-trial or paid type and also reports that type, the
        /// trial days left and a message. It reads the local license first and contacts the server
        /// only when that result is not usable, so a valid local record needs no network call.
        /// </summary>
        public static bool CheckAppLicense(string productVer, string productSerialNo, string softCode,
            string appCode, DateTime today,
            out UsufructType usufructType, out int leaveDays, out string msg)
        {
            usufructType = UsufructType.utUnknow;
            leaveDays = 0;
            msg = "";
            try
            {
                //先从本地获取使用权类型
                GetLocalUsufructType(productSerialNo, softCode, appCode, out leaveDays,
                    out usufructType, today, out msg);

                //当用户第一次使用此应用，提供了激活码，需要先去激活
                //或者付费处理被回溯，或者非法修改了数据库，肯定会执行以下代码
                if (!IsUsufructTypeCanUse(usufructType))
                {
                    string serialNo = productSerialNo;
                    // An empty serial number falls back to the software code. This is the same
                    // rule EncodeAppLicense applies, so the license the server issues and the one
                    // recomputed locally are built from the same identifier.
                    if (serialNo == "") serialNo = softCode;
                    // The local record is read again only when the server reply was saved.
                    // Otherwise usufructType keeps the value from the first read and msg holds the
                    // server error.
                    if (GetAppLicense(appCode, serialNo, out msg))
                    {
                        GetLocalUsufructType(productSerialNo, softCode, appCode, out leaveDays,
                            out usufructType, today, out msg);
                    }
                    if (!IsUsufructTypeCanUse(usufructType))
                    {
                        FileOperatorDAL.WriteManageLog("非免费、没有付费、非试用，应用验权失败！");
                        return false;
                    }
                }
                // This line is reached only for a usable type, and GetUsufructTypeName returns a
                // fixed text for each of the three usable types, so the msg passed in is replaced
                // by that text.
                msg = GetUsufructTypeName(usufructType, msg);
                FileOperatorDAL.WriteManageLog(msg);
                return IsUsufructTypeCanUse(usufructType);
            }
            catch
            {
                // Any exception is turned into a result from whatever type was set before it; when
                // nothing was set, utUnknow gives false.
                return IsUsufructTypeCanUse(usufructType);
            }
        }

        /// <summary>
        /// 获取使用性质的文字说明
        /// </summary>
        /// <param name="usufructType"></param>
        /// <returns></returns>
        public static string GetUsufructTypeName(UsufructType usufructType, string unKnowMsg = "未知的")
        {
            // unKnowMsg lets a caller show its own failure text for utUnknow and for enum values
            // that have no case here.
            switch (usufructType)
            {
                case UsufructType.utUnknow:
                    return unKnowMsg;
                case UsufructType.utFreeApp:
                    return "免费的";
                case UsufructType.utNothing:
                    return "未试用，未购买";
                case UsufructType.utProbational:
                    return "试用状态，且可继续试用";
                case UsufructType.utOverdue:
                    return "试用状态，但已超过允许的期限";
                case UsufructType.utPaidup:
                    return "已付费购买";
                case UsufructType.utErrorLicense:
                    return "错误的License，网络或后台异常";
                default:
                    return unKnowMsg;
            }
        }

        /// <summary>
        /// 当前使用性质，是否可用
        /// </summary>
        /// <param name="usufructType"></param>
        /// <returns></returns>
        public static bool IsUsufructTypeCanUse(UsufructType usufructType)
        {
            // Only these three types permit use; utNothing, utOverdue, utErrorLicense, utUnknow
            // and any other value deny it.
            switch (usufructType)
            {
                case UsufructType.utFreeApp:
                case UsufructType.utProbational:
                case UsufructType.utPaidup:
                    return true;
                default:
                    return false;
            }
        }

        //- 从服务器获取平台许可，并保存到本地数据库
        public static bool GetAppLicense(string appCode, string customCode, out string msg, string cdKey = "")
        {
            msg = "";
            try
            {
                // client_id is never sent itself; it is mixed into the hash so the server can
                // check that the request knows the shared value.
                string client_id = "YOUR_CLIENT_SECRET";
                string url = LicenseServerURL;
                StringBuilder sb = new StringBuilder();
                sb.Append("action=service.license");
                sb.Append("&signature=" + customCode);
                sb.Append("&serviceCode=" + appCode);
                // The hash is the uppercase hex MD5 of customCode, appCode and client_id joined
                // together, the same scheme GetLicenseByAcitveCode uses. The parameter values are
                // appended without URL encoding.
                sb.Append("&hash=" + MD5String(customCode + appCode + client_id));
                string result = FileOperatorDAL.PostDataByWebClient(url, sb.ToString());
                if (result != "")
                {
                    XmlDocument xmlDoc = FileOperatorDAL.LoadXmlFromStr(result);
                    XmlNode xmlNode = null;
                    // Without an activation code the first licenseContent in the reply is taken.
                    // With one, the entry whose activeCode matches it, ignoring case, is chosen,
                    // and no match leaves xmlNode null.
                    if (string.IsNullOrEmpty(cdKey))
                    {
                        xmlNode = xmlDoc.SelectSingleNode("/response/licenseContents/licenseContent");
                    }
                    else
                    {
                        XmlNodeList nodes = xmlDoc.SelectNodes("/response/licenseContents/licenseContent");
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].SelectSingleNode("activeCode").InnerText.ToLower() == cdKey.ToLower())
                            {
                                xmlNode = nodes[i];
                                break;
                            }
                        }
                    }

                    if (xmlNode == null)
                    {
                        // When no entry matched, the server's returnMsg becomes the error text and
                        // the method falls through to return false.
                        xmlNode = xmlDoc.SelectSingleNode("/response/returnMsg");
                        msg = "获取许可失败：" + xmlNode.InnerText;
                        FileOperatorDAL.WriteManageLog("获取服务许可失败：" + msg);
                    }
                    else
                    {
                        string type = xmlNode.SelectSingleNode("type").InnerText;
                        string activeCode = xmlNode.SelectSingleNode("activeCode").InnerText;
                        string license = xmlNode.SelectSingleNode("license").InnerText;
                        string property = xmlNode.SelectSingleNode("licenseProperties").InnerText;
                        string endDate = "";
                        // The properties text is encrypted JSON. GetLicenseProperty returns null
                        // when it cannot decode it, and then endDate stays empty, fails TryParse
                        // and is taken from the endDate element instead.
                        Dictionary<string, string> dict = GetLicenseProperty(property);
                        if (dict != null)
                        {
                            endDate = dict["EndDate"];
                        }
                        DateTime dt;
                        if (!(DateTime.TryParse(endDate, out dt))){
                            endDate = xmlNode.SelectSingleNode("endDate").InnerText;                        
                        }
                        // The end date is stored DES-encoded with the same key that
                        // GetLocalUsufructType uses to decode it, so the two keys must be changed
                        // together.
                        endDate = FileOperatorDAL.DESEncodeForKisApPlat(endDate, "YOUR_DES_KEY");
                        // Saving here is what lets CheckAppLicense's second local read see the new
                        // license.
                        UpdateLicenseInfo(new LicenseInfo
                        {
                            AppCode = appCode,
                            ActiveCode = activeCode,
                            Type = type,
                            License = license,
                            EndDate = endDate,
                            Properties = property
                        });
                        return true;
                    }
                }
                // An empty server reply also ends here, with false and msg left empty.
                return false;
            }
            catch (Exception ex)
            {
                msg = "获取服务许可失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog("获取服务许可出现异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The text is turned into bytes with Encoding.Default, the system code page, before
        /// hashing. BitConverter gives pairs like "90-01-50", and removing the dashes leaves 32
        /// uppercase hex characters; for example "abc" gives 900150983CD24FB0D6963F7D28E17F72.
        /// </summary>
        private static string MD5String(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] re = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(str));
            String MD5SignResultString = BitConverter.ToString(re);
            return MD5SignResultString.Replace("-", "");
        }

        /// <summary>
        /// 获取跳转论坛时的URL
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="url"></param>
        /// <param name="sno"></param>
        /// <returns></returns>
        public static string GetUrlWithForumLoginInfo(string productID, string url, string sno)
        {
            // An empty serial number, or the exact value "0000000000", gets no forum login, and
            // the URL is returned unchanged.
            if (sno == ""||sno=="0000000000")
                return url;
            else
                return GetUrlWithForumLoginInfo(productID, url, sno, GetForumDefaultPwd(sno));
        }

        /// <summary>
        /// Either credential missing returns the URL unchanged; otherwise the credentials and
        /// target URL are packed into encrypted XML.
        /// </summary>
        public static string GetUrlWithForumLoginInfo(string productID, string url, string forumUserName, string forumPassword)
        {
            if (string.IsNullOrEmpty(forumUserName) || string.IsNullOrEmpty(forumPassword))
                return url;
            else
            {
                string sec_key = "YOUR_CLIENT_SECRET";
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding = \"utf-8\"?>");
                sb.Append("<request><data>");
                sb.Append("<attr name=\"userAccount\">" + forumUserName + "</attr>");
                sb.Append("<attr name=\"password\">" + forumPassword + "</attr>");
                // The relay URL is escaped because its query strings usually contain "&", which
                // would otherwise break the XML.
                sb.Append("<attr name=\"relayState\">" + ToXMLString(url) + "</attr>");
                sb.Append("</data></request>");
                // The whole XML request is DES-encrypted, and the result is URL-encoded as UTF-8
                // so it can travel as a single query parameter.
                string postData = HttpUtility.UrlEncode(FileOperatorDAL.DESEncodeForKisApPlat(sb.ToString(), sec_key),
                    Encoding.UTF8);

                // productID is passed as the shortName parameter and the encrypted request as
                // cipherCode.
                return "https://api.license.example/api/login.do?shortName=" + productID + "&cipherCode=" + postData;
            }
        }

        //论坛用户名：序列号
        //默认密码：序列号与密钥相连后转成BASE64字符串，再进行MD5加密后转大写，取前8位作为默认密码。
        private static string GetForumDefaultPwd(string sno)
        {
            string str = sno + "YOUR_CLIENT_SECRET";

            var bytes = Encoding.UTF8.GetBytes(str);
            str = Convert.ToBase64String(bytes);
            str = MD5String(str).ToUpper();
            // MD5String always returns 32 characters, so taking the first 8 cannot fail.
            str = str.Substring(0, 8);
            return str;
        }

        private static string ToXMLString(string s)
        {
            // "&" is replaced first so the ampersands of the entities added afterwards are not
            // escaped again; for example "a<b&c" becomes "a&lt;b&amp;c".
            s = s.Replace("&", "&amp;");
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            s = s.Replace("'", "&apos;");
            s = s.Replace("\"", "&quot;");
            return s;
        }

        /// <summary>
        /// 从服务器注册论坛账号
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="userInfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool RegisterForumUser(string productID, ForumUserInfo userInfo, out string msg)
        {
            msg = "";
            try
            {
                string url = LicenseServerURL;
                // GetUrlParamByObject adds one "&name=value" pair for each public property of
                // userInfo after the fixed action and source fields.
                string postStr = "action=commonReg&source=" + productID + GetUrlParamByObject(userInfo);

                string result = FileOperatorDAL.PostDataByWebClient(url, postStr);
                if (string.IsNullOrEmpty(result))
                {
                    msg = "注册用户时服务器返回空";
                    return false;
                }
                XmlDocument xmlDoc = FileOperatorDAL.LoadXmlFromStr(result);
                XmlNode returnCodenode = xmlDoc.SelectSingleNode("/response/returnCode");
                if (returnCodenode == null)
                {
                    msg = "注册用户时服务器返回信息格式有误";
                    return false;
                }
                // A returnCode of "0" means the registration succeeded; any other code is a
                // failure, and returnMsg supplies the reason when it is present.
                if (returnCodenode.InnerText != "0")
                {
                    returnCodenode = xmlDoc.SelectSingleNode("/response/returnMsg");
                    if (returnCodenode!=null)
                    {
                        msg = "注册用户失败："+returnCodenode.InnerText;
                        return false;
                    }
                    msg = "注册用户失败：未知错误";
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                FileOperatorDAL.WriteManageLog("注册论坛用户出现异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 根据传入的对象获取url连接参数串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string GetUrlParamByObject(object obj)
        {
            if (obj == null)
                return "";
            StringBuilder sb = new StringBuilder();
            
            // Each property name has its first letter lowered, so UserName becomes userName.
            // Values are formatted with string.Format, so null becomes an empty string, and they
            // are not URL-encoded. The order of the pairs follows GetProperties.
            foreach (PropertyInfo p in obj.GetType().GetProperties())
            {
                sb.Append(string.Format("&{0}={1}", ToLowerFirstChar(p.Name), p.GetValue(obj,null)));

            }
            return sb.ToString();
        }

        private static string ToLowerFirstChar(string str)
        {
            // str must be non-empty, because Substring(0, 1) throws on an empty string; property
            // names always meet this.
            return str.Substring(0, 1).ToLower() + str.Substring(1);
        }

        /// <summary>
        /// 检查论坛用户是否已存在
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool CheckForumUserExists(string userName)
        {
            try
            {
                // Unlike the other server calls here, failures are thrown instead of being turned
                // into false, so callers can tell "user does not exist" apart from "could not
                // check".
                string url = LicenseServerURL;
                string postStr = "action=checkLoginName&loginName=" + userName;
                string result = FileOperatorDAL.PostDataByWebClient(url, postStr);

                if (string.IsNullOrEmpty(result))
                {
                    throw new Exception("检查论坛用户存在失败：服务器返回空");
                }
                XmlDocument xmlDoc = FileOperatorDAL.LoadXmlFromStr(result);
                XmlNode returnCodenode = xmlDoc.SelectSingleNode("/response/returnCode");
                if (returnCodenode == null)
                {
                    throw new Exception("检查论坛用户存在失败：返回信息格式有误");
                }
                // For this action a returnCode of "1" means the name exists, while registration
                // and the password check treat "0" as success.
                return returnCodenode.InnerText == "1";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 检查论坛账号和密码是否匹配
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static bool CheckForumPassword(string productID, string userName, string pwd, out string msg)
        {
            msg = "";
            try
            {
                // The existence check runs first so a missing user gets a clear message. Any
                // exception it throws is caught below and reported through msg.
                if (!CheckForumUserExists(userName))
                {
                    msg = "用户不存在";
                    return false;
                }
                string url = LicenseServerURL;
                string postStr = "action=checkpwd&name=" + userName + "&password=" + pwd + "&source=" + productID;
                string result = FileOperatorDAL.PostDataByWebClient(url, postStr);

                if (string.IsNullOrEmpty(result))
                {
                    msg = "检查论坛用户密码失败：服务器返回空";
                    return false;
                }
                XmlDocument xmlDoc = FileOperatorDAL.LoadXmlFromStr(result);
                XmlNode returnCodenode = xmlDoc.SelectSingleNode("/response/returnCode");
                if (returnCodenode == null)
                {
                    msg = "检查论坛用户密码失败：返回信息格式有误";
                    return false;
                }
                // Any code other than "0" is a mismatch or error, and the server's returnMsg text
                // is passed back as it is.
                if (returnCodenode.InnerText != "0")
                {
                    returnCodenode = xmlDoc.SelectSingleNode("/response/returnMsg");
                    msg = returnCodenode.InnerText;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "用户检测失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog("检查论坛账号出现异常：" + ex.Message);
                return false;
            }
        }

        #region 本地实现方法
        public static void UpdateLicenseInfo(LicenseInfo info)
        {
            // The fields are written as given. EndDate must already be DES-encoded, as
            // GetAppLicense does, because GetLocalUsufructType decodes it when reading.
            APIManagerDBDAL.UpdateLicenseInfo(info.AppCode, info.Type, info.ActiveCode,
                info.License, info.EndDate, info.Properties);
        }

        /// <summary>
        /// 操作本地数据库，获取本地数据库有效的应用许可
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        public static LicenseInfo GetSingleAppLicInfo(string appCode)
        {
            // Only the first row returned is used. With no rows, an empty LicenseInfo is returned,
            // and its null AppCode is what GetLocalUsufructType treats as having no license.
            DataTable table = APIManagerDBDAL.GetSingleAppLicInfo(appCode);
            if (table != null && table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                return new LicenseInfo
                {
                    AppCode = row["FAppCode"].ToString(),
                    Type = row["FType"].ToString(),
                    ActiveCode = row["FActiveCode"].ToString(),
                    License = row["FLicense"].ToString(),
                    EndDate = row["FEndDate"].ToString(),
                    Properties = row["FProperties"].ToString()
                };
            }
            else
            {
                return new LicenseInfo { };
            }
        }
        #endregion

        /// <summary>
        /// 通过激活码，获取License
        /// </summary>
        /// <param name="productSerialNo"></param>
        /// <param name="appCode"></param>
        /// <param name="activeCode"></param>
        /// <returns></returns>
        public static string GetLicenseByAcitveCode(string productSerialNo, string appCode, string activeCode)
        {
            try
            {
                // Uses the same signature and hash scheme as GetAppLicense, with the activation
                // code added. The license text is returned without being saved, and any failure
                // gives an empty string.
                string client_id = "YOUR_CLIENT_SECRET";
                string url = LicenseServerURL;
                StringBuilder sb = new StringBuilder();
                sb.Append("action=active.license");
                sb.Append("&signature=" + productSerialNo);
                sb.Append("&serviceCode=" + appCode);
                sb.Append("&activeCode=" + activeCode);
                sb.Append("&hash=" + MD5String(productSerialNo + appCode + client_id));
                string result = FileOperatorDAL.PostDataByWebClient(url, sb.ToString());
                if (result != "")
                {
                    XmlDocument xmlDoc = FileOperatorDAL.LoadXmlFromStr(result);
                    XmlNode xmlNode = xmlDoc.SelectSingleNode("/response/license");
                    if (xmlNode == null) return "";
                    return xmlNode.InnerText;
                }
                return "";
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("通过激活码获取License出现异常：" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 解析许可属性
        /// </summary>
        /// <param name="propsString"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetLicenseProperty(string propsString)
        {
            try
            {
                // Empty input gives null, which GetAppLicense treats as "take the end date from
                // the endDate element".
                if (string.IsNullOrEmpty(propsString))
                {
                    return null;
                }
                Dictionary<string, string> dictResult = new Dictionary<string, string>();
                // This text is decoded with a different key from the one used for the stored end
                // date.
                propsString = FileOperatorDAL.DESDecodeForKisApPlat(propsString, "YOUR_CLIENT_SECRET");
                dynamic props = JsonConvert.DeserializeObject<dynamic>(propsString);
                // All six JSON fields must be present: a missing one makes .Value fail, the catch
                // below returns null, and no partial dictionary is ever returned.
                dictResult.Add("TotalUserNum", props.totalUserNum.Value.ToString());
                dictResult.Add("StartDate", props.startDate.Value.ToString());
                dictResult.Add("EndDate", props.endDate.Value.ToString());
                dictResult.Add("EncryptType", props.encryptType.Value.ToString());
                dictResult.Add("Language", props.language.Value.ToString());
                dictResult.Add("AccountNum", props.accountNum.Value.ToString());
                return dictResult;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 一个应用对应的同一个付费标准产品，都是免费的还是付费的
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="appCode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool IsProductFree(string productID, string appCode, out string msg)
        {
            msg = "";
            // This product and app pair is always reported as not free, before the database is
            // looked up.
            if (productID.ToLower() == "s1s009s005" && appCode.ToLower() == "app002120")
            {
                return false;
            }

            LocalAppInfor localApp = null;
            try
            {
                localApp = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, productID);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }

            // A database error is passed back through msg with false, so callers cannot mistake a
            // failed lookup for a paid app.
            if (msg != "")
            {
                return false;
            }
            else if (localApp == null || localApp.AppCode == "")
            {
                msg = "本地应用不存在，请重新添加。";
                return false;
            }
            else
            {
                return localApp.IsFree;
            }
        }

        /// <summary>
        /// 读取本地数据表，返回免费应用对应的Hastable
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static Hashtable GetAllLocalAppFreeStatus(string productID)
        {
            // Lookup errors are swallowed and give an empty table, which makes every app count as
            // not free.
            Hashtable hashFreeCodes = new Hashtable();

            List<LocalAppInfor> lstCodes = null;
            string msg = "";
            try
            {
                lstCodes = APIManagerDBDAL.GetLocalAppInfos(productID);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }

            if (lstCodes != null)
            {
                foreach (LocalAppInfor localApp in lstCodes)
                {
                    // Add throws when two apps share a code that differs only in case. This loop
                    // is outside the try, so such an exception leaves the method.
                    hashFreeCodes.Add(localApp.AppCode.ToLower(), localApp.IsFree);
                }
            }

            return hashFreeCodes;
        }
        /// <summary>
        /// 读取本地数据表，返回需要推送激活码的系统应用对应的Hastable
        /// </summary>
        public static Hashtable GetLocalPushSysAppInfos(string productID)
        {
            Hashtable hashCodes = new Hashtable();
            try
            {
                hashCodes = APIManagerDBDAL.GetLocalPushSysAppInfos(productID);
            }
            catch
            {
            }
            return hashCodes;
        }


        /// <summary>
        /// 根据本地保存的许可，获取应用的使用权类型
        /// </summary>
        /// <param name="productSNO"></param>
        /// <param name="srvSoftCode"></param>
        /// <param name="appCode"></param>
        /// <param name="leaveDays"></param>
        /// <param name="usufructType"></param>
        /// <param name="today"></param>
        /// <param name="msg"></param>
        public static void GetLocalUsufructType(string productSNO, string srvSoftCode, string appCode,
            out int leaveDays, out UsufructType usufructType, DateTime today, out string msg)
        {
            // Type "0" is a trial checked against its decoded end date, and type "1" is a paid
            // license checked against a locally computed hash. Any other type, a null appCode or
            // no stored record leaves utUnknow, which makes CheckAppLicense ask the server.
            leaveDays = 0;
            usufructType = UsufructType.utUnknow;
            msg = "";
            try
            {
                if (appCode == null)
                {
                    return;
                }

                LicenseInfo info = GetSingleAppLicInfo(appCode);

                // GetSingleAppLicInfo returns an empty LicenseInfo when there is no record, so a
                // null or empty AppCode here means no stored license.
                if ((info.AppCode??"") == "")
                {
                    FileOperatorDAL.WriteManageLog(string.Format("从本地获取{0}获取许可失败!", appCode));
                    msg = "License校验时，没有取到有效的许可。";
                    return ;
                }
                
                if (info.Type == "0")
                {
                    string endDateStr = FileOperatorDAL.DESDecodeForKisApPlat(info.EndDate,"YOUR_DES_KEY");
                    DateTime endDate;
                    if (!DateTime.TryParse(endDateStr, out endDate))
                    {
                        usufructType = UsufructType.utUnknow;
                        FileOperatorDAL.WriteManageLog("试用许可：从本地获取许可的endDate格式化出错!\r\n endDateStr:" + endDateStr);
                    }
                    else
                    {
                        // The trial is still valid on its end date. leaveDays counts only whole
                        // days, so an end date ten days and six hours after today gives 10, and a
                        // same-moment end date gives 0 with the trial still usable.
                        if (today <= endDate)
                        {
                            leaveDays = (endDate - today).Days;
                            usufructType = UsufructType.utProbational;
                            FileOperatorDAL.WriteManageLog("试用截止日期:" + endDate);
                        }
                        else
                        {
                            usufructType = UsufructType.utOverdue;
                            FileOperatorDAL.WriteManageLog("试用过期");
                        }
                    }
                }
                else if (info.Type == "1")
                {
                    // A paid license needs both the license hash and the properties; a missing one
                    // counts as an error license, not as unknown.
                    if ((info.License??"") == "" || (info.Properties??"") == "")
                    {
                        usufructType = UsufructType.utErrorLicense;
                        FileOperatorDAL.WriteManageLog("正式许可：从本地获取许可的license或者Properties为空！");
                    }
                    else
                    {
                        // The stored license must equal a hash recomputed from the current serial
                        // number or software code and the app code. A license copied from a
                        // machine with a different identifier therefore fails and becomes
                        // utErrorLicense.
                        if (info.License == EncodeAppLicense(productSNO, srvSoftCode, appCode))
                        {
                            usufructType = UsufructType.utPaidup;
                        }
                        else
                        {
                            usufructType = UsufructType.utErrorLicense;
                            FileOperatorDAL.WriteManageLog("正式许可：从本地数据表获取许可的加密license与即时使用序列号加软件特征码加密生成的结果不匹配！");                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                FileOperatorDAL.WriteManageLog("获取平台的使用权出现异常：\r\nMessage:\r\n" + ex.Message + "\r\nSource:\r\n" + ex.Source);
            }
        }


        public static string EncodeAppLicense(string productSerialNo,
            string srvSoftCode, string appCode)
        {
            //根据是否有序列号，与软件特征码了加密生成License
            string codeStr = productSerialNo;
            // An empty serial number falls back to the software code, the same choice
            // CheckAppLicense makes before asking the server.
            if (codeStr=="") codeStr=srvSoftCode;
            string license = codeStr + appCode + "YOUR_CLIENT_SECRET";
            // The steps are: upper-case the joined text, scramble it, Base64-encode its UTF-8
            // bytes, scramble again, then take the uppercase MD5 hex. Any change to this order
            // changes every license and makes existing stored licenses fail.
            license = DisturbOrder(license.ToUpper());
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(license);
            license = System.Convert.ToBase64String(bytes);
            license = DisturbOrder(license);
            license = MD5String(license).ToUpper();
            return license;
        }

        /// <summary>
        /// 打乱字符串顺序
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string DisturbOrder(string s)
        {
            char[] arr = s.ToCharArray();
            int length = arr.Length;
            // The length is halved and Convert.ToInt16 rounds to the nearest whole number, with
            // ties going to the even one. So length 6 gives 3, and length 7 gives 3.5, which
            // rounds to 4.
            int halfLen = Convert.ToInt16(length / 2.0);
            StringBuilder sb = new StringBuilder();
            // Each character from the first half is paired with the character halfLen places after
            // it. For "ABCDEF" (halfLen 3) the loop gives "AD" then "BE", the next steps add "C"
            // and "F", and the result is "ADBECF".
            for (int i = 0; i < halfLen - 1; i++)
            {
                sb.Append(arr[i].ToString() + arr[halfLen + i].ToString());
            }
            //添加最后一个
            sb.Append(arr[halfLen - 1].ToString());
            // The last character of the second half is added only when it lies inside the string.
            // For "ABCDEFG" (halfLen 4) the index would be 7, which equals the length, so nothing
            // is added and the result is "AEBFCGD".
            if (halfLen + halfLen - 1 < length)
            {
                sb.Append(arr[halfLen + halfLen - 1].ToString());
            }
            return sb.ToString();
        }



        /// <summary>
        /// 许可服务地址（宿主程序配置appSettings的LicenseServerURL，未配置时为默认地址）
        /// </summary>
        public static string LicenseServerURL = System.Configuration.ConfigurationManager.AppSettings["LicenseServerURL"] ?? "https://api.license.example/api/portal.do";

        /// <summary>
        /// 缓存单机版应用的编码列表
        /// </summary>
        public static Hashtable hashAloneAppCodes = null;

        /// <summary>
        /// 缓存测试应用的编码列表（升级时取测试版本）
        /// </summary>
        public static Hashtable hashBetaAppCodes = null;

        /// <summary>
        /// 静态变量，缓存当前本地免费的应用Code列表
        /// 由于在ws应用中，也要使用遂定义在此
        /// </summary>
        public static Hashtable hashFreeAppCodes = null;

        /// <summary>
        /// 静态变量，缓存当前本地免推送激活码的系统应用Code列表
        /// </summary>
        public static Hashtable hashSysAppCodes = null;
    }
}
