/*
 * Holds one user record for data binding. Most setters raise PropertyChanged only when the value
 * changes. The Sex and IsAdmin setters also normalize or map their input and write a description
 * taken from GUtility.DisText. CanUnbindKDPassport is computed from the passport status and the
 * admin flag each time it is read. UserID, OrgID, IsAdminDesc and IsEvenNum change without any
 * event. Every string field except the user name, password, contact and passport starts with a
 * non-null default.
 */
using System;
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class UserManInfo : ObservableObject
    {
        string m_UserID = "";
        string m_UserName;
        string m_Pwd;
        string m_EmailOrPhone;
        /// <summary>
        /// This initial description lasts only until the Sex setter runs, which replaces it with
        /// text from DisText.
        /// </summary>
        string m_SexDesc="女士";
        string m_Sex = "1";
        string m_KDPassport;
        string m_KDPassportStatus = "0";
        /// <summary>
        /// Held as the string "true" or "false", not as a bool. The IsAdmin setter normalizes every
        /// input to one of these two.
        /// </summary>
        string m_IsAdmin = "false";
        string m_CreateTime = "2000-1-1";
        bool m_UserChecked;
        string m_OrgID = "";

        public UserManInfo()
        {
        }
        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                // There is no equality check and no change event, unlike most setters here.
                m_UserID = value;
            }
        }
        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName!=value)
                {
                    m_UserName = value;
                    RaisePropertyChanged("UserName");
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
                    RaisePropertyChanged("SexDesc");
                }
            }
        }
        public string Sex
        {
            get { return m_Sex; }
            set
            {
                // This runs before the equality check, so assigning the same code again still
                // refreshes SexDesc. Example: "0" uses text entry 526, "1" uses entry 527, and
                // anything else, such as "2" or "", uses entry 528.
                switch (value)
                {
                    case "0":
                        this.SexDesc = GUtility.DisText(526);
                        break;
                    case "1":
                        this.SexDesc = GUtility.DisText(527);
                        break;
                    default:
                        this.SexDesc = GUtility.DisText(528);
                        break;
                }
                if (m_Sex != value)
                {
                    m_Sex = value;
                    RaisePropertyChanged("Sex");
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
                    RaisePropertyChanged("Password");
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
                    RaisePropertyChanged("EmailOrPhone");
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
                    RaisePropertyChanged("KDPassport");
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
                    RaisePropertyChanged("KDPassportStatus");
                }
            }
        }

        public string IsAdmin
        {
            get { return m_IsAdmin; }
            set
            {
                // Example: "1", "true", "True" and "TRUE" become "true", while "0", "yes" and ""
                // become "false".
                if (value=="1"||value.ToUpper()=="TRUE")
                {
                    value = "true";
                }
                else
                {
                    value = "false";
                }
                if (value == "true")
                {
                    // IsAdminDesc is rewritten on every assignment, even when the flag is
                    // unchanged, and raises no event.
                    IsAdminDesc = GUtility.DisText(94);
                }
                else
                {
                    IsAdminDesc = GUtility.DisText(95);
                }
                if (m_IsAdmin != value)
                {
                    m_IsAdmin = value;
                    RaisePropertyChanged("IsAdmin");
                }
            }
        }

        public string IsAdminDesc { get; set; }
        public string CreateTime
        {
            get { return m_CreateTime; }
            set 
            {
                if (m_CreateTime!=value)
                {
                    m_CreateTime = value;
                    RaisePropertyChanged("CreateTime");
                }
            }
        }
        
        /// <summary>
        /// A passport status of "0" or an admin user gives false. For example, status "1" with
        /// IsAdmin "false" gives true. No event is raised when either input changes.
        /// </summary>
        public bool CanUnbindKDPassport
        {
            get 
            {
                if (m_KDPassportStatus=="0")
                {
                    return false;
                }
                if (m_IsAdmin=="true")
                {
                    return false;
                }
                return true;
            }
        }

        public string OrgID
        {
            get { return m_OrgID; }
            set
            {
                // Stored without an equality check or change event.
                m_OrgID = value;
            }
        }
        public bool UserChecked
        {
            get { return m_UserChecked; }
            set
            {
                if (m_UserChecked != value)
                {
                    m_UserChecked = value;
                    RaisePropertyChanged("UserChecked");
                }
            }
        }
        /// <summary>
        /// A plain flag with no change event.
        /// </summary>
        public bool IsEvenNum { get; set; }
    }
}
