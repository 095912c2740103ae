/*
 * Request verbs, upper-cased as the HTTP method when sent and lower-cased when signed.
 */
namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// 请求方式
    /// </summary>
    public enum HttpMethod
    {
        Get,
        Put,
        Post,
        Delete
    }
}
