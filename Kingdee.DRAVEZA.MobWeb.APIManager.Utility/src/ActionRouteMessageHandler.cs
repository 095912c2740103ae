/*
 * Routes a posted form-encoded request to a method of a loaded application. The body is read
 * synchronously and split into lowercased key/value pairs, and the method value is broken on '.'
 * so the base class can resolve app code, type, action and HTTP type. Requests whose HTTP type
 * matches GET_KEY are answered at once. Every other request is built into an AuthJSon and checked
 * by CheckSecurity, and it must carry custdata, which is handed raw to InvokeControlerMethod; the
 * reply is passed through unchanged or parsed as a ResponseJSon and wrapped.
 */
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Net.Http;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// 动作的资源路由处理管理
    /// </summary>
    public class ActionRouteMessageHandler : BaseMessageHandler
    {
        public ActionRouteMessageHandler(GetSysSerInfoHanlder getSysSerInfo)
            : base(getSysSerInfo)
        {

        }

        /// <summary>
        /// 重写NetMsg消息处理器的处理器发送异步請求的响应消息映射方法
        /// 说明：处理请求资源Action（方法调用，及数据层业务）
        /// </summary>
        /// <param name="requestMsg">请求消息</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMsg, CancellationToken cancellationToken)
        {
            try
            {
                //1.反序列化，转发数据请求
                Task<string> task = requestMsg.Content.ReadAsStringAsync();
                // Blocks until the body string is available, so the rest of the method runs
                // synchronously and returns already-built response tasks; a read failure surfaces
                // as an exception caught by the outer handler.
                task.Wait();
               
                #region 未登陆已登陆，请求参数及头参数处理

                Dictionary<string, string> paramItemDic = new Dictionary<string, string>();
                // Keys come back lowercased and only the first occurrence of a key counts; after a
                // parse error the dictionary is empty, which then fails the method check below.
                paramItemDic=GetParamItems(task.Result);
                if (!paramItemDic.ContainsKey(METHOD_KEY))
                {
                    return ReturnInnerResponse(requestMsg, "缺少method参数！", false);
                }
                // For example a method value of "A.B.C" yields three segments; InitiaBaseData
                // fills app code, type, action and HTTP type from them, and a false return ends
                // the request with REQUEST_FAIL.
                string[] arrMethods = paramItemDic[METHOD_KEY].Split('.');
                string httpType = string.Empty;
                string appCode = string.Empty;
                string typeName = string.Empty;
                string actionName= string.Empty;
                if(!InitiaBaseData(arrMethods, out  appCode, out typeName, out actionName, out httpType))
                {
                    return ReturnInnerResponse(requestMsg, REQUEST_FAIL, false);
                }
                //未登录处理
                if (httpType.ToLower() == GET_KEY)
                {
                    // This branch answers before any AuthJSon is built, so it needs neither
                    // signing fields nor custdata.
                    return ReturnInnerResponse(requestMsg, InvokeGetMethod(appCode, typeName, actionName), true);
                    
                }
                //检查是否具有访问权限
                AuthJSon authJson = InitiaAuthJson(paramItemDic);
                string ___errMsg = "";
                // A failed check is logged and answered with the checker's message and the "403"
                // code argument; nothing is invoked.
                if (!CheckSecurity(requestMsg, authJson, false, appCode, out ___errMsg))
                {
                    WriteLog("ActionRoute 安全验证失败！" + ___errMsg);
                    return ReturnInnerResponse(requestMsg, ___errMsg,false,"403");
                }
                // custdata is only required once security has passed, so a request that lacks it
                // and also fails security gets the security error.
                if (!paramItemDic.ContainsKey(CUSTDATA_KEY))
                {
                    return ReturnInnerResponse(requestMsg, "缺少custdata参数！", false);
                }
                //已登录微服务处理
                bool isStatus = false;
                string tipMsg = string.Empty;
                string reJSon = InvokeControlerMethod(appCode, typeName, httpType,
                    actionName, paramItemDic[CUSTDATA_KEY], authJson, SourceNetType.NetClient,
                    out isStatus, out tipMsg);
                // When isStatus is set, reJSon goes back untouched through ReturnResponse;
                // otherwise it must parse as a ResponseJSon to be wrapped by ReturnInnerResponse.
                if (isStatus)
                {
                    return ReturnResponse(requestMsg, reJSon);
                }
                try
                {
                    ResponseJSon resJson = (ResponseJSon)JsonConvert.DeserializeObject(reJSon, typeof(ResponseJSon));
                    return ReturnInnerResponse(requestMsg, resJson, true);
                }
                catch
                {
                    WriteLog("调用的接口返回的JSon格式序列化错误:" + reJSon);
                    // A reply that does not parse is logged and echoed back inside the error text
                    // with the "403" code argument.
                    return ReturnInnerResponse(requestMsg, "请求接口返回的业务数据Json格式序列化出错：" + reJSon, false,"403");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including failures of the blocking body
                // read, and answers with the generic REQUEST_FAIL text.
                WriteLog("SendAsync 发生错误：\r\nMessage:" + ex.Message
                    + "\r\nSource:" + ex.Source + "\r\nStackTrace:" + ex.StackTrace);
                return ReturnInnerResponse(requestMsg, REQUEST_FAIL, false);
            }
        }

        /// <summary>
        /// 初始化授权认证的Json对象
        /// </summary>
        /// <param name="paramItemDic"></param>
        /// <returns></returns>
        private AuthJSon InitiaAuthJson(Dictionary<string, string> paramItemDic)
        {
            // Each absent parameter becomes an empty string rather than null, so every AuthJSon
            // field is set before CheckSecurity sees it.
            AuthJSon authJson = new AuthJSon()
            {
                OpenID = paramItemDic.ContainsKey("openid") ? paramItemDic["openid"] : "",
                IsEncrypt = paramItemDic.ContainsKey("isencrypt") ? paramItemDic["isencrypt"] : "",
                EID= paramItemDic.ContainsKey("eid") ? paramItemDic["eid"] : "",
                Nonce = paramItemDic.ContainsKey("nonce") ? paramItemDic["nonce"] : "",
                Timestamp = paramItemDic.ContainsKey("timestamp") ? paramItemDic["timestamp"] : "",
                Sign = paramItemDic.ContainsKey("sign") ? paramItemDic["sign"] : "",
                State = paramItemDic.ContainsKey("state") ? paramItemDic["state"] : "",
                Token = paramItemDic.ContainsKey("token") ? paramItemDic["token"] : "",
                Method= paramItemDic.ContainsKey(METHOD_KEY) ? paramItemDic[METHOD_KEY] : ""
            };

            return authJson;
           
        }
        /// <summary>
        /// 将字符串参数转换为参数字典
        /// </summary>
        /// <param name="rewParams"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetParamItems(string rewParams)
        {
            Dictionary<string, string> paramItemsDic = new Dictionary<string, string>();
            try
            {
                string[] arrParams = rewParams.Split('&');
                string key = string.Empty;
                string val = string.Empty;
                foreach (string item in arrParams)
                {
                    int tempIndex = item.IndexOf("=");
                    // Skips items without '=' and items starting with '=', such as "flag" or "=x";
                    // only the first '=' splits, so "a=b=c" gives key "a" and value "b=c".
                    if (tempIndex <= 0) continue;
                    key = item.Substring(0, tempIndex).ToLower();
                    val = item.Substring(tempIndex + 1, item.Length - tempIndex - 1);
                    // Duplicate keys keep their first value; custdata is stored exactly as sent,
                    // while other values are URL-decoded, so "openid=a%2Bb" yields "a+b".
                    if (!paramItemsDic.ContainsKey(key))
                    {
                        //custdata的值，不进行UrlDecode的编码化
                        paramItemsDic.Add(key, key == CUSTDATA_KEY ? val : HttpUtility.UrlDecode(val));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("参数异常：" + ex.Message);
                // Clearing drops any pairs added before the failure, so the caller never gets a
                // half-parsed set.
                paramItemsDic.Clear();
            }
            return paramItemsDic;
        }
    }
}
