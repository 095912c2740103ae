/*
 * Fallback handler that answers every request it receives with HTTP 400, a fixed "request format
 * is incorrect" text and the CORS header, without passing the request on.
 */
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Threading;


namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    public class MyMessageHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMsg, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<HttpResponseMessage>(requestMsg);
            HttpResponseMessage response = requestMsg.CreateResponse(HttpStatusCode.BadRequest, "请求格式不正确！".ToString());
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            tcs.SetResult(response);
            return tcs.Task;
        }


    }
}
