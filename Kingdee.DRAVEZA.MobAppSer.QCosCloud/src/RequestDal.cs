/*
 * Sends one HTTP request with HttpWebRequest and packs the status, the response headers and the
 * UTF-8 body text into a RequestRlt. Query parameters come from data, headers come from header,
 * and an optional byte body is written before the response is read. Error statuses from the server
 * are returned as normal results, while a WebException with no response becomes 503.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// http请求类
    /// </summary>
    public class RequestDal
    {
        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="data">请求参数，拼到url后；值为null时只带参数名</param>
        /// <param name="requestMethod">请求方式</param>
        /// <param name="header">请求头</param>
        /// <param name="timeOut">超时（毫秒）</param>
        /// <param name="body">请求体</param>
        /// <returns></returns>
        public RequestRlt SendRequest(string url, ref Dictionary<string, object> data, HttpMethod requestMethod, ref Dictionary<string, string> header, int timeOut, byte[] body = null)
        {
            RequestRlt oRet = new RequestRlt();
            HttpWebResponse response = null;
            StringBuilder sbQuery = new StringBuilder();
            foreach (KeyValuePair<string, object> item in data)
            {
                // Parameters are joined in dictionary enumeration order, and a null value adds
                // only the name; for example {uploads: null, a: "1"} gives "?uploads&a=1".
                if (sbQuery.Length > 0) sbQuery.Append("&");
                if (item.Value == null)
                    sbQuery.Append(item.Key);
                else
                    sbQuery.Append(item.Key + "=" + HttpUtility.UrlEncode(item.Value.ToString()));
            }
            if (sbQuery.Length > 0) url = url + "?" + sbQuery.ToString();
            // Only WebException is caught; any other exception, such as one from WebRequest.Create
            // on a malformed url, reaches the caller.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = requestMethod.ToString().ToUpper();
                request.Timeout = timeOut;
                request.ReadWriteTimeout = timeOut;
                foreach (KeyValuePair<string, string> item in header)
                {
                    // Content-Type is a restricted header on HttpWebRequest, so it must be set
                    // through the ContentType property; Headers.Add would throw for it.
                    if (item.Key == "Content-Type")
                        request.ContentType = item.Value;
                    else
                        request.Headers.Add(item.Key, item.Value);
                }
                // A null body sends no entity, but an empty array still sets Content-Length to 0
                // and opens the request stream.
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(body, 0, body.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                //服务器返回错误状态时取其响应，否则（连接失败、超时）返回服务不可用
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    oRet.StatusCode = HttpStatusCode.ServiceUnavailable;
                    oRet.ResponseData = ex.Message;
                    return oRet;
                }
            }
            using (response)
            {
                oRet.StatusCode = response.StatusCode;
                foreach (string key in response.Headers.AllKeys)
                {
                    oRet.ResponseHeads[key] = response.Headers[key];
                }
                // The body is decoded as UTF-8 whatever charset the response declares.
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    oRet.ResponseData = reader.ReadToEnd();
                }
            }
            return oRet;
        }
    }
}
