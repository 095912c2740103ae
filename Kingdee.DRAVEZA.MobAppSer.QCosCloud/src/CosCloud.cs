/*
 * Uploads a local file to a COS bucket in fixed-size parts and lists what a bucket holds, using
 * the keys, region, bucket name and token given to the constructor. MultipartUpload drives the
 * upload: it builds the target path, starts an upload and reads its upload ID from the XML reply,
 * then sends the parts in order while collecting each part number and ETag into a
 * CompleteMultipartUpload document, and finally completes the upload with that document or aborts
 * it. One RequestRlt carries each step's outcome, and its StatusCode decides whether the next step
 * runs. GetBucket signs its request with MakeAuthorizationString and sends it to the GenerateHost
 * host through the shared RequestDal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    public partial class CosCloud
    {
        /// <summary>
        /// Default storage class; the constructor always overwrites it with its storageClass
        /// argument.
        /// </summary>
        private string Storage_Class = "STANDARD_IA";
        private string m_AppId = string.Empty;
        private string m_SecretId = string.Empty;
        private string m_SecretKey = string.Empty;
        /// <summary>
        /// Default region; the constructor always overwrites it, so this value never reaches a
        /// request.
        /// </summary>
        private string m_Region = "ap-guangzhou";
        private string m_BucketName = string.Empty;
        /// <summary>
        /// Sent as the x-cos-security-token header on bucket requests.
        /// </summary>
        private string m_KeyToken = string.Empty;
        /// <summary>
        /// Part size of 4 MiB (4,194,304 bytes); every part but the last has exactly this length.
        /// </summary>
        private const int UPLOAD_CHUNK_SIZE = 4 * 1024 * 1024;
        /// <summary>
        /// 1800 seconds, the same lifetime MakeAuthorizationString passes as a literal.
        /// </summary>
        private const int SIGN_EXPIRED_TIME = 30 * 60;
        /// <summary>
        /// Default timeout in seconds; the constructor turns it into milliseconds.
        /// </summary>
        private const int HTTP_TIMEOUT_TIME = 60;
        private int m_TimeOut;
        private string m_HttpPrefix;
        /// <summary>
        /// One request helper shared by every call made through this instance.
        /// </summary>
        RequestDal httpRequest = new RequestDal();

        /// <summary>
        ///实例化本地腾讯云操作类
        /// </summary>
        /// <param name="storageClass">存储类型</param>
        /// <param name="httpPrefix">http请求 为http://,https://</param>
        /// <param name="appId">Bucket所属Appid</param>
        /// <param name="bucketName">Bucket</param>
        /// <param name="secretId">云平台SecretId</param>
        /// <param name="secretKey">云平台SecretKey</param>
        /// <param name="region">存储区 如ap-guangzhou表示广州</param>
        /// <param name="keyToken"></param>
        /// <param name="timeOut"></param>
        public CosCloud(string storageClass, string httpPrefix,string appId, string bucketName, string secretId, string secretKey, string region,string keyToken, int timeOut = HTTP_TIMEOUT_TIME)
        {
            this.Storage_Class = storageClass;
            m_Region = region;
            m_AppId = appId;
            m_SecretId = secretId;
            m_SecretKey = secretKey;
            m_BucketName = bucketName;
            m_KeyToken = keyToken;
            // Stored in milliseconds, so the default of 60 seconds becomes 60000.
            m_TimeOut = timeOut * 1000;
            m_HttpPrefix = httpPrefix;
        }

        #region private methord
        /// <summary>
        /// 根据http header和param生成Authorization
        /// </summary>
        /// <param name="sHttpMethod"></param>
        /// <param name="sHttpURI"></param>
        /// <param name="oHttpHeaders"></param>
        /// <param name="oHttpParameters"></param>
        /// <returns></returns>
        string MakeAuthorizationString(
            string sHttpMethod,
            string sHttpURI,
            SortedList oHttpHeaders,
            SortedList oHttpParameters)
        {
            // The method is lower-cased before signing, and the signature is made valid for 30 *
            // 60 = 1800 seconds.
            return QCloudAuth.AppSignV5(sHttpMethod.ToString().ToLower(), sHttpURI, oHttpHeaders, oHttpParameters, this.m_SecretId, this.m_SecretKey, 30 * 60);
        }

        /// <summary>
        /// 根据region和bucket生成request对应的host
        /// </summary>
        /// <returns></returns>
        string GenerateHost()
        {
            // The bucket name goes first and the region after ".cos.", so bucket "docs" in region
            // "ap-guangzhou" gives "docs.cos.ap-guangzhou." followed by the fixed domain.
            return string.Format("{0}.cos.{1}.myqcloud.com", this.m_BucketName, this.m_Region);
        }

        /// <summary>
        /// 分片上传初始化
        /// </summary>
        /// <param name="saveasfile"></param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        RequestRlt MultipartUpload_Initiate(string saveasfile, string fileID)
        {
            return MultipartUpload_InitiateV5(saveasfile, fileID);
        }

        /// <summary>
        /// 分片上传UploadPart
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="saveasfile"></param>
        /// <param name="partNumber">文件块编号，从1开始</param>
        /// <param name="uploadId"></param>
        /// <param name="lgStartPos">本次上传偏移位置</param>
        /// <param name="lgReadLength">本次读取的长度</param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        RequestRlt MultipartUpload_UploadPart(string filepath, string saveasfile, int partNumber, string uploadId, long lgStartPos, long lgReadLength, string fileID)
        {
            return MultipartUpload_UploadPartV5(filepath, saveasfile, partNumber, uploadId, lgStartPos, lgReadLength, fileID);
        }

        /// <summary>
        /// 分片上传完成
        /// </summary>
        /// <param name="saveasfile"></param>
        /// <param name="uploadId"></param>
        /// <param name="sBody"></param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        RequestRlt MultipartUpload_Complete(string saveasfile, string uploadId, string sBody, string fileID)
        {
            return MultipartUpload_CompleteV5(saveasfile, uploadId, sBody, fileID);
        }

        /// <summary>
        /// 分片上传取消
        /// </summary>
        /// <param name="saveasfile"></param>
        /// <param name="uploadId"></param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        RequestRlt MultipartUpload_Abort(string saveasfile, string uploadId, string fileID)
        {
            return MultipartUpload_AbortV5(saveasfile, uploadId, fileID);
        }
        #endregion

        #region 对象操作
        /// <summary>
        /// 分片上传
        /// </summary>
        /// <param name="filepath">本地路径</param>
        /// <param name="saveto">COS上路径 </param>
        /// <param name="fileID">自定义ID 例：账套编号</param>
        /// <param name="worker"></param>
        /// <returns></returns>
        public RequestRlt MultipartUpload(string filepath, string saveto, string fileID, BackgroundWorker worker = null)
        {
            // The result starts as OK, so a step that is skipped leaves the earlier outcome in
            // place.
            RequestRlt oRet = new RequestRlt();
            try
            {
                string uploadId = "";
                string saveasfile = saveto;
                // Forces a leading slash, and a trailing slash means "into this folder": saveto
                // "backup/" with filepath "C:\data\a.bak" gives "/backup/a.bak". If filepath has
                // no backslash, LastIndexOf returns -1, so the whole path is appended.
                if (!saveasfile.StartsWith("/")) saveasfile = "/" + saveasfile;
                if (saveasfile.EndsWith("/")) saveasfile += filepath.Substring(filepath.LastIndexOf("\\") + 1);
                oRet.LogMsg.AppendLine(string.Format("准备上传账套到{0}",saveto));
                oRet = this.MultipartUpload_Initiate(saveasfile, fileID);
                if (oRet.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    System.Xml.XmlDocument xml = new XmlDocument();
                    try
                    {
                        //解析xml异常，发生时返回oRet
                        xml.LoadXml(oRet.ResponseData);
                    }
                    catch (Exception ex)
                    {
                        // A reply that is not valid XML is reported as BadGateway, with the parser
                        // message as the response data.
                        oRet.StatusCode = System.Net.HttpStatusCode.BadGateway;
                        oRet.ResponseData = ex.Message;
                        return oRet;
                    }
                    XmlNode xmlNode = xml.SelectSingleNode("/InitiateMultipartUploadResult/UploadId");
                    if (xmlNode == null)
                    {
                        // NoContent marks a reply without an UploadId, so no parts are sent and
                        // the code goes to the abort branch.
                        oRet.StatusCode = System.Net.HttpStatusCode.NoContent;
                    }
                    else
                    {
                        uploadId = xmlNode.InnerText;
                    }
                }

                XElement completeXml = new XElement("CompleteMultipartUpload");
                if (oRet.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    long lgStartPos = 0;
                    long lgLength = 0;
                    // The file is opened only to read its length; each part is read again later
                    // from its offset and length.
                    FileStream fs = new FileInfo(filepath).OpenRead();
                    long lgTotalSize = fs.Length;
                    fs.Dispose();
                    //分片上传大小
                    long lgChunkSize = UPLOAD_CHUNK_SIZE;
                    //分片总数
                    int iTotalCount = (int)(lgTotalSize / lgChunkSize);
                    // Rounds the count up for a partial last chunk. For a 10 MiB file: 10485760 /
                    // 4194304 = 2, and 2 * 4194304 < 10485760, so there are 3 parts. An empty file
                    // gives 0 parts and a complete request with no Part elements.
                    if (lgTotalSize > iTotalCount * lgChunkSize) iTotalCount++;
                    XElement partXml = null;
                    int iProgress = 0;
                    for (int i = 1; i <= iTotalCount; i++)
                    {
                        lgStartPos = (i - 1) * lgChunkSize;
                        // Every part is a full chunk except the last, which gets what remains: in
                        // the 10 MiB example, part 3 starts at 8388608 and is 2097152 bytes long.
                        if (lgStartPos + lgChunkSize < lgTotalSize)
                        {
                            lgLength = lgChunkSize;
                        }
                        else
                        {
                            lgLength = lgTotalSize - lgStartPos;
                        }
                        if (worker != null)
                        {
                            // Progress runs from 15 to 100 and is reported before each part is
                            // sent; with 3 parts it reports 15 + 85/3 = 43, then 71, then 100.
                            iProgress = 15 + 85 * i / iTotalCount;
                            worker.ReportProgress(iProgress);
                        }
                        // Part numbers start at 1 and match the PartNumber written into the
                        // complete document.
                        oRet = MultipartUpload_UploadPart(filepath, saveasfile, (int)i, uploadId, lgStartPos, lgLength, fileID);
                        if (oRet.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            // Stopping here leaves oRet not OK, so the upload is aborted below
                            // instead of completed.
                            break;
                        }
                        else
                        {
                            // Reading a missing ETag key throws KeyNotFoundException, which the
                            // outer catch reports as ExpectationFailed.
                            partXml = new XElement("Part",
                                new XElement("PartNumber", i),
                                new XElement("ETag", oRet.ResponseHeads["ETag"])
                                );
                            completeXml.Add(partXml);
                        }
                    }
                }

                // Reached with OK only if the upload started and every part succeeded; any failure
                // before this point, including a failed start with an empty uploadId, goes to
                // abort.
                if (oRet.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // 把分片中的Etag和partID发送后台
                    //请求体
                    string sBody = completeXml.ToString();
                    //完成分片上传
                    oRet = MultipartUpload_Complete(saveasfile, uploadId, sBody, fileID);
                }
                else
                {
                    //取消分片上传
                    MultipartUpload_Abort(saveasfile, uploadId, fileID);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from file access or a request, is reported as ExpectationFailed,
                // with message, source and stack trace added to the log.
                oRet.StatusCode = System.Net.HttpStatusCode.ExpectationFailed;
                oRet.LogMsg.AppendLine(ex.Message + " " + ex.Source + " " + ex.StackTrace);
            }
            return oRet;
        }

        /// <summary>
        /// Url Enocde原则：
        ///     字母、数字以及-_~不编码，其余进行utf8编码
        /// 参考：此编码方式完全仿照java http://docs.oracle.com/javase/1.4.2/docs/api/java/net/URLEncoder.html
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        string toUrlPath(string sPath)
        {
            //参考：http://docs.oracle.com/javase/6/docs/api/java/net/URLEncoder.html
            string[] words = sPath.Split('/');
            // Empty segments are dropped, so "//a//b/" becomes "/a/b", and an empty path returns
            // "".
            sPath = "";
            foreach (string s in words)
                if (s.Length > 0) sPath = sPath + "/" + HttpUtility.UrlEncode(s);
            // UrlEncode writes a space as "+" and a literal plus as "%2B", so this replace affects
            // only spaces: "my file.txt" becomes "/my%20file.txt".
            sPath = sPath.Replace("+", "%20");
            return sPath;
        }

        /// <summary>
        /// 查找标志
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        RequestRlt GetBucket(string prefix = "", string delimiter = "")
        {
            // 构造请求的Host
            string host = GenerateHost();

            // 构造请求的URI
            string requestURI = "/";

            // 构造GetBucket的请求Header
            SortedList oHttpHeaders = new SortedList();
            // Only the host header goes into the signature, and the parameter list signed is
            // empty.
            oHttpHeaders["host"] = host;

            // 构造GetBucket的请求param
            SortedList oHttpParameters = new SortedList();
            string sAuthrized = MakeAuthorizationString(
                HttpMethod.Get.ToString().ToLower(),
                requestURI, oHttpHeaders, oHttpParameters);

            // 构造GetBucket的请求Header、Request-URI
            // header在通过HttpWebRequest类进行设置时，已经过滤掉了一些预定义的header信息，
            // 具体header信息参照：http://msdn.microsoft.com/zh-cn/library/system.net.httprequest.headers.aspx
            Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
            // Query data for the request; it holds the prefix, which does not enter the signature.
            Dictionary<string, object> requestData = new Dictionary<string, object>();
            // Despite its name, this dictionary holds the headers sent with the request.
            responseHeaders["Authorization"] = sAuthrized;

            // 请求参数
            requestData["prefix"] = prefix;
            //此处加下令牌请求
            responseHeaders["x-cos-security-token"] = this.m_KeyToken;
            // The URL is the scheme prefix plus the bucket host, with no path, matching the signed
            // URI "/".
            string requestUrl = m_HttpPrefix + host;

            // 发送GetBucket请求
            RequestRlt oRet = httpRequest.SendRequest(requestUrl, ref requestData, HttpMethod.Get,
                ref responseHeaders, m_TimeOut);
            // The whole result is written into the log as indented JSON, together with the URL.
            oRet.LogMsg.AppendLine("发送Url：" + requestUrl + "\r\n函数返回：" + JsonConvert.SerializeObject(oRet, Newtonsoft.Json.Formatting.Indented));
            return oRet;
        }

        /// <summary>
        /// 获取列表文件
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="jarrRlt"></param>
        /// <returns></returns>
        public RequestRlt GetFiles(string prefix, out JArray jarrRlt)
        {
            // Forwards unchanged to GetFilesV5, which fills jarrRlt.
            return this.GetFilesV5(prefix, out jarrRlt);
        }
        #endregion
    }

}
