/*
 * Wraps the cloud pass, organisation, license, drive and backup endpoints as static methods. Most
 * of them post a UTF-8 form to a URL made from one of two configured base addresses plus an action
 * name. Those calls go through PostCloud, which sends the form, parses the JSON reply and keeps
 * transport or parse failure apart from the server's code. PostCloudOk, PostCloudCode and
 * PostCloudValue reduce that result to a bool, the raw code or one string from data. DataValue and
 * DataToDic flatten reply data into strings. Two out messages separate a log detail (logMsg) from
 * text meant for the user (tipMsg).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.KCloud
{
    /// <summary>
    /// 云通行证及云服务接口
    /// 通行证/许可/产品接口地址：GFunction.KDCMCloudServerAddr；云盘(微服务)接口地址：GFunction.KDCloudUrl
    /// 请求：POST 表单(UTF-8)；应答：{"code":200,"msg":"...","data":...}，code为200表示成功
    /// </summary>
    public static class DRAVEZACloudPassOPT
    {
        #region 公共定义
        /// <summary>
        /// Only this reply code counts as success. PostCloud logs any other code but still returns
        /// true, so callers can inspect the code themselves.
        /// </summary>
        private const int CODE_OK = 200;
        /// <summary>
        /// Tip shown to the user when the server cannot be reached or its reply cannot be parsed as
        /// a JSON object.
        /// </summary>
        private const string TIP_SERVERBUSY = "云服务器没有响应，请稍候再试！";

        /// <summary>
        /// 获取系统服务信息(启动时由GUtility.GetSysSerInfo赋值)
        /// </summary>
        public static GetSysSerInfoHanlder GetSysSerInfo;

        /// <summary>
        /// Reads GFunction.KDCMCloudServerAddr on every call, so a changed address applies to the
        /// next request. Trimming the end makes sure exactly one slash joins the parts: a base of
        /// "host/api/" and the action "Login" give "host/api/Login".
        /// </summary>
        private static string CloudPassUrl(string action)
        {
            return GFunction.KDCMCloudServerAddr.TrimEnd('/') + "/" + action;
        }

        /// <summary>
        /// Same joining rule as CloudPassUrl, but on the GFunction.KDCloudUrl base, which serves
        /// the oauth, org and drive endpoints.
        /// </summary>
        private static string KDCloudUrl(string action)
        {
            return GFunction.KDCloudUrl.TrimEnd('/') + "/" + action;
        }

        /// <summary>
        /// Builds the form body by percent-escaping every key and value with Uri.EscapeDataString
        /// and joining the pairs with '&amp;', in the dictionary's enumeration order. For example,
        /// {a:"x y", b:null} gives "a=x%20y&amp;b=". A null dictionary gives an empty body.
        /// </summary>
        private static string BuildPostData(Dictionary<string, string> paramDic)
        {
            StringBuilder sb = new StringBuilder();
            if (paramDic == null)
            {
                return "";
            }
            foreach (KeyValuePair<string, string> item in paramDic)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append(Uri.EscapeDataString(item.Key)).Append("=").Append(Uri.EscapeDataString(item.Value ?? ""));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 发送请求并解析应答;通讯或解析失败返回false
        /// </summary>
        private static bool PostCloud(string url, Dictionary<string, string> paramDic, out int code, out JToken data, out string logMsg, out string tipMsg)
        {
            // The out values are preset so every return path leaves them defined. code stays -1 on
            // transport or parse failure, and PostCloudCode passes that -1 on to its callers.
            code = -1;
            data = null;
            logMsg = string.Empty;
            tipMsg = string.Empty;
            string resultStr;
            // GFunction.PostData puts either the reply or an error text into resultStr. On failure
            // that text goes only into the log message; the user gets the busy tip.
            if (!GFunction.PostData(url, BuildPostData(paramDic), Encoding.UTF8, out resultStr))
            {
                logMsg = url + "：" + resultStr;
                tipMsg = TIP_SERVERBUSY;
                return false;
            }
            try
            {
                // The reply must be a JSON object. A non-object reply, malformed text or a code
                // that cannot convert to int throws and is handled by the catch below.
                JObject reply = JObject.Parse(resultStr);
                code = reply.Value<int>("code");
                tipMsg = reply.Value<string>("msg") ?? "";
                data = reply["data"];
                // A non-200 code is logged, but the method still returns true, because the
                // exchange itself worked. tipMsg keeps the server's msg so callers can show it.
                if (code != CODE_OK)
                {
                    logMsg = url + "：" + code + " " + tipMsg;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The raw reply is added to the log so a reply that is not JSON can still be
                // examined.
                logMsg = url + "：" + ex.Message + " " + resultStr;
                tipMsg = TIP_SERVERBUSY;
                return false;
            }
        }

        /// <summary>
        /// 请求成功(code为200)返回true
        /// </summary>
        private static bool PostCloudOk(string url, Dictionary<string, string> paramDic, out JToken data, out string logMsg, out string tipMsg)
        {
            int code;
            // Short-circuit evaluation: the code is checked only after a successful exchange. So
            // false covers transport failure, parse failure and every non-200 code alike.
            return PostCloud(url, paramDic, out code, out data, out logMsg, out tipMsg) && code == CODE_OK;
        }

        /// <summary>
        /// 返回服务端的code，通讯失败返回-1
        /// </summary>
        private static int PostCloudCode(string url, Dictionary<string, string> paramDic, out JToken data, out string logMsg, out string tipMsg)
        {
            int code;
            // The bool result is ignored. A failed exchange shows up only as the -1 preset in
            // PostCloud, while any reply code, 200 or not, is returned as received.
            PostCloud(url, paramDic, out code, out data, out logMsg, out tipMsg);
            return code;
        }

        private static Dictionary<string, string> WithData(Dictionary<string, string> paramDic, string dataName, string dataValue)
        {
            // Works on a copy so the caller's dictionary is left unchanged. The indexer replaces
            // an entry that already uses dataName instead of adding a duplicate.
            Dictionary<string, string> toRtn = new Dictionary<string, string>(paramDic);
            toRtn[dataName] = dataValue;
            return toRtn;
        }

        private static string DataValue(JToken data, string name)
        {
            // Returns an empty string when data is missing or not an object, or when the property
            // is absent or JSON null.
            if (data == null || data.Type != JTokenType.Object || data[name] == null || data[name].Type == JTokenType.Null)
            {
                return string.Empty;
            }
            JToken item = data[name];
            // A nested object or array comes back as compact JSON text: for data {"a":[1,2]}, the
            // name "a" gives "[1,2]". Scalars use ToString, so a JSON string comes back without
            // quotes and the number 5 gives "5".
            if (item.Type == JTokenType.Object || item.Type == JTokenType.Array)
            {
                return item.ToString(Formatting.None);
            }
            return item.ToString();
        }

        /// <summary>
        /// Makes one entry per top-level property, with values flattened through DataValue. Nested
        /// structures therefore arrive as JSON text and nulls as empty strings. Data that is null
        /// or not an object gives an empty dictionary, not null.
        /// </summary>
        private static Dictionary<string, string> DataToDic(JToken data)
        {
            Dictionary<string, string> toRtn = new Dictionary<string, string>();
            if (data == null || data.Type != JTokenType.Object)
            {
                return toRtn;
            }
            foreach (JProperty item in ((JObject)data).Properties())
            {
                toRtn[item.Name] = DataValue(data, item.Name);
            }
            return toRtn;
        }

        /// <summary>
        /// 取应答data中的字符串,失败返回空串
        /// </summary>
        private static string PostCloudValue(string url, Dictionary<string, string> paramDic, string name, out string logMsg, out string tipMsg)
        {
            JToken data;
            if (!PostCloudOk(url, paramDic, out data, out logMsg, out tipMsg))
            {
                return string.Empty;
            }
            // An empty string is returned both on a failed request and on a 200 reply without the
            // field. In the second case only logMsg reports it, and tipMsg still holds the
            // server's msg.
            string toRtn = DataValue(data, name);
            if (string.IsNullOrEmpty(toRtn))
            {
                logMsg = url + "：" + name + " is empty";
            }
            return toRtn;
        }
        #endregion

        #region 通行证登录及Token
        /// <summary>
        /// 通行证登录
        /// </summary>
        /// <returns>1：登录成功且有组织；2：登录成功没有组织；0：通讯失败(可重试)；-2：登录被拒绝；-1：应答无效</returns>
        public static int Login(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg, ref AdminOrgsEntity adminOrgInfor)
        {
            int code;
            JToken data;
            // Each stage has its own result. A failed exchange gives 0. A reply code other than
            // 200 gives -2, with the server's msg in tipMsg. A 200 reply without object data gives
            // -1. adminOrgInfor is replaced only when the data is usable; on every other path the
            // caller's object stays as it was.
            if (!PostCloud(CloudPassUrl("Login"), paramDic, out code, out data, out logMsg, out tipMsg))
            {
                return 0;
            }
            if (code != CODE_OK)
            {
                return -2;
            }
            if (data == null || data.Type != JTokenType.Object)
            {
                logMsg = CloudPassUrl("Login") + "：no data";
                tipMsg = TIP_SERVERBUSY;
                return -1;
            }
            // Copies the data fields onto the entity by name. Fields the entity does not declare
            // are dropped.
            adminOrgInfor = data.ToObject<AdminOrgsEntity>();
            // A reply without OrgList is given an empty list so Count can be read. Such a reply
            // yields 2, not an error.
            if (adminOrgInfor.OrgList == null)
            {
                adminOrgInfor.OrgList = new List<OrgEntity>();
            }
            return adminOrgInfor.OrgList.Count > 0 ? 1 : 2;
        }

        /// <summary>
        /// 获取云平台访问Token(操作员)
        /// </summary>
        public static string GetDRAVEZACloudToken(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            // Reads the Token field of the data. An empty result means the request failed or the
            // field was missing.
            return PostCloudValue(CloudPassUrl("GetCloudToken"), paramDic, "Token", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取通行证Token
        /// </summary>
        public static string GetKingdeePassToken(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            return PostCloudValue(CloudPassUrl("GetPassToken"), paramDic, "AccessToken", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取账套(企业)Token：tid、secret、client_id、client_secret
        /// </summary>
        public static string GetKDCloudOrgToken(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            // Goes to the drive and oauth base, not the pass base, and reads the lower-case
            // access_token field.
            return PostCloudValue(KDCloudUrl("oauth/token"), paramDic, "access_token", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 根据UidToken获取社区授权码
        /// </summary>
        public static string GetAuthCodeByToken(string uidAccessToken, out string logMsg)
        {
            string tipMsg;
            // The single form field is built here from the argument. The server's msg is
            // discarded, and only logMsg reaches the caller.
            return PostCloudValue(CloudPassUrl("GetAuthCode"), new Dictionary<string, string>() { { "UidAccessToken", uidAccessToken } }, "AuthCode", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取云平台单点登录地址
        /// </summary>
        public static string GetCloudOneLoginUrl(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            string toRtn = PostCloudValue(CloudPassUrl("GetOneLoginUrl"), paramDic, "Url", out logMsg, out tipMsg);
            // When no URL comes back, a non-empty server msg replaces the log detail. After a 200
            // reply without Url, logMsg therefore carries the server's msg instead of the "Url is
            // empty" note.
            if (string.IsNullOrEmpty(toRtn) && !string.IsNullOrEmpty(tipMsg))
            {
                logMsg = tipMsg;
            }
            return toRtn;
        }
        #endregion

        #region 组织及产品
        /// <summary>
        /// 刷新组织列表
        /// </summary>
        public static bool RefOrgList(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (PostCloudOk(CloudPassUrl("RefOrgList"), paramDic, out data, out logMsg, out tipMsg))
            {
                return true;
            }
            // The server's msg wins over the log detail when it is present. On a transport failure
            // tipMsg holds the busy tip, so that tip is what the caller receives.
            logMsg = string.IsNullOrEmpty(tipMsg) ? logMsg : tipMsg;
            return false;
        }

        /// <summary>
        /// 创建组织(账套)，returnDic：Tid、Eid、OrgName、Secret、Netid、ProdName、Name、Sex、Uid
        /// </summary>
        public static bool CreateUserOrgs(Dictionary<string, string> paramDic, out Dictionary<string, string> returnDic, out string tipMsg, out string logMsg)
        {
            JToken data;
            returnDic = new Dictionary<string, string>();
            // returnDic stays an empty dictionary, never null, when the request fails.
            if (!PostCloudOk(CloudPassUrl("CreateOrg"), paramDic, out data, out logMsg, out tipMsg))
            {
                return false;
            }
            returnDic = DataToDic(data);
            return true;
        }

        /// <summary>
        /// 获取账套的产品订购列表，失败返回null
        /// </summary>
        public static List<ProductEntity> OrgGetProdList(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            if (!PostCloudOk(CloudPassUrl("OrgGetProdList"), paramDic, out data, out logMsg, out tipMsg))
            {
                logMsg = string.IsNullOrEmpty(logMsg) ? tipMsg : logMsg;
                return null;
            }
            // Separates failure (null) from success without a product array (an empty list), so
            // callers should test for null before reading Count.
            if (data == null || data.Type != JTokenType.Array)
            {
                return new List<ProductEntity>();
            }
            return data.ToObject<List<ProductEntity>>();
        }

        /// <summary>
        /// 产品登录检查，返回检查结果编码(OrgCheckType)，returnDic为应答数据
        /// </summary>
        public static string CheckProduct(Dictionary<string, string> paramDic, out Dictionary<string, string> returnDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            int code;
            returnDic = new Dictionary<string, string>();
            // Returns the server's code as text for any reply, not only 200; for example, a code
            // of 403 gives "403". returnDic is filled from data whatever the code is. An empty
            // string means only that the exchange or parsing failed.
            if (!PostCloud(CloudPassUrl("CheckProduct"), paramDic, out code, out data, out logMsg, out tipMsg))
            {
                return string.Empty;
            }
            returnDic = DataToDic(data);
            return code.ToString();
        }

        /// <summary>
        /// 退出产品实例
        /// </summary>
        public static bool Exitprod(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            return PostCloudOk(CloudPassUrl("ExitProd"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 组织注销，返回200为成功
        /// </summary>
        public static int OrgLogout(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            // Gives -1 when the exchange fails; otherwise it gives the server's code unchanged.
            return PostCloudCode(CloudPassUrl("OrgLogout"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取企业创始人UID
        /// </summary>
        public static string GetOrgCreatorUID(string orgToken, out string logMsg)
        {
            string tipMsg;
            // The org token is sent as the access_token form field, and the creator's UID is read
            // from the uid field of the data.
            return PostCloudValue(KDCloudUrl("org/creator"), new Dictionary<string, string>() { { "access_token", orgToken } }, "uid", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 根据组织名称获取企业号列表(EID,企业名称)
        /// </summary>
        public static Dictionary<string, string> GetEIDListFromName(Dictionary<string, string> paramDic, ref string message)
        {
            JToken data;
            string logMsg;
            string tipMsg;
            // message is overwritten only on failure, so it keeps the caller's value on success. A
            // successful reply with no object data gives an empty dictionary, not null.
            if (!PostCloudOk(CloudPassUrl("GetEIDList"), paramDic, out data, out logMsg, out tipMsg))
            {
                message = tipMsg;
                return null;
            }
            return DataToDic(data);
        }

        /// <summary>
        /// 更换企业号，返回0：成功；1：需要输入密码；2：失败
        /// </summary>
        public static int ChangeOrgEID(Dictionary<string, string> paramDic, out string tipMsg, out string logMsg)
        {
            JToken data;
            int code;
            // The server's code is not checked: State is read from data even when the code is not
            // 200. A missing or non-numeric State maps to 2. For example, data {"State":1} gives
            // 1.
            if (!PostCloud(CloudPassUrl("ChangeOrgEID"), paramDic, out code, out data, out logMsg, out tipMsg))
            {
                return 2;
            }
            int toRtn;
            if (!int.TryParse(DataValue(data, "State"), out toRtn))
            {
                return 2;
            }
            return toRtn;
        }

        /// <summary>
        /// 获取产品认证状态，失败返回-1
        /// </summary>
        public static int GetAttestationStatus(Dictionary<string, string> paramDic, out string orgName, out string logMsg)
        {
            JToken data;
            string tipMsg;
            orgName = string.Empty;
            // orgName is filled only after a 200 reply. A missing or non-numeric Status also gives
            // -1, so a caller cannot tell it apart from a failed request.
            if (!PostCloudOk(CloudPassUrl("GetAttestationStatus"), paramDic, out data, out logMsg, out tipMsg))
            {
                return -1;
            }
            orgName = DataValue(data, "OrgName");
            int toRtn;
            return int.TryParse(DataValue(data, "Status"), out toRtn) ? toRtn : -1;
        }
        #endregion

        #region 注册、验证码及管理员
        /// <summary>
        /// 发送验证码，返回1：成功；0：登录失效；-1：接口失败
        /// </summary>
        public static int SendVerCode(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            // Passes on the raw server code without mapping it. A failed exchange gives -1.
            return PostCloudCode(CloudPassUrl("SendVerCode"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 注册云通行证，返回1为成功
        /// </summary>
        public static int RegisterCloudPass(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            return PostCloudCode(CloudPassUrl("RegisterCloudPass"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 通过手机找回密码
        /// </summary>
        public static bool RetrievePassByPhone(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            return PostCloudOk(CloudPassUrl("RetrievePassByPhone"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 检查手机号，返回1：未注册云账号；0：已有云账号；其他为出错
        /// </summary>
        public static int CheckOrgMobile(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            return PostCloudCode(CloudPassUrl("CheckOrgMobile"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 更换管理员
        /// </summary>
        public static bool ModifyAdmin(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            return PostCloudOk(CloudPassUrl("ModifyAdmin"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        public static bool SendSMSMsg(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            return PostCloudOk(CloudPassUrl("SendSMSMsg"), paramDic, out data, out logMsg, out tipMsg);
        }
        #endregion

        #region 许可
        /// <summary>
        /// 下载License，成功时licContent为License文件内容
        /// </summary>
        public static bool DowndloadLicense(Dictionary<string, string> downloadParam, Dictionary<string, string> cloudParam, out string errMsg, out string licContent)
        {
            // Merges the two inputs into a new dictionary. For a key present in both, the value
            // from downloadParam wins: if both hold "Pid", the download value is sent. Neither
            // input is modified.
            Dictionary<string, string> paramDic = new Dictionary<string, string>(cloudParam);
            foreach (KeyValuePair<string, string> item in downloadParam)
            {
                paramDic[item.Key] = item.Value;
            }
            string tipMsg;
            // errMsg receives the log detail here. On failure the server's tip is put in front of
            // it.
            licContent = PostCloudValue(CloudPassUrl("DownloadLicense"), paramDic, "License", out errMsg, out tipMsg);
            if (string.IsNullOrEmpty(licContent))
            {
                errMsg = tipMsg + " " + errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 产品实例注册(激活)
        /// </summary>
        public static bool RegProInstanceLicense(Dictionary<string, string> paramDic, out string tipMsg, out string logMsg)
        {
            JToken data;
            return PostCloudOk(CloudPassUrl("RegProInstanceLicense"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 产品实例绑定加密锁
        /// </summary>
        public static bool ProInstanceBindShield(Dictionary<string, string> paramDic, out string tipMsg, out string logMsg)
        {
            JToken data;
            return PostCloudOk(CloudPassUrl("ProInstanceBindShield"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取产品服务到期时间
        /// </summary>
        public static string GetLicenseLife(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            // The expiry time is returned as the server's raw text; it is not parsed.
            return PostCloudValue(CloudPassUrl("GetLicenseLife"), paramDic, "ExpireTime", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 申请子产品试用，成功返回starttime、endtime、maxcount，失败返回null
        /// </summary>
        public static Dictionary<string, string> CommitSubLicTrial(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            if (!PostCloudOk(CloudPassUrl("CommitSubLicTrial"), paramDic, out data, out logMsg, out tipMsg))
            {
                return null;
            }
            return DataToDic(data);
        }

        /// <summary>
        /// 提交子许可数据列表(dataName为列表JSON的参数名)
        /// </summary>
        public static bool CommitSubLicDataList(Dictionary<string, string> paramDic, string dataName, string dataJson, out string logMsg)
        {
            JToken data;
            string tipMsg;
            // The caller's list JSON is added as one more form field, under the name the caller
            // gives in dataName.
            return PostCloudOk(CloudPassUrl("CommitSubLicDataList"), WithData(paramDic, dataName, dataJson), out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取子产品试用列表(data为SubLicTrialItem数组)，失败返回null
        /// </summary>
        public static List<SubLicTrialItem> GetSubLicTrialList(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (!PostCloudOk(CloudPassUrl("GetSubLicTrialList"), paramDic, out data, out logMsg, out tipMsg))
            {
                return null;
            }
            // Same result rule as OrgGetProdList: null means the request failed, and an empty list
            // means success without array data.
            if (data == null || data.Type != JTokenType.Array)
            {
                return new List<SubLicTrialItem>();
            }
            return data.ToObject<List<SubLicTrialItem>>();
        }

        /// <summary>
        /// 购买/续费/增加，返回1：处理完成；0：生成订单(buyUrl为订单地址)；-1：出错
        /// </summary>
        public static int DealBuyProduct(Dictionary<string, string> paramDic, string dataName, string dataValue, out string buyUrl, out string tipMsg, out string logMsg)
        {
            JToken data;
            buyUrl = string.Empty;
            // buyUrl stays empty when the request fails. After a 200 reply it is read from BuyUrl
            // whatever Result says.
            if (!PostCloudOk(CloudPassUrl("DealBuyProduct"), WithData(paramDic, dataName, dataValue), out data, out logMsg, out tipMsg))
            {
                return -1;
            }
            buyUrl = DataValue(data, "BuyUrl");
            int toRtn;
            // A missing or non-numeric Result also maps to -1.
            return int.TryParse(DataValue(data, "Result"), out toRtn) ? toRtn : -1;
        }

        /// <summary>
        /// 检查租赁合同类型，失败返回-1
        /// </summary>
        public static int CheckLeaseContract(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            // An empty or non-numeric LeaseContract value gives -1; the text "2", for example,
            // gives 2.
            string toRtn = PostCloudValue(CloudPassUrl("CheckLeaseContract"), paramDic, "LeaseContract", out logMsg, out tipMsg);
            int lease;
            return int.TryParse(toRtn, out lease) ? lease : -1;
        }

        /// <summary>
        /// 提交私有云信息，返回200为成功
        /// </summary>
        public static int SubmitPrivateCloudInfo(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            return PostCloudCode(CloudPassUrl("SubmitPrivateCloudInfo"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 获取测试应用编码，失败返回null
        /// </summary>
        public static Dictionary<string, string> GetBetaAppCodes(Dictionary<string, string> paramDic, out string groupNo, out string betaCfgInforData, out string logMsg)
        {
            JToken data;
            string tipMsg;
            groupNo = string.Empty;
            betaCfgInforData = string.Empty;
            if (!PostCloudOk(CloudPassUrl("GetBetaAppCodes"), paramDic, out data, out logMsg, out tipMsg))
            {
                return null;
            }
            // GroupNo and BetaCfgInforData are read from the same reply as the app codes. Nested
            // values arrive as compact JSON text.
            groupNo = DataValue(data, "GroupNo");
            betaCfgInforData = DataValue(data, "BetaCfgInforData");
            // The AppCodes object becomes a dictionary. If it is missing or not an object, the
            // result is empty, so null only means the request failed.
            return DataToDic(data == null ? null : data["AppCodes"]);
        }

        /// <summary>
        /// 获取分组应用编码(JSON数组)
        /// </summary>
        public static string GetGroupAppCodes(Dictionary<string, string> paramDic, string betaCfgInforData, out string logMsg)
        {
            string tipMsg;
            // The betaCfgInforData argument is sent under the fixed name BetaCfgInforData. Groups
            // comes back as JSON text when the server returns an array.
            return PostCloudValue(CloudPassUrl("GetGroupAppCodes"), WithData(paramDic, "BetaCfgInforData", betaCfgInforData), "Groups", out logMsg, out tipMsg);
        }
        #endregion

        #region 云盘
        /// <summary>
        /// 查找云盘目录，返回目录ID(不存在返回空串)
        /// </summary>
        public static string GetKDCloudCheckDir(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            // An empty result covers both "no such folder" and a failed request. logMsg is filled
            // in either case, so it does not tell the two apart.
            return PostCloudValue(KDCloudUrl("kdrive/folder/check"), paramDic, "folder_id", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 新建云盘目录，返回目录ID
        /// </summary>
        public static string GetKDCloudNewDir(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            return PostCloudValue(KDCloudUrl("kdrive/folder/create"), paramDic, "folder_id", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 云盘目录中的文件，失败返回null
        /// </summary>
        public static JArray GetKDCloudDirFiles(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (!PostCloudOk(KDCloudUrl("kdrive/folder/list"), paramDic, out data, out logMsg, out tipMsg))
            {
                return null;
            }
            // files is read only from object data. Missing data, a missing files entry or a
            // non-array entry all give an empty array, so null only means the request failed.
            return (data == null || data.Type != JTokenType.Object ? null : data["files"] as JArray) ?? new JArray();
        }

        /// <summary>
        /// 移动云盘文件
        /// </summary>
        public static bool KDriveMoveFile(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            return PostCloudOk(KDCloudUrl("kdrive/file/move"), paramDic, out data, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 删除云盘文件
        /// </summary>
        public static bool KDriveDelFile(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            // On failure the server's msg is preferred over the log detail, the same rule as
            // RefOrgList.
            if (PostCloudOk(KDCloudUrl("kdrive/file/delete"), paramDic, out data, out logMsg, out tipMsg))
            {
                return true;
            }
            logMsg = string.IsNullOrEmpty(tipMsg) ? logMsg : tipMsg;
            return false;
        }

        /// <summary>
        /// 云盘文件下载地址
        /// </summary>
        public static string GetKDCloudHandBakDownloadUrl(string uid, string password, string accessToken, string fileId)
        {
            // Builds a GET URL rather than a form body. All four values are percent-escaped into
            // the query string, and nulls become empty values.
            return KDCloudUrl("kdrive/file/download") + "?uid=" + Uri.EscapeDataString(uid ?? "") + "&password=" + Uri.EscapeDataString(password ?? "")
                + "&access_token=" + Uri.EscapeDataString(accessToken ?? "") + "&file_id=" + Uri.EscapeDataString(fileId ?? "");
        }

        /// <summary>
        /// 分段下载云盘文件(startIndex至endIndex字节)，写入destFile
        /// </summary>
        public static bool DownLoadBigFileFromKDCloud(string uid, string fileId, string destFile, string password, string accessToken, bool isAppend, long startIndex, long endIndex, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Asks for the inclusive byte range startIndex through endIndex: 0 and 1048575
                // fetch the first 1,048,576 bytes. The 60-second timeout applies to getting the
                // response.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetKDCloudHandBakDownloadUrl(uid, password, accessToken, fileId));
                request.Method = "GET";
                request.Timeout = 60000;
                request.AddRange(startIndex, endIndex);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fs = new FileStream(destFile, isAppend ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    // Copies the whole response body into the file. An error status makes
                    // GetResponse throw, so that case ends up in the catch.
                    stream.CopyTo(fs);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every exception becomes errMsg, including file errors. Bytes already written to
                // destFile stay there.
                errMsg = ex.Message;
                return false;
            }
        }
        #endregion

        #region 对象存储备份
        /// <summary>
        /// 获取对象存储临时密钥，应答数据写入resultDic(tmpsecret_id、tmpsecret_key、token、region、bucket、key_prefix、app_id)
        /// </summary>
        public static bool GetCloudAutoBakTempKeys(Dictionary<string, string> paramDic, Dictionary<string, string> resultDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (!PostCloudOk(CloudPassUrl("GetCloudBakTempKeys"), paramDic, out data, out logMsg, out tipMsg))
            {
                // On failure the tip comes first and the log detail follows, joined by a space.
                // resultDic is then left untouched.
                logMsg = tipMsg + " " + logMsg;
                return false;
            }
            // Merges into the dictionary the caller supplies: keys in the reply overwrite existing
            // entries, and other entries are kept.
            foreach (KeyValuePair<string, string> item in DataToDic(data))
            {
                resultDic[item.Key] = item.Value;
            }
            return true;
        }

        /// <summary>
        /// 获取当日已上传个数
        /// </summary>
        public static string GetUploadCountByDay(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            return PostCloudValue(CloudPassUrl("GetUploadCountByDay"), paramDic, "Count", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 上传完成回调
        /// </summary>
        public static bool CloudBakUploadCallback(Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (PostCloudOk(CloudPassUrl("CloudBakUploadCallback"), paramDic, out data, out logMsg, out tipMsg))
            {
                return true;
            }
            logMsg = tipMsg + " " + logMsg;
            return false;
        }

        /// <summary>
        /// 获取对象存储备份下载地址
        /// </summary>
        public static string GetCloudObjStoreBakDownloadUrl(Dictionary<string, string> paramDic, out string logMsg)
        {
            string tipMsg;
            return PostCloudValue(CloudPassUrl("GetCloudBakDownloadUrl"), paramDic, "Url", out logMsg, out tipMsg);
        }

        /// <summary>
        /// 删除对象存储备份(dataName为删除列表JSON的参数名)
        /// </summary>
        public static bool CloudObjStoreBakDelete(Dictionary<string, string> paramDic, string dataName, string dataJson, out string logMsg)
        {
            JToken data;
            string tipMsg;
            if (PostCloudOk(CloudPassUrl("CloudBakDelete"), WithData(paramDic, dataName, dataJson), out data, out logMsg, out tipMsg))
            {
                return true;
            }
            logMsg = tipMsg + " " + logMsg;
            return false;
        }
        #endregion

        #region 服务状态、时间及IP设置
        /// <summary>
        /// 云服务是否正常
        /// </summary>
        public static bool IsKISCloudSerOk(out string errMsg)
        {
            // A reachability check through GFunction.RequestUrl on the Ping action. It does not go
            // through the form-post path.
            return GFunction.RequestUrl(CloudPassUrl("Ping"), out errMsg);
        }

        /// <summary>
        /// 获取服务器时间，失败返回DateTime.MaxValue(未取得时间)
        /// </summary>
        public static DateTime GetServerTimeWithIP(out string tipMsg)
        {
            string logMsg;
            // Sends an empty form. The reply text is parsed with DateTime.TryParse under the
            // current culture, and an empty value counts as a parse failure.
            string serverTime = PostCloudValue(CloudPassUrl("GetServerTime"), new Dictionary<string, string>(), "ServerTime", out logMsg, out tipMsg);
            DateTime toRtn;
            if (!DateTime.TryParse(serverTime, out toRtn))
            {
                tipMsg = tipMsg + " " + logMsg;
                // Callers must compare the result with DateTime.MaxValue, because no exception or
                // null signals failure.
                return DateTime.MaxValue;
            }
            return toRtn;
        }

        /// <summary>
        /// 上传IP设置
        /// </summary>
        public static bool SetIPSettingToKISCloud(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            if (PostCloudOk(CloudPassUrl("SetIPSetting"), paramDic, out data, out logMsg, out tipMsg))
            {
                return true;
            }
            // On failure tipMsg carries both the tip and the log detail, so callers can show a
            // single string.
            tipMsg = tipMsg + " " + logMsg;
            return false;
        }

        /// <summary>
        /// 获取IP设置(startpubip等)，失败返回null
        /// </summary>
        public static Dictionary<string, string> GetIPSettingFromKISCloud(Dictionary<string, string> paramDic, out string logMsg, out string tipMsg)
        {
            JToken data;
            // Also returns null when a 200 reply carries no object data.
            if (!PostCloudOk(CloudPassUrl("GetIPSetting"), paramDic, out data, out logMsg, out tipMsg) || data == null || data.Type != JTokenType.Object)
            {
                return null;
            }
            return DataToDic(data);
        }

        /// <summary>
        /// 发送活跃日志(serverUrl为云服务地址)
        /// </summary>
        public static bool SendActiveLogToKCloud(string serverUrl, Dictionary<string, string> paramDic, out string logMsg)
        {
            JToken data;
            string tipMsg;
            // Uses the serverUrl passed by the caller instead of either configured base. The same
            // slash trimming as CloudPassUrl applies before "activelog" is added.
            return PostCloudOk(serverUrl.TrimEnd('/') + "/activelog", paramDic, out data, out logMsg, out tipMsg);
        }
        #endregion

        #region 同步员工
        /// <summary>
        /// 同步员工到云之家；dicPid：员工msgId->云之家openId，dicZYJPwd：员工msgId->云之家默认密码
        /// </summary>
        public static bool SynchEmployeeToYZJ(string sysPath, string orgId, string eid, string pid, string token, DataTable employees,
            out string logMsg, out Dictionary<string, string> dicPid, out Dictionary<string, string> dicZYJPwd)
        {
            // Both maps are created first, so the caller gets empty dictionaries, never null, on
            // every return path.
            dicPid = new Dictionary<string, string>();
            dicZYJPwd = new Dictionary<string, string>();
            List<EmployeeEntity> empList = new List<EmployeeEntity>();
            // Each row becomes one entity. Missing columns and DBNull give empty strings, so the
            // table may carry any subset of the expected columns.
            foreach (DataRow row in employees.Rows)
            {
                EmployeeEntity emp = new EmployeeEntity();
                emp.name = RowValue(row, "name");
                emp.phone = RowValue(row, "phone");
                emp.email = RowValue(row, "email");
                emp.gender = RowValue(row, "gender");
                emp.openId = RowValue(row, "openId");
                emp.msgId = RowValue(row, "msgId");
                emp.department = RowValue(row, "department");
                emp.regSource = RowValue(row, "regSource");
                emp.account = new AccountInfor() { password = RowValue(row, "password") };
                empList.Add(emp);
            }
            // The whole employee list is sent as a single JSON string in the Employees field, next
            // to the organisation identifiers and token.
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                {"Tid", orgId},
                {"Eid", eid},
                {"Pid", pid},
                {"Token", token},
                {"Employees", JsonConvert.SerializeObject(empList)}
            };
            JToken data;
            string tipMsg;
            if (!PostCloudOk(CloudPassUrl("SynchEmployee"), paramDic, out data, out logMsg, out tipMsg))
            {
                logMsg = tipMsg + " " + logMsg;
                return false;
            }
            // A 200 reply without an array still counts as success, with both maps left empty.
            if (data == null || data.Type != JTokenType.Array)
            {
                return true;
            }
            // Reply entries are matched by msgId, and entries without one are skipped. A repeated
            // msgId overwrites the earlier values. openId and password are recorded separately, so
            // an employee can appear in one map and not in the other.
            foreach (EmployeeEntity emp in data.ToObject<List<EmployeeEntity>>())
            {
                if (string.IsNullOrEmpty(emp.msgId))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(emp.openId))
                {
                    dicPid[emp.msgId] = emp.openId;
                }
                if (emp.account != null && !string.IsNullOrEmpty(emp.account.password))
                {
                    dicZYJPwd[emp.msgId] = emp.account.password;
                }
            }
            return true;
        }

        private static string RowValue(DataRow row, string columnName)
        {
            // The column is checked before indexing, because DataRow's indexer throws for an
            // unknown column name.
            if (!row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
            {
                return "";
            }
            return row[columnName].ToString();
        }
        #endregion
    }
}
