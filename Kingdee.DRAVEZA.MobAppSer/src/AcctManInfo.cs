/*
 * Holds one account's details for data binding: identity and version, file path, backup schedule
 * and history fields, company, and a checked flag and a valid flag. Most setters compare the new
 * value with the stored one and raise PropertyChanged only on a real change, passing a literal
 * name. That name must match the property name exactly, or bound views will not refresh. Some
 * properties only store their value and never notify, and a few notify on every assignment.
 * Setting AcctPath can also change IsValid, so those two are linked.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class AcctManInfo : ObservableObject
    {
        string m_AcctID;
        string m_AcctName;
        string m_AcctNumber;
        string m_AcctVer;
        string m_AcctPath;
        string m_AutoBackUpRate;
        string m_AutoBackUpTime;
        string m_AcctCreateTime;
        string m_AcctRecentBackTime;
        string m_Company;
        /// <summary>
        /// This field and m_acctNameTextVisi act as a pair. This one keeps the enum's default
        /// value, which is Visible. The other starts Collapsed, so before any setter runs, only the
        /// block form of the name is shown.
        /// </summary>
        System.Windows.Visibility m_acctNameBlockVisi;
        System.Windows.Visibility m_acctNameTextVisi = System.Windows.Visibility.Collapsed;
        bool m_AcctChecked;
        /// <summary>
        /// Starts true. Only the AcctPath setter and the IsValid setter change it.
        /// </summary>
        bool m_IsValid = true;
        string m_AutoBackLog;
        bool m_IsBatchAutoBackup;
        string m_BackupStatus;
        string m_SettingTime;

        public AcctManInfo()
        {
        }
        public string AcctID
        {
            get { return m_AcctID; }
            set
            {
                // The != test compares strings by value, so assigning an equal string raises no
                // event. Going from null to an empty string still counts as a change.
                if (m_AcctID != value)
                {
                    m_AcctID = value;
                    RaisePropertyChanged("AcctID");
                }
            }
        }
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName");
                }
            }
        }
        public string AcctNumber
        {
            get { return m_AcctNumber; }
            set
            {
                if (m_AcctNumber != value)
                {
                    m_AcctNumber = value;
                    RaisePropertyChanged("AcctNumber");
                }
            }
        }
        public string AcctVer
        {
            get { return m_AcctVer; }
            set
            {
                if (m_AcctVer != value)
                {
                    m_AcctVer = value;
                    RaisePropertyChanged("AcctVer");
                }
            }
        }
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                // This check runs before the equality test, so assigning the same empty path again
                // still clears IsValid. A non-empty path never sets IsValid back to true; only the
                // IsValid setter does that.
                if (string.IsNullOrEmpty(value))
                {
                    IsValid = false;
                }
                if (m_AcctPath != value)
                {
                    m_AcctPath = value;
                    RaisePropertyChanged("AcctPath");
                }
            }
        }
        /// <summary>
        /// Unlike the notifying setters, this setter and the next three only store the value. A
        /// view bound to them keeps showing the old value after they change.
        /// </summary>
        public string AutoBackUpRate
        {
            get { return m_AutoBackUpRate; }
            set
            {
                if (m_AutoBackUpRate != value)
                {
                    m_AutoBackUpRate = value;
                }
            }
        }

        public string AutoBackUpTime
        {
            get { return m_AutoBackUpTime; }
            set
            {
                if (m_AutoBackUpTime != value)
                {
                    m_AutoBackUpTime = value;
                }
            }
        }
        public string AcctCreateTime
        {
            get { return m_AcctCreateTime; }
            set
            {
                if (m_AcctCreateTime != value)
                {
                    m_AcctCreateTime = value;
                }
            }
        }
        public string AcctRecentBackTime
        {
            get { return m_AcctRecentBackTime; }
            set
            {
                if (m_AcctRecentBackTime != value)
                {
                    m_AcctRecentBackTime = value;
                }
            }
        }
        public string Company
        {
            get { return m_Company; }
            set
            {
                if (m_Company != value)
                {
                    m_Company = value;
                    RaisePropertyChanged("Company");
                }
            }
        }
        /// <summary>
        /// The property name is lower-case, and the string passed to RaisePropertyChanged must keep
        /// that exact casing.
        /// </summary>
        public System.Windows.Visibility acctNameBlockVisi
        {
            get { return m_acctNameBlockVisi; }
            set
            {
                if (m_acctNameBlockVisi != value)
                {
                    m_acctNameBlockVisi = value;
                    RaisePropertyChanged("acctNameBlockVisi");
                }
            }
        }
        public System.Windows.Visibility acctNameTextVisi
        {
            get { return m_acctNameTextVisi; }
            set
            {
                if (m_acctNameTextVisi != value)
                {
                    m_acctNameTextVisi = value;
                    RaisePropertyChanged("acctNameTextVisi");
                }
            }
        }
        public bool AcctChecked
        {
            get { return m_AcctChecked; }
            set
            {
                if (m_AcctChecked != value)
                {
                    m_AcctChecked = value;
                    RaisePropertyChanged("AcctChecked");
                }
            }
        }
        public bool IsValid
        {
            get { return m_IsValid; }
            set
            {
                if (m_IsValid != value)
                {
                    m_IsValid = value;
                    RaisePropertyChanged("IsValid");
                }
            }
        }
        /// <summary>
        /// Plain auto-properties: they are read and written without any change event.
        /// </summary>
        public bool IsEvenNum { get; set; }
        public string BackPath { get; set; }
        public string FileName { get; set; }
        public string HappenDay { get; set; }
        public string HappenTime { get; set; }
        public string IsDel { get; set; }
        public string IsAutoBackUp { get; set; }
        public string overday { get; set; }
        public string AutoBackTime { get; set; }
        public string BackupTime { get; set; }

        public string AutoBackLog
        {
            get { return m_AutoBackLog; }
            set
            {
                if (m_AutoBackLog != value)
                {
                    m_AutoBackLog = value;
                    RaisePropertyChanged("AutoBackLog");
                }
            }
        }
        public string Desc { get; set; }

        /// <summary>
        /// There is no equality guard here, so every assignment raises PropertyChanged, even when
        /// the value is unchanged.
        /// </summary>
        public bool IsBatchAutoBackup
        {
            get { return m_IsBatchAutoBackup; }
            set 
            {
                m_IsBatchAutoBackup = value;
                RaisePropertyChanged("IsBatchAutoBackup");
            }
        }
        /// <summary>
        /// 备份状态
        /// </summary>
        public string BackupStatus
        {
            get { return m_BackupStatus; }
            set
            {
                // Each assignment notifies, including one that repeats the current status.
                m_BackupStatus = value;
                RaisePropertyChanged("BackupStatus");
            }
        }
        /// <summary>
        /// 设置时间
        /// </summary>
        public string SettingTime
        {
            get { return m_SettingTime; }
            set
            {
                // Stores the value without notifying, so bound views keep the previous setting
                // time.
                m_SettingTime = value;
            }
        }
    }
}
