/*
 * Holds one auto-backup account-set row for a WPF list that binds through MVVM Light's
 * ObservableObject. Most properties are string or bool fields whose setters compare the new value
 * with the stored one and raise PropertyChanged only when it differs, so a bound view refreshes
 * once per real change. AcctVer, HappenTime and IsEvenNum are plain auto-properties that never
 * notify, and AutoStatusDes is computed from the AutoStatus field on each read. No member depends
 * on another being called first; callers just assign values.
 */
using GalaSoft.MvvmLight;
using System;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 自动备份账套实体
    /// </summary>
    public class CloudAutoAcctInfo : ObservableObject
    {
        /// <summary>
        /// Starts null, so the first assignment of any non-null name counts as a change and raises
        /// the event.
        /// </summary>
        private string m_DBName;
        public string DBName
        {
            get { return m_DBName; }
            set
            {
                // String == compares contents, so assigning "A" while "A" is stored returns here
                // without an event; null over null also returns early.
                if (m_DBName == value)
                {
                    return;
                }

                m_DBName = value;
                // The event name is a literal, so renaming the property without changing this
                // string stops bound controls from refreshing.
                RaisePropertyChanged("DBName");
            }
        }

        private string m_AcctName;
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }

                m_AcctName = value;
                RaisePropertyChanged("AcctName");
            }
        }

        /// <summary>
        /// No backing field or notification, so a new value reaches the view only when something
        /// else makes the binding re-read it.
        /// </summary>
        public string AcctVer { get; set; }

        private bool m_AutoStatus;
        public bool AutoStatus
        {
            get { return m_AutoStatus; }
            set
            {
                if (m_AutoStatus == value)
                {
                    return;
                }

                m_AutoStatus = value;
                RaisePropertyChanged("AutoStatus");
            }
        }

        /// <summary>
        /// Read-only text form of AutoStatus, computed on each read: false gives "否", true gives
        /// "是".
        /// </summary>
        public string AutoStatusDes
        {
            get
            {
                if (!this.m_AutoStatus)
                    return "否";
                else
                    return "是";
            }
        }

        private string m_BKPath;
        public string BKPath
        {
            get { return m_BKPath; }
            set
            {
                if (m_BKPath == value)
                {
                    return;
                }

                m_BKPath = value;
                RaisePropertyChanged("BKPath");
            }
        }

        private string m_SpecialFolder;//自定义文件夹
        public string SpecialFolder
        {
            get { return m_SpecialFolder; }
            set
            {
                if (m_SpecialFolder == value)
                {
                    return;
                }

                m_SpecialFolder = value;
                RaisePropertyChanged("SpecialFolder");
            }
        }

        /// <summary>
        /// BKSetTime, BKSetTimeHour and BKSetTimeMin are stored separately as text; setting one
        /// neither changes nor checks the others.
        /// </summary>
        private string m_BKSetTime;
        public string BKSetTime
        {
            get { return m_BKSetTime; }
            set
            {
                if (m_BKSetTime == value)
                {
                    return;
                }

                m_BKSetTime = value;
                RaisePropertyChanged("BKSetTime");
            }
        }

        private string m_BKSetTimeHour;
        public string BKSetTimeHour
        {
            get { return m_BKSetTimeHour; }
            set
            {
                if (m_BKSetTimeHour == value)
                {
                    return;
                }

                m_BKSetTimeHour = value;
                RaisePropertyChanged("BKSetTimeHour");
            }
        }

        private string m_BKSetTimeMin;
        public string BKSetTimeMin
        {
            get { return m_BKSetTimeMin; }
            set
            {
                if (m_BKSetTimeMin == value)
                {
                    return;
                }

                m_BKSetTimeMin = value;
                RaisePropertyChanged("BKSetTimeMin");
            }
        }

        /// <summary>
        /// 云账套备份发生时间
        /// </summary>
        public DateTime HappenTime { get; set; }

        /// <summary>
        /// Kept as a string, unlike HappenTime, so no date format or range is enforced here.
        /// </summary>
        private string m_LastBKTime;
        /// <summary>
        /// 最近一次备份时间
        /// </summary>
        public string LastBKTime
        {
            get { return m_LastBKTime; }
            set
            {
                if (m_LastBKTime == value)
                {
                    return;
                }

                m_LastBKTime = value;
                RaisePropertyChanged("LastBKTime");
            }
        }

        /// <summary>
        /// Starts null until a log line is assigned; like the other setters, an identical text
        /// raises no event.
        /// </summary>
        private string m_LastAutoBakLog;
        /// <summary>
        /// 最近一次日志
        /// </summary>
        public string LastAutoBakLog
        {
            get { return m_LastAutoBakLog; }
            set
            {
                if (m_LastAutoBakLog == value)
                {
                    return;
                }

                m_LastAutoBakLog = value;
                RaisePropertyChanged("LastAutoBakLog");
            }
        }

        /// <summary>
        /// Starts false, the bool default, until a caller sets it.
        /// </summary>
        private bool m_AutoStatusEnabled;

        /// <summary>
        /// 自动状态是否可用
        /// </summary>
        public bool AutoStatusEnabled
        {
            get { return m_AutoStatusEnabled; }
            set
            {
                if (m_AutoStatusEnabled == value)
                {
                    return;
                }

                m_AutoStatusEnabled = value;
                RaisePropertyChanged("AutoStatusEnabled");
            }
        }

        /// <summary>
        /// 是否偶数行（用于背景色标记）
        /// </summary>
        public bool IsEvenNum { get; set; }
    }
}
