/*
 * Plain data holder for product and license details. Its only behaviour is the constructor, which
 * gives every string property an empty value so readers need no null checks.
 */
using System;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 产品及许可信息(SerExtend.GetProductInfo/GetSimpleProductInfo 的结果)。
    /// LicStatus 为许可状态名(eGenuine、eOverTime、eTrial、eWhb、eWhbOverTime)，空串表示未取到许可状态
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// The three DateTime properties are not set here. They start as DateTime.MinValue, so an
        /// unfilled date is MinValue rather than null and callers compare against MinValue to
        /// detect it.
        /// </summary>
        public ProductInfo()
        {
            Name = string.Empty;
            VersionNo = string.Empty;
            SerialNo = string.Empty;
            SoftCode = string.Empty;
            LicenseFilePath = string.Empty;
            LicenseID = string.Empty;
            CDKey = string.Empty;
            PGUID = string.Empty;
            LicStatus = string.Empty;
            LicStatusDesc = string.Empty;
            ErrMsg = string.Empty;
            InstallPath = string.Empty;
            LicenseName = string.Empty;
            ExperienceName = string.Empty;
            // SSH_Port is text. An empty value means no port was filled in, and a caller needs to
            // parse it before using it as a number.
            SSH_Port = string.Empty;
        }

        /// <summary>SSH通道端口(连接器配置没有端口时用)</summary>
        public string SSH_Port { get; set; }

        /// <summary>产品名称</summary>
        public string Name { get; set; }

        /// <summary>产品版本</summary>
        public string VersionNo { get; set; }

        /// <summary>产品序列号</summary>
        public string SerialNo { get; set; }

        /// <summary>加密号(加密锁号或机器码)</summary>
        public string SoftCode { get; set; }

        /// <summary>License文件路径</summary>
        public string LicenseFilePath { get; set; }

        /// <summary>产品授权版本(License类型)</summary>
        public string LicenseID { get; set; }

        /// <summary>激活码</summary>
        public string CDKey { get; set; }

        /// <summary>产品实例GUID</summary>
        public string PGUID { get; set; }

        /// <summary>许可状态名</summary>
        public string LicStatus { get; set; }

        /// <summary>许可状态说明</summary>
        public string LicStatusDesc { get; set; }

        /// <summary>
        /// Starts as an empty string; nothing in this class fills it, so a non-empty value comes
        /// from whoever populated the object.
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>安装目录</summary>
        public string InstallPath { get; set; }

        /// <summary>许可名称</summary>
        public string LicenseName { get; set; }

        /// <summary>体验版组织名称</summary>
        public string ExperienceName { get; set; }

        /// <summary>License创建日期</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>License到期日期</summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>服务到期日期</summary>
        public DateTime ServerDate { get; set; }
    }
}
