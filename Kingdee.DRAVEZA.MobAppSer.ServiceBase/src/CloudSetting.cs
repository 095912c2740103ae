/*
 * Holds the cloud login settings: user name, password, server address and an automatic-login
 * count. As in AcctSetting, the password is kept encrypted through GFunction and decrypted on
 * read.
 */
namespace Kingdee.DRAVEZA.MobAppSer.ServiceBase
{
	using Kingdee.DRAVEZA.MobAppSer.Foundation;
	using System;

	[Serializable]
	public class CloudSetting
	{
        private string m_CloudUserName = "";
        private string m_CloudPwd = "";
        /// <summary>
        /// A new instance uses this address until the caller assigns another.
        /// </summary>
        private string m_CloudServerAddr = "mob.cloudservice.example/KISCloud";
        /// <summary>
        /// Defaults to 3 until set.
        /// </summary>
        private int m_AutoLoginNum = 3;

		public string CloudUserName
		{
			get
			{
                return this.m_CloudUserName;
			}
			set
			{
                this.m_CloudUserName = value;
			}
		}

        public string CloudPwd
        {
            get
            {
                // Decrypts the stored field on each read.
                return Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.AESDecrypt(this.m_CloudPwd);
            }
            set
            {
                this.m_CloudPwd = Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.AESEncrypt(value);
            }
        }

		public string CloudServerAddr
		{
			get
			{
				return this.m_CloudServerAddr;
			}
			set
			{
				// Leading and trailing spaces are trimmed before storing; assigning null throws a
				// NullReferenceException from Trim.
				this.m_CloudServerAddr = value.Trim();
			}
		}

        public int AutoLoginNum
		{
			get
			{
                return this.m_AutoLoginNum;
			}
			set
			{
                this.m_AutoLoginNum = value;
			}
		}
	}
}
