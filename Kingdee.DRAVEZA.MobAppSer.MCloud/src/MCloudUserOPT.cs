/*
 * Account operations against the cloud service: login, registration, password change, and reading
 * and updating account details. Each method fills a GET URL template with URL-encoded arguments
 * and fetches the URL with GFunction.GetWebString. It then reads the reply through
 * CloudUtl.GetCloudResult or MCloudResult directly. Results come back as a bool or a null object
 * plus an out error string, and GetEIDInfor retries GetEIDDetail until it gets an object.
 */
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System;
using System.Linq;
using System.Web;

namespace Kingdee.DRAVEZA.MobAppSer.MCloud
{
    public class MCloudUserOPT
    {
        /// <summary>
        /// {0} takes GFunction.CloudServerAddr; the other placeholders take URL-encoded values in
        /// the order the calling method passes them.
        /// </summary>
        private const string URL_MCLOUD_LOGIN = "http://{0}/api/validatePWD?mID={1}&password={2}&machkey={3}";
        private const string URL_MCLOUD_REG = "http://{0}/api/Register?custName={1}&email={2}&password={3}&name={4}&phone={5}";
        private const String URL_MCLOUD_CHANGEPWD = "http://{0}/api/ChangePWD?mID={1}&oldPwd={2}&newPwd={3}";
        private const String URL_MCLOUD_MIDINFOR = "http://{0}/api/CustInfo?mID={1}&password={2}";
        private const String URL_MCLOUD_UPDATEMIDINFOR = "http://{0}/api/UpdateCustInfo?mID={1}&password={2}&custName={3}&email={4}&name={5}&phone={6}";

        public static bool Login(string mID, string pwd, out string err)
        {
            err = "";
            // Delegates with an empty machkey, which goes into the query as an empty value.
            return Login(mID, pwd, "", out err);
        }


