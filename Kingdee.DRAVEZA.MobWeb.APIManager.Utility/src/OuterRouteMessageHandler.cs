/*
 * Handles requests on the per-app routes added by WebAPIStart.AddRoute. The URL path names the
 * app, route, type and method. A method of "get" calls the proxy's InvokeGet directly; any other
 * method reads a JSON body holding BizData and AuthData, checks its security, and passes BizData
 * to the app's proxy through InvokeControlerMethod. Errors come back inside a ResponseJSon body
 * with code 403 or 201, while the HTTP status stays 200.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using System.Web;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// 外置路由消息处理器，即生成固定API形式接口应用的处理方法（如生成：http://localhost/kdservice/webapi/exchangerate/rate/getrate）
    /// </summary>
    public class OuterRouteMessageHandler : BaseMessageHandler
    {
        public OuterRouteMessageHandler(GetSysSerInfoHanlder getSysSerInfo)
            : base(getSysSerInfo)
        {

        }

        /// <summary>
        /// 远程请求时获取接口请求信息（默认Post）
        /// </summary>
        /// <param name="requestMsg"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMsg, CancellationToken cancellationToken)
        {
            try
            {
                // AbsolutePath keeps the leading '/', which InitiaBaseData counts as the empty
                // first segment.
                string[] fPaths = requestMsg.RequestUri.AbsolutePath.Split('/');

                string methodName = string.Empty, appCode = string.Empty, routeName = string.Empty,typeName = string.Empty;
                if (!InitiaBaseData(fPaths, out appCode,out routeName, out typeName, out methodName))
                {
                    return ReturnResponse(requestMsg, "请求访问路由路径不对！", false, "403");
                }

                // The "get" shortcut skips body parsing and CheckSecurity, and the ResponseJSon
                // from InvokeGetMethod is sent as it is.
                if (methodName.ToLower() == GET_KEY)
                {
                    return ReturnResponse(requestMsg, InvokeGetMethod(appCode,routeName, typeName), true);                   
                }

                //post模式的数据获取 
                Task<string> task = requestMsg.Content.ReadAsStringAsync();
                // The body is read by blocking on the task, since this SendAsync returns
                // ready-made tasks instead of awaiting.
                task.Wait();
                RequestJSon requestJSon = null;
                string errMsg = "";
                // A body that does not parse after URL-decoding yields null and a message that
                // contains the decoded body and the stack trace; that message is both logged and
                // sent to the client with code 403.
                if ((requestJSon = ParseRequestContent(task.Result,out errMsg)) == null)
                {
                    WriteLog(errMsg);
                    return ReturnResponse(requestMsg, errMsg, false, "403");                   
                }

                if (requestJSon.BizData == null || requestJSon.AuthData == null)
                {
                    WriteLog("请求的JSon信息缺失！");
                    return ReturnResponse(requestMsg, "请求的JSon信息缺失:BizData或AuthData！", false, "403");
                }

                //将验权部分内容转换成AuthJSon对象
                AuthJSon authJSon = null;
                if ((authJSon = ParseAuthContent(requestJSon.AuthData)) == null)
                {
                    WriteLog("请求的验权部分转换JSon错误！");
                    return ReturnResponse(requestMsg, "请求的验权部分转换JSon错误！", false, "403"); 
                }
                // isSSHAccess is passed as true, so callers that are not the login app, not
                // loopback and not this server itself are refused unless checksecurity is "0".
                if (!CheckSecurity(requestMsg,authJSon,true,appCode, out errMsg))
                {
                    WriteLog("OuterRoute 安全验证失败！"+errMsg);
                    return ReturnResponse(requestMsg, errMsg, false, "403"); 
                }

                bool isEncrypt = false;
                string encryptKey = string.Empty;
                string contentStr = InvokeControlerMethod(appCode, routeName, methodName, typeName, requestJSon.BizData.ToString(), authJSon, SourceNetType.OuterRoute, out isEncrypt, out encryptKey);
                // An encrypted reply is sent as the raw string returned by the proxy, without
                // parsing it as JSON.
                if (isEncrypt)
                {                   
                    return ReturnResponse(requestMsg, contentStr, true);
                }

                try
                {
                    // A plain reply must deserialize into ResponseJSon; anything else is logged
                    // and replaced by the generic 201 failure.
                    ResponseJSon resJSon = (ResponseJSon)JsonConvert.DeserializeObject(contentStr, typeof(ResponseJSon));
                    return ReturnResponse(requestMsg, resJSon, true);
                }
                catch
                {
                    WriteLog("返回值JSon序列化失败：\r\n" + contentStr.ToString());
                    return ReturnResponse(requestMsg, REQUEST_FAIL);
                }
            }
            catch (Exception ex)
            {
                WriteLog("SendAsync 发生错误：\r\n" + ex.Message + "\r\n" + ex.StackTrace);            
                return ReturnResponse(requestMsg, REQUEST_FAIL);
            }  
        }

        /// <summary>
        /// 转换远程请求文本为JSon对象
        /// </summary>
        /// <param name="requestJSonStr"></param>
        /// <returns></returns>
        private RequestJSon ParseRequestContent(string requestJSonStr,out string outMsg)
        {
            outMsg = "";
            //post模式的数据获取 
            try
            {
                // The whole body is URL-decoded before it is parsed as JSON.
                return (RequestJSon)JsonConvert.DeserializeObject(HttpUtility.UrlDecode(requestJSonStr), typeof(RequestJSon));
            }
            catch (Exception e)
            {
                string errMsg = string.Empty;
                if (!string.IsNullOrEmpty(requestJSonStr))
                {
                    errMsg = HttpUtility.UrlDecode(requestJSonStr);
                }
                outMsg = "ParseRequestContent:" + errMsg + "\r\n请求参数转换成JSON对象异常...\r\nMessage:" + e.Message + "\r\nStackTrace:" + e.StackTrace;
                return null;//参数解析异常直接返回结果
            }
        }

        /// <summary>
        /// 转换验权Json对象
        /// </summary>
        /// <param name="tempObject"></param>
        /// <returns></returns>
        private AuthJSon ParseAuthContent(object tempObject)
        {
            try
            {
                // Only a JObject is accepted. Any other AuthData value, a string for example,
                // returns null without logging here, and the caller logs and reports the
                // conversion error.
                JObject jObj  = tempObject as JObject;
                if (jObj == null)
                {
                    return null;
                }
                return jObj.ToObject<AuthJSon>();
            }
            catch (Exception e)
            {
                FileOperatorDAL.WriteManageLog("ParseAuthContent:" + HttpUtility.UrlDecode(tempObject.ToString()) + "\r\nMessage:" + e.Message + "\r\nStackTrace:" + e.StackTrace);
                return null;//参数解析异常直接返回结果
            }
        }
    }

}
