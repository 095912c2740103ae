/*
 * Holds one account set's details, plus backup-record fields, as an MvvmLight ObservableObject for
 * WPF data binding. The notifying setters compare the old and new value first and call
 * RaisePropertyChanged only when it differs, so assigning the same value again does nothing. Four
 * of the string properties store their value without raising any notification, and the
 * auto-properties at the end never notify. The two Visibility properties start in opposite states
 * (Visible and Collapsed).
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer.Models {
    /// <summary>
    /// 账套对象类。
    /// </summary>
    public class AcctManInfo : ObservableObject {
        public AcctManInfo() : base() { }

        private string m_AcctID;
        /// <summary>
        /// 账套ID。
        /// </summary>
        public string AcctID {
            get { return m_AcctID; }
            set {
                // String == compares by value, so setting an equal string does not raise
                // PropertyChanged and bound controls are not refreshed.
                if (m_AcctID != value) {
                    m_AcctID = value;
                    // The name passed must match the property name exactly, because WPF bindings
                    // look up the changed property by this string; renaming the property without
                    // renaming the literal leaves bound controls stale.
                    RaisePropertyChanged("AcctID");
                }
            }
        }
        private string m_AcctName;
        /// <summary>
        /// 账套名称。
        /// </summary>
        public string AcctName {
            get { return m_AcctName; }
            set {
                if (m_AcctName != value) {
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName");
                }
            }
        }
        private string m_AcctNumber;
        /// <summary>
        /// 账套编码。
        /// </summary>
        public string AcctNumber {
            get { return m_AcctNumber; }
            set {
                if (m_AcctNumber != value) {
                    m_AcctNumber = value;
                    RaisePropertyChanged("AcctNumber");
                }
            }
        }
        private string m_AcctVer;
        /// <summary>
        /// 账套版本
        /// </summary>
        public string AcctVer {
            get { return m_AcctVer; }
            set {
                if (m_AcctVer != value) {
                    m_AcctVer = value;
                    RaisePropertyChanged("AcctVer");
                }
            }
        }
        private string m_AcctPath;
        /// <summary>
        /// 账套路径
        /// </summary>
        public string AcctPath {
            get { return m_AcctPath; }
            set {
                if (m_AcctPath != value) {
                    m_AcctPath = value;
                    RaisePropertyChanged("AcctPath");
                }
            }
        }
        /// <summary>
        /// Unlike the properties above, this setter and the next three raise no PropertyChanged, so
        /// a control bound to them shows only the value present when the binding first read it.
        /// </summary>
        private string m_AutoBackUpRate;
        /// <summary>
        /// 备份频率。
        /// </summary>
        public string AutoBackUpRate {
            get { return m_AutoBackUpRate; }
            set {
                // The comparison only skips the assignment; no notification follows either way.
                if (m_AutoBackUpRate != value)
                    m_AutoBackUpRate = value;
            }
        }
        private string m_AutoBackUpTime;
        /// <summary>
        /// 自动备份时间。
        /// </summary>
        public string AutoBackUpTime {
            get { return m_AutoBackUpTime; }
            set {
                if (m_AutoBackUpTime != value)
                    m_AutoBackUpTime = value;
            }
        }
        private string m_AcctCreateTime;
        /// <summary>
        /// 账套创建时间。
        /// </summary>
        public string AcctCreateTime {
            get { return m_AcctCreateTime; }
            set {
                if (m_AcctCreateTime != value)
                    m_AcctCreateTime = value;
            }
        }
        private string m_AcctRecentBackTime;
        /// <summary>
        /// 账套备份时间。
        /// </summary>
        public string AcctRecentBackTime {
            get { return m_AcctRecentBackTime; }
            set {
                if (m_AcctRecentBackTime != value)
                    m_AcctRecentBackTime = value;
            }
        }
        private string m_Company;
        /// <summary>
        /// 账套公司。
        /// </summary>
        public string Company {
            get { return m_Company; }
            set {
                if (m_Company != value) {
                    m_Company = value;
                    RaisePropertyChanged("Company");
                }
            }
        }
        /// <summary>
        /// Starts Visible while m_acctNameTextVisi starts Collapsed, so by default the block
        /// element is shown and the text element is hidden until a caller flips them.
        /// </summary>
        private System.Windows.Visibility m_acctNameBlockVisi = Visibility.Visible;
        /// <summary>
        /// 名称更改时txt文件可见性。
        /// </summary>
        public Visibility acctNameBlockVisi {
            get { return m_acctNameBlockVisi; }
            set {
                if (m_acctNameBlockVisi != value) {
                    m_acctNameBlockVisi = value;
                    RaisePropertyChanged("acctNameBlockVisi");
                }
            }
        }
        /// <summary>
        /// Default Collapsed; it is the counterpart of m_acctNameBlockVisi, and callers need to
        /// change both to swap which element is shown.
        /// </summary>
        private Visibility m_acctNameTextVisi = Visibility.Collapsed;
        /// <summary>
        /// 名称更改时txt文件可见性。
        /// </summary>
        public Visibility acctNameTextVisi {
            get { return m_acctNameTextVisi; }
            set {
                if (m_acctNameTextVisi != value) {
                    m_acctNameTextVisi = value;
                    RaisePropertyChanged("acctNameTextVisi");
                }
            }
        }
        /// <summary>
        /// Defaults to false, so a newly created account starts unchecked.
        /// </summary>
        private Boolean m_AcctChecked;
        /// <summary>
        /// 账套选中状态。
        /// </summary>
        public Boolean AcctChecked {
            get { return m_AcctChecked; }
            set {
                if (m_AcctChecked != value) {
                    m_AcctChecked = value;
                    RaisePropertyChanged("AcctChecked");
                }
            }
        }
        /// <summary>
        /// 备份路径。
        /// </summary>
        public string BackPath { get; set; }
        /// <summary>
        /// 备份账套文件名。
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 备份日期。
        /// </summary>
        public string HappenDay { get; set; }
        /// <summary>
        /// 备份时间。
        /// </summary>
        public string HappenTime { get; set; }
        /// <summary>
        /// 是否删除。
        /// </summary>
        public string IsDel { get; set; }
        /// <summary>
        /// 备份账套失效期。
        /// </summary>
        public string overday { get; set; }
        /// <summary>
        /// 自动备份时间。
        /// </summary>
        public string AutoBackTime { get; set; }
        /// <summary>
        /// 自动备份路劲日志。
        /// </summary>
        public string AutoBackLog { get; set; }
        /// <summary>
        /// 账套备份描述，
        /// </summary>
        public string Desc { get; set; }
    }
}
