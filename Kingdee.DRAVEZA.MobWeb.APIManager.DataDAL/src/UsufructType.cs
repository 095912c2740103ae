using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// Values are explicit and zero means unknown, so an unset field reads as utUnknow rather than
    /// a licence state.
    /// </summary>
    public enum UsufructType
    {
        /// <summary>
        /// 未知错误
        /// </summary>
        utUnknow = 0,
        /// <summary>
        /// 免费型账套
        /// </summary>
        utFreeApp = 1,

        /// <summary>
        /// 不限账套
        /// </summary>
        utNothing = 2,

        /// <summary>
        /// 试用账套
        /// </summary>
        utProbational = 3,

        /// <summary>
        /// 过期账套
        /// </summary>
        utOverdue = 4,

        /// <summary>
        /// 正版企业账套
        /// </summary>
        utPaidup = 5,

        /// <summary>
        /// 错误的钥匙
        /// </summary>
        utErrorLicense = 6,

    }
}
