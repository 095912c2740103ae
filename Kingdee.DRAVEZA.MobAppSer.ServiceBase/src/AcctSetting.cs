/*
 * Holds the settings for one account set: product type, account ID, database name, account name,
 * login user and password. The password property encrypts with GFunction.AESEncrypt when set and
 * decrypts with GFunction.AESDecrypt when read, so the field, and any serialized copy of this
 * object, holds only the encrypted text.
 */
namespace Kingdee.DRAVEZA.MobAppSer.ServiceBase
{
    using System;

    [Serializable]
    public class AcctSetting
    {
        /// <summary>
        /// Has no initializer, so it is null until assigned, unlike the other string fields, which
        /// start empty.
        /// </summary>
        private string m_KISProductVer;

        /// <summary>
        /// A new instance reports KISDeluxe until the caller assigns another product type.
        /// </summary>
        private Kingdee.DRAVEZA.MobAppSer.Foundation.ProductTypeEnum m_PType = Kingdee.DRAVEZA.MobAppSer.Foundation.ProductTypeEnum.KISDeluxe;
        /// <summary>
        /// Starts at -1 rather than 0, so an unset ID differs from any value the caller has stored.
        /// </summary>
        private int m_AcctID = -1;
        private string m_AcctDB = "";
        private string m_AccountName = "";
        private string m_AccountUserName = "";
        private string m_AccountPwd = "";

        public string KISProductVer
        {
            get 
            {
                return m_KISProductVer; 
            }
            set 
            {
                m_KISProductVer = value;
            }
        }

        /// <summary>
        /// KIS产品类型
        /// </summary>
        public Kingdee.DRAVEZA.MobAppSer.Foundation.ProductTypeEnum PType
        {
            get
            {
                return this.m_PType;
            }
            set
            {
                this.m_PType = value;
            }
        }

        /// <summary>
        /// 账套ID
        /// </summary>
        public int AcctID
        {
            get
            {
                return this.m_AcctID;
            }
            set
            {
                this.m_AcctID = value;
            }
        }

        /// <summary>
        /// 账套数据库名称
        /// </summary>
        public string AcctDB
        {
            get
            {
                return this.m_AcctDB;
            }
            set
            {
                this.m_AcctDB = value;
            }
        }

        /// <summary>
        /// 账套名称
        /// </summary>
        public string AccountName
        {
            get
            {
                return this.m_AccountName;
            }
            set
            {
                this.m_AccountName = value;
            }
        }


        /// <summary>
        /// 登录用户
        /// </summary>
        public string AccountUserName
        {
            get
            {
                return m_AccountUserName;
            }
            set
            {
                m_AccountUserName = value;
            }
        }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string AccountPwd
        {
            get
            {
                // Decrypts on every read, so callers get back the plain text they assigned, and
                // the stored field never holds it.
                return Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.AESDecrypt(m_AccountPwd);
            }
            set
            {
                // The value is encrypted before it is stored; the getter above reverses this step.
                m_AccountPwd = Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.AESEncrypt(value);
            }
        }
    }
}
