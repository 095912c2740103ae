/*
 * Runs the login window: an automatic attempt when the window loads, and a manual attempt from the
 * login command. DoCallLogin first picks experience, online or offline mode from a reachability
 * probe, a key-shield check and stored flags, then runs Login on a background delegate. Online
 * login checks the cloud account and settles on an organisation, and a "DO_AFTER_CHECKLOGIN"
 * message, which this class also receives, continues with organisation, product, shield and
 * license checks before the main view opens. Failures go through DoLoginFail, which either falls
 * back to the last saved login or shows an error. State is shared through static GUtility and
 * EncryptGUtility fields and through IsReLogined, m_IsAutoLogin and mGotoAppShutdown.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;

using Kingdee.DRAVEZA.MobWeb.Entity;
using CommonServiceLocator;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using Kingdee.DRAVEZA.MobWeb.Utility;

#endregion

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// UI work leaves this class as operation messages through GUtility.SendOpMessage, or as
    /// message boxes shown by the login helper; no view is referenced directly.
    /// </summary>
    public class LoginViewModel : ParentViewModel
    {
        #region 构造

        /// <summary>
        /// Commands are bound and the messenger handlers are registered before the helper loads the
        /// server config. The last organisation and product IDs read here are later compared with
        /// the new selection to decide whether local license handling must be redone.
        /// </summary>
        public LoginViewModel()
        {
            BindCommand();
            // A relogin notification sets IsReLogined, which changes how DoCallLogin branches and
            // makes organisation and product choice show selection windows instead of reusing
            // saved IDs.
            Messenger.Default.Register<ReLoginNotification>(this, msg => { ReLogin(msg); });
            //最后一次登录组织
            Messenger.Default.Register<NotificationMessage>(this, msg => { OnNotificationMessage(msg); });
            // The string-content message carries "DO_AFTER_CHECKLOGIN", sent by DoSingleOrgAdmin
            // and DoMultiOrgAdmin with empty content. A non-empty content makes DoAfterCheckLogin
            // switch the product instance instead of the organisation.
            Messenger.Default.Register<NotificationMessage<string>>(this, msg => { OnNotificationMessage(msg); });
            m_loginHelper = new LoginHelper();
            //加载本地配置文件信息
            m_loginHelper.LoadServerCfg();
            // Read once at construction, so switching several times within one session always
            // compares against the value from the last saved login, not the previous switch.
            m_lastLoginOrgID =PubDBDAL.GetDictionaryFromDB("LastLoginOrgID");
            m_lastLoginPID = PubDBDAL.GetDictionaryFromDB("LastLoginPID");
            ViewModel.ViewModelHelper.InitiaConnectorInfor();
        }

        #endregion

        #region 加载

        /// <summary>
        /// True from LoadCommon until a login succeeds, and set back to true by a failed manual
        /// login. Closing shuts the whole application down while it is still true, so closing the
        /// login window without a successful login ends the program.
        /// </summary>
        private bool mGotoAppShutdown = false;
        /// <summary>
        /// Remembers whether the current attempt came from Loaded. DoLoginFail reads it to decide
        /// whether a failure falls back to saved data, and it is passed on to the cloud check.
        /// </summary>
        private bool m_IsAutoLogin = false;
        private LoginHelper m_loginHelper = null;
        private string m_lastLoginOrgID = string.Empty;
        private string m_lastLoginPID = string.Empty;
        #endregion

        #region 属性

        public string TitleDes
        {
            get { return GUtility.DisText(239); }
        }

        public string WindowTitle
        {
            get
            {
                return GUtility.GetMainTitle();
            }
        }

        /// <summary>
        /// Reads and writes the shared ServiceConfig directly, so the value is the one later saved
        /// and reused. The final true broadcasts a PropertyChangedMessage through the MVVM Light
        /// messenger as well as raising PropertyChanged.
        /// </summary>
        public string LoginName
        {
            get { return GUtility.ServiceConfig.LoginName; }
            set
            {
                string oldValue = GUtility.ServiceConfig.LoginName;
                GUtility.ServiceConfig.LoginName = value;
                RaisePropertyChanged("LoginName", oldValue, value, true);
            }
        }

        /// <summary>
        /// Same write-through pattern as LoginName. CanLogin validates this value, and
        /// AfterCheckLoginOk later hands an encoded copy of GUtility.LoginPWD to the helper.
        /// </summary>
        public string LoginPWD
        {
            get { return GUtility.ServiceConfig.LoginPWD; }
            set
            {
                string oldValue = GUtility.ServiceConfig.LoginPWD;
                GUtility.ServiceConfig.LoginPWD = value;
                RaisePropertyChanged("LoginPWD", oldValue, value, true);
            }
        }

        #endregion

        #region Command

        /// <summary>
        /// False on a first start. It becomes true after a failed or cancelled attempt, or through
        /// ReLoginNotification, and returns to false on success. While it is true, experience mode
        /// is skipped and organisation and product selection windows always open.
        /// </summary>
        public bool IsReLogined { get; set; }


        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand RegisterCommand { get; private set; }

        public RelayCommand HowToGetPWDCommand { get; private set; }

        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand ClosingCommand { get; private set; }

        public RelayCommand HelpCommand { get; private set; }
        #endregion

        #region 帮助

        /// <summary>
        /// 打开登录帮助
        /// </summary>
        private void OpenHelp()
        {
            GUtility.ShowHelp("");

        }
        #endregion

        #region 响应命令

        /// <summary>
        /// The login button passes false, so CanLogin shows validation messages. Loaded passes
        /// true, so an automatic attempt with missing credentials stops silently.
        /// </summary>
        private void BindCommand()
        {
            LoginCommand = new RelayCommand(() => DoCallLogin(false));

            RegisterCommand = new RelayCommand(() => RegisterKCloudPass());

            HowToGetPWDCommand = new RelayCommand(() => HowToGetPWD());

            LoadedCommand = new RelayCommand(() => Loaded());
            ClosingCommand = new RelayCommand(() => Closing());
            HelpCommand= new RelayCommand(() => OpenHelp());
        }
        /// <summary>
        /// Clearing IsCheckLogin marks the session as not logged in until a new check passes.
        /// </summary>
        private void ReLogin(ReLoginNotification msg)
        {
            GUtility.IsCheckLogin = false;
            IsReLogined = msg.IsReLogin;
        }
        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            switch (msg.Notification)
            {
                case "DO_AFTER_CHECKLOGIN":
                    DoAfterCheckLogin(msg.Content);
                    break;
            }
        }

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage msg)
        {
            // Reloads Server.cfg into the shared ServiceConfig. Assigning LoginName and LoginPWD
            // back to themselves raises change notifications, so the bound fields show the
            // reloaded values.
            switch (msg.Notification)
            {
                case "RELOGIN_REFRESH":
                    GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile("Server.cfg") as ServiceConfig;
                    LoginName = GUtility.ServiceConfig.LoginName;
                    LoginPWD = GUtility.ServiceConfig.LoginPWD;
                    break;

            }
        }
        /// <summary>
        /// Calls the base BeforeClosing, then drops all three messenger registrations and the
        /// SimpleIoc registration so this instance no longer receives messages. The application is
        /// shut down only when no login has succeeded.
        /// </summary>
        private void Closing()
        {
            BeforeClosing();
            Messenger.Default.Unregister<ReLoginNotification>(this);
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            SimpleIoc.Default.Unregister<LoginViewModel>();
            if (mGotoAppShutdown)
            {
                GUtility.WriteServerMgLog("Server-Exit");
                GUtility.ShutDown(Application.Current, 0xC);
            }
        }

        /// <summary>
        /// Arms shutdown-on-close, clears the offline-shield flag and the logged-in state, and
        /// moves focus to the name field when no name is saved, otherwise to the password field. It
        /// also clears the "LastPingDate" dictionary entry.
        /// </summary>
        private void LoadCommon()
        {
            mGotoAppShutdown = true;
            EncryptGUtility.IsOffLineShield = false;
            GUtility.IsCheckLogin = false;
            if (string.IsNullOrEmpty(GUtility.ServiceConfig.LoginName))
            {
                GUtility.SendOpMessage("MOVEINPUTFOCUSTO_LOGINNAME");
            }
            else
            {
                GUtility.SendOpMessage("MOVEINPUTFOCUSTO_PASSWORD");
            }
            PubDBDAL.SetDictionaryToDB("LastPingDate", "");

        }

        ///<summary>
        /// Loaded的时候调用
        ///</summary>
        private void Loaded()
        {
             // LoadCommon must run first so mGotoAppShutdown and the focus are set before the
             // automatic attempt starts.
             LoadCommon();
                DoCallLogin(true);
        }

        /// <summary>
        /// 执行登录功能
        /// </summary>
        private void DoCallLogin(bool isAuto)
        {
            // The connection probe decides LoginInterType, and SetDefaultAuth depends on that
            // value, so the probe has to run first.
            m_IsAutoLogin = isAuto;
            GUtility.LoginInterType = InternetType.OnLine;
            GUtility.BizExtend.IsOnline = GUtility.IsLoginConnectInternet();
            GUtility.LoginInterType = GUtility.BizExtend.IsOnline ? InternetType.OnLine : InternetType.OffLine;
            SetDefaultAuth();

            // The loading message goes out before any branch, including the early return below.
            GUtility.SendOpMessage("LOGINLOADING");
            //注册页过来，先按试用登录
            if (!IsReLogined)
            {
                // On a first start, experience mode logs in with no credential check, and offline
                // mode goes straight on because OffLineLogin asks for its own password. Online
                // mode needs CanLogin. Example: on a first run with no "IsExperience" entry and no
                // offline shield, SerAuth is eExperience, and CallLogin ends in OnExperienceLogin.
                if(EncryptGUtility.SerAuth == ServAuthType.eExperience)
                {
                    CallLogin();
                }
                //在线直接登录
                else if (GUtility.LoginInterType == InternetType.OnLine)
                {
                    if (CanLogin(isAuto))
                    {
                        CallLogin();
                    }
                }
                else if (GUtility.LoginInterType == InternetType.OffLine)
                {
                    CallLogin();
                }
               
            }
            else
            {
                //已经试用或在线登录过，切换组织时用
                if (GUtility.LoginInterType == InternetType.OnLine)
                {
                    //如果是重新登录且是离线转到在线，先登录当前key中的数据
                    if (isAuto)
                    {
                        // During a relogin, an automatic online attempt does nothing, so the user
                        // has to press login to continue.
                        return;
                    }
                    // A manual online relogin resets the server manager before the credentials are
                    // checked and the login runs again.
                    GUtility.BizExtend.ResetSvrMgr();
                    if (CanLogin(false))
                    {
                        CallLogin();
                    }
                }
                if (GUtility.LoginInterType == InternetType.OffLine)
                {
                    CallLogin();
                }
            }
        }
        /// <summary>
        /// 刷新登录后的授权信息
        /// </summary>
        private void SetDefaultAuth()
        {
            // Refreshes the shield values first, because both the offline-shield flag and the
            // experience test depend on them. IsOffLineShield is only ever set to true here, and
            // LoadCommon resets it. SerAuth defaults to eTrial.
            RefreshShieldBeforeLogin();

            if (GUtility.LoginInterType == InternetType.OffLine)
            {
                if (!string.IsNullOrEmpty(EncryptGUtility.ShieldID))
                {
                    GUtility.BizExtend.IsOffLineShield
                        = EncryptGUtility.IsOffLineShield = true;
                }
            }
            EncryptGUtility.SerAuth = ServAuthType.eTrial;
            // Within this class, only AfterCheckLoginOk writes "IsExperience". Until a normal
            // login succeeds, the entry stays empty and experience mode is chosen again unless an
            // offline shield is present.
            var exper = PubDBDAL.GetDictionaryFromDB("IsExperience");
            if(string.IsNullOrEmpty(exper) && !EncryptGUtility.IsOffLineShield)
            {
                EncryptGUtility.SerAuth = ServAuthType.eExperience;
            }
           
        }
        /// <summary>
        /// Copies the current key-shield ID and type into EncryptGUtility and logs them with the
        /// Relogin reason. Elsewhere an empty ShieldID is treated as no key present.
        /// </summary>
        private void RefreshShieldBeforeLogin()
        {
            string shieldID = string.Empty;
            string shieldType = string.Empty;
            GUtility.BizExtend.CheckKeyShield(out  shieldID, out  shieldType);
            EncryptGUtility.ShieldID = shieldID;
            EncryptGUtility.ShieldType = shieldType;
            EncryptGUtility.WriteCheckShieldLog(EncryptGUtility.ShieldID, DeviceRemoveType.Relogin,
                                                EncryptGUtility.ShieldType);
        }
        /// <summary>
        /// 能否登录获取登录信息
        /// </summary>
        /// <param name="isAuto">是否自动登录</param>
        /// <returns></returns>
        private bool CanLogin(bool isAuto)
        {
            // Checks are made in this order, and only the first failure is reported: empty or
            // whitespace name (text 1), empty password (text 2), password longer than 18
            // characters (text 3), password with a space according to IsPWDSpace (text 4).
            // Example: a 19-character password fails with text 3. Automatic attempts return false
            // without a message.
            if (string.IsNullOrEmpty(LoginName) || LoginName.Trim().Length == 0)
            {
                if (!isAuto)
                {
                    m_loginHelper.ShowLoginOKMessage(GUtility.DisText(1));
                }
                return false;
            }
            else if (string.IsNullOrEmpty(LoginPWD) || LoginPWD.Length == 0)
            {
                if (!isAuto)
                {
                    m_loginHelper.ShowLoginOKMessage(GUtility.DisText(2));
                }
                return false;
            }
            else if (LoginPWD.Length > 18)
            {
                if (!isAuto)
                {
                    m_loginHelper.ShowLoginOKMessage(GUtility.DisText(3
                    ));
                }
                return false;
            }
            else if (GUtility.IsPWDSpace(LoginPWD))
            {
                if (!isAuto)
                {
                    m_loginHelper.ShowLoginOKMessage(GUtility.DisText(4));
                }
                //返回（说明：在用户修改密码时无法判断，是不是登录密码定义有空格，还是复制的时候复制了一个空格写成密码啦） 
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 调用登录
        /// </summary>
        private void CallLogin()
        {
            // BeginInvoke runs Logining on a thread-pool thread, so Login and everything it calls
            // run off the UI thread. LoginingBackMethod is called when it finishes.
            AsyncDealCommonVoid ado = Logining;

            ado.BeginInvoke(LoginingBackMethod, ado);
        }
        private void LoginingBackMethod(IAsyncResult ar)
        {
            // Sent after every Login run, whatever the outcome.
            GUtility.SendOpMessage("LOGIN_COMMON");
        }

        /// <summary>
        /// 弹出正在登录提示框
        /// </summary>
        private void Logining()
        {
            // Shows the in-progress prompt before the slow login work starts.
            GUtility.SendOpMessage("LOGINING");
            Login();
           
        }

        /// <summary>
        /// 正式登录
        /// </summary>
        private void Login()
        {
            // The experience path finishes the whole login itself, so nothing below runs for it.
            if(OnExperienceLogin())
            {
                return;
            }
            // Sets SerAuth back to trial for a normal login. This overrides the experience value
            // only when OnExperienceLogin declined because of a relogin.
            EncryptGUtility.SerAuth = ServAuthType.eTrial;
            m_loginHelper.InitiaLogin();
            GUtility.WriteServerMgLog("Server-Login");
            if(GUtility.LoginInterType == InternetType.OnLine)
            {
                string tempTip = string.Empty;
                // Online logins first fetch server time into CurrDateTime. The returned tip text
                // is discarded.
                GUtility.CurrDateTime = DRAVEZACloudPassOPT.GetServerTimeWithIP(out tempTip);

                OnLineLogin(); //通行证登录
            }
            else
            {
                OffLineLogin(); //离线登录
            }

            // The active log is sent after both the online and offline paths, whatever their
            // result.
            GUtility.DoSendActiveLog();
        }

        private bool OnExperienceLogin()
        {
            // Never used during a relogin. Organisation and product IDs are set to "-1" in
            // GUtility, IniParam and BizExtend alike, the credentials are cleared, and the real
            // name is fixed to "Manager". The session is then marked logged in, shutdown-on-close
            // is disarmed, and the main view opens.
            if(IsReLogined)
            {
                return false;
            }
            
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
            {
                GUtility.OrgName = EncryptGUtility.BizProductInfo.ExperienceName;
                GUtility.IniParam.OrgID = GUtility.BizExtend.OrgID = GUtility.OrgID = "-1";
                GUtility.IniParam.PID = GUtility.BizExtend.PID =GUtility.PID= "-1";
                GUtility.IniParam.KCloudKey = GUtility.BizExtend.OrgSecret = string.Empty;
                m_loginHelper.AutoGetCPUID();
                #region 登录参数设置

                GUtility.LoginRealName = "Manager";

                GUtility.LoginPWD = string.Empty;
                GUtility.LoginName = string.Empty;
                GUtility.LoginUID = string.Empty;
                GUtility.LoginToken = string.Empty;
                GUtility.EID = string.Empty;

                #endregion

                 GUtility.OrgSecret  = string.Empty;
                GUtility.LoginUIDToken = string.Empty;
                m_loginHelper.SetAcctCtlServerPlatInfo(GUtility.LoginRealName
                                                       , GUtility.LoginPWD, GUtility.OrgID, GUtility.PID);
                GUtility.IsCheckLogin = true;
                mGotoAppShutdown = false;
                IsReLogined = false;
                ShowMainView();
                GUtility.WriteOparetionLog(GUtility.DisText(5));
                GUtility.WriteSerLog(GUtility.DisText(5));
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
            // Organisation info and the product ID list are cleared before the check, so nothing
            // from an earlier account remains. CheckCloudLogin returns a code, with key used as
            // log text, tempDesc as the user tip, and adminOrgInfor filled in.
            GUtility.LoginInterType = InternetType.OnLine;

            GUtility.AdminOrgInfor = null;
            string key = string.Empty;
            string tempDesc = string.Empty;
            AdminOrgsEntity adminOrgInfor = new AdminOrgsEntity();
            //登录前先清空产品列表
            GUtility.TidList.Clear();
            switch ( m_loginHelper.CheckCloudLogin(LoginName, LoginPWD, m_IsAutoLogin, GUtility.ServiceConfig.OrgID, out key, out tempDesc, ref adminOrgInfor))
            
            {
                // Code 1 means the account has organisations. A null list fails, one organisation
                // is used directly, and several go to selection. During a relogin, DoMultiOrgAdmin
                // always opens the selection window.
                case 1:
                    GUtility.AdminOrgInfor = adminOrgInfor;
                    m_loginHelper.InitiaAdminInfo(adminOrgInfor);
                    m_loginHelper.InitiaLoginInfo(LoginName, LoginPWD);
                   
                    if(adminOrgInfor.OrgList == null)
                    {
                        DoLoginFail(true, tempDesc, key);
                    }
                    else if (adminOrgInfor.OrgList.Count == 1)
                    {
                        DoSingleOrgAdmin();
                    }
                    else
                    {
                        DoMultiOrgAdmin(IsReLogined);
                    }
                    break;
                // Code 2 only proceeds when the list exists and is empty, offering to create an
                // organisation. A null list fails.
                case 2:
                    GUtility.AdminOrgInfor = adminOrgInfor;
                    m_loginHelper.InitiaAdminInfo(adminOrgInfor);
                    m_loginHelper.InitiaLoginInfo(LoginName, LoginPWD);
                    if(adminOrgInfor.OrgList !=null && adminOrgInfor.OrgList.Count == 0)
                    {
                        DoNullOrgAdmin();     
                    }
                    else
                    {
                        DoLoginFail(true, tempDesc, key);
                    }
                    break;
                case 0:
                    DoLoginFail(true, tempDesc, key);
                    GUtility.SendOpMessage("MOVEINPUTFOCUSTO_LOGINNAME");
                    break;
                // Code -2 fails with IsContinue false, so even an automatic attempt shows the
                // error instead of falling back to saved data. Code 0 and unknown codes allow that
                // fallback.
                case -2:
                    DoLoginFail(false, tempDesc, key);
                    GUtility.SendOpMessage("MOVEINPUTFOCUSTO_LOGINNAME");
                    break;
                                           
                default:
                    DoLoginFail(true, tempDesc, key);
                    break;
            }
           
        }
        /// <summary>
        /// 可以登录，但是没有加入组织
        /// </summary>
        private void DoNullOrgAdmin()
        {
            // Only Yes opens organisation creation. Any other answer leaves the login unfinished
            // with shutdown-on-close still armed.
            MessageBoxResult res = m_loginHelper.ShowLoginQuestionMessage(GUtility.DisText(6), false);
            if (res == MessageBoxResult.Yes)
            {
                GUtility.SendOpMessage("OPEN_CREATEORG");
            }
        }
        /// <summary>
        /// 组织用户只有一个组织信息
        /// </summary>
        private void DoSingleOrgAdmin()
        {
            // Takes the single organisation's ID, secret and creator. The empty content makes
            // DoAfterCheckLogin take the organisation-switch path.
            GUtility.OrgID = GUtility.AdminOrgInfor.OrgList[0].TID;
            GUtility.OrgSecret = GUtility.AdminOrgInfor.OrgList[0].OrgSecret;
            GUtility.OrgCreator = GUtility.AdminOrgInfor.OrgList[0].OrgCreator;
            GUtility.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
        }

        /// <summary>
        /// 组织用户不止一个组织信息
        /// </summary>
        private void DoMultiOrgAdmin(bool reSel)
        {
            // Outside a relogin, the saved ServiceConfig.OrgID is reused if it is in the list.
            // Example: saved "A" with list A and B continues with A, and a saved ID missing from
            // the list opens the selection window. Only OrgID is set here, and AfterChangeOrg
            // looks the rest up through the helper.
            if (reSel)
            {
                GUtility.SendOpMessage("OPEN_SELECTLOGINORG");
            }
            else
            {
                OrgEntity orgItem = GUtility.AdminOrgInfor.OrgList.Where(uEntity => uEntity.TID == GUtility.ServiceConfig.OrgID).FirstOrDefault();

                if(orgItem != null)
                {
                    GUtility.OrgID = orgItem.TID;
                    GUtility.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
                }
                else
                {
                    GUtility.SendOpMessage("OPEN_SELECTLOGINORG");
                }
                
            }
        }
        /// <summary>
        /// 离线登录
        /// </summary>
        private void OffLineLogin()
        {
            // The first offline login asks for confirmation (text 7) until "OffLineTip" is stored.
            // Declining marks a relogin and stops.
            string isTipOk =PubDBDAL.GetDictionaryFromDB("OffLineTip");
            if (string.IsNullOrEmpty(isTipOk))
            {
                MessageBoxResult resMess = m_loginHelper.ShowLoginQuestionMessage(GUtility.DisText(7), false);
                if (resMess != MessageBoxResult.Yes)
                {
                    IsReLogined = true;
                    return;
                }
            }
            // With no saved product (empty or "-2", the value InitiaLastLoginLocalInfo gives an
            // empty PID) and no key present, offline login fails without fallback.
            if(string.IsNullOrEmpty(GUtility.ServiceConfig.PID)|| GUtility.ServiceConfig.PID =="-2")
            {
                if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
                {
                    DoLoginFail(false, GUtility.DisText(8), GUtility.DisText(9));
                    IsReLogined = true;
                    return;
                }
            }
            PubDBDAL.SetDictionaryToDB("OffLineTip", "1");
            // An empty local admin password skips the prompt and continues directly. Otherwise the
            // offline password window takes over.
            if (BizDBDAL.IsAdminPWDNull())
            {
                DoAfterCheckLogin("");
                return;
            }
            //弹出离线登录框
            GUtility.SendOpMessage("SHOW_OFFLINELOGINPWD");
        }

        /// <summary>
        /// 登录失败处理
        /// </summary>
        /// <param name="tipMsg">提示信息</param>
        /// <param name="logMsg">日志信息</param>
        private void DoLoginFail(bool IsContinue, string tipMsg, string logMsg)
        {
            // Both operands are always evaluated, but the result is true only for an automatic
            // attempt with IsContinue. In that case the failure is logged, the last saved
            // organisation and product are restored, and the login completes as successful.
            // Example: a cloud check returning 0 at startup still opens the main view, while the
            // same failure on a manual attempt shows an error.
            if (m_IsAutoLogin & IsContinue)
            {
                //自动登录
                GUtility.WriteSerLog(logMsg);
                GUtility.WriteServerMgLog("Server-Login-Fail:" + logMsg);
                //初始化上次登录信息
                 InitiaLastLoginLocalInfo();
                AfterCheckLoginOk();
            }
            else
            {
                // Manual or non-continuable failures mark the session logged out, re-arm
                // shutdown-on-close, close the product and organisation selection windows, and
                // show the error, adding log detail when there is any.
                GUtility.IsCheckLogin = false;
                mGotoAppShutdown = true;
                GUtility.SendOpMessage("CLOSE_PRODUCTCONFIRM");
                GUtility.SendOpMessage("CLOSE_SELECTLOGINORG");
                GUtility.WriteSerLog(logMsg);
                GUtility.WriteServerMgLog("Server-Login-Fail:" + logMsg);
                if (string.IsNullOrEmpty(logMsg))
                {
                    m_loginHelper.ShowLoginErrorMessage(tipMsg);
                }
                else
                {
                    m_loginHelper.ShowLoginErrorMessage(tipMsg, logMsg);
                }
                 IsReLogined = true;
            }

        }

        /// <summary>
        /// 登录检查完之后
        /// </summary>
        private void DoAfterCheckLogin(string doType)
        {
            // Online mode checks connectivity again first, because time may have passed since the
            // probe or a selection window was shown. When AfterChangeOrg returns false,
            // LOGIN_COMMON is sent and processing stops, leaving the shown selection window or
            // reported failure in control.
            string expLogs = "";
            try
            {
                if (GUtility.LoginInterType == InternetType.OnLine)
                {
                    if (!GUtility.IsConnectInternet())
                    {
                        DoLoginFail(false, GUtility.DisText(491), GUtility.DisText(10));
                        IsReLogined = true;
                        return;
                    }

                    if (!string.IsNullOrEmpty(doType))
                    {
                        GUtility.SendOpMessage("LOGINING");
                        AfterChangeInstance();
                    }
                    else
                    {
                        if (!AfterChangeOrg())
                        {
                            GUtility.SendOpMessage("LOGIN_COMMON");
                            return;
                        }
                    }
                    //在线后续处理
                    AfterOnLineChecked();
                }
                else
                {
                    AfterOffLineChecked();
                }

                // In debug builds, logs whether a shield is bound.
                if (Settings.Default.IsDebug)
                {
                    GUtility.WriteSerLog(string.IsNullOrEmpty(EncryptGUtility.BindShieldId) ? GUtility.DisText(11)
                                             : GUtility.DisText(12) + EncryptGUtility.BindShieldId);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above becomes a non-continuable failure, with the
                // message, source and stack trace as the log text.
                expLogs = ex.Message + "\r\n" + ex.Source + "\r\n" + ex.StackTrace;
                DoLoginFail(false, GUtility.DisText(13), expLogs);
            }
        }
        /// <summary>
        /// Restores the saved organisation and product before the shield check. CheckShield has
        /// already shown its error when it returns false.
        /// </summary>
        private void AfterOffLineChecked()
        {
            InitiaLastLoginLocalInfo();
            if (!CheckShield())
            {
                IsReLogined = true;
                return;
            }
            AfterCheckLoginOk();
        }

        /// <summary>
        /// Rebuilds organisation, product, admin and enterprise info from ServiceConfig with
        /// NoNullString fallbacks (text 14 for the organisation name, "000000" for the EID) and
        /// passes them to the helper. It then copies the GUtility IDs into IniParam and BizExtend.
        /// </summary>
        private void InitiaLastLoginLocalInfo()
        {

            OrgEntity lastOrgInfo = new OrgEntity();
            lastOrgInfo.OrgName = GUtility.NoNullString(GUtility.ServiceConfig.OrgName, GUtility.DisText(14));
            lastOrgInfo.TID = GUtility.NoNullString(GUtility.ServiceConfig.OrgID, "");
            lastOrgInfo.OrgSecret = GUtility.NoNullString(GUtility.ServiceConfig.OrgSecret, "");
            lastOrgInfo.OrgCreator = GUtility.NoNullString(GUtility.ServiceConfig.OrgCreator, "");

            ProductEntity lastProInfo = new ProductEntity();
            lastProInfo.PID = GUtility.NoNullString(GUtility.ServiceConfig.PID, "");
            lastProInfo.NetID = GUtility.NoNullString(GUtility.ServiceConfig.NetID, "");
            lastProInfo.ProdName = GUtility.NoNullString(GUtility.ServiceConfig.InstanceName, "");
            lastProInfo.CloudProdCode = GUtility.NoNullString(GUtility.ServiceConfig.CloudProdCode, "");
            lastProInfo.CloudProId = GUtility.NoNullString(GUtility.ServiceConfig.CloudProId, "");
            lastProInfo.BindShieldId = GUtility.NoNullString(GUtility.ServiceConfig.BindShieldId, "");

            AdminOrgsEntity adminInfo = new AdminOrgsEntity();
            adminInfo.Name = GUtility.NoNullString(GUtility.ServiceConfig.LoginRealName, "");
            adminInfo.Sex = GUtility.NoNullString(GUtility.ServiceConfig.LoginSex, "");
            adminInfo.UID = GUtility.NoNullString(GUtility.ServiceConfig.LoginUID, "");

            //企业信息
            m_loginHelper.InitiaEnterpriseInfo(GUtility.NoNullString(
                GUtility.ServiceConfig.EID, "000000"));
            //存储产品信息
            m_loginHelper.InitiaProductInfo(lastProInfo);
            //存储管理员信息
            m_loginHelper.InitiaAdminInfo(adminInfo);
            //存储登录账户信息
            m_loginHelper.InitiaLoginInfo(GUtility.ServiceConfig.LoginName
                , GUtility.ServiceConfig.LoginPWD);

            //存储组织信息
            m_loginHelper.InitiaOrgInfo(lastOrgInfo);
            // An empty OrgID or PID becomes "-2". Example: an offline start with nothing saved
            // leaves OrgID and PID as "-2" in GUtility, IniParam and BizExtend.
            GUtility.OrgID = string.IsNullOrEmpty(GUtility.OrgID) ? "-2" : GUtility.OrgID;
            GUtility.PID = string.IsNullOrEmpty(GUtility.PID) ? "-2" : GUtility.PID;
            GUtility.IniParam.OrgID = GUtility.BizExtend.OrgID = GUtility.NoNullString(GUtility.OrgID, "");
            GUtility.IniParam.KCloudKey = GUtility.BizExtend.OrgSecret = GUtility.NoNullString(GUtility.OrgSecret, "");
            GUtility.IniParam.PID = GUtility.BizExtend.PID = GUtility.NoNullString(GUtility.PID, "");
            GUtility.BizExtend.UID = GUtility.NoNullString(GUtility.LoginUID, "");
            GUtility.IniParam.NetID = GUtility.NoNullString(GUtility.LoginNetID, "");
            GUtility.BizExtend.EID = GUtility.IniParam.SerEID = GUtility.NoNullString(GUtility.EID, "");
        }

        /// <summary>
        /// A "CheckShield" entry of "0" or "false", in any case, turns the check off. Otherwise a
        /// bound shield needs a key present (text 15 if missing) whose ID matches the bound ID
        /// ignoring case (text 16). With no bound shield, the check passes.
        /// </summary>
        private bool CheckShield()
        {
            string isShieldTip = PubDBDAL.GetDictionaryFromDB("CheckShield");
            if (isShieldTip == "0" || isShieldTip.ToLower() == "false")
            {
                return true;
            }
            if (!string.IsNullOrEmpty(EncryptGUtility.BindShieldId))
            {
                if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
                {
                    m_loginHelper.ShowLoginErrorMessage(GUtility.DisText(15));
                    return false;
                }
                if (EncryptGUtility.BindShieldId.ToLower() != EncryptGUtility.ShieldID.ToLower())
                {
                    m_loginHelper.ShowLoginErrorMessage(GUtility.DisText(16));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 在线登录处理产品
        /// </summary>
        private void AfterOnLineChecked()
        {
            if (!CheckShield())
            {
                IsReLogined = true;
                return;
            }

            // An unbound key under trial auth refreshes BizExtend.SoftCode and loads the license
            // without a prompt before the product check.
            if (string.IsNullOrEmpty(EncryptGUtility.BindShieldId)
                  && !string.IsNullOrEmpty(EncryptGUtility.ShieldID)
                  && EncryptGUtility.SerAuth == ServAuthType.eTrial
                  )
            {
                GUtility.BizExtend.SoftCode
                         = EncryptGUtility.GetValidSoftCode(false);
                EncryptGUtility.LoadSerLicenseUnTip();
            }
            // Each failing step marks a relogin and stops. The messages have already been shown by
            // CheckShield or through DoLoginFail in CheckProduct.
            if (!CheckProduct())
            {
                IsReLogined = true;
                return;
            }
            m_loginHelper.DoAfterOnlineLogin();

            if (Settings.Default.IsDebug)
            {
                GUtility.WriteSerLog("NetID:" + GUtility.LoginNetID + " PID:" + GUtility.PID + " Tid:" + GUtility.OrgID);
            }
            AfterCheckLoginOk();
        }
        /// <summary>
        /// 切换账套
        /// </summary>
        private void AfterChangeInstance()
        {
            // Falls back to the current organisation and product when nothing is selected. Local
            // license handling is redone only when the PID differs from the one saved at the last
            // login. Exceptions here are caught by DoAfterCheckLogin and reported as a failure.
            string selOrgID = GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID);
            OrgEntity orgItem = m_loginHelper.GetUserOrgInfoByOrgID(selOrgID);
            string selPID = GUtility.NoNullString(GUtility.SelectPID, GUtility.PID);
            ProductEntity selPro = m_loginHelper.GetProInstanceInfoByPID(selPID, orgItem.TID, orgItem.OrgSecret);
            m_loginHelper.InitiaProductInfo(selPro);
            if (selPID != m_lastLoginPID)
            {
                m_loginHelper.DealLocalLic();
            }
        }
        /// <summary>
        /// 切换组织
        /// </summary>
        /// <returns></returns>
        private bool AfterChangeOrg()
        {
            // Loads the selected or current organisation and its enterprise. Choosing a different
            // organisation from the last login clears "AttestationStatus" and redoes local license
            // handling.
            string selOrgID = GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID);
            OrgEntity orgItem = m_loginHelper.GetUserOrgInfoByOrgID(selOrgID);
            m_loginHelper.InitiaOrgInfo(orgItem);
            m_loginHelper.InitiaEnterpriseInfo(orgItem.EID);
            //组织切换需要重新认证
            if (selOrgID != m_lastLoginOrgID)
            {
                PubDBDAL.SetDictionaryToDB("AttestationStatus","");
                m_loginHelper.DealLocalLic();
            }
            // Clears any earlier product choice before the product list decides what to use.
            GUtility.SelectPID = "";
            //显示多产品界面
            List<ProductEntity> proList = GUtility.GetProListByTID(orgItem.TID, orgItem.OrgSecret);
            // With several products, a relogin, or a saved PID not in the list, shows product
            // confirmation and returns false. Otherwise the saved product is used. Example:
            // products P1 and P2 with saved PID P2 on a first login uses P2 and returns true.
            if (proList.Count > 1)
            {
                if (IsReLogined)
                {
                    GUtility.SendOpMessage("SHOW_PRODUCTCONFIRM");
                    GUtility.SendOpMessage("LOGINING");
                    return false;
                }
                ProductEntity doProduct = proList.Where(tempItem => tempItem.PID == GUtility.ServiceConfig.PID).FirstOrDefault();
                if (doProduct == null)
                {
                    GUtility.SendOpMessage("SHOW_PRODUCTCONFIRM");
                    GUtility.SendOpMessage("LOGINING");
                    return false;
                }

                m_loginHelper.InitiaProductInfo(doProduct);

            }
            else if (proList.Count == 1)
            {
                m_loginHelper.InitiaProductInfo(proList[0]);
                GUtility.SendOpMessage("LOGINING");
            }
            else
            {
                // No products is a continuable failure, so an automatic start falls back to saved
                // data.
                string proErrror = GUtility.DisText(19);
                DoLoginFail(true, proErrror, proErrror);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 检查产品信息
        /// </summary>
        private bool CheckProduct()
        {
            // Both license flags are reset before each check. Only IsTrial, IsGenuine and CheckOk
            // return true, and every other result has already gone through DoLoginFail. An
            // unrecognised result returns false without any message.
            EncryptGUtility.IsCloudGenuine = false;
            string tipMsg;
            string logMsg;
            bool flag = false;
            EncryptGUtility.IsLicOvertime = false;
            Dictionary<string, string> returnDic;
            OrgCheckType result = m_loginHelper.CheckProduct(out returnDic, out logMsg, out tipMsg);

            switch (result)
            {
                case OrgCheckType.Exception:
                    // Only the exception case is continuable, so an automatic start can still fall
                    // back to saved data.
                    DoLoginFail(true, tipMsg, logMsg);
                    break;
                case OrgCheckType.UnValidRequest://可能是产品或者组织无效
                    DoLoginFail(false, tipMsg, logMsg);
                    break;
                case OrgCheckType.OrgNotMacthLic:
                    //此组织没有分配账套,弹出收费应用提示
                    DoLoginFail(false, tipMsg, logMsg);
                    break;
                case OrgCheckType.IsLoginOnOther:
                    DoLoginOnOther(returnDic);
                    break;
                case OrgCheckType.IsLoginOnCloud:
                    DoLoginOnCloud(tipMsg);
                    break;
                case OrgCheckType.UnValidSNOrEID://组织与序列号的EID不匹配
                    tipMsg = GUtility.DisText(20);
                    DoLoginFail(false, tipMsg, logMsg);
                    break;
                case OrgCheckType.IsLoginFail://登录检查异常
                    DoLoginFail(false, tipMsg, logMsg);
                    break;
                case OrgCheckType.IsTrial://试用登录
                    flag = true;
                    m_loginHelper.InitiaLocalInfor(returnDic);
                    m_loginHelper.InitiaExpireTime(returnDic);
                    break;
                // Marks the license as overtime but genuine, and stores its add time as
                // "ActiveDate".
                case OrgCheckType.IsGenuine: //授权过期
                    EncryptGUtility.IsLicOvertime = true;
                    EncryptGUtility.IsCloudGenuine = true;
                    flag = true;
                    m_loginHelper.InitiaLocalInfor(returnDic);
                    m_loginHelper.InitiaExpireTime(returnDic);
                    PubDBDAL.SetDictionaryToDB("ActiveDate", returnDic["LicenseAddTime"]);
                    break;
                case OrgCheckType.CheckOk:
                    // A CheckOk with the license file missing still logs in, but with
                    // IsLicOvertime set.
                    if (!WebAPICommon.IsFileExist(EncryptGUtility.BizProductInfo.LicenseFilePath))
                    {
                        EncryptGUtility.IsLicOvertime = true;
                    }
                    EncryptGUtility.IsCloudGenuine = true;
                    flag = true;

                    PubDBDAL.SetDictionaryToDB("ActiveDate", returnDic["LicenseAddTime"]);
                    string licDate=PubDBDAL.GetDictionaryFromDB("TryExpireDate");
                    DateTime checkLic = DateTime.MinValue;
                    // Keeps "TryExpireDate" only if it parses with a year after 1972. Example: an
                    // empty entry fails to parse, so DownLicExpireTime becomes "".
                    if (DateTime.TryParse(licDate, out checkLic) && checkLic.Year > 1972)
                    {
                        EncryptGUtility.DownLicExpireTime = licDate;
                    }
                    else
                    {
                        EncryptGUtility.DownLicExpireTime = "";
                    }
                    m_loginHelper.InitiaLocalInfor(returnDic);
                    break;
                default:
                    return false;
            }
            return flag;

        }

        /// <summary>
        /// 登录注册成功在线登录
        /// </summary>
        /// <param name="tipMsg"></param>
        private void DoLoginOnCloud(string tipMsg)
        {
            // The tip doubles as the log text. With more than one organisation, the selection
            // window reopens so another organisation can be chosen.
            DoLoginFail(false, tipMsg, tipMsg);
            if (GUtility.AdminOrgInfor.OrgList != null && GUtility.AdminOrgInfor.OrgList.Count > 1)
            {
                DoMultiOrgAdmin(true);
            }
        }
        /// <summary>
        /// 产品被其他在线用户登录
        /// </summary>
        /// <param name="returnDic"></param>
        private void DoLoginOnOther(Dictionary<string, string> returnDic)
        {
            // Text 21 is a two-slot format. The first slot gets the organisation name between
            // texts 22 and 23. The second gets the other PC's name and IP on separate lines, or is
            // left empty when either value is missing.
            string loginMessage = GUtility.DisText(21);
            if (string.IsNullOrEmpty(returnDic["pcName"]) || string.IsNullOrEmpty(returnDic["loginIP"]))
            {
                loginMessage = string.Format(loginMessage, GUtility.DisText(22) + GUtility.OrgName + GUtility.DisText(23), "");
            }
            else
            {
                loginMessage = string.Format(loginMessage, GUtility.DisText(22) + GUtility.OrgName + GUtility.DisText(23)
                    , string.Format(GUtility.DisText(24), "\r\n") + returnDic["pcName"] + string.Format(GUtility.DisText(25), "\r\n") + returnDic["loginIP"]);

            }
            DoLoginFail(false, loginMessage, loginMessage);
            if (GUtility.AdminOrgInfor.OrgList != null && GUtility.AdminOrgInfor.OrgList.Count > 1)
            {
                DoMultiOrgAdmin(true);
            }
        }

        /// <summary>
        /// 登录检查完，都通过了
        /// </summary>
        private void AfterCheckLoginOk()
        {
            // Disarms shutdown-on-close and marks the session logged in before the main view
            // opens. Writing "IsExperience" as "0" stops SetDefaultAuth choosing experience mode
            // on later starts.
            mGotoAppShutdown = false;

            GUtility.IsCheckLogin = true;

            m_loginHelper.SetAcctCtlServerPlatInfo(GUtility.LoginName,
                              GUtility.EncodeUserPassword(GUtility.LoginPWD),
                              GUtility.OrgID, GUtility.PID);
            PubDBDAL.SetDictionaryToDB("IsExperience", "0");
            m_loginHelper.ResumeSetting();
            IsReLogined = false;
            GUtility.SendOpMessage("CLOSE_PRODUCTCONFIRM");
            GUtility.SendOpMessage("CLOSE_SELECTLOGINORG");
            ShowMainView();
            GUtility.WriteSerLog(GUtility.DisText(26));
            GUtility.WriteOparetionLog(GUtility.DisText(27) + LoginName);
        }

        /// <summary>
        /// 显示主界面
        /// </summary>
        private void ShowMainView()
        {
            // The main window opens before the login window closes. Success paths have already
            // cleared mGotoAppShutdown, so Closing will not shut the application down if closing
            // the login window runs it.
            GUtility.SendOpMessage("OPENMAIN_NOTCLOSELOGIN");
            GUtility.SendOpMessage("CLOSE_LOGIN");
        }
        /// <summary>
        /// 如何找回密码
        /// </summary>
        private void HowToGetPWD()
        {
            // The request is logged before the connectivity test. Without internet, text 491 is
            // shown, the same text DoAfterCheckLogin uses when the connection drops.
            GUtility.WriteServerMgLog("Server-RetrievePWD");
            if (GUtility.IsConnectInternet())
            {
                GUtility.SendOpMessage("SHOW_RETRIEVEPWD");
            }
            else
            {
                m_loginHelper.ShowLoginOKMessage(GUtility.DisText(491));
            }
        }
        /// <summary>
        /// 用手机注册新的通行证
        /// </summary>
        private void RegisterKCloudPass()
        {
            // Unlike HowToGetPWD, this logs only when connected, then asks for the registration
            // window.
            if (GUtility.IsConnectInternet())
            {
                GUtility.WriteServerMgLog("Server-ToTrial");
                GUtility.SendOpMessage("REGISTER_KCLOUDPASS");
            }
            else
            {
                m_loginHelper.ShowLoginOKMessage(GUtility.DisText(491));
            }
        }
        #endregion
    }
}
