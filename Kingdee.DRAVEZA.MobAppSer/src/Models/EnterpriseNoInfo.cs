namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 企业号信息实体类
    /// </summary>
    public class EnterpriseNoInfo
    {
        #region Fields

        /// <summary>
        /// 企业号
        /// </summary>
        private string _enterpriseNo;

        /// <summary>
        /// 企业名称
        /// </summary>
        private string _enterpriseName;

        /// <summary>
        /// 原始密码
        /// </summary>
        private string _oldPassword;

        /// <summary>
        /// 密码
        /// </summary>
        private string _password;

        /// <summary>
        /// 邮箱
        /// </summary>
        private string _email;

        /// <summary>
        /// 确认密码
        /// </summary>
        private string _confirmPassword;

        /// <summary>
        /// 联系人
        /// </summary>
        private string _contact;

        /// <summary>
        /// 联系人手机
        /// </summary>
        private string _phone;

        /// <summary>
        /// 是否开通授权交易平台账号
        /// </summary>
        private bool _isBuyed;

        /// <summary>
        /// 开通抢购的提示文本
        /// </summary>
        private string _buyedText;

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化一个<see cref="EnterpriseNoInfo"/>类型的新实例。
        /// </summary>
        public EnterpriseNoInfo()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// 初始化一个<see cref="EnterpriseNoInfo"/>类型的新实例。
        /// </summary>
        /// <param name="enterpriseNo">企业号</param>
        /// <param name="password">密码</param>
        public EnterpriseNoInfo(string enterpriseNo, string password)
        {
            // After the default constructor, EnterpriseNo and Password are "" while the other
            // strings are null. No properties in this class raise change notifications, so views
            // bound to it will not see later changes.
            this.EnterpriseNo = enterpriseNo;
            this.Password = password;
        }

        #endregion

        #region Properties

        /// <summary>
        /// 获取或设置企业号
        /// </summary>
        public string EnterpriseNo
        {
            get { return _enterpriseNo; }
            set { _enterpriseNo = value; }
        }

        /// <summary>
        /// 获取或设置企业名称
        /// </summary>
        public string EnterpriseName
        {
            get { return _enterpriseName; }
            set { _enterpriseName = value; }
        }

        /// <summary>
        /// 获取或设置原始密码
        /// </summary>
        public string OldPassword
        {
            get { return _oldPassword; }
            set { _oldPassword = value; }
        }

        /// <summary>
        /// 获取或设置密码
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// 获取或设置邮箱
        /// </summary>
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        /// <summary>
        /// 获取或设置确认密码
        /// </summary>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            // Stored as given; nothing here compares it with Password.
            set { _confirmPassword = value; }
        }

        /// <summary>
        /// 获取或设置联系人
        /// </summary>
        public string Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }


        /// <summary>
        /// 获取或设置联系人手机
        /// </summary>
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        /// <summary>
        /// 获取或设置是否开通授权交易平台账号
        /// </summary>
        public bool IsBuyed
        {
            get { return _isBuyed; }
            // Defaults to false until set.
            set { _isBuyed = value; }
        }

        /// <summary>
        /// 获取或设置开通抢购的提示文本
        /// </summary>
        public string BuyedText
        {
            get { return _buyedText; }
            set { _buyedText = value; }
        }

        #endregion
    }
}
