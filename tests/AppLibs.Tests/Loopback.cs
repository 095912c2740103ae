/*
 * Runs a small HTTP server on the loopback interface so that client code can be tested without a
 * network. The constructor takes a free port, starts an HttpListener on it, and starts a
 * background thread. For each request, that thread parses it into a Req, appends it to Seen under
 * a lock, and writes the string returned by the respond callback back as UTF-8. Dispose closes the
 * listener, which makes the blocked GetContext throw; the catch-all then ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace AppLibs.Tests
{
    /// <summary>
    /// One recorded request: the URL path, the query string parsed into name/value pairs, and the
    /// whole body read as UTF-8 text.
    /// </summary>
    class Req { public string Path; public NameValueCollection Query; public string Body; }

    // A loopback HTTP listener on a free port: answers each request with respond(req) and records the requests.
    sealed class Loopback : IDisposable
    {
        public readonly string Addr;
        public readonly List<Req> Seen = new List<Req>();
        readonly HttpListener listener = new HttpListener();

        public Loopback(Func<Req, string> respond)
        {
            // Binding to port 0 lets the operating system choose a free port. The probe is stopped
            // straight away so that the HttpListener can bind the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            Addr = "127.0.0.1:" + port;
            listener.Prefixes.Add("http://" + Addr + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        var req = new Req
                        {
                            Path = ctx.Request.Url.AbsolutePath,
                            Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query),
                            Body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()
                        };
                        // Adds happen on the listener thread while tests read the list, so each
                        // add is made under a lock on the list itself.
                        lock (Seen) Seen.Add(req);
                        // The request is recorded before respond runs. If respond throws, the
                        // catch below ends the loop and no later request is answered.
                        byte[] reply = Encoding.UTF8.GetBytes(respond(req));
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }
}
