/*
 * Format templates for the send and subscription endpoints, filled by string.Format with the
 * server address and URL-encoded form values.
 */
namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTConst
    {
        //云之家推送
        public const string XT_SENDMSG_URL = "http://{0}/api/XTSend";
        public const string XT_SENDMSG_PARA = "strRecieveBody={0}&u={1}&p={2}";
        public const string XT_SUBSPUBNO_URL = "http://{0}/api/XTSsb";
        public const string XT_SUBSPUBNO_PARA = "pub={0}&mid={1}&ssb={2}";
    }
}
