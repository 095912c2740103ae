/*
 * Serves the authorization route. It takes the first tempkey value out of a form-encoded body and
 * forwards it as JSON to the GetAuthorizeInfo action of the authorizecontroller type inside the
 * application loaded under the appauth route. The reply from ProxyObject.InvokeMethod is parsed as
 * a ResponseJSon and wrapped. A missing key, a missing proxy, an unparsable reply or any exception
 * yields an error response instead.
 */
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Net.Http;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// 授权登陆的资源路由处理管理
    /// </summary>
    public class AuthRouteMessageHandler : BaseMessageHandler
    {
        public AuthRouteMessageHandler() : base()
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
                //读取参数
                Task<string> task = requestMsg.Content.ReadAsStringAsync();
                task.Wait();
                string errMsg = "";
                // An empty result, from an absent or empty tempkey or a parse error, ends the
                // request with the "403" code argument.
                string tempKey = GetTempKey(task.Result, out errMsg);
                if(string.IsNullOrEmpty(tempKey))
                {
                    return ReturnInnerResponse(requestMsg, "请求参数不合法！", false, "403");
                }
                // Builds the JSON text by concatenation, so a tempkey of "abc" becomes
                // {"TempKey":"abc"}; the value is inserted as sent, not URL-decoded.
                BusinessJSon bJson = new BusinessJSon()
                {
                    Data = "{\"TempKey\":\"" + tempKey + "\"}"
                };
                //获取可配置程序集中的业务(授权)
                ProxyObject proxObj = ReomoteLoader.GetProxyObjectByRouteName("App004918", "appauth");
                if (proxObj == null)
                {
                    // With no proxy for the route, the caller gets GetTipMsgByAppUnStart's text
                    // for the same app code.
                    return ReturnInnerResponse(requestMsg, GetTipMsgByAppUnStart("App004918"), false);
                }
                // TypeName is lowercase because ProxyObject registers controller types under
                // lowercased names and looks them up case-sensitively; the call below passes
                // isEncrypt false with an empty key, so the reply comes back as plain JSON.
                InvokeAPIParam invokeParam = new InvokeAPIParam()
                {
                    ActionName = "GetAuthorizeInfo",
                    AuJSon = null,
                    BusinessJSonStr = JsonConvert.SerializeObject(bJson),
                    SrcNetType = SourceNetType.NetWeb,
                    TypeName = "authorizecontroller"
                };
                //返回结果
                string reResult = proxObj.InvokeMethod(invokeParam, false, "");
                try
                {
                    // In debug mode both the request payload and the raw reply are written to the
                    // execution log before parsing, so a reply that fails to parse is still
                    // recorded there.
                    if (proxObj.IsDebug)
                    {
                        FileOperatorDAL.WriteExecuteLog("\r\n/****请求【GetAuthorizeInfo】****/\r\n内容：\r\n" + JsonConvert.SerializeObject(bJson));
                        FileOperatorDAL.WriteExecuteLog("\r\n/****执行【GetAuthorizeInfo】****/\r\n返回内容：\r\n" + reResult);
                    }
                    ResponseJSon resJson = (ResponseJSon)JsonConvert.DeserializeObject(reResult, typeof(ResponseJSon));
                    return ReturnInnerResponse(requestMsg, resJson, true);
                }
                catch
                {
                    WriteLog("获取Tempkey时，调用的接口返回的JSon格式序列化错误:" + reResult);
                    return ReturnInnerResponse(requestMsg, "请求接口返回的业务数据Json格式序列化出错：" + reResult, false, "403");
                }
            }
            catch (Exception ex)
            {
                WriteLog("获取Tempkey时SendAsync 发生错误：\r\nMessage:" + ex.Message
                    + "\r\nSource:" + ex.Source + "\r\nStackTrace:" + ex.StackTrace);
                return ReturnInnerResponse(requestMsg, REQUEST_FAIL, false);
            }
        }
        /// <summary>
        /// 获取tempkey值
        /// </summary>
        /// <param name="rewParams"></param>
        private string GetTempKey(string rewParams,out string errMsg)
        {
            string tempKey = string.Empty;
            errMsg = "";
            try
            {
                string[] arrParams = rewParams.Split('&');
                int tempIndex=0;
                foreach (string item in arrParams)
                {
                    tempIndex = item.IndexOf("=");
                    // Matches the key case-insensitively and stops at the first hit, so
                    // "a=1&TempKey=x&tempkey=y" returns "x"; items without '=' or starting with
                    // '=' are skipped.
                    if (tempIndex > 0)
                    {
                        if (item.Substring(0, tempIndex).ToLower() == "tempkey")
                        {
                            tempKey = item.Substring(tempIndex + 1, item.Length - tempIndex - 1);
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The empty key is returned along with the message in errMsg.
                errMsg = "参数有误："+ex.Message;
            }
            return tempKey;
        }
    }
}
