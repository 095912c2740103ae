/*
 * Holds one user's account fields as bindable string properties. Most setters raise
 * PropertyChanged only when the stored value changes, so bound views refresh without redundant
 * notifications. The Sex and IsAdmin setters also derive display text into SexDesc and IsAdminDesc
 * on every assignment, before their equality check. CanUnbindKDPassport is computed from the
 * stored passport status and admin flag. UserID, OrgID and IsAdminDesc are plain stores that raise
 * no notification.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    using GalaSoft.MvvmLight;
    using System;


    public class UserManInfo : ObservableObject
    {
        #region 字段

        private string m_UserName;
        private string m_UserID = "";
        private string m_Pwd;
        /// <summary>
        /// The default Sex "1" pairs with "女士" here, the same mapping the Sex setter uses, so a new
        /// instance is consistent before any assignment.
        /// </summary>
        private string m_SexDesc = "女士";
        private string m_Sex = "1";
        private string m_EmailOrPhone;
        private string m_KDPassport;
        /// <summary>
        /// A status of "0" makes CanUnbindKDPassport return false.
        /// </summary>
        private string m_KDPassportStatus = "0";
        private string m_UsingStatus ="0";
        /// <summary>
        /// Once set through IsAdmin, this holds only "true" or "false"; CanUnbindKDPassport
        /// compares it against the lowercase "true".
        /// </summary>
        private string m_IsAdmin = "false";
        private string m_CreateTime = "2000-1-1";
        private string m_OrgID = "";

        private bool m_UserChecked;

        #endregion

        public string UserID
        {
            get { return m_UserID; }
            // No PropertyChanged is raised here, so views bound to UserID don't refresh when it
            // changes after binding.
            set
            {
                m_UserID = value;
            }
        }

        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName != value)
                {
                    m_UserName = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }

        public string SexDesc
        {
            get { return m_SexDesc; }
            set
            {
                if (m_SexDesc != value)
                {
                    m_SexDesc = value;
                    this.RaisePropertyChanged("SexDesc");
                }
            }
        }

        public string Sex
        {
            get { return m_Sex; }
            set
            {
                // SexDesc is refreshed even when Sex is reassigned its current value: "0" gives
                // "先生", "1" gives "女士", and anything else, null included, gives "未知".
                switch(value)
                {
                    case "0":
                        this.SexDesc = "先生";
                        break;
                    case "1":
                        this.SexDesc = "女士";
                        break;
                    default:
                        this.SexDesc = "未知";
                        break;
                }
                if (m_Sex != value)
                {
                    m_Sex = value;
                    this.RaisePropertyChanged("Sex");
                }
            }
        }

        public string Password
        {
            get { return m_Pwd; }
            set
            {
                if (m_Pwd != value)
                {
                    m_Pwd = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }

        public string EmailOrPhone
        {
            get { return m_EmailOrPhone; }
            set
            {
                if (m_EmailOrPhone != value)
                {
                    m_EmailOrPhone = value;
                    this.RaisePropertyChanged("EmailOrPhone");
                }
            }
        }

        public string KDPassport
        {
            get { return m_KDPassport; }
            set
            {
                if (m_KDPassport != value)
                {
                    m_KDPassport = value;
                    this.RaisePropertyChanged("KDPassport");
                }
            }
        }

        public string KDPassportStatus
        {
            get { return m_KDPassportStatus; }
            set
            {
                if (m_KDPassportStatus != value)
                {
                    m_KDPassportStatus = value;
                    this.RaisePropertyChanged("KDPassportStatus");
                }
            }
        }

        public string UsingStatus
        {
            get { return m_UsingStatus; }
            set
            {
                if (m_UsingStatus != value)
                {
                    m_UsingStatus = value;
                    this.RaisePropertyChanged("UsingStatus");
                }
            }
        }

        public string IsAdmin
        {
            get { return m_IsAdmin; }
            set
            {
                // Normalizes the input: "1", "true", "TRUE" and "True" all become "true", while
                // any other value, such as "0" or "yes", becomes "false". The value must not be
                // null unless it is "1", because ToUpper is called on it.
                if (value == "1" || value.ToUpper() =="TRUE")
                    value = "true";
                else
                    value = "false";
                // IsAdminDesc goes through its plain setter, so it is rewritten on every
                // assignment but raises no notification.
                this.IsAdminDesc = value == "true" ? "是" : "否";
                if (m_IsAdmin != value)
                {
                    m_IsAdmin = value;
                    this.RaisePropertyChanged("IsAdmin");
                }
            }
        }

        /// <summary>
        /// Stays null until IsAdmin is first assigned, because the "false" default of m_IsAdmin
        /// never passes through the setter.
        /// </summary>
        private string m_IsAdminDesc;
        public string IsAdminDesc
        {
            get { return m_IsAdminDesc; }
            set { m_IsAdminDesc = value; }
        }

        public string CreateTime
        {
            get { return m_CreateTime; }
            set
            {
                if (m_CreateTime != value)
                {
                    m_CreateTime = value;
                    this.RaisePropertyChanged("CreateTime");
                }
            }
        }
        public string OrgID
        {
            get { return m_OrgID; }
            set
            {
                 m_OrgID = value;
            }
        }

        public bool CanUnbindKDPassport
        {
            get
            {
                // Reads the fields directly, and no PropertyChanged is raised for this property.
                // For example, status "1" with admin "false" gives true, while status "0" gives
                // false whatever the admin flag is.
                if (this.m_KDPassportStatus == "0")
                    return false;
                else if (this.m_IsAdmin == "true")
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 添加授权用户时，选中的用户
        /// </summary>
        public bool UserChecked
        {
            get { return m_UserChecked; }
            set
            {
                if (m_UserChecked != value)
                {
                    m_UserChecked = value;
                    this.RaisePropertyChanged("UserChecked");
                }
            }
        }
    }
}
