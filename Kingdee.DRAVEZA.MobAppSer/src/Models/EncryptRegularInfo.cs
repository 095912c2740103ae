/*
 * Holds one registered module's licence data as strings for WPF data binding. Setters store the
 * raw value and raise PropertyChanged only on a change, while several getters rewrite what is
 * displayed: an ID of "mb" replaces the site counts with fixed text, and end dates in year 0001
 * show as empty. Because ID raises no notification, changing it after binding does not refresh
 * MaxSiteCount or UsedSiteCount.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 市场专用加密锁/许可证信息
    /// ID 业务编码
    /// ModuleName           字符串          注册名称
    /// MaxSiteCount         字符串          最大并发数
    /// UsedSiteCount        字符串          正在使用并发数
    /// SeviceEndDate        字符串         加密锁到期日期
    /// LicenseEndDate字符串         许可证到期日期
    /// </summary>
    public class EncryptRegularInfo : ObservableObject
    {

        #region 成员变量

        private string m_ModuleName;
        private string m_MaxSiteCount;
        private string m_UsedSiteCount;
        private string m_SeviceEndDate;
        private string m_LicenseEndDate;

        /// <summary>
        /// ID decides what the site-count getters return, so it should be set before those
        /// properties are first read by a binding.
        /// </summary>
        private string m_ID;

        #endregion

        #region 属性定义
        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// ModuleName
        /// </summary>
        public string ModuleName
        {
            get
            {
                return m_ModuleName;
            }
            set
            {
                if (m_ModuleName != value)
                {
                    m_ModuleName = value;
                    RaisePropertyChanged("ModuleName");
                }
            }
        }

        /// <summary>
        /// MaxSiteCount
        /// </summary>
        public string MaxSiteCount
        {
            get
            {
                // For ID "mb" a fixed text is shown whatever count was stored; the stored value is
                // kept and returns once ID changes.
                if (ID == "mb")
                    return "已购买";
                return m_MaxSiteCount;
            }
            set
            {
                // The comparison uses the stored field, not the getter, so the "mb" override has
                // no effect on whether a notification is raised.
                if (m_MaxSiteCount != value)
                {
                    m_MaxSiteCount = value;
                    RaisePropertyChanged("MaxSiteCount");
                }
            }
        }

        /// <summary>
        /// UsedSiteCount
        /// </summary>
        public string UsedSiteCount
        {
            get
            {
                // For ID "mb" the used count displays as an empty string.
                if (ID == "mb")
                    return "";
                return m_UsedSiteCount;
            }
            set
            {
                if (m_UsedSiteCount != value)
                {
                    m_UsedSiteCount = value;
                    RaisePropertyChanged("UsedSiteCount");
                }
            }
        }

        /// <summary>
        /// 加密锁到期日期
        /// </summary>
        public string SeviceEndDate
        {
            get
            {
                if (!string.IsNullOrEmpty(m_SeviceEndDate))
                {
                    // A value starting with "0001" (the year of DateTime.MinValue) counts as no
                    // date; a non-empty value shorter than four characters makes Substring throw.
                    if (m_SeviceEndDate.Substring(0, 4) == "0001")
                        return "";
                }
                // Unlike LicenseEndDate, a null stored value is returned as null here, not as an
                // empty string.
                return m_SeviceEndDate;
            }
            set
            {
                if (m_SeviceEndDate != value)
                {
                    m_SeviceEndDate = value;
                    RaisePropertyChanged("SeviceEndDate");
                }
            }
        }

        /// <summary>
        /// 许可证到期日期
        /// </summary>
        public string LicenseEndDate
        {
            get
            {
                // Null or empty both display as an empty string, so bindings never receive null
                // from this getter.
                if (string.IsNullOrEmpty(m_LicenseEndDate))
                    return "";
                // Same year-0001 rule as SeviceEndDate, e.g. "0001-01-01" shows as "" while
                // "2030-12-31" is returned unchanged.
                if (m_LicenseEndDate.Substring(0, 4) == "0001")
                    return "";
                return m_LicenseEndDate;
            }
            set
            {
                if (m_LicenseEndDate != value)
                {
                    m_LicenseEndDate = value;
                    RaisePropertyChanged("LicenseEndDate");
                }
            }
        }

        #endregion

    }
}
