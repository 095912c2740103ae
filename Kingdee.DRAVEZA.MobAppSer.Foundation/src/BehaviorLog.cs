/*
 * Collects product usage data and posts it to two remote log services on background threads.
 * Funnel logs go through SendMgLog, which fills the instance's product fields and starts a thread
 * running SendMgLogAsync. That method nests the results of CreateMgLogOperationDays and
 * CreateMgLogFunctions into a Hashtable, serializes it with ToJson and reports the outcome through
 * the FinishSendLog event. Activity logs go through the static SendActiveLog, which builds a
 * URL-encoded XML form body and hands it to PostActiveData on its own thread, with no result
 * reported. The instance overload of SendActiveLog reuses the values stored by the six-argument
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Management;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.BizBaseEntity;
using System.Web;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 行为日志（活跃度日志，销售数量统计及漏斗日志）
    /// </summary>
    public class BehaviorLog
    {
        /// <summary>
		/// 发送销售统计及漏斗日志结果回调函数定义
		/// </summary>
		/// <param name="success"></param>
		/// <param name="msg"></param>
		public delegate void myDelegate(bool success, string msg);
        /// <summary>
        /// 发送销售统计及漏斗日志结果事件
        /// </summary>
        public event myDelegate FinishSendLog;

        /// <summary>
        /// 销售漏斗日志服务器接口地址
        /// </summary>
        public static string MGLOG_URL = "http://patch.logservice.example/logCustom.do";

        /// <summary>
        /// 活跃度日志服务器接口地址
        /// </summary>
        public static string ACTIVELOG_URL = "https://api.logservice.example/api/portal.do";

        //产品内部标识
        private string mProductID;
        //平台版本号
        private string mPlatVer;
        //产品序列号
        private string mProductSNO;
        //产品签名
        private string mProductSoftCode;
        //产品版本号
        private string mProductVer;

        public BehaviorLog()
        {
        }

        /// <summary>
        /// Stores the product values that the instance SendActiveLog sends; httpPrefix is not
        /// stored.
        /// </summary>
        public BehaviorLog(string httpPrefix, string productID, string platVer, string productVer, string sno, string softCode)
        {
            mProductID = productID;
            mPlatVer = platVer;
            mProductVer = productVer;
            mProductSNO = sno;
            mProductSoftCode = softCode;
        }

        #region ToJson
        /// <summary>
        /// 把对象序列化为JSON字符串
        /// </summary>
        /// <param name="obj">任意对象,可传入匿名类型</param>
        /// <returns>序列化后的json字符串</returns>
        private string ToJson(object obj)
        {
            // JavaScriptSerializer writes a Hashtable as a JSON object and a List as a JSON array,
            // so the nested tables become nested objects and arrays.
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsSerializer.Serialize(obj);
        }
        #endregion ToJson

        #region UpSendMgLogHtml
        /// <summary>
        /// 异步发送
        /// </summary>
        /// <param name="keyValuelist"></param>
        private void SendMgLogAsync(object keyValuelist)
        {
            // Runs on the worker thread started by SendMgLog. Every failure, including exceptions,
            // is reported through FinishSendLog instead of being thrown, and nothing is raised if
            // no handler is attached.
            try
            {
                // Form body with a fresh GUID for each send; {0} is filled below with the encoded
                // JSON.
                string data = "guid=" + Guid.NewGuid() + "&text={0}";
                System.Collections.Hashtable o = new System.Collections.Hashtable();
                // The product version sent here comes from the platform's product info at send
                // time, not from mProductVer.
                ProductInfo pi = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.PlatformExtend.GetProductInfo();
                string productVer = pi.VersionNo;
                o.Add("FProductVer", productVer); //产品版本号
                o.Add("FVersioninfo", mPlatVer);  //平台版本号
                o.Add("FAccountName", ""); //账套名称

                o.Add("FProductRegNO", mProductSNO);  //产品序列号
                o.Add("FProductID", mProductID);//产品标识
                // The payload nests as {FProductVer, ..., FOperationDays:[{FOperationDay,
                // FFunctions:[{FFunctionKey, FFunctionValue, ...}, ...]}]}.
                o.Add("FOperationDays", CreateMgLogOperationDays(keyValuelist));//销售就绪统计数组

                ///使用Servlet发送信息，提高性能
                string strjson = ToJson(o);
                // URL-encoding stops characters in the JSON, such as & and =, from splitting the
                // form field.
                strjson = HttpUtility.UrlEncode(strjson, Encoding.UTF8);
                data = string.Format(data, strjson);

                string returnVal = "";
                
                // If PostData returns false, returnVal holds whatever PostData put there and is
                // passed on as the failure message.
                if (GFunction.PostData(MGLOG_URL, data, Encoding.UTF8, out returnVal))
                {
                    if (returnVal != "")
                    {
                        // The reply is '#'-separated, and a second field of "1" means success. For
                        // example, "x#1" raises FinishSendLog(true, ""), while "x#0#bad key"
                        // reports failure with "bad key". Any other reply is reported whole.
                        string[] rs = returnVal.Split('#');
                        if (rs[1] == "1" && FinishSendLog != null)
                        {
                            FinishSendLog(true, "");
                            return;
                        }
                        else if (rs.Length == 3)
                        {
                            returnVal = rs[2];
                        }
                    }
                    else
                    {
                        // An empty reply is turned into a readable failure message.
                        returnVal = "服务器返回空";
                    }
                }

                if (FinishSendLog != null)
                {
                    this.FinishSendLog(false, returnVal);
                }
            }
            catch (Exception ex)
            {
                if (FinishSendLog != null)
                {
                    this.FinishSendLog(false, ex.Message);
                }
            }
        }
        #endregion
       
        #region CreateMgLogOperationDays
        /// <summary>
        /// 创建数据操作日志
        /// </summary>
        /// <param name="keyValueList"></param>
        /// <returns></returns>
        private List<System.Collections.Hashtable> CreateMgLogOperationDays(object keyValueList)
        {
            // Always holds a single entry, stamped with the current local time in the server's
            // culture format.
            List<System.Collections.Hashtable> l = new List<System.Collections.Hashtable>();
            System.Collections.Hashtable day = new System.Collections.Hashtable();
            day.Add("FOperationDay", System.DateTime.Now.ToString()); //该日志产生的时间
            day.Add("FFunctions", CreateMgLogFunctions(keyValueList));//产品统计功能统计数组
            l.Add(day);
            return l;
        }
        #endregion

        #region CreateMgLogFunctions
        /// <summary>
        /// 创建产品统计功能统计数组
        /// </summary>
        /// <param name="keyValueList"></param>
        /// <returns></returns>
        private List<System.Collections.Hashtable> CreateMgLogFunctions(object keyValueList)
        {
            List<System.Collections.Hashtable> l = new List<System.Collections.Hashtable>();
            // The list is enumerated dynamically, so each item only needs Key and Value members,
            // as a Hashtable's DictionaryEntry or a Dictionary's KeyValuePair provide. Items
            // without them throw at run time, and SendMgLogAsync catches and reports the error.
            foreach (var kv in (dynamic)keyValueList)
            {
                string key = kv.Key.ToString();
                // Items with an empty key are skipped; for example, {"": "1", "Sale": "3"} yields
                // one entry, for "Sale".
                if (key != "")
                {
                    System.Collections.Hashtable fun = new System.Collections.Hashtable();
                    fun.Add("FFunctionKey", key); //独立性产品标识

                    fun.Add("FFunctionValue", kv.Value.ToString());//附加信息（按标整存储，多个值用@隔开，数值不限大小个数）

                    // Every entry carries the same product signature, taken in SendMgLog.
                    fun.Add("FAdditionalInfo", mProductSoftCode);//附加信息（产品签名）
                    fun.Add("FAccountUser", "");//管理员手机
                    l.Add(fun);
                }
            }
            return l;
        }
        #endregion

        #region SendMgLog
        /// <summary>
        /// 发送销售漏斗日志
        /// </summary>
        /// <param name="productID">产品标识</param>
        /// <param name="platVer">平台版本号</param>
        /// <param name="keyValueList">日志信息集合,每一项都是key:value结构</param>
        public void SendMgLog(string productID, string platVer, object keyValueList)
        {
            // The worker thread reads these fields, so they are set before it starts. The serial
            // number and signature fall back to empty when no product info is available.
            mProductID = productID;
            mPlatVer = platVer;

            ProductInfo pi = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.PlatformExtend.GetProductInfo();
            mProductSNO = "";
            mProductSoftCode = "";
            if (pi != null)
            {
                mProductSNO = pi.SerialNo;
                mProductSoftCode = pi.SoftCode;
            }
            // The send runs on a new thread, so this method returns at once. The result arrives
            // later through FinishSendLog, raised on that worker thread.
            System.Threading.ParameterizedThreadStart ts = new System.Threading.ParameterizedThreadStart(SendMgLogAsync);
            System.Threading.Thread th = new System.Threading.Thread(ts);
            th.Start(keyValueList);
        }
        #endregion SendMgLog

        #region SendMgLog(传递一个键一个值)
        /// <summary>
        /// 发送销售漏斗日志
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="platVer"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SendMgLog(string productID, string platVer, string key, string value)
        {
            // Wraps one pair in a Hashtable so it goes through the collection overload. A null key
            // makes Hashtable.Add throw here, on the caller's thread.
            System.Collections.Hashtable o = new System.Collections.Hashtable();
            o.Add(key, value);
            this.SendMgLog(productID, platVer, o);
        }
        #endregion SendMgLog(传递一个键一个值)

        #region SendActiveLog
        /// <summary>
        /// 发送活跃度日志
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="productVer"></param>
        /// <param name="sno"></param>
        /// <param name="softCode"></param>
        /// <param name="ver"></param>
        /// <param name="EID"></param>
        /// <param name="EName"></param>
        public static void SendActiveLog(string productID,string productVer,string sno,string softCode,string ver,string EID,string EName,int authType = -1)
        {
            try
            {
                // A negative authType (the default) asks the platform for the current auth type.
                // Any other value is cast directly, and its number is sent as aSubVersion.
                AuthType at = authType < 0 ? Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.PlatformExtend.GetProductAuthType() : (AuthType)authType;
                System.Collections.Hashtable h = new System.Collections.Hashtable();
                h["gAppCode"] = "S1S009S005"; //平台标识
                h["gMainVersion"] = ver; //平台大版本号
                h["gSubVersion"] = "0.0"; //平台小版本号
                h["aAppCode"] = productID; //产品标识
                h["aMainVersion"] = productVer; //产品大版本号（比如1.0）
                h["aSubVersion"] = ((int)at).ToString(); //产品版本类型
                h["serialNumber"] = sno; //序列号
                h["signature"] = softCode; //签名
                h["from"] = EID; //账套ID
                h["os"] = GFunction.GetWindowsVersion(); //Windows 系统版本
                h["ieversion"] = GFunction.GetIEVersion(); //IE 浏览器版本
                h["dbversion"] = EName; //数据库版本

                //构建XMl内容
                StringBuilder strXML = new StringBuilder();
                strXML.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                strXML.Append("<clientInfo>");
                // Each table entry becomes one element named after its key, e.g. <from>EID</from>.
                // Element order follows Hashtable enumeration, not insertion order. A null value
                // throws here, and the catch below logs the error.
                foreach (System.Collections.DictionaryEntry de in h)
                {
                    strXML.Append("<" + de.Key.ToString() + ">" + de.Value.ToString() + "</" + de.Key.ToString() + ">");
                }
                strXML.Append("</clientInfo>");

                // The whole XML document is URL-encoded so it travels as a single form field.
                string data = HttpUtility.UrlEncode(strXML.ToString(), Encoding.UTF8);

                // updateNumber carries a new GUID inside literal braces on every call.
                data = "action=client.login&clientInfo=" + data + "&updateNumber={" + Guid.NewGuid() + "}";

                // Posting happens on a new thread, so only errors raised while building the body
                // reach the catch below.
                System.Threading.ParameterizedThreadStart ts = new System.Threading.ParameterizedThreadStart(PostActiveData);
                System.Threading.Thread th = new System.Threading.Thread(ts);
                th.Start(data);
            }
            catch (Exception ex)
            {
                var error = "发送活跃度日志异常：" + ex.Message;
                Kingdee.DRAVEZA.MobWeb.Utility.FileOperatorDAL.WriteManageLog(error);
            }
        }

        /// <summary>
        /// 发送活跃度日志(使用构造时的产品信息)
        /// </summary>
        public void SendActiveLog(string EID, string EName, int authType)
        {
            // Uses the fields set by the six-argument constructor or by an earlier SendMgLog call,
            // with mPlatVer as the platform version.
            SendActiveLog(mProductID, mProductVer, mProductSNO, mProductSoftCode, mPlatVer, EID, EName, authType);
        }

        private static void PostActiveData(object obj)
        {
            string url = ACTIVELOG_URL;
            string returnval = ""; //需要返回的值
            // The reply is discarded, so nothing reports whether the activity log arrived.
            GFunction.PostData(url, obj.ToString(), Encoding.UTF8, out returnval);
        }
        #endregion SendActiveLog
    }
}
