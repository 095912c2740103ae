/*
 * Backs a WPF window that collects the settings for a new account set, checks them and creates it
 * on a background thread. Bound string properties hold the form values and raise change
 * notifications. Radio buttons, a check box and a combo box write the tax type, voucher grouping,
 * no-account flag and account type straight into fields, through the RelayCommands built in the
 * constructor. CreateNewAcct runs only on step "3" and validates with CheckValid, then starts the
 * shared BackgroundWorker. Its DoWork packs the fields into a parameter dictionary for
 * GUtility.BizExtend.CreateNewAcct. Progress reports drive the progress bar, and the completion
 * handler logs the outcome, shows a message and re-enables the form.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class NewAcctModel : ParentViewModel
    {

        /// <summary>
        /// One worker serves every creation attempt. CreateNewAcct checks IsBusy, so a click while
        /// a run is in progress is ignored instead of starting a second run.
        /// </summary>
        BackgroundWorker bkWorker = new BackgroundWorker();

        /// <summary>
        /// Result of the last BizExtend.CreateNewAcct call. DoWork sets it, and the completion
        /// handler reads it to choose between the success and failure messages.
        /// </summary>
        private bool bOK;

        /// <summary>
        /// Failure text filled by the out parameter of BizExtend.CreateNewAcct in DoWork and shown
        /// by the completion handler. CheckValid and CreateNewAcct use their own local smsg, so
        /// validation messages never land here.
        /// </summary>
        private string smsg = string.Empty;

        /// <summary>
        /// Percentage text such as "45% ", built in bkWorker_ProgressChanged next to pgValue.
        /// </summary>
        private string m_ProgressValue = string.Empty;
        /// <summary>
        /// 进度条值
        /// </summary>
        public string ProgressValue
        {
            get { return m_ProgressValue; }
            set
            {
                // Every notifying property in this class follows this pattern. An equal value
                // returns early, so no notification fires. Otherwise the old and new values are
                // passed with broadcast true, which in MVVM Light also sends a property-changed
                // message through the Messenger.
                if (m_ProgressValue == value)
                {
                    return;
                }
                var oldValue = m_ProgressValue;
                m_ProgressValue = value;
                RaisePropertyChanged("ProgressValue", oldValue, value, true);
            }
        }

        private string m_AcctTips = string.Empty;

        public string AcctTips
        {
            get { return m_AcctTips; }
            set
            {
                if (m_AcctTips == value)
                {
                    return;
                }
                var oldValue = m_AcctTips;
                m_AcctTips = value;
                RaisePropertyChanged("AcctTips", oldValue, value, true);
            }
        }


        /// <summary>
        /// Copied from the worker's ProgressPercentage each time progress is reported.
        /// </summary>
        private int m_pgValue = 0;
        /// <summary>
        /// 数据提示进度条
        /// </summary>
        public int pgValue
        {
            get { return m_pgValue; }
            set
            {
                if (m_pgValue == value)
                {
                    return;
                }
                var oldValue = m_pgValue;
                m_pgValue = value;
                RaisePropertyChanged("pgValue", oldValue, value, true);
            }
        }


        /// <summary>
        /// Starts collapsed. DoWork sets it to visible when creation begins.
        /// </summary>
        private Visibility m_pgVisible = Visibility.Collapsed;

        public Visibility pgVisible
        {
            get { return m_pgVisible; }
            set
            {
                if (m_pgVisible == value)
                {
                    return;
                }
                var oldValue = m_pgVisible;
                m_pgVisible = value;
                RaisePropertyChanged("pgVisible", oldValue, value, true);
            }
        }

        private string m_AcctName = string.Empty;

        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }
                var oldValue = m_AcctName;
                m_AcctName = value;
                RaisePropertyChanged("AcctName", oldValue, value, true);
            }
        }


        private string m_AcctPath = string.Empty;

        public string AcctPath
        {
            get
            {
                return m_AcctPath; 
            }
            set
            {
                if (m_AcctPath == value)
                {
                    return;
                }
                var oldValue = m_AcctPath;
                m_AcctPath = value;
                RaisePropertyChanged("AcctPath", oldValue, value, true);
            }
        }

        private string m_AcctNum = string.Empty;

        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum == value)
                {
                    return;
                }
                var oldValue = m_AcctNum;
                m_AcctNum = value;
                RaisePropertyChanged("AcctNum", oldValue, value, true);
            }
        }
        private string m_OrgName = string.Empty;

        public string OrgName
        {
            get { return m_OrgName; }
            set
            {
                if (m_OrgName == value)
                {
                    return;
                }
                var oldValue = m_OrgName;
                m_OrgName = value;
                RaisePropertyChanged("OrgName", oldValue, value, true);
            }
        }


        private string m_Phone = string.Empty;

        public string Phone
        {
            get { return m_Phone; }
            set
            {
                if (m_Phone == value)
                {
                    return;
                }
                var oldValue = m_Phone;
                m_Phone = value;
                RaisePropertyChanged("Phone", oldValue, value, true);
            }
        }


        private string m_Address = string.Empty;

        public string Address
        {
            get { return m_Address; }
            set
            {
                if (m_Address == value)
                {
                    return;
                }
                var oldValue = m_Address;
                m_Address = value;
                RaisePropertyChanged("Address", oldValue, value, true);
            }
        }

        private string m_TaxRate = string.Empty;

        public string TaxRate
        {
            get { return m_TaxRate; }
            set
            {
                if (m_TaxRate == value)
                {
                    return;
                }
                var oldValue = m_TaxRate;
                m_TaxRate = value;
                RaisePropertyChanged("TaxRate", oldValue, value, true);
            }
        }

        /// <summary>
        /// Default currency, used with code "RMB" and scale "2" below. CheckValid requires all
        /// three to be non-empty and the scale to be a whole number from 0 to 4.
        /// </summary>
        private string m_CurrencyName = "人民币";

        public string CurrencyName
        {
            get { return m_CurrencyName; }
            set
            {
                if (m_CurrencyName == value)
                {
                    return;
                }
                var oldValue = m_CurrencyName;
                m_CurrencyName = value;
                RaisePropertyChanged("CurrencyName", oldValue, value, true);
            }
        }

        private string m_CurrencyNo = "RMB";

        public string CurrencyNo
        {
            get { return m_CurrencyNo; }
            set
            {
                if (m_CurrencyNo == value)
                {
                    return;
                }
                var oldValue = m_CurrencyNo;
                m_CurrencyNo = value;
                RaisePropertyChanged("CurrencyNo", oldValue, value, true);
            }
        }

        private string m_CurrencyScale = "2";

        public string CurrencyScale
        {
            get { return m_CurrencyScale; }
            set
            {
                if (m_CurrencyScale == value)
                {
                    return;
                }
                var oldValue = m_CurrencyScale;
                m_CurrencyScale = value;
                RaisePropertyChanged("CurrencyScale", oldValue, value, true);
            }
        }

        /// <summary>
        /// Voucher grouping code from 0 to 3, written to the field by VchGroupClick. This property,
        /// TaxType and AcctType below raise no change notification, and their getters return the
        /// field as it is in every case.
        /// </summary>
        private int m_AcctGroup = 0;
        /// <summary>
        /// 凭证分组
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
        /// 纳税类型
        /// </summary>
        private int m_TaxType = 0;
        /// <summary>
        /// 纳税类型
        /// </summary>
        public int TaxType
        {
            get
            {
                // 0 means general taxpayer and 1 small-scale. -1 is stored when the clicked tax
                // radio button is unchecked or has an unknown name. TaxTypeClick sets these
                // values, and DoWork sends them.
                return m_TaxType == 0 ? 0 : m_TaxType;
            }
            set
            {
                m_TaxType = value;
            }
        }

        /// <summary>
        /// Starts at 1. Loaded replaces it with DefaultType, and AcctTypeChanged replaces it with
        /// the combo box's selected value. DoWork sends it unless the no-account box is checked, in
        /// which case it sends "0".
        /// </summary>
        private int m_AcctType = 1;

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


        private string m_StartYear = string.Empty;

        public string StartYear
        {
            get { return m_StartYear; }
            set
            {
                if (m_StartYear == value)
                {
                    return;
                }
                var oldValue = m_StartYear;
                m_StartYear = value;
                RaisePropertyChanged("StartYear", oldValue, value, true);
            }
        }


        private string m_StartPeriod = string.Empty;

        public string StartPeriod
        {
            get { return m_StartPeriod; }
            set
            {
                if (m_StartPeriod == value)
                {
                    return;
                }
                var oldValue = m_StartPeriod;
                m_StartPeriod = value;
                RaisePropertyChanged("StartPeriod", oldValue, value, true);
            }
        }

        /// <summary>
        /// Sent unchanged as PeriodCount; no check in this class validates it.
        /// </summary>
        private string m_PeriodCount = "12";

        public string PeriodCount
        {
            get { return m_PeriodCount; }
            set
            {
                if (m_PeriodCount == value)
                {
                    return;
                }
                var oldValue = m_PeriodCount;
                m_PeriodCount = value;
                RaisePropertyChanged("PeriodCount", oldValue, value, true);
            }
        }

        private string m_PeriodDates = string.Empty;

        public string PeriodDates
        {
            get { return m_PeriodDates; }
            set
            {
                if (m_PeriodDates == value)
                {
                    return;
                }
                var oldValue = m_PeriodDates;
                m_PeriodDates = value;
                RaisePropertyChanged("PeriodDates", oldValue, value, true);
            }
        }
        /// <summary>
        /// Wizard step held as text. CreateNewAcct does nothing unless it equals "3" exactly.
        /// </summary>
        private string m_lStep = string.Empty;

        public string lStep
        {
            get { return m_lStep; }
            set
            {
                if (m_lStep == value)
                {
                    return;
                }
                var oldValue = m_lStep;
                m_lStep = value;
                RaisePropertyChanged("lStep", oldValue, value, true);
            }
        }
        /// <summary>
        /// Start period for creation. DoWork sends "1" when it is empty.
        /// </summary>
        private string m_SPeriod = string.Empty;
        public string SPeriod
        {
            get { return m_SPeriod; }
            set
            {
                if (m_SPeriod == value)
                {
                    return;
                }
                var oldValue = m_SPeriod;
                m_SPeriod = value;
                RaisePropertyChanged("SPeriod", oldValue, value, true);
            }
        }

        /// <summary>
        /// Cleared when creation starts. The completion handler sets it back to true whatever the
        /// outcome.
        /// </summary>
        private bool m_can3Visi = true;

        public bool can3Visi
        {
            get { return m_can3Visi; }
            set
            {
                if (m_can3Visi == value)
                {
                    return;
                }
                var oldValue = m_can3Visi;
                m_can3Visi = value;
                RaisePropertyChanged("can3Visi", oldValue, value, true);
            }
        }

        /// <summary>
        /// Sent as YearPeriod. DoWork also writes a log line when it is empty.
        /// </summary>
        private string m_YearPeriod = string.Empty;

        public string YearPeriod
        {
            get { return m_YearPeriod; }
            set
            {
                if (m_YearPeriod == value)
                {
                    return;
                }
                var oldValue = m_YearPeriod;
                m_YearPeriod = value;
                RaisePropertyChanged("YearPeriod", oldValue, value, true);
            }
        }

        /// <summary>
        /// Only whether it is empty matters. DoWork sends "1" when it is empty and "0" when it
        /// holds any text, never the text itself.
        /// </summary>
        private string m_Nature = string.Empty;

        public string Nature
        {
            get { return m_Nature; }
            set
            {
                if (m_Nature == value)
                {
                    return;
                }
                var oldValue = m_Nature;
                m_Nature = value;
                RaisePropertyChanged("Nature", oldValue, value, true);
            }
        }

        /// <summary>
        /// Copied into the account type field once, in Loaded. Changing it afterwards does not
        /// change a type already chosen.
        /// </summary>
        private int m_DefaultType;

        public int DefaultType
        {
            get { return m_DefaultType; }
            set
            {
                if (m_DefaultType == value)
                {
                    return;
                }
                var oldValue = m_DefaultType;
                m_DefaultType = value;
                RaisePropertyChanged("DefaultType", oldValue, value, true);
            }
        }

        #region // 构造

        /// <summary>
        /// Builds the commands, then wires the worker's three handlers once; every later run of the
        /// same worker reuses them. WorkerReportsProgress must stay true, because
        /// BackgroundWorker.ReportProgress throws on a worker that does not support progress.
        /// </summary>
        public NewAcctModel()
        {
            BingNewAcctCommand();

            pgValue = 0;
            pgVisible = Visibility.Collapsed;

            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }
        /// <summary>
        /// Runs on a thread-pool thread. Passing the worker lets BizExtend.CreateNewAcct report
        /// progress through it, which raises bkWorker_ProgressChanged.
        /// </summary>
        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork(bkWorker);
        }
        /// <summary>
        /// Raised after DoWork returns, on the thread that started the worker when that thread has
        /// a synchronization context such as the WPF dispatcher. The message boxes and property
        /// changes here therefore run on the UI side.
        /// </summary>
        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // DoWork catches its own exceptions, and then e.Error stays null. In that case the
            // outcome depends on bOK alone.
            if (e.Error == null)
            {
                if (bOK)
                {
                    // The lines below log the chosen options, and they run only after a successful
                    // creation.
                    if (bnoAcctType)
                    {
                        GUtility.WriteServerMgLog("NoAcctSystem");
                    }
                    // A -1 from an unchecked tax radio button falls to the default branch.
                    switch (m_TaxType)
                    {
                        case 0:
                            GUtility.WriteServerMgLog("TaxPayer");//一般纳税人
                            break;
                        case 1:
                            GUtility.WriteServerMgLog("LittleTaxPayer");//小规模纳税人
                            break;
                        default:
                            GUtility.WriteServerMgLog("Unchoose Taxed");
                            break;
                    }

                    // A group value outside 0 to 3 writes no log line here.
                    switch (m_AcctGroup)
                    {
                        case 0:
                            GUtility.WriteServerMgLog("VoucherGroup-Ji");//记账凭证
                            break;
                        case 1:
                            GUtility.WriteServerMgLog("VoucherGroup-Shou");//收款凭证
                            break;
                        case 2:
                            GUtility.WriteServerMgLog("VoucherGroup-XianShou");
                            break;
                        case 3:
                            GUtility.WriteServerMgLog("VoucherGroup-None");//不分类
                            break;
                    }


                    GUtility.WriteServerMgLog("New Acct Success!");
                    GUtility.ShowSuccessMessage(GUtility.DisText(390));

                }
                else
                {
                    GUtility.WriteServerMgLog("New Acct Fail!");
                    GUtility.ShowErrorMessage(GUtility.DisText(389), smsg);
                }

            }
            else if (e.Error != null)
            {
                //退回的错误时，没有记录账套信息返回
                GUtility.WriteServerMgLog("New Acct Fail!");
                GUtility.ShowErrorMessage(GUtility.DisText(389), e.Error.ToString());
            }
            // Runs for every outcome (success, failure or error), so the form becomes usable again
            // and the close message is sent each time.
            can3Visi = true;//加好账按钮可以使用
            GUtility.SendOpMessage("CLOSE_CREATEACCT");
        }
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Example: ReportProgress(45, "x") sets pgValue to 45, ProgressValue to "45% " and
            // AcctTips to "x". With no user state, the tip falls back to display text 391.
            pgValue = e.ProgressPercentage;
            ProgressValue = e.ProgressPercentage.ToString() + "% ";
            AcctTips = e.UserState != null ? e.UserState.ToString() : GUtility.DisText(391);
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void Loaded()
        {
            // Runs from LoadedCommand and resets the form defaults. The organisation name fills
            // both the account name and the company name. The number is "AIS" followed by the 14
            // digits of the current time to the second, so it starts with letters and passes
            // CheckValid's first-character test.
            AcctName = GUtility.OrgName;
            AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddHHmmss");
            AcctPath = AcctGUtility.GetAcctSavePath("RSPath");
            OrgName = GUtility.OrgName;
            Address = "";

            can3Visi = true;
            //会计日历
            StartPeriod = DateTime.Now.ToString("MM");
            // Removes the leading zero from the two-digit month: "03" becomes "3", while "11"
            // stays as it is.
            if (StartPeriod.Substring(0, 1) == "0")
            {
                StartPeriod = StartPeriod.Substring(1, 1);
            }


            // 13 matches the general-taxpayer default of m_TaxType 0. TaxTypeClick changes it to 3
            // for small-scale.
            TaxRate = "13";
            // Sets the field directly; AcctType raises no notification either way.
            m_AcctType = DefaultType;
        }

        /// <summary>
        /// Returns true only for a non-empty string made wholly of digits, so signs, spaces and
        /// decimal points fail. Char.IsDigit also accepts Unicode decimal digits other than 0 to 9.
        /// int.TryParse in CheckValid then rejects those, and they get the out-of-range text.
        /// </summary>
        private bool IsNumberic(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }
            var tempChar = strValue;
            for (int i = 0; i < tempChar.Length; i++)
            {
                char ch = tempChar[i];
                if (!Char.IsDigit(ch))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region

        public RelayCommand<RoutedEventArgs> CreateNewAcctCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> VchGroupClickedCommand { get; private set; }

        /// <summary>
        /// 纳税类型点击
        /// </summary>
        public RelayCommand<RoutedEventArgs> TaxTypeClickedCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> AcctTypeChangedCommand { get; private set; }

        /// <summary>
        /// 不建账按钮
        /// </summary>
        public RelayCommand<RoutedEventArgs> NoAcctTypeClickCommand { get; private set; }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// Each command only forwards its event args to the matching private handler. The handlers
        /// cast e.Source to the control type they expect: RadioButton, CheckBox, ComboBox or
        /// Button.
        /// </summary>
        private void BingNewAcctCommand()
        {

            #region 界面命令绑定
            LoadedCommand = new RelayCommand(() =>
            {
                Loaded();
            }
                );
            CreateNewAcctCommand = new RelayCommand<RoutedEventArgs>((arg) =>
            {
                CreateNewAcct(arg);
            }
                );
            VchGroupClickedCommand = new RelayCommand<RoutedEventArgs>((arg) =>
            {
                VchGroupClick(arg);
            }
                );
            NoAcctTypeClickCommand = new RelayCommand<RoutedEventArgs>((arg) =>
            {
                NoAcctTypeClick(arg);
            });


            TaxTypeClickedCommand = new RelayCommand<RoutedEventArgs>((arg) =>
            {
                TaxTypeClick(arg);
            }
                );
            AcctTypeChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) =>
            {
                AcctTypeChanged(arg);
            }
                );
            ClosingCommand = new RelayCommand(() => { Closing(); });



            #endregion
        }

        /// <summary>
        /// Lets the base class run its pre-close step first. It then drops this instance's
        /// Messenger registrations for object notification messages and removes the NewAcctModel
        /// registration from the default SimpleIoc container.
        /// </summary>
        private void Closing()
        {
            this.BeforeClosing();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage<object>>(this);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<NewAcctModel>();
        }


        /// <summary>
        /// 分组点击方法
        /// </summary>
        /// <param name="e"></param>
        private void VchGroupClick(RoutedEventArgs e)
        {
            var sc = (RadioButton)(e.Source);

            if (sc != null)
            {
                if (sc.IsChecked == true)
                {
                    // Only a checked button changes the group: rdoRec gives 1, rdoCashRec 2,
                    // rdoSetLater 3, and any other name 0. An event from an unchecked button keeps
                    // the previous value.
                    switch (sc.Name.ToString())
                    {
                        case "rdoRec":
                            m_AcctGroup = 1;
                            break;
                        case "rdoCashRec":
                            m_AcctGroup = 2;
                            break;
                        case "rdoSetLater":
                            m_AcctGroup = 3;
                            break;
                        default:
                            m_AcctGroup = 0;
                            break;
                    }
                }
            }
        }
        //是否建账相关
        private bool bnoAcctType = false;
        /// <summary>
        /// 不建账事件
        /// </summary>
        /// <param name="e"></param>
        private void NoAcctTypeClick(RoutedEventArgs e)
        {
            var sc = (CheckBox)(e.Source);
            // Mirrors the check box. When true, DoWork sends account type "0" and the completion
            // handler logs NoAcctSystem.
            this.bnoAcctType = (sc.IsChecked == true);
        }
        /// <summary>
        /// 点击纳税类型方法
        /// </summary>
        /// <param name="e"></param>
        private void TaxTypeClick(RoutedEventArgs e)
        {
            var sc = (RadioButton)(e.Source);

            if (sc != null)
            {
                // Unlike VchGroupClick, this handles unchecking as well. An unchecked rdoCommon or
                // rdoSmall stores -1 and leaves TaxRate as it was. Checking one stores 0 with rate
                // "13", or 1 with rate "3".
                switch (sc.Name.ToString())//判断是哪个控件 
                {
                    case "rdoCommon":
                        this.m_TaxType = (sc.IsChecked == true) ? 0 : -1;
                        if (sc.IsChecked == true)
                        {
                            TaxRate = "13";
                        }
                        break;
                    case "rdoSmall":
                        this.m_TaxType = (sc.IsChecked == true) ? 1 : -1;
                        if (sc.IsChecked == true)
                        {
                            TaxRate = "3";
                        }
                        break;
                    default:
                        m_TaxType = -1;
                        break;
                }
            }
        }
        /// <summary>
        /// 改变账套类型的事件
        /// 账套类型有标准和小微企业
        /// </summary>
        /// <param name="e"></param>
        private void AcctTypeChanged(SelectionChangedEventArgs e)
        {
            var sc = (ComboBox)(e.Source);
            var selected = sc.SelectedValue;
            // A null selection leaves the account type unchanged. Any other value must be an
            // integer string, because int.Parse throws on anything else.
            if (selected != null)
            {
                m_AcctType = int.Parse(selected.ToString());
            }
        }


        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, returning false with
        /// smsg set to a display text. Most failures also write "Fail New Acct" to the server log.
        /// The database lookup for the account number runs after its local checks, and the lookup
        /// for the name runs last of all.
        /// </summary>
        private bool CheckValid(out string smsg)
        {
            /* 账套编号/账套名称/账套全称 不能为空
                   存储位置/币种编号/币种名称/币种精度；
                   币种精度<=4
                   
                账套编号不能包含非数字和字符
               */
            smsg = string.Empty;
            var tempAN = this.AcctNum.Trim();
            #region 检查账套编号

            if (string.IsNullOrEmpty(tempAN))//账套编号
            {
                smsg = GUtility.DisText(392);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            int bnum;
            // Rejects a number whose first character is a digit: "1ABC" fails, while a default
            // "AIS…" number passes. This branch shows its own message box instead of filling smsg.
            if (int.TryParse(tempAN.Substring(0, 1), out bnum))
            {
                GUtility.ShowOKMessage(GUtility.DisText(393));
                return false;
            }
            if (!GUtility.CheckString(tempAN))
            {
                smsg = GUtility.DisText(394);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // Single quotes are doubled before the number goes inside the quoted literal of the
            // filter, so A'B becomes 'A''B'.
            if (GUtility.BizExtend.ExistDB("FAcctNumber='" + tempAN.Replace("'", "''") + "'"))
            {
                smsg = GUtility.DisText(395);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // The comparison uses ToUpper, so "user" and "User" are rejected as well.
            if (tempAN.ToUpper() == "USER")
            {
                smsg = GUtility.DisText(396);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            var tempStr = this.AcctName.Trim();
            #region 检查账套名称
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(397);
                GUtility.WriteServerMgLog("Fail New Acct");

                return false;
            }
            if (GUtility.IsContainSpCH(tempStr))
            {
                // Appends a fixed list of characters to display text 299, which is formatted with
                // a line break as its argument.
                smsg = string.Format(GUtility.DisText(299), "\r\n") + ":*?'\"<>|/\\{}";
                return false;
            }
            #endregion

            #region 检查账套路径
            tempStr = this.AcctPath.Trim();
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(400);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // The folder must already exist; nothing here creates it.
            if (!Directory.Exists(tempStr))
            {
                smsg = GUtility.DisText(401);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            #region 检查企业全称
            tempStr = this.OrgName.Trim();
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(402);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            #region 检查币种类型编号
            tempStr = this.CurrencyNo.Trim();
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(403);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            #region 检查币种类型名称
            tempStr = this.CurrencyName.Trim();
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(404);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            #region 检查币种类型精度
            tempStr = this.CurrencyScale.Trim();
            if (string.IsNullOrEmpty(tempStr))
            {
                smsg = GUtility.DisText(405);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            if (!IsNumberic(tempStr))
            {
                smsg = GUtility.DisText(406);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            // The scale must be 0 to 4 inclusive. IsNumberic above ensures the value is digits; a
            // value too long for int is reported as out of range.
            int scale;
            if (!int.TryParse(tempStr, out scale) || scale < 0 || scale > 4)
            {
                smsg = GUtility.DisText(407);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion

            #region 检查增值税税率
            try
            {
                tempStr = this.TaxRate.Trim();
                if (!string.IsNullOrEmpty(tempStr))
                {

                    // An empty rate is allowed. Otherwise the trimmed text must parse as an int
                    // from 0 to 100. "13" passes and "101" gives text 408, while "13.5" or "abc"
                    // make int.Parse throw and end in the catch with text 409.
                    if (int.Parse(tempStr) > 100 || int.Parse(tempStr) < 0)
                    {
                        smsg = GUtility.DisText(408);
                        GUtility.WriteServerMgLog("Fail New Acct");
                        return false;
                    }
                }

            }
            catch
            {
                smsg = GUtility.DisText(409);
                GUtility.WriteServerMgLog("Fail New Acct");
                return false;
            }
            #endregion
            // Looks for the trimmed name among the existing account sets of the current
            // GUtility.PID, with quotes doubled as above. On a match it also sends the NEWACCT_OK
            // op message before returning false.
            if (GUtility.BizExtend.ExistDB("FAcctName='" + AcctName.Trim().Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
            {
                smsg = GUtility.DisText(399);
                GUtility.WriteServerMgLog("Fail New Acct");
                GUtility.SendOpMessage("NEWACCT_OK");
                return false;
            }
            return true;
        }



        /// <summary>
        /// 建立账套
        /// </summary>
        private void CreateNewAcct(RoutedEventArgs e)
        {
            // Creation is allowed only on the third wizard step.
            if (lStep != "3")
            {
                return;
            }
            // This local smsg hides the field, so validation text is shown right here and never
            // reaches the completion handler.
            string smsg = string.Empty;
            if (!CheckValid(out smsg))
            {
                GUtility.ShowOKMessage(smsg);
                return;
            }

            // Validation, including its database lookups, has already run at this point, even when
            // a run is in progress.
            if (bkWorker.IsBusy) //线程状态
            {
                return;
            }

            // The completion handler restores can3Visi. The clicked button is disabled directly
            // through e.Source.
            can3Visi = false;
            var sc = (Button)(e.Source);
            sc.IsEnabled = false;

            GUtility.SendOpMessage("UPDATESSH_STATUSBARTEXT");//通知更新状态栏的显示文台
            bkWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. It builds the parameter map, shows the progress bar and calls
        /// BizExtend.CreateNewAcct with the worker for progress. The result goes to bOK and any
        /// failure text to the smsg field. Exceptions are caught and shown here, so they do not
        /// reach e.Error in the completion handler.
        /// </summary>
        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                // Dictionary.Add throws on a repeated key. The default comparer is case-sensitive,
                // so "TaxType" and "taxtype", and likewise "TaxRate" and "taxrate", are separate
                // entries carrying the same values.
                Dictionary<string, string> ps = new Dictionary<string, string>();   //定义词典(可以添加任意数量的参数)
                ps.Add("AcctType", bnoAcctType ? "0" : this.m_AcctType.ToString()); //账套类型(不建账时类型为0)
                ps.Add("AcctNumber", AcctNum);
                ps.Add("AcctName", AcctName.Trim());
                ps.Add("AcctPath", AcctPath);
                ps.Add("AcctPhone", Phone);
                ps.Add("AcctCompany", OrgName);
                ps.Add("AcctAddress", Address);
                ps.Add("AcctCurrencyNum", CurrencyNo);
                ps.Add("AcctCurrency", CurrencyName);
                ps.Add("AcctCurrencyScale", CurrencyScale);
                // Nature is sent as a flag: "1" when the text is empty and "0" when it holds any
                // text.
                ps.Add("Nature", string.IsNullOrEmpty(Nature) ? "1" : "0");
                ps.Add("StartPeriod", string.IsNullOrEmpty(SPeriod) ? "1" : SPeriod);
                ps.Add("AcctGroup", m_AcctGroup.ToString());
                ps.Add("TaxType", m_TaxType.ToString());
                ps.Add("TaxRate", TaxRate);
                ps.Add("OrgID", GUtility.PID);
                ps.Add("AdminName", GUtility.LoginRealName);
                // The password is sent only in the form returned by GUtility.EncodeUserPassword.
                ps.Add("AdminPWD", GUtility.EncodeUserPassword(GUtility.LoginPWD));
                // An empty start year is replaced by the current year as four digits.
                ps.Add("StartYear", string.IsNullOrEmpty(m_StartYear) ? DateTime.Now.ToString("yyyy") : m_StartYear);
                ps.Add("PeriodCount", m_PeriodCount);
                ps.Add("PeriodDate", m_PeriodDates);
                ps.Add("taxtype", m_TaxType.ToString());
                ps.Add("taxrate", m_TaxRate);
                ps.Add("YearPeriod", m_YearPeriod); //记录自定义期间的计算规则
                if (string.IsNullOrEmpty(m_YearPeriod))
                {
                    GUtility.WriteServerMgLog("Sel-Defined Period");  //选择自定义期间
                }
                AcctTips = GUtility.DisText(388);
                pgVisible = Visibility.Visible;
                this.bOK = GUtility.BizExtend.CreateNewAcct(ps, bk, out smsg);  //账套创建过程

                // Rights synchronisation runs only after BizExtend.CreateNewAcct reports success.
                if (bOK)
                {
                    //创建用户权限同步
                    bool hasSync;
                    GUtility.BizExtend.AcctRightsSynch(out hasSync);
                }
            }
            catch (Exception ex)
            {
                GUtility.ShowErrorMessage(GUtility.DisText(389), ex.Message.ToString());
            }
        }
        #endregion
    }
}
