/*
 * Runs startup and background upkeep for a WPF server manager. OnStartup relaunches the app
 * elevated when it is not running as administrator and starts a cached clock. InitiaApp then
 * blocks a second instance through a named mutex and a window lookup, waits for a running SQL
 * Server service, and rebuilds the local database file when it is empty or fails its check. It
 * also fills the shared static state in GUtility, EncryptGUtility and PubDBDAL that later calls
 * read. Once startup succeeds, a 12-hour timer renews the license, checks authorization (online,
 * or by an offline allowance), synchronizes and looks for updates. OnExit stops the timers and
 * disposes the tray icon.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using H.NotifyIcon;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.IO;
using System.Windows.Threading;
using System.ServiceProcess;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        #region 变量
        /// <summary>
        /// Named mutex kept in a field so it stays alive for the whole process; Dispose releases
        /// the handle.
        /// </summary>
        Mutex m_SigleInstanceWatcher;
        /// <summary>
        /// True when this process created the mutex, false when another process already holds the
        /// same name.
        /// </summary>
        bool m_CreatedNew;

        public const int LOCALE_SLONGDATE = 32;	// long date format string, eg 'MMMM dd, yyyy'
        public const int LOCALE_SSHORTDATE = 31;// short date format string, eg 'MM/dd/yyyy'
        /// <summary>
        /// Win32 LCType for the time format string, used with SetLocaleInfo alongside the two date
        /// constants above.
        /// </summary>
        public const int LOCALE_STIME = 4099;
        /// <summary>
        /// OnExit hides and disposes this icon when it is set and not already disposed.
        /// </summary>
        public static TaskbarIcon AppNotifyIcon;

        //产品业务处理，检查升级，呼叫远程统计数据等
        DispatcherTimer m_ProductBizDispatcherTimer;
        /// <summary>
        /// Created only by CallAutoExitDispatcher, on the paths where AppCanStart refuses to run a
        /// duplicate instance.
        /// </summary>
        DispatcherTimer m_autoExitTimer;
        //更新当前系统时间
        DispatcherTimer m_UpdateCurrDateDispatcherTimer;
        /// <summary>
        /// Counts the one-second steps added to the cached clock since the last resync; reaching
        /// 1800 forces a resync.
        /// </summary>
        int m_updateCount = 0;

        /// <summary>
        /// Counts calls to IsOfflineValidNoShield; only even-numbered calls use up offline
        /// allowance.
        /// </summary>
        int doNoShieldOffCount = 0;
        /// <summary>
        /// Counts calls to IsOfflineValidByShield, with the same every-second-call rule as the
        /// counter above.
        /// </summary>
        int doByShieldOffCount = 0;
        #endregion 变量

        #region 系统初始化参数及基础形数初始化
        /// <summary>
        /// 获取系统默认区域ID
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();
        /// <summary>
        /// 修改系统区域格式
        /// </summary>
        /// <param name="Locale"></param>
        /// <param name="LCType"></param>
        /// <param name="lpLCData"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetLocaleInfoA")]
        public static extern int SetLocaleInfo(int Locale, int LCType, string lpLCData);

        /// <summary>
        /// 用于判断时第一次登入时还没有检查Mysql
        /// </summary>
        /// <returns></returns>
        public static bool IsFirstLogin()
        {
            // The key counts as first login when it is missing or holds an empty value;
            // SetUnFirstLogin writes a non-empty value and SetFirstLogin removes the key, so the
            // two toggle this result.
            bool result = false;
            string strvalue = PubDBDAL.GetDictionaryFromDB("IsFirLogin");
            if (string.IsNullOrEmpty(strvalue))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 重新将第一次登入设为True
        /// </summary>
        public static void SetFirstLogin()
        {
            PubDBDAL.RemoveDictionaryFromDB("IsFirLogin");
        }
        public static void SetUnFirstLogin()
        {
            PubDBDAL.SetDictionaryToDB("IsFirLogin", "123");
        }

        /// <summary>
        /// Runs before any App instance exists, so MvvmLight's DispatcherHelper captures the UI
        /// dispatcher before OnStartup or any timer needs it.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }

        //程序启动前，判断是否已经在运行
        bool AppCanStart()
        {
            // A non-zero handle means a window with the main title is already open; combined with
            // whether the mutex was new, this gives four cases handled below.
            int hWnd = GUtility.FindWindow(null, GUtility.GetMainTitle());
            // "Global\" makes the name visible across all sessions on the machine, and the product
            // ID gives each product its own mutex, e.g. "Global\Kingdee_DRAVEZA_MobAppSer_"
            // followed by the ID.
            string mutexID = string.Format("Global\\{0}_{1}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.Replace(".", "_"),
                Settings.Default.DRAVEZAProductID);
            // initiallyOwned is false, so the mutex is only used to detect the name; m_CreatedNew
            // records whether this process was first.
            m_SigleInstanceWatcher = new Mutex(false, mutexID, out m_CreatedNew);

            if (hWnd > 0)
            {
                // A window exists but no process held the mutex, so this start is refused with an
                // error.
                if (m_CreatedNew)
                {
                    // The 3-second exit timer starts before the error box is shown, so that if the
                    // dispatcher keeps pumping while the box is open, the process still closes.
                    CallAutoExitDispatcher();
                    GUtility.ShowErrorMessage(GUtility.DisText("服务管理器已经启动！"));
                }
                else
                {
                    // Another instance owns both the window and the mutex, so this one sends it a
                    // "show" request and then exits.
                    COPYDATASTRUCT cp = new COPYDATASTRUCT();
                    string sendMessage = "show";
                    cp.lpData = sendMessage;
                    // Message 74 is WM_COPYDATA; wParam 101 and the "show" payload are what the
                    // running instance reads.
                    GUtility.SendMessage(hWnd, 74, 101, ref cp);
                }
            }
            else
            {
                if (m_CreatedNew)
                {
                    // This is the only case that continues: no window and a new mutex, so the
                    // login window becomes the startup window.
                    Current.StartupUri = new Uri("/src/LoginWindow.xaml", UriKind.Relative);
                    return true;
                }
                else
                {
                    // The mutex is held by another process that has no window with the main title,
                    // so this start is refused as well.
                    CallAutoExitDispatcher();
                    GUtility.ShowErrorMessage(GUtility.DisText("服务管理器已经启动！"));
                }
            }

            // Every case other than the fresh start ends the process here.
            Environment.Exit(0);
            return false;
        }

        /// <summary>
        /// The order matters: the single-instance check, the SQL wait, then the database. Then
        /// BizExtend must exist before InitiaServerInfo, which reads product info through it.
        /// Returning false makes OnStartup shut down with code 1.
        /// </summary>
        public bool InitiaApp()
        {
            //程序启动前，判断是否已经处于启动状态中
            if (!AppCanStart())
            {
                return false;
            }

            SplashScreen spScreen = new SplashScreen(string.Format("/Themes/SrcImages/LoginSplash_{0}.png", GUtility.GetProductPre()));
            // autoClose is false, so the splash stays open until one of the explicit Close calls
            // fades it out over one second.
            spScreen.Show(false, true);

            try
            {
                //等待SQL服务启动
                if (!WaitForSQLService(spScreen))
                {
                    return false;
                }

                //删除星空调试诊断文件
                DeleteSenseDebugFiles();
                //初始化数据库
                DoInitiaDB(spScreen);

                //获取有效IP地址
                GUtility.ServerIP = GUtility.GetValidIP();

                // Lets the cloud-pass code get system service info through GUtility.
                DRAVEZACloudPassOPT.GetSysSerInfo = GUtility.GetSysSerInfo;

                //启动服务实例化
                GUtility.BizExtend = SerExtend.CreateInstance(GUtility.KISProductID, string.Empty, EncryptGUtility.ShieldID, string.Empty, WebAPICommon.SYS_PATH,
                    Settings.Default.ProVersion);
                GUtility.BizExtend.ProName = BizCommonDAL.CreateInstance(GUtility.KISProductID).GetCloudRootFileName();
                GUtility.BizExtend.ProVersion = Settings.Default.ProVersion;
                GUtility.BizExtend.ProductId = GUtility.KISProductID;
                GUtility.BizExtend.SysPath = WebAPICommon.SYS_PATH;
                GUtility.BizExtend.HttpPrefix = Settings.Default.HttpPrefix;

                //初始化服务器参数
                InitiaServerInfo(spScreen);


                //记录临时用户表进程ID
                GUtility.SetSysProgressID(Process.GetCurrentProcess().Id.ToString());


                string errMsg = string.Empty;
                // A failure to create the business tables is only logged; startup still reports
                // success.
                if (!BizDBDAL.InitiaBizTable(WebAPICommon.SYS_PATH, out errMsg))
                {
                    GUtility.WriteSerLog(string.Format(GUtility.DisText("{0}产品初始化表结构失败！"), "\r\n") + errMsg);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception during initialization shows a message, is logged and makes startup
                // fail; the finally block still closes the splash.
                GUtility.ShowErrorMessage(GUtility.DisText("初始化程序失败！"), ex.Message);
                GUtility.WriteSerLog(GUtility.DisText("初始化程序失败") + ex.Message);
                return false;
            }
            finally
            {
                spScreen.Close(new TimeSpan(0, 0, 1));
            }
        }

        //删除星空遗留调试信息
        private void DeleteSenseDebugFiles()
        {
            // Only text files whose names start with the current four-digit year and a hyphen are
            // matched, so files from earlier years stay.
            ThreadStart threadstart = (() =>
            {
                DirectoryInfo parent = new DirectoryInfo(WebAPICommon.SYS_PATH);
                FileInfo[] debugFiles = parent.GetFiles(DateTime.Now.Year.ToString() + "-*.txt");
                if (debugFiles.Length == 0)
                    return;
                foreach (FileInfo file in debugFiles)
                {
                    try
                    {
                        // The read-only flag is cleared first because FileInfo.Delete fails on
                        // read-only files; a failure on one file is ignored and the loop moves on.
                        file.IsReadOnly = false;
                        file.Delete();
                    }
                    catch
                    {
                    }
                }
            });
            // The thread is a foreground thread by default, so the process does not end until the
            // loop finishes.
            Thread t1 = new Thread(threadstart);
            t1.Start();
        }

        private void DoInitiaDB(SplashScreen spScreen)
        {
            // The culture is set first so that dates written during the database setup below use
            // the yyyy-MM-dd patterns.
            SetCurrentCulture();

            string errMsg = string.Empty;
            // The connection string must be set before CheckDB below can open the file.
            PubDBDAL.InitiaPubConnectString(WebAPICommon.SYS_PATH);
            FileInfo dbFile = new FileInfo(WebAPICommon.SYS_PATH + @"\kismobplatform.db");
            // In each of the three cases (file missing, zero bytes, or failing CheckDB), the
            // version and config files are also removed so they are rebuilt to match the new
            // database.
            if (!dbFile.Exists)
            {
                DeleteUnValidFiles();
            }
            else
            {
                if (dbFile.Length == 0)//大小为0，判定出现异常。
                {
                    dbFile.IsReadOnly = false;
                    dbFile.Delete();
                    DeleteUnValidFiles();
                    GUtility.WriteSerLog("本地kismobplatform.db，大小为0，出现异常，已删除，重新生成。");
                }
                else
                {
                    if (!PubDBDAL.CheckDB())
                    {
                        dbFile.Delete();
                        DeleteUnValidFiles();
                        GUtility.WriteSerLog("本地kismobplatform.db，出现异常，已删除，重新生成。");
                    }
                }
            }
            // The && means UpdateDBSet runs only if CreateDB succeeded; a failure is logged and
            // the splash is closed, but initialization continues.
            if (!(APIManagerDBDAL.CreateDB(out errMsg) && APIManagerDBDAL.UpdateDBSet(out errMsg)))
            {
                spScreen.Close(new TimeSpan(0, 0, 1));
                GUtility.WriteSerLog(string.Format(GUtility.DisText("{0}产品初始化WebAPIManager失败"), "\r\n") + errMsg);
            }
            BizDBDAL.InitiaBizConnectString(Settings.Default.DRAVEZAProductID);

            // These hooks make the data layer read and set the busy flags held in GUtility.
            PubDBDAL.IsDBBusy = new IsDBBusyHandler(GUtility.IsDBBusy);
            PubDBDAL.SetDBBusy = new SetDBBusyHandler(GUtility.SetDBBusy);
            PubDBDAL.SetDBUnBusy = new SetDBUnBusyHandler(GUtility.SetDBUnBusy);
        }

        /// <summary>
        /// 删除跟主程序不匹配的版本文件
        /// 强制更新客户端
        /// </summary>
        private void DeleteUnValidFiles()
        {
            // An exception from the first deletion skips the second, and either failure is
            // ignored.
            try
            {
                //删除AppList.ver文件，会自动去KISLogin组件目录下复制一个最新的AppList.ver文件到基础目录下。覆盖掉之前有问题的AppList.ver文件
                AppGUtility.DelAppListVerFile();

                FileInfo cfgFile = new FileInfo(WebAPICommon.SYS_PATH + @"\WebAPIConfig.xml");
                // FileInfo.Delete does nothing when the file does not exist, so a missing config
                // file is not an error.
                cfgFile.Delete();
            }
            catch
            {
            }
        }

        public void SetCurrentCulture()
        {
            try
            {
                //--修改线程货币/区域格式
                CultureInfo mCls = CultureInfo.CreateSpecificCulture("zh-CHS");
                // The new DateTimeFormatInfo starts from invariant defaults and then gets
                // hyphenated dates and 24-hour times. The long date pattern here also includes the
                // time.
                DateTimeFormatInfo dateFmt = new DateTimeFormatInfo();
                dateFmt.ShortDatePattern = "yyyy-MM-dd";
                dateFmt.ShortTimePattern = "HH:mm";
                dateFmt.LongTimePattern = "HH:mm:ss";
                dateFmt.DateSeparator = "-";
                dateFmt.TimeSeparator = ":";
                dateFmt.LongDatePattern = "yyyy-MM-dd HH:mm:ss";
                mCls.DateTimeFormat = dateFmt;
                Thread.CurrentThread.CurrentCulture = mCls;

                //---把时间格式和日期改变为和win7的一样，否则，在登打销售订单日志的时候会报数据格式转换问题
                int Locale = GetSystemDefaultLCID();
                //---修改系统区域格式--时间:HH:mm:ss
                SetLocaleInfo(Locale, LOCALE_STIME, "HH:mm:ss");
                //---修改系统区域格式--短日期:yyyy-MM-dd
                SetLocaleInfo(Locale, LOCALE_SSHORTDATE, "yyyy-MM-dd");
                //---修改系统区域格式--长日期:yyyy-MM-dd
                SetLocaleInfo(Locale, LOCALE_SLONGDATE, "yyyy-MM-dd");
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText("修改系统区域格式") + ex.Message);
            }
        }

        private void InitiaServerInfo(SplashScreen spScreen)
        {
            try
            {

                // This needs GUtility.BizExtend, which InitiaApp creates just before calling this
                // method.
                EncryptGUtility.BizProductInfo = GUtility.BizExtend.GetSimpleProductInfo();

                GUtility.BizExtend.SoftCode = EncryptGUtility.BizProductInfo.SoftCode;

                GUtility.BizExtend.KDCloud_ClientID = GUtility.KDCloud_AppID;
                GUtility.BizExtend.KDCloud_Secret = GUtility.KDCloud_Secret;

                // PlatAuth starts as "1"; ValidatePlatform later refreshes both SerAuth and
                // PlatAuth on this same object.
                GUtility.IniParam = new InitiaGLParam
                {
                    AppCode = string.Empty,
                    PlatVersion = GUtility.SysVersion,
                    SerVersion = EncryptGUtility.BizProductInfo.VersionNo,
                    ProductID = GUtility.KISProductID,
                    SerEID = GUtility.EID,
                    SerEName = GUtility.OrgName,
                    SerProSNO = EncryptGUtility.BizProductInfo.SerialNo,
                    SerSoftCode = EncryptGUtility.BizProductInfo.SoftCode,
                    SysPath = WebAPICommon.SYS_PATH,
                    PlatAuth = "1",
                    SerAuth = EncryptGUtility.GetRealSerAuthStatu(),
                    AppName = string.Empty,
                    AppPath = string.Empty,
                    SerPort = GUtility.ServerPort,
                    KCloudKey = string.Empty,
                    OrgID = GUtility.OrgID,                  //组织ID
                    PID = GUtility.PID,                      //当前登录用户ID
                    AppServerIP = Settings.Default.AppServerUrl,  //业务服务器
                    IsDebug = Settings.Default.IsDebug,          //是否为开启调试状态
                    NetID = GUtility.LoginNetID
                };
            }
            catch (Exception exp)
            {
                // The product info's own error text is shown when it was obtained; otherwise the
                // exception message is shown. The process then shuts down with code 6.
                string showMessage = EncryptGUtility.BizProductInfo == null ? exp.Message : EncryptGUtility.BizProductInfo.ErrMsg;

                GUtility.ShowOKMessage(showMessage);

                //退出系统
                GUtility.ShutDown(this, 6);
            }
            finally
            {
                spScreen.Close(new TimeSpan(0, 0, 1));
            }
        }

        //检查是否是管理员
        private void CheckAdministrator()
        {
            try
            {
                System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(wi);
                // An administrator process returns here and keeps running.
                if (wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
                {
                    return;
                }
                System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                processInfo.UseShellExecute = true;
                // The "runas" verb makes the shell ask for elevation; "/h" is passed again so the
                // relaunched copy keeps auto-login mode.
                processInfo.Verb = "runas";//以管理员身份启动
                processInfo.Arguments = GUtility.IsAutoLogin ? "/h" : string.Empty;
                System.Diagnostics.Process.Start(processInfo);
                // The non-elevated copy exits before it reaches the mutex in AppCanStart, so it
                // does not block the elevated copy. If the elevation prompt is declined,
                // Process.Start throws and the empty catch lets this copy continue without
                // elevation.
                Environment.Exit(0);
            }
            catch
            {
            }
        }

        //程序自启动后，处理初始化流程
        protected override void OnStartup(StartupEventArgs e)
        {
            Process process = Process.GetCurrentProcess();
            process.PriorityClass = ProcessPriorityClass.High;
            // Only a first argument of exactly "/h" turns on auto-login; any other argument, or
            // none, turns it off.
            if ((e.Args != null) && (e.Args.Count() > 0) && (e.Args[0] == "/h"))
            {
                GUtility.IsAutoLogin = true;
            }
            else
            {
                GUtility.IsAutoLogin = false;
            }

            base.OnStartup(e);

            // SYS_PATH has to be set here, before CheckAdministrator and InitiaApp, because the
            // database, log and debug-file paths all build on it.
            WebAPICommon.SYS_PATH = AppDomain.CurrentDomain.BaseDirectory;

            GFunction.KDCMCloudServerAddr = Settings.Default.HttpPrefix + Settings.Default.KDCMCloudUrl;
            GFunction.KDCloudUrl = Settings.Default.HttpPrefix + GUtility.KDCloud_Server;

            //检查是否是管理员权限启动程序
            CheckAdministrator();

            //启动定时更新系统时间
            CallCurrDateTimeUpdate();

            // The 12-hour timer and the update check start only after a successful initialization.
            if (InitiaApp())
            {
                //初始化定时器参数
                CallProductBizDispatcher();

                //升级检测
                CallAutoUpdater();
            }
            else
            {
                GUtility.ShutDown(this, 1);
            }
        }

        //更新当前系统时间
        void CallCurrDateTimeUpdate()
        {
            m_UpdateCurrDateDispatcherTimer = new DispatcherTimer();
            // The timer fires every 950 ms but adds exactly one second per tick, so 1800 ticks
            // take about 28.5 minutes of wall time.
            m_UpdateCurrDateDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 950);
            m_UpdateCurrDateDispatcherTimer.Tick += new EventHandler(m_UpdateCurrDateDispatcherTimer_Tick);
            m_UpdateCurrDateDispatcherTimer.Start();
        }

        void m_UpdateCurrDateDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // DateTime.MaxValue marks the cached time as unknown; while it is known and fewer than
            // 1800 steps have passed, the clock just advances one second.
            if (GUtility.CurrDateTime != DateTime.MaxValue && m_updateCount < 1800)
            {
                GUtility.CurrDateTime = GUtility.CurrDateTime.AddSeconds(1);
                m_updateCount++;
            }
            else
            {
                // With no internet, the local clock is used and the counter restarts, so the check
                // is repeated after another 1800 ticks.
                if (!GUtility.IsConnectInternet())
                {
                    GUtility.CurrDateTime = DateTime.Now;
                    m_updateCount = 0;
                    return;
                }
                string currErrMsg = string.Empty;
                if (GUtility.CurrDateTime == DateTime.MaxValue || m_updateCount >= 1800)
                {
                    // Online, the time comes from the server and the counter restarts.
                    GUtility.CurrDateTime = DRAVEZACloudPassOPT.GetServerTimeWithIP(out currErrMsg);
                    m_updateCount = 0;
                }
            }
        }


        //业务分发处理，通用的数据刷新操作，如更新临时摄数据，后台读取信息等
        void CallProductBizDispatcher()
        {
            m_ProductBizDispatcherTimer = new DispatcherTimer();
            // A DispatcherTimer first fires one interval after Start, so the first business tick
            // comes 12 hours after startup.
            m_ProductBizDispatcherTimer.Interval = new TimeSpan(12, 0, 0);  //12小时检测一次比较合适
            m_ProductBizDispatcherTimer.Tick += ProductBizDispatcherTimer_Tick;
            m_ProductBizDispatcherTimer.Start();
        }
        void CallAutoExitDispatcher()
        {
            m_autoExitTimer = new DispatcherTimer();
            m_autoExitTimer.Interval = new TimeSpan(0, 0, 3);
            m_autoExitTimer.Tick += AutoExitDispatcherTimer_Tick;
            m_autoExitTimer.Start();
        }
        /// <summary>
        /// Logs the automatic close and ends the process.
        /// </summary>
        void AutoExitDispatcherTimer_Tick(object sender, EventArgs arg)
        {
            GUtility.WriteSerLog(GUtility.DisText("服务已自动关闭！"));
            Environment.Exit(0);
            m_autoExitTimer.Stop();
            m_autoExitTimer.IsEnabled = false;
        }


        //后台处理函数入口
        void AutoDownloadLic()
        {
            // Renewal is tried only for cloud-genuine installs that have product info and an
            // internet connection.
            if (!EncryptGUtility.IsCloudGenuine)
            {
                return;
            }

            if (EncryptGUtility.BizProductInfo == null)
            {
                return;
            }

            if (!GUtility.IsConnectInternet())
            {
                return;
            }

            DateTime serverTime = GUtility.GetServerDate();
            // TimeSpan.Days truncates: an expiry 2 days and 23 hours away gives 2, so renewal
            // starts; a date already past gives a negative value and also renews.
            if ((EncryptGUtility.BizProductInfo.ExpireDate - serverTime).Days < 3)
            {
                string errMsg = string.Empty;
                MainHelper appHelper = new MainHelper();
                // Up to two download attempts, with the flags reset before each one. The loop
                // stops early once the license is valid; otherwise it waits 10 seconds after each
                // attempt.
                for (int idx = 0; idx < 2; idx++)
                {
                    EncryptGUtility.IsLicOvertime = true;
                    EncryptGUtility.DownLicExpireTime = "";
                    if (appHelper.AutoDownloadLicenseInfor(EncryptGUtility.BizProductInfo.CDKey, EncryptGUtility.BizProductInfo.SerialNo, out errMsg))
                    {
                        EncryptGUtility.LoadSerLicenseUnTip();
                    }
                    else
                    {
                        GUtility.WriteSerLog(GUtility.DisText("在线重新下载授权信息文件失败！") + errMsg);
                    }

                    if (EncryptGUtility.IsValidGenuine())
                    {
                        break;
                    }
                    Thread.Sleep(10000);
                }
                GUtility.SendOpMessage("REFRESH_LOGINUSERLIST");
            }

            // This final check runs whenever the three checks at the top pass, even if no renewal
            // was needed, and warns unless the status is eGenuine or eWhb.
            if ((EncryptGUtility.SerAuth != ServAuthType.eGenuine) && (EncryptGUtility.SerAuth != ServAuthType.eWhb))
            {
                GUtility.ShowErrorMessage(GUtility.DisText("正版授权信息文件无效，请核对是否为正版软件使用，麻烦登录账号重新导入更新序列号。 "));
                return;
            }
        }

        void CallAutoUpdater()
        {
            try
            {
                // Any exception, including one from missing product info, is swallowed, and
                // startup continues.
                AutoUpdater aUpdater = new AutoUpdater(GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo);
                aUpdater.RunUpdateBySys();
                if (aUpdater.NeedStopMainProc)
                {
                    // ShutDown codes seen here: 1 for failed init, 3 for an update at startup, 4
                    // for an update found by the timer, 5 for an unhandled exception, 6 for a
                    // failure to read product info.
                    GUtility.ShutDown(this, 3);
                }
            }
            catch { }
        }

        //程序退出后，执行资源释放
        protected override void OnExit(ExitEventArgs e)
        {
            // The local authorization is released first, before the timers are stopped and the
            // tray icon is removed.
            GUtility.BizExtend.UnValidateLocalAuth();
            if (m_ProductBizDispatcherTimer != null)
            {
                m_ProductBizDispatcherTimer.Stop();
            }

            if (m_UpdateCurrDateDispatcherTimer != null)
            {
                m_UpdateCurrDateDispatcherTimer.Stop();
            }

            if (AppNotifyIcon != null && !AppNotifyIcon.IsDisposed)
            {
                AppNotifyIcon.Visibility = Visibility.Collapsed;
                AppNotifyIcon.Dispose();
            }

            base.OnExit(e);
        }

        private void ProductBizDispatcherTimer_Tick(object sender, EventArgs arg)
        {


            try
            {
                // A license renewal error is logged and does not stop the rest of the tick.
                AutoDownloadLic();
            }
            catch (System.Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText("自动更新授权出现异常") + ex.Message + ex.Source);
            }

            ValidatePlatform();

            GUtility.AutoSynchYZJ();

            // The update check and the activity log below run only when online; the steps above
            // also run offline.
            if (!GUtility.IsConnectInternet())
            {
                return;
            }

            //检查自动升级
            AutoUpdater aUpdater = new AutoUpdater(GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo);
            aUpdater.RunUpdateBySys();
            if (aUpdater.NeedStopMainProc)
            {
                GUtility.ShutDown(this, 4);
                // When an update needs the main process stopped, the app shuts down and the
                // activity log is skipped.
                return;
            }

            GUtility.DoSendActiveLog();
        }

        void ValidatePlatform()
        {
            try
            {
                // Experience mode skips all validation and also the IniParam refresh at the end.
                if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
                {
                    return;
                }

                if (GUtility.IsConnectInternet())
                {
                    // Online, genuine or trial installs download the app list, and an invalid
                    // status stops all services; any other status changes nothing here.
                    if (EncryptGUtility.IsValidGenuine() || (EncryptGUtility.SerAuth == ServAuthType.eTrial))
                    {
                        CallDownLoadAllAppList();
                    }
                    else if (EncryptGUtility.SerAuth == ServAuthType.eInvalid)
                    {
                        AllServicesStop();
                        GUtility.ShowErrorMessage(GUtility.DisText("用户授权已经失效，请导入更新好的授权文件或者序列号！"));
                    }
                }
                else
                {
                    // Offline, the check falls back to counting down the offline allowance.
                    IsOfflineValid();
                }

                //联动更新首页的服务信息
                if (GUtility.IniParam != null)
                {
                    // Refreshes the values shown on the home page from the current authorization
                    // state.
                    GUtility.IniParam.SerAuth = EncryptGUtility.GetRealSerAuthStatu();
                    GUtility.IniParam.PlatAuth = ((int)GUtility.PlatAuth).ToString();
                }
            }
            catch (System.Exception ex)
            {
                GUtility.WriteSerLog("GUtility.ValidatePlatform：" + ex.Message + ex.Source);
            }
        }

        void IsOfflineValid()
        {
            // The allowance is kept on the hardware shield when the install works offline with
            // one, and in the local database otherwise.
            if (EncryptGUtility.IsOffLineShield)
            {
                if (!IsOfflineValidByShield())
                {
                    // When the shield allowance runs out, the local license is deleted and
                    // reloaded, and the UI hides the bind-shield button, shows the import-license
                    // button and updates the title.
                    EncryptGUtility.DeleteLocalLicense("IsOfflineValid");
                    EncryptGUtility.LoadSerLicenseUnTip();
                    GUtility.ShowErrorMessage(GUtility.DisText("离线验证到期了，请影响加密锁，加密锁必须插在电脑上，或者插上网络线让产品连接网络恢复！"));
                    GUtility.SendOpMessage<bool>(false, "SHOW_BINDSHIELDBUTTON");
                    GUtility.SendOpMessage<bool>(true, "SHOW_IMPORTLIC_BUTTON");
                    GUtility.SendOpMessage("UPDATE_TITLEVERSION");
                }
            }
            else
            {
                if (!IsOfflineValidNoShield())
                {
                    // Without a shield, running out stops every service and hides the
                    // import-license button.
                    AllServicesStop();
                    GUtility.SendOpMessage<bool>(false, "SHOW_IMPORTLIC_BUTTON");
                    GUtility.ShowErrorMessage(GUtility.DisText("离线验证到期了，请导入正版授权文件，如果没有授权，请注册获得30天试用授权！"));
                }
            }
        }

        private void AllServicesStop()
        {
            if (AppGUtility.AllServiceSwitch != null)
            {
                string msg = string.Empty;
                AppGUtility.AllServiceSwitch.Stop(out msg);
            }
        }

        private bool IsOfflineValidNoShield()
        {
            bool isTrue = true;
            doNoShieldOffCount += 1;
            // Odd-numbered calls return true without touching the store. With the 12-hour timer,
            // this uses up allowance about once a day.
            if (doNoShieldOffCount % 2 == 0)
            {
                int offlineCount = 0;

                string value = PubDBDAL.GetDictionaryFromDB("OffLineCount");
                //--只要找到就处理
                if (!string.IsNullOrEmpty(value))
                {
                    // A missing or unparseable count becomes 0, which goes to -3 and fails on the
                    // first counting call.
                    int.TryParse(value, out offlineCount);
                }
                // Each counting call removes 3. For example, a stored 9 becomes 6, then 3, then 0,
                // and that third counting call returns false.
                offlineCount -= 3;
                PubDBDAL.SetDictionaryToDB("OffLineCount", offlineCount.ToString());

                //--离线TSeverTime，用于比较，
                DateTime offlineDateTime = DateTime.Today;
                string strDate = PubDBDAL.GetDictionaryFromDB("InitiaDate");
                if (!string.IsNullOrEmpty(strDate))
                {
                    // If the stored text does not parse, TryParse sets DateTime.MinValue, and that
                    // value plus one day is what gets written back.
                    DateTime.TryParse(strDate, out offlineDateTime);
                }
                PubDBDAL.SetDictionaryToDB("InitiaDate", offlineDateTime.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
                // The check fails once the count reaches zero or below.
                isTrue = (offlineCount <= 0 ? false : true);

                GUtility.WriteSerLog(GUtility.DisText("离线状态可用次数：") + offlineCount.ToString());
            }
            return isTrue;
        }

        private bool IsOfflineValidByShield()
        {
            bool isTrue = true;
            doByShieldOffCount += 1;
            // Uses the same odd/even rule and decrement of 3 as IsOfflineValidNoShield, but reads
            // and writes the values on the shield.
            if (doByShieldOffCount % 2 == 0)
            {
                string value = string.Empty;
                //--只要找到就处理
                int offlineCount = EncryptGUtility.GetIntegerDictionaryFromShield("OffLineCount");
                offlineCount -= 3;
                EncryptGUtility.SetDictionaryFromShield("OffLineCount", offlineCount.ToString());
                //--离线TSeverTime，用于比较，
                DateTime offlineDateTime = EncryptGUtility.GetDateTimeDictionaryFromShield("InitiaDate", true);
                EncryptGUtility.SetDictionaryFromShield("InitiaDate", offlineDateTime.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));

                isTrue = (offlineCount <= 0 ? false : true);

                GUtility.WriteSerLog(GUtility.DisText("锁离线状态可用次数：") + offlineCount.ToString());
            }

            return isTrue;
        }


        void CallDownLoadAllAppList()
        {
            // The loading indicator is shown first; Invoke on the delegate then runs
            // DownLoadAppList on the calling thread and waits for it.
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
            AsyncDealCommonBool d = new AsyncDealCommonBool(AppGUtility.DownLoadAppList);
            d.Invoke();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled stops WPF's default crash handling, so this method decides whether
            // the app keeps running.
            e.Handled = true;
            if (e.Exception is DivideByZeroException)
            {
                // A DivideByZeroException only shows a message, and the app keeps running.
                GUtility.ShowOKMessage(GUtility.DisText("请停用服务后，重新复制相关程序，并重启服务！"));
            }
            else
            {
                // SYS_PATH is reset to the base directory so the log below is written to the
                // program folder.
                WebAPICommon.SYS_PATH = AppDomain.CurrentDomain.BaseDirectory;
                //输出到文件
                if (e.Exception.InnerException != null)
                {
                    // The detailed dialog is shown only when there is an inner exception;
                    // otherwise the error is only logged before shutdown.
                    GUtility.ShowErrorMessage(GUtility.DisText("出现异常，服务将关闭！"),
                    e.Exception.Message + "\r\n StackTrace:\r\n" + e.Exception.StackTrace + " \r\n Source:" + e.Exception.Source
                    + "\r\n InnerException:" + e.Exception.InnerException.Message + "\r\nInnerStackTrace" + e.Exception.InnerException.StackTrace + "\r\n InnerSource:" + e.Exception.InnerException.Source);

                    GUtility.WriteSerLog(GUtility.DisText("出现异常，服务将关闭！") + e.Exception.Message + "\r\n StackTrace:\r\n" + e.Exception.StackTrace + " \r\n Source:" + e.Exception.Source
                    + "\r\n InnerException:" + e.Exception.InnerException.Message + "\r\nInnerStackTrace" + e.Exception.InnerException.StackTrace + "\r\n InnerSource:" + e.Exception.InnerException.Source);
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText("出现异常，服务将关闭！") + e.Exception.Message + "\r\n StackTrace:\r\n" + e.Exception.StackTrace + " \r\n Source:" + e.Exception.Source);
                }
                GUtility.ShutDown(this, 5);
            }
        }

        /// <summary>
        /// 等待SQL服务启动
        /// </summary>
        /// <returns>true or false</returns>
        private bool WaitForSQLService(SplashScreen spScreen)
        {
            bool IsDBServerStart = false;
            for (int i = 0; i < 60; i++)
            {
                if (JudgeDBServerStatus())
                {
                    IsDBServerStart = true;
                    break;
                }
                // Sleeps 3 seconds between checks; 60 checks give a limit of about 3 minutes.
                Thread.Sleep(3000);
            }
            if (!IsDBServerStart)
            {
                spScreen.Close(new TimeSpan(0, 0, 1));
                GUtility.ShowOKMessage(GUtility.DisText("请检查是否启动SQL数据库[MSSQL$]及相关服务"));
                Environment.Exit(0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断是否启动了数据库服务
        /// </summary>
        /// <returns>True：启动，False：未启动</returns>
        private Boolean JudgeDBServerStatus()
        {
            // Matches running services whose names contain "MSSQL$" (named SQL Server instances)
            // or "MSSQLSERVER" (the default instance); one running match is enough.
            Int32 intSQLOn = ServiceController.GetServices().Where(item => (item.ServiceName.Contains("MSSQL$") || item.ServiceName.Contains("MSSQLSERVER")) && item.Status == ServiceControllerStatus.Running).Count();
            return intSQLOn > 0;
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (m_SigleInstanceWatcher != null)
            {
                // The mutex was created without initial ownership, so disposing it only closes the
                // handle.
                m_SigleInstanceWatcher.Dispose();
            }
        }
        #endregion
        #endregion 系统参数初始化
    }
}
