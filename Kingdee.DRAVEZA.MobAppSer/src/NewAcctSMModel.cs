/*
 * Runs the form that creates a new account set with options the user chooses. Loaded fills in a
 * default company name, number and save path. SetAcctType takes the chosen type from a radio
 * button's name. CreateNewAcctSM acts only at step 4; it checks the input with CheckValid and then
 * starts a BackgroundWorker. DoWork turns the bound properties into the parameter dictionary
 * passed, with the worker, to CreateNewAcct, and its progress reports update PgValue, AcctTips
 * and, at 100, FAcctID. RunWorkerCompleted shows the result from bOK and errorMessage; after a
 * success it reads an install folder from the registry, ends processes with the fixed name in the
 * current session and starts the program again with FAcctID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Data;
using System.Resources;
using Microsoft.Win32;
namespace Kingdee.DRAVEZA.MobAppSer
{
    public class NewAcctSMModel : ParentViewModel
    {
        /// <summary>
        /// A single worker is reused for every attempt. CreateNewAcct receives it and drives the
        /// progress display through its reports, so WorkerReportsProgress must stay on.
        /// </summary>
        BackgroundWorker bkWorker = new BackgroundWorker();
        /// <summary>
        /// Set on the worker thread by DoWork. Read by RunWorkerCompleted both to pick the message
        /// and to decide whether to relaunch the program.
        /// </summary>
        bool bOK = false;
        string errorMessage = string.Empty;
        /// <summary>
        /// Captured from the report of 100 and passed as the command-line argument when the program
        /// is started again.
        /// </summary>
        string FAcctID = string.Empty;

        public NewAcctSMModel()
        {
            this.BindNewAcctSMCommand();
            this.PgValue = 0;
            this.PgVisible = Visibility.Collapsed;

            // Handlers are wired once. ProgressChanged and RunWorkerCompleted are raised through
            // the synchronization context of the thread that called RunWorkerAsync, so they run on
            // that thread.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork(bkWorker);
        }

        #region 后台异步

        /// <summary>
        /// The logged labels depend on the form's state: ApplyMode picks one of two mode strings,
        /// and AcctType "1" to "4" maps to a type label.
        /// </summary>
        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (bOK)
                {
                    string applyMode = this.ApplyMode == true ? "GLAndJXCUniteTrue" : "GLAndJXCUnitFalse";
                    string accttype = string.Empty;
                    // Any value other than "1" to "4" leaves accttype empty, and that empty string
                    // is still logged.
                    switch (this.AcctType)
                    {
                        case "1":
                            accttype = "AcctType-Enterprise";
                            break;
                        case "3":
                            accttype = "AcctType-NewRule";
                            break;
                        case "2":
                            accttype = "AcctType-Small";
                            break;
                        case "4":
                            accttype = "AcctType-2013Rule";
                            break;
                        default:
                            break;
                    }
                    GUtility.WriteServerMgLog(applyMode);
                    GUtility.WriteServerMgLog(accttype);
                    GUtility.WriteServerMgLog("NewAcctSM Success！");
                    GUtility.ShowSuccessMessage(GUtility.DisText(398));
                }
                else
                {
                    GUtility.WriteServerMgLog("Fail New AcctSM");
                    GUtility.ShowOKMessage(this.errorMessage);
                }
            }
            else if (e.Error != null)
            {
                GUtility.WriteServerMgLog("Fail New AcctSM）");
                GUtility.ShowOKMessage(e.Error.ToString());
            }
            // These two steps run on every outcome, before the relaunch, so the form is closed
            // even when the install path lookup fails afterwards.
            this.Can3Visi = true;
            GUtility.SendOpMessage("CLOSE_CREATEACCT");
            
            // The relaunch happens only when DoWork finished without an escaping exception and
            // creation succeeded.
            if (e.Error == null && bOK)
            {
                // An empty result, which means the key or value could not be read, shows a message
                // and skips the relaunch; the account set itself has already been created.
                string KDECInstall_SM = GetInstallPath_SM();
                if (KDECInstall_SM == "")
                {
                    GUtility.ShowOKMessage(GUtility.DisText(410));
                    return;
                }
                // Restricting the match to the current session ends only this user's instances of
                // the program, not those of other logged-on sessions.
                int currentSessionID = Process.GetCurrentProcess().SessionId;
                string PrcessName = "KICMain";
                // Every match is killed, not only the first, so all copies in the session are gone
                // before the new start.
                foreach (Process prs in Process.GetProcesses())
                {
                    if ((prs.ProcessName == PrcessName) && (prs.SessionId == currentSessionID))
                    {
                        prs.Kill();
                    }
                }
                // The fixed 2000 ms pause happens on the thread running this handler and gives the
                // killed processes time to exit before the new start.
                Thread.Sleep(2000);
                // The executable is looked up in the folder read from the registry, and FAcctID is
                // passed as the argument so the new instance receives the account created here.
                Process.Start(KDECInstall_SM + "\\KICMain.exe ", this.FAcctID);
            }
            
        }
       
        void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.PgValue = e.ProgressPercentage;
            // UserState is read only for a report of exactly 100 and converted with ToString into
            // FAcctID; lower reports leave it unchanged.
            if (e.ProgressPercentage == 100)
            {
                this.FAcctID = e.UserState.ToString();
            }
            // Example: a report of 60 sets PgValue to 60 and AcctTips to "60%".
            this.AcctTips = e.ProgressPercentage.ToString() + "%";
        }
        #endregion

        #region 属性

        private int m_Currentstep = 1;
        /// <summary>
        /// CreateNewAcctSM only acts when this is 4. It starts at 1, and within this class it
        /// changes only through this setter.
        /// </summary>
        public Int32 Currentstep
        {
            get
            {
                return m_Currentstep;
            }
            set
            {
                if (this.m_Currentstep == value)
                {
                    return;
                }
                var oldValue = this.m_Currentstep;
                this.m_Currentstep = value;
                RaisePropertyChanged<Int32>("Currentstep", oldValue, value, true);
            }
        }

        private bool m_Can3Visi = true;
        /// <summary>
        /// Every property in this region returns early when the value is equal, so no notification
        /// fires. Otherwise it stores the value and then calls RaisePropertyChanged with the old
        /// and new values and the broadcast flag set. Can3Visi is false while a creation runs and
        /// true again after completion.
        /// </summary>
        public bool Can3Visi
        {
            get
            {
                return m_Can3Visi;
            }
            set
            {
                if (this.m_Can3Visi == value)
                {
                    return;
                }
                var oldValue = this.m_Can3Visi;
                this.m_Can3Visi = value;
                RaisePropertyChanged<bool>("Can3Visi", oldValue, value, true);
            }
        }

        private string m_AcctTips = string.Empty;
        public string AcctTips
        {
            get
            {
                return m_AcctTips;
            }
            set
            {
                if (this.m_AcctTips == value)
                {
                    return;
                }
                var oldValue = this.m_AcctTips;
                this.m_AcctTips = value;
                RaisePropertyChanged<string>("AcctTips", oldValue, value, true);
            }
        }

        private int m_PgValue = 0;
        public int PgValue
        {
            get
            {
                return m_PgValue;
            }
            set
            {
                if (this.m_PgValue == value)
                {
                    return;
                }
                var oldValue = this.m_PgValue;
                this.m_PgValue = value;
                RaisePropertyChanged<int>("PgValue", oldValue, value, true);
            }
        }

        private Visibility m_PgVisible = Visibility.Collapsed;
        public Visibility PgVisible
        {
            get
            {
                return m_PgVisible;
            }
            set
            {
                if (this.m_PgVisible == value)
                {
                    return;
                }
                var oldValue = this.m_PgVisible;
                this.m_PgVisible = value;
                RaisePropertyChanged<Visibility>("PgVisible", oldValue, value, true);
            }
        }

        private string m_OrgName = string.Empty;
        public string OrgName
        {
            get
            {
                return m_OrgName;
            }
            set
            {
                if (this.m_OrgName == value)
                {
                    return;
                }
                var oldValue = this.m_OrgName;
                this.m_OrgName = value;
                RaisePropertyChanged<string>("OrgName", oldValue, value, true);
            }
        }

        private string m_AcctNum = string.Empty;
        public string AcctNum
        {
            get
            {
                return m_AcctNum;
            }
            set
            {
                if (this.m_AcctNum == value)
                {
                    return;
                }
                var oldValue = this.m_AcctNum;
                this.m_AcctNum = value;
                RaisePropertyChanged<string>("AcctNum", oldValue, value, true);
            }
        }

        private string m_AcctName = string.Empty;
        public string AcctName
        {
            get
            {
                return m_AcctName;
            }
            set
            {
                if (this.m_AcctName == value)
                {
                    return;
                }
                var oldValue = this.m_AcctName;
                this.m_AcctName = value;
                RaisePropertyChanged<string>("AcctName", oldValue, value, true);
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
                if (this.m_AcctPath == value)
                {
                    return;
                }
                var oldValue = this.m_AcctPath;
                this.m_AcctPath = value;
                RaisePropertyChanged<string>("AcctPath", oldValue, value, true);
            }
        }

        private bool m_ApplyMode = true;
        /// <summary>
        /// True sends GLAndJXCUnite "0" and false sends "1", the reverse of the boolean, and it
        /// also picks the mode label logged after a success.
        /// </summary>
        public bool ApplyMode
        {
            get
            {
                return m_ApplyMode;
            }
            set
            {
                if (this.m_ApplyMode == value)
                {
                    return;
                }
                var oldValue = this.m_ApplyMode;
                this.m_ApplyMode = value;
                RaisePropertyChanged<bool>("ApplyMode", oldValue, value, true);
            }
        }

        private bool m_IsPointAccounting = true;
        public bool IsPointAccounting
        {
            get
            {
                return m_IsPointAccounting;
            }
            set
            {
                if (this.m_IsPointAccounting == value)
                {
                    return;
                }
                var oldValue = this.m_IsPointAccounting;
                this.m_IsPointAccounting = value;
                RaisePropertyChanged<bool>("IsPointAccounting", oldValue, value, true);
            }
        }

        /// <summary>
        /// Becomes UnderStockClose "1" when true, which is the default.
        /// </summary>
        private bool m_IsNegativeInventoryCheck = true;
        public bool IsNegativeInventoryCheck
        {
            get
            {
                return m_IsNegativeInventoryCheck;
            }
            set
            {
                if (this.m_IsNegativeInventoryCheck == value)
                {
                    return;
                }
                var oldValue = this.m_IsNegativeInventoryCheck;
                this.m_IsNegativeInventoryCheck = value;
                RaisePropertyChanged<bool>("IsNegativeInventoryCheck", oldValue, value, true);
            }
        }

        /// <summary>
        /// Becomes UnderStockOut; the default of false sends "0".
        /// </summary>
        private bool m_IsNegativeInventoryOut = false;
        public bool IsNegativeInventoryOut
        {
            get
            {
                return m_IsNegativeInventoryOut;
            }
            set
            {
                if (this.m_IsNegativeInventoryOut == value)
                {
                    return;
                }
                var oldValue = this.m_IsNegativeInventoryOut;
                this.m_IsNegativeInventoryOut = value;
                RaisePropertyChanged<bool>("IsNegativeInventoryOut", oldValue, value, true);
            }
        }

        /// <summary>
        /// Code and name must both be non-empty, and the name must be at most 20 characters, before
        /// CheckValid passes.
        /// </summary>
        private string m_CurrencyCode = string.Empty;
        public string CurrencyCode
        {
            get
            {
                return m_CurrencyCode;
            }
            set
            {
                if (this.m_CurrencyCode == value)
                {
                    return;
                }
                var oldValue = this.m_CurrencyCode;
                this.m_CurrencyCode = value;
                RaisePropertyChanged<string>("CurrencyCode", oldValue, value, true);
            }
        }

        private string m_CurrencyName = string.Empty;
        public string CurrencyName
        {
            get
            {
                return m_CurrencyName;
            }
            set
            {
                if (this.m_CurrencyName == value)
                {
                    return;
                }
                var oldValue = this.m_CurrencyName;
                this.m_CurrencyName = value;
                RaisePropertyChanged<string>("CurrencyName", oldValue, value, true);
            }
        }

        /// <summary>
        /// Holds the part of a radio button name after the first underscore; the default "1" takes
        /// the first branch of the label switch.
        /// </summary>
        private string m_AcctType = "1";
        public string AcctType
        {
            get
            {
                return m_AcctType;
            }
            set
            {
                if (this.m_AcctType == value)
                {
                    return;
                }
                var oldValue = this.m_AcctType;
                this.m_AcctType = value;
                RaisePropertyChanged<string>("AcctType", oldValue, value, true);
            }
        }

        /// <summary>
        /// Start year and period are passed to the creation call as they are, with no checks in
        /// CheckValid.
        /// </summary>
        private string m_StartYear = string.Empty;
        public string StartYear
        {
            get
            {
                return m_StartYear;
            }
            set
            {
                if (this.m_StartYear == value)
                {
                    return;
                }
                var oldValue = this.m_StartYear;
                this.m_StartYear = value;
                RaisePropertyChanged<string>("StartYear", oldValue, value, true);
            }
        }

        private string m_StartPeriod = string.Empty;
        public string StartPeriod
        {
            get
            {
                return m_StartPeriod;
            }
            set
            {
                if (this.m_StartPeriod == value)
                {
                    return;
                }
                var oldValue = this.m_StartPeriod;
                this.m_StartPeriod = value;
                RaisePropertyChanged<string>("StartPeriod", oldValue, value, true);
            }
        }

        #endregion

        #region 事件
        /// <summary>
        /// 加载事件
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }
        /// <summary>
        /// 新建账套
        /// </summary>
        public RelayCommand<RoutedEventArgs> CreateNewAcctSMCommand { get; private set; }
        /// <summary>
        /// 设置账套类型
        /// </summary>
        public RelayCommand<RoutedEventArgs> AcctTypeClickedCommand { get; private set; }

        /// <summary>
        /// No can-execute delegate is given, so each command is always executable; repeats are
        /// stopped by the step, IsBusy and button checks instead.
        /// </summary>
        private void BindNewAcctSMCommand()
        {
            //加载事件
            this.LoadedCommand = new RelayCommand(() => this.Loaded());
            //关闭事件
            this.ClosingCommand = new RelayCommand(() => this.Closing());
            //新建账套
            this.CreateNewAcctSMCommand = new RelayCommand<RoutedEventArgs>((arg) => this.CreateNewAcctSM(arg));
            //设置账套类型
            this.AcctTypeClickedCommand = new RelayCommand<RoutedEventArgs>(arg => this.SetAcctType(arg));
        }
        /// <summary>
        /// 初始化变量
        /// </summary>
        private void Loaded()
        {
            this.OrgName = GUtility.OrgName;
            this.AcctName = GUtility.OrgName;
            // The three letters plus a 14-digit timestamp give 17 characters, which starts with a
            // letter and stays within the 80-character limit.
            this.AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddHHmmss");
            this.AcctPath = AcctGUtility.GetAcctSavePath("RSPath");
        }
        /// <summary>
        /// 窗口关闭，必须进行的操作
        /// </summary>
        private void Closing()
        {
            this.BeforeClosing();
            // Runs after BeforeClosing. It removes this instance's NotificationMessage<object>
            // registrations and drops this type from the default SimpleIoc container.
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            SimpleIoc.Default.Unregister<NewAcctSMModel>();
        }
        /// <summary>
        /// 选择账套类型
        /// </summary>
        /// <param name="e"></param>
        public void SetAcctType(RoutedEventArgs e)
        {
            RadioButton rbt = (RadioButton)e.Source;
            // The name is split on underscores and element 1 is kept: a button named "rb_3" sets
            // AcctType to "3", and a name with no underscore makes the index throw.
            this.AcctType = rbt.Name.Split(new char[] { '_' })[1];
        }

        private void CreateNewAcctSM(RoutedEventArgs e)
        {

            // The Source must be a Button; any other source makes the cast throw before the step
            // check.
            Button btn = (Button)e.Source;
            if (this.Currentstep != 4)
            {
                return;
            }
            string smsg = string.Empty;
            if (!CheckValid(out smsg))
            {
                GUtility.ShowOKMessage(smsg);
                return;
            }
           
            // A busy worker makes the click do nothing; RunWorkerAsync would throw
            // InvalidOperationException if called while busy.
            if (bkWorker.IsBusy)
            {
                return;
            }
            this.Can3Visi = false;
            btn.IsEnabled = false;
            GUtility.SendOpMessage("UPDATESSH_STATUSBARTEXT");
            bkWorker.RunWorkerAsync();
        }
        #endregion

        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                Dictionary<string, string> sParateDic = new Dictionary<string, string>();
                #region 参数
                // Company, name and number are trimmed at the end to match the TrimEnd-based
                // limits in CheckValid, while the path and the currency fields are passed as they
                // are.
                sParateDic["AcctCompany"] = this.OrgName.TrimEnd();
                sParateDic["AcctName"] = this.AcctName.TrimEnd();
                sParateDic["AcctNumber"] = this.AcctNum.TrimEnd();
                sParateDic["AcctPath"] = this.AcctPath;
                sParateDic["AcctCurrency"] = this.CurrencyName;
                sParateDic["AcctCurrencyNum"] = this.CurrencyCode;
                // The scale is fixed at "2" whatever currency is chosen.
                sParateDic["AcctCurrencyScale"] = "2";
                sParateDic["StartYear"] = this.StartYear;
                sParateDic["StartPeriod"] = this.StartPeriod;
                sParateDic["AcctType"] = this.AcctType;
                // Each boolean option is turned into "1" or "0"; GLAndJXCUnite is the only one
                // where true gives "0".
                sParateDic["GLAndJXCUnite"] = this.ApplyMode == true ? "0" : "1";
                sParateDic["MutiStockCalculate"] = this.IsPointAccounting == true ? "1" : "0";
                sParateDic["UnderStockClose"] = this.IsNegativeInventoryCheck == true ? "1" : "0";
                sParateDic["UnderStockOut"] = this.IsNegativeInventoryOut == true ? "1" : "0";
                sParateDic["AcctAddress"] = "";
                sParateDic["AcctPhone"] = "";
                sParateDic["OrgID"] = GUtility.PID;
                sParateDic["AcctGroup"] = "0";
                sParateDic["PeriodCount"] = "0";
                sParateDic["PeriodDate"] = "";
                sParateDic["taxrate"] = "";
                sParateDic["taxtype"] = "0";
                sParateDic["Description"] = "";
                #endregion

                // The display text is set before the creation call and is replaced by the first
                // percentage report.
                this.AcctTips = GUtility.DisText(388);
                this.PgVisible = Visibility.Visible;
                // The worker is passed so CreateNewAcct can report progress. Rights are
                // synchronised only after success, and the isSucess output leaves bOK unchanged.
                bOK = GUtility.BizExtend.CreateNewAcct(sParateDic, bkWorker, out errorMessage);
                if (bOK)
                {
                    bool isSucess = false;
                    GUtility.BizExtend.AcctRightsSynch(out isSucess);
                }
            }
            catch (Exception ex)
            {
                // Exceptions caught here do not reach e.Error, so RunWorkerCompleted decides by
                // whatever value bOK holds.
                GUtility.ShowOKMessage(ex.Message);
            }
        }

        #region private function

        // 得到HKEY_LOCAL_MACHINE\\SOFTWARE\\Kingdee\\Commerce下的Path注册表项
        private string GetInstallPath_SM()
        {
            try
            {
                // {0} becomes WOW6432Node\ on a 64-bit OS, the registry view used by 32-bit
                // programs, and is empty otherwise.
                string strRegPath = @"SOFTWARE\{0}Kingdee\Commerce\Lean";
                if (Environment.Is64BitOperatingSystem)
                {
                    strRegPath = string.Format(strRegPath, @"WOW6432Node\");
                }
                else
                {
                    strRegPath = string.Format(strRegPath, @"");
                }
                if (strRegPath == "")
                {
                    return "";
                }
                // Opened read-only; a missing key returns null, and the following GetValue then
                // throws into the catch below, giving "".
                RegistryKey HKLMSMSoftware = Registry.LocalMachine.OpenSubKey(strRegPath, false);
                Object strPath = HKLMSMSoftware.GetValue("Path");
                if (strPath != null)
                {
                    return strPath.ToString();
                }
            }
            catch (Exception err)
            {
                // The failure is logged with the same display text that RunWorkerCompleted shows
                // when this method returns "".
                GUtility.WriteSerLog(GUtility.DisText(410) + err.Message);
            }
            return "";
        }

        /// <summary>
        /// 检查数据
        /// </summary>
        /// <param name="smsg"></param>
        /// <returns></returns>
        private bool CheckValid(out string smsg)
        {
            // Checks run in a fixed order, and the first failure puts a display text into smsg and
            // returns false. Most failures log a line; the special-character and 255-length
            // failures do not.
            smsg = string.Empty;
            if (string.IsNullOrEmpty(this.OrgName))
            {
                smsg = GUtility.DisText(402);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (this.OrgName.TrimEnd().Length > 50)
            {
                smsg = GUtility.DisText(411);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (string.IsNullOrEmpty(this.AcctNum))
            {
                smsg = GUtility.DisText(392);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }

            int temp;
            // A leading digit is rejected, so "2ABC" fails while "A2BC" passes; IsNullOrEmpty
            // above guarantees that Substring has a character to take.
            if (int.TryParse(this.AcctNum.Substring(0, 1), out temp))
            {
                smsg = GUtility.DisText(393);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (!GUtility.CheckString(this.AcctNum))
            {
                smsg = GUtility.DisText(394);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }

            string condition = "FEdition=4";
            // Quotes are doubled, so A'B is queried as 'A''B'. Here this database check runs
            // before the reserved-word and length checks on the number.
            if (GUtility.BizExtend.ExistDB(string.Format("FAcctNumber='{0}' and {1}", this.AcctNum.Replace("'", "''"), condition)))
            {
                smsg = GUtility.DisText(395);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }

            // The number is trimmed on both sides and upper-cased first, so "user" and " User "
            // are both rejected.
            if (this.AcctNum.Trim().ToUpper().Equals("USER"))
            {
                smsg = GUtility.DisText(396);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (this.AcctNum.TrimEnd().Length > 80)
            {
                smsg = GUtility.DisText(412);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (string.IsNullOrEmpty(this.AcctName))
            {
                smsg = GUtility.DisText(397);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }

            if (GUtility.IsContainSpCH(this.AcctName))
            {
                smsg = string.Format(GUtility.DisText(299), ("\r\n")) + ":" + @"*?'""<>|/\{}";
                return false;
            }


            if (this.AcctName.TrimEnd().Length > 255)
            {
                smsg = GUtility.DisText(413);
                return false;
            }

            // The name must be unique within the current PID. On a clash this check also sends
            // NEWACCTSM_OK before it fails.
            if (GUtility.BizExtend.ExistDB("FAcctName='" + this.AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
            {
                smsg = GUtility.DisText(399);
                GUtility.WriteServerMgLog("Fail New AcctSM");
                GUtility.SendOpMessage("NEWACCTSM_OK");
                return false;
            }
            if (string.IsNullOrEmpty(this.AcctPath))
            {
                smsg = GUtility.DisText(400);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (!Directory.Exists(this.AcctPath))
            {
                smsg = GUtility.DisText(401);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            // The path limit uses the raw length, while the earlier text limits are measured after
            // TrimEnd.
            if (this.AcctPath.Length > 128)
            {
                smsg = GUtility.DisText(414);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (string.IsNullOrEmpty(this.CurrencyCode))
            {
                smsg = GUtility.DisText(403);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            if (string.IsNullOrEmpty(this.CurrencyName))
            {
                smsg = GUtility.DisText(404);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            // This limit counts the raw length of the currency name without trimming.
            if (this.CurrencyName.Length > 20)
            {
                smsg = GUtility.DisText(415);
                GUtility.WriteServerMgLog("Fail New AcctSM"); return false;
            }
            return true;
        }
        #endregion
    }
}
