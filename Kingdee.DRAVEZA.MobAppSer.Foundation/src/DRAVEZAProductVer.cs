using System;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 产品当前版本的KIS版信息
    /// </summary>
    public class DRAVEZAProductVer : IProductVer
    {
        #region IProductVer 成员

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProuctCode { get; set; }

        /// <summary>
        /// 机器标识
        /// </summary>
        public string MachUniqueID
        {
            // The backing field starts as an empty string, so this returns "" rather than null
            // until it is set.
            get { return mMachUniqueID; }
            set { mMachUniqueID = value; }
        }

        /// <summary>
        /// 注册码
        /// </summary>
        public string LincenseKey
        {
            // Like the machine ID, this starts empty and is stored exactly as given, with no
            // checks or conversion.
            get { return mLincenseKey; }
            set { mLincenseKey = value; }
        }

        #endregion

        #region 变量、属性

        /// <summary>
        ///产品的机器标识(机机绑定,使用标准机器识别码)
        /// </summary>
        private string mMachUniqueID = string.Empty;
        /// <summary>
        ///  产品的注册码
        /// </summary>
        private string mLincenseKey = string.Empty;

        #endregion
    }
}
