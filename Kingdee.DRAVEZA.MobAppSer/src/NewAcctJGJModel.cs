/*
 * Runs the form that creates a new account set with mostly fixed settings. Loaded fills in a
 * default company name, number and save path. CreateNewAcctStoreCommand checks the input with
 * CheckValid and starts a BackgroundWorker. DoWork builds a parameter dictionary and passes it,
 * with the worker, to CreateNewAcct; the progress that call reports is mirrored into PgValue and
 * AcctTips by ProgressChanged. The outcome is left in bOK and errorMessage for RunWorkerCompleted,
 * which shows it, sets Can3Visi back to true and sends the close message. ClosingCommand removes
 * this instance from the messenger and from the container.
 */
using System;
using System.Collections.Generic;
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
    public class NewAcctJGJModel : ParentViewModel
    {
        /// <summary>
        /// A single worker is reused for every creation attempt. Progress reporting must stay on,
        /// because CreateNewAcct receives this worker and its reports are what drive PgValue
        /// through ProgressChanged.
        /// </summary>
        BackgroundWorker bkWorker = new BackgroundWorker();
        /// <summary>
        /// Written by DoWork on the worker thread and read by RunWorkerCompleted to choose between
        /// the success message and errorMessage.
        /// </summary>
        bool bOK = false;
        /// <summary>
        /// Filled through the out parameter of CreateNewAcct and shown unchanged when bOK is false.
        /// </summary>
        string errorMessage = string.Empty;
        /// <summary>
        /// Set from the progress report that reaches 100.
        /// </summary>
        string FAcctID = string.Empty;
        public NewAcctJGJModel()
        {
            this.BindNewAcctSMCommand();
            // Progress starts at zero and hidden; DoWork makes it visible once creation begins.
            this.PgValue = 0;
            this.PgVisible = Visibility.Collapsed;

            // Handlers are attached once, here. BackgroundWorker raises ProgressChanged and
            // RunWorkerCompleted through the synchronization context of the thread that called
            // RunWorkerAsync, so those handlers run on that thread, while DoWork runs on a pool
            // thread.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The field is passed instead of sender; with this wiring both are the same worker.
            this.DoWork(bkWorker);
        }

        #region 后台异步

        /// <summary>
        /// There are three outcomes. No exception with bOK true shows the success text. No
        /// exception with bOK false shows errorMessage. An exception that escapes DoWork shows its
        /// full ToString. In every case Can3Visi goes back to true and CLOSE_CREATEACCT is sent.
        /// </summary>
        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (bOK)
                {
                    GUtility.WriteServerMgLog("New BasicSM Success!");
                    GUtility.ShowSuccessMessage(GUtility.DisText(551));
                }
                else
                {
                    GUtility.WriteServerMgLog("New BasicSM Fail!");
                    GUtility.ShowOKMessage(this.errorMessage);
                }
            }
            else if (e.Error != null)
            {
                GUtility.WriteServerMgLog("New BasicSM Fail!");
                GUtility.ShowOKMessage(e.Error.ToString());
            }
            this.Can3Visi = true;
            GUtility.SendOpMessage("CLOSE_CREATEACCT");
        }

        void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.PgValue = e.ProgressPercentage;
            // UserState is read only for a report of exactly 100 and turned into FAcctID with
            // ToString; lower reports leave FAcctID as it was.
            if (e.ProgressPercentage == 100)
            {
                this.FAcctID = e.UserState.ToString();

            }
            // Example: a report of 45 sets PgValue to 45 and AcctTips to "45%", replacing the text
            // DoWork set before creation started.
            this.AcctTips = e.ProgressPercentage.ToString() + "%";
        }
        #endregion

        #region 属性

        private bool m_Can3Visi = true;
        /// <summary>
        /// Every property in this region follows one pattern. An equal value returns early, so no
        /// change notification fires. Otherwise the backing field is updated first, and then
        /// RaisePropertyChanged gets the old and new values with the broadcast flag set. Can3Visi
        /// goes false while a creation runs and back to true when it completes.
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
        /// <summary>
        /// Percentage shown by the progress bar; the constructor sets it to 0 and ProgressChanged
        /// updates it afterwards.
        /// </summary>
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

        private bool m_IsPointAccounting = true;
        /// <summary>
        /// Defaults to true, which DoWork sends as MutiStockCalculate "1"; false sends "0".
        /// </summary>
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
        public RelayCommand<RoutedEventArgs> CreateNewAcctStoreCommand { get; private set; }

        /// <summary>
        /// Each can-execute lambda returns true, so CanExecute never blocks these commands; a
        /// repeated start is stopped by the IsBusy check and by disabling the button instead.
        /// </summary>
        private void BindNewAcctSMCommand()
        {
            //加载事件
            this.LoadedCommand = new RelayCommand(() => this.Loaded(), () => true);
            //关闭事件
            this.ClosingCommand = new RelayCommand(() => this.Closing(), () => true);
            //新建账套
            this.CreateNewAcctStoreCommand = new RelayCommand<RoutedEventArgs>((arg) => this.CreateNewAcctStore(arg), (arg) => true);

        }
        /// <summary>
        /// 初始化变量
        /// </summary>
        private void Loaded()
        {
            // The account name defaults to the organisation name. AcctNum is the three letters
            // followed by a 14-digit timestamp, 17 characters in all, so it starts with a letter
            // and stays within the 80-character limit in CheckValid.
            this.OrgName = GUtility.OrgName;
            this.AcctName = GUtility.OrgName;
            this.AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddHHmmss");
            this.AcctPath = AcctGUtility.GetAcctSavePath("RSPath");
        }
        /// <summary>
        /// 窗口关闭，必须进行的操作
        /// </summary>
        private object Closing()
        {
            // Order: the base class clean-up runs first. Then this instance's Messenger
            // registrations for NotificationMessage<object> are removed, and this type's
            // registration in the default SimpleIoc container is dropped.
            this.BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            SimpleIoc.Default.Unregister<NewAcctJGJModel>();
            return null;
        }

        private object CreateNewAcctStore(RoutedEventArgs e)
        {

            // The Source of the command argument must be a Button; any other source makes the cast
            // throw before validation runs.
            Button btn = (Button)e.Source;
            string smsg = string.Empty;
            if (!CheckValid(out smsg))
            {
                GUtility.ShowOKMessage(smsg);
                return null;
            }

            // A click while the worker is busy is ignored; calling RunWorkerAsync on a busy worker
            // would throw InvalidOperationException.
            if (bkWorker.IsBusy)
            {
                return null;
            }
            this.Can3Visi = false;
            // Validation runs before the button is disabled, so a failed check leaves the button
            // clickable for another try.
            btn.IsEnabled = false;
            GUtility.SendOpMessage("UPDATESSH_STATUSBARTEXT");
            bkWorker.RunWorkerAsync();
            return null;
        }
        #endregion

        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                Dictionary<string, string> sParateDic = new Dictionary<string, string>();
                #region 参数
                // Text fields are trimmed only at the end, which matches the TrimEnd-based length
                // checks in CheckValid; the path is passed untrimmed. Currency, scale, account
                // type and both under-stock flags are fixed values for this form, and the stock
                // calculation flag is the only one that comes from user input.
                sParateDic["AcctCompany"] = this.OrgName.TrimEnd();
                sParateDic["AcctName"] = this.AcctName.TrimEnd();
                sParateDic["AcctNumber"] = this.AcctNum.TrimEnd();
                sParateDic["AcctPath"] = this.AcctPath;
                sParateDic["AcctCurrency"] = "人民币";
                sParateDic["AcctCurrencyNum"] = "RMB";
                sParateDic["AcctCurrencyScale"] = "2";
                // Start year and period come from the clock when the worker runs, not from input.
                // Months are not zero-padded, so March gives "3".
                sParateDic["StartYear"] = DateTime.Now.Year.ToString();
                sParateDic["StartPeriod"] = DateTime.Now.Month.ToString();
                sParateDic["AcctType"] = "4";
                sParateDic["GLAndJXCUnite"] = "1"; //SM：0 财务业务一体化；1：业务
                sParateDic["MutiStockCalculate"] = this.IsPointAccounting == true ? "1" : "0";
                sParateDic["UnderStockClose"] = "1";
                sParateDic["UnderStockOut"] = "1";
                sParateDic["AcctAddress"] = "";
                sParateDic["AcctPhone"] = "";
                sParateDic["OrgID"] = GUtility.PID;
                sParateDic["AcctGroup"] = "0";
                sParateDic["PeriodCount"] = "0";
                sParateDic["PeriodDate"] = "";
                sParateDic["taxrate"] = "";
                sParateDic["taxtype"] = "0";
                #endregion

                // Set before the creation call, so the panel has text until the first progress
                // report overwrites it.
                this.AcctTips = "正在新建账套。。。。 ";
                this.PgVisible = Visibility.Visible;
                // CreateNewAcct gets the worker so it can report progress. Rights are synchronised
                // only after a successful creation, and the isSucess output does not change bOK.
                bOK = GUtility.BizExtend.CreateNewAcct(sParateDic, bkWorker, out errorMessage);
                if (bOK)
                {
                    bool isSucess = false;
                    GUtility.BizExtend.AcctRightsSynch(out isSucess);
                }
            }
            catch (Exception ex)
            {
                // An exception raised inside the try is shown here and never reaches e.Error, so
                // RunWorkerCompleted then reports according to whatever value bOK holds.
                GUtility.ShowOKMessage(ex.Message.ToString());
            }
        }

        #region private function

        // 得到HKEY_LOCAL_MACHINE\\SOFTWARE\\Kingdee\\Commerce下的Path注册表项
        private string GetInstallPath_SM()
        {
            try
            {

                // The {0} slot gets WOW6432Node\ on a 64-bit OS, which is the registry view for
                // 32-bit programs, and nothing otherwise; the extra format argument is ignored.
                string strRegPath = @"SOFTWARE\{0}Kingdee\Commerce\Store";
                string strKDECInstall = string.Empty;
                if (Environment.Is64BitOperatingSystem)
                {
                    strRegPath = string.Format(strRegPath, @"WOW6432Node\", strKDECInstall);
                }
                else
                {
                    strRegPath = string.Format(strRegPath, @"", strKDECInstall);
                }
                if (strRegPath == "")
                {
                    return "";
                }
                // Opens the key read-only; a missing key makes GetValue throw, which the catch
                // turns into "".
                RegistryKey HKLMSMSoftware = Registry.LocalMachine.OpenSubKey(strRegPath, false);
                Object strPath = HKLMSMSoftware.GetValue("Path");
                if (strPath != null)
                {
                    return strPath.ToString();
                }
            }
            catch (Exception err)
            {
                FileOperatorDAL.WriteManageLog("获取注册表的安装路径异常：" + err.Message);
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
            // returns false. Most failures also write the same log line; the special-character and
            // 255-length failures do not.
            smsg = string.Empty;
            if (string.IsNullOrEmpty(this.OrgName))
            {
                smsg = GUtility.DisText(402);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (this.OrgName.TrimEnd().Length > 50)
            {
                smsg = GUtility.DisText(411);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (string.IsNullOrEmpty(this.AcctNum))
            {
                smsg = GUtility.DisText(392);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            int temp;
            // IsNullOrEmpty above guarantees at least one character. A number whose first
            // character is a digit, such as "9ABC", is rejected; a sign alone such as "-" does not
            // parse and passes.
            if (int.TryParse(this.AcctNum.Substring(0, 1), out temp))
            {
                smsg = GUtility.DisText(393);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (!GUtility.CheckString(this.AcctNum))
            {
                smsg = GUtility.DisText(394);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }

            // The number is compared after trimming both ends and upper-casing, so " user " is
            // rejected too.
            if (this.AcctNum.Trim().ToUpper().Equals("USER"))
            {
                smsg = GUtility.DisText(396);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (this.AcctNum.TrimEnd().Length > 80)
            {
                smsg = GUtility.DisText(412);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (string.IsNullOrEmpty(this.AcctName))
            {
                smsg = GUtility.DisText(397);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }

            if (GUtility.IsContainSpCH(this.AcctName))
            {
                // The message is the display text with a line break filled into its placeholder,
                // followed by the list of characters shown to the user.
                smsg = string.Format(GUtility.DisText(299), ("\r\n")) + ":" + @"*?'""<>|/\{}";
                return false;
            }
            if (this.AcctName.TrimEnd().Length > 255)
            {
                smsg = GUtility.DisText(413);
                return false;
            }


            string condition = "FEdition=4";
            // Single quotes are doubled before the value goes into the filter, so A'B becomes
            // 'A''B'. The number only has to be unique among rows with FEdition=4.
            if (GUtility.BizExtend.ExistDB(string.Format("FAcctNumber='{0}' and {1}", this.AcctNum.Replace("'", "''"), condition)))
            {
                smsg = GUtility.DisText(395);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }

            // The name must be unique within the current PID. On a clash this check also sends
            // NEWACCTSM_OK before it fails.
            if (GUtility.BizExtend.ExistDB("FAcctName='" + this.AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
            {
                smsg = GUtility.DisText(399);
                GUtility.WriteServerMgLog("Fail New BasicSM");
                GUtility.SendOpMessage("NEWACCTSM_OK");
                return false;
            }
            if (string.IsNullOrEmpty(this.AcctPath))
            {
                smsg = GUtility.DisText(400);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            if (!Directory.Exists(this.AcctPath))
            {
                smsg = GUtility.DisText(401);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            // This limit counts the raw length, unlike the earlier limits, which are measured
            // after TrimEnd.
            if (this.AcctPath.Length > 128)
            {
                smsg = GUtility.DisText(414);
                GUtility.WriteServerMgLog("Fail New BasicSM"); return false;
            }
            return true;
        }
        #endregion
    }
}
