/*
 * Backs a window that creates a new account set: it fills defaults on load, tracks the taxpayer
 * type and tax rate from two radio buttons, validates the form, then runs the creation on a
 * BackgroundWorker. CreateNewAcct validates through CheckValid and starts the worker, and
 * bkWorker_DoWork calls DoWork, which packs the bound properties into a string dictionary and
 * hands it, with the worker, to GUtility.BizExtend.CreateNewAcct. ProgressChanged feeds the
 * progress bar and tip text. RunWorkerCompleted reads the bOK and smsg fields that DoWork set,
 * logs and shows the result, re-enables the form and sends the close message. Closing unregisters
 * the model from Messenger and ViewModelLocator.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using System.ComponentModel;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 新建账套（小云版）
    /// </summary>
    public class NewAcctOEMModel : ViewModelBase
    {
        #region 构造函数
        /// <summary>
        /// One worker is created per model and reused for every attempt; CreateNewAcct checks
        /// IsBusy so that a click while a run is in progress starts nothing new.
        /// </summary>
        BackgroundWorker bkWorker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Receives the message that BizExtend.CreateNewAcct returns through its out parameter in
        /// DoWork, and RunWorkerCompleted shows it on failure. CreateNewAcct declares a local of
        /// the same name for validation messages, and that local does not touch this field.
        /// </summary>
        String smsg = String.Empty;
        /// <summary>
        /// Result of the last BizExtend.CreateNewAcct call, written on the worker thread in DoWork
        /// and read in RunWorkerCompleted after the worker ends.
        /// </summary>
        Boolean bOK = false;
        /// <summary>
        /// 初始化ViewModel
        /// </summary>
        public NewAcctOEMModel()
        {
            BingNewAcctCommand();
            pgValue = 0;
            pgVisible = Visibility.Collapsed;
            // With WorkerReportsProgress true, reports made through this worker reach
            // bkWorker_ProgressChanged; with it false, BackgroundWorker.ReportProgress throws
            // InvalidOperationException.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        #endregion

        #region 命令绑定
        /// <summary>
        /// 新建账套命令
        /// </summary>
        public RelayCommand<RoutedEventArgs> CreateNewAcctCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 单击纳税人
        /// </summary>
        public RelayCommand<RoutedEventArgs> TaxTypeClickedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化完成
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingNewAcctCommand()
        {
            // Every CanExecute returns true, so the commands never disable their controls;
            // enabling is driven by Can2Enable and by CreateNewAcct disabling the clicked button
            // directly.
            this.LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            this.CreateNewAcctCommand = new RelayCommand<RoutedEventArgs>((arg) => CreateNewAcct(arg), (arg) => true);
            this.TaxTypeClickedCommand = new RelayCommand<RoutedEventArgs>((arg) => TaxTypeClick(arg), (arg) => true);
            this.ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            ///注销NOTIFICIATION消息接收器
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.NewAcctOEMModel);
            return null;
        }

        /// <summary>
        /// 点击纳税人
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private object TaxTypeClick(RoutedEventArgs e)
        {
            // The cast expects the event source to be a RadioButton; another control type throws
            // InvalidCastException, so the null check below only catches a null Source.
            var sender = (RadioButton)e.Source;
            if (sender != null)
            {
                var senderName = sender.Name.ToString();
                if (senderName != null)
                {
                    // "rdoCommon" selects type 0 with rate 17 and "rdoSmall" selects type 1 with
                    // rate 3; an unchecked button or any other name gives -1, which DoWork sends
                    // as "-1" and RunWorkerCompleted logs as "Unchoose Taxed".
                    switch (senderName)
                    {
                        case "rdoCommon":
                            // When the event comes from a button that is not checked, the type
                            // becomes -1 and TaxRate keeps its previous text.
                            this.m_TaxType = sender.IsChecked == true ? 0 : -1;
                            if (sender.IsChecked == true)
                            {
                                TaxRate = "17";
                            }
                            break;
                        case "rdoSmall":
                            this.m_TaxType = sender.IsChecked == true ? 1 : -1;
                            if (sender.IsChecked == true)
                            {
                                TaxRate = "3";
                            }
                            break;
                        default:
                            this.m_TaxType = -1;
                            break;
                    }
                }
                else
                {
                    this.m_TaxType = -1;
                }
            }
            return null;
        }
        #endregion

        #region 页面属性
        /// <summary>
        /// 建账进度提示文本
        /// </summary>
        public String AcctTips
        {
            get
            {
                return m_AcctTips;
            }
            set
            {
                // Every property setter here follows this pattern: it raises a change only when
                // the value differs, and passes the old and new values with broadcast true, so
                // MvvmLight also sends a PropertyChangedMessage through the Messenger.
                if (m_AcctTips != value)
                {
                    String oldValue = m_AcctTips;
                    m_AcctTips = value;
                    RaisePropertyChanged("AcctTips", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Tip text under the progress bar; DoWork sets a starting text and ProgressChanged then
        /// replaces it with the percentage and state.
        /// </summary>
        String m_AcctTips = String.Empty;

        /// <summary>
        /// 进度条值
        /// </summary>
        public int pgValue
        {
            get { return m_pgValue; }
            set
            {
                if (m_pgValue != value)
                {
                    int oldValue = m_pgValue;
                    m_pgValue = value;
                    RaisePropertyChanged("pgValue", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Set only from ProgressChanged with the percentage the worker reports.
        /// </summary>
        int m_pgValue = 0;

        /// <summary>
        /// 进度条是否可见
        /// </summary>
        public Visibility pgVisible
        {
            get { return m_pgVisible; }
            set
            {
                if (m_pgVisible != value)
                {
                    Visibility oldValue = m_pgVisible;
                    m_pgVisible = value;
                    RaisePropertyChanged("pgVisible", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Collapsed until DoWork starts the creation and makes it visible.
        /// </summary>
        Visibility m_pgVisible = Visibility.Collapsed;

        /// <summary>
        /// 账套名称
        /// </summary>
        public String AcctName
        {
            get
            {
                return m_AcctName;
            }
            set
            {
                if (m_AcctName != value)
                {
                    String oldValue = m_AcctName;
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Trimmed by CheckValid, then checked for special characters and for uniqueness within the
        /// current GUtility.PID.
        /// </summary>
        String m_AcctName = String.Empty;

        /// <summary>
        /// 账套路径
        /// </summary>
        public String AcctPath
        {
            get
            {
                return m_AcctPath;
            }
            set
            {
                if (m_AcctPath != value)
                {
                    String oldValue = m_AcctPath;
                    m_AcctPath = value;
                    RaisePropertyChanged("AcctPath", oldValue, value, true);
                }
            }
        }
        String m_AcctPath = String.Empty;

        /// <summary>
        /// 账套编码
        /// </summary>
        public String AcctNum
        {
            get
            {
                return m_AcctNum;
            }
            set
            {
                if (m_AcctNum != value)
                {
                    String oldValue = m_AcctNum;
                    m_AcctNum = value;
                    RaisePropertyChanged("AcctNum", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Filled by Loaded with a generated value; CheckValid requires a leading letter, only
        /// letters, digits or underscores, a value not already in the database, and not "USER".
        /// </summary>
        String m_AcctNum = String.Empty;

        /// <summary>
        /// 企业名称
        /// </summary>
        public String OrgName
        {
            get
            {
                return m_OrgName;
            }
            set
            {
                if (m_OrgName != value)
                {
                    String oldValue = m_OrgName;
                    m_OrgName = value;
                    RaisePropertyChanged("OrgName", oldValue, value, true);
                }
            }
        }
        String m_OrgName = String.Empty;

        /// <summary>
        /// 联系电话
        /// </summary>
        public String Phone
        {
            get
            {
                return m_Phone;
            }
            set
            {
                if (m_Phone != value)
                {
                    String oldValue = m_Phone;
                    m_Phone = value;
                    RaisePropertyChanged("Phone", oldValue, value, true);
                }
            }
        }
        String m_Phone = String.Empty;

        /// <summary>
        /// 地址
        /// </summary>
        public String Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                if (m_Address != value)
                {
                    String oldValue = m_Address;
                    m_Address = value;
                    RaisePropertyChanged("Address", oldValue, value, true);
                }
            }
        }
        String m_Address = String.Empty;

        /// <summary>
        /// 税率
        /// </summary>
        public String TaxRate
        {
            get
            {
                return m_TaxRate;
            }
            set
            {
                if (m_TaxRate != value)
                {
                    String oldValue = m_TaxRate;
                    m_TaxRate = value;
                    RaisePropertyChanged("TaxRate", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Empty text passes validation; otherwise the trimmed text must parse as an integer from 0
        /// to 100.
        /// </summary>
        String m_TaxRate = String.Empty;

        /// <summary>
        /// 币名
        /// </summary>
        public String CurrencyName
        {
            get
            {
                return m_CurrencyName;
            }
            set
            {
                if (m_CurrencyName != value)
                {
                    String oldValue = m_CurrencyName;
                    m_CurrencyName = value;
                    RaisePropertyChanged("CurrencyName", oldValue, value, true);
                }
            }
        }
        String m_CurrencyName = "人民币";

        /// <summary>
        /// 币别代码
        /// </summary>
        public String CurrencyNo
        {
            get
            {
                return m_CurrencyNo;
            }
            set
            {
                if (m_CurrencyNo != value)
                {
                    String oldValue = m_CurrencyNo;
                    m_CurrencyNo = value;
                    RaisePropertyChanged("CurrencyNo", oldValue, value, true);
                }
            }
        }
        String m_CurrencyNo = "RMB";

        /// <summary>
        /// 币小数位
        /// </summary>
        public String CurrencyScale
        {
            get
            {
                return m_CurrencyScale;
            }
            set
            {
                if (m_CurrencyScale != value)
                {
                    String oldValue = m_CurrencyScale;
                    m_CurrencyScale = value;
                    RaisePropertyChanged("CurrencyScale", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Default "2" passes CheckValid, which accepts only the whole numbers 0 to 4.
        /// </summary>
        String m_CurrencyScale = "2";

        /// <summary>
        /// 会计准则
        /// </summary>
        public Dictionary<Int32, String> AcctSys
        {
            get
            {
                return m_AcctSys;
            }
            set
            {
                if (m_AcctSys != value)
                {
                    Dictionary<Int32, String> oldValue = m_AcctSys;
                    m_AcctSys = value;
                    RaisePropertyChanged("AcctSys", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Stays null until Loaded fills it from BizExtend.GetAccSys.
        /// </summary>
        Dictionary<Int32, String> m_AcctSys = null;

        /// <summary>
        /// 是否一般纳税人 0:是 1:否
        /// </summary>
        public Int32 TaxType
        {
            // Reads and writes m_TaxType directly: 0 for the common taxpayer button, 1 for the
            // small one, -1 when none is chosen; the setter raises no change notification.
            get
            {
                if (m_TaxType == 0)
                {
                    return 0;
                }
                return m_TaxType;
            }
            set { m_TaxType = value; }
        }
        /// <summary>
        /// Starts at 0, which matches the TaxRate of "17" that Loaded sets.
        /// </summary>
        Int32 m_TaxType = 0;

        /// <summary>
        /// 会计年度
        /// </summary>
        public String StartYear
        {
            get
            {
                return m_StartYear;
            }
            set
            {
                if (m_StartYear != value)
                {
                    String oldValue = m_StartYear;
                    m_StartYear = value;
                    RaisePropertyChanged("StartYear", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Empty by default; DoWork writes the current four-digit year into the field when it is
        /// still empty.
        /// </summary>
        String m_StartYear = String.Empty;

        /// <summary>
        /// 启用期间
        /// </summary>
        public String StartPeriod
        {
            get
            {
                return m_StartPeriod;
            }
            set
            {
                if (m_StartPeriod != value)
                {
                    String oldValue = m_StartPeriod;
                    m_StartPeriod = value;
                    RaisePropertyChanged("StartPeriod", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Loaded sets it to the current month without a leading zero; DoWork sends SPeriod, not
        /// this value, under the "StartPeriod" key.
        /// </summary>
        String m_StartPeriod = String.Empty;

        /// <summary>
        /// 会计期间数
        /// </summary>
        public String PeriodCount
        {
            get
            {
                return m_PeriodCount;
            }
            set
            {
                if (m_PeriodCount != value)
                {
                    String oldValue = m_PeriodCount;
                    m_PeriodCount = value;
                    RaisePropertyChanged("PeriodCount", oldValue, value, true);
                }
            }
        }
        String m_PeriodCount = "12"; //固定
        /// <summary>
        /// 期间日期
        /// </summary>
        public String PeriodDates
        {
            get
            {
                return m_PeriodDates;
            }
            set
            {
                if (m_PeriodDates != value)
                {
                    String oldValue = m_PeriodDates;
                    m_PeriodDates = value;
                    RaisePropertyChanged("PeriodDates", oldValue, value, true);
                }
            }
        }
        String m_PeriodDates = String.Empty;

        /// <summary>
        /// 当前步骤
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
                    String oldValue = m_lStep;
                    m_lStep = value;
                    RaisePropertyChanged("lStep", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// CreateNewAcct does nothing unless this equals "2"; nothing in this class sets it, so the
        /// view drives it through binding.
        /// </summary>
        String m_lStep = String.Empty;

        /// <summary>
        /// 启用期间
        /// </summary>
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
                    String oldValue = m_SPeriod;
                    m_SPeriod = value;
                    RaisePropertyChanged("SPeriod", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// DoWork replaces an empty value with "1" before sending it.
        /// </summary>
        String m_SPeriod = String.Empty;

        /// <summary>
        /// 控件是否可用
        /// </summary>
        public bool Can2Enable
        {
            get
            {
                return m_can2Enable;
            }
            set
            {
                if (m_can2Enable != value)
                {
                    Boolean oldValue = m_can2Enable;
                    m_can2Enable = value;
                    RaisePropertyChanged("Can2Enable", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Turned off when the worker starts and back on in RunWorkerCompleted, whatever the
        /// outcome.
        /// </summary>
        bool m_can2Enable = true;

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
                    String oldValue = m_YearPeriod;
                    m_YearPeriod = value;
                    RaisePropertyChanged("YearPeriod", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// When empty, DoWork logs "Sel-Defined Period" and still sends the empty value.
        /// </summary>
        String m_YearPeriod = "";
        /// <summary>
        /// DoWork sends "1" when this is empty and "0" when it holds any text.
        /// </summary>
        private string m_Nature = "";

        public string Nature
        {
            get { return m_Nature; }
            set
            {
                if (m_Nature != value)
                {
                    String oldValue = m_Nature;
                    m_Nature = value;
                    RaisePropertyChanged("Nature", oldValue, value, true);
                }
            }
        }
        #endregion

        #region 加载、建账

        /// <summary>
        /// Compares ASCII codes: 65 to 90 are A to Z, 97 to 122 are a to z, 48 to 57 are digits and
        /// 95 is the underscore. The first character must be a letter and the rest letters, digits
        /// or underscores: "AIS123_x" passes, "A-1" fails at '-', "9A" fails at once. An empty
        /// string throws IndexOutOfRangeException on name[0], so callers must reject empty input
        /// first, as CheckValid does.
        /// </summary>
        private bool CheckString(string name)
        {
            if (Convert.ToInt32(name[0]) >= 65 && Convert.ToInt32(name[0]) <= 90 || Convert.ToInt32(name[0]) >= 97 && Convert.ToInt32(name[0]) <= 122)
            {
                for (int index = 1; index < name.Length; index++)
                {
                    if (
                        (Convert.ToInt32(name[index]) < 65 || Convert.ToInt32(name[index]) > 90)
                        &&
                        (Convert.ToInt32(name[index]) < 48 || Convert.ToInt32(name[index]) > 57)
                        &&
                        Convert.ToInt32(name[index]) != 95
                        &&
                        (Convert.ToInt32(name[index]) < 97 || Convert.ToInt32(name[index]) > 122)
                        )
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            //绑定当前公司信息
            AcctName = GUtility.OrgName;
            // "AIS" plus a fourteen-digit timestamp starts with a letter and holds only letters
            // and digits, so it passes CheckString; uniqueness is still checked against the
            // database.
            AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddhhmmss");
            AcctPath = AcctGUtility.GetAcctSavePath("RSPath");
            AcctSys = GUtility.BizExtend.GetAccSys();
            OrgName = GUtility.OrgName;
            Address = "";
            Can2Enable = true;
            // The two-digit month loses its leading zero: "07" becomes "7", while "11" stays "11".
            StartPeriod = DateTime.Now.ToString("MM");
            if (StartPeriod.Substring(0, 1) == "0")
                StartPeriod = StartPeriod.Substring(1, 1);
            // Rate 17 pairs with the default taxpayer type 0, the same pair that choosing
            // rdoCommon sets.
            TaxRate = "17";
            return null;

        }

        private object UnloadForm()
        {
            ViewModelHelper.SendOpMessage("CLOSE_USERDETAILD");
            return null;
        }

        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="strValue">值</param>
        /// <returns>布尔型</returns>

        private bool IsNumberic(string strValue)
        {
            // Null or empty gives false; otherwise every character must pass char.IsDigit, so "12"
            // is true and "1.5" or "-1" is false.
            if (string.IsNullOrEmpty(strValue))
                return false;
            foreach (char t in strValue)
            {
                if (!char.IsDigit(t))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 校验建账输入
        /// </summary>
        /// <param name="smsg">校验失败的提示信息</param>
        /// <returns></returns>
        private bool CheckValid(out String smsg)
        {
            // Only the tax-rate check at the end uses this flag; each earlier check returns false
            // at once with its message.
            bool bOk = true;
            smsg = String.Empty;
            // Trimming writes back through the setters, so the form shows the trimmed text even
            // when a later check fails.
            AcctName = AcctName.Trim();
            AcctNum = AcctNum.Trim();
            CurrencyName = CurrencyName.Trim();
            CurrencyNo = CurrencyNo.Trim();
            StartYear = StartYear.Trim();
            StartPeriod = StartPeriod.Trim();
            if (string.IsNullOrEmpty(AcctNum))
            {
                smsg = "账套号不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            try
            {
                // int.Parse on a one-character string succeeds only for a digit, so "1ABC" fails
                // here with its message; for "AIS..." the parse throws FormatException, which the
                // empty catch swallows before validation goes on.
                int.Parse(AcctNum.Substring(0, 1));
                smsg = "账套号首字符不可以为数字，请重新输入。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            catch {; }
            // CheckString also lets underscores through after the first letter, so "A_1" passes
            // this check.
            if (!CheckString(AcctNum))
            {
                smsg = "账套号只能包含数字和字母。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // Single quotes are doubled so that a quote in the number stays inside the quoted
            // literal of the filter text given to ExistDB; the number must be unique across all
            // accounts, while the name below is checked only within GUtility.PID.
            if (GUtility.BizExtend.ExistDB("FAcctNumber='" + AcctNum.Replace("'", "''") + "'"))
            {
                smsg = "账套号重复。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // Compared in upper case, so "user" and "User" are rejected too.
            if (AcctNum.Trim().ToUpper() == "USER")
            {
                smsg = "非法的账套号。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (String.IsNullOrEmpty(AcctName))
            {
                smsg = "账套名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (GUtility.IsContainSpCH(AcctName))
            {
                smsg = "账套名称不允许包含特殊字符\r:*?'\"<>|/\\{}";
                return false;
            }
            if (GUtility.BizExtend.ExistDB("FAcctName='" + AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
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
            // The folder must already exist; validation does not create it.
            if (!Directory.Exists(AcctPath))
            {
                smsg = "账套路径不存在。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (String.IsNullOrEmpty(OrgName))
            {
                smsg = "企业名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            ///判断必填项是否输入
            if (String.IsNullOrEmpty(CurrencyNo))
            {
                ///提示本位币不能为空
                smsg = "本位币代码不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (String.IsNullOrEmpty(CurrencyName))
            {
                ///提示本位币名称不能为空
                smsg = "本位币名称不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (String.IsNullOrEmpty(CurrencyScale))
            {
                smsg = "本位币小数位不能为空。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (!IsNumberic(CurrencyScale))
            {
                ///提示必须设置成数字格式
                smsg = "本位币小数位只能是数字。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // IsNumberic has already ensured the text is all digits. char.IsDigit also accepts
            // non-ASCII digits, which int.TryParse rejects, so such text fails this check too.
            int scale;
            // The scale must be 0 to 4: "2" passes, "5" or "10" fail.
            if (!int.TryParse(CurrencyScale, out scale) || scale < 0 || scale > 4)
            {
                smsg = "本位币小数位只能是0-4之间的数字。";
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            try
            {
                // Blank text skips the check and passes. "18" passes, "150" gets the range
                // message, and "abc", "3.5" or a value too large for int makes int.Parse throw,
                // which the catch below reports as not an integer.
                if (!string.IsNullOrEmpty(TaxRate.Trim()))
                {
                    int taxRate = int.Parse(TaxRate.Trim());
                    if (taxRate > 100 || taxRate < 0)
                    {
                        smsg = "税率范围是0-100";
                        GUtility.WriteServerMgLog("Fail New Acct");
                        // This check sets the flag instead of returning, so the method reaches its
                        // end and returns false there.
                        bOk = false;
                    }
                }
            }
            catch
            {
                smsg = "税率不是整数。";
                GUtility.WriteServerMgLog("Fail New Acct");
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// 建账
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private object CreateNewAcct(RoutedEventArgs e)
        {
            // The source must be a Button; it is disabled below before the worker starts.
            Button rdo = (Button)e.Source;
            // Outside step "2" the click is ignored without validating or showing a message.
            if (lStep != "2")
            {
                return null;
            }
            String smsg = String.Empty;

            // The validation message goes into the local smsg, so the field that
            // RunWorkerCompleted reads keeps its earlier value.
            if (!CheckValid(out smsg))
            {
                GUtility.ShowOKMessage(smsg);
                return null;
            }

            ///启动线程，更新进度条和建账进度文本
            if (bkWorker.IsBusy)
            {
                return null;
            }
            Can2Enable = false;
            rdo.IsEnabled = false;

            // Sent before the worker starts, so the listener acts while the form is already
            // disabled.
            ViewModelHelper.SendOpMessage("UPDATESSH_STATUSBARTEXT");
            // BackgroundWorker raises DoWork on a thread-pool thread and raises ProgressChanged
            // and RunWorkerCompleted on the synchronization context that was current here, the UI
            // thread when the click starts it.
            bkWorker.RunWorkerAsync();
            return null;
        }
        #endregion

        #region bkWorker
        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The outcome travels through the bOK and smsg fields rather than e.Result, and
            // cancellation is never checked.
            DoWork(bkWorker);
        }
        /// <summary>
        /// 进度完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ///根据不同结果显示结果信息
            if (e.Error == null)
            {
                // DoWork catches its own exceptions and shows them itself, so e.Error is normally
                // null and bOK alone decides which branch runs; on success the taxpayer type is
                // logged first.
                if (bOK)
                {
                    //记录建账信息
                    if (m_TaxType == 0)
                        GUtility.WriteServerMgLog("TaxPayer");
                    else if (m_TaxType == 1)
                        GUtility.WriteServerMgLog("LittleTaxPayer");
                    else
                        GUtility.WriteServerMgLog("Unchoose Taxed");
                    GUtility.WriteServerMgLog("NewAcct Success！");
                    GUtility.ShowOKMessage("建账成功");
                }
                else
                {
                    GUtility.WriteServerMgLog("Fail New Acct");
                    GUtility.ShowErrorMessage("建账失败", smsg);
                }
            }
            else if (e.Error != null)
            {
                // Only reached when an exception escapes DoWork's own catch.
                GUtility.WriteServerMgLog("Fail New Acct）");
                GUtility.ShowErrorMessage("建账失败", e.Error.ToString());
            }
            // Runs on success and failure alike, so the close message below is sent in every case.
            Can2Enable = true;
            ViewModelHelper.SendOpMessage("CLOSE_CREATEACCTOEM");
        }

        /// <summary>
        /// 更新进度条和建账进度文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Percentage 45 with UserState "x" gives "45%x"; a null UserState adds nothing, giving
            // "45%".
            pgValue = e.ProgressPercentage;
            AcctTips = e.ProgressPercentage.ToString() + "%" + e.UserState;
        }
        #endregion


        /// <summary>
        /// Runs on the worker thread, so the property setters it calls (AcctTips, pgVisible,
        /// SPeriod) raise their change notifications from that thread.
        /// </summary>
        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                Dictionary<String, String> dicNewAcctParams = new Dictionary<String, String>();
                // Dictionary.Add throws on a duplicate key; "TaxType" and "taxtype", and likewise
                // "TaxRate" and "taxrate", differ only in case and the default comparer is
                // case-sensitive, so both pairs can be added.
                dicNewAcctParams.Add("AcctNumber", AcctNum);
                dicNewAcctParams.Add("AcctName", AcctName.Trim());
                dicNewAcctParams.Add("AcctPath", AcctPath);
                dicNewAcctParams.Add("AcctPhone", Phone);
                dicNewAcctParams.Add("AcctCompany", OrgName);
                dicNewAcctParams.Add("AcctAddress", Address);
                dicNewAcctParams.Add("AcctCurrencyNum", CurrencyNo);
                dicNewAcctParams.Add("AcctCurrency", CurrencyName);
                dicNewAcctParams.Add("AcctCurrencyScale", CurrencyScale);
                // The mapping is inverted: an empty Nature sends "1" and any text sends "0".
                dicNewAcctParams.Add("Nature", string.IsNullOrEmpty(Nature) == true ? "1" : "0");
                // The default "1" is written back through the property, so the form shows it too.
                if (String.IsNullOrEmpty(SPeriod))
                    SPeriod = "1";
                dicNewAcctParams.Add("StartPeriod", SPeriod);
                dicNewAcctParams.Add("AcctGroup", "0");
                dicNewAcctParams.Add("AcctType", "1");
                // Sent as "0", "1" or "-1" according to the last radio-button event.
                dicNewAcctParams.Add("TaxType", m_TaxType.ToString());
                dicNewAcctParams.Add("TaxRate", TaxRate);
                dicNewAcctParams.Add("OrgID", GUtility.PID);
                dicNewAcctParams.Add("AdminName", GUtility.LoginRealName);
                // The login password is passed through GUtility.EncodeUserPassword before it is
                // added.
                dicNewAcctParams.Add("AdminPWD", GUtility.EncodeUserPassword(GUtility.LoginPWD));
                // Writes the field directly, so no change notification is raised for StartYear.
                if (String.IsNullOrEmpty(m_StartYear))
                    m_StartYear = System.DateTime.Now.ToString("yyyy");
                dicNewAcctParams.Add("StartYear", m_StartYear);
               
                dicNewAcctParams.Add("PeriodCount", m_PeriodCount);
                // Sent as it is; nothing in this class sets it, so it stays empty unless the view
                // binds to it.
                dicNewAcctParams.Add("PeriodDate", m_PeriodDates);
                /////具体的建账动作交给数据层完成
                AcctTips = "正在新建账套。。。。 ";
                pgVisible = Visibility.Visible;
                dicNewAcctParams.Add("taxtype", m_TaxType.ToString());
                // Sent untrimmed from the field, although CheckValid parsed the trimmed text.
                dicNewAcctParams.Add("taxrate", m_TaxRate);
                
                dicNewAcctParams.Add("YearPeriod", m_YearPeriod);
                if (String.IsNullOrEmpty(m_YearPeriod))
                    GUtility.WriteServerMgLog("Sel-Defined Period");
                // The same worker is passed on, and the call's result and message land in the bOK
                // and smsg fields that RunWorkerCompleted reads.
                bOK = GUtility.BizExtend.CreateNewAcct(dicNewAcctParams, bkWorker, out smsg);
                if (bOK)
                {
                    bool isover = false;
                    // Rights are synchronized only after a successful creation; the isover output
                    // is not used.
                    GUtility.BizExtend.AcctRightsSynch(out isover);
                }
            }
            catch (Exception e)
            {
                // Exceptions stop here, so RunWorkerCompleted receives no error and reports by
                // bOK, which is not assigned when the exception happens before CreateNewAcct
                // returns.
                GUtility.ShowErrorMessage("建账失败", e.Message.ToString());
            }
        }
    }
}
