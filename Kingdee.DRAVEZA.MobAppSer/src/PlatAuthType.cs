/*
 * Gives two authorization states fixed numeric values, because the number itself is what gets
 * passed on.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 平台授权状态（数值作为InitiaGLParam.PlatAuth传给服务）
    /// </summary>
    internal enum PlatAuthType
    {
        Normal = 1,
        ePirate = 3
    }
}
