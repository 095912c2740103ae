/*
 * Shared base for the Web API route handlers. It splits a request path into app, route, type and
 * method parts, checks where a request comes from along with its timestamp and signature, decrypts
 * the business payload, and calls the ProxyObject that ReomoteLoader registered for that app and
 * route. OuterRouteMessageHandler, for example, calls InitiaBaseData, then CheckSecurity, then
 * InvokeControlerMethod or InvokeGetMethod, and finishes with ReturnResponse. Every reply goes
 * through DoTask, which sends HTTP 200 with a CORS header whatever the outcome, so success or
 * failure is carried only by the Result code inside the JSON body. The daily DES key cache and the
 * system-info delegate are per-instance state.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.ServiceModel.Channels;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// 基础请求处理实现
    /// </summary>
    public class BaseMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Generic failure text sent with result code 201 when an exception or an unreadable reply
        /// ends a request; the exception detail goes only to the manage log.
        /// </summary>
        protected const string REQUEST_FAIL = "请求失败，处理请求出现问题！";

        /// <summary>
        /// 请求的应用未添加或未启用的提示
        /// </summary>
        protected const string REQUEST_APPFAIL = "请求的应用服务{0}未添加或未启动！";

        /// <summary>
        /// 自定义数据，是否请求服务器登录
        /// </summary>
        protected const string CUSTDATA_KEY = "custdata";

        /// <summary>
        /// 方法参数的Key名称
        /// </summary>
        protected const string METHOD_KEY = "method";

        /// <summary>
        /// 固定Get请求处理模式
        /// </summary>
        protected const string GET_KEY = "get";

        /// <summary>
        /// Delegate that returns the server's system settings. CheckSecurity reads the keys
        /// checksecurity, pcname, localip, eid, currdate, setseconds and signkey from it, so it has
        /// to be supplied through the constructor that takes it.
        /// </summary>
        private GetSysSerInfoHanlder m_getSysSerInfo;

        /// <summary>
        /// 日期加密密钥字典（同一天同一密钥）
        /// </summary>
        private Dictionary<string, string> m_DESKeyDic = null;

        public BaseMessageHandler(GetSysSerInfoHanlder getSysSerInfo)
	    {
            m_getSysSerInfo = getSysSerInfo;
	    }

        /// <summary>
        /// Leaves m_getSysSerInfo null. CheckSecurity can then succeed only through the checks that
        /// run before the delegate is invoked; otherwise it ends in its catch with errMsg set.
        /// </summary>
        public BaseMessageHandler()
        {
        }

        /// <summary>
        /// 生成返回的数据对象
        /// </summary>
        /// <param name="resultObj"></param>
        /// <returns></returns>
        protected Task<HttpResponseMessage> ReturnResponse(HttpRequestMessage httpRequestMsg, object resultObj, bool isOk = false, string resultCode = "201")
        {
            // On failure resultObj must be the error text, because it is cast to string, and it is
            // wrapped as {Result: resultCode, ErrMsg: text}; on success it is sent as given.
            if (!isOk)
            {
                resultObj = CreateDataJSonObj(resultCode, (string)resultObj);
            }

            return DoTask(httpRequestMsg,resultObj);     
        }

        /// <summary>
        /// Builds an inner envelope that itself reports success (Result "200") and carries the real
        /// outcome as a ResponseJSon in DataJson, so callers must read DataJson.Result to see a
        /// failure.
        /// </summary>
        protected InnerResponseJSon CreateInnerDataJSonObj(string result, string errMsg)
        {
            ResponseJSon jsonObj = new ResponseJSon { Result = result, ErrMsg = errMsg };
      
            
            return new InnerResponseJSon() { Result = "200", ErrMsg = "" , DataJson = jsonObj };
          
        }

        /// <summary>
        /// Success envelope: the caller's result object becomes DataJson unchanged.
        /// </summary>
        protected InnerResponseJSon CreateInnerDataJSonObj(object result)
        {


            return new InnerResponseJSon() { Result = "200", ErrMsg = "", DataJson = result };

        }


        /// <summary>
        /// 生成返回的数据对象
        /// </summary>
        /// <param name="resultObj"></param>
        /// <returns></returns>
        protected Task<HttpResponseMessage> ReturnInnerResponse(HttpRequestMessage httpRequestMsg, object resultObj,bool isOk = false, string resultCode = "201")
        {
            // Example: ReturnInnerResponse(req, "denied") sends {Result:"200", ErrMsg:"",
            // DataJson:{Result:"201", ErrMsg:"denied"}}.
            if (!isOk)
            {
                resultObj = CreateInnerDataJSonObj(resultCode, (string)resultObj);
            }
            else
            {
                resultObj = CreateInnerDataJSonObj(resultObj);
            }

            return DoTask(httpRequestMsg, resultObj);
        }

        /// <summary>
        /// Wraps an already built response in a completed task, because DelegatingHandler.SendAsync
        /// must return a Task and nothing here is awaited.
        /// </summary>
        private Task<HttpResponseMessage> DoTask(HttpRequestMessage httpRequestMsg, object resultObj)
        {
            var tcs = new TaskCompletionSource<HttpResponseMessage>();
            // The status is 200 whatever the outcome; CreateResponse serializes resultObj with a
            // formatter chosen by content negotiation on the request.
            HttpResponseMessage response = httpRequestMsg.CreateResponse(HttpStatusCode.OK, resultObj);
            // Lets cross-origin callers read every reply, error replies included.
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            tcs.SetResult(response);
            return tcs.Task;
        }

        protected ResponseJSon CreateDataJSonObj(string resultCode,string errMsg)
        {
            ResponseJSon jsonObj = new ResponseJSon { Result = resultCode, ErrMsg = errMsg };
            return jsonObj;
        }

        /// <summary>
        /// String form of CreateDataJSonObj, used where the result travels as text, as with the
        /// proxy call results in InvokeControlerMethod.
        /// </summary>
        protected string CreateDataJSonStr(string resultCode, string errMsg)
        {
            ResponseJSon jsonObj = new ResponseJSon { Result = resultCode, ErrMsg = errMsg };
            return  JsonConvert.SerializeObject(jsonObj);
        }


        /// <summary>
        /// 数据是否加密
        /// </summary>
        /// <param name="authJSon"></param>
        /// <param name="isEncrypt"></param>
        /// <param name="encryptKey"></param>
        /// <returns></returns>
        private bool IsDataEncrypt(AuthJSon authJSon, out bool isEncrypt, out string encryptKey)
        {
            isEncrypt = false;
            encryptKey = string.Empty;
            // Encryption applies only when IsEncrypt is "y" in either case and EID is non-empty; a
            // null IsEncrypt or EID throws here, and InvokeControlerMethod's catch handles it.
            if (authJSon.IsEncrypt.ToLower() == "y" && authJSon.EID.Length > 0)
            {
                isEncrypt = true;
                encryptKey = GetDecryptDESKey(authJSon.EID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 初始化数据，返回处理方法的Api部分
        /// </summary>
        /// <param name="assPaths"></param>
        /// <param name="appCode"></param>
        /// <param name="typeName"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        protected bool InitiaBaseData(string[] assPaths, out string appCode, out string routeName,out string typeName, out string methodName)
        {
            appCode = string.Empty;
            routeName = string.Empty;
            typeName = string.Empty;
            methodName = string.Empty;
            // The path is split on '/', and the leading slash gives an empty first element, so
            // "/app01/rate/exchange/getrate" splits into five parts: "", app01, rate, exchange,
            // getrate. Any other count is rejected.
            if (assPaths.Length != 5)
            {
               WriteLog("访问路径格式不正确！");
               return false;
            }
            appCode = assPaths[1];
            routeName = assPaths[2];
            // Only the type name is lower-cased here; the app code and route name are lower-cased
            // later inside ReomoteLoader's key lookup, and the method name keeps its case.
            typeName = assPaths[3].ToLower();
            methodName = assPaths[4];
            return true;
        }

        /// <summary>
        /// 远程调用Get方法的处理（外置调用专用）
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="routeName"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        protected ResponseJSon InvokeGetMethod(string appCode,string routeName, string typeName)
        {
            ProxyObject proxyObj = ReomoteLoader.GetProxyObjectByRouteName(appCode, routeName);
            // No proxy means the app route was never loaded or has been unloaded, and this is
            // reported with code 201 and the app's display name.
            if (proxyObj == null)
            {
                return CreateDataJSonObj("201", GetTipMsgByAppUnStart(appCode));
            }
            return proxyObj.InvokeGet(typeName);
        }

        protected string GetTipMsgByAppUnStart(string appCode)
        {
            // The name comes from the database; when it is empty, the message is formatted with an
            // empty name.
            string appName = APIManagerDBDAL.GetSingleStoreAppName(appCode);
            if (!string.IsNullOrEmpty(appName))
            {
                appName = "【" + appName + "】";
            }
            return string.Format(REQUEST_APPFAIL, appName);
        }

        /// <summary>
        /// 请求的控制器类型及方法(这里只是验权、调用方法和返回值，具体的权限判断和业务处理交由SSH服务端和应用程序域即IoC程序实现)
        /// </summary>
        protected string InvokeControlerMethod(string appCode, string routeName, string methodName, string typeName, string businessJSonStr, AuthJSon authJSon, SourceNetType srcNetType, out bool isEncrypt, out string encryptKey)
        {
            isEncrypt = false;
            encryptKey = string.Empty;
            try
            {
                // The payload is URL-decoded before decryption, so an encrypted payload arrives in
                // URL-encoded form.
                businessJSonStr = HttpUtility.UrlDecode(businessJSonStr);
                //验权，验证是否加密，不加密的话直接返回用户状态值
                if (IsDataEncrypt(authJSon, out isEncrypt, out encryptKey))
                {
                    //解密DES
                    businessJSonStr = DataDES.DesDecrypt(encryptKey, businessJSonStr);
                }

                //执行Controller及方法
                ProxyObject tempObj = ReomoteLoader.GetProxyObjectByRouteName(appCode, routeName);
                if (tempObj == null)
                {
                    return CreateDataJSonStr("201", GetTipMsgByAppUnStart(appCode));
                }

                // Packs the call for the proxy with the decrypted payload; isEncrypt and
                // encryptKey are passed to InvokeMethod separately.
                InvokeAPIParam invokeParam = new InvokeAPIParam { ActionName = methodName, AuJSon = authJSon, BusinessJSonStr = businessJSonStr, SrcNetType = srcNetType, TypeName = typeName };
                // Debug mode runs the same call and also writes the timing and the indented
                // request and reply to the execute log.
                if (tempObj.IsDebug)
                {
                    return DebugToInvokeMethod(methodName, isEncrypt, encryptKey, businessJSonStr, authJSon, tempObj, invokeParam);
                }

                return tempObj.InvokeMethod(invokeParam, isEncrypt, encryptKey);
            }
            catch (Exception e)
            {
                // Any failure in this method, decryption and the proxy call included, is logged
                // with its stack trace and answered with the generic 201 failure JSON, so callers
                // get a JSON string back instead of an exception.
                WriteLog("调用接口出错：\r\n" + e.Message + "\r\n" + e.StackTrace);
                return CreateDataJSonStr("201", REQUEST_FAIL);
            }
        }

        /// <summary>
        /// 调试模式执行
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="isEncrypt"></param>
        /// <param name="encryptKey"></param>
        /// <param name="businessJSonStr"></param>
        /// <param name="authJSon"></param>
        /// <param name="tempObj"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private string DebugToInvokeMethod(string methodName, bool isEncrypt, string encryptKey, string businessJSonStr, AuthJSon authJSon, ProxyObject tempObj, InvokeAPIParam param)
        {
            // The timer covers only the proxy call, not the log formatting below. If the call
            // throws, nothing is logged here and the exception reaches InvokeControlerMethod's
            // catch.
            var timer = new Stopwatch();
            timer.Start();

            string responseStr = tempObj.InvokeMethod(param, isEncrypt, encryptKey);

            timer.Stop();
            TimeSpan elapsedTime = timer.Elapsed;
            double milliseconds = elapsedTime.TotalMilliseconds;
            // A failure while formatting or writing the debug log must not change the result, so
            // it is only noted in the same log.
            try
            {
                string debugInfor = "\r\n" + "/****执行【" + methodName + "】****/" + "\r\n【验权内容】：\r\n" + ConvertJsonString(JsonConvert.SerializeObject(authJSon)) + "\r\n【业务内容】：\r\n" + ConvertJsonString(HttpUtility.UrlDecode(businessJSonStr)) + "\r\n【耗时】:\r\n" + milliseconds + "毫秒\r\n【返回内容】：\r\n" + ConvertJsonString(responseStr) + "/********/";
                FileOperatorDAL.WriteExecuteLog(debugInfor);
            }
            catch (Exception e)
            {
                FileOperatorDAL.WriteExecuteLog("\r\n调试日志写入失败！" + e.Message);
            }
            return responseStr;
        }

        /// <summary>
        /// Json内容格式化(避免和Webservice交互使用WebUtility.UrlDecode)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ConvertJsonString(string str)
        {
            // Passes the text through Newtonsoft to re-indent it with four spaces; text that is
            // not JSON, or that parses to null, is returned unchanged, so odd replies are logged
            // verbatim.
            try
            {
                JsonSerializer serializer = new JsonSerializer();
                using (TextReader tr = new StringReader(str))
                {
                    JsonTextReader jtr = new JsonTextReader(tr);
                    object obj = serializer.Deserialize(jtr);
                    if (obj != null)
                    {
                        using (StringWriter textWriter = new StringWriter())
                        {
                            JsonTextWriter jsonWriter = new JsonTextWriter(textWriter)
                            {
                                Formatting = Newtonsoft.Json.Formatting.Indented,
                                Indentation = 4,
                                IndentChar = ' '
                            };
                            serializer.Serialize(jsonWriter, obj);
                            return textWriter.ToString();
                        }
                    }
                    else
                    {
                        return str;
                    }
                }
            }
            catch
            {
                return str;
            }
        }

        /// <summary>
        /// 获取DES密钥（同一天同一个账号使用相同密钥）
        /// </summary>
        /// <param name="EID"></param>
        /// <returns></returns>
        private string GetDecryptDESKey(string EID)
        {
            // The cache is created on first use and lives as long as this handler instance.
            if (m_DESKeyDic == null)
            {
                m_DESKeyDic = new Dictionary<string, string>();
            }

            // The key is the local date in yyyy-MM-dd form, so GetDESKey runs at most once per day
            // per handler instance and runs again after the date changes.
            string currTimeKey = DateTime.Now.ToString("yyyy-MM-dd");//加密后的密钥为日期+服务器验权码
            if (m_DESKeyDic.ContainsKey(currTimeKey))//当前日期为KEY来判断该密钥是否已经计算过
            {
                return m_DESKeyDic[currTimeKey];
            }

            string errMsg = "";
            string currDESKey = WebAPICommon.GetDESKey(EID, out errMsg);
            m_DESKeyDic.Add(currTimeKey, currDESKey);
            return currDESKey;
        }

        /// <summary>
        /// 安全检测
        /// </summary>
        /// <param name="requestMsg"></param>
        /// <param name="isSSHAccess"></param>
        /// <returns></returns>
        protected bool CheckSecurity(HttpRequestMessage requestMsg, AuthJSon secJson, bool isSSHAccess,string appCode, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // The checks go from the bypasses to the full signature check. The login app,
                // loopback callers, a checksecurity setting of "0", and callers matching this
                // server's name or IPs all pass without a signature. Everyone else needs a
                // timestamp, a signature, a matching EID, a timestamp inside the allowed window
                // and a matching MD5 signature.
                if (appCode.ToLower() == "app000000")
                {
                    return true;//登录应用服务不进行验证
                }

                // An empty address, meaning no remote endpoint property, fails both the loopback
                // parse and the host match below, so such requests continue on to the remaining
                // checks.
                string requestPath = GetClientAddress(requestMsg);
                IPAddress clientAddress;
                if (IPAddress.TryParse(requestPath, out clientAddress) && IPAddress.IsLoopback(clientAddress))
                {
                    return true;//本地访问不验证，安全措施为调试模式关闭后不允许本地访问
                }

                //判断服务请求是否当前SSH服务器
                Dictionary<string, string> sysInfoDict = m_getSysSerInfo.Invoke();
                if (sysInfoDict.ContainsKey("checksecurity") && sysInfoDict["checksecurity"].ToString() == "0")
                {
                    return true;//配置上允许连接本地服务器即验权模式
                }

                // localip is matched as a whole entry by ContainsAddress; a missing pcname or
                // localip key throws KeyNotFoundException, which the catch turns into a refusal.
                if (requestPath.Length > 0 && (requestPath.ToLower() == sysInfoDict["pcname"].ToLower() || ContainsAddress(sysInfoDict["localip"].ToLower(), requestPath.ToLower())))
                {
                    return true;//访问请求和当前服务器一致的情况下不验证
                }

                // With isSSHAccess true, a request that has not passed one of the bypasses above
                // is refused here, before any signature check.
                if (isSSHAccess)
                {
                    errMsg = "请求无效，非SSH通道访问，不支持全路径！";
                    return false;
                }

                if (secJson == null || string.IsNullOrEmpty(secJson.Timestamp) || secJson.Timestamp.Length > 20)//以年月日时分秒13位才会报错，以毫秒计时包含可以20位
                {
                    errMsg = "请求参数缺失：请提供有效的时间戳！";
                    return false;
                }

                if (string.IsNullOrEmpty(secJson.Sign))
                {
                    errMsg = "请求参数缺失：请求签名为空！";
                    return false;
                }

                string currEID = sysInfoDict["eid"];
                // The EID comparison is exact and case-sensitive.
                if (currEID != secJson.EID)
                {
                    errMsg = "非法请求：请求的目标所在企业与当前服务器企业不匹配！";
                    return false;
                }

                //获取currentDate
                DateTime reqCurrDate = DateTime.MinValue;
                // A timestamp that DateTime.TryParse cannot read leaves MinValue and is rejected
                // below; which formats are accepted depends on the server's current culture.
                DateTime.TryParse(secJson.Timestamp, out reqCurrDate);
                if (reqCurrDate == DateTime.MinValue)
                {
                    errMsg = "请求参数错误：请提供有效的时间戳！";
                    return false;
                }

                //获取服务器的当前时间和设置的有效时间
                string serCurrDate = sysInfoDict["currdate"];
                string serSetSeconds = sysInfoDict["setseconds"];
                DateTime serTempDate = DateTime.Now;
                DateTime.TryParse(serCurrDate, out serTempDate);

                // Example: with setseconds "300", a server date of 10:00:00 and a request at
                // 10:06:00, paceSeconds is -360; its absolute value 360 is over 300, so the
                // request is refused. Skew counts in both directions, and a non-numeric setseconds
                // makes int.Parse throw into the catch.
                double paceSeconds = serTempDate.Subtract(reqCurrDate).TotalSeconds;
                if (Math.Abs(paceSeconds) > int.Parse(serSetSeconds))
                {
                    errMsg = string.Format("客户端与服务器时间差【{0}秒】已超出有效范围【{1}秒】，请求无效！",Math.Abs(paceSeconds),serSetSeconds);
                    return false;
                }

                string signKey = sysInfoDict["signkey"];
                if (!CheckSign(signKey, secJson))
                {
                    errMsg = "请求参数错误：请提供有效的签名！";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every unexpected error, such as a missing settings key or a null argument,
                // becomes a refusal whose errMsg is the exception's message.
                errMsg = ex.Message;
                return false;
            }
        }

        private static bool ContainsAddress(string addressList, string address)
        {
            int index = addressList.IndexOf(address, StringComparison.Ordinal);
            while (index >= 0)
            {
                int end = index + address.Length;
                bool startOk = index == 0 || !(char.IsLetterOrDigit(addressList[index - 1]) || addressList[index - 1] == '.' || addressList[index - 1] == ':' || addressList[index - 1] == '%');
                bool endOk = end == addressList.Length || !(char.IsLetterOrDigit(addressList[end]) || addressList[end] == '.' || addressList[end] == ':' || addressList[end] == '%');
                if (startOk && endOk)
                {
                    return true;
                }
                // The search restarts one character after the previous hit, so overlapping
                // occurrences are also tried.
                index = addressList.IndexOf(address, index + 1, StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// The client address comes from the WCF RemoteEndpointMessageProperty that the self-host
        /// puts in the request properties; an empty string is returned when that property is
        /// absent.
        /// </summary>
        private static string GetClientAddress(HttpRequestMessage requestMsg)
        {
            object prop;
            if (requestMsg.Properties.TryGetValue(RemoteEndpointMessageProperty.Name, out prop))
            {
                RemoteEndpointMessageProperty endpoint = prop as RemoteEndpointMessageProperty;
                if (endpoint != null && endpoint.Address != null)
                {
                    return endpoint.Address;
                }
            }
            return string.Empty;
        }

        private bool CheckSign(string signKey, AuthJSon secJson)
        {
            // The expected signature is the MD5 of EID, sign key, Method, Timestamp and State
            // joined in that order with no separators; the comparison ignores case.
            string checkSign = WebAPICommon.MD5String(secJson.EID + signKey + secJson.Method + secJson.Timestamp + secJson.State);
            return secJson.Sign.ToUpper() == checkSign.ToUpper();
        }

        /// <summary>
        /// Failure messages go to the manage log, while debug traces use the execute log.
        /// </summary>
        protected void WriteLog(string message)
        {
            FileOperatorDAL.WriteManageLog(message);
        }


    }

}
