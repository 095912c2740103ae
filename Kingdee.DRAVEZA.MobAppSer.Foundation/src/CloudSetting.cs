/*
 * Holds a cloud account's display name, user name and password, keeping the password inside the
 * object only in AES-encrypted form.
 */
using System;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Xml.Serialization;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 云账号设置信息
    /// </summary>
    [Serializable]
    public class CloudSetting
    {

        private string m_CloudDisplayName = "";
        /// <summary>
        /// 获取或设置登录名
        /// </summary>
        public string CloudDisplayName
        {
            get { return m_CloudDisplayName; }
            set { m_CloudDisplayName = value; }
        }

        private string m_CloudUserName = "";
        /// <summary>
        /// 获取或设置用户名
        /// </summary>
        public string CloudUserName 
        {
            get { return m_CloudUserName; }
            set { m_CloudUserName = value; }
        }

        /// <summary>
        /// Holds ciphertext and is written and read only through CloudPwd.
        /// </summary>
        private string m_CloudPwd = "";
        /// <summary>
        /// 获取或设置密码(AES加密后字符串)
        /// </summary>
        public string CloudPwd
        {
            // Decrypts on every read, so callers get the plain password back.
            get { return GFunction.AESDecrypt(m_CloudPwd); }
            // Encrypts on assignment, so the plain value is never stored in the field.
            set { m_CloudPwd = GFunction.AESEncrypt(value); }
        }
    }
}
