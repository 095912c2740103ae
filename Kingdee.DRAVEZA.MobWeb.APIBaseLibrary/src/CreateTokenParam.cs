/*
 * Carries the string inputs for creating a token as plain get/set properties over private fields;
 * nothing validates or links the values, so each property holds exactly what the caller last set.
 */
namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// 创建Token的参数
    /// </summary>
    public class CreateTokenParam
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CreateTokenParam()
        {
            // Every field starts as an empty string, so each property of a freshly built instance
            // reads "" rather than null until a caller assigns it.
            this.m_AppID = "";
            this.m_NetID = "";
            this.m_AcctDBName = "";
            this.m_AppID = "";
            this.m_EquipmentID = "";
            this.m_OpenID = "";
        }

        /// <summary>
        /// 应用标识
        /// </summary>
        private string m_AppID;
        public string AppID
        {
            get { return this.m_AppID; }
            // The setter stores any value as given, including null, replacing the empty default
            // from the constructor.
            set { this.m_AppID = value; }
        }

        /// <summary>
        /// 外网编码
        /// </summary>
        private string m_NetID;
        public string NetID
        {
            get { return this.m_NetID; }
            set { this.m_NetID = value; }
        }
        /// <summary>
        /// 微信openid等
        /// </summary>
        private string m_OpenID;

        public string OpenID
        {
            get { return this.m_OpenID; }
            set { this.m_OpenID = value; }
        }

        /// <summary>
        /// 账套名称
        /// </summary>
        private string m_AcctDBName;
        public string AcctDBName
        {
            get { return this.m_AcctDBName; }
            set { this.m_AcctDBName = value; }
        }

        /// <summary>
        /// 设备信息
        /// </summary>
        private string m_EquipmentID;
        public string EquipmentID
        {
            get { return this.m_EquipmentID; }
            // Like the other setters, it does no trimming or checking, so the getter returns the
            // caller's equipment text unchanged.
            set { this.m_EquipmentID = value; }
        }
    }
}
