/*
 * Holds one device-binding record for display in a data-bound view. Built on MvvmLight's
 * ObservableObject, it raises PropertyChanged only from some setters, and only when the new string
 * differs from the stored one. The other setters just store the value, so a bound view does not
 * refresh when those change after binding. Two backing fields start as empty strings and the rest
 * start as null, which affects what a view shows before anything is assigned.
 */
using GalaSoft.MvvmLight;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Windows;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 网-客户端绑定设备绑定明细
    /// </summary>
    public class EncryptBindUserEqInfo : ObservableObject
    {
        private string m_BindID;
        /// <summary>
        /// 编码
        /// </summary>
        public string BindID
        {
            get
            {
                return m_BindID;
            }
            set
            {
                // Stores the value without raising PropertyChanged, so a control bound to BindID
                // keeps its old text if this is set after binding; SubLicSNO, EncryptID and
                // EncryptType behave the same way.
                m_BindID = value;
            }
        }

        private string m_SubLicSNO;
        public string SubLicSNO
        {
            get
            {
                return m_SubLicSNO;
            }
            set
            {
                m_SubLicSNO = value;
            }
        }
        private string m_EncryptID;
        public string EncryptID
        {
            get
            {
                return m_EncryptID;
            }
            set
            {
                m_EncryptID = value;
            }
        }


        private string m_YZJUser;
        public string YZJUser
        {
            get
            {
                return m_YZJUser;
            }
            set
            {
                // C# string != compares by value, so assigning equal text (for example "abc" over
                // "abc") raises no notification; null to null is also treated as unchanged.
                if (m_YZJUser != value)
                {
                    m_YZJUser = value;
                    this.RaisePropertyChanged("YZJUser");
                }
            }
        }

        private string m_WorkStationName;
        /// <summary>
        /// 工作站名称
        /// </summary>
        public string WorkStationName
        {
            get
            {
                return m_WorkStationName;
            }
            set
            {
                if (m_WorkStationName != value)
                {
                    m_WorkStationName = value;
                    this.RaisePropertyChanged("WorkStationName");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so a reader sees "" until a value is
        /// assigned.
        /// </summary>
        private string m_EncryptType = string.Empty;
        /// <summary>
        /// 绑定类型
        /// </summary>
        public string EncryptType
        {
            get
            {
                return m_EncryptType;
            }
            set
            {
                m_EncryptType = value;
            }
        }

        /// <summary>
        /// Also starts as "", so the first assignment of "" is a no-op and raises nothing, while
        /// assigning null then raises EqForbidden.
        /// </summary>
        private string m_EqForbidden = string.Empty;
        public string EqForbidden
        {
            get
            {
                return m_EqForbidden;
            }
            set
            {
                // Early return has the same effect as the != guard in the other setters: notify
                // only on a real change.
                if (m_EqForbidden == value)
                {
                    return;
                }
                m_EqForbidden = value;
                this.RaisePropertyChanged("EqForbidden");
            }
        }

        private string m_LastOpDate;
        /// <summary>
        /// 最近操作时间
        /// </summary>
        public string LastOpDate
        {
            get
            {
                return m_LastOpDate;
            }
            set
            {
                if (m_LastOpDate != value)
                {
                    m_LastOpDate = value;
                    this.RaisePropertyChanged("LastOpDate");
                }
            }
        }

        private string m_LicName;
        /// <summary>
        /// 许可名称
        /// </summary>
        public string LicName
        {
            get
            {
                return m_LicName;
            }
            set
            {
                if (m_LicName != value)
                {
                    m_LicName = value;
                    this.RaisePropertyChanged("LicName");
                }
            }
        }
    }
}
