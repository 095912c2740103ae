/*
 * Drives a three-step wizard that moves the administrator onto a new mobile number in the cloud
 * account service. Step "1" checks the phone number and asks the service whether that mobile
 * already has an account, which sets m_isPhoneExist; step "2" needs a six-digit verification code,
 * plus a user name only when the number is new; step "3" checks the password and saves. The step
 * string m_cuStep, m_isPhoneExist and the pre-edit user info from a UserDetailInfoNotification are
 * shared across the commands. The view learns of step changes and button visibility only through
 * the named operation messages sent here. A one-second timer counts down CountDown after a code is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 改管理员密码
    /// </summary>
    public class UserDetailViewModel : ParentViewModel
    {
        /// <summary>
        /// 用户名长度
        /// </summary>
        private const int USERNAME_MAXLEN = 20;
        /// <summary>
        /// 电话号码长度
        /// </summary>
        private const int PHONE_LEN = 11;
        /// <summary>
        /// 密码长度
        /// </summary>
        private const int PASSWORD_MAXLEN = 18;
        /// <summary>
        /// 密码长度
        /// </summary>
        private const int PASSWORD_MINLEN = 6;

        /// <summary>
        /// 修改前管理员信息
        /// </summary>
        private UserManInfo m_beforeEditUserInfo;

        /// <summary>
        /// 获取验证码倒计时
        /// </summary>
        private DispatcherTimer m_VerCodeDispatcherTimer;

        /// <summary>
        /// 当前管理员手机号是否有注册云帐号
        /// </summary>
        private bool m_isPhoneExist;

        /// <summary>
        /// Sets up commands, the notification that supplies the current admin info, and the
        /// countdown timer; the timer is created stopped and only SendVerCode starts it.
        /// </summary>
        public UserDetailViewModel()
        {
            this.BingCommand();
            Messenger.Default.Register<UserDetailInfoNotification>(this, (msg) =>
            {
                // The pre-edit admin info is needed by SendVerCode and CheckNewPhoneWithOld to
                // reject the unchanged number.
                UserDetailInitia(msg);
            });

            m_VerCodeDispatcherTimer = new DispatcherTimer();
            // One-second interval, so CountDown's starting value of 60 gives a 60-second wait
            // before a new code can be requested.
            m_VerCodeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            m_VerCodeDispatcherTimer.Tick += new EventHandler(VerCodeDispatcherTimer_Tick);
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public RelayCommand SendVerCodeCommand { get; private set; }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 上一步
        /// </summary>
        public RelayCommand UpdateAdminPreCommand { get; private set; }

        /// <summary>
        /// 下一步
        /// </summary>
        public RelayCommand UpdateAdminNextCommand { get; private set; }

        /// <summary>
        /// 保存操作
        /// </summary>
        public RelayCommand UpdateAdminSaveCommand { get; private set; }

        public RelayCommand<RoutedEventArgs> chkShowPWDCommand { get; private set; }

        /// <summary>
        /// 以下部分是私有的实现方法
        /// </summary>
        private void BingCommand()
        {
            //保存操作
            this.UpdateAdminSaveCommand = new RelayCommand(
                 () =>
                 {
                     // SaveUser's bool result is discarded here; outcomes are shown through
                     // messages only.
                     this.SaveUser();
                 },
                 () => { return this.CanSaveUser(); });

            //发送验证码
            this.SendVerCodeCommand = new RelayCommand(
                 () =>
                 {
                     this.SendVerCode();
                 },
                 () => { return this.CanSendVerCode(); });

            //上一步
            this.UpdateAdminPreCommand = new RelayCommand(
                 () =>
                 {
                     this.UpdateAdminPreStep();
                 },
                 () => { return this.CanUpdateAdminPreStep(); });

            //下一步
            this.UpdateAdminNextCommand = new RelayCommand(
                 () =>
                 {
                     this.UpdateAdminNextStep();
                 },
                 () => { return this.CanUpdateAdminNextStep(); });

            //窗口关闭
            this.ClosingCommand = new RelayCommand(
                 () =>
                 {
                     this.Closing();
                 });

            //查看密码
            chkShowPWDCommand = new RelayCommand<RoutedEventArgs>((arg) =>
            {
                // The checkbox state decides whether the view shows or hides the password, via the
                // SHOW_UDPWD and HIDE_UDPWD messages.
                this.ShowPWD(arg);
            });
        }

        /// <summary>
        /// 步骤
        /// </summary>
        private string m_cuStep = "1";

        /// <summary>
        /// 上一步
        /// </summary>
        public void UpdateAdminPreStep()
        {
            // The view is told the step being left before m_cuStep is lowered, so it receives "2"
            // when going back from step 2 to step 1.
            GUtility.SendOpMessage<string>(m_cuStep, "USERDETAILD_PRE");

            switch (m_cuStep)
            {
                // Step "1" is the first step, so going back leaves it unchanged.
                case "1":
                    break;
                case "2":
                    m_cuStep = "1";
                    break;
                case "3":
                    m_cuStep = "2";
                    break;
                default:
                    break;
            }
        }

        public void ShowPWD(RoutedEventArgs e)
        {
            var obj = e.Source as CheckBox;
            if (obj != null)
            {
                // IsChecked is a nullable bool; Value is read directly here.
                if (obj.IsChecked.Value)
                {
                    GUtility.SendOpMessage("SHOW_UDPWD");
                }
                else
                {
                    GUtility.SendOpMessage("HIDE_UDPWD");
                }
            }
        }

        public bool CanUpdateAdminPreStep()
        {
            return true;
        }

        /// <summary>
        /// 下一步
        /// </summary>
        public void UpdateAdminNextStep()
        {
            // Each step runs only after CanUpdateAdminNextStep has validated it; step "3" has no
            // next step and does nothing here.
            switch (m_cuStep)
            {
                case "1":
                    string msg = string.Empty;
                    string errorHint = string.Empty;

                    // A fresh token is fetched for the check; an empty token means the request
                    // failed and msg carries the reason.
                    string token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out msg, out errorHint);
                    if (string.IsNullOrEmpty(token))
                    {
                        GUtility.WriteSerLog(GUtility.DisText(450) + msg);
                        GUtility.ShowErrorMessage(GUtility.DisText(450), msg);
                        return;
                    }
                    // The service returns "-1" when the token has expired, which gets a different
                    // prompt than a failure.
                    if (token == "-1")// Token超時
                    {
                        GUtility.ShowOKMessage(GUtility.DisText(244));
                        return;
                    }

                    Dictionary<string, string> dicParams = new Dictionary<string, string>();
                    dicParams.Add("Uid", GUtility.LoginUID);
                    dicParams.Add("Token", token);
                    dicParams.Add("Mobile", UserPhone);
                    dicParams.Add("ProductID", GUtility.KISProductID);
                    int postResult = DRAVEZACloudPassOPT.CheckOrgMobile(dicParams, out msg, out errorHint);

                    // The service answers 1 when the mobile is not yet registered and 0 when it
                    // is; any other code is treated as an error and the wizard stays on step "1".
                    if (postResult == 1)
                        m_isPhoneExist = false;
                    else if (postResult == 0)
                        m_isPhoneExist = true;
                    else
                    {
                        GUtility.WriteSerLog(GUtility.DisText(450) + msg);
                        GUtility.ShowErrorMessage(errorHint, msg);
                        return;
                    }
                    // The NEXT message is sent with step "1", then UPDATE or NEW tells the view
                    // which step-2 layout to show, so the user name field is only needed for a new
                    // number.
                    GUtility.SendOpMessage<string>(m_cuStep, "USERDETAILD_NEXT");
                    if (m_isPhoneExist)
                        GUtility.SendOpMessage<string>(m_cuStep, "USERDETAILD_UPDATE");
                    else
                        GUtility.SendOpMessage<string>(m_cuStep, "USERDETAILD_NEW");
                    // m_cuStep is changed only after the service check succeeded, so a failed
                    // check leaves the user on step "1" to retry.
                    m_cuStep = "2";
                    break;
                case "2":
                    // Step "2" has already been validated by the predicate, so it just moves to
                    // step "3".
                    GUtility.SendOpMessage<string>(m_cuStep, "USERDETAILD_NEXT");
                    m_cuStep = "3";
                    break;
                default:
                    break;
            }
        }

        private bool CanUpdateAdminNextStep()
        {
            // Every step needs the internet, so an offline machine disables Next and shows a
            // message.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }

            //第一步检查手机号码
            if (m_cuStep == "1" && !CheckUserPhone())
                return false;

            //第二步检查用户名称和验证码
            if (m_cuStep == "2")
            {
                // A user name is required only when the mobile is new (m_isPhoneExist false),
                // because only then is a new cloud account registered.
                if (!m_isPhoneExist && !CheckUserName())
                    return false;

                if (!CheckVerCode())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 管理员ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 通行证
        /// </summary>
        public string KDPassport
        {
            get { return m_kdPassport; }
            set
            {
                if (m_kdPassport == value) { return; }

                string oldValue = m_kdPassport;
                m_kdPassport = value;
                RaisePropertyChanged("KDPassport", oldValue, value, true);
            }
        }
        private string m_kdPassport = string.Empty;
        /// <summary>
        /// 是否男性
        /// </summary>
        public bool IsMan
        {
            get { return m_IsMan; }
            set
            {
                if (m_IsMan == value) { return; }

                bool oldValue = m_IsMan;
                m_IsMan = value;
                RaisePropertyChanged("IsMan", oldValue, value, true);
            }
        }
        private bool m_IsMan = false;
        public bool IsWoman
        {
            get { return m_IsWoman; }
            set
            {
                if (m_IsWoman == value) { return; }

                bool oldValue = m_IsWoman;
                m_IsWoman = value;
                RaisePropertyChanged("IsWoman", oldValue, value, true);
            }
        }
        /// <summary>
        /// The two sex flags start as woman selected; only IsMan is read when saving, so the Sex
        /// value is "1" unless IsMan is set.
        /// </summary>
        private bool m_IsWoman = true;
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName == value) { return; }

                string oldValue = m_UserName;
                m_UserName = value;
                RaisePropertyChanged("UserName", oldValue, value, true);
            }
        }
        private string m_UserName = string.Empty;

        /// <summary>
        /// 手机号码
        /// </summary>
        public string UserPhone
        {
            get { return m_UserPhone; }
            set
            {
                if (m_UserPhone == value) { return; }

                string oldValue = m_UserPhone;
                m_UserPhone = value;
                RaisePropertyChanged("UserPhone", oldValue, value, true);
            }
        }
        private string m_UserPhone = string.Empty;

        /// <summary>
        /// 正式管理员验证码
        /// </summary>
        public string CloudAdminVerCode
        {
            get { return m_CloudAdminVerCode; }
            set
            {
                if (m_CloudAdminVerCode == value) { return; }

                string oldValue = m_CloudAdminVerCode;
                m_CloudAdminVerCode = value;
                RaisePropertyChanged("CloudAdminVerCode", oldValue, value, true);
            }
        }
        private string m_CloudAdminVerCode = string.Empty;

        /// <summary>
        /// 获取短信倒计时
        /// </summary>
        public int CountDown
        {
            get { return m_CountDown; }
            set
            {
                if (m_CountDown == value) { return; }

                int oldValue = m_CountDown;
                m_CountDown = value;
                RaisePropertyChanged("CountDown", oldValue, value, true);
            }
        }
        /// <summary>
        /// Starts at 60 and is reset to 60 on every send attempt before the timer restarts.
        /// </summary>
        private int m_CountDown = 60;

        /// <summary>
        /// 云管理员密码
        /// </summary>
        public string Password
        {
            get { return m_UserPassWord; }
            set
            {
                if (m_UserPassWord == value) { return; }

                string oldValue = m_UserPassWord;
                m_UserPassWord = value;
                RaisePropertyChanged("Password", oldValue, value, true);
            }
        }
        private string m_UserPassWord = string.Empty;

        private void UserDetailInitia(UserDetailInfoNotification userNoti)
        {
            // Only the reference is kept; phone checks compare against its EmailOrPhone.
            this.m_beforeEditUserInfo = userNoti.UserDetailInfo;
        }

        void VerCodeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Counts down once a second, for example 60 to 0 in 60 ticks; at zero the timer stops
            // and the view is told to show the send-code button again.
            CountDown--;
            if (CountDown == 0)
            {
                m_VerCodeDispatcherTimer.Stop();
                GUtility.SendOpMessage("SHOW_UDSENDCODE");
            }
        }

        /// <summary>
        /// 保存管理员资料
        /// </summary>
        private bool SaveUser()
        {
            try
            {
                if (!GUtility.IsConnectInternet())
                {
                    GUtility.ShowErrorMessage(GUtility.DisText(491));
                    // When offline this path returns true even though nothing was saved; callers
                    // only see the error message.
                    return true;
                }

                string msg = string.Empty;
                string errorHint = string.Empty;

                string token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out msg, out errorHint);
                if (string.IsNullOrEmpty(token))
                {
                    GUtility.WriteSerLog(GUtility.DisText(450) + msg);
                    GUtility.ShowErrorMessage(GUtility.DisText(450), msg);
                    return false;
                }
                // "-1" again means the token expired, shown with its own prompt.
                if (token == "-1")// Token超時
                {
                    GUtility.ShowOKMessage(GUtility.DisText(151));
                    return false;
                }

                // Type "2" binds an existing mobile account and "1" registers a new one, following
                // m_isPhoneExist from step 1; Sex sends "0" for man and "1" otherwise.
                Dictionary<string, string> dicParams = new Dictionary<string, string> {
                    {"Mobile", UserPhone},
                    {"Password",  Password},
                    {"Captcha", CloudAdminVerCode},
                    {"Type", m_isPhoneExist ? "2" : "1"},//1手机账号注册 2账号绑定
                    {"Name", UserName},
                    {"Sex",  IsMan ? "0" : "1"}, //0男 1女
                    {"Uid", GUtility.LoginUID},
                    {"Token", token},
                    {"Tid", GUtility.OrgID}
                };

                // The save succeeds only if the service accepts the code, password and account
                // data in one call; msg and errorHint describe a failure.
                bool isResult = DRAVEZACloudPassOPT.ModifyAdmin(dicParams, out msg, out errorHint);

                if (isResult)
                {
                    //删除坏的User
                    GUtility.BizExtend.DeleteUser(string.Empty, out msg);

                    //操作日志
                    GUtility.WriteOparetionLog(GUtility.DisText(453) + UserPhone);
                    // Success is logged with the new phone number before the stored login is
                    // changed.
                    GUtility.ShowSuccessMessage(GUtility.DisText(454));

                    //保存cfg
                    GUtility.ServiceConfig.LoginName = UserPhone;
                    // The new phone and password become the stored login, written to Server.cfg so
                    // the next login uses them.
                    GUtility.ServiceConfig.LoginPWD = Password;
                    GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");

                    // Order matters for the view: relogin opens first, then this window and the
                    // main window close.
                    GUtility.SendOpMessage("OPEN_RELOGIN");

                    GUtility.SendOpMessage("CLOSE_USERDETAILD");

                    GUtility.SendOpMessage("CLOSE_MAIN");
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(455) + msg);
                    GUtility.ShowErrorMessage(errorHint, msg);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(455) + ex.Message);
                GUtility.ShowErrorMessage(GUtility.DisText(455), ex.Message);
                return false;
            }
        }

        private bool CanSaveUser()
        {
            // Saving is possible only on step "3"; earlier steps never reach the password check.
            if (m_cuStep != "3")
                return false;

            //检查密码
            if (!this.CheckUserPassWord())
                return false;
            return true;
        }

        /// <summary>
        /// 验证用户名称
        /// </summary>
        private bool CheckUserName()
        {
            // Null, empty and all-whitespace names are all rejected.
            if (string.IsNullOrEmpty(UserName) || UserName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(220));
                return false;
            }

            if (GUtility.IsContainSpCH(UserName))
            {
                // The message lists the characters that IsContainSpCH rejects.
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(221),Environment.NewLine) + @":*?'""<>|/\{}");
                return false;
            }

            // Length counts characters, so 21 or more characters are rejected with the 20 limit in
            // the message.
            if (UserName.Length > USERNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(222), USERNAME_MAXLEN));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <returns></returns>
        private bool CanSendVerCode()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }
            // Only the format is checked here; the exact 11-digit length check is in
            // CheckUserPhoneCommon, used on step "1".
            if (string.IsNullOrEmpty(UserPhone) || !GUtility.IsRightPhone(UserPhone))
            {
                GUtility.ShowOKMessage(GUtility.DisText(100));
                return false;
            }

            return true;
        }
        private void SendVerCode()
        {
            // A code is never requested for the number the admin already uses.
            if (m_beforeEditUserInfo.EmailOrPhone == UserPhone)
            {
                GUtility.ShowOKMessage(GUtility.DisText(451));
                return;
            }

            string msg = string.Empty;
            string errorHint = string.Empty;
            int sendResult = 0;

            Dictionary<string, string> dicParams = new Dictionary<string, string>();
            dicParams.Add("Mobile", UserPhone);
            // From "1" marks the request as coming from the mobile side; Type "2" (login) is used
            // for an existing account and "1" (register) for a new one.
            dicParams.Add("From", "1"); //Mobile=手机号码&From=（1移动端，0PC端）&Type=（1注册，2 登录，3 找回密码,4手机改密码）
            if (m_isPhoneExist)
            {
                dicParams.Add("Type", "2");
                sendResult = DRAVEZACloudPassOPT.SendVerCode(dicParams, out msg, out errorHint);
            }
            else
            {
                dicParams.Add("Type", "1");
                sendResult = DRAVEZACloudPassOPT.SendVerCode(dicParams, out msg, out errorHint);
            }

            // On success the send button is hidden and the 60-second countdown starts; on failure
            // the button stays visible and the timer is stopped so the user can retry at once.
            if (sendResult == 1)
            {
                CountDown = 60;
                GUtility.SendOpMessage("HIDE_UDSENDCODE");
                m_VerCodeDispatcherTimer.Start();
                GUtility.ShowSuccessMessage(GUtility.DisText(216));
            }
            else
            {
                CountDown = 60;
                GUtility.SendOpMessage("SHOW_UDSENDCODE");
                m_VerCodeDispatcherTimer.Stop();
                GUtility.ShowErrorMessage(errorHint,msg);
                GUtility.WriteSerLog(GUtility.DisText(452) + msg);
            }
        }

        /// <summary>
        /// 检查用户手机
        /// </summary>
        /// <returns></returns>
        private bool CheckUserPhone()
        {
            //手机号码为空
            if (string.IsNullOrEmpty(UserPhone) || UserPhone.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(99));
                return false;
            }

            // Checks run in order: empty, then format, then same as the current number, and the
            // first failure decides which message is shown.
            if (!CheckUserPhoneCommon(UserPhone))
            {
                GUtility.ShowOKMessage(GUtility.DisText(100));
                return false;
            }

            if (!CheckNewPhoneWithOld(UserPhone))
            {
                GUtility.ShowOKMessage(GUtility.DisText(451));
                return false;
            }

            return true;
        }
        private bool CheckNewPhoneWithOld(string phoneStr)
        {
            // Equal to the stored EmailOrPhone means the number did not change, which the wizard
            // does not allow.
            if (m_beforeEditUserInfo.EmailOrPhone == phoneStr)
            {
                return false;
            }
            return true;
        }
        private bool CheckUserPhoneCommon(string phoneStr)
        {
            //检查手机长度
            if (phoneStr.Length != PHONE_LEN)
                return false;

            //检查手机格式
            if (!GUtility.IsRightPhone(phoneStr))
                return false;

            return true;
        }

        private bool CheckVerCode()
        {
            // Exactly six digits, for example "123456", passes; "12345" or "12a456" fail with
            // message 227.
            Regex re = new Regex(@"^\d{6}$");
            if (!re.IsMatch(CloudAdminVerCode))
            {
                GUtility.ShowOKMessage(GUtility.DisText(227));
                return false;
            }

            if (string.IsNullOrEmpty(CloudAdminVerCode) || CloudAdminVerCode.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(228));
                return false;
            }

            return true;
        }

        private bool CheckUserPassWord()
        {
            if (string.IsNullOrEmpty(Password) || Password.Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(223));
                return false;
            }

            // Passwords containing spaces are rejected first, then passwords with Chinese
            // characters.
            if (GUtility.IsPWDSpace(Password))
            {
                GUtility.ShowOKMessage(GUtility.DisText(224));
                return false;
            }

            if (GUtility.IsContainCN(Password))
            {
                GUtility.ShowOKMessage(GUtility.DisText(225));
                return false;
            }

            // The length must be between 6 and 18 characters inclusive; for example 5 or 19
            // characters fail, and the message shows both limits.
            if (Password.Length > PASSWORD_MAXLEN || Password.Length < PASSWORD_MINLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(226),PASSWORD_MINLEN,PASSWORD_MAXLEN));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void Closing()
        {
            // The timer is stopped first so no further ticks reach this model after the window is
            // gone.
            if (this.m_VerCodeDispatcherTimer != null)
            {
                m_VerCodeDispatcherTimer.Stop();
                m_VerCodeDispatcherTimer.IsEnabled = false;
            }
            this.BeforeClosing();
            // The notification registration and the container registration are both removed, so a
            // reopened window gets a fresh instance with step "1".
            Messenger.Default.Unregister<UserDetailInfoNotification>(this);
            SimpleIoc.Default.Unregister<UserDetailViewModel>();
        }
    }
}
