// Replacement for System.Web.Http.SelfHost.HttpSelfHostConfiguration (package Microsoft.AspNet.WebApi.SelfHost is not served):
// only the members the web API server calls.
using System.Web.Http;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// 自宿主配置：基地址和接收消息的大小限制
    /// </summary>
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
            : this(new Uri(baseAddress, UriKind.Absolute))
        {
        }

        public HttpSelfHostConfiguration(Uri baseAddress)
            : base(new HttpRouteCollection(baseAddress.AbsolutePath))
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; private set; }

        public int MaxBufferSize { get; set; } = 65536;

        public long MaxReceivedMessageSize { get; set; } = 65536;
    }
}
