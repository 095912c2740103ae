/*
 * Backs a WPF form that creates a new account set. Bound properties hold the form's values, and
 * MvvmLight relay commands route clicks and selection changes into private handlers. Those
 * handlers store the chosen voucher group, taxpayer type and account system directly in fields.
 * CreateNewAcct runs CheckValid and then starts the single BackgroundWorker. DoWork packs every
 * value into a string dictionary and passes it, together with the worker, to
 * GUtility.PlatBizExtend.CreateNewAcct. The outcome reaches RunWorkerCompleted through the bOK and
 * smsg fields; that handler logs the chosen options, shows the result and sends a close message.
 */
#pragma warning disable 1591

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    using Kingdee.DRAVEZA.MobAppSer.KCloud;
    using Kingdee.DRAVEZA.MobAppSer.SSHService;
    using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL.Model;
    using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL.SQLDAL;
    using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL.Utility;
    using Kingdee.DRAVEZA.MobWeb.Utility;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System.ComponentModel;

    /// <summary>
    /// The notifying setters below pass broadcast true to RaisePropertyChanged, so MvvmLight also
    /// sends each change as a property-changed message through its messenger, in addition to
    /// raising PropertyChanged.
    /// </summary>
    public class NewAcctModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// 后台worker
        /// </summary>
        private BackgroundWorker bkWorker = new BackgroundWorker();

        /// <summary>
        /// 消息提示
        /// </summary>
        private string smsg = string.Empty;

        /// <summary>
        /// 是否创建成功
        /// </summary>
        private bool bOK = false;

        /// <summary>
        /// 是否不使用账套体系
        /// </summary>
        private bool bnoAcctType = false;

        /// <summary>
        /// 账套提示
        /// </summary>
        private string m_AcctTips = string.Empty;

        /// <summary>
        /// 建账进度值
        /// </summary>
        private int m_pgValue = 0;

        /// <summary>
        /// 进度条是否可见
        /// </summary>
        private Visibility m_pgVisible = Visibility.Collapsed;

        /// <summary>
        /// 账套名
        /// </summary>
        private string m_AcctName = string.Empty;

        /// <summary>
        /// 数据库路径
        /// </summary>
        private string m_AcctPath = string.Empty;

        /// <summary>
        /// 账套号
        /// </summary>
        private string m_AcctNum = string.Empty;

        /// <summary>
        /// 企业名称
        /// </summary>
        private string m_OrgName = string.Empty;

        /// <summary>
        /// 电话
        /// </summary>
        private string m_Phone = string.Empty;

        /// <summary>
        /// 地址
        /// </summary>
        private string m_Address = string.Empty;

        /// <summary>
        /// 税率
        /// </summary>
        private string m_TaxRate = string.Empty;

        /// <summary>
        /// 本位币名称
        /// </summary>
        private string m_CurrencyName = "人民币";

        /// <summary>
        /// 本位币代码
        /// </summary>
        private string m_CurrencyNo = "RMB";

        /// <summary>
        /// 本位币小数位
        /// </summary>
        private string m_CurrencyScale = "2";

        /// <summary>
        /// 账套体系
        /// </summary>
        private Dictionary<int, string> m_AcctSys = null;

        /// <summary>
        /// 凭证字类型
        /// 0 记
        /// 1 收支
        /// 2 现收
        /// 3 都不限
        /// </summary>
        private int m_AcctGroup = 0;

        /// <summary>
        /// 纳税人类型
        /// 0 一般纳税人
        /// 1 小规模纳税人
        /// -1 未选择
        /// </summary>
        private int m_TaxType = 0;

        /// <summary>
        /// 账套体系
        /// </summary>
        private int m_AcctType = 1;

        /// <summary>
        /// 启用年份
        /// </summary>
        private string m_StartYear = string.Empty;

        /// <summary>
        /// 启用会计期
        /// </summary>
        private string m_StartPeriod = string.Empty;

        /// <summary>
        /// 会计期数
        /// </summary>
        private string m_PeriodCount = "12";

        /// <summary>
        /// 日期
        /// </summary>
        private string m_PeriodDates = string.Empty;

        /// <summary>
        /// 建账步骤
        /// </summary>
        private string m_lStep = string.Empty;

        /// <summary>
        /// Backing field for SPeriod. DoWork sends this value under the StartPeriod key, using "1"
        /// when it is empty. The StartPeriod property that Loaded fills is not what gets sent.
        /// </summary>
        private string m_SPeriod = string.Empty;

        /// <summary>
        /// Starts true. CreateNewAcct sets it false just before starting the worker, and
        /// RunWorkerCompleted sets it true again, so bindings on can3Visi track whether a creation
        /// is running.
        /// </summary>
        private bool m_can3Visi = true;

        /// <summary>
        /// 建账年期
        /// </summary>
        private string m_YearPeriod = string.Empty;

        /// <summary>
        /// 账户性质
        /// </summary>
        private string m_Nature = string.Empty;

        #endregion

        public NewAcctModel()
        {
            // Commands are created first so they exist before any binding reads them. The worker
            // handlers are attached only here, so every creation attempt on this instance reuses
            // the same worker.
            BingNewAcctCommand();
            // Both values equal the field initializers, so these setters see no change and raise
            // nothing.
            pgValue = 0;
            pgVisible = Visibility.Collapsed;
            // Must be true, otherwise a ReportProgress call on the worker handed to the platform
            // call would throw InvalidOperationException.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        #region PropertyBinding

        /// <summary>
        /// Status text for the running creation. DoWork sets a starting message, and each progress
        /// report then replaces it.
        /// </summary>
        public string AcctTips
        {
            get
            {
                return m_AcctTips;
            }
            set
            {
                if (m_AcctTips != value)
                {
                    string oldValue = m_AcctTips;
                    m_AcctTips = value;
                    this.RaisePropertyChanged("AcctTips", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Holds the latest percentage copied from a progress report.
        /// </summary>
        public int pgValue
        {
            get
            {
                return m_pgValue;
            }
            set
            {
                if (m_pgValue != value)
                {
                    int oldValue = m_pgValue;
                    m_pgValue = value;
                    this.RaisePropertyChanged("pgValue", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Collapsed until DoWork sets it to Visible. Nothing in this class collapses it again.
        /// </summary>
        public System.Windows.Visibility pgVisible
        {
            get
            {
                return m_pgVisible;
            }
            set
            {
                if (m_pgVisible != value)
                {
                    System.Windows.Visibility oldValue = m_pgVisible;
                    m_pgVisible = value;
                    this.RaisePropertyChanged("pgVisible", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Like the other notifying properties, the setter compares with != (ordinal for strings).
        /// It raises only on a real change and passes both the old and new values.
        /// </summary>
        public string AcctName
        {
            get
            {
                return m_AcctName;
            }
            set
            {
                if (m_AcctName != value)
                {
                    string oldValue = m_AcctName;
                    m_AcctName = value;
                    this.RaisePropertyChanged("AcctName", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Loaded fills this with GetDefaultDBPath. CheckValid requires that the directory exist
        /// when validation runs.
        /// </summary>
        public string AcctPath
        {
            get
            {
                return m_AcctPath;
            }
            set
            {
                if (m_AcctPath != value)
                {
                    string oldValue = m_AcctPath;
                    m_AcctPath = value;
                    this.RaisePropertyChanged("AcctPath", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// CheckValid requires a leading ASCII letter followed only by ASCII letters, digits or
        /// underscores. The value must not be "USER" in any letter case and must not already exist
        /// as an account number.
        /// </summary>
        public string AcctNum
        {
            get
            {
                return m_AcctNum;
            }
            set
            {
                if (m_AcctNum != value)
                {
                    string oldValue = m_AcctNum;
                    m_AcctNum = value;
                    this.RaisePropertyChanged("AcctNum", oldValue, value, true);
                }
            }
        }

        public string OrgName
        {
            get
            {
                return m_OrgName;
            }
            set
            {
                if (m_OrgName != value)
                {
                    string oldValue = m_OrgName;
                    m_OrgName = value;
                    this.RaisePropertyChanged("OrgName", oldValue, value, true);
                }
            }
        }

        public string Phone
        {
            get
            {
                return m_Phone;
            }
            set
            {
                if (m_Phone != value)
                {
                    string oldValue = m_Phone;
                    m_Phone = value;
                    this.RaisePropertyChanged("Phone", oldValue, value, true);
                }
            }
        }

        public string Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                if (m_Address != value)
                {
                    string oldValue = m_Address;
                    m_Address = value;
                    this.RaisePropertyChanged("Address", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Kept as text. CheckValid accepts an empty value or an integer from 0 to 100. The
        /// taxpayer radio buttons overwrite it with "17" or "3".
        /// </summary>
        public string TaxRate
        {
            get
            {
                return m_TaxRate;
            }
            set
            {
                if (m_TaxRate != value)
                {
                    string oldValue = m_TaxRate;
                    m_TaxRate = value;
                    this.RaisePropertyChanged("TaxRate", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// This property and the two after it get their defaults from field initializers; Loaded
        /// does not reset them.
        /// </summary>
        public string CurrencyName
        {
            get
            {
                return m_CurrencyName;
            }
            set
            {
                if (m_CurrencyName != value)
                {
                    string oldValue = m_CurrencyName;
                    m_CurrencyName = value;
                    this.RaisePropertyChanged("CurrencyName", oldValue, value, true);
                }
            }
        }

        public string CurrencyNo
        {
            get
            {
                return m_CurrencyNo;
            }
            set
            {
                if (m_CurrencyNo != value)
                {
                    string oldValue = m_CurrencyNo;
                    m_CurrencyNo = value;
                    this.RaisePropertyChanged("CurrencyNo", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Text that CheckValid requires to be digits with a value from 0 to 4.
        /// </summary>
        public string CurrencyScale
        {
            get
            {
                return m_CurrencyScale;
            }
            set
            {
                if (m_CurrencyScale != value)
                {
                    string oldValue = m_CurrencyScale;
                    m_CurrencyScale = value;
                    this.RaisePropertyChanged("CurrencyScale", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Loaded replaces this with the dictionary from GetAccSys. The combo selection itself is
        /// stored as a position in m_AcctType, not as a key of this dictionary.
        /// </summary>
        public Dictionary<int, string> AcctSys
        {
            get
            {
                return m_AcctSys;
            }
            set
            {
                if (m_AcctSys != value)
                {
                    var oldValue = m_AcctSys;
                    m_AcctSys = value;
                    this.RaisePropertyChanged("AcctSys", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Unlike the properties above, these three plain properties raise no change notification.
        /// The conditional in each getter returns the field in both branches, and the click
        /// handlers write the fields directly.
        /// </summary>
        public int AcctGroup
        {
            get
            {
                return m_AcctGroup == 0 ? 0 : m_AcctGroup;
            }
            set
            {
                m_AcctGroup = value;
            }
        }

        /// <summary>
        /// Holds 0, 1 or -1 as written by TaxTypeClick. RunWorkerCompleted logs a different label
        /// for each.
        /// </summary>
        public int TaxType
        {
            get
            {
                return m_TaxType == 0 ? 0 : m_TaxType;
            }
            set
            {
                m_TaxType = value;
            }
        }

        /// <summary>
        /// The combo box's SelectedIndex plus one, so the default 1 corresponds to the first entry.
        /// </summary>
        public int AcctType
        {
            get
            {
                return m_AcctType == 0 ? 0 : m_AcctType;
            }
            set
            {
                m_AcctType = value;
            }
        }

        /// <summary>
        /// Empty by default. DoWork writes the current four-digit year into the field when it finds
        /// it empty.
        /// </summary>
        public string StartYear
        {
            get
            {
                return m_StartYear;
            }
            set
            {
                if (m_StartYear != value)
                {
                    string oldValue = m_StartYear;
                    m_StartYear = value;
                    this.RaisePropertyChanged("StartYear", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Loaded sets the current month without a leading zero, and CheckValid trims the value.
        /// The StartPeriod key in DoWork takes SPeriod instead.
        /// </summary>
        public string StartPeriod
        {
            get
            {
                return m_StartPeriod;
            }
            set
            {
                if (m_StartPeriod != value)
                {
                    string oldValue = m_StartPeriod;
                    m_StartPeriod = value;
                    this.RaisePropertyChanged("StartPeriod", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Defaults to "12" and is sent to the platform unchanged, with no validation.
        /// </summary>
        public string PeriodCount
        {
            get
            {
                return m_PeriodCount;
            }
            set
            {
                if (m_PeriodCount != value)
                {
                    string oldValue = m_PeriodCount;
                    m_PeriodCount = value;
                    this.RaisePropertyChanged("PeriodCount", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Sent under the PeriodDate key without validation.
        /// </summary>
        public string PeriodDates
        {
            get
            {
                return m_PeriodDates;
            }
            set
            {
                if (m_PeriodDates != value)
                {
                    string oldValue = m_PeriodDates;
                    m_PeriodDates = value;
                    this.RaisePropertyChanged("PeriodDates", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// CreateNewAcct does anything only when this is exactly "3".
        /// </summary>
        public string lStep
        {
            get
            {
                return m_lStep;
            }
            set
            {
                if (m_lStep != value)
                {
                    string oldValue = m_lStep;
                    m_lStep = value;
                    this.RaisePropertyChanged("lStep", oldValue, value, true);
                }
            }
        }

        public string SPeriod
        {
            get
            {
                return m_SPeriod;
            }
            set
            {
                if (m_SPeriod != value)
                {
                    string oldValue = m_SPeriod;
                    m_SPeriod = value;
                    this.RaisePropertyChanged("SPeriod", oldValue, value, true);
                }
            }
        }

        public bool can3Visi
        {
            get
            {
                return m_can3Visi;
            }
            set
            {
                if (m_can3Visi != value)
                {
                    bool oldValue = m_can3Visi;
                    m_can3Visi = value;
                    this.RaisePropertyChanged("can3Visi", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Sent under the YearPeriod key. When it is empty, DoWork writes "Sel-Defined Period" to
        /// the server log.
        /// </summary>
        public string YearPeriod
        {
            get
            {
                return m_YearPeriod;
            }
            set
            {
                if (m_YearPeriod != value)
                {
                    string oldValue = m_YearPeriod;
                    m_YearPeriod = value;
                    this.RaisePropertyChanged("YearPeriod", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Only emptiness matters: DoWork sends "1" for an empty value and "0" for anything else.
        /// </summary>
        public string Nature
        {
            get
            {
                return m_Nature;
            }
            set
            {
                if (m_Nature != value)
                {
                    string oldValue = m_Nature;
                    m_Nature = value;
                    this.RaisePropertyChanged("Nature", oldValue, value, true);
                }
            }
        }

        #endregion

        #region commands

        /// <summary>
        /// 账套号校验：字母开头，其余只能是字母、数字或下划线
        /// </summary>
        private bool CheckString(string name)
        {
            // Reads name[0] without a length check, so the caller must pass a non-empty string;
            // CheckValid rejects an empty AcctNum before calling. Only ASCII ranges count, so
            // "A1_b" passes while "A-1" fails at '-' and an accented letter fails too.
            char first = name[0];
            if (!((first >= 'A' && first <= 'Z') || (first >= 'a' && first <= 'z')))
                return false;

            // The loop starts at index 1 because the first character was already held to the
            // stricter letters-only rule.
            for (int i = 1; i < name.Length; i++)
            {
                char c = name[i];
                bool valid = (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || (c >= 'a' && c <= 'z');
                if (!valid)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 建账界面加载
        /// </summary>
        private object Loaded()
        {
            // Runs on every LoadedCommand and overwrites the name, number, path, system list,
            // company and address each time. Earlier edits to those fields are therefore
            // discarded.
            AcctName = GUtility.OrgName;
            // Builds "AIS" plus 14 digits of date and 12-hour clock time, 17 characters in all.
            // The value starts with a letter, so it passes CheckString. Duplicate numbers are
            // caught later by CheckValid's ExistDB check.
            AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddhhmmss");
            AcctPath = GUtility.PlatBizExtend.GetDefaultDBPath();
            AcctSys = GUtility.PlatBizExtend.GetAccSys();
            OrgName = GUtility.OrgName;
            Address = "";           
            can3Visi = true;

            // "MM" always yields two digits. The leading zero is removed, so "03" becomes "3"
            // while "11" stays "11".
            StartPeriod = DateTime.Now.ToString("MM");
            if (StartPeriod.Substring(0, 1) == "0")
            {
                StartPeriod = StartPeriod.Substring(1, 1);
            }
            // "17" is the same rate TaxTypeClick sets for rdoCommon, matching the default
            // m_TaxType of 0.
            TaxRate = "17";                       
            return null;
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private object UnloadForm()
        {
            // Only sends the close message. Unlike Closing, it unregisters nothing.
            ViewModelHelper.SendOpMessage("CLOSE_USERDETAILD");
            return null;
        }

        private bool IsNumberic(string strValue)
        {
            // Null or empty input counts as not numeric.
            if (string.IsNullOrEmpty(strValue))
                return false;
            foreach (char c in strValue)
            {
                // char.IsDigit accepts any Unicode decimal digit, so full-width digits pass here.
                // They then fail the ASCII-only int.TryParse in CheckValid and are reported as out
                // of range.
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        #region 

        /// <summary>
        /// 建账点击事件
        /// </summary>
        public RelayCommand<RoutedEventArgs> CreateNewAcctCommand { get; private set; }

        /// <summary>
        /// 凭证字类型改变事件
        /// </summary>
        public RelayCommand<RoutedEventArgs> VchGroupClickedCommand { get; private set; }

        /// <summary>
        /// 纳税人改变事件
        /// </summary>
        public RelayCommand<RoutedEventArgs> TaxTypeClickedCommand { get; private set; }

        /// <summary>
        /// 建账界面加载命令
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 账套体系改变事件
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> AcctTypeChangedCommand { get; private set; }

        /// <summary>
        /// 不使用账套体系事件
        /// </summary>
        public RelayCommand<RoutedEventArgs> NoAcctTypeClickCommand { get; private set; }

        /// <summary>
        /// 查看完整账套详情
        /// </summary>
        public RelayCommand ViewAcctDetailCommand { get; private set; }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        #endregion

        /// <summary>
        /// 绑定新建账套相关的命令
        /// </summary>
        private void BingNewAcctCommand()
        {
            // Each lambda discards the handler's return value. Every handler returns null and is
            // called only for its side effects.
            this.LoadedCommand = new RelayCommand(() => Loaded());

            this.CreateNewAcctCommand = new RelayCommand<RoutedEventArgs>((arg) => CreateNewAcct(arg));

            this.VchGroupClickedCommand = new RelayCommand<RoutedEventArgs>((arg) => VchGroupClick(arg));

            this.NoAcctTypeClickCommand = new RelayCommand<RoutedEventArgs>((arg) => NoAcctTypeClick(arg));

            this.TaxTypeClickedCommand = new RelayCommand<RoutedEventArgs>((arg) => TaxTypeClick(arg));

            this.AcctTypeChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) => AcctTypeChanged(arg));

            this.ClosingCommand = new RelayCommand(() => Closing());

            // ViewAcctDetail returns null and does nothing else.
            this.ViewAcctDetailCommand = new RelayCommand(() => ViewAcctDetail());
        }

        /// <summary>
        /// 关闭时
        /// </summary>
        private object Closing()
        {
            // Drops this instance's NotificationMessage<object> registrations on the default
            // messenger, then removes the model from ViewModelLocator.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.NewAcctModel);
            return null;
        }

        /// <summary>
        /// 凭证字类型改变事件
        /// </summary>
        private object VchGroupClick(RoutedEventArgs e)
        {
            // The direct cast throws InvalidCastException unless Source is a RadioButton; a null
            // Source casts to null and is caught by the check below.
            System.Windows.Controls.RadioButton rb = (System.Windows.Controls.RadioButton)e.Source;

            if (rb != null)
            {
                // Unchecked events are ignored, so the field keeps the value from the most
                // recently checked button.
                if (rb.IsChecked == true)
                {
                    string name = rb.Name.ToString();
                    if (name != null)
                    {
                        // rdoRec maps to 1, rdoCashRec to 2 and rdoSetLater to 3. Any other
                        // checked button name maps to 0.
                        switch (name)
                        {
                            case "rdoRec":
                                {
                                    m_AcctGroup = 1;
                                    break;
                                }
                            case "rdoCashRec":
                                {
                                    m_AcctGroup = 2;
                                    break;
                                }
                            case "rdoSetLater":
                                {
                                    m_AcctGroup = 3;  //都不限
                                    break;
                                }
                            default:
                                {
                                    m_AcctGroup = 0; //只有记
                                    break;
                                }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 不使用账套体系
        /// </summary>
        private object NoAcctTypeClick(RoutedEventArgs e)
        {
            // Source must be a CheckBox. The flag follows IsChecked, and the indeterminate (null)
            // state counts as false.
            System.Windows.Controls.CheckBox rb = (System.Windows.Controls.CheckBox)e.Source;

            if (rb.IsChecked == true)
                bnoAcctType = true;
            else
                bnoAcctType = false;

            return null;
        }

        /// <summary>
        /// 纳税人类型
        /// </summary>
        private object TaxTypeClick(RoutedEventArgs e)
        {

            // Unlike VchGroupClick, this acts on unchecked events as well. Unchecking either known
            // button sets -1, while checking it sets 0 or 1 and resets TaxRate. The field
            // therefore reflects whichever event was handled last.
            RadioButton radioBt = (System.Windows.Controls.RadioButton)e.Source;

            if (radioBt != null)
            {
                string name = radioBt.Name.ToString();

                if (name != null)
                {
                    switch (name)
                    {
                        case "rdoCommon":
                            {
                                //一般人
                                m_TaxType = radioBt.IsChecked == true ? 0 : -1;

                                //默认税率17
                                if (radioBt.IsChecked == true)
                                    TaxRate = "17";

                                break;
                            }
                        case "rdoSmall":
                            {
                                //小规模纳税人
                                m_TaxType = radioBt.IsChecked == true ? 1 : -1;

                                //小规模税率3
                                if (radioBt.IsChecked == true)
                                    TaxRate = "3";

                                break;
                            }
                        default:
                            {
                                m_TaxType = -1;
                                break;
                            }
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// 账套体系
        /// </summary>
        private object AcctTypeChanged(SelectionChangedEventArgs e)
        {
            ComboBox cmb = (System.Windows.Controls.ComboBox)e.Source;
            // With no selection (index -1) this stores 0; the first item stores 1, the second 2.
            m_AcctType = cmb.SelectedIndex + 1;

            return null;
        }

        /// <summary>
        /// 校验建账信息
        /// </summary>
        /// <returns></returns>
        private bool CheckValid(out string smsg)
        {
            // The checks run in a fixed order and return at the first failure, so smsg carries one
            // message. Trimming goes through the setters, so the form shows the trimmed values
            // even when validation fails.
            bool b = true;

            smsg = string.Empty;

            AcctName = AcctName.Trim();
            AcctNum = AcctNum.Trim();
            CurrencyName = CurrencyName.Trim();
            CurrencyNo = CurrencyNo.Trim();
            StartYear = StartYear.Trim();
            StartPeriod = StartPeriod.Trim();

            // The empty check must come before CheckString, which reads the first character
            // unguarded.
            if (string.IsNullOrEmpty(AcctNum))
            {
                smsg = "账套号不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            #region 账套号数字辨识,账套号只能字母开头
            try
            {
                // Parsing one character succeeds only when it is a digit, and success means
                // rejection. For any other character the exception is swallowed and checking
                // continues. CheckString would also reject a leading digit, but this step gives
                // the more specific message.
                int.Parse(AcctNum.Substring(0, 1));
                smsg = "账套号首字符不可以为数字，请重新输入。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            catch
            { }
            #endregion
            if (!CheckString(AcctNum))
            {
                smsg = "账套号只能包含数字和字母。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // Quotes are doubled to fit the SQL literal, e.g. A'B becomes A''B. After CheckString,
            // however, AcctNum cannot contain a quote. The number must be unique across the whole
            // product ID, regardless of organisation.
            if (GUtility.PlatBizExtend.ExistDB("FAcctNumber='" + AcctNum.Replace("'", "''") + "'", GUtility.KISProductID))
            {
                smsg = "账套号重复。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // Compared after ToUpper, so "user" and "User" are rejected while "USER1" passes.
            if (AcctNum.Trim().ToUpper() == "USER")
            {
                smsg = "非法的账套号。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (string.IsNullOrEmpty(AcctName))
            {
                smsg = "账套名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // This is the only failure here that returns without writing "Fail New Acct" to the
            // log.
            if (GUtility.IsContainSpCH(AcctName))
            {
                smsg = "名称不允许包含特殊字符\r:*?'\"<>|/\\{}";
                return false;
            }

            // Name uniqueness applies only within the current GUtility.PID, unlike the number
            // check. Only this failure also sends the NEWACCT_OK message.
            if (GUtility.PlatBizExtend.ExistDB("FAcctName='" + AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'", GUtility.KISProductID))
            {
                smsg = "账套名称重复。";
                GUtility.WriteServerMgLog("Fail New Acct");
                ViewModelHelper.SendOpMessage("NEWACCT_OK");
                return false;
            }

            if (string.IsNullOrEmpty(AcctPath))
            {
                smsg = "账套路径不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // The directory must exist on the machine running this code at the moment of checking.
            if (!System.IO.Directory.Exists(AcctPath))
            {
                smsg = "账套路径不存在。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (string.IsNullOrEmpty(OrgName))
            {
                smsg = "企业名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (string.IsNullOrEmpty(CurrencyNo))
            {
                smsg = "本位币代码不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (string.IsNullOrEmpty(CurrencyName))
            {
                smsg = "本位币名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (string.IsNullOrEmpty(CurrencyScale))
            {
                smsg = "本位币小数位不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            if (!IsNumberic(CurrencyScale))
            {
                smsg = "本位币小数位只能是数字。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // The scale has already been shown to be all digits, so only the range matters here.
            // The check accepts 0 to 4, for example "2" passes and "5" fails. A digit string too
            // long for int is reported as out of range.
            int scale;
            if (!int.TryParse(CurrencyScale, out scale) || scale < 0 || scale > 4)
            {
                smsg = "本位币小数位只能是0-4之间的数字。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            try
            {
                // The trimmed text is parsed, but the property itself is not trimmed. An empty
                // rate is allowed. "17" passes and "101" gets the range message. "17.5", letters
                // or an int overflow make int.Parse throw, which produces the integer message.
                if ((!string.IsNullOrEmpty(TaxRate.Trim())))
                {
                    if ((int.Parse(TaxRate.Trim()) > 100) || (int.Parse(TaxRate.Trim()) < 0))
                    {
                        smsg = "税率范围是0-100";
                        GUtility.WriteServerMgLog("Fail New Acct");
                        return false;

                    }
                }
            }
            catch
            {
                smsg = "税率不是整数。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }

            // b is never changed, so reaching this line returns true.
            return b;
        }

        /// <summary>
        /// 建账
        /// </summary>
        private object CreateNewAcct(RoutedEventArgs e)
        {
            // The cast runs before the step gate, so Source must be a Button even when the click
            // is then ignored.
            System.Windows.Controls.Button Bt = (System.Windows.Controls.Button)e.Source;
            if (lStep != "3")
                return null;

            string smsg = string.Empty;
            if (!CheckValid(out smsg))
            {
                GUtility.ShowOKMessage(smsg);
                return null;
            }

            // Validation runs before the busy check, so a click during a running creation still
            // shows any validation message before being ignored.
            if (bkWorker.IsBusy)
                return null;

            can3Visi = false;
            Bt.IsEnabled = false;

            ViewModelHelper.SendOpMessage("UPDATESSH_STATUSBARTEXT");
            // DoWork runs on a thread-pool thread. ProgressChanged and RunWorkerCompleted are
            // raised through the synchronization context captured by this call.
            bkWorker.RunWorkerAsync();

            return null;
        }

        /// <summary>
        /// 查看详细账套
        /// </summary>
        private object ViewAcctDetail()
        {
            return null;
        }

        #endregion

        #region methods

        /// <summary>
        /// 后台执行创建账套
        /// </summary>
        void bkWorker_DoWork(object sender, DoWorkEventArgs e) => DoWork(this.bkWorker);

        /// <summary>
        /// 实际执行
        /// </summary>
        void DoWork(BackgroundWorker bk)
        {
            // Runs on the worker thread. It reads the bound properties and writes AcctTips,
            // pgVisible and SPeriod from there. Exceptions are caught and shown here, so
            // RunWorkerCompleted sees a null e.Error and takes its success or failure path from
            // bOK.
            try
            {
                // Dictionary.Add throws on a repeated key. The default comparer is case-sensitive,
                // so "TaxType" and "taxtype" below are separate entries.
                var fields = new System.Collections.Generic.Dictionary<string, string>();
                fields.Add("AcctNumber", this.AcctNum);
                fields.Add("AcctName", this.AcctName.Trim());
                fields.Add("AcctPath", this.AcctPath);
                fields.Add("AcctPhone", this.Phone);
                fields.Add("AcctCompany", this.OrgName);
                fields.Add("AcctAddress", this.Address);
                fields.Add("AcctCurrencyNum", this.CurrencyNo);
                fields.Add("AcctCurrency", this.CurrencyName);
                fields.Add("AcctCurrencyScale", this.CurrencyScale);
                fields.Add("Nature", string.IsNullOrEmpty(this.Nature) ? "1" : "0");

                if (string.IsNullOrEmpty(this.SPeriod))
                    this.SPeriod = "1";

                fields.Add("StartPeriod", this.SPeriod);
                fields.Add("AcctGroup", this.m_AcctGroup.ToString());
                if (bnoAcctType == true)
                    fields.Add("AcctType", "0");
                else
                {
                    // Values 1 to 5 are sent as they are, while larger values are shifted by 4: 6
                    // is sent as "10" and 7 as "11". A stored 0 (no selection) is sent as "0".
                    if (this.m_AcctType > 5)
                        fields.Add("AcctType", (this.m_AcctType + 4).ToString());
                    else
                        fields.Add("AcctType", this.m_AcctType.ToString());
                }
                fields.Add("TaxType", this.m_TaxType.ToString());
                fields.Add("TaxRate", this.TaxRate);
                fields.Add("OrgID", GUtility.PID);
                fields.Add("AdminName", GUtility.LoginRealName);
                // The login password goes into the dictionary only after
                // GUtility.EncodeUserPassword has encoded it.
                fields.Add("AdminPWD", GUtility.EncodeUserPassword(GUtility.LoginPWD));

                // Written to the field, not the property, so no change notification is raised.
                if (string.IsNullOrEmpty(this.m_StartYear))
                    this.m_StartYear = System.DateTime.Now.ToString("yyyy");

                fields.Add("StartYear", this.m_StartYear);
                fields.Add("PeriodCount", this.m_PeriodCount);
                fields.Add("PeriodDate", this.m_PeriodDates);

                fields.Add("taxtype", this.m_TaxType.ToString());
                // The untrimmed field value, the same text as the TaxRate entry.
                fields.Add("taxrate", this.m_TaxRate);//税率

                // 用户自定义的会计年度信息
                fields.Add("YearPeriod", this.m_YearPeriod);
                if (string.IsNullOrEmpty(this.m_YearPeriod))
                    GUtility.WriteServerMgLog("Sel-Defined Period");

                AcctTips = "正在新建账套。。。。 ";
                pgVisible = Visibility.Visible;

                // The worker is passed so the platform call can report progress. smsg is the class
                // field, later read by RunWorkerCompleted for the failure dialog.
                this.bOK = GUtility.PlatBizExtend.CreateNewAcct(fields, bk, ref smsg);

                if (this.bOK == true)
                {
                    var bSynch = false;
                    // Runs only after a successful creation. The ref result is not read
                    // afterwards.
                    GUtility.PlatBizExtend.AcctRightsSynch(ref bSynch);
                }
            }
            catch (Exception ex)
            {
                // Because the exception stops here, bOK keeps whatever value it held when the
                // failing call began.
                GUtility.ShowErrorMessage("建账失败", ex.Message.ToString());
            }
        }

        /// <summary>
        /// 后台建账操作完成后
        /// </summary>
        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only if DoWork threw past its own catch. Otherwise the choice depends
            // on bOK.
            if (e.Error == null)
            {
                if (this.bOK == true)
                {
                    if (bnoAcctType == true)
                        GUtility.WriteServerMgLog("NoAcctSystem");

                    // 0 and 1 have their own labels. Every other value, including -1, is logged as
                    // unchosen.
                    if (this.m_TaxType == 0)
                        GUtility.WriteServerMgLog("TaxPayer");
                    else if (this.m_TaxType == 1)
                        GUtility.WriteServerMgLog("LittleTaxPayer");
                    else
                        GUtility.WriteServerMgLog("Unchoose Taxed");
                    // These are separate ifs, and at most one matches because VchGroupClick stores
                    // only 0 to 3.
                    if (this.m_AcctGroup == 0)
                        GUtility.WriteServerMgLog("VoucherGroup-Ji");
                    if (this.m_AcctGroup == 1)
                        GUtility.WriteServerMgLog("VoucherGroup-Shou");
                    if (this.m_AcctGroup == 2)
                        GUtility.WriteServerMgLog("VoucherGroup-XianShou");
                    if (this.m_AcctGroup == 3)
                        GUtility.WriteServerMgLog("VoucherGroup-None");

                    GUtility.WriteServerMgLog("NewAcct Success！");
                    GUtility.ShowOKMessage("建账成功");
                }
                else
                {
                    GUtility.WriteServerMgLog("Fail New Acct");
                    // smsg holds whatever the platform call put there, which may be empty.
                    GUtility.ShowErrorMessage("建账失败", smsg);
                }
            }
            else if (e.Error != null)
            {
                GUtility.WriteServerMgLog("Fail New Acct）");
                GUtility.ShowErrorMessage("建账失败", e.Error.ToString());
            }
            // Runs on every outcome, restoring can3Visi and sending CLOSE_CREATEACCT.
            can3Visi = true;
            ViewModelHelper.SendOpMessage("CLOSE_CREATEACCT");
        }

        /// <summary>
        /// 后台执行进度改变
        /// </summary>
        void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress 40 with UserState "copying" shows "40%copying"; a null UserState adds
            // nothing to the text.
            this.pgValue = e.ProgressPercentage;
            AcctTips = e.ProgressPercentage.ToString() + "%" + e.UserState;
        }

        #endregion
    }
}

#pragma warning restore 1591
