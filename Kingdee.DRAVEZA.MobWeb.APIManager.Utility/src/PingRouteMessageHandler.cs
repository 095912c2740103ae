/*
 * Answers every request on the ping route itself, without calling the inner handler. The reply is
 * a 200 response whose body is a PingResult with Result 200 and ErrMsg "success", plus a wildcard
 * Access-Control-Allow-Origin header.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    public class PingRouteMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Ping路由处理
        /// </summary>
        /// <param name="requestMsg">请求对象</param>
        /// <param name="cancellationToken">取消标识</param>
        /// <returns></returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMsg, System.Threading.CancellationToken cancellationToken)
        {
            //1.读取请求消息
            Task<string> task = requestMsg.Content.ReadAsStringAsync();
            // The body is read to completion before replying, but its content does not affect the
            // response.
            task.Wait();
            //2.PingApp
            TaskCompletionSource<HttpResponseMessage> tSource = new TaskCompletionSource<HttpResponseMessage>();
            PingResult pingResult = new PingResult();
            var response = requestMsg.CreateResponse(System.Net.HttpStatusCode.OK, pingResult);
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            tSource.SetResult(response);
            return tSource.Task;
        }

      /// <summary>
        /// Ping请求结果
        /// </summary>
        private class PingResult
        {
            private int m_result = 0;
            private string m_ErrMsg;

            /// <summary>
            /// The constructor overrides the field initializer, so every new PingResult reports 200
            /// and "success".
            /// </summary>
            public PingResult()
            {
                m_result=200;
                m_ErrMsg = "success";
            }

            public int Result
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ErrMsg
            {
                get { return m_ErrMsg; }
                set { m_ErrMsg = value; }
            }
        }
    }
}
