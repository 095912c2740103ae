using System;

namespace Kingdee.DRAVEZA.UESystemSer.Foundation
{
    /// <summary>
    /// UE版服务配置信息(以二进制方式保存在Server.cfg中)
    /// </summary>
    [Serializable]
    public class ServiceConfig
    {
        /// <summary>
        /// 产品实例ID
        /// </summary>
        public string PID { get; set; }
    }
}
