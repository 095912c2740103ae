/*
 * Main-window view model state: fields for account backup schedules, app add and update timers,
 * tab enable and opacity flags, status bar text and the "wisdom" service page. The constructor
 * creates the helper, binds every command group, registers handlers for four notification message
 * types and builds the timers. Most wisdom actions first check whether the wisdom OS is invalid,
 * then write the shared-memory key before calling ShareMemoryDAL. Starting or stopping cloud mode
 * runs on a worker thread through delegate BeginInvoke. Its callback reports back only through
 * GUtility.SendOpMessage, which raises and lowers the main loading overlay and shows the result
 * text.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using System.Diagnostics;
using System.Security.Cryptography;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Kingdee.DRAVEZA.MobAppSer.Properties;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class MainViewModel : ParentViewModel
    {
        /// <summary>
        /// LoadWisdomSettingInfo compares the reported port against this value; when they match,
        /// only the IP is shown, with no ":port" suffix.
        /// </summary>
        private const String WIDOM_DEFAULTPORT = "8696";

        #region 成员变量

        /// <summary>
        ///  周期验证DispatcherTimer
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_CheckCloudAutoAuthTimer;
        private bool m_IsLoadedUserMan = false;
        /// <summary>
        ///  刷新本地收索数据研
        /// </summary>
        private DispatcherTimer m_SyncSearchInfoTimer;
        /// <summary>
        ///  每天备份帐套
        /// </summary>
        private DateTime m_Day;
        private DispatcherTimer autoBackupAcctTimer;
        private int autoCount = 0;

        #region 批量备份帐套
        /// <summary>
        ///  批量备份帐套
        /// </summary>
        private DateTime m_BatchDay;
        /// <summary>
        /// Unlike the DispatcherTimer fields, a System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, not on the UI dispatcher.
        /// </summary>
        private System.Timers.Timer batchAutoBackupAcctTimer;
        #endregion

        #region 重加载批量备份帐套
        /// <summary>
        ///   重复加载：防止后台线程数据加载出错，请求加载定时器，这样可以处理帐套进行批量备份操作出错后此定时器加载进行备份
        /// </summary>
        private System.Timers.Timer reLoadBatchAutoBackupTimer;
        /// <summary>
        ///   重复加载帐套次数
        /// </summary>
        private int autoBatchCount = 0;
        #endregion

        #region 云账套备份
        /// <summary>
        /// 云账套备份
        /// </summary>
        private DateTime m_CloudDay;
        private DispatcherTimer cloudAutoBackupAcctTimer;
        #endregion

        private int m_SeletedMaxCount;

        #endregion

        #region Property

        private string m_SelAcctNumber = String.Empty;

        /// <summary>
        /// 帐套列表（所有帐套）
        /// </summary>
        private List<AcctManInfo> m_acctList = new List<AcctManInfo>();

        /// <summary>
        /// 帐套列表（所有帐套）
        /// </summary>
        private List<AcctManInfo> m_AcctManInfoList = new List<AcctManInfo>();

        /// <summary>
        ///  自动备份今天已经备份帐套
        /// </summary>
        private List<string> m_TodayAutoBackUpAcctList = new List<string>();

        /// <summary>
        /// 帐套自动备份列表（已勾选）
        /// </summary>
		private ObservableCollection<AcctManInfo> m_AcctAutoList = new ObservableCollection<AcctManInfo>();

        /// <summary>
        /// 用户列表
        /// </summary>
        private ObservableCollection<UserManInfo> m_UserManInfoList = new ObservableCollection<UserManInfo>();

        #region 批导出帐套
        /// <summary>
        ///  批量自动备份今天已经备份帐套
        /// </summary>
        private List<string> m_TodayBatchAutoBackUpAcctList = new List<string>();
        /// <summary>
        /// 批账套自动备份列表（已勾选）
        /// </summary>
        private ObservableCollection<AcctManInfo> m_AcctBatchAutoList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// 批量备份帐套设置
        /// </summary>
        private BatchAutoBackupSet m_BatchAutoBakSetting = new BatchAutoBackupSet();
        #endregion

        #region 云自动备份
        /// <summary>
        /// 云自动备份 --帐套
        /// </summary>
        private List<string> m_TodayCloudAutoBackUpAcctList = new List<string>();
        /// <summary>
        /// 云帐套自动备份列表（已勾选）
        /// </summary>
        private List<CloudAutoAcctInfo> m_acctCloudAutoList = new List<CloudAutoAcctInfo>();
        #endregion
        #endregion All list

        #region 加密服务器主页面

        /// <summary>
        /// Property-name strings for the encrypt-server page's list properties, kept as constants
        /// so callers share one spelling.
        /// </summary>
        public const string EncryptTrialInfoListPropertyName = "EncryptTrialInfoList";
        public const string EncryptRegularInfoListPropertyName = "EncryptRegularInfoList";
        public const string EncryptLoginInfoListPropertyName = "EncryptLoginInfoList";
        public const string LicEqBindInforListPropertyName = "LicEqBindInforList";

        /// <summary>
        /// 保存选中的加密服务器ID
        /// </summary>
        private String m_SeletedEncryptID = string.Empty;

        /// <summary>
        /// 保存选中的授权组名称
        /// </summary>
        private String m_SelectedGroupName = string.Empty;

        /// <summary>
        /// 保存选中的子加密服务器ID
        /// </summary>
        private String m_SeletedSubLicSNO = string.Empty;

        private bool m_triggerChanged = false;

        private bool m_importing = false;
        #endregion 加密服务器

        #region 注册帐套
        private bool m_IsServiceStartOk = true;

        /// <summary>
        /// 存放每个APP的使用进度
        /// </summary>
        Dictionary<string, string> m_isProgressApp = new Dictionary<string, string>();

        /// <summary>
        /// 保存当前选中的应用信息
        /// </summary>
        private ObservableCollection<AppInfo> m_AppInfoList = new ObservableCollection<AppInfo>();

        /// <summary>
        /// m_AppAddList is allocated in the constructor and m_AppUpdateList in InitiaTimers, so
        /// both are non-null once construction finishes.
        /// </summary>
        private List<AppInfo> m_AppAddList;
        private List<AppInfo> m_AppUpdateList;

        /// <summary>
        /// 应用TAB里的添加app，更新app线程
        /// </summary>
        private DispatcherTimer m_AppAddTimer;
        /// <summary>
        /// Interval of 500 ms, set in InitiaTimers; this timer is created but not started there,
        /// unlike the search-sync and auth-check timers.
        /// </summary>
        private DispatcherTimer m_AppUpdateTimer;
        /// <summary>
        /// 应用TAB里的更新app 图片
        /// </summary>
        private DispatcherTimer m_AppUpdateImageTimer;
        private bool m_IsAddingApp = false;
        private bool m_IsUpdatingApp = false;
        private bool m_NeedStartSSHt = false;
        #endregion

        #region 界面状态
        /// <summary>
        /// 获取当前打开的TAB页面
        /// </summary>
        private string m_curTabItemName = "acctMan";
        private Visibility m_IsMyCloudVisi = Visibility.Collapsed;
        private bool m_IsLoadedAppInfo = false;

        private MainHelper m_mainHelper;
        private Visibility m_IsRegAcctVisi;
        private Visibility m_IsActiveItemVis;
        private bool m_IsAppTabItemEnable;
        private bool m_IsAcctTabItemEnable;
        private bool m_IsUserTabItemEnable;
        private bool m_IsEncryptTabItemEnable;
        private bool m_IsWisdomTabItemEnable;
        private Visibility m_IsChangePCItemVis;
        private Visibility m_IsChangeCloudItemVis;
        private Visibility m_IsRefreshVis;

        private double m_MainWindowOpacity = 1d;
        private double m_ChKSSHItemOpacity = 1d;
        private bool m_IsChKSSHItemEnable = true;
        private double m_ChKUpdateItemOpacity = 1d;
        private bool m_IsChKUpdateItemEnable = true;
        private bool m_MyOrderItemEnable = true;
        private double m_MyOrderItemOpacity = 1d;
        private double m_ChangePCItemOpacity = 1d;
        private double m_ChangeCloudItemOpacity = 1d;
        private bool m_IsMyCloudItemEnable = true;
        private double m_MyCloudItemOpacity = 1d;
        private bool m_IsClubItemEnable = true;
        private double m_ClubItemOpacity = 1d;
        private bool m_IsChangePCItemEnable = true;
        private bool m_IsChangeCloudItemEnable = true;
        private double m_TabItemOpacity = 1d;
        /// <summary>
        /// The five main tabs start dimmed at 0.4 opacity, while the other menu items start fully
        /// opaque at 1.0.
        /// </summary>
        private double m_AppTabItemOpacity = 0.4;
        private double m_AcctTabItemOpacity = 0.4;
        private double m_UserTabItemOpacity = 0.4;
        private double m_EncryptTabItemOpacity = 0.4;
        private double m_WisdomTabItemOpacity = 0.4;
        private bool m_IsSysSettingItemEnable = true;
        private double m_SysSettingItemOpacity = 1d;
        private bool m_IsTabItemEnable = true;
        private Visibility m_VisiEncryptMainButton = Visibility.Collapsed;
        private Visibility m_IsRefreshEncryVis = Visibility.Collapsed;
        private bool m_IsRefreshEncryItemEnable = true;
        private double m_RefreshEncryOpacity = 1d;
        private Visibility m_IsTrial = Visibility.Collapsed;

        /// <summary>
        /// 状态栏信息
        /// </summary>
        private string m_ServerPCName = "...";
        /// <summary>
        /// Placeholder status-bar text shown until InitData calls InitiaStatusBarInfor.
        /// </summary>
        private string m_ServerIP = "IP:127.0.0.1";
        private string m_ServerVersion = "V4.0.0.0";
        private string m_TitleVerInfor = "";
        private string m_LeaveServieDay = "";
        private string m_EnterpriseNo = "...";
        private string m_EnterpriseName = "...";
        /// <summary>
        /// Plain concatenation adds no separator, so SYS_PATH has to end with a path separator for
        /// this to point inside that folder.
        /// </summary>
        private string m_EnterpriseLogoPath = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.SYS_PATH + "Images\\EnterpriseLogo.png";
        #endregion

        #region 初始化定时器

        /// <summary>
        /// Builds five dispatcher timers and wires their Tick handlers. Only the search-sync and
        /// cloud-auth timers are started here; the three app timers are left stopped.
        /// </summary>
        private void InitiaTimers()
        {
            m_AppAddTimer = new DispatcherTimer();
            // The five-argument TimeSpan is (days, hours, minutes, seconds, milliseconds), so this
            // is 500 ms.
            m_AppAddTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_AppAddTimer.Tick += new EventHandler(AddDispatcherTimer_Tick);

            // Allocated here, not in the constructor, next to the timer whose tick handler works
            // with it.
            m_AppUpdateList = new List<AppInfo>();
            m_AppUpdateTimer = new DispatcherTimer();
            m_AppUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_AppUpdateTimer.Tick += new EventHandler(UpdateDispatcherTimer_Tick);

            m_AppUpdateImageTimer = new DispatcherTimer();
            // (0, 0, 0, 10, 0) gives 10 seconds between image refresh ticks.
            m_AppUpdateImageTimer.Interval = new TimeSpan(0, 0, 0, 10, 0);
            m_AppUpdateImageTimer.Tick += new EventHandler(UpdateImageTimer_Tick);

            m_SyncSearchInfoTimer = new System.Windows.Threading.DispatcherTimer();
            // (0, 4, 0, 0, 0) is 4 hours, not 4 days, because the first argument is days.
            m_SyncSearchInfoTimer.Interval = new TimeSpan(0, 4, 0, 0, 0);
            m_SyncSearchInfoTimer.Tick += new EventHandler(SyncSearchInfoTimer_Tick);
            m_SyncSearchInfoTimer.Start();
            //周期验证
            m_CheckCloudAutoAuthTimer = new System.Windows.Threading.DispatcherTimer();
            // (0, 3, 0, 0, 0) gives 3 hours between periodic verification ticks.
            m_CheckCloudAutoAuthTimer.Interval = new TimeSpan(0, 3, 0, 0, 0);
            m_CheckCloudAutoAuthTimer.Tick += new EventHandler(CheckCloudAutoAuthTimer_Tick);
            m_CheckCloudAutoAuthTimer.Start();
        }
        #endregion

        /// <summary>
        /// The helper is created before BindCommand because many CanExecute predicates call
        /// m_mainHelper.CanConnectInternet whenever WPF requeries them. Each generic
        /// NotificationMessage variant is registered separately because Register&lt;T&gt; delivers
        /// only messages of that exact type by default. Overload resolution then routes each one to
        /// its own OnNotificationMessage.
        /// </summary>
        public MainViewModel()
        {
            m_mainHelper = new MainHelper();
            BindCommand();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, msg => OnNotificationMessage(msg));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<string>>(this, msg => OnNotificationMessage(msg));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<AcctManInfo>>(this, msg => OnNotificationMessage(msg));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<List<string>>>(this, msg => OnNotificationMessage(msg));
            m_AppAddList = new List<AppInfo>();
            InitiaTimers();
        }

        #region 主界面命令
        public RelayCommand SysSettinCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand OpenAppShopCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand ToExpToLoginCommand { get; private set; }
        public RelayCommand ToRegisterTrialCommand { get; private set; }
        public RelayCommand OpenReLoginCommand { get; private set; }
        public RelayCommand OpenCheckUpdateCommand { get; private set; }
        public RelayCommand CheckSSHStatusCommand { get; private set; }
        public RelayCommand OpenAboutMeCommand { get; private set; }
        public RelayCommand OpenUserClubCommand { get; private set; }
        public RelayCommand OperationLogCommand { get; private set; }
        public RelayCommand ToActiveCommand { get; private set; }
        public RelayCommand ToAttestationCommand { get; private set; }
        public RelayCommand ToRefreshLicenseCommand { get; private set; }
        public RelayCommand HelpCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }
        public RelayCommand ChangePCCommand { get; private set; }
        public RelayCommand ChangeCloudCommand { get; private set; }
        public RelayCommand ToChangeLogoCommand { get; private set; }
        public RelayCommand SetOffLinePWDCommand { get; private set; }
        public RelayCommand ToSetIPCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> MainTabSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Each command group binds its own RelayCommand properties; all six must run before the
        /// view binds, or the bindings would see null commands.
        /// </summary>
        private void BindCommand()
        {
            BindMain();
            BindUserManCommand();
            BingAcctManCommand();
            BindAppManCommand();
            BindEncryptManCommand();
            BindWisdomEncryptManCommand();
        }

        private void BindMain()
        {
            SysSettinCommand = new RelayCommand(() => OpenSysSetting());
            // Commands given a CanConnectInternet predicate are disabled while offline; commands
            // built without a predicate are always enabled.
            RefreshCommand = new RelayCommand(() => RefreshSystemInfor(), () => m_mainHelper.CanConnectInternet());
            OpenAppShopCommand = new RelayCommand(() => OpenAppShop(), () => m_mainHelper.CanConnectInternet());
            LoadedCommand = new RelayCommand(() => Loaded());
            ClosingCommand = new RelayCommand(() => Closing());
            ToRegisterTrialCommand = new RelayCommand(() => ToRegisterTrial(), () => m_mainHelper.CanConnectInternet());
            OpenReLoginCommand = new RelayCommand(() => OpenReLogin());
            OpenCheckUpdateCommand = new RelayCommand(() => OpenCheckUpdate(), () => m_mainHelper.CanConnectInternet());
            CheckSSHStatusCommand = new RelayCommand(() => CheckSSHStatus(), () => m_mainHelper.CanConnectInternet());
            OpenAboutMeCommand = new RelayCommand(() => OpenAboutMe());
            ToActiveCommand = new RelayCommand(() => ToActiveServer(), () => m_mainHelper.CanConnectInternet());
            ToAttestationCommand = new RelayCommand(() => ToAttestation(), () => m_mainHelper.CanConnectInternet());
            ToRefreshLicenseCommand = new RelayCommand(() => ToRefreshLicense());
            ExitCommand = new RelayCommand(() => ExitServer());
            ChangePCCommand = new RelayCommand(() => ChangePC(), () => m_mainHelper.CanConnectInternet());
            ChangeCloudCommand = new RelayCommand(() => ChangeCloud(), () => m_mainHelper.CanConnectInternet());
            OpenUserClubCommand = new RelayCommand(() => OpenUserClub(), () => m_mainHelper.CanConnectInternet());
            OperationLogCommand = new RelayCommand(() => OperationLog());
            MainTabSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(arg => MainTab_SelectionChanged(arg));
            // Runs the same OpenReLogin action as OpenReLoginCommand, so two bindings share one
            // behaviour.
            ToExpToLoginCommand = new RelayCommand(() => OpenReLogin());
            ToChangeLogoCommand = new RelayCommand(() => ToChangeLogo());
            HelpCommand = new RelayCommand(() => OpenHelp());
            SetOffLinePWDCommand = new RelayCommand(() => SetOffLinePWD());
            ToSetIPCommand = new RelayCommand(() => SetIP(), () => m_mainHelper.CanConnectInternet());
        }
        #endregion

        #region 初始化数据
        /// <summary>
        /// The order matters here. Enterprise fields and the status bar come first, then app
        /// cleanup and PID updates, then the account file download and list refresh. Only after
        /// that do the backup schedules load, so they see the refreshed account list. The cloud
        /// backup schedule is loaded only when an internet connection is detected, and the sync
        /// parameters are added last.
        /// </summary>
        private void InitData()
        {
            EnterpriseNo = GUtility.EID;
            EnterpriseName = GUtility.OrgName;
            InitiaStatusBarInfor();
            m_mainHelper.DeleteInValidAppInfor();
            IsRegAcctVisi = Visibility.Visible;
            UpdateSamplePID();
            UpdateOfflineAcctPID();
            // The DAL instance is chosen by the current product ID and used here only to download
            // account files automatically.
            IBizCommonDALBase commDAL = BizCommonDAL.CreateInstance(GUtility.KISProductID);
            commDAL.AutoDownLoadAcctFile();
            RefreshAcctManInfoList();
            //判断帐套备份时间
            LoadAutoBackInfo(null);
            //批量备份帐套时间 and 云账套备份时间
            LoadBatchAutoBackInfo(null);
            if (GUtility.IsConnectInternet())
            {
                LoadCloudAutoBackInfo(null);
            }
            //添加自动同步需要的参数
            GUtility.AutoSynchYZJ();
        }
        #endregion

        /// <summary>
        /// 手工刷新
        /// </summary>
        private void RefreshSystemInfor()
        {
            try
            {
                string retMsg = string.Empty;
                // The request carries a single "Uid" entry holding the current login UID.
                Dictionary<string, string> UidPair = new Dictionary<string, string> { { "Uid", GUtility.LoginUID } };
                GUtility.AutoSynchYZJ();
                if (DRAVEZACloudPassOPT.RefOrgList(UidPair, out retMsg))
                {
                    MainHelper.ShowMainSuccessMessage(GUtility.DisText("刷新成功"));
                }
                else
                {
                    MainHelper.ShowMainErrorMessage(GUtility.DisText("刷新失败"), retMsg);
                }
            }
            catch (System.Exception ex)
            {
                // An exception is only written to the server log; no popup is shown in this path.
                GUtility.WriteSerLog(GUtility.DisText("刷新失败") + ex.Message);
            }
        }

        #region SecondPage 系统设置页面
        private void OpenSysSetting()
        {
            // Opening the settings page is done by message; whichever receiver handles
            // "SHOW_SYSSETTING" does the navigation.
            GUtility.SendOpMessage("SHOW_SYSSETTING");
        }
        #endregion

        #region 智慧服务
        private string m_WisdomSerID = "";
        private string m_WisdomSerIP = "";

        /// <summary>
        /// 云模式ID
        /// </summary>
        public string WisdomSerID
        {
            get
            {
                return m_WisdomSerID;
            }
            set
            {
                // Returning early on an equal value avoids a redundant notification. The broadcast
                // flag true also sends a PropertyChangedMessage through the MVVM Light messenger
                // with the old and new values. StartCloud and StopCloud set this property from
                // their worker thread.
                if (m_WisdomSerID == value)
                {
                    return;
                }

                string oldValue = m_WisdomSerID;
                m_WisdomSerID = value;
                RaisePropertyChanged("WisdomSerID", oldValue, value, true);
            }
        }

        /// <summary>
        /// 服务地址
        /// </summary>
        public string WisdomSerIP
        {
            get
            {
                return m_WisdomSerIP;
            }
            set
            {
                // Same early return as WisdomSerID; LoadWisdomSettingInfo is the writer of this
                // property.
                if (m_WisdomSerIP == value)
                {
                    return;
                }

                string oldValue = m_WisdomSerIP;
                m_WisdomSerIP = value;
                RaisePropertyChanged("WisdomSerIP", oldValue, value, true);
            }
        }

        public RelayCommand ToShowWisdomMainCommand { get; private set; }
        public RelayCommand ToRefreshWisdomCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> ToWisdomStartCloudCommand { get; private set; }
        public RelayCommand ToWisdomCheckUpdateCommand { get; private set; }
        public RelayCommand DownLoadWisdomClientCommand { get; private set; }
        public RelayCommand DownLoadWisdomServerCommand { get; private set; }

        /// <summary>
        /// Showing the main window and refreshing are always enabled; cloud toggle, update check
        /// and both downloads need an internet connection.
        /// </summary>
        private void BindWisdomEncryptManCommand()
        {
            ToShowWisdomMainCommand = new RelayCommand(() => ToShowWisdomMain(), () => true);
            ToRefreshWisdomCommand = new RelayCommand(() => RefreshWisdom(), () => true);
            ToWisdomStartCloudCommand = new RelayCommand<RoutedEventArgs>(arg => WisdomStartCloud(arg), arg => m_mainHelper.CanConnectInternet());
            ToWisdomCheckUpdateCommand = new RelayCommand(() => WisdomCheckUpdate(), () => m_mainHelper.CanConnectInternet());
            DownLoadWisdomClientCommand = new RelayCommand(() => DownLoadWisdomClient(), () => m_mainHelper.CanConnectInternet());
            DownLoadWisdomServerCommand = new RelayCommand(() => DownLoadWisdomServer(), () => m_mainHelper.CanConnectInternet());
        }

        /// <summary>
        /// 下载客户端
        /// </summary>
        private void DownLoadWisdomClient()
        {
            // Every wisdom action here except DownLoadWisdomServer starts with this check, shows a
            // notice and does nothing more when it fails.
            if (GUtility.IsWisdomOSInvalid())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(577));
                return;
            }
            try
            {
                // Process.Start on a URL opens it with the system's default handler; any exception
                // is logged and shown as an error popup.
                Process.Start(Properties.Settings.Default.WisdomDownLoadUrl);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(559) + ex.Message);
                MainHelper.ShowMainErrorMessage(GUtility.DisText(559));
            }
        }

        /// <summary>
        /// 下载服务端
        /// </summary>
        private void DownLoadWisdomServer()
        {
            try
            {
                Process.Start(Properties.Settings.Default.WisdomSerDownLoadUrl);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(559) + ex.Message);
                MainHelper.ShowMainErrorMessage(GUtility.DisText(559));
            }
        }

        /// <summary>
        /// 刷新设置并重启服务
        /// </summary>
        private void RefreshWisdom()
        {
            if (GUtility.IsWisdomOSInvalid())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(577));
                return;
            }
            try
            {
                // The displayed address is reloaded before the restart, so WisdomSerIP reflects
                // the service's current settings.
                LoadWisdomSettingInfo();
                string errMsg = string.Empty;
                // The shared-memory key is written before each ShareMemoryDAL call in this
                // section.
                ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
                if (!ShareMemoryDAL.ForceToRestart(out errMsg))
                {
                    MainHelper.ShowMainErrorMessage(errMsg);
                }
                else
                {
                    MainHelper.ShowMainSuccessMessage(GUtility.DisText("刷新成功"));
                }
            }
            catch (Exception)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText("刷新失败"));
            }
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        private void WisdomCheckUpdate()
        {
            if (GUtility.IsWisdomOSInvalid())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(577));
                return;
            }
            string errMsg = string.Empty;
            ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
            // On success this shows the success text and returns; otherwise errMsg from the DAL is
            // shown.
            if (ShareMemoryDAL.CheckWisdomUpdate(out errMsg))
            {
                MainHelper.ShowMainSuccessMessage(GUtility.DisText(574));
                return;
            }
            MainHelper.ShowMainErrorMessage(errMsg);
        }

        /// <summary>
        /// 开启或关闭云模式
        /// </summary>
        private void WisdomStartCloud(RoutedEventArgs e)
        {
            if (GUtility.IsWisdomOSInvalid())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(577));
                return;
            }
            // Only a CheckBox source is acted on; any other event source is ignored silently.
            CheckBox checkBox = e.Source as CheckBox;
            if (checkBox == null)
            {
                return;
            }
            // The checked state after the click decides the action: checked starts cloud mode,
            // unchecked stops it, and each choice is written to the management log.
            if (checkBox.IsChecked.Value)
            {
                CallStartCloud();
                GUtility.WriteServerMgLog("Start-Cloud");
                return;
            }
            CallStopCloud();
            GUtility.WriteServerMgLog("Stop-Cloud");
        }

        /// <summary>
        /// Raises the loading overlay, then runs StopCloud on a thread-pool thread;
        /// StopCloudCallbackMethod lowers the overlay afterwards.
        /// </summary>
        private void CallStopCloud()
        {
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
            AsyncDealCommonBool caller = new AsyncDealCommonBool(StopCloud);
            // The delegate itself is passed as the async state so the callback can retrieve it and
            // call EndInvoke.
            caller.BeginInvoke(new AsyncCallback(StopCloudCallbackMethod), caller);
        }

        /// <summary>
        /// Runs on the worker thread, so it reaches the UI only through messages. The success text
        /// is sent whatever happened, because StopCloud returns true on every path.
        /// </summary>
        private void StopCloudCallbackMethod(IAsyncResult ar)
        {
            try
            {
                AsyncDealCommonBool caller = (AsyncDealCommonBool)ar.AsyncState;
                caller.EndInvoke(ar);
                GUtility.SendOpMessage<string>(GUtility.DisText(564), "CallBackToShowMainSucMessage");
                GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the persisted "StartWisdomCloud" flag first, then tells the service to leave
        /// cloud mode. It waits, then replaces WisdomSerID with display text. The result of
        /// SetCloudMode is not checked, and exceptions are swallowed.
        /// </summary>
        private bool StopCloud()
        {
            try
            {
                PubDBDAL.SetDictionaryToDB("StartWisdomCloud", "");
                string errMsg = string.Empty;
                ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
                ShareMemoryDAL.SetCloudMode(false, out errMsg);
                // This fixed 6-second pause blocks only the worker thread, and the loading overlay
                // stays up for that long.
                Thread.Sleep(6000);
                WisdomSerID = GUtility.DisText(566);
            }
            catch
            {
            }
            return true;
        }

        private void CallStartCloud()
        {
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
            AsyncDealCommonBool caller = new AsyncDealCommonBool(StartCloud);
            caller.BeginInvoke(new AsyncCallback(StartCloudCallbackMethod), caller);
        }

        private void StartCloudCallbackMethod(IAsyncResult ar)
        {
            try
            {
                AsyncDealCommonBool caller = (AsyncDealCommonBool)ar.AsyncState;
                if (caller.EndInvoke(ar))
                {
                    GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
                    GUtility.SendOpMessage<string>(GUtility.DisText(563), "CallBackToShowMainSucMessage");
                }
                else
                {
                    GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
                    GUtility.SendOpMessage<string>(GUtility.DisText(567), "CallBackToShowMainErrMessage");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns on cloud mode, then polls for the cloud-mode ID once per second, up to WisdomWait
        /// times. For example, with WisdomWait 30 and the ID first readable on the third read, the
        /// loop sleeps 3 s and then breaks at i = 3. A non-empty ID is stored in WisdomSerID and
        /// the flag persists as "1". An empty ID sets failure text and clears the flag.
        /// </summary>
        private bool StartCloud()
        {
            try
            {
                bool result = false;
                string errMsg = string.Empty;
                ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
                // If the service refuses cloud mode, the method returns false at once without
                // polling; the callback then shows the failure text.
                if (!ShareMemoryDAL.SetCloudMode(true, out errMsg))
                {
                    GUtility.WriteSerLog("Start cloud fail:" + errMsg);
                    return false;
                }
                //等待云模式ID
                string cloudModeID = string.Empty;
                for (int i = 0; i < Properties.Settings.Default.WisdomWait; i++)
                {
                    // The check comes before the sleep, so the first pass always sleeps and reads;
                    // if WisdomWait is 0 or less, nothing is read and the start counts as failed.
                    if (!string.IsNullOrEmpty(cloudModeID))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                    cloudModeID = ShareMemoryDAL.ReadCloudModeID();
                }
                if (string.IsNullOrEmpty(cloudModeID))
                {
                    WisdomSerID = GUtility.DisText(567);
                    PubDBDAL.SetDictionaryToDB("StartWisdomCloud", "");
                    result = false;
                }
                else
                {
                    WisdomSerID = cloudModeID;
                    PubDBDAL.SetDictionaryToDB("StartWisdomCloud", "1");
                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into false, so the callback shows the
                // start-failed message instead of propagating the exception.
                GUtility.WriteSerLog("Start cloud fail:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 打开主界面
        /// </summary>
        private void ToShowWisdomMain()
        {
            if (GUtility.IsWisdomOSInvalid())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(577));
                return;
            }
            // "ShowWisdom" is written to the management log even when ShowWisdomMain fails and an
            // error was shown.
            string errMsg = string.Empty;
            ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
            if (!ShareMemoryDAL.ShowWisdomMain(out errMsg))
            {
                MainHelper.ShowMainErrorMessage(errMsg);
            }
            GUtility.WriteServerMgLog("ShowWisdom");
        }

        /// <summary>
        /// 加载服务地址与端口
        /// </summary>
        private void LoadWisdomSettingInfo()
        {
            // The settings string is expected as "ip*port". For example, "host*8696" shows "host",
            // and "host*9000" shows "host:9000" and logs "Userdefine-Port".
            string ip = string.Empty;
            string port = string.Empty;
            ShareMemoryDAL.WriteShareMemoryKey(GUtility.ZHZMMEMORY_KEY);
            string settingInfo = ShareMemoryDAL.ReadSettingInfor();
            if (!string.IsNullOrEmpty(settingInfo))
            {
                string[] parts = settingInfo.Split('*');
                ip = parts[0];
                // A non-empty string with no '*' makes this index throw; RefreshWisdom catches
                // that and shows its failure notice.
                port = parts[1];
            }
            if (string.IsNullOrEmpty(ip))
            {
                // An empty setting or an empty IP part shows fixed display text in place of an
                // address.
                WisdomSerIP = GUtility.DisText(560);
                return;
            }
            if (port == WIDOM_DEFAULTPORT)
            {
                WisdomSerIP = ip;
                return;
            }
            WisdomSerIP = ip + ":" + port;
            GUtility.WriteServerMgLog("Userdefine-Port");
        }
        #endregion
    }
}
