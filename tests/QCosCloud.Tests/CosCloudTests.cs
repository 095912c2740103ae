/*
 * Runs the object storage client against an HttpListener on loopback that imitates the bucket
 * service. Serve starts the listener on a free port and answers each request on a background
 * thread with a caller-supplied function. It records the method, path, query, signing headers and
 * body, and once the client call returns it closes the listener and hands back the recorded
 * requests. CosAnswer plays the multipart protocol (initiate, parts, complete, abort). The tests
 * check request order, part sizes and contents, signatures, progress and the abort on a failed
 * part, plus the parsing of a bucket listing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QCosCloud.Tests
{
    // 010's object storage client (as 005's AcctGUtility calls it) against a COS-like listener on loopback.
    public class CosCloudTests
    {
        /// <summary>
        /// Every recorded path is expected to start with "/" plus this host, followed by the object
        /// key.
        /// </summary>
        const string Host = "bk-1250000000.cos.ap-guangzhou.myqcloud.com";

        /// <summary>
        /// One captured request; Auth and Token hold the Authorization and security-token headers
        /// so the tests can check signing without a real service.
        /// </summary>
        class Req { public string Method, Path, Query, Auth, Token, StorageClass; public byte[] Body; }

        // Answers each request with respond(req) => (status, headers, body) and records it.
        static List<Req> Serve(Func<Req, Tuple<int, string, string>> respond, Action<string> run)
        {
            // Binding a TcpListener to port 0 lets the OS choose a free port; it is stopped right
            // away so the HttpListener can take that same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var seen = new List<Req>();
            var server = new Thread(() =>
            {
                try
                {
                    // The loop has no exit of its own: closing the listener in the finally below
                    // makes GetContext throw, and the empty catch then ends the thread quietly.
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        var ms = new MemoryStream();
                        // The body is copied out before answering, so part contents and the
                        // completion XML can be inspected after the listener is gone.
                        ctx.Request.InputStream.CopyTo(ms);
                        var req = new Req
                        {
                            Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath, Query = ctx.Request.Url.Query,
                            Auth = ctx.Request.Headers["Authorization"], Token = ctx.Request.Headers["x-cos-security-token"],
                            StorageClass = ctx.Request.Headers["x-cos-storage-class"], Body = ms.ToArray()
                        };
                        // Locked because the list is filled on the server thread and read later by
                        // the test thread.
                        lock (seen) seen.Add(req);
                        Tuple<int, string, string> answer = respond(req);
                        ctx.Response.StatusCode = answer.Item1;
                        // When Item2 is set it becomes the ETag header, which the client has to
                        // echo back in its completion request.
                        if (answer.Item2 != null) ctx.Response.Headers["ETag"] = answer.Item2;
                        byte[] body = Encoding.UTF8.GetBytes(answer.Item3 ?? "");
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();
            // run receives the base URL and executes synchronously; the list is returned only
            // after the listener is closed, so no further requests can be added.
            try { run("http://127.0.0.1:" + port + "/"); }
            finally { listener.Close(); }
            return seen;
        }

        /// <summary>
        /// Answers one request in the multipart flow. Initiate returns upload id up-7, and each PUT
        /// for part N returns 200 with ETag "etag-N", except part failPart, which gets a 500. The
        /// completing POST gets 200, and anything else (the abort DELETE) gets 204. Passing 0 fails
        /// no part, since parts are numbered from 1.
        /// </summary>
        static Tuple<int, string, string> CosAnswer(Req r, int failPart)
        {
            if (r.Method == "POST" && r.Query == "?uploads")
                return Tuple.Create(200, (string)null, "<InitiateMultipartUploadResult><Bucket>bk</Bucket><Key>k</Key><UploadId>up-7</UploadId></InitiateMultipartUploadResult>");
            if (r.Method == "PUT")
            {
                // The query looks like ?partNumber=2&uploadId=up-7; the leading ? is trimmed
                // before matching, so the parameter is found in any position.
                string part = r.Query.Split('&').First(q => q.TrimStart('?').StartsWith("partNumber=")).Split('=')[1];
                return part == failPart.ToString() ? Tuple.Create(500, (string)null, "<Error><Code>InternalError</Code></Error>")
                                                   : Tuple.Create(200, "\"etag-" + part + "\"", "");
            }
            // Any POST that is not the initiate call is treated as the complete request.
            if (r.Method == "POST") return Tuple.Create(200, (string)null, "<CompleteMultipartUploadResult/>");
            return Tuple.Create(204, (string)null, (string)null);
        }

        /// <summary>
        /// Fills a file of the given size with bytes from a Random seeded with 1, so the content is
        /// the same on every run, and returns its path inside a new temporary folder that the
        /// caller deletes.
        /// </summary>
        static string MakeBackup(int size)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "001_20261213.adf");
            var data = new byte[size];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(file, data);
            return file;
        }

        static CosCloud NewCos(string prefix, string storageClass)
        {
            // The listener URL goes in the endpoint position so that every request lands on the
            // local server; the remaining arguments are fixed test credentials, region and token.
            return new CosCloud(storageClass, prefix, "1250000000", "bk-1250000000", "sid", "skey", "ap-guangzhou", "tmp-token", 60);
        }

        [Fact]
        public void MultipartUpload_SendsFourMegabyteParts_ReportsProgress_AndCompletes()
        {
            // 9 MiB with 4 MiB parts gives three parts of 4, 4 and 1 MiB, so the expected sequence
            // is initiate, three PUTs, then complete.
            string file = MakeBackup(9 * 1024 * 1024);
            var progress = new List<int>();
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            RequestRlt rlt = null;
            List<Req> seen = Serve(r => CosAnswer(r, 0), url =>
                rlt = NewCos(url, "STANDARD").MultipartUpload(file, "/kp/PID9/", "md5value", worker));
            byte[] sent = File.ReadAllBytes(file);
            Directory.Delete(Path.GetDirectoryName(file), true);

            Assert.Equal(HttpStatusCode.OK, rlt.StatusCode);
            Assert.Equal(new[] { "POST", "PUT", "PUT", "PUT", "POST" }, seen.Select(r => r.Method).ToArray());
            Assert.All(seen, r => Assert.StartsWith("/" + Host + "/kp/PID9/", r.Path));
            Assert.All(seen, r => Assert.EndsWith("/001_20261213.adf", r.Path));
            Assert.All(seen, r => Assert.Equal("tmp-token", r.Token));
            Assert.All(seen, r => Assert.StartsWith("q-sign-algorithm=sha1&q-ak=sid&q-sign-time=", r.Auth));
            Assert.Equal("STANDARD", seen[0].StorageClass);
            Assert.Contains("q-url-param-list=partnumber;uploadid&", seen[1].Auth);
            // Checking the part sizes and the concatenated part bodies together proves the file
            // was split in order, with nothing lost or repeated.
            Assert.Equal(new[] { 4 * 1024 * 1024, 4 * 1024 * 1024, 1024 * 1024 }, seen.Skip(1).Take(3).Select(r => r.Body.Length).ToArray());
            Assert.Equal(sent, seen.Skip(1).Take(3).SelectMany(r => r.Body).ToArray());
            // Progress is reported once per part, and the test pins the exact percentages the
            // client sends.
            Assert.Equal(new[] { 43, 71, 100 }, progress.ToArray());

            // The complete request carries the upload id from the initiate answer, and its XML
            // lists each part number with the ETag the server returned for that part.
            Assert.Equal("?uploadId=up-7", seen[4].Query);
            XElement complete = XElement.Parse(Encoding.UTF8.GetString(seen[4].Body));
            Assert.Equal(new[] { "1:\"etag-1\"", "2:\"etag-2\"", "3:\"etag-3\"" },
                complete.Elements("Part").Select(p => p.Element("PartNumber").Value + ":" + p.Element("ETag").Value).ToArray());
        }

        [Fact]
        public void MultipartUpload_FailedPart_AbortsAndReturnsTheFailure()
        {
            string file = MakeBackup(9 * 1024 * 1024);
            RequestRlt rlt = null;
            // Part 2 fails. No worker is passed, so the upload has to run without progress
            // reporting.
            List<Req> seen = Serve(r => CosAnswer(r, 2), url =>
                rlt = NewCos(url, "STANDARD_IA").MultipartUpload(file, "/kp/PID9/", "md5value", null));
            Directory.Delete(Path.GetDirectoryName(file), true);

            Assert.Equal(HttpStatusCode.InternalServerError, rlt.StatusCode);
            // After the 500 on part 2, the client sends no third part and aborts with a DELETE
            // naming the same upload id, then returns the failing status.
            Assert.Equal(new[] { "POST", "PUT", "PUT", "DELETE" }, seen.Select(r => r.Method).ToArray());
            Assert.Equal("?uploadId=up-7", seen[3].Query);
        }

        [Fact]
        public void GetFiles_ListsTheObjectsUnderThePrefix()
        {
            const string listing = "<ListBucketResult><Name>bk-1250000000</Name><Prefix>kp/PID9/</Prefix><IsTruncated>false</IsTruncated>"
                + "<Contents><Key>kp/PID9/001_20261212.adf</Key><LastModified>2026-12-12T10:00:00.000Z</LastModified><ETag>\"a\"</ETag><Size>4096</Size></Contents>"
                + "<Contents><Key>kp/PID9/002_20261213.adf</Key><LastModified>2026-12-13T10:00:00.000Z</LastModified><ETag>\"b\"</ETag><Size>8192</Size></Contents>"
                + "</ListBucketResult>";
            JArray files = null;
            RequestRlt rlt = null;
            // Every request gets the same listing, so a single GET is expected to be the only call
            // made.
            List<Req> seen = Serve(r => Tuple.Create(200, (string)null, listing), url =>
                rlt = NewCos(url, "STANDARD").GetFiles("/kp/PID9/", out files));

            Assert.Equal(HttpStatusCode.OK, rlt.StatusCode);
            Assert.Equal("GET", seen.Single().Method);
            // The listing targets the bucket root; the folder goes in the prefix query,
            // URL-encoded and without its leading slash.
            Assert.Equal("/" + Host, seen.Single().Path);
            Assert.Equal("kp/PID9/", WebUtility.UrlDecode(seen.Single().Query.Substring("?prefix=".Length)));
            Assert.Equal(new[] { "kp/PID9/001_20261212.adf", "kp/PID9/002_20261213.adf" }, files.Select(f => f["Key"].ToString()).ToArray());
            Assert.Equal("8192", files[1]["Size"].ToString());
            // LastModified is kept as text; parsing it and converting to UTC must give back the
            // listing's UTC time.
            Assert.Equal(new DateTime(2026, 12, 12, 10, 0, 0, DateTimeKind.Utc), DateTime.Parse(files[0]["LastModified"].ToString()).ToUniversalTime());
        }
    }
}
