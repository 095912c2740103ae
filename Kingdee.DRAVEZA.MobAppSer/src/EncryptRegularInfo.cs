/*
 * Holds one row of registration details for display. Each setter stores its value and raises
 * PropertyChanged only when the value differs. Two setters also derive display fields:
 * MaxSiteCount fills MaxSiteCountDis, and ServiceEndDate fills ServiceEndDateDis and, near or past
 * the end date, LeaveDays. Both date getters read text that begins with year "0001", the year of
 * DateTime.MinValue, as empty. The day arithmetic uses GUtility.CurrDateTime as the current time.
 */
using System;
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 优化版企业注册信息详情
    /// </summary>
    public class EncryptRegularInfo : ObservableObject
    {
        private int m_SortID = 0;
        private string m_ModuleName;
        private string m_MaxSiteCount;
        private string m_MaxSiteCountDis;
        private string m_UsedSiteCount;
        private string m_ServiceEndDate;
        private string m_ServiceEndDateDis;
        private string m_LeaveDays;
        private string m_GroupName;
        private string m_ERItemType = String.Empty;
        private string m_SubLicSNO = String.Empty;
        public EncryptRegularInfo()
        {
            // The field initialiser already sets 0, so this only restates the starting sort
            // position.
            m_SortID = 0;
        }

        /// <summary>
        /// 注册码ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int SortID
        {
            get { return m_SortID; }
            set
            {
                if (m_SortID != value)
                {
                    m_SortID = value;
                    RaisePropertyChanged("SortID");
                }
            }
        }

        /// <summary>
        /// 模块名称
        /// </summary>
        public string ModuleName
        {
            get { return m_ModuleName; }
            set
            {
                if (m_ModuleName != value)
                {
                    // The stored text gets a leading space, and the inequality test above compares
                    // the incoming value with that prefixed text.
                    m_ModuleName = " " + value;
                    RaisePropertyChanged("ModuleName");
                }
            }
        }

        /// <summary>
        /// 账套总数
        /// </summary>
        public string MaxSiteCount
        {
            get { return m_MaxSiteCount; }
            set
            {
                if (m_MaxSiteCount != value)
                {
                    m_MaxSiteCount = value;
                    // The display value is recomputed before the change is raised, so listeners of
                    // MaxSiteCount already see the matching MaxSiteCountDis.
                    InitiaMaxSiteCountDis(m_MaxSiteCount);
                    RaisePropertyChanged("MaxSiteCount");
                }
            }
        }

        /// <summary>
        /// 账套总数显示
        /// </summary>
        public string MaxSiteCountDis
        {
            get { return m_MaxSiteCountDis; }
            set
            {
                if (m_MaxSiteCountDis != value)
                {
                    m_MaxSiteCountDis = value;
                    RaisePropertyChanged("MaxSiteCountDis");
                }
            }
        }

        /// <summary>
        /// 已用账套数
        /// </summary>
        public string UsedSiteCount
        {
            get { return m_UsedSiteCount; }
            set
            {
                if (m_UsedSiteCount == value)
                {
                    return;
                }

                m_UsedSiteCount = value;
                RaisePropertyChanged("UsedSiteCount");
            }
        }

        /// <summary>
        /// 服务截至日期
        /// </summary>
        public string ServiceEndDate
        {
            get
            {
                // Text longer than four characters that begins with "0001" is treated as no date
                // and read as an empty string. Shorter or other text is returned unchanged.
                if (!string.IsNullOrEmpty(m_ServiceEndDate) && m_ServiceEndDate.Length > 4 && m_ServiceEndDate.Substring(0, 4) == "0001")
                {
                    return "";
                }
                else
                {
                    return m_ServiceEndDate;
                }
            }
            set
            {
                if (m_ServiceEndDate == value)
                {
                    return;
                }

                m_ServiceEndDate = value;
                // ServiceEndDateDis and LeaveDays are derived from the raw value before the change
                // is raised. Text that DateTime.Parse cannot read throws from this setter after
                // the field has already been updated.
                InitiaSeviceEndDateDis(m_ServiceEndDate);
                RaisePropertyChanged("SeviceEndDate");
            }
        }

        /// <summary>
        /// 服务截至日期显示
        /// </summary>
        public string ServiceEndDateDis
        {
            get
            {
                if (!string.IsNullOrEmpty(m_ServiceEndDateDis) && m_ServiceEndDateDis.Length > 4 && m_ServiceEndDateDis.Substring(0, 4) == "0001")
                {
                    return "";
                }
                else
                {
                    return m_ServiceEndDateDis;
                }
            }
            set
            {
                if (m_ServiceEndDateDis == value)
                {
                    return;
                }

                m_ServiceEndDateDis = value;
                RaisePropertyChanged("SeviceEndDateDis");
            }
        }
        /// <summary>
        /// 服务剩余时长
        /// </summary>
        public string LeaveDays
        {
            get
            {
                return m_LeaveDays;
            }
            set
            {
                if (m_LeaveDays == value)
                {
                    return;
                }

                m_LeaveDays = value;
                RaisePropertyChanged("LeaveDays");
            }
        }

        /// <summary>
        /// 账套总数或者用户数
        /// </summary>
        public string GroupName
        {
            get
            {
                return m_GroupName;
            }
            set
            {
                if (m_GroupName == value)
                {
                    return;
                }

                m_GroupName = value;
                RaisePropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// 在线服务类型
        /// </summary>
        public string ERItemType
        {
            get
            {
                return m_ERItemType;
            }
            set
            {
                if (m_ERItemType == value)
                {
                    return;
                }

                m_ERItemType = value;
                RaisePropertyChanged("ERItemType");
            }
        }

        /// <summary>
        /// 子产品
        /// </summary>
        public string SubLicSNO
        {
            get
            {
                return m_SubLicSNO;
            }
            set
            {
                if (m_SubLicSNO == value)
                {
                    return;
                }

                m_SubLicSNO = value;
                RaisePropertyChanged("SubLicSNO");
            }
        }

        private void InitiaSeviceEndDateDis(string serviceEndDate)
        {
            if (string.IsNullOrEmpty(serviceEndDate))
            {
                ServiceEndDateDis = "";
                return;
            }
            // Parsed with the current culture; the display keeps only the date part, formatted as
            // yyyy-MM-dd.
            DateTime serviceEdnDateTime = DateTime.Parse(serviceEndDate);
            serviceEndDate = serviceEdnDateTime.ToString("yyyy-MM-dd");
            // The whole days left are truncated toward zero and then 1 is added. For example, 10.6
            // days ahead gives 10 + 1 = 11, and 5.2 days past gives -5 + 1 = -4.
            int totalDays = (int)(serviceEdnDateTime - GUtility.CurrDateTime).TotalDays + 1;//剩余天数
            // LeaveDays is set only when totalDays is 30 or less; above that it keeps whatever it
            // held before.
            if (totalDays <= 30)
            {
                // Traced cases: 11 shows text 522 with 11. -4 shows text 524 with 4, and 0 also
                // falls to text 524 with 0. -31 or lower shows fixed text 523.
                if (totalDays > 0)
                {
                    LeaveDays = string.Format(GUtility.DisText(522), totalDays);//剩余
                }
                else if (totalDays < -30)
                {
                    LeaveDays = GUtility.DisText(523);//已过期
                }
                else
                {
                    LeaveDays = string.Format(GUtility.DisText(524), Math.Abs(totalDays));//已过期
                }

            }
            else if (this.ID == "402848205c72ec97015c81e5b854671e" && totalDays > 7300)//永久
            {
                // Only for one fixed registration ID with more than 7300 days left: the display
                // shows text 525 instead of a date, and the method returns early.
                this.ServiceEndDateDis = GUtility.DisText(525);//永久
                return;
            }
            // Every other case, including the 30-day window, shows the formatted date.
            this.ServiceEndDateDis = serviceEndDate;
        }

        private void InitiaMaxSiteCountDis(string maxSiteCount)
        {
            if (string.IsNullOrEmpty(maxSiteCount))
            {
                MaxSiteCountDis = "";
                return;
            }
            // int.Parse throws on non-numeric text, and the exception surfaces through the
            // MaxSiteCount setter.
            int count = int.Parse(maxSiteCount);
            // Counts of 300 or more show a fixed unlimited label. For example "300" and "999" give
            // that label, while "25" shows "25".
            if (count >= 300)
            {
                MaxSiteCountDis = "不限";
            }
            else
            {
                MaxSiteCountDis = maxSiteCount;
            }
        }
    }
}
