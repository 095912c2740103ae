/*
 * Builds multipart-upload and object-listing requests for an object storage XML API. Each
 * multipart step (initiate, upload one part, complete, abort) only fills a sorted parameter list,
 * a header dictionary and a body. It then hands them to SendObjectRequestV5, which signs the
 * request, adds the authorization and security-token headers, sends it through httpRequest and
 * appends a log line tagged with fileID. The steps must run in order, because the uploadId that
 * initiate returns is needed by every part, complete and abort call. Listing parses the bucket XML
 * into a JArray holding one JObject per object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// 对象存储V5（XML API）请求：分片上传（初始化、上传分片、完成、取消）与列出对象
    /// </summary>
    public partial class CosCloud
    {
        /// <summary>
        /// 分片上传初始化 POST /key?uploads，返回 InitiateMultipartUploadResult
        /// </summary>
        RequestRlt MultipartUpload_InitiateV5(string saveasfile, string fileID)
        {
            SortedList oHttpParameters = new SortedList();
            // A null value makes the parameter a bare name: SendRequest appends just "uploads" to
            // the URL, while the signature formats it as "uploads=".
            oHttpParameters["uploads"] = null;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders["x-cos-storage-class"] = this.Storage_Class;
            return SendObjectRequestV5(HttpMethod.Post, saveasfile, oHttpParameters, requestHeaders, new byte[0], fileID);
        }

        /// <summary>
        /// 上传分片 PUT /key?partNumber=N&amp;uploadId=ID，分片内容为文件从lgStartPos起的lgReadLength字节
        /// </summary>
        RequestRlt MultipartUpload_UploadPartV5(string filepath, string saveasfile, int partNumber, string uploadId, long lgStartPos, long lgReadLength, string fileID)
        {
            // The whole part is held in memory, so lgReadLength bounds the memory used by each
            // call.
            byte[] buffer = new byte[lgReadLength];
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Seek(lgStartPos, SeekOrigin.Begin);
                int iRead = 0;
                // Read may return fewer bytes than asked for, so the loop repeats until the buffer
                // is full; a return of 0 means end of file and ends the loop.
                while (iRead < buffer.Length)
                {
                    int n = fs.Read(buffer, iRead, buffer.Length - iRead);
                    if (n == 0) break;
                    iRead += n;
                }
            }
            SortedList oHttpParameters = new SortedList();
            oHttpParameters["partNumber"] = partNumber.ToString();
            oHttpParameters["uploadId"] = uploadId;
            return SendObjectRequestV5(HttpMethod.Put, saveasfile, oHttpParameters, new Dictionary<string, string>(), buffer, fileID);
        }

        /// <summary>
        /// 完成分片上传 POST /key?uploadId=ID，请求体为 CompleteMultipartUpload
        /// </summary>
        RequestRlt MultipartUpload_CompleteV5(string saveasfile, string uploadId, string sBody, string fileID)
        {
            SortedList oHttpParameters = new SortedList();
            oHttpParameters["uploadId"] = uploadId;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders["Content-Type"] = "application/xml";
            return SendObjectRequestV5(HttpMethod.Post, saveasfile, oHttpParameters, requestHeaders, Encoding.UTF8.GetBytes(sBody), fileID);
        }

        /// <summary>
        /// 取消分片上传 DELETE /key?uploadId=ID
        /// </summary>
        RequestRlt MultipartUpload_AbortV5(string saveasfile, string uploadId, string fileID)
        {
            SortedList oHttpParameters = new SortedList();
            oHttpParameters["uploadId"] = uploadId;
            // A null body means SendRequest sets no Content-Length and opens no request stream.
            return SendObjectRequestV5(HttpMethod.Delete, saveasfile, oHttpParameters, new Dictionary<string, string>(), null, fileID);
        }

        /// <summary>
        /// 对对象发送签名请求
        /// </summary>
        RequestRlt SendObjectRequestV5(HttpMethod method, string saveasfile, SortedList oHttpParameters, Dictionary<string, string> requestHeaders, byte[] body, string fileID)
        {
            string host = GenerateHost();
            string requestURI = toUrlPath(saveasfile);

            SortedList oHttpHeaders = new SortedList();
            oHttpHeaders["host"] = host;
            // Only the host header is signed, and the path is URL-decoded before signing, so the
            // signed path is the decoded form of the requestURI that is placed in the URL.
            string sAuthrized = MakeAuthorizationString(method.ToString().ToLower(), HttpUtility.UrlDecode(requestURI), oHttpHeaders, oHttpParameters);

            Dictionary<string, object> requestData = new Dictionary<string, object>();
            // The parameters that were signed are copied into requestData, which SendRequest turns
            // into the query string, so signing and sending use one set of parameters.
            foreach (DictionaryEntry item in oHttpParameters)
            {
                requestData[item.Key.ToString()] = item.Value;
            }
            // These two headers are written into the caller's dictionary after signing, so they
            // are not in the signed header list.
            requestHeaders["Authorization"] = sAuthrized;
            requestHeaders["x-cos-security-token"] = this.m_KeyToken;
            string requestUrl = m_HttpPrefix + host + requestURI;

            RequestRlt oRet = httpRequest.SendRequest(requestUrl, ref requestData, method, ref requestHeaders, m_TimeOut, body);
            oRet.LogMsg.AppendLine(string.Format("[{0}]发送{1} Url：{2}\r\n返回：{3} {4}", fileID, method, requestUrl, (int)oRet.StatusCode, oRet.ResponseData));
            return oRet;
        }

        /// <summary>
        /// 列出prefix下的对象，每个Contents（Key、LastModified、ETag、Size……）为一个JObject
        /// </summary>
        RequestRlt GetFilesV5(string prefix, out JArray jarrRlt)
        {
            jarrRlt = null;
            // 对象键不以/开头
            RequestRlt oRet = GetBucket(prefix.TrimStart('/'));
            if (oRet.StatusCode == System.Net.HttpStatusCode.OK)
            {
                XElement xml;
                try
                {
                    xml = XElement.Parse(oRet.ResponseData);
                }
                catch (Exception ex)
                {
                    // A 200 response whose XML cannot be parsed is reported as 502 with the parser
                    // message, and jarrRlt stays null.
                    oRet.StatusCode = System.Net.HttpStatusCode.BadGateway;
                    oRet.ResponseData = ex.Message;
                    return oRet;
                }
                jarrRlt = new JArray();
                foreach (XElement content in xml.Elements())
                {
                    // Only direct children named Contents become entries; each child element of
                    // one becomes a string property, so Size arrives as text, not a number.
                    if (content.Name.LocalName != "Contents") continue;
                    JObject file = new JObject();
                    foreach (XElement item in content.Elements())
                    {
                        file[item.Name.LocalName] = item.Value;
                    }
                    jarrRlt.Add(file);
                }
            }
            // For any non-200 status, jarrRlt is left null and the response is returned unchanged.
            return oRet;
        }
    }
}
