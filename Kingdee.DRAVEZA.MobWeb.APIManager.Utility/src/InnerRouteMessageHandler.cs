/*
 * Answers POST requests addressed to /webapi/router by reading the body as form-style key=value
 * pairs, dispatching to a controller method named by the "method" value, and returning its JSON
 * result. SendAsync validates the path and parameters, hands the "custdata" payload to
 * InvokeControlerMethod, and deserializes the reply into ResponseJSon. Every outcome goes back
 * through ReturnInnerResponse, which wraps it in an InnerResponseJSon envelope. The request is
 * answered here and is never passed on to base.SendAsync.
 */
using System;
using System.Collections;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    public class InnerRouteMessageHandler : BaseMessageHandler
    {

        /// <summary>
        /// 生成用来表示返回结果的数据结构
        /// 由于标准JSon还不是最后的返回结果，此处需要组合一次
        /// </summary>
        protected InnerResponseJSon CreateInnerDataJSonObj(string result, string errMsg)
        {
            // The envelope's own Result is always "200" with an empty ErrMsg, so the real outcome
            // lives only inside DataJson.
            InnerResponseJSon innerResult = new InnerResponseJSon();
            innerResult.Result = "200";
            innerResult.ErrMsg = "";
            
            ResponseJSon resultObj = new ResponseJSon();
            resultObj.Result = result;
            resultObj.ErrMsg = errMsg;
            innerResult.DataJson = resultObj;
            return innerResult;
        }

        /// <summary>
        /// Success overload that places the caller's object in DataJson unchanged, with no inner
        /// Result/ErrMsg added.
        /// </summary>
        protected InnerResponseJSon CreateInnerDataJSonObj(object result)
        {
            InnerResponseJSon innerResult = new InnerResponseJSon();
            innerResult.Result = "200";
            innerResult.ErrMsg = "";

            innerResult.DataJson = result;
            return innerResult;
        }

        /// <summary>
        /// 生成返回结果的消息体
        /// </summary>
        protected Task<HttpResponseMessage> ReturnInnerResponse(HttpRequestMessage request, bool isOk, object resultObj)
        {
            // The response is built synchronously, so the TaskCompletionSource only hands back an
            // already-completed task.
            TaskCompletionSource<HttpResponseMessage> tcs = new TaskCompletionSource<HttpResponseMessage>();

            if (isOk == false)
            {
                // On failure resultObj must be a string, because it is cast to become the inner
                // ErrMsg beside inner Result "201"; any other type throws InvalidCastException.
                resultObj = CreateInnerDataJSonObj("201", (string)resultObj);
            }
            else
            {
                resultObj = CreateInnerDataJSonObj(resultObj);
            }
                
            
            // HTTP status is OK even for failures, so clients must check DataJson.Result to tell
            // success from "201".
            HttpResponseMessage response = request.CreateResponse(HttpStatusCode.OK, resultObj);
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            
            tcs.SetResult(response);
            return tcs.Task;
        }

        /// <summary>
        /// 对于包含自定义数据的请求处理
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                string absPath = request.RequestUri.AbsolutePath;

                // The leading slash yields an empty first item, e.g. "/WebApi/Router/x" splits to
                // ["", "WebApi", "Router", "x"], giving prefix "WebApi" and proname "Router",
                // which pass the case-insensitive check below.
                string[] urlItems = absPath.Split('/');
                int itemCount = urlItems.Length;

                string proname = "";
                string prefixname = "";
                if (itemCount >= 3)
                {
                    prefixname = urlItems[1];
                    proname = urlItems[2];
                }
                
                if(proname.ToLower() != "router" || prefixname.ToLower() != "webapi")
                {
                    WriteLog("访问路径不正确！");
                    return this.ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL);
                 }

                //1.获取The custom parameters content of http body
                var content = request.Content.ReadAsStringAsync();
                // Blocks the current thread until the whole body has been read, since parsing
                // needs the full string.
                content.Wait();

                //2.Get parameters items, including: service, method, custdata
                //where: inner data struction is json, the name is custdata
                string errMsg = "";
                var paramsTable = GetParamItems(content.Result, out errMsg);
                if (paramsTable == null)
                {
                    WriteLog("访问出错：" + errMsg);
                    return this.ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL);
                }

                // The Hashtable indexer returns null for a missing key, so this catches both an
                // absent and an empty "method".
                if (paramsTable["method"] == null || paramsTable["method"].ToString().Length == 0)
                {
                    WriteLog("访问的目标接口未指明：Method=''");
                    return this.ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL); 
                }

                string methodValue = paramsTable["method"].ToString();
                // Example: "p.a.b.c.d" splits into five parts; part 0 is never used and "a", "b",
                // "c", "d" are passed in order to InvokeControlerMethod.
                string[] methodNames = methodValue.Split('.');

                if (methodNames.Length != 5)
                {
                    WriteLog("访问参数的Method值不正确！");
                    return this.ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL);
                }

                if (paramsTable["custdata"] == null)
                {
                    // Unlike the other failures, this one sends its own message as the inner
                    // ErrMsg.
                    return this.ReturnInnerResponse(request, false, "请求的业务部分信息缺失！");
                }

                bool isOk = false;
                string strResult = InvokeControlerMethod(methodNames[1], methodNames[2], methodNames[3], methodNames[4],
                    paramsTable["custdata"].ToString(), null, SourceNetType.OuterOut, out isOk);

                ResponseJSon resultJSonObj = null;
                try
                {
                    // The invoked method's string must be JSON matching ResponseJSon; a parse
                    // failure becomes a generic failure response.
                    resultJSonObj = (ResponseJSon)JsonConvert.DeserializeObject(strResult, typeof(ResponseJSon));
                    
                }
                catch
                {
                    WriteLog("调用的接口返回的JSon格式序列化错误");
                    return this.ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL);
                }


                return this.ReturnInnerResponse(request, true, resultJSonObj);
            }
            catch (Exception error)
            {
                // Any unexpected exception, including from the body read or the invocation, is
                // logged with its stack trace and turned into the standard failure response.
                BaseMessageHandler.WriteLog("SendAsync 发生错误：\r\n" + error.Message + "\r\n" + error.StackTrace);

                return ReturnInnerResponse(request, false, BaseMessageHandler.REQUEST_FAIL);
            }
        }


        /// <summary>
        /// GET HTTP Param String, to Get All Param
        /// </summary>
        private Hashtable GetParamItems(string rewParams, out string errMsg)
        {

            Hashtable t = new Hashtable();
            errMsg = "";

            try
            {
                // Pairs must split into exactly two parts on '=', so "a" or "a=b=c" are silently
                // dropped, e.g. "custdata=x=y" would leave custdata missing.
                string[] paramItems = rewParams.Split('&');
                foreach (string pItem in paramItems)
                {
                    var items = pItem.Split('=');
                    if (items.Length == 2)
                    {
                        // custdata is stored still URL-encoded while other values are decoded;
                        // keys are lowercased in both cases.
                        if (items[0].ToLower() == "custdata")
                        {
                            // Hashtable.Add throws on a repeated key (compared after lowercasing),
                            // which the catch turns into a null table and an error message.
                            t.Add(items[0].ToLower(), items[1]);
                        }
                        else
                        {
                            t.Add(items[0].ToLower(), HttpUtility.UrlDecode(items[1]));
                        }
                    }
                }

            }
            catch (Exception error)
            {
                errMsg = "参数不对：" + error.Message;
                t = null;
            }
            return t;
        }
    }

}
