/*
 * Registers a new cloud account and organization by mobile phone, confirmed with an SMS
 * verification code. SendVerCodeCommand validates the phone and requests a code. On success it
 * hides the send control and starts a one-second DispatcherTimer that counts CountDown down from
 * 60 before showing the control again. RegisterCommand validates every field in CanRegister and
 * then submits the registration synchronously. Success saves the phone and password to the service
 * configuration file and starts a relogin, through messages that depend on IsFromMain. Closing
 * stops the timer, logs a cancel event if no registration was attempted, and unregisters the view
 * model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class KCloudRegisterViewModel : ParentViewModel
    {
        /// <summary>
        /// 组织名称最大长度
        /// </summary>
        const int ORGNAME_MAXLEN = 80;

        /// <summary>
        /// 管理员名称最大长度
        /// </summary>
        const int ADMINNAME_MAXLEN = 20;

        /// <summary>
        /// 管理员密码最大长度
        /// </summary>
        const int ADMINPASSWORD_MAXLEN = 18;

        /// <summary>
        /// 管理员密码最小长度
        /// </summary>
        const int ADMINPASSWORD_MINLEN = 6;

        /// <summary>
        /// The timer is created with a one-second interval but left stopped until a code is sent
        /// successfully.
        /// </summary>
        public KCloudRegisterViewModel()
        {
            isRegisterOk = false;
            BingCommand();

            // One instance per view model; the Tick handler keeps a reference to this object until
            // the timer is stopped.
            m_VerCodeDispatcherTimer = new DispatcherTimer();
            m_VerCodeDispatcherTimer.Interval = new System.TimeSpan(0, 0, 0, 1, 0);
            m_VerCodeDispatcherTimer.Tick += VerCodeDispatcherTimer_Tick;

            OrgNameBackTip = GUtility.DisText(587);
            OrgNameLblTip = GUtility.DisText(586);
        }

        #region 控制发送验证码计时
        /// <summary>
        /// Started only by a successful SendVerCode; stopped when the count reaches zero, when a
        /// send fails, or on Closing.
        /// </summary>
        private DispatcherTimer m_VerCodeDispatcherTimer;

        /// <summary>
        /// Runs on the dispatcher thread once per second; from 60 the count reaches 0 on the
        /// sixtieth tick, about a minute after sending, and the send control is shown again.
        /// </summary>
        void VerCodeDispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            this.CountDown--;
            if (this.CountDown == 0)//发送验证码计时结束
            {
                this.m_VerCodeDispatcherTimer.Stop();
                GUtility.SendOpMessage("SHOW_REGSENDCODE");
            }
        }
        #endregion

        #region 属性
        private string m_OrgNameLblTip;
        public string OrgNameLblTip
        {
            get { return m_OrgNameLblTip; }
            set
            {
                if (m_OrgNameLblTip == value)
                    return;
                var oldValue = m_OrgNameLblTip;
                m_OrgNameLblTip = value;
                RaisePropertyChanged<string>("OrgNameLblTip", oldValue, value, true);
            }
        }
        private string m_OrgNameBackTip;
        public string OrgNameBackTip
        {
            get { return m_OrgNameBackTip; }
            set
            {
                if (m_OrgNameBackTip == value)
                    return;
                var oldValue = m_OrgNameBackTip;
                m_OrgNameBackTip = value;
                RaisePropertyChanged<string>("OrgNameBackTip", oldValue, value, true);
            }
        }

        /// <summary>
        /// Becomes true as soon as RegisterKCloudByPhone starts, before the confirmation and before
        /// any result, and is read only by Closing to decide whether to log a cancel.
        /// </summary>
        bool isRegisterOk;
        /// <summary>
        /// A value of "1" means DoRelogin also opens the relogin view and closes the main window;
        /// any other value closes only this view.
        /// </summary>
        private string m_IsFromMain = "0";
        public string IsFromMain
        {
            get { return m_IsFromMain; }
            set
            {
                if (m_IsFromMain == value)
                    return;
                var oldValue = m_IsFromMain;
                m_IsFromMain = value;
                RaisePropertyChanged<string>("IsFromMain", oldValue, value, true);
            }
        }

        /// <summary>
        /// The Sex request field is derived from IsMan alone: true sends "0", false sends "1".
        /// </summary>
        private bool m_IsMan = false;
        public bool IsMan
        {
            get { return m_IsMan; }
            set
            {
                if (m_IsMan == value)
                    return;
                var oldValue = m_IsMan;
                m_IsMan = value;
                RaisePropertyChanged<bool>("IsMan", oldValue, value, true);
            }
        }

        /// <summary>
        /// Starts true while IsMan starts false, matching the "1" that is sent by default.
        /// </summary>
        private bool m_IsWoman = true;
        public bool IsWoman
        {
            get { return m_IsWoman; }
            set
            {
                if (m_IsWoman == value)
                    return;
                var oldValue = m_IsWoman;
                m_IsWoman = value;
                RaisePropertyChanged<bool>("IsWoman", oldValue, value, true);
            }
        }

        private string m_OrgName = "";
        public string OrgName
        {
            get { return m_OrgName; }
            set
            {
                if (m_OrgName == value)
                    return;
                var oldValue = m_OrgName;
                m_OrgName = value;
                RaisePropertyChanged<string>("OrgName", oldValue, value, true);
            }
        }

        private string m_CloudAdminName=string.Empty;
        public string CloudAdminName
        {
            get { return m_CloudAdminName; }
            set
            {
                if (m_CloudAdminName == value)
                    return;
                var oldValue = m_CloudAdminName;
                m_CloudAdminName = value;
                RaisePropertyChanged<string>("CloudAdminName", oldValue, value, true);
            }
        }

        private string m_CloudAdminPhone=string.Empty;
        public string CloudAdminPhone
        {
            get { return m_CloudAdminPhone; }
            set
            {
                if (m_CloudAdminPhone == value)
                    return;
                var oldValue = m_CloudAdminPhone;
                m_CloudAdminPhone = value;
                RaisePropertyChanged<string>("CloudAdminPhone", oldValue, value, true);
            }
        }

        private string m_CloudAdminPassWord = string.Empty;
        public string CloudAdminPassWord
        {
            get { return m_CloudAdminPassWord; }
            set
            {
                if (m_CloudAdminPassWord == value)
                    return;
                var oldValue = m_CloudAdminPassWord;
                m_CloudAdminPassWord = value;
                RaisePropertyChanged<string>("CloudAdminPassWord", oldValue, value, true);
            }
        }

        /// <summary>
        /// Seconds left before another code may be requested; reset to 60 on every send result
        /// except 0.
        /// </summary>
        private int m_CountDown = 60;
        public int CountDown
        {
            get { return m_CountDown; }
            set
            {
                if (m_CountDown == value)
                    return;
                var oldValue = m_CountDown;
                m_CountDown = value;
                RaisePropertyChanged<int>("CountDown", oldValue, value, true);
            }
        }

        /// <summary>
        /// Must be exactly six digits to pass CheckVerCode.
        /// </summary>
        private string m_CloudAdminVerCode = string.Empty;
        public string CloudAdminVerCode
        {
            get { return m_CloudAdminVerCode; }
            set
            {
                if (m_CloudAdminVerCode == value)
                    return;
                var oldValue = m_CloudAdminVerCode;
                m_CloudAdminVerCode = value;
                RaisePropertyChanged<string>("CloudAdminVerCode", oldValue, value, true);
            }
        }

        /// <summary>
        /// Starts true; CanRegister refuses registration when it is false.
        /// </summary>
        private bool m_AgreeClause = true;
        public bool AgreeClause
        {
            get { return m_AgreeClause; }
            set
            {
                if (m_AgreeClause == value)
                    return;
                var oldValue = m_AgreeClause;
                m_AgreeClause = value;
                RaisePropertyChanged<bool>("AgreeClause", oldValue, value, true);
            }
        }

        #endregion

        #region 命令

        public RelayCommand RegisterCommand
        {
            get;
            private set;
        }

        public RelayCommand SendVerCodeCommand
        {
            get;
            private set;
        }

        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenKDClauseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the checkbox's routed event args so ShowPWD can read its checked state.
        /// </summary>
        public RelayCommand<RoutedEventArgs> chkShowPWDCommand
        {
            get;
            private set;
        }
        #endregion

        private void BingCommand()
        {
            RegisterCommand = new RelayCommand(() => RegisterCloud(), () => CanRegister());
            SendVerCodeCommand = new RelayCommand(() => SendVerCode(), () => CanSendVerCode());
            OpenKDClauseCommand = new RelayCommand(() => OpenKDClause(), () => CanOpenKDClause());
            // Closing has no can-execute predicate, so it always runs.
            ClosingCommand = new RelayCommand(() => Closing());
            chkShowPWDCommand = new RelayCommand<RoutedEventArgs>((arg) => ShowPWD(arg));
        }

        #region 注册完成后，处理一些事情
        /// <summary>
        /// Opening the terms page is blocked only when offline.
        /// </summary>
        private bool CanOpenKDClause()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }

            return true;
        }

        private void OpenKDClause()
        {
            try
            {
                // The address is built from the configured HttpPrefix plus a fixed path; a failure
                // to open it is logged but not shown.
                GUtility.OpenURL(string.Format("{0}cms.vendor-portal.example/terms-of-service/", Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.HttpPrefix));
            }
            catch (System.Exception err)
            {
                GUtility.WriteSerLog(GUtility.DisText(214) + err.Message);
            }

        }

        private void Closing()
        {
            // No registration was attempted during this view model's life, so the close is logged
            // as a cancel.
            if (!isRegisterOk)
            {
                GUtility.WriteServerMgLog(@"Server-CommitTrial-Cancel");
            }
            if (this.m_VerCodeDispatcherTimer != null)
            {
                // Stopping the timer here keeps Tick from firing after the view model is
                // unregistered.
                this.m_VerCodeDispatcherTimer.Stop();
                this.m_VerCodeDispatcherTimer.IsEnabled = false;
            }
            BeforeClosing();
            // Removes the type's registration and instance from the default SimpleIoc container.
            SimpleIoc.Default.Unregister<KCloudRegisterViewModel>();
        }

        public void ShowPWD(RoutedEventArgs e)
        {
            // Any source other than a checkbox is ignored; showing or hiding the password is left
            // to whatever handles the messages.
            CheckBox isChecked = e.Source as CheckBox;

            if (null != isChecked)
            {
                if (isChecked.IsChecked.Value)
                {
                    GUtility.SendOpMessage("SHOW_REGPWD");
                }
                else
                    GUtility.SendOpMessage("HIDE_REGPWD");
            }
        }
        #endregion

        #region 发送验证码

        private void SendVerCode()
        {
            string errInfo = string.Empty;
            string isLogin = string.Empty;

            // Only the phone number varies; Type and From are sent as fixed values.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                {"Mobile",this.CloudAdminPhone},
                {"Type","1"},
                {"From","1"}
            };
            // The result selects the branch: 1 means sent, 0 means a login problem the user may
            // answer with a relogin, and -1 or any other value means failure.
            int result = DRAVEZACloudPassOPT.SendVerCode(dic, out isLogin, out errInfo);

            switch (result)
            {
                case -1://取API失败
                    // This branch and default are identical: reset the count, show the send
                    // control, stop the timer, then show and log the error.
                    CountDown = 60;
                    GUtility.SendOpMessage("SHOW_REGSENDCODE");
                    this.m_VerCodeDispatcherTimer.Stop();
                    GUtility.ShowErrorMessage(errInfo, isLogin);
                    GUtility.WriteSerLog(isLogin);
                    break;
                case 1://验证码发送成功
                    {
                        // Resetting to 60 before starting means a successful resend always
                        // restarts the full minute.
                        CountDown = 60;
                        GUtility.SendOpMessage("HIDE_REGSENDCODE");
                        this.m_VerCodeDispatcherTimer.Start();
                        GUtility.ShowSuccessMessage(GUtility.DisText(216));
                        break;
                    }
                // The countdown and timer are left untouched here.
                case 0:
                    {
                        if (GUtility.ShowQuestionMessage(GUtility.DisText(215), false) == MessageBoxResult.Yes)//登录出错，重新登录
                        {
                            DoRelogin();
                        }
                        break;
                    }
                default:
                    {
                        CountDown = 60;
                        GUtility.SendOpMessage("SHOW_REGSENDCODE");
                        this.m_VerCodeDispatcherTimer.Stop();
                        GUtility.ShowErrorMessage(errInfo, isLogin);
                        GUtility.WriteSerLog(isLogin);
                        break;
                    }

            }
        }
        #endregion

        #region 获取或检查数据
       
        private void RegisterCloud()
        {
            RegisterKCloudByPhone();
        }


        /// <summary>
        /// Runs synchronously inside the command, so the confirmation and the blocking request both
        /// happen on the calling thread.
        /// </summary>
        private void RegisterKCloudByPhone()
        {
            // Set before the confirmation, so even declining counts as an attempt when Closing
            // checks it.
            isRegisterOk = true;
            GUtility.WriteServerMgLog("Server-CreateOrg");//创建组织埋点
            if (GUtility.ShowQuestionMessage(GUtility.DisText(190), false) == MessageBoxResult.No)
                return;

            string errInfo = string.Empty;
            string isLogin = string.Empty;
            // For example, IsMan false gives "1".
            string strSex = IsMan ? "0" : "1";//0:男1：女
            // Email is always sent empty.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                { "Mobile",this.CloudAdminPhone},
                { "ProductID",GUtility.KISProductID},
                { "Captcha",this.CloudAdminVerCode},
                { "CustName",this.OrgName},
                { "Name",this.CloudAdminName},
                { "Sex",strSex},
                { "Password",this.CloudAdminPassWord},
                { "Email","" }
            };
            int result = DRAVEZACloudPassOPT.RegisterCloudPass(dic, out isLogin, out errInfo);
            // default is listed first but is taken only for values other than 1 and 0, such as -1.
            switch (result)
            {
                default:
                    {
                        GUtility.ShowErrorMessage(errInfo, isLogin);
                        GUtility.WriteSerLog(isLogin);
                        break;
                    }
                case 1:
                    {
                        // The new phone and password become the saved login and are written to
                        // Server.cfg before the relogin is triggered.
                        GUtility.ServiceConfig.LoginName = CloudAdminPhone;
                        GUtility.ServiceConfig.LoginPWD = CloudAdminPassWord;
                        GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");
                        DoRelogin();

                        break;
                    }
                case 0:
                    {
                        // The saved configuration is left unchanged, and a relogin happens only if
                        // the user answers Yes.
                        if (GUtility.ShowQuestionMessage(GUtility.DisText(218), false) == MessageBoxResult.Yes)
                        {
                            DoRelogin();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 登录重试
        /// </summary>
        private void DoRelogin()
        {
            // From the main window this also opens the relogin view and closes the main window;
            // otherwise it only requests a refresh and closes this view.
            if (IsFromMain == "1")
            {
                GUtility.SendOpMessage("OPEN_RELOGIN");
                GUtility.SendOpMessage("RELOGIN_REFRESH");
                GUtility.SendOpMessage("CLOSE_REGISTER");
                GUtility.SendOpMessage("CLOSE_MAIN");
            }
            else
            {
                GUtility.SendOpMessage("RELOGIN_REFRESH");
                GUtility.SendOpMessage("CLOSE_REGISTER");
            }

        }
        #endregion

        #region Can函数

        /// <summary>
        /// Sending is blocked when offline or when the phone is empty or rejected by IsRightPhone,
        /// each case with its own message.
        /// </summary>
        private bool CanSendVerCode()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }
            if (string.IsNullOrEmpty(this.CloudAdminPhone) || !GUtility.IsRightPhone(this.CloudAdminPhone))
            {
                GUtility.ShowOKMessage(GUtility.DisText(108));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks stop at the first failure in this order: connectivity, admin name, organization
        /// name, phone, password, verification code, agreement; each failure shows one message.
        /// </summary>
        private bool CanRegister()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }
            if (!CheckCloudAdminName())
                return false;
            if (!CheckOrgName())
                return false;
            if (!CheckCloudAdminPhone())
            {
                // CheckCloudAdminPhone shows no message of its own, so the message is shown here.
                GUtility.ShowOKMessage(GUtility.DisText(108));
                return false;
            }
            if (!CheckAdminPassWord())
                return false;
            if (!CheckVerCode())
                return false;
            if (!m_AgreeClause)
            {
                GUtility.ShowOKMessage(GUtility.DisText(219));
                return false;
            }
            return true;
        }

        private bool CheckOrgName()
        {
            if (string.IsNullOrEmpty(this.OrgName) || this.OrgName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(192));
                return false;
            }
            // Unlike CreateUserOrgViewModel, forbidden characters are checked before length, so an
            // over-long name containing them reports the characters.
            if (GUtility.IsContainSpCH(OrgName))
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(191),"\r\n") + ":*?'\"<>|/\\{}");
                return false;
            }
            if (this.OrgName.Length > ORGNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(193), ORGNAME_MAXLEN));
                return false;
            }
            return true;
        }

        private bool CheckCloudAdminName()
        {
            if (string.IsNullOrEmpty(this.CloudAdminName) || this.CloudAdminName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(220));
                return false;
            }
            if (GUtility.IsContainSpCH(CloudAdminName))
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(221), "\r\n") + ":*?'\"<>|/\\{}");
                return false;
            }
            // Untrimmed length: 20 characters pass, 21 fail.
            if (this.CloudAdminName.Length > ADMINNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(222), ADMINNAME_MAXLEN));
                return false;
            }
            return true;
        }

        private bool CheckCloudAdminPhone()
        {
            // A whitespace-only number fails before IsRightPhone is consulted.
            if (string.IsNullOrEmpty(this.CloudAdminPhone) || this.CloudAdminPhone.Trim().Length == 0 || !GUtility.IsRightPhone(this.CloudAdminPhone))
                return false;
            return true;
        }

        private bool CheckAdminPassWord()
        {
            if (string.IsNullOrEmpty(this.CloudAdminPassWord) || this.CloudAdminPassWord.Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(223));
                return false;
            }
            // A password with spaces, or one matching IsContainCN, is rejected before its length
            // is checked.
            if (GUtility.IsPWDSpace(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage(GUtility.DisText(224));
                return false;
            }
            if (GUtility.IsContainCN(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage(GUtility.DisText(225));
                return false;
            }
            // Both bounds share one message formatted with 6 and 18, so a 5-character and a
            // 19-character password get the same text.
            if (this.CloudAdminPassWord.Length < 6)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(226), ADMINPASSWORD_MINLEN, ADMINPASSWORD_MAXLEN));
                return false;
            }
            if (this.CloudAdminPassWord.Length > ADMINPASSWORD_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(226), ADMINPASSWORD_MINLEN, ADMINPASSWORD_MAXLEN));
                return false;
            }
            return true;
        }

        private bool CheckVerCode()
        {
            // Requires exactly six digits: "123456" passes, while "12345" and "1234567" fail.
            if (!Regex.IsMatch(this.CloudAdminVerCode, @"^\d{6}$"))
            {
                GUtility.ShowOKMessage(GUtility.DisText(227));
                return false;
            }
            if (string.IsNullOrEmpty(this.CloudAdminVerCode) || this.CloudAdminVerCode.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(228));
                return false;
            }
            return true;
        }

        #endregion
    }
}
