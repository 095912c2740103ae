// Replacement for System.Web.Http.SelfHost.HttpSelfHostServer (package Microsoft.AspNet.WebApi.SelfHost is not served):
// listens with HttpListener on the base address's port (any host name, as the WCF self-host's StrongWildcard does),
// hands each request to Web API's HttpServer and puts the client address into request.Properties as a
// RemoteEndpointMessageProperty, where the message handlers read it.
using System.IO;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpSelfHostConfiguration m_config;
        private HttpListener m_listener;
        private Task m_acceptTask;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
            : base(configuration)
        {
            m_config = configuration;
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        public Task OpenAsync()
        {
            Uri baseAddress = m_config.BaseAddress;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseAddress.Scheme + "://+:" + baseAddress.Port + baseAddress.AbsolutePath);
            listener.Start();
            m_listener = listener;
            m_acceptTask = Task.Run(() => AcceptLoop(listener));
            return Task.FromResult(0);
        }

        /// <summary>
        /// 停止监听，释放端口
        /// </summary>
        public Task CloseAsync()
        {
            HttpListener listener = m_listener;
            m_listener = null;
            if (listener != null)
            {
                listener.Close();
            }
            return m_acceptTask ?? Task.FromResult(0);
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch
                {
                    return;
                }
                Task unused = Task.Run(() => ProcessRequest(context));
            }
        }

        private async Task ProcessRequest(HttpListenerContext context)
        {
            HttpListenerResponse listenerResponse = context.Response;
            try
            {
                HttpListenerRequest listenerRequest = context.Request;
                // Only a declared Content-Length is checked here. A chunked body (ContentLength64
                // is -1) is read whole at any size, and MaxBufferSize is never read. The WCF
                // transport behind the real self-host also rejects a chunked body once it passes
                // MaxReceivedMessageSize.
                if (listenerRequest.ContentLength64 > m_config.MaxReceivedMessageSize)
                {
                    listenerResponse.StatusCode = (int)HttpStatusCode.RequestEntityTooLarge;
                    listenerResponse.Close();
                    return;
                }

                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url);
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    await listenerRequest.InputStream.CopyToAsync(ms).ConfigureAwait(false);
                    body = ms.ToArray();
                }
                request.Content = new ByteArrayContent(body);
                foreach (string name in listenerRequest.Headers.AllKeys)
                {
                    string[] values = listenerRequest.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                IPEndPoint remote = listenerRequest.RemoteEndPoint;
                if (remote != null)
                {
                    request.Properties[RemoteEndpointMessageProperty.Name] = new RemoteEndpointMessageProperty(remote.Address.ToString(), remote.Port);
                }

                using (HttpResponseMessage response = await SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    listenerResponse.StatusCode = (int)response.StatusCode;
                    if (response.ReasonPhrase != null)
                    {
                        listenerResponse.StatusDescription = response.ReasonPhrase;
                    }
                    foreach (var header in response.Headers)
                    {
                        if (string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        listenerResponse.Headers.Add(header.Key, string.Join(", ", header.Value));
                    }
                    byte[] responseBody = new byte[0];
                    if (response.Content != null)
                    {
                        responseBody = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var header in response.Content.Headers)
                        {
                            if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                listenerResponse.ContentType = string.Join(", ", header.Value);
                                continue;
                            }
                            listenerResponse.Headers.Add(header.Key, string.Join(", ", header.Value));
                        }
                    }
                    listenerResponse.ContentLength64 = responseBody.Length;
                    await listenerResponse.OutputStream.WriteAsync(responseBody, 0, responseBody.Length).ConfigureAwait(false);
                }
                listenerResponse.Close();
            }
            catch
            {
                try
                {
                    listenerResponse.StatusCode = (int)HttpStatusCode.InternalServerError;
                    listenerResponse.Close();
                }
                catch
                {
                }
            }
        }
    }
}
