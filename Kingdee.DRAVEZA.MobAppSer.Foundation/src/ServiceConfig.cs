/*
 * Holds the service's settings as one serializable object. Binary serialization writes its fields,
 * so the password is stored as the encrypted text kept in its backing field, while callers read
 * and write plain text through the property. Only the cloud settings and the cloud server address
 * have initial values; the other properties stay null until set.
 */
using System;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 服务配置信息(以二进制方式保存在程序目录的Server.cfg中)
    /// </summary>
    [Serializable]
    public class ServiceConfig
    {
        /// <summary>
        /// Set here so CloudCfg is not null on a freshly built instance; the setter can still
        /// replace it with any value, including null.
        /// </summary>
        private CloudSetting m_CloudCfg = new CloudSetting();
        /// <summary>
        /// 企业号设置
        /// </summary>
        public CloudSetting CloudCfg
        {
            get { return m_CloudCfg; }
            set { m_CloudCfg = value; }
        }

        private string m_CloudServerAddr = "mob.cloudservice.example/KISCloud";
        /// <summary>
        /// 企业号云服务器地址
        /// </summary>
        public string CloudServerAddr
        {
            get { return m_CloudServerAddr; }
            set { m_CloudServerAddr = value; }
        }

        /// <summary>
        /// 云之家服务器地址
        /// </summary>
        public string KDCMCloudServerAddr { get; set; }

        /// <summary>
        /// 产品实例ID
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginName { get; set; }

        private string m_LoginPWD = "";
        /// <summary>
        /// 登录密码(AES加密后保存)
        /// </summary>
        public string LoginPWD
        {
            // Every read decrypts the stored text and every write encrypts the new value, so the
            // field only ever holds the encrypted form, and each read runs decryption again.
            get { return GFunction.AESDecrypt(m_LoginPWD); }
            set { m_LoginPWD = GFunction.AESEncrypt(value); }
        }

        public string OrgID { get; set; }
        public string OrgName { get; set; }
        public string OrgSecret { get; set; }
        public string OrgCreator { get; set; }
        public string NetID { get; set; }
        public string LoginUID { get; set; }
        public string LoginSex { get; set; }
        public string LoginRealName { get; set; }
        public string InstanceName { get; set; }
        public string EID { get; set; }
        public string CloudProdCode { get; set; }
        public string CloudProId { get; set; }
        public string BindShieldId { get; set; }
    }
}
