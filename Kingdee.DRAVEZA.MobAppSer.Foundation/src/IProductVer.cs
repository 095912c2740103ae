using System;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    #region 产品信息接口类
    /// <summary>
    /// 产品信息接口类
    /// </summary>
    public interface IProductVer
    {
        /// <summary>
        /// 产品名称
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        string ProuctCode { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// 机器标识
        /// </summary>
        string MachUniqueID { get; set; }
        /// <summary>
        /// 注册码
        /// </summary>
        string LincenseKey { get; set; }
    }

    #endregion

    /// <summary>
    /// 产品枚举
    /// </summary>
    public enum ProductTypeEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 商贸基础版
        /// </summary>
        SM_Basic = 1,
        /// <summary>
        /// 商贸标准版
        /// </summary>
        SM_Stardord = 2,
        /// <summary>
        /// 商贸高级版
        /// </summary>
        SM_Adv = 4,
        /// <summary>
        /// 专业版
        /// </summary>
        Pro = 5,
        /// <summary>
        /// 旗舰版
        /// </summary>
        FlagShip = 6,
        /// <summary>
        /// 豪华版
        /// </summary>
        KISDeluxe = 7
    }
}
