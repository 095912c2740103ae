/*
 * Drives a three-step wizard that replaces the organisation's administrator with a new,
 * phone-verified user. The step is held in m_cuStep ("1" to "3"); the next and previous commands
 * move it and send USERDETAILD_* messages so the view can switch pages, and each command's
 * CanExecute validates that step's fields. In step 1 a cloud check of the phone sets
 * m_isPhoneExist, which then selects the code type, whether a name is required and the save type.
 * Sending a code starts a 60-second countdown, and saving in step 3 calls ModifyAdmin, stores the
 * new credentials and asks for a re-login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// The IDataErrorInfo indexer validates bound properties against the attributes on
    /// UserDetailViewModelMetadata, while the wizard commands use the separate Check* methods,
    /// which show their own messages.
    /// </summary>
    public class UserDetailViewModel : ViewModelBase, IDataErrorInfo
    {
        ////字段验证的类
        private class UserDetailViewModelMetadata
        {
            /// <summary>
            /// Holds only validation attributes for UserName, Password and UserPhone; the indexer
            /// passes this class as the type argument to ValidateProperty.
            /// </summary>
            [Required(ErrorMessage = "请输入姓名")]
            [StringLength(USERNAME_MAXLEN, ErrorMessage = "姓名长度不能超过20个字符")]
            public string UserName { get; set; }

            [Required(ErrorMessage = "请输入密码")]
            [StringLength(PASSWORD_MAXLEN, MinimumLength = PASSWORD_MINLEN, ErrorMessage = "密码长度为6-18个字符", ErrorMessageResourceName = "", ErrorMessageResourceType = null)]
            ////员工密码
            public string Password { get; set; }

            [Required(ErrorMessage = "请输入手机号")]
            [UserPhoneAttr]
            ////员工手机
            public string UserPhone { get; set; }
        }

        private class UserPhoneAttr : ValidationAttribute
        {
            public override bool IsValid(object value)
            {
                // Accepts only a non-null string that GUtility.IsRightPhone approves, so null or
                // non-string values fail. The error text is fixed and ignores the field name.
                string Phone = value as string;
                if (Phone != null && GUtility.IsRightPhone(Phone))
                {
                    return true;
                }
                return false;
            }
            public override string FormatErrorMessage(string name)
            {
                return "请输入正确的手机号！";
            }
        }

        # region 字段、属性
        /// <summary>
        /// The previous administrator's details, set only by UserDetailInitia from the messenger.
        /// The phone checks in CheckNewPhoneWithOld and SendVerCode read its EmailOrPhone, so the
        /// notification must arrive before either runs.
        /// </summary>
        private UserManInfo m_beforeEditUserInfo = null;
        private DispatcherTimer m_VerCodeDispatcherTimer = null;
        /// <summary>
        /// Current wizard step as a string: "1" checks the phone, "2" checks the name and code, "3"
        /// checks the password before saving. Only UpdateAdminPreStep and UpdateAdminNextStep
        /// change it.
        /// </summary>
        private string m_cuStep = "1";
        /// <summary>
        /// Set in step 1 from CheckOrgMobile: true when it returns 0 and false when it returns 1.
        /// It picks Type "2" or "1" for the code request and the save, and it skips the name check
        /// when true.
        /// </summary>
        private bool m_isPhoneExist = false;

        /// <summary>
        /// These limits are shared by the metadata attributes and the Check* methods. The attribute
        /// messages state 20 and 6-18 as literal text, so those messages do not follow changes to
        /// these values.
        /// </summary>
        private const int USERNAME_MAXLEN = 20;
        private const int PHONE_LEN = 11;
        private const int PASSWORD_MAXLEN = 18;
        private const int PASSWORD_MINLEN = 6;

        private string m_kdPassport = string.Empty;
        public string KDPassport
        {
            get { return this.m_kdPassport; }
            set
            {
                if (this.m_kdPassport != value)
                {
                    string origin_kdPassport = this.m_kdPassport;
                    this.m_kdPassport = value;
                    base.RaisePropertyChanged("KDPassport", origin_kdPassport, value, true);
                }
            }
        }

        /// <summary>
        /// Defaults to false while IsWoman defaults to true. Only IsMan is read when saving: Sex
        /// becomes "0" when it is true and "1" otherwise.
        /// </summary>
        private bool m_IsMan = false;

        public bool IsMan
        {
            get { return this.m_IsMan; }
            set
            {
                if (this.m_IsMan != value)
                {
                    bool origin_IsMan = this.m_IsMan;
                    this.m_IsMan = value;
                    base.RaisePropertyChanged("IsMan", origin_IsMan, value, true);
                }
            }
        }


        private bool m_IsWoman = true;

        public bool IsWoman
        {
            get { return this.m_IsWoman; }
            set
            {
                if (this.m_IsWoman != value)
                {
                    bool origin_IsWoman = this.m_IsWoman;
                    this.m_IsWoman = value;
                    base.RaisePropertyChanged("IsWoman", origin_IsWoman, value, true);
                }
            }
        }

        private string m_UserName = string.Empty;

        public string UserName
        {
            get { return this.m_UserName; }
            set
            {
                if (this.m_UserName != value)
                {
                    string origin_UserName = this.m_UserName;
                    this.m_UserName = value;
                    base.RaisePropertyChanged("UserName", origin_UserName, value, true);
                }
            }
        }

        private string m_UserPhone = string.Empty;

        public string UserPhone
        {
            get { return this.m_UserPhone; }
            set
            {
                if (this.m_UserPhone != value)
                {
                    string origin_UserPhone = this.m_UserPhone;
                    this.m_UserPhone = value;
                    base.RaisePropertyChanged("UserPhone", origin_UserPhone, value, true);
                }
            }
        }

        private string m_CloudAdminVerCode = string.Empty;

        public string CloudAdminVerCode
        {
            get { return this.m_CloudAdminVerCode; }
            set
            {
                if (this.m_CloudAdminVerCode != value)
                {
                    string origin_UserVerCode = this.m_CloudAdminVerCode;
                    this.m_CloudAdminVerCode = value;
                    base.RaisePropertyChanged("CloudAdminVerCode", origin_UserVerCode, value, true);
                }
            }
        }

        /// <summary>
        /// Seconds left before another code may be requested. Every send attempt resets it to 60,
        /// and each timer tick lowers it by one.
        /// </summary>
        private int m_CountDown = 60;

        public int CountDown
        {
            get { return this.m_CountDown; }
            set
            {
                if (this.m_CountDown != value)
                {
                    int origin_CountDown = this.m_CountDown;
                    this.m_CountDown = value;
                    base.RaisePropertyChanged("CountDown", origin_CountDown, value, true);
                }
            }
        }

        private string m_UserPassWord = string.Empty;

        public string Password
        {
            get { return this.m_UserPassWord; }
            set
            {
                if (this.m_UserPassWord != value)
                {
                    string origin_UserPassWord = this.m_UserPassWord;
                    this.m_UserPassWord = value;
                    base.RaisePropertyChanged("Password", origin_UserPassWord, value, true);
                }
            }
        }
        #endregion

        #region 构造


        public UserDetailViewModel()
            : base()
        {
            this.BingCommand();

            // This registration ties the instance to the messenger until Closing unregisters it;
            // the notification supplies the previous administrator's info.
            Messenger.Default.Register<UserDetailInfoNotification>(this, (msg) => this.UserDetailInitia(msg));

            m_VerCodeDispatcherTimer = new DispatcherTimer();
            // TimeSpan(0,0,0,1,0) is one second, so a full countdown from 60 takes about a minute.
            // Only a successful send starts the timer.
            m_VerCodeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            m_VerCodeDispatcherTimer.Tick += new EventHandler(VerCodeDispatcherTimer_Tick);
        }
        #endregion


        #region  命令

        private RelayCommand m_UserDetailLoadedCommand;

        /// <summary>
        /// 梆定Window事件命令
        /// </summary>
        public RelayCommand UserDetailLoadedCommand
        {
            get { return this.m_UserDetailLoadedCommand; }
            private set { this.m_UserDetailLoadedCommand = value; }
        }


        private RelayCommand m_SendVerCodeCommand;

        public RelayCommand SendVerCodeCommand
        {
            get { return this.m_SendVerCodeCommand; }
            private set { this.m_SendVerCodeCommand = value; }
        }

        private RelayCommand m_ClosingCommand;

        public RelayCommand ClosingCommand
        {
            get { return this.m_ClosingCommand; }
            private set { this.m_ClosingCommand = value; }
        }

        private RelayCommand m_UpdateAdminPreCommand;

        public RelayCommand UpdateAdminPreCommand
        {
            get { return this.m_UpdateAdminPreCommand; }
            private set { this.m_UpdateAdminPreCommand = value; }
        }

        private RelayCommand m_UpdateAdminNextCommand;

        public RelayCommand UpdateAdminNextCommand
        {
            get { return this.m_UpdateAdminNextCommand; }
            private set { this.m_UpdateAdminNextCommand = value; }
        }

        private RelayCommand m_UpdateAdminSaveCommand;

        public RelayCommand UpdateAdminSaveCommand
        {
            get { return this.m_UpdateAdminSaveCommand; }
            private set { this.m_UpdateAdminSaveCommand = value; }
        }

        private RelayCommand<RoutedEventArgs> m_chkShowPWDCommand;

        public RelayCommand<RoutedEventArgs> chkShowPWDCommand
        {
            get { return this.m_chkShowPWDCommand; }
            private set { this.m_chkShowPWDCommand = value; }
        }

        /// <summary>
        /// 梆定命令
        /// </summary>
        void BingCommand()
        {
            this.UserDetailLoadedCommand = new RelayCommand(() => this.Loaded());
            // Each CanExecute runs the validation for the current step and shows a message when it
            // fails, so a button stays disabled until its fields pass.
            this.UpdateAdminSaveCommand = new RelayCommand(() => this.SaveUser(), () => this.CanSaveUser());
            this.SendVerCodeCommand = new RelayCommand(() => this.SendVerCode(), () => this.CanSendVerCode());
            this.UpdateAdminPreCommand = new RelayCommand(() => this.UpdateAdminPreStep(), () => this.CanUpdateAdminPreStep());
            this.UpdateAdminNextCommand = new RelayCommand(() => this.UpdateAdminNextStep(), () => this.CanUpdateAdminNextStep());
            this.ClosingCommand = new RelayCommand(() => this.Closing());
            this.chkShowPWDCommand = new RelayCommand<RoutedEventArgs>(arg => this.ShowPWD(arg));
        }


        public object UpdateAdminPreStep()
        {
            // The message carries the step being left, before it is decremented. Step "1" stays
            // "1" because the switch has no case for it.
            ViewModelHelper.SendOpMessage(m_cuStep, "USERDETAILD_PRE");
            switch (m_cuStep)
            {
                case "3":
                    {
                        m_cuStep = "2";
                        break;
                    }
                case "2":
                    {
                        m_cuStep = "1";
                        break;
                    }
            }
            return null;
        }


        public object ShowPWD(RoutedEventArgs e)
        {
            // The view shows or hides the password on these messages. IsChecked.Value is read
            // directly, so the checkbox must not be in its null (indeterminate) state.
            CheckBox cb = e.Source as CheckBox;
            if (cb != null)
            {
                if (cb.IsChecked.Value)
                {
                    ViewModelHelper.SendOpMessage("SHOW_UDPWD");
                }
                else
                {
                    ViewModelHelper.SendOpMessage("HIDE_UDPWD");
                }
            }
            return null;
        }

        public bool CanUpdateAdminPreStep()
        {
            return true;
        }

        public object UpdateAdminNextStep()
        {
            switch (m_cuStep)
            {
                case "1":
                    {
                        string errDesc = string.Empty;
                        string logFileFullPath = string.Empty;
                        // A fresh token is fetched on each call. An empty result means the request
                        // failed and "-1" means the logged-in user's info has changed; both return
                        // before the step advances.
                        string tokenRet = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errDesc, out logFileFullPath);
                        if (string.IsNullOrEmpty(tokenRet))
                        {
                            FileOperatorDAL.WriteManageLog("更换管理员失败，获取企业Token失败：" + errDesc);
                            GUtility.ShowErrorMessage("更换管理员失败：云服务器繁忙，请稍候再试！", errDesc);
                            return false;
                        }
                        if (tokenRet == "-1")
                        {
                            GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！");
                            return false;
                        }
                        // The phone is checked with the current login UID, the token and the
                        // product ID. A result of 1 or 0 sets m_isPhoneExist; any other value is
                        // logged and shown, and the step stays at "1".
                        int checkMobile = DRAVEZACloudPassOPT.CheckOrgMobile(new Dictionary<string, string>()
                                                                        { 
                                                                            {"Uid",GUtility.LoginUID},
                                                                            {"Token",tokenRet},
                                                                            {"Mobile",UserPhone},
                                                                            {"ProductID",GUtility.DRAVEZAProductID}
                                                                        }, out errDesc, out logFileFullPath);
                        if (checkMobile == 1)
                        {
                            m_isPhoneExist = false;
                        }
                        else if (checkMobile == 0)
                        {
                            m_isPhoneExist = true;
                        }
                        else
                        {
                            FileOperatorDAL.WriteManageLog("更换管理员失败，获取企业Token失败：" + errDesc);
                            GUtility.ShowErrorMessage(logFileFullPath, errDesc);
                            return null;
                        }
                        // NEXT is sent with the old step "1", then UPDATE or NEW, so the view can
                        // show the page for the m_isPhoneExist case. Only after both messages does
                        // the step become "2".
                        ViewModelHelper.SendOpMessage(m_cuStep, "USERDETAILD_NEXT");//告诉界面已切换，是否需要刷新界面
                        if (m_isPhoneExist)
                        {
                            ViewModelHelper.SendOpMessage(m_cuStep, "USERDETAILD_UPDATE");
                        }
                        else
                        {
                            ViewModelHelper.SendOpMessage(m_cuStep, "USERDETAILD_NEW");
                        }
                        m_cuStep = "2";
                        break;
                    }
                case "2":
                    {
                        // Step 2 only advances, because its name and code checks already ran in
                        // CanUpdateAdminNextStep.
                        ViewModelHelper.SendOpMessage(m_cuStep, "USERDETAILD_NEXT");//告诉界面已切换，是否需要刷新界面
                        m_cuStep = "3";
                        break;
                    }
            }
            return null;
        }

        private bool CanUpdateAdminNextStep()
        {
            // Network access is required at every step. Beyond that, step 1 checks the phone, step
            // 2 checks the name only when m_isPhoneExist is false and always checks the six-digit
            // code, and step 3 adds nothing here.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接云服务器异常，请检查您的网络！");
                return false;
            }
            if (m_cuStep == "1")
            {
                if (!CheckUserPhone())
                {
                    return false;
                }
            }
            if (m_cuStep == "2")
            {
                if (!m_isPhoneExist)
                {
                    if (!CheckUserName())
                    {
                        return false;
                    }
                }
                if (!CheckVerCode())
                {
                    return false;
                }
            }
            return true;
        }

        private void UserDetailInitia(UserDetailInfoNotification userNoti)
        {
            // Only stores the notification's details; nothing else is refreshed.
            m_beforeEditUserInfo = userNoti.UserDetailInfo;
        }

        void VerCodeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Runs once per second. At 0 the timer stops and the view is told to show the
            // send-code button again. Example: after a send sets 60, the sixtieth tick reaches 0.
            CountDown -= 1;
            if (CountDown == 0)
            {
                m_VerCodeDispatcherTimer.Stop();
                ViewModelHelper.SendOpMessage("SHOW_UDSENDCODE");
            }
        }

        private bool CanSendVerCode()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接云服务器异常，请检查您的网络！");
                return false;
            }
            // Checks only connectivity and phone format; the comparison with the old phone happens
            // inside SendVerCode.
            if (string.IsNullOrEmpty(UserPhone) || !GUtility.IsRightPhone(UserPhone))
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }
            return true;
        }

        private object SendVerCode()
        {
            // Refuses to send to the previous administrator's number, which requires
            // m_beforeEditUserInfo to have been set.
            if (m_beforeEditUserInfo.EmailOrPhone == UserPhone)
            {
                GUtility.ShowOKMessage("请更换与原管理员手机不一样的号码！");
                return false;
            }
            else
            {
                string logFile = string.Empty;
                string errDesc = string.Empty;
                int sendRet = 0;
                Dictionary<string, string> verPhoneData = new Dictionary<string, string>();
                verPhoneData.Add("Mobile", UserPhone);
                verPhoneData.Add("From", "1");
                // Type follows m_isPhoneExist: "2" when it is true and "1" when false, matching
                // the Type later sent by SaveUser. From is always "1".
                if (m_isPhoneExist)
                {
                    verPhoneData.Add("Type", "2");
                    sendRet = DRAVEZACloudPassOPT.SendVerCode(verPhoneData, out logFile, out errDesc);
                }
                else
                {
                    verPhoneData.Add("Type", "1");
                    sendRet = DRAVEZACloudPassOPT.SendVerCode(verPhoneData, out logFile, out errDesc);
                }
                // Only a result of 1 counts as success: the countdown restarts at 60, the send
                // button hides and the timer starts. Otherwise the countdown is reset, the button
                // is shown and the timer stopped, so the user can retry at once.
                if (sendRet == 1)
                {
                    CountDown = 60;
                    ViewModelHelper.SendOpMessage("HIDE_UDSENDCODE");
                    m_VerCodeDispatcherTimer.Start();
                    GUtility.ShowOKMessage("验证码发送成功，请查看手机短信获取验证码！");
                }
                else
                {
                    CountDown = 60;
                    ViewModelHelper.SendOpMessage("SHOW_UDSENDCODE");
                    m_VerCodeDispatcherTimer.Stop();
                    GUtility.ShowErrorMessage(errDesc, logFile);
                    FileOperatorDAL.WriteManageLog("验证码获取失败：" + logFile);
                }
            }
            return null;
        }

        object Closing()
        {
            // Unregistering from the messenger before removing the locator registration means no
            // further notifications reach this closed view model.
            Messenger.Default.Unregister<UserDetailInfoNotification>(this);
            ViewModelLocator.UnRegisterModel(ModelType.UserDetailViewModel);
            return null;
        }

        public string UserID { get; set; }
        #endregion


        #region  方法
        object Loaded()
        {
            return null;
        }

        /// <summary>
        /// 保存员工信息
        /// </summary>
        private bool SaveUser()
        {
            try
            {
                if (!GUtility.IsConnectInternet())
                {
                    GUtility.ShowErrorMessage("连接云服务器异常，请检查您的网络！");
                    return true;
                }
                string logFile = string.Empty;
                string errDesc = string.Empty;
                // The same token rules apply as in step 1: an empty result or "-1" stops the save
                // before any change request is made.
                string tokenRet = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errDesc, out logFile);
                if (string.IsNullOrEmpty(tokenRet))
                {
                    FileOperatorDAL.WriteManageLog("更换管理员失败，获取企业Token失败：" + errDesc);
                    GUtility.ShowErrorMessage("更换管理员失败：云服务器繁忙，请稍候再试！", errDesc);
                    return false;
                }
                if (tokenRet == "-1")
                {
                    GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录！");
                    return false;
                }

                ////调用更换管理员的方法
                Dictionary<string, string> dicData = new Dictionary<string, string>
                 {
                     { "Mobile", this.UserPhone },
                     { "Password", this.Password },
                     { "Captcha", this.CloudAdminVerCode },
                     { "Type", m_isPhoneExist?"2":"1" },
                     { "Name", this.UserName },
                    { "Sex", IsMan? "0":"1" },
                    { "Uid", GUtility.LoginUID },
                    { "Token", tokenRet },
                    { "Tid", GUtility.OrgID }
                 };

                // The request built above sends Type "2" when m_isPhoneExist is true and "1"
                // otherwise, Sex "0" when IsMan is true and "1" otherwise, and the logged-in
                // organisation's GUtility.OrgID as Tid.
                if (DRAVEZACloudPassOPT.ModifyAdmin(dicData, out logFile, out errDesc))
                {
                    // After a successful change, these steps run in order: DeleteUser is called
                    // with an empty ID, the operation is logged, and the new phone and password
                    // are saved as login credentials in Server.cfg. Then messages open the
                    // re-login window and close this window and the main one.
                    GUtility.PlatBizExtend.DeleteUser("", ref errDesc);

                    GUtility.WriteOparetionLog("更换管理员：更换为" + this.UserPhone);
                    GUtility.ShowOKMessage("您已修改当前系统管理管理员信息，请重新登录！");

                    GUtility.ServiceConfig.LoginName = this.UserPhone;
                    GUtility.ServiceConfig.LoginPWD = this.Password;
                    GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");

                    ViewModelHelper.SendOpMessage("OPEN_RELOGIN");
                    ViewModelHelper.SendOpMessage("CLOSE_USERDETAILD");
                    ViewModelHelper.SendOpMessage("CLOSE_MAIN");
                    return true;
                }
                else
                {
                    FileOperatorDAL.WriteManageLog("更换管理员失败：" + errDesc);
                    GUtility.ShowErrorMessage(logFile, errDesc);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while saving is logged and shown, and the method returns
                // false.
                FileOperatorDAL.WriteManageLog("更换管理员失败：" + ex.Message);
                GUtility.ShowErrorMessage("更换管理员失败！", ex.Message);
                return false;
            }
        }

        bool CanSaveUser()
        {
            // Saving is enabled only on step 3, and only with a password that passes
            // CheckUserPassWord.
            if (m_cuStep != "3")
            {
                return false;
            }
            if (!CheckUserPassWord())
            {
                return false;
            }
            return true;
        }

        bool CheckUserName()
        {
            // Checks run in order: blank or whitespace only, special characters, then length.
            // Example: a 21-character name with no special characters fails only the last check.
            if (string.IsNullOrEmpty(this.UserName) || this.UserName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的称呼！");
                return false;
            }
            else if (GUtility.IsContainSpCH(this.UserName))
            {
                GUtility.ShowOKMessage("您的称呼不允许包含特殊字符\r:*?'\"<>|/\\{}");
                return false;
            }
            else if (this.UserName.Length > USERNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format("称呼长度不能超过{0}个字符", USERNAME_MAXLEN));
                return false;
            }
            return true;
        }

        bool CheckUserPhone()
        {
            if (string.IsNullOrEmpty(this.UserPhone) || this.UserPhone.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入手机号！");
                return false;
            }
            // Format is checked before the comparison with the old administrator, so a malformed
            // number never reaches CheckNewPhoneWithOld.
            if (!CheckUserPhoneCommon(UserPhone))
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }
            if (!CheckNewPhoneWithOld(UserPhone))
            {
                GUtility.ShowOKMessage("请更换与原管理员手机不一样的号码！");
                return false;
            }
            return true;
        }
        bool CheckNewPhoneWithOld(string phoneStr)
        {
            // Exact string equality with the old EmailOrPhone, so a number that differs only by
            // spaces counts as different.
            if (m_beforeEditUserInfo.EmailOrPhone == phoneStr)
            {
                return false;
            }
            return true;
        }
        bool CheckUserPhoneCommon(string phoneStr)
        {
            // Example: a 10-digit number fails here without calling IsRightPhone, while an
            // 11-digit one passes only if IsRightPhone also accepts it.
            if (phoneStr.Length != PHONE_LEN)
            {
                return false;
            }
            if (!GUtility.IsRightPhone(phoneStr))
            {
                return false;
            }
            return true;
        }

        bool CheckVerCode()
        {
            // Requires exactly six digits: "123456" passes, while "12345" and " 123456" fail. An
            // empty code is already rejected here with the "correct code" message.
            if (!Regex.IsMatch(CloudAdminVerCode, @"^\d{6}$"))
            {
                GUtility.ShowOKMessage("请输入正确的验证码！");
                return false;
            }
            if (string.IsNullOrEmpty(this.CloudAdminVerCode) || this.CloudAdminVerCode.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入验证码！");
                return false;
            }
            return true;
        }

        bool CheckUserPassWord()
        {
            // Checks run in order: empty, leading or trailing spaces, Chinese characters, then
            // length. Example: 5 characters fail, 6 and 18 pass, and 19 fail.
            if (string.IsNullOrEmpty(this.Password) || this.Password.Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的密码！");
                return false;
            }
            if (GUtility.IsPWDSpace(this.Password))
            {
                GUtility.ShowOKMessage("密码的开头和结尾不允许有空格！");
                return false;
            }
            if (GUtility.IsContainCN(this.Password))
            {
                GUtility.ShowOKMessage("密码中不允许包含中文！");
                return false;
            }
            if (this.Password.Length > PASSWORD_MAXLEN || this.Password.Length < PASSWORD_MINLEN)
            {
                GUtility.ShowOKMessage(string.Format("密码长度为{0}-{1}个字符", PASSWORD_MINLEN, PASSWORD_MAXLEN));
                return false;
            }
            return true;
        }
        #endregion



        public string Error
        {
            // An empty string reports no object-level error; per-property errors come only from
            // the indexer.
            get { return ""; }
        }

        public string this[string columnName]
        {
            // WPF queries this for bound properties when bindings use IDataErrorInfo. The property
            // name is passed with the metadata type to ValidateProperty, so only UserName,
            // Password and UserPhone have attribute rules.
            get { return this.ValidateProperty<UserDetailViewModelMetadata>(columnName); }
        }
    }
}
