/*
 * Drives the server program's login window, from the first automatic attempt through online or
 * offline login to opening the main view or shutting the program down. Commands from the view
 * start a login that runs on a background delegate. That login checks the cloud account, selects
 * the organization and product instance, matches the security shield and checks the license. Most
 * state lives in static GUtility settings shared with the rest of the program, and the view model
 * adds flags for auto-login, re-login, forced shield rechecks and shutdown on close. The view and
 * this class talk through MvvmLight Messenger messages: operation codes go out through
 * ViewModelHelper.SendOpMessage, and ReLoginNotification, RELOGIN_REFRESH and DO_AFTER_CHECKLOGIN
 * come back in. Most failure paths end in DoLoginFail, which leaves the window in re-login mode.
 */
#pragma warning disable 1591

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    using Foundation;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
    using KCloud;
    using Kingdee.DRAVEZA.MobWeb.Entity;
    using Kingdee.DRAVEZA.MobWeb.Utility;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Implements IDataErrorInfo so WPF bindings on LoginName and LoginPWD are checked against the
    /// data annotations in the nested LoginViewModelMetadata class.
    /// </summary>
    public class LoginViewModel : ViewModelBase, IDataErrorInfo
    {
        #region "Fields"
        /// <summary>
        /// 用于识别单一企业服务器端程序的互斥量
        /// </summary>
        private static Mutex m_SigleEIDWatcher;
        #endregion

        /// <summary>
        /// 异步访问服务器端的委托
        /// </summary>
        /// <returns></returns>
        public delegate bool AsyncLogining();

        #region "Propertys"
        /// <summary>
        /// 是否重复登录
        /// </summary>
        public bool IsReLogined { get; set; }
        #endregion

        #region "Fileds"
        /// <summary>
        /// 重登录时要退出程序
        /// </summary>
        private bool mGotoAppShutdown = false;
        /// <summary>
        /// 只有登录时用
        /// </summary>
        private bool m_IsAutoLogin = false;
        /// <summary>
        /// 登录帮助器
        /// </summary>
        private LoginHelper m_loginHelper = null;
        /// <summary>
        /// 上次登录的OrgID
        /// </summary>
        private string m_lastLoginOrgID = string.Empty;
        /// <summary>
        /// 上次登录的PID
        /// </summary>
        private string m_lastLoginPID = string.Empty;

        /// <summary>
        /// 重新登录后需检测安全锁
        /// </summary>
        private bool m_NeedCheckShield = false;
        #endregion

        #region "Constructors"
        /// <summary>
        /// 构造方法
        /// </summary>
        public LoginViewModel()
        {
            // Every command's can-execute delegate returns true, so no button is disabled by the
            // view model; missing input is caught inside the login path instead.
            BindCommand();

            // Three registrations keyed to this instance. ReLoginNotification switches to re-login
            // mode, plain NotificationMessage handles RELOGIN_REFRESH, and
            // NotificationMessage<string> handles DO_AFTER_CHECKLOGIN. Closing unregisters the
            // same three message types.
            Messenger.Default.Register<ReLoginNotification>(this, (msg) => { this.ReLogin(msg); });
            Messenger.Default.Register<NotificationMessage>(this, (msg) => { this.OnNotificationMessage(msg); });
            Messenger.Default.Register<NotificationMessage<string>>(this, (msg) => { this.OnNotificationMessage(msg); });

            // One helper instance is created here and reused by every step of every login attempt
            // made through this view model.
            m_loginHelper = new LoginHelper();
            m_loginHelper.LoadServerCfg();
            //登录时读取上次登录的信息
            this.m_lastLoginOrgID = KISManagerPubDBDAL.GetDictionaryFromDB("LastLoginOrgID");
            // The last organization and product-instance IDs are read once, at construction.
            // AfterChangeOrg and AfterChangeInstance compare newly chosen IDs against them and
            // refresh the local license only when they differ.
            this.m_lastLoginPID = KISManagerPubDBDAL.GetDictionaryFromDB("LastLoginPID");
            m_loginHelper.InitiaConnectorInfor();
            // No forced shield reread at start; ReLogin and failed shield checks set this flag
            // later.
            m_NeedCheckShield = false;
        }
        #endregion

        #region "Properties For View"

        public string TitleDes { get { return "登录"; } }

        public string WindowTitle { get { return App.GetMainTitle(); } }

        /// <summary>
        /// Reads and writes go straight to the shared GUtility.ServiceConfig rather than a backing
        /// field. A config reloaded by RELOGIN_REFRESH is therefore what the view shows and what
        /// CanLogin and OnLineLogin use.
        /// </summary>
        public string LoginName
        {
            get { return GUtility.ServiceConfig.LoginName; }
            set
            {
                string oldValue = GUtility.ServiceConfig.LoginName;
                GUtility.ServiceConfig.LoginName = value;

                // The final true makes MvvmLight also broadcast a PropertyChangedMessage with the
                // old and new values over the Messenger, besides raising PropertyChanged.
                this.RaisePropertyChanged("LoginName", oldValue, value, true);
            }
        }

        public string LoginPWD
        {
            get { return GUtility.ServiceConfig.LoginPWD; }
            set
            {
                string oldValue = GUtility.ServiceConfig.LoginPWD;
                GUtility.ServiceConfig.LoginPWD = value;

                // Same pattern as LoginName, so the password's old and new values are also
                // broadcast to Messenger listeners.
                this.RaisePropertyChanged("LoginPWD", oldValue, value, true);
            }
        }
        #endregion

        #region "Commands"

        /// <summary>
        /// Gets the LoginCommand.
        /// </summary>
        public RelayCommand LoginCommand { get; private set; }

        /// <summary>
        /// Gets the RegisterCommand.
        /// </summary>
        public RelayCommand RegisterCommand { get; private set; }

        /// <summary>
        /// Gets the HowToGetPWDCommand.
        /// </summary>
        public RelayCommand HowToGetPWDCommand { get; private set; }

        /// <summary>
        /// Gets the LoadedCommand.
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// Gets the ClosingCommand.
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// Gets the HelpCommand.
        /// </summary>
        public RelayCommand HelpCommand { get; private set; }


        /// <summary>
        /// 命令绑定
        /// </summary>
        private void BindCommand()
        {
            // Only LoginCommand passes false. A button click is a manual login, so CanLogin shows
            // message boxes, while the Loaded path passes true and stays silent.
            LoginCommand = new RelayCommand(() => DoCallLogin(false), () => { return true; });
            RegisterCommand = new RelayCommand(() => RegisterKCloudPass(), () => { return true; });
            HowToGetPWDCommand = new RelayCommand(() => HowToGetPWD(), () => { return true; });
            LoadedCommand = new RelayCommand(() => Loaded(), () => { return true; });
            ClosingCommand = new RelayCommand(() => Closing(), () => { return true; });
            HelpCommand = new RelayCommand(() => OpenHelp(), () => { return true; });
        }

        #region "Command Related methods"

        private object OpenHelp()
        {
            GUtility.ShowHelp("");
            return null;
        }

        private void ReLogin(ReLoginNotification msg)
        {
            // Enters re-login mode. IsCheckLogin, which only AfterCheckLoginOk and
            // OnExperienceLogin set to true, is cleared. IsReLogined picks DoCallLogin's re-login
            // branch, and m_NeedCheckShield makes the next SetDefaultAuth reread the shield.
            GUtility.IsCheckLogin = false;
            this.IsReLogined = msg.IsReLogin;
            m_NeedCheckShield = true;
        }

        /// <summary>
        /// 监听窗口
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage<string> msg)
        {
            switch (msg.Notification)
            {
                // Content becomes doType in DoAfterCheckLogin. An empty string takes the
                // organization-switch path through AfterChangeOrg, and any other value takes the
                // instance-switch path through AfterChangeInstance.
                case "DO_AFTER_CHECKLOGIN":
                    this.DoAfterCheckLogin(msg.Content); break;
            }

            return null;
        }

        /// <summary>
        /// 监听窗口
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "RELOGIN_REFRESH":
                    // Replaces the shared config with a fresh read of Server.cfg. The as cast
                    // gives null if the loaded object is not a ServiceConfig.
                    GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile("Server.cfg") as ServiceConfig;
                    // Both sides now read the same new config, so old and new values are equal.
                    // The setters still raise PropertyChanged and the broadcast, which refreshes
                    // the bound text boxes.
                    LoginName = GUtility.ServiceConfig.LoginName;
                    LoginPWD = GUtility.ServiceConfig.LoginPWD;
                    break;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// 登录界面关闭
        /// </summary>
        private Object Closing()
        {
            GUtility.PlatBizExtend.OnLoginClosed();

            Messenger.Default.Unregister<ReLoginNotification>(this);
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            // mGotoAppShutdown is true from LoadCommon until a successful login clears it, and
            // DoLoginFail sets it again. Closing the window without a successful login therefore
            // stops every service; closing after success only unregisters this view model.
            if (mGotoAppShutdown)
            {
                ViewModelLocator.UnRegisterModel(ModelType.LoginViewModel);
                GUtility.WriteServerMgLog("Server-Exit");
                GUtility.ShutDown(Application.Current, MonitorCommandCode.CLOSE_STOP_ALL_SERVICE);
                return null;
            }
            else
            {
                ViewModelLocator.UnRegisterModel(ModelType.LoginViewModel);
                return null;
            }
        }

        /// <summary>
        /// 通用加载方法
        /// </summary>
        private void LoadCommon()
        {
            // Runs when the view loads. It arms shutdown-on-close, clears the offline-shield and
            // logged-in flags, and sends focus to the name box when no login name is stored,
            // otherwise to the password box.
            GUtility.PlatBizExtend.OnLoginLoad();

            mGotoAppShutdown = true;
            GUtility.IsOffLineShield = false;
            GUtility.IsCheckLogin = false;
            if (string.IsNullOrEmpty(GUtility.ServiceConfig.LoginName))
            {
                ViewModelHelper.SendOpMessage("MOVEINPUTFOCUSTO_LOGINNAME");
            }
            else
            {
                ViewModelHelper.SendOpMessage("MOVEINPUTFOCUSTO_PASSWORD");
            }

            KISManagerPubDBDAL.SetDictionaryToDB("LastPingDate", "");   //清空上次Ping的日期，使得登录时一定尝试Ping一次云平台
        }

        private Object Loaded()
        {
            // LoadCommon runs first because it resets the shared flags that DoCallLogin's branches
            // read. The automatic attempt passes true, so any CanLogin check it reaches shows no
            // message.
            LoadCommon();

            //尝试自动登录
            return DoCallLogin(true);
        }

        /// <summary>
        /// Decides whether and how the background login starts. For example, on a first start with
        /// no IsExperience entry and no offline shield, SetDefaultAuth picks eExperience and
        /// CallLogin runs at once without checking name or password. Every branch returns null, and
        /// results arrive only through Messenger messages.
        /// </summary>
        private Object DoCallLogin(bool isAuto)
        {
            //异步调用
            m_IsAutoLogin = isAuto;

            //默认离线使用
            GUtility.LoginInterType = InternetType.OffLine;
            //先默认设为试用
            this.SetDefaultAuth();
            // LOGINLOADING goes to the view before any branch, including branches that end without
            // calling CallLogin, such as a failed CanLogin.
            ViewModelHelper.SendOpMessage("LOGINLOADING");
            if (!this.IsReLogined)
            {
                if (GUtility.SerAuth == ServAuthType.eExperience)
                {
                    this.CallLogin();
                    return null;
                }

                //在线登录（云之家授权登录要先通过这个判断）
                if (GUtility.LoginInterType == InternetType.OnLine)
                {
                    // CanLogin gets the caller's isAuto here, so an automatic first attempt with
                    // missing credentials stops without a message.
                    if (this.CanLogin(isAuto)) this.CallLogin();
                }
                else //离线登录
                    this.CallLogin();
            }
            else //重登录
            {
                //在线登录
                if (GUtility.LoginInterType == InternetType.OnLine)
                {
                    // In re-login mode an automatic call on the online branch returns without
                    // logging in, so the user must press the login button.
                    if (isAuto) return null;

                    // The automatic case has already returned, so CanLogin always gets false here
                    // and a manual re-login reports missing input.
                    if (this.CanLogin(false)) this.CallLogin();
                }
                else //离线登录
                    this.CallLogin();
            }

            return null;
        }

        /// <summary>
        /// 检查授权
        /// </summary>
        private void SetDefaultAuth()
        {
            // An offline start with a known ShieldID sets offline-shield mode on both GUtility and
            // the platform extension. LoadCommon cleared GUtility.IsOffLineShield, and this is the
            // only place this class sets it to true.
            if (GUtility.LoginInterType == InternetType.OffLine
                && !string.IsNullOrEmpty(GUtility.ShieldID))
            {
                GUtility.PlatBizExtend.IsOffLineShield = GUtility.IsOffLineShield = true;
            }

            // Any non-empty IsExperience entry gives eTrial. AfterCheckLoginOk stores "0" there
            // after a formal login, so from then on later starts skip experience mode.
            string isExperience = KISManagerPubDBDAL.GetDictionaryFromDB("IsExperience");
            //非体验版授权，那么一定是插了安全锁或者授权过的用户，置为商业版
            if (!string.IsNullOrEmpty(isExperience))
            {
                GUtility.SerAuth = ServAuthType.eTrial;
            }
            else
            {
                // With no stored entry, the offline shield decides: a shield gives eTrial,
                // otherwise eExperience. The early return skips the shield reread even when
                // m_NeedCheckShield is set.
                if (GUtility.IsOffLineShield)
                    GUtility.SerAuth = ServAuthType.eTrial;
                else
                {
                    //如果isExperience变量为空，并且没插锁则认为是体验用户
                    GUtility.SerAuth = ServAuthType.eExperience;
                    return;
                }
            }

            // The shield is reread only after ReLogin or a failed shield check, since only those
            // set m_NeedCheckShield.
            if (m_NeedCheckShield)
                this.RefreshShieldBeforeLogin();
        }

        /// <summary>
        /// 刷新安全锁
        /// </summary>
        private void RefreshShieldBeforeLogin()
        {
            string shieldNum, shieldType;
            // Asks the platform extension for the plugged-in shield's number and type.
            // NoNullString supplies the empty-string fallback given as its second argument.
            GUtility.PlatBizExtend.CheckKeyShield(out shieldNum, out shieldType);
            GUtility.ShieldID = GUtility.NoNullString(shieldNum, "");
            GUtility.ShieldType = GUtility.NoNullString(shieldType, "");

            //无锁或者锁不同时刷新
            if (string.IsNullOrEmpty(GUtility.ShieldID) || GUtility.ShieldID != GUtility.BizProductInfo.SoftCode)
                GUtility.RefreshSerLicense();
            //安全锁日志
            GUtility.WriteCheckShieldLog(GUtility.ShieldID, "重新登录", GUtility.ShieldType);
        }

        /// <summary>
        /// 判断是否可以登录
        /// </summary>
        /// <param name="isAuto"></param>
        /// <returns></returns>
        private bool CanLogin(bool isAuto)
        {
            // Checks stop at the first failure: an empty or whitespace-only name, an empty
            // password, then a password IsPWDSpace rejects. The password is not trimmed, so two
            // spaces pass the empty check and are left to IsPWDSpace. Messages appear only for
            // manual attempts.
            if (string.IsNullOrEmpty(this.LoginName)
                || this.LoginName.Trim().Length == 0)
            {
                if (!isAuto)
                    GUtility.ShowOKMessage("对不起，请输入登录用户！");
                return false;
            }
            if (string.IsNullOrEmpty(this.LoginPWD)
                || this.LoginPWD.Length == 0)
            {
                if (!isAuto)
                    GUtility.ShowOKMessage("对不起，请输入登录密码！");
                return false;
            }
            if (GUtility.IsPWDSpace(this.LoginPWD))
            {
                if (!isAuto)
                    GUtility.ShowOKMessage("密码的开头和结尾不允许有空格！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 登录初始化
        /// </summary>
        private void InitiaLogin()
        {
            // Notifies the platform extension and calls ViewModelHelper.StopSSH. It then clears
            // the previous session's selection and identity values so later steps start from empty
            // OrgID, PID, EID and selection IDs. OrgCreator is reset to "0" rather than empty.
            GUtility.PlatBizExtend.OnLogin();

            GUtility.IsCheckLogin = false;
            ViewModelHelper.StopSSH();
            GUtility.SelOrgID = "";
            GUtility.SelectPID = "";
            GUtility.EID = "";
            GUtility.PID = "";
            GUtility.LoginNetID = "";
            GUtility.InstanceName = "";
            GUtility.OrgID = "";

            GUtility.BindShieldId = "";
            GUtility.OrgSecret = "";
            GUtility.OrgCreator = "0";
        }

        /// <summary>
        /// 调用登录
        /// </summary>
        private bool CallLogin()
        {
            // Logining runs through the delegate's BeginInvoke on a thread-pool thread, so
            // CallLogin returns at once and its true means only that the work was queued.
            // LoginingBackMethod is the completion callback, and the delegate itself is the async
            // state.
            AsyncLogining loginDelegate = new AsyncLogining(this.Logining);
            loginDelegate.BeginInvoke(new AsyncCallback(LoginingBackMethod), loginDelegate);
            return true;
        }

        /// <summary>
        /// 异步调用回调
        /// </summary>
        private void LoginingBackMethod(IAsyncResult ar)
        {
            // Runs on the worker thread after Logining finishes, whatever the outcome, and
            // notifies the view with LOGIN_COMMON.
            ViewModelHelper.SendOpMessage("LOGIN_COMMON");
        }

        /// <summary>
        /// 正在登录
        /// </summary>
        private bool Logining()
        {
            // LOGINING reaches the view before Login starts. The true result carries no outcome.
            ViewModelHelper.SendOpMessage("LOGINING");

            this.Login();
            return true;
        }

        /// <summary>
        /// 登录
        /// </summary>
        private Object Login()
        {
            // Forces eTrial for the attempt, overriding an eExperience choice made by
            // SetDefaultAuth, before InitiaLogin clears the previous session.
            GUtility.SerAuth = ServAuthType.eTrial;
            this.InitiaLogin();

            GUtility.WriteServerMgLog("Server-Login");

            if (GUtility.LoginInterType == InternetType.OnLine)//在线
            {
                this.OnLineLogin();
            }
            else//离线
            {
                this.OffLineLogin();
            }

            // Sent only when a connection is found, after either login path returns. Paths that
            // hand off to the view, such as the offline password prompt, return early, so OrgID
            // may still be the empty value InitiaLogin set. SerAuth is sent as its integer enum
            // value.
            if (GUtility.IsConnectInternet())
            {
                BehaviorLog.SendActiveLog(
                    GUtility.KISProductID,
                    GUtility.BizProductInfo.VersionNo,
                    GUtility.BizProductInfo.SerialNo,
                    GUtility.BizProductInfo.SoftCode,
                    GUtility.Version,
                    GUtility.OrgID,
                    GUtility.OrgName,
                    (int)GUtility.SerAuth);
            }
            return null;
        }

        /// <summary>
        /// Sets up a local experience session with no cloud checks. Organization and product IDs
        /// become "-1", the login is fixed to Manager with an empty password, and the main view
        /// opens. Returns false in re-login mode or when SerAuth is not eExperience.
        /// </summary>
        private bool OnExperienceLogin()
        {
            if (this.IsReLogined) return false;

            if (GUtility.SerAuth == ServAuthType.eExperience)
            {
                GUtility.OrgName = GUtility.BizProductInfo.ExperienceName;
                // Chained assignments run right to left, so IniParam, the platform extension and
                // GUtility hold the same OrgID, and the same PID below.
                GUtility.IniParam.OrgID = GUtility.PlatBizExtend.OrgID = GUtility.OrgID = "-1";
                GUtility.IniParam.PID = GUtility.PlatBizExtend.PID = GUtility.PID = "-1";
                GUtility.IniParam.KCloudKey = GUtility.PlatBizExtend.OrgSecret = "";
                this.m_loginHelper.AutoGetCPUID();
                GUtility.LoginRealName = "Manager";
                GUtility.LoginPWD = "";
                this.m_loginHelper.SetAcctCtlServerPlatInfo(GUtility.LoginRealName, GUtility.LoginPWD, GUtility.OrgID, GUtility.PID);
                GUtility.IsCheckLogin = true;
                // Must be cleared before ShowMainView. CLOSE_LOGIN runs Closing, which would
                // otherwise shut the program down.
                this.mGotoAppShutdown = false;
                this.IsReLogined = false;

                this.ShowMainView();
                GUtility.WriteOparetionLog("体验登录！");
                FileOperatorDAL.WriteManageLog("体验登录！");
                GUtility.WriteServerMgLog("Server-Experience");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 在线登录
        /// </summary>
        private void OnLineLogin()
        {
            // Marks the session online and drops any organization list from a previous attempt
            // before the cloud checks the credentials.
            GUtility.LoginInterType = InternetType.OnLine;
            GUtility.AdminOrgInfor = null;

            AdminOrgsEntity adminOrgInfo = new AdminOrgsEntity();

            string tipMsg, logMsg;
            // CheckCloudLogin fills adminOrgInfo, tipMsg and logMsg and returns a code. 0 is a
            // failure that also refocuses the name box, 1 and 2 store the returned admin data, and
            // any other value is a plain failure.
            int retCode = this.m_loginHelper.CheckCloudLogin(this.LoginName, this.LoginPWD, this.m_IsAutoLogin, out tipMsg, out logMsg, ref adminOrgInfo);

            switch (retCode)
            {
                default:
                    this.DoLoginFail(logMsg, tipMsg);
                    break;
                case 0:
                    this.DoLoginFail(logMsg, tipMsg);
                    ViewModelHelper.SendOpMessage("MOVEINPUTFOCUSTO_LOGINNAME");
                    break;
                case 1:
                    GUtility.AdminOrgInfor = adminOrgInfo;
                    m_loginHelper.InitiaAdminInfo(adminOrgInfo);
                    m_loginHelper.InitiaLoginInfo(this.LoginName, this.LoginPWD);
                    // With code 1, a null list fails, one organization is taken directly, and
                    // every other count goes to DoMultiOrgAdmin. In re-login mode DoMultiOrgAdmin
                    // always opens organization selection.
                    if (adminOrgInfo.OrgList == null)
                        this.DoLoginFail(logMsg, tipMsg);
                    else if (adminOrgInfo.OrgList.Count == 1)
                        this.DoSingleOrgAdmin();
                    else
                        this.DoMultiOrgAdmin(this.IsReLogined);
                    break;
                case 2:
                    GUtility.AdminOrgInfor = adminOrgInfo;
                    //管理员信息初始化
                    m_loginHelper.InitiaAdminInfo(adminOrgInfo);
                    //初始化登录信息实体
                    m_loginHelper.InitiaLoginInfo(this.LoginName, this.LoginPWD);
                    // With code 2, only a non-null empty list counts as an admin without
                    // organizations, which offers to create one; a null or non-empty list fails.
                    if (adminOrgInfo.OrgList != null
                        && adminOrgInfo.OrgList.Count == 0)
                        this.DoNullOrgAdmin();
                    else
                        this.DoLoginFail(logMsg, tipMsg);
                    break;
            }
        }

        /// <summary>
        /// Answering Yes sends OPEN_CREATEORG; any other answer leaves the window as it is with no
        /// failure handling.
        /// </summary>
        private void DoNullOrgAdmin()
        {
            //无有效的企业
            if (GUtility.ShowQuestionMessage("该用户无有效企业，是否马上新建？", false) == MessageBoxResult.Yes)
            {
                ViewModelHelper.SendOpMessage("OPEN_CREATEORG");
            }
        }

        private void DoSingleOrgAdmin()
        {
            //有一个企业
            GUtility.OrgID = GUtility.AdminOrgInfor.OrgList[0].TID;
            // Copies the only organization's TID, secret and creator. An empty DO_AFTER_CHECKLOGIN
            // then continues as an organization switch through AfterChangeOrg.
            GUtility.OrgSecret = GUtility.AdminOrgInfor.OrgList[0].OrgSecret;
            GUtility.OrgCreator = GUtility.AdminOrgInfor.OrgList[0].OrgCreator;

            ViewModelHelper.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
        }

        /// <summary>
        /// With reSel true the user always chooses again. Otherwise the organization saved in
        /// ServiceConfig.OrgID is reused if listed. For example, a saved ID matching the second of
        /// three entries sets GUtility.OrgID and proceeds, while an unlisted ID opens selection.
        /// </summary>
        private void DoMultiOrgAdmin(bool reSel)
        {
            //有多企业
            if (reSel)
            {
                ViewModelHelper.SendOpMessage("OPEN_SELECTLOGINORG");
            }
            else
            {
                OrgEntity currentOrg = GUtility.AdminOrgInfor.OrgList.Where(uEntity => uEntity.TID == GUtility.ServiceConfig.OrgID).FirstOrDefault();
                if (currentOrg != null)
                {
                    GUtility.OrgID = currentOrg.TID;
                    ViewModelHelper.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
                }
                else
                {
                    ViewModelHelper.SendOpMessage("OPEN_SELECTLOGINORG");
                }
            }
        }

        /// <summary>
        /// 离线登录
        /// </summary>
        private void OffLineLogin()
        {
            string isReTipOffLine = KISManagerPubDBDAL.GetDictionaryFromDB("OffLineTip");
            // OffLineTip is set to "1" on every offline login.
            KISManagerPubDBDAL.SetDictionaryToDB("OffLineTip", "1");

            //密码未设置不用验证密码直接登录
            if (KISManagerBizDBDAL.IsAdminPWDNull())
            {
                // With no admin password stored, login continues at once with an empty doType.
                // Otherwise SHOW_OFFLINELOGINPWD asks the view for the password and this method
                // returns without finishing the login.
                this.DoAfterCheckLogin("");
            }
            else
            {
                ViewModelHelper.SendOpMessage("SHOW_OFFLINELOGINPWD");
            }
        }

        /// <summary>
        /// 登录不成功
        /// </summary>
        /// <param name="tipMsg"></param>
        /// <param name="logMsg"></param>
        private void DoLoginFail(string tipMsg, string logMsg)
        {
            GUtility.IsCheckLogin = false;
            // Closing the window now quits the program again, and IsReLogined, set last, sends
            // later DoCallLogin calls down the re-login branch.
            this.mGotoAppShutdown = true;
            // The static mutex, shared by all instances, is released and cleared when present.
            if (m_SigleEIDWatcher != null)
            {
                m_SigleEIDWatcher.Dispose();
                m_SigleEIDWatcher = null;
            }

            FileOperatorDAL.WriteManageLog(logMsg);
            // The error box shows only the first text when the log text is empty, otherwise both.
            if (string.IsNullOrEmpty(logMsg))
                GUtility.ShowErrorMessage(tipMsg);
            else
                GUtility.ShowErrorMessage(tipMsg, logMsg);

            this.IsReLogined = true;
        }

        /// <summary>
        /// 登录验证通过之后操作。
        /// </summary>
        /// <param name="doType"></param>
        private void DoAfterCheckLogin(string doType)
        {
            // Second half of a login once credentials are accepted. Online, it rechecks the
            // network, applies an instance or organization switch, then runs the shield and
            // product checks. Offline, it builds the session from saved config values. Any
            // exception below becomes an unknown-error failure whose log holds message, source and
            // stack trace.
            string errorMsg = "";
            try
            {
                if (GUtility.LoginInterType == InternetType.OnLine)//在线
                {
                    //判断网络
                    if (!GUtility.IsConnectInternet())
                    {
                        // A dropped connection ends the attempt in re-login mode before any
                        // organization data is applied.
                        this.DoLoginFail("连接云服务器异常，请检查您的网络！", "登录过程中网络发生中断！");
                        this.IsReLogined = true;
                        return;
                    }

                    if (!string.IsNullOrEmpty(doType))
                    {//切换实例
                        this.AfterChangeInstance();
                    }
                    else
                    {//切换企业
                        // False means the view was asked to pick a product instance with
                        // SHOW_PRODUCTCONFIRM, so the shield and product checks are skipped.
                        if (!this.AfterChangeOrg())
                        {
                            return;
                        }
                    }

                    this.AfterOnLineChecked();
                }
                else//离线
                {
                    this.AfterOffLineChecked();
                }
                // Logged after either path, even when a shield or product check inside it failed,
                // because those checks return instead of throwing.
                FileOperatorDAL.WriteManageLog(string.IsNullOrEmpty(GUtility.BindShieldId) ? "当前产品没有绑定安全锁" : ("当前产品安全锁ID：" + GUtility.BindShieldId));
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message + "\r\n" + ex.Source + "\r\n" + ex.StackTrace;
                this.DoLoginFail("出现未知错误", errorMsg);
            }
        }

        /// <summary>
        /// 离线登录连接云平台后
        /// </summary>
        private void AfterOffLineChecked()
        {
            //离线账套信息
            OrgEntity orgInfo = new OrgEntity();
            // Builds organization, product and admin entities from values saved in ServiceConfig,
            // with NoNullString supplying fallbacks for unset values.
            orgInfo.OrgName = GUtility.NoNullString(GUtility.ServiceConfig.OrgName, "默认公司");
            orgInfo.TID = GUtility.NoNullString(GUtility.ServiceConfig.OrgID, "");
            orgInfo.OrgSecret = GUtility.NoNullString(GUtility.ServiceConfig.OrgSecret, "");
            orgInfo.OrgCreator = GUtility.NoNullString(GUtility.ServiceConfig.OrgCreator, "");
            ProductEntity productInfo = new ProductEntity();
            productInfo.PID = GUtility.NoNullString(GUtility.ServiceConfig.PID, "");
            productInfo.NetID = GUtility.NoNullString(GUtility.ServiceConfig.NetID, "");
            productInfo.ProdName = GUtility.NoNullString(GUtility.ServiceConfig.InstanceName, "");
            productInfo.CloudProdCode = GUtility.NoNullString(GUtility.ServiceConfig.CloudProdCode, "");
            productInfo.CloudProId = GUtility.NoNullString(GUtility.ServiceConfig.CloudProId, "");
            productInfo.BindShieldId = GUtility.NoNullString(GUtility.ServiceConfig.BindShieldId, "");
            AdminOrgsEntity adminInfo = new AdminOrgsEntity();
            adminInfo.Name = GUtility.NoNullString(GUtility.ServiceConfig.LoginRealName, "");
            adminInfo.Sex = GUtility.NoNullString(GUtility.ServiceConfig.LoginSex, "");
            adminInfo.UID = GUtility.NoNullString(GUtility.ServiceConfig.LoginUID, "");

            //企业信息初始化
            m_loginHelper.InitiaEnterpriseInfo(GUtility.NoNullString(GUtility.ServiceConfig.EID, "000000"));
            //产品实例信息初始化
            m_loginHelper.InitiaProductInfo(productInfo);
            //管理员信息初始化
            m_loginHelper.InitiaAdminInfo(adminInfo);
            //初始化登录信息实体
            m_loginHelper.InitiaLoginInfo(GUtility.ServiceConfig.LoginName, GUtility.ServiceConfig.LoginPWD);
            //账户信息初始化
            m_loginHelper.InitiaOrgInfo(orgInfo);

            // After the helper calls, an empty OrgID or PID becomes "-2", so an offline session
            // never carries an empty ID. If no EID was saved, InitiaEnterpriseInfo received
            // "000000".
            GUtility.OrgID = string.IsNullOrEmpty(GUtility.OrgID) ? "-2" : GUtility.OrgID;
            GUtility.PID = string.IsNullOrEmpty(GUtility.PID) ? "-2" : GUtility.PID;

            // Copies the same IDs, secret, UID, NetID and EID to IniParam and the platform
            // extension so all holders agree with GUtility.
            GUtility.IniParam.OrgID = GUtility.PlatBizExtend.OrgID = GUtility.NoNullString(GUtility.OrgID, "");
            GUtility.IniParam.KCloudKey = GUtility.PlatBizExtend.OrgSecret = GUtility.NoNullString(GUtility.OrgSecret, "");
            GUtility.IniParam.PID = GUtility.PlatBizExtend.PID = GUtility.NoNullString(GUtility.PID, "");
            GUtility.PlatBizExtend.UID = GUtility.NoNullString(GUtility.LoginUID, "");
            GUtility.IniParam.NetID = GUtility.NoNullString(GUtility.LoginNetID, "");
            GUtility.IniParam.SerEID = GUtility.PlatBizExtend.EID = GUtility.NoNullString(GUtility.EID, "");

            // A failed shield check leaves the window in re-login mode with a forced shield reread
            // next time. Success clears that flag and completes the login.
            if (!this.CheckShield())
            {
                this.m_NeedCheckShield = true;
                this.IsReLogined = true;
                return;
            }
            else
            {
                this.m_NeedCheckShield = false;
                this.AfterCheckLoginOk();
            }
        }

        /// <summary>
        /// 检查安全锁
        /// </summary>
        private bool CheckShield()
        {
            // A stored CheckShield of "0" or "false" in any case turns the check off. A product
            // with no bound shield always passes. A bound product needs a detected ShieldID equal
            // to BindShieldId ignoring case: bound "AB12" with detected "ab12" passes, and nothing
            // detected fails.
            string checkShieldVal = KISManagerPubDBDAL.GetDictionaryFromDB("CheckShield");
            if (checkShieldVal == "0" || checkShieldVal.ToLower() == "false")
                return true;
            if (!string.IsNullOrEmpty(GUtility.BindShieldId))
            {
                if (string.IsNullOrEmpty(GUtility.ShieldID))
                {
                    GUtility.ShowErrorMessage("对不起，产品未能识别到有效的安全锁！");
                    return false;
                }
                if (GUtility.BindShieldId.ToLower() != GUtility.ShieldID.ToLower())
                {
                    GUtility.ShowErrorMessage("对不起，安全锁与当前产品不匹配！");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 在线登录连接云平台后
        /// </summary>
        private void AfterOnLineChecked()
        {
            // Checks run in a fixed order: shield match, optional license rebinding, cloud product
            // check, local setup, then AfterCheckLoginOk. A failed check returns with IsReLogined
            // set.
            if (!this.CheckShield())
            {
                this.m_NeedCheckShield = true;
                this.IsReLogined = true;
                return;
            }

            this.m_NeedCheckShield = false;

            //如果是没有绑定锁的产品且目前软锁已绑定，则重新绑定
            if (string.IsNullOrEmpty(GUtility.BindShieldId) && !string.IsNullOrEmpty(GUtility.ShieldID) && GUtility.SerAuth == ServAuthType.eTrial)
            {
                // Runs when the product has no bound shield, a shield is plugged in and
                // authorization is eTrial. It refreshes the platform's soft code, then reloads the
                // server license.
                GUtility.PlatBizExtend.SoftCode = GUtility.GetValidSoftCode(false);
                string errorMsg;
                GUtility.RefreshSerLicense(out errorMsg);
            }

            if (!this.CheckProduct())
            {
                this.IsReLogined = true;
                return;
            }

            //初始化KSql文件夹和数据库
            m_loginHelper.DoAfterOnlineLogin();
            FileOperatorDAL.WriteManageLog("在线登录网络ID：" + GUtility.LoginNetID);

            this.AfterCheckLoginOk();
        }

        /// <summary>
        /// 切换企业实例，除真正更换企业实例，要求重选企业（退出倒切实例），也会被调用
        /// </summary>
        private void AfterChangeInstance()
        {
            // Uses a pending selection when one exists and otherwise the current IDs. Only the
            // product instance is re-initialized; organization and enterprise info stay as set
            // earlier.
            string changeOrgID = GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID);
            OrgEntity orgInfo = this.m_loginHelper.GetUserOrgInfoByOrgID(changeOrgID);
            string changePID = GUtility.NoNullString(GUtility.SelectPID, GUtility.PID);
            ProductEntity proInstance = this.m_loginHelper.GetProInstanceInfoByPID(changePID, orgInfo);
            m_loginHelper.InitiaProductInfo(proInstance);

            // The local license is refreshed only when the instance differs from the LastLoginPID
            // read at construction.
            if (changePID != this.m_lastLoginPID)
            {
                DealLocalLic();
            }
        }

        /// <summary>
        /// Refreshes the server license only when LicenseFilePath is set and the file exists;
        /// otherwise nothing happens.
        /// </summary>
        private void DealLocalLic()
        {
            string licLoalPath = GUtility.BizProductInfo.LicenseFilePath;
            if (!string.IsNullOrEmpty(licLoalPath) && File.Exists(licLoalPath))
            {
                GUtility.RefreshSerLicense();
            }
        }

        /// <summary>
        /// 切换账户
        /// </summary>
        /// <returns></returns>
        private bool AfterChangeOrg()
        {
            //获取相关账户实体
            string changeOrgID = GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID);
            // orgInfo feeds the account and enterprise setup, and its ProductList count then
            // decides how the product instance is chosen.
            OrgEntity orgInfo = m_loginHelper.GetUserOrgInfoByOrgID(changeOrgID);
            //账户信息初始化
            m_loginHelper.InitiaOrgInfo(orgInfo);
            //企业信息初始化
            m_loginHelper.InitiaEnterpriseInfo(orgInfo.EID);
            // Choosing a different organization than last time resets the stored AttestationStatus
            // and refreshes the local license.
            if (changeOrgID != this.m_lastLoginOrgID)
            {
                KISManagerPubDBDAL.SetDictionaryToDB("AttestationStatus", ""); //重置实名状态
                DealLocalLic();
            }
            //切换账户时记得清空上次的产品实例ID
            GUtility.SelectPID = "";
            // With several instances, re-login mode always asks the user. Otherwise the instance
            // saved in ServiceConfig.PID is reused if present, else the user is asked. One
            // instance is taken directly; with none, no product info is set and the method still
            // returns true.
            if (orgInfo.ProductList.Count > 1)
            {
                //提示选择产品实例
                if (this.IsReLogined)
                {
                    ViewModelHelper.SendOpMessage("SHOW_PRODUCTCONFIRM");
                    return false;
                }
                //获取相关产品实例实体
                ProductEntity proInstance = orgInfo.ProductList.Where(tempItem => tempItem.PID == GUtility.ServiceConfig.PID).FirstOrDefault();
                if (proInstance == null)
                {
                    ViewModelHelper.SendOpMessage("SHOW_PRODUCTCONFIRM");
                    return false;
                }
                //产品实例信息初始化
                m_loginHelper.InitiaProductInfo(proInstance);
            }
            else if (orgInfo.ProductList.Count == 1)
            {
                //产品实例信息初始化
                m_loginHelper.InitiaProductInfo(orgInfo.ProductList[0]);
            }

            return true;
        }

        /// <summary>
        /// 检查产品信息
        /// </summary>
        /// <returns></returns>
        private bool CheckProduct()
        {
            // Maps the helper's product check to pass or fail. CheckOk, IsGenuine and IsTrial pass
            // and store serial number and CD key through InitiaLocalInfor; the other cases fail
            // through DoLoginFail. IsLicOvertime becomes true for IsGenuine, and for CheckOk only
            // without a local license file.
            bool isSuccess = false;
            GUtility.IsLicOvertime = false;
            Dictionary<string, string> returnDic;
            string logMsg, tipMsg;
            OrgCheckType checkType = this.m_loginHelper.CheckProduct(out returnDic, out logMsg, out tipMsg);
            switch (checkType)
            {
                case OrgCheckType.UnValidRequest:
                    this.DoLoginFail(tipMsg, logMsg);
                    break;
                case OrgCheckType.OrgNotMacthLic:
                    this.DoLoginFail(tipMsg, logMsg);
                    break;
                case OrgCheckType.CheckOk:
                    // A missing license file still passes but is flagged as overtime.
                    // LicenseAddTime is saved as ActiveDate, and DownLicExpireTime is read back
                    // from the stored TryExpireDate.
                    if (!WebAPICommon.IsFileExist(GUtility.BizProductInfo.LicenseFilePath))
                        GUtility.IsLicOvertime = true;
                    isSuccess = true;
                    //保存授权到期时间到数据库
                    KISManagerPubDBDAL.SetDictionaryToDB("ActiveDate", returnDic["LicenseAddTime"]);
                    GUtility.DownLicExpireTime = KISManagerPubDBDAL.GetDictionaryFromDB("TryExpireDate");
                    this.InitiaLocalInfor(returnDic);
                    break;
                case OrgCheckType.IsLoginFail:
                    this.DoLoginFail(tipMsg, logMsg);
                    break;
                case OrgCheckType.IsGenuine:
                    GUtility.IsLicOvertime = true;
                    isSuccess = true;
                    this.InitiaLocalInfor(returnDic);
                    this.InitiaExpireTime(returnDic);
                    //保存授权到期时间到数据库
                    KISManagerPubDBDAL.SetDictionaryToDB("ActiveDate", returnDic["LicenseAddTime"]);
                    break;
                case OrgCheckType.IsTrial:
                    isSuccess = true;
                    this.InitiaLocalInfor(returnDic);
                    this.InitiaExpireTime(returnDic);
                    break;
                case OrgCheckType.IsLoginOnOther:
                    // The helper's tip is replaced here. When both pcName and loginIP are
                    // non-empty, a block naming the computer and IP is appended; if either is
                    // empty, {1} becomes an empty string.
                    tipMsg = "对不起，{0}已在其它电脑登录，请切换企业或者进行服务器更换！{1}";
                    if (string.IsNullOrEmpty(returnDic["pcName"]) || string.IsNullOrEmpty(returnDic["loginIP"]))
                        tipMsg = string.Format(tipMsg, "企业【" + GUtility.OrgName + "】", "");
                    else
                        tipMsg = string.Format(tipMsg, "企业【" + GUtility.OrgName + "】", "\r登录信息:\r电脑：" + returnDic["pcName"] + "\rIP:" + returnDic["loginIP"]);
                    this.DoLoginFail(tipMsg, tipMsg);
                    // After the failure, an admin with more than one organization goes straight
                    // back to organization selection in re-selection mode.
                    if (GUtility.AdminOrgInfor.OrgList == null || GUtility.AdminOrgInfor.OrgList.Count <= 1)
                    {
                        break;
                    }
                    this.DoMultiOrgAdmin(true);//返回选择企业
                    break;
                case OrgCheckType.UnValidSNOrEID:
                    // A fixed invalid-serial message replaces the helper's tip, while its log text
                    // is kept.
                    tipMsg = "对不起，产品序列号不合法！";
                    this.DoLoginFail(tipMsg, logMsg);//返回选择企业
                    break;
                case OrgCheckType.Exception:
                    this.DoLoginFail(tipMsg, logMsg);//返回选择企业
                    break;
            }
            return isSuccess;
        }

        /// <summary>
        /// 正式登录时
        /// </summary>
        private void AfterCheckLoginOk()
        {
            // Completes a formal login. Closing no longer quits, the login is marked checked, and
            // the account control server gets the name, encoded password, OrgID and PID.
            // IsExperience becomes "0" so SetDefaultAuth later chooses eTrial. This must precede
            // ShowMainView, whose CLOSE_LOGIN runs Closing.
            this.mGotoAppShutdown = false;
            GUtility.IsCheckLogin = true;
            this.m_loginHelper.SetAcctCtlServerPlatInfo(GUtility.LoginName, GUtility.EncodeUserPassword(GUtility.LoginPWD), GUtility.OrgID, GUtility.PID);
            KISManagerPubDBDAL.SetDictionaryToDB("IsExperience", "0");
            this.m_loginHelper.ResumeSetting();
            this.IsReLogined = false;
            this.ShowMainView();

            FileOperatorDAL.WriteManageLog("成功登录！");
            GUtility.WriteOparetionLog("登录：" + this.LoginName);
        }

        /// <summary>
        /// 初始化本地信息
        /// </summary>
        /// <param name="returnDic"></param>
        private void InitiaLocalInfor(Dictionary<string, string> returnDic)
        {
            //单账套单实例
            if (!string.IsNullOrEmpty(GUtility.SelectPID)
                && GUtility.PID != GUtility.SelectPID)
            {
                //获取相关账户实体
                OrgEntity orgInfo = this.m_loginHelper.GetUserOrgInfoByOrgID(GUtility.SelOrgID);
                //账户信息初始化
                m_loginHelper.InitiaOrgInfo(orgInfo);
                //获取相关产品实例实体
                ProductEntity proInstance = this.m_loginHelper.GetProInstanceInfoByPID(GUtility.SelectPID, orgInfo);
                //产品实例信息初始化
                m_loginHelper.InitiaProductInfo(proInstance);

                //用于单账套单实例意外退出后，再次自动登录,必须要为空
                GUtility.SelOrgID = "";
                GUtility.SelectPID = "";
                // The pending selection is cleared before the license refresh, which runs only
                // when a local license file exists.
                DealLocalLic();
            }

            //产品序列号
            GUtility.BizProductInfo.SerialNo = returnDic["productSNO"] != null ? returnDic["productSNO"] : "";
            //产品CD KEY
            string cdKey = returnDic["cdKey"] != null ? returnDic["cdKey"] : "";
            // A null CD key becomes an empty string and is saved both in the CDKey dictionary
            // entry and on BizProductInfo, so the two agree.
            KISManagerPubDBDAL.SetDictionaryToDB("CDKey", cdKey);
            GUtility.BizProductInfo.CDKey = cdKey;
        }

        /// <summary>
        /// Copies license and trial expiry strings, turning null values into empty strings. Only
        /// IsGenuine and IsTrial call it; CheckOk takes DownLicExpireTime from the stored
        /// TryExpireDate instead.
        /// </summary>
        private void InitiaExpireTime(Dictionary<string, string> returnDic)
        {
            GUtility.DownLicExpireTime = returnDic["licExpireTime"] != null ? returnDic["licExpireTime"] : "";
            GUtility.TryExpireTime = returnDic["tryExpireTime"] != null ? returnDic["tryExpireTime"] : "";
        }

        /// <summary>
        /// 显示主界面
        /// </summary>
        private void ShowMainView()
        {
            // Opens the main view first, then closes this window. On success paths
            // mGotoAppShutdown is already false, so Closing only unregisters this view model.
            ViewModelHelper.SendOpMessage("OPENMAIN_NOTCLOSELOGIN");
            ViewModelHelper.SendOpMessage("CLOSE_LOGIN");
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        /// <returns></returns>
        private Object HowToGetPWD()
        {
            // The usage log entry is written before the network check, so it is recorded even when
            // retrieval cannot open.
            GUtility.WriteServerMgLog("Server-RetrievePWD");
            if (GUtility.IsConnectInternet())
            {
                ViewModelHelper.SendOpMessage("SHOW_RETRIEVEPWD");
            }
            else
            {
                GUtility.ShowOKMessage("连接云服务器异常，请检查您的网络！");
            }
            return null;
        }

        /// <summary>
        /// 使用KCloud密码申请体验版
        /// </summary>
        /// <returns></returns>
        private Object RegisterKCloudPass()
        {
            // Unlike HowToGetPWD, the usage log entry is written only when the network check
            // passes.
            if (GUtility.IsConnectInternet())
            {
                GUtility.WriteServerMgLog("Server-ToTrial");
                ViewModelHelper.SendOpMessage("REGISTER_KCLOUDPASS");
            }
            else
            {
                GUtility.ShowOKMessage("连接云服务器异常，请检查您的网络！");
            }
            return null;
        }
        #endregion

        #region "IDataErrorInfo 成员"

        public string Error
        {
            // Object-level error is always empty; messages come per property through the indexer.
            get { return ""; }
        }

        public string this[string columnName]
        {
            get
            {
                // Validates the named property against the annotations on LoginViewModelMetadata's
                // matching property.
                return this.ValidateProperty<LoginViewModelMetadata>(columnName);
            }
        }

        /// <summary>
        /// 登录验证
        /// </summary>
        private class LoginViewModelMetadata
        {
            [Required(ErrorMessage = "请输入登录用户")]
            public string LoginName { get; set; }

            /// <summary>
            /// Binding validation also limits the password to 18 characters, a limit CanLogin does
            /// not check.
            /// </summary>
            [Required(ErrorMessage = "请输入登录密码")]
            [StringLength(18, ErrorMessage = "密码长度不能超过18个字符")]
            public string LoginPWD { get; set; }
        }

        #endregion
    }
}
#pragma warning restore 1591