        public static bool Login(string mID, string pwd, string machkey, out string err)
        {
            bool isSuccess = false;
            err = "";
            // Trimming happens before the try block, so a null mID or pwd throws to the caller
            // instead of returning false.
            mID = mID.Trim();
            pwd = pwd.Trim();
            try
            {
                string url = string.Format(URL_MCLOUD_LOGIN, GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID), HttpUtility.UrlEncode(pwd), HttpUtility.UrlEncode(machkey));
                string testStr = GFunction.GetWebString(url, 30);//完成初期的处理工作，往服务器端发起请求
                string errCode = "";
                isSuccess = CloudUtl.GetCloudResult(testStr, out errCode, out err);
                if (!isSuccess)
                {
                    // That text is the start of the JSON parse error message that CloudUtl's catch
                    // passes through. Such a reply is turned into a fixed message asking the user
                    // to check the account id or register again.
                    if (err.Contains("Unexpected character encountered"))
                    {
                        err = "当前企业号可能不是有效的KIS产品企业号，请检查或者重新[注册]后再登录!";
                    }
                    else
                    {
                        err = err ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                err = ex.Message ?? "";
            }
            return isSuccess;
        }

        public static bool RegistUser(string custName, string email, string password, string regUserName, string phone, out  string mID, out string err)
        {
            bool bSuccess = false;
            mID = "";
            err = "";
            // Truncation comes before Trim, so a 60-character name keeps its first 50 characters
            // and may then lose trailing spaces.
            if (custName.Length > 50)
            {
                custName = custName.Substring(0, 50);
            }
            string url = String.Format(URL_MCLOUD_REG, GFunction.CloudServerAddr, HttpUtility.UrlEncode(custName.Trim()), HttpUtility.UrlEncode(email.Trim()), HttpUtility.UrlEncode(password.Trim()), HttpUtility.UrlEncode(regUserName.Trim()), HttpUtility.UrlEncode(phone.Trim()));
            try
            {
                string testStr = GFunction.GetWebString(url, 30);//完成初期的处理工作，往服务器端发起请求
                MCloudResult result = new MCloudResult(testStr);
                bSuccess = result.Success();
                if (bSuccess)
                {
                    // If the reply has no data object, the indexer call throws, and the catch
                    // below reports it as a registration error.
                    mID = Convert.ToString(result.GetDataObj()["mID"]);
                }
                else
                {
                    // Error code "1001" maps to a fixed message about the company name; any other
                    // failure returns the code followed by the service text.
                    if (result.GetErrorCode() == "1001")
                    {
                        err = "企业名称已存在,请重新输入";
                    }
                    else
                    {
                        err = result.GetErrorCode() + result.GetError();
                    }
                }
                return bSuccess;
            }
            catch (Exception ex)
            {
                err = "注册出现错误:" + ex.Message;
                return false;
            }
        }
        public static bool ChangePwd(string mID, string oldPwd, string newPwd, out string err)
        {
            bool isSuccess = false;
            err = "";
            mID = mID.Trim();
            oldPwd = oldPwd.Trim();
            newPwd = newPwd.Trim();
            try
            {
                string url = string.Format(URL_MCLOUD_CHANGEPWD, GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID), HttpUtility.UrlEncode(oldPwd), HttpUtility.UrlEncode(newPwd));
                string testStr = GFunction.GetWebString(url, 30);//完成初期的处理工作，往服务器端发起请求
                isSuccess = CloudUtl.GetCloudResult(testStr, out err);
                if (!isSuccess)
                {
                    // A fixed prefix is added to the service or parse error text so the caller can
                    // tell this failure apart.
                    err = "修改密码出错：" + err;
                }
            }
            catch (Exception ex)
            {
                err = "注册出现错误:" + ex.Message;
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Calls GetEIDDetail up to repeartNum times and sleeps 2000 ms after every null result,
        /// including the last one. With the default of 3, a total failure costs three requests and
        /// 6 seconds of sleep, and err holds the last attempt's message. A repeartNum of zero or
        /// less makes no request and returns null with err empty.
        /// </summary>
        public static MIDObj GetEIDInfor(string mID, string pwd, out string err, int repeartNum = 3)
        {
            MIDObj midObj = null;
            err = "";
            for (int i = 0; i < repeartNum; i++)
            {
                midObj = GetEIDDetail(mID, pwd, out err);
                if (midObj != null)
                {
                    break;
                }
                System.Threading.Thread.Sleep(2000);
            }
            return midObj;
        }

        /// <summary>
        /// Returns null whenever it fails, with err set. MID is copied from the argument rather
        /// than from the reply, and Pwd is left unset.
        /// </summary>
        private static MIDObj GetEIDDetail(string mID, string pwd, out string err)
        {
            MIDObj midObj = null;
            err = "";
            string url = String.Format(URL_MCLOUD_MIDINFOR, GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID), HttpUtility.UrlEncode(pwd));
            try
            {
                string testStr = GFunction.GetWebString(url, 30);//完成初期的处理工作，往服务器端发起请求
                MCloudResult result = new MCloudResult(testStr);
                if (result.Success())
                {
                    var oDataInfor = result.GetDataObj();
                    
                    if (oDataInfor != null)
                    {
                        midObj = new MIDObj();
                        midObj.MID = mID;
                        midObj.CustName = (string)oDataInfor["custName"];
                        midObj.Email = (string)oDataInfor["email"];
                        midObj.ContactName = (string)oDataInfor["name"];
                        midObj.Phone = (string)oDataInfor["phone"];
                    }
                    else
                    {
                        err = "注册信息不完整，未获取到正确数据!";
                    }
                }
                else
                {
                    err = result.GetError();
                }
            }
            catch (Exception ex)
            {
                err = "获取注册信息出现错误:" + ex.Message;
            }
            return midObj;
        }

        public static bool UpdateMIDInfor(MIDObj mIDInfor, out string err)
        {
            bool isSuccess = false;
            err = "";
            // A null mIDInfor throws here, outside the try. HttpUtility.UrlEncode returns null for
            // a null field, and string.Format prints that as an empty query value.
            string url = String.Format(URL_MCLOUD_UPDATEMIDINFOR, GFunction.CloudServerAddr, HttpUtility.UrlEncode(mIDInfor.MID), HttpUtility.UrlEncode(mIDInfor.Pwd), HttpUtility.UrlEncode(mIDInfor.CustName), HttpUtility.UrlEncode(mIDInfor.Email), HttpUtility.UrlEncode(mIDInfor.ContactName), HttpUtility.UrlEncode(mIDInfor.Phone));
            try
            {
                string testStr = GFunction.GetWebString(url, 30);//完成初期的处理工作，往服务器端发起请求
                isSuccess = CloudUtl.GetCloudResult(testStr, out err);
            }
            catch (Exception ex)
            {
                err = "修改注册信息出现错误:" + ex.Message;
            }
            return isSuccess;
        }
    }
}
