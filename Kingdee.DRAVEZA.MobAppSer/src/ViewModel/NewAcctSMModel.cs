/*
 * View model behind the new-account wizard window. Bound properties collect the user's settings
 * and raise change notifications only when a value changes. Loaded fills default values. The
 * create command runs only on step 4; it validates all fields with CheckValid, then starts a
 * BackgroundWorker. The worker packs the fields into a string dictionary and calls CreateNewAcct,
 * whose progress reports drive the progress bar and deliver the new account ID at 100%. On
 * completion the model logs the result, shows a message and asks the window to close. On success
 * it restarts the client process with the new ID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 新建账套窗口
    /// </summary>
    public class NewAcctSMModel : ViewModelBase
    {

        #region 变量
        /// <summary>
        ///后台线程，建立默认数据库
        /// </summary>
        private BackgroundWorker bkWorker = new BackgroundWorker();

        /// <summary>
        /// Set on the worker thread by CreateNewAcct and read in RunWorkerCompleted. It starts
        /// false and keeps its previous value if DoWork throws before assigning it.
        /// </summary>
        private bool bOK;

        /// <summary>
        /// Passed by ref to CreateNewAcct and to nothing else. It is shown to the user when
        /// creation returns false.
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// Filled only when a progress report of exactly 100 arrives. It becomes the command-line
        /// argument of the restarted client, so it stays empty if 100 is never reported.
        /// </summary>
        private string FAcctID = string.Empty;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public NewAcctSMModel()
        {
            //设置命令
            this.BindNewAcctSMCommand();

            //初始化
            this.PgValue = 0;
            // The progress bar stays hidden until DoWork makes it visible at the start of
            // creation.
            this.PgVisible = Visibility.Collapsed;

            //初始化BackgroundWorker
            bkWorker.WorkerReportsProgress = true;
            // Progress reporting is enabled because the worker itself is handed to CreateNewAcct.
            // ProgressChanged is the only place FAcctID is set.
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        #endregion

        #region BackgroundWorker事件
        /// <summary>
        /// 线程主体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so everything DoWork does happens off the UI thread.
            DoWork(bkWorker);
        }

        /// <summary>
        /// 统一的线程主体
        /// </summary>
        /// <param name="bk"></param>
        private void DoWork(BackgroundWorker bk)
        {
            // Any exception is caught and shown here, so it never reaches e.Error. The completion
            // handler then takes the bOK branch using whatever value bOK already holds.
            try
            {
                Dictionary<string, string> finfo = new Dictionary<string, string>();
                // The company, account name and account number have trailing spaces removed, while
                // the path and currency values are passed exactly as entered.
                finfo["AcctCompany"] = OrgName.TrimEnd();
                finfo["AcctName"] = AcctName.TrimEnd();
                finfo["AcctNumber"] = AcctNum.TrimEnd();
                finfo["AcctPath"] = AcctPath;
                finfo["AcctCurrency"] = CurrencyName;
                finfo["AcctCurrencyNum"] = CurrencyCode;
                // The currency decimal scale is fixed at two places; no property sets it.
                finfo["AcctCurrencyScale"] = "2";
                finfo["StartYear"] = StartYear;
                finfo["StartPeriod"] = StartPeriod;
                finfo["AcctType"] = AcctType;
                finfo["GLAndJXCUnite"] = ApplyMode == true ? "0" : "1"; //0、应用模式；1、考评模式
                // Each inventory checkbox becomes "1" when checked and "0" otherwise; the three
                // defaults give "1", "1" and "0".
                finfo["MutiStockCalculate"] = IsPointAccounting == true ? "1" : "0";
                finfo["UnderStockClose"] = IsNegativeInventoryCheck == true ? "1" : "0";
                finfo["UnderStockOut"] = IsNegativeInventoryOut == true ? "1" : "0";
                finfo["AcctAddress"] = "";
                finfo["AcctPhone"] = "";
                finfo["OrgID"] = GUtility.PID;
                finfo["AcctGroup"] = "0";
                finfo["PeriodCount"] = "0";
                finfo["PeriodDate"] = "";
                finfo["taxrate"] = "";
                finfo["taxtype"] = "0";
                finfo["Description"] = "";

                // These property setters run on the worker thread, so the status text and progress
                // bar change just before the long-running create call starts.
                AcctTips = "正在新建账套。。。。 ";
                PgVisible = Visibility.Visible;

                // The worker is passed through so this call can raise ProgressChanged. Its failure
                // text comes back in errorMessage.
                bOK = GUtility.PlatBizExtend.CreateNewAcct(finfo, bkWorker, ref errorMessage);
                if (bOK)
                {
                    bool result = false;
                    // Rights are synchronised only after a successful create. The result flag is
                    // not inspected, so a failed sync leaves bOK true.
                    GUtility.PlatBizExtend.AcctRightsSynch(ref result);
                }
            }
            catch (Exception ex)
            {
                // This message is shown from the worker thread rather than through the completion
                // handler.
                GUtility.ShowOKMessage(ex.Message.ToString());
            }
        }

        /// <summary>
        /// 线程完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //书写操作日志
            if (e.Error == null)
            {
                // Log entries are written and success is reported only when the create call
                // returned true.
                if (bOK)
                {
                    string a = ApplyMode == true ? "GLAndJXCUniteTrue" : "GLAndJXCUnitFalse";

                    // 账套类型
                    string c = string.Empty;
                    // AcctType comes from the radio button name, and only "1" to "4" are mapped.
                    // Any other value leaves c empty, and an empty log entry is written.
                    switch (AcctType)
                    {
                        case "1":
                            c = "AcctType-Enterprise";
                            break;
                        case "2":
                            c = "AcctType-Small";
                            break;
                        case "3":
                            c = "AcctType-NewRule";
                            break;
                        case "4":
                            c = "AcctType-2013Rule";
                            break;
                    }
                    // Three log lines are written in order: the apply mode, the account type, then
                    // the success marker.
                    GUtility.WriteServerMgLog(a);
                    GUtility.WriteServerMgLog(c);
                    GUtility.WriteServerMgLog("NewAcctSM Success！");
                    GUtility.ShowOKMessage("新建账套成功，请对您的账套进行初始化设置！");
                }
                else
                {
                    //调用到写服务器日志SM
                    GUtility.WriteServerMgLog("Fail New AcctSM");
                    GUtility.ShowOKMessage(errorMessage);
                }
            }
            else if (e.Error != null)
            {
                //调用到写服务器日志SM
                GUtility.WriteServerMgLog("Fail New AcctSM）");
                GUtility.ShowOKMessage(e.Error.ToString());
            }

            //界面回复控制
            Can3Visi = true;

            //关闭新建账套窗体
            ViewModelHelper.SendOpMessage("CLOSE_CREATEACCT");

            //开启账套
            if (e.Error == null && bOK)
            {
                // The client is restarted only after a successful creation. If the install path
                // cannot be read, a message is shown and nothing is started.
                string aInstallPath = GetInstallPath_SM();
                if (aInstallPath == "")
                {
                    GUtility.ShowOKMessage("获取注册表的安装路径异常");
                    return;
                }
                string aProcessName = "KICMain";
                // Every running KICMain process that can be ended is killed before the new client
                // starts. A process that cannot be ended, such as another user's, is logged and skipped.
                Process[] Pro = Process.GetProcesses();
                foreach (Process p in Pro)
                {
                    string aT = p.ProcessName;
                    if (aT == aProcessName)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch (Exception ex)
                        {
                            FileOperatorDAL.WriteManageLog("结束KICMain进程异常：" + ex.Message);
                        }
                    }
                }
                // Blocks the UI thread for two seconds between ending the old client processes and
                // starting the new one.
                Thread.Sleep(2000);
                // The new account's ID is passed as the only argument, so the client starts with
                // the account that was just created.
                Process.Start(aInstallPath + "\\KICMain.exe ", FAcctID);
            }
        }

        /// <summary>
        /// BackgroundWorker运行进度更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // PgValue follows the reported percentage directly, so the bar expects values from 0
            // to 100.
            PgValue = e.ProgressPercentage;
            //返回新账套的ID
            if (e.ProgressPercentage == 100)
            {
                // At 100 the UserState carries the new account's ID and must not be null; a null
                // state here would throw NullReferenceException.
                FAcctID = e.UserState.ToString();
            }
            // Once creation is running, AcctTips shows the percentage, for example "45%",
            // replacing the starting status text.
            AcctTips = e.ProgressPercentage.ToString() + "%";
        }

        #endregion

        #region 命令绑定
        /// <summary>
        /// 窗体加载
        /// </summary>
        public RelayCommand LoadedCommand
        {
            // Set once by BindNewAcctSMCommand in the constructor; the private setter keeps the
            // view from replacing it.
            get;
            private set;
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 创建新账套
        /// </summary>
        public RelayCommand<RoutedEventArgs> CreateNewAcctSMCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 点击账套类型
        /// </summary>
        public RelayCommand<RoutedEventArgs> AcctTypeClickedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void BindNewAcctSMCommand()
        {
            //窗体加载
            this.LoadedCommand = new RelayCommand(() => this.Loaded());
            this.ClosingCommand = new RelayCommand(() => this.Closing());
            // The event args are passed through because CreateNewAcctSM needs the clicked Button
            // from e.Source.
            this.CreateNewAcctSMCommand = new RelayCommand<RoutedEventArgs>
                                (
                                    (RoutedEventArgs arg) => this.CreateNewAcctSM(arg)
                                );
            // Bound to the account-type radio buttons; their names supply the type code.
            this.AcctTypeClickedCommand = new RelayCommand<RoutedEventArgs>
                                (
                                    (RoutedEventArgs arg) => this.SetAcctType(arg)
                                );
        }
        #endregion

        #region 命令调用
        /// <summary>
        /// 窗体加载命令
        /// </summary>
        private void Loaded()
        {
            // The company name and the default account name both start as the organisation name
            // held globally.
            OrgName = GUtility.OrgName;
            AcctName = GUtility.OrgName;
            // The default number starts with letters, so it passes the first-character check. "hh"
            // is the 12-hour clock, so at 14:05:09 the time part is "020509", and two openings
            // twelve hours apart on the same day produce the same number.
            AcctNum = "AIS" + DateTime.Now.ToString("yyyyMMddhhmmss");
            // The default folder still has to pass the existence and 128-character checks in
            // CheckValid.
            AcctPath = GUtility.PlatBizExtend.GetDefaultDBPath();        //获取路径信息			

        }

        /// <summary>
        /// 窗体关闭命令
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            // Unregisters this model from messages and from the locator so a later window gets a
            // fresh instance.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.NewAcctSMModel);
            return null;
        }

        /// <summary>
        /// 根点击账套类型，获取账套类型
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public object SetAcctType(RoutedEventArgs e)
        {
            // The event source must be a RadioButton; any other source leaves rb null and the next
            // line throws.
            RadioButton rb = e.Source as RadioButton;
            // The type is the text after the first underscore, for example "rb_3" gives "3". A
            // name with no underscore throws IndexOutOfRangeException.
            AcctType = rb.Name.Split(new char[] { '_' })[1];

            return null;
        }

        /// <summary>
        /// 创建新账套命令
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private object CreateNewAcctSM(RoutedEventArgs e)
        {
            // The source is expected to be a Button; it is disabled below to block a second click.
            Button btn = e.Source as Button;
            // Creation runs only on the last wizard step (4); clicks on any other step do nothing.
            if (Currentstep != 4) return null;
            string arg = string.Empty;
            // Validation runs before the busy check, so a click during creation can still show a
            // validation message.
            if (!CheckValid(out arg))
            {
                GUtility.ShowOKMessage(arg);
                return null;
            }
            // Prevents a second RunWorkerAsync call while one is running, which BackgroundWorker
            // would reject with an exception.
            if (bkWorker.IsBusy) return null;

            // Hides the create control for the duration of the run; RunWorkerCompleted sets
            // Can3Visi back to true.
            Can3Visi = false;
            btn.IsEnabled = false;
            ViewModelHelper.SendOpMessage("UPDATESSH_STATUSBARTEXT");

            // Returns at once; the work continues in DoWork and finishes in RunWorkerCompleted.
            bkWorker.RunWorkerAsync();

            return null;
        }

        #endregion

        #region other private method
        /// <summary>
        /// 获得注册表中安装路径
        /// </summary>
        /// <returns></returns>
        private string GetInstallPath_SM()
        {
            // Any failure, including a missing key or lack of write access, is logged and produces
            // an empty string.
            try
            {

                //注册表地址
                string strkey = "SOFTWARE\\{0}Kingdee\\Commerce\\{1}";
                string ProductType = "";
                // Only the two known product IDs choose a product subkey; any other ID leaves
                // ProductType empty, so the key path ends with a bare backslash.
                switch (GUtility.KISProductID)
                {
                    case "S1S003S002":
                        ProductType = "Standard";
                        break;
                    case "S1S003S003":
                        ProductType = "Lean";
                        break;
                }
                // On a 64-bit OS the WOW6432Node subkey is inserted so the 32-bit view of the
                // registry is read.
                if (Environment.Is64BitOperatingSystem)
                    strkey = string.Format(strkey, "WOW6432Node\\", ProductType);
                else
                    strkey = string.Format(strkey, "", ProductType);
                if (strkey == "")
                    return "";
                // The key is opened writable. A missing key returns null, the next line then
                // throws, and the catch returns "".
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(strkey, true);   //打开注册表项
                // A key without a "Path" value gives null, and control falls through to return "".
                object regvalue = regkey.GetValue("Path");   //所要查找的值（键值）路径

                if (regvalue != null)
                    return regvalue.ToString();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("获取注册表的安装路径异常：" + ex.Message);
            }
            return "";
        }



        /// <summary>
        /// 根据设置，检查账套设置合法性
        /// </summary>
        /// <param name="smsg"></param>
        /// <returns></returns>
        private bool CheckValid(out string smsg)
        {
            // Checks run in a fixed order and stop at the first failure, which supplies the single
            // message returned in smsg.
            smsg = string.Empty;
            // A company name of only spaces passes both checks, because only the trimmed length is
            // limited to 50.
            if (string.IsNullOrEmpty(OrgName))
            {
                smsg = "企业名称不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            if (OrgName.TrimEnd().Length > 50)
            {
                smsg = "企业名称不能超过50个字符。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            if (string.IsNullOrEmpty(AcctNum))
            {
                smsg = "账套号不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            int a;
            // Substring is safe here because an empty AcctNum was rejected just above.
            if (int.TryParse(AcctNum.Substring(0, 1), out a))
            {
                smsg = "账套号首字符不可以为数字，请重新输入。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // Despite the message text, underscores after the first character are also accepted.
            // The account number can therefore contain no quote character, which it later does
            // inside the duplicate query.
            if (!CheckString(AcctNum))
            {
                smsg = "账套号只能包含数字和字母。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // The duplicate check is limited to one edition value, chosen by product ID: 2 for one
            // ID and 4 for every other.
            string where = "1=1";
            if (GUtility.KISProductID == "S1S003S002")
            {
                where = "FEdition=2";
            }
            else
            {
                where = "FEdition=4";
            }
            if (GUtility.PlatBizExtend.ExistDB(string.Format("FAcctNumber='{0}' and {1}", AcctNum, where), GUtility.KISProductID))
            {
                smsg = "账套号重复。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // Compared after Trim and ToUpper, so "user" and " User" are also rejected, even
            // though they pass CheckString.
            if (AcctNum.Trim().ToUpper() == "USER")
            {
                smsg = "非法的账套号。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // This limit is checked after the database lookup, so an overlong number still costs
            // one query.
            if (AcctNum.TrimEnd().Length > 80)
            {
                smsg = "账套号长度不能超过80个字符。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            if (string.IsNullOrEmpty(AcctName))
            {
                smsg = "账套名称不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            else
            {
                // This rejection and the 255-character check below return without writing the
                // failure log line that the other checks write.
                if (GUtility.IsContainSpCH(AcctName))
                {
                    smsg = "名称不允许包含特殊字符\r:*?'\"<>|/\\{}";
                    return false;
                }
            }
            if (AcctName.TrimEnd().Length > 255)
            {
                smsg = "帐套名称不能超过255个字符";
                return false;
            }
            // The name is checked for duplicates only within the current organisation ID, not
            // across all organisations.
            if (GUtility.PlatBizExtend.ExistDB("FAcctName='" + AcctName + "' and FPID='" + GUtility.PID + "'", GUtility.KISProductID))
            {
                smsg = "账套名称重复。";
                GUtility.WriteServerMgLog("Fail New AcctSM");

                // Sent only for a duplicate name, as well as returning false.
                ViewModelHelper.SendOpMessage("NEWACCTSM_OK");
                return false;
            }
            if (string.IsNullOrEmpty(AcctPath))
            {
                smsg = "账套路径不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // The folder must already exist; it is not created here.
            if (!Directory.Exists(AcctPath))
            {
                smsg = "账套路径不存在。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // The length limit is checked after the existence check, so a long but existing path
            // reaches this message.
            if (AcctPath.Length > 128)
            {
                smsg = "安装路径太长，请不要超过128位";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            if (string.IsNullOrEmpty(CurrencyCode))
            {
                smsg = "本位币代码不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            if (string.IsNullOrEmpty(CurrencyName))
            {
                smsg = "本位币名称不能为空。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            // The name is measured untrimmed, so trailing spaces count toward the 20-character
            // limit.
            if (CurrencyName.Length > 20)
            {
                smsg = "本位币名称长度不能超过20。";
                GUtility.WriteServerMgLog("Fail New AcctSM");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查字符串合法性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CheckString(string name)
        {
            // The first character must be an ASCII letter (65-90 or 97-122). The caller ensures
            // the string is not empty, since name[0] would throw on an empty string.
            if ((Convert.ToInt32(name[0]) >= 65 && Convert.ToInt32(name[0]) <= 90)
                || (Convert.ToInt32(name[0]) >= 97 && Convert.ToInt32(name[0]) <= 122)) { }
            else
            {
                return false;
            }

            // Later characters may be ASCII letters, digits (48-57) or underscore (95). For
            // example "A1_b" passes and "A-1" fails at '-'.
            for (int i = 1; i < name.Length; i++)
            {
                if ((Convert.ToInt32(name[i]) >= 65 && Convert.ToInt32(name[i]) <= 90) ||
                    (Convert.ToInt32(name[i]) >= 48 && Convert.ToInt32(name[i]) <= 57) ||
                    (Convert.ToInt32(name[i]) == 95) ||
                    (Convert.ToInt32(name[i]) >= 97 && Convert.ToInt32(name[i]) <= 122)) { }
                else
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region 属性、字段
        /// <summary>
        /// The wizard starts at step 1; CreateNewAcctSM acts only when the view has moved this to
        /// 4.
        /// </summary>
        private int m_Currentstep = 1;
        /// <summary>
        /// 当前步骤
        /// </summary>
        public int Currentstep
        {
            get { return m_Currentstep; }
            set
            {
                // Like every setter below, this raises a notification only on a real change and
                // passes true so MVVM Light also broadcasts it through the Messenger.
                if (m_Currentstep != value)
                {
                    var oldValue = m_Currentstep;
                    m_Currentstep = value;
                    base.RaisePropertyChanged<int>("Currentstep", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Set to false while creation runs and back to true when it completes.
        /// </summary>
        private bool m_Can3Visi = true;
        /// <summary>
        /// 创建按钮是否可见
        /// </summary>
        public bool Can3Visi
        {
            get { return m_Can3Visi; }
            set
            {
                if (m_Can3Visi != value)
                {
                    var oldValue = m_Can3Visi;
                    m_Can3Visi = value;
                    base.RaisePropertyChanged<bool>("Can3Visi", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Holds the starting status text first and then the "n%" progress text.
        /// </summary>
        private string m_AcctTips = string.Empty;
        /// <summary>
        /// 建账过程百分比
        /// </summary>
        public string AcctTips
        {
            get { return m_AcctTips; }
            set
            {
                if (m_AcctTips != value)
                {
                    var oldValue = m_AcctTips;
                    m_AcctTips = value;
                    base.RaisePropertyChanged<string>("AcctTips", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Receives the BackgroundWorker percentage and resets only when a new instance is created.
        /// </summary>
        private int m_PgValue = 0;
        /// <summary>
        /// 建账过程进度条
        /// </summary>
        public int PgValue
        {
            get { return m_PgValue; }
            set
            {
                if (m_PgValue != value)
                {
                    var oldValue = m_PgValue;
                    m_PgValue = value;
                    base.RaisePropertyChanged<int>("PgValue", oldValue, value, true);
                }
            }
        }

        private Visibility m_PgVisible = Visibility.Collapsed;
        /// <summary>
        /// 建账过程是否可见
        /// </summary>
        public Visibility PgVisible
        {
            get { return m_PgVisible; }
            set
            {
                if (m_PgVisible != value)
                {
                    var oldValue = m_PgVisible;
                    m_PgVisible = value;
                    base.RaisePropertyChanged<Visibility>("PgVisible", oldValue, value, true);
                }
            }
        }

        private string m_OrgName = string.Empty;
        /// <summary>
        /// 公司名称
        /// </summary>
        public string OrgName
        {
            get { return m_OrgName; }
            set
            {
                if (m_OrgName != value)
                {
                    var oldValue = m_OrgName;
                    m_OrgName = value;
                    base.RaisePropertyChanged<string>("OrgName", oldValue, value, true);
                }
            }
        }

        private string m_AcctNum = string.Empty;
        /// <summary>
        /// 账套号
        /// </summary>
        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum != value)
                {
                    var oldValue = m_AcctNum;
                    m_AcctNum = value;
                    base.RaisePropertyChanged<string>("AcctNum", oldValue, value, true);
                }
            }
        }

        private string m_AcctName = string.Empty;
        /// <summary>
        /// 账套名称
        /// </summary>
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    var oldValue = m_AcctName;
                    m_AcctName = value;
                    base.RaisePropertyChanged<string>("AcctName", oldValue, value, true);
                }
            }
        }

        private string m_AcctPath = string.Empty;
        /// <summary>
        /// 账套路径
        /// </summary>
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath != value)
                {
                    var oldValue = m_AcctPath;
                    m_AcctPath = value;
                    base.RaisePropertyChanged<string>("AcctPath", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Default true, sent to the service as GLAndJXCUnite "0".
        /// </summary>
        private bool m_ApplyMode = true;
        /// <summary>
        /// 应用模式
        /// </summary>
        public bool ApplyMode
        {
            get { return m_ApplyMode; }
            set
            {
                if (m_ApplyMode != value)
                {
                    var oldValue = m_ApplyMode;
                    m_ApplyMode = value;
                    base.RaisePropertyChanged<bool>("ApplyMode", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Checked by default, so "1" is sent unless the user clears it.
        /// </summary>
        private bool m_IsPointAccounting = true;
        /// <summary>
        /// 存货单据按照启用期间计算库存
        /// </summary>
        public bool IsPointAccounting
        {
            get { return m_IsPointAccounting; }
            set
            {
                if (m_IsPointAccounting != value)
                {
                    var oldValue = m_IsPointAccounting;
                    m_IsPointAccounting = value;
                    base.RaisePropertyChanged<bool>("IsPointAccounting", oldValue, value, true);
                }
            }
        }

        private bool m_IsNegativeInventoryCheck = true;
        /// <summary>
        /// 负库存检查
        /// </summary>
        public bool IsNegativeInventoryCheck
        {
            get { return m_IsNegativeInventoryCheck; }
            set
            {
                if (m_IsNegativeInventoryCheck != value)
                {
                    var oldValue = m_IsNegativeInventoryCheck;
                    m_IsNegativeInventoryCheck = value;
                    base.RaisePropertyChanged<bool>("IsNegativeInventoryCheck", oldValue, value, true);
                }
            }
        }

        private bool m_IsNegativeInventoryOut = false;
        /// <summary>
        /// 允许负库存出库
        /// </summary>
        public bool IsNegativeInventoryOut
        {
            get { return m_IsNegativeInventoryOut; }
            set
            {
                if (m_IsNegativeInventoryOut != value)
                {
                    var oldValue = m_IsNegativeInventoryOut;
                    m_IsNegativeInventoryOut = value;
                    base.RaisePropertyChanged<bool>("IsNegativeInventoryOut", oldValue, value, true);
                }
            }
        }

        private string m_CurrencyCode = string.Empty;
        /// <summary>
        /// 本位币代号
        /// </summary>
        public string CurrencyCode
        {
            get { return m_CurrencyCode; }
            set
            {
                if (m_CurrencyCode != value)
                {
                    var oldValue = m_CurrencyCode;
                    m_CurrencyCode = value;
                    base.RaisePropertyChanged<string>("CurrencyCode", oldValue, value, true);
                }
            }
        }

        private string m_CurrencyName = string.Empty;
        /// <summary>
        /// 本位币名称
        /// </summary>
        public string CurrencyName
        {
            get { return m_CurrencyName; }
            set
            {
                if (m_CurrencyName != value)
                {
                    var oldValue = m_CurrencyName;
                    m_CurrencyName = value;
                    base.RaisePropertyChanged<string>("CurrencyName", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Defaults to "1" until a radio button named with a different suffix is clicked.
        /// </summary>
        private string m_AcctType = "1";
        /// <summary>
        /// 账套类型
        /// </summary>
        public string AcctType
        {
            get { return m_AcctType; }
            set
            {
                if (m_AcctType != value)
                {
                    var oldValue = m_AcctType;
                    m_AcctType = value;
                    base.RaisePropertyChanged<string>("AcctType", oldValue, value, true);
                }
            }
        }

        //启用期间
        private string m_StartYear = string.Empty;
        /// <summary>
        /// 启用年份
        /// </summary>
        public string StartYear
        {
            // The start year and start period are passed to the service exactly as entered;
            // CheckValid does not examine them.
            get { return m_StartYear; }
            set
            {
                if (m_StartYear != value)
                {
                    var oldValue = m_StartYear;
                    m_StartYear = value;
                    base.RaisePropertyChanged<string>("StartYear", oldValue, value, true);
                }
            }
        }

        private string m_StartPeriod = string.Empty;
        /// <summary>
        /// 启用月份
        /// </summary>
        public string StartPeriod
        {
            get { return m_StartPeriod; }
            set
            {
                if (m_StartPeriod != value)
                {
                    var oldValue = m_StartPeriod;
                    m_StartPeriod = value;
                    base.RaisePropertyChanged<string>("StartPeriod", oldValue, value, true);
                }
            }
        }

        #endregion


    }
}
