/*
 * Sits in front of the Web API routing. Requests for a few fixed paths, or whose first path
 * segment begins a registered route template, go on to the inner handler. All others get an
 * immediate 200 response carrying a ResponseJSon with Result "4004" and the application's stored
 * name.
 */
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    public class MyMessageHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            #region 判断资源路由是否存在，不存在也不是特定路由返回信息
           //1.1.判断是否为特定路由：RouteName这个值将传递到服务端，客户端只需要发HttpGet设置的ActionName即可
            string[] templates = request.RequestUri.AbsolutePath.Split('/');
            // For "/App01/api/x" the segments are "", "App01", "api", "x", so acceptAppCode is
            // "App01" and acceptPath is "App01api"; "/webapi/router" gives "webapirouter", which
            // matches WEBAPIROUTER below.
            string acceptAppCode = templates[1];//接收服务端程序集编码
            string acceptPath = acceptAppCode + (templates.Length > 2 ? templates[2] : "");//接收服务端路由（带应用编码的路由）
            switch (acceptPath.ToUpper())
            {
                case "WEBAPIROUTER":
                case "WEBAPIPING":
                case "SERVICEAUTH":
                case "APP000000SERVMAN":
                    {
                        return base.SendAsync(request, cancellationToken);
                    }
                default:
                    break;
            }
           //1.2.判断路由是否存在
            bool routeIsExist = false;
            if (WebAPIStart.m_hostConfig != null)
            {
                foreach (var route in ((HttpConfiguration)WebAPIStart.m_hostConfig).Routes)
                {
                    // The template must start with the app code and a slash, compared
                    // case-sensitively, so "App01/{controller}" matches for App01 while
                    // "app01/{controller}" does not.
                    if (route.RouteTemplate.IndexOf(acceptAppCode + "/") == 0)
                    {
                        routeIsExist = true;
                        break;
                    }
                }
            }
            //1.3.路由存在，直接路由处理
            if (routeIsExist)
            {
                return base.SendAsync(request, cancellationToken);
            }
            //1.4.资源在的WebApi适配器中找不到，则将访问的服务信息返回给客户端
            string requestAppName = APIManagerDBDAL.GetSingleStoreAppName(acceptAppCode);//获取请求的应用服务程序集名称
            // Falls back to the raw path segment when the store has no name for it.
            if (string.IsNullOrEmpty(requestAppName))
            {
                requestAppName = acceptAppCode;
            }
            #endregion
            ResponseJSon resJson = new ResponseJSon()
            {
                Result = "4004",
                ErrMsg = "服务【" + requestAppName + "】未添加或未启动！"
            };
            // The response is completed synchronously and carries an Access-Control-Allow-Origin
            // header of *, so browser clients from any origin can read the error.
            TaskCompletionSource<HttpResponseMessage> task = new TaskCompletionSource<HttpResponseMessage>();
            HttpResponseMessage hrm = request.CreateResponse(System.Net.HttpStatusCode.OK, resJson);
            hrm.Headers.Add("Access-Control-Allow-Origin", "*");
            task.SetResult(hrm);
            return task.Task;
        }

    }
}
