/*
 * Holds enterprise account details and announces changes through INotifyPropertyChanged. The
 * details are the number, name, old, new and confirmation passwords, email, contact, phone, and a
 * purchase flag with its text. Each setter compares the incoming value with its backing field.
 * Only when they differ does it store the value and call RaisePropertyChanged with the property's
 * name, which fires PropertyChanged if any handler is attached. The constructors route through
 * these same setters, so EnterpriseNo and Password start as empty strings while the other text
 * fields stay null and IsBuyed is false.
 */
using System.ComponentModel;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// Bindings or other listeners subscribe to PropertyChanged to learn which property changed;
    /// the instance itself is passed as the sender.
    /// </summary>
    public  class EnterpriseNoInfoBak : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// 企业号
        /// </summary>
        private string mEnterpriseNo;

        /// <summary>
        /// 企业名称
        /// </summary>
        private string mEnterpriseName;

        /// <summary>
        /// 原始密码
        /// </summary>
        private string mOldPassword;

        /// <summary>
        /// 密码
        /// </summary>
        private string mPassword;

        /// <summary>
        /// 邮箱
        /// </summary>
        private string mEmail;

        /// <summary>
        /// 确认密码
        /// </summary>
        private string mConfirmPassword;

        /// <summary>
        /// 联系人
        /// </summary>
        private string mContact;

        /// <summary>
        /// 联系人手机
        /// </summary>
        private string mPhone;

        /// <summary>
        /// 是否开通授权交易平台账号
        /// </summary>
        private bool mIsBuyed;

        /// <summary>
        /// 开通抢购的提示文本
        /// </summary>
        private string mBuyedText;

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化一个<see cref="EnterpriseNoInfoBak"/>类型的新实例。
        /// </summary>
        public EnterpriseNoInfoBak()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// 初始化一个<see cref="EnterpriseNoInfoBak"/>类型的新实例。
        /// </summary>
        /// <param name="enterpriseNo">企业号</param>
        /// <param name="password">密码</param>
        public EnterpriseNoInfoBak(string enterpriseNo, string password)
        {
            // These assignments go through the notifying setters; because "" differs from the null
            // field, each call reaches RaisePropertyChanged, but no handler can be attached yet,
            // so nothing is raised unless a derived class overrides that method.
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
            get { return mEnterpriseNo; }
            set
            {
                // String != compares contents ordinally, so assigning "A" twice raises one event,
                // while switching between null and "" counts as a change and raises another.
                if (mEnterpriseNo != value)
                {
                    mEnterpriseNo = value;
                    // The name passed must match the property's name exactly, because listeners
                    // match on this text; renaming the property without updating the string leaves
                    // them listening for a name that no longer arrives.
                    this.RaisePropertyChanged("EnterpriseNo");
                }
            }
        }

        /// <summary>
        /// 获取或设置企业名称
        /// </summary>
        public string EnterpriseName
        {
            get { return mEnterpriseName; }
            set
            {
                if (mEnterpriseName != value)
                {
                    mEnterpriseName = value;
                    this.RaisePropertyChanged("EnterpriseName");
                }
            }
        }

        /// <summary>
        /// 获取或设置原始密码
        /// </summary>
        public string OldPassword
        {
            get { return mOldPassword; }
            set
            {
                if (mOldPassword != value)
                {
                    mOldPassword = value;
                    this.RaisePropertyChanged("OldPassword");
                }
            }
        }

        /// <summary>
        /// 获取或设置密码
        /// </summary>
        public string Password
        {
            get { return mPassword; }
            set
            {
                if (mPassword != value)
                {
                    mPassword = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// 获取或设置邮箱
        /// </summary>
        public string Email
        {
            get { return mEmail; }
            set
            {
                if (mEmail != value)
                {
                    mEmail = value;
                    this.RaisePropertyChanged("Email");
                }
            }
        }

        /// <summary>
        /// 获取或设置确认密码
        /// </summary>
        public string ConfirmPassword
        {
            get { return mConfirmPassword; }
            set
            {
                if (mConfirmPassword != value)
                {
                    mConfirmPassword = value;
                    this.RaisePropertyChanged("ConfirmPassword");
                }
            }
        }

        /// <summary>
        /// 获取或设置联系人
        /// </summary>
        public string Contact
        {
            get { return mContact; }
            set
            {
                if (mContact != value)
                {
                    mContact = value;
                    this.RaisePropertyChanged("Contact");
                }
            }
        }


        /// <summary>
        /// 获取或设置联系人手机
        /// </summary>
        public string Phone
        {
            get { return mPhone; }
            set
            {
                if (mPhone != value)
                {
                    mPhone = value;
                    this.RaisePropertyChanged("Phone");
                }
            }
        }

        /// <summary>
        /// 获取或设置是否开通授权交易平台账号
        /// </summary>
        public bool IsBuyed
        {
            get { return mIsBuyed; }
            set
            {
                // The same rule holds for the bool flag: setting false on a new instance raises
                // nothing, because false is already the default.
                if (mIsBuyed != value)
                {
                    mIsBuyed = value;
                    this.RaisePropertyChanged("IsBuyed");
                }
            }
        }

        /// <summary>
        /// 获取或设置开通抢购的提示文本
        /// </summary>
        public string BuyedText
        {
            get { return mBuyedText; }
            set
            {
                if (mBuyedText != value)
                {
                    mBuyedText = value;
                    this.RaisePropertyChanged("BuyedText");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns this same instance with its current values; it reads nothing and changes
        /// nothing.
        /// </summary>
        public EnterpriseNoInfoBak LoadLastLoginInfo()
        {
            return this;
        }

        #endregion

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// 属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性变化事件（尽量访问直接函数或者接口）
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        internal virtual void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the check makes the call a no-op instead
            // of throwing.
            if (PropertyChanged != null)
            {
                // The event arguments carry only the property name; handlers get this instance as
                // sender and must read the new value themselves.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
