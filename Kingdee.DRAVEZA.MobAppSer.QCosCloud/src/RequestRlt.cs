/*
 * Holds the outcome of one request: status code, response headers, response body and a log that
 * the callers append to. A new instance starts as OK with empty headers, an empty body and an
 * empty log, so code that only checks StatusCode treats a fresh result as success.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    public class RequestRlt
    {
        HttpStatusCode sc;
        Dictionary<string, string> dicHeads;//响应头
        string sResDat;
        StringBuilder log;

        public RequestRlt()
        {
            sc = HttpStatusCode.OK;
            // Headers are matched without regard to case, so "ETag" and "etag" find the same
            // entry.
            this.dicHeads = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            // Starts empty rather than null, so the body can be read before any response is set.
            this.sResDat = "";
            log = new StringBuilder();
        }

        #region 属性
        /// <summary>
        /// 响应状态
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { return sc; }
            set { sc = value; }
        }

        /// <summary>
        /// 响应头
        /// </summary>
        public Dictionary<string, string> ResponseHeads
        {
            get
            {
                return dicHeads;
            }
            set
            {
                dicHeads = value;
            }
        }
        /// <summary>
        /// 响应内容
        /// </summary>
        public string ResponseData
        {
            get
            {
                return sResDat;
            }
            set
            {
                sResDat = value;
            }
        }

        /// <summary>
        /// 运行日志
        /// </summary>
        public StringBuilder LogMsg
        {
            set
            {
                log = value;
            }
            get
            {
                return log;
            }
        }
        #endregion
    }
}
