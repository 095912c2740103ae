/*
 * Drives a registration form for a cloud account keyed by a mobile number. Bound properties hold
 * the form input, and the register and send-code commands check that input in their CanExecute
 * delegates before calling DRAVEZACloudPassOPT. SendVerCode starts a one-second DispatcherTimer
 * that counts CountDown down to zero and then asks the view to show the send button again. Both
 * service calls treat result 0 as "number already registered" and result 1 as success; either can
 * end in DoRelogin, which only sends Messenger notifications for the views to act on.
 * IDataErrorInfo is served from the attribute rules on a private metadata class.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can fetch per-property errors through the indexer.
    /// Those errors are separate from the message-box checks that gate RegisterCommand.
    /// </summary>
    public class KCloudRegisterViewModel : ViewModelBase, IDataErrorInfo
    {
        #region 全局变量
        /// <summary>
        /// Set to true as soon as RegisterKCloudByPhone starts, before the user confirms. Closing
        /// writes the cancel log only while this is still false.
        /// </summary>
        bool isRegisterOk = false;

        #region 多语言支持
        #region 新增
        /// <summary>
        /// Limit used by CheckOrgName; the metadata attribute repeats the same value as a literal
        /// 80.
        /// </summary>
        private const int ORGNAME_MAXLEN = 80;

        /// <summary>
        /// Limit used by CheckCloudAdminName; the metadata attribute repeats it as a literal 20.
        /// </summary>
        private const int ADMINNAME_MAXLEN = 20;

        /// <summary>
        /// Together with ADMINPASSWORD_MINLEN this gives an inclusive 6-18 range: 5 characters
        /// fail, 6 and 18 pass, 19 fail.
        /// </summary>
        private const int ADMINPASSWORD_MAXLEN = 18;

        private const int ADMINPASSWORD_MINLEN = 6;
        #endregion
        #endregion

        /// <summary>
        /// Created once in the constructor and reused: started only when a code is sent
        /// successfully, and stopped on a send failure or when CountDown reaches 0.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_VerCodeDispatcherTimer = null;

        /// <summary>
        /// 是否从主界面发起
        /// </summary>
        private string m_IsFromMain = "0";

        /// <summary>
        /// 是否男性
        /// </summary>
        bool m_IsMan = false;

        /// <summary>
        /// 是否女性
        /// </summary>
        private bool m_IsWoman = true;

        /// <summary>
        /// 企业名称
        /// </summary>
        private string m_OrgName = "";

        /// <summary>
        /// 手机号注册用户
        /// </summary>
        private string m_CloudAdminName = string.Empty;

        /// <summary>
        /// 手机号码
        /// </summary>
        private string m_CloudAdminPhone = string.Empty;

        /// <summary>
        /// 管理账号密码
        /// </summary>
        private string m_CloudAdminPassWord = string.Empty;

        /// <summary>
        /// 验证码倒计时
        /// </summary>
        private int m_CountDown = 60;

        /// <summary>
        /// 双重验证码
        /// </summary>
        private string m_CloudAdminVerCode = string.Empty;
        #endregion

        #region 构造函数
        /// <summary>
        /// Commands are bound before the timer exists, which is harmless because no command runs
        /// during construction.
        /// </summary>
        public KCloudRegisterViewModel()
        {
            isRegisterOk = false;
            BingCommand();
            m_VerCodeDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // Days, hours, minutes, seconds, milliseconds: one tick per second.
            m_VerCodeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            m_VerCodeDispatcherTimer.Tick += new EventHandler(VerCodeDispatcherTimer_Tick);
        }

        /// <summary>
        /// 按时减一
        /// </summary>
        private void VerCodeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Goes through the property setter so the view gets a change notification on every
            // tick. Starting from 60, the tick that reaches 0 is the sixtieth, about one minute
            // after Start.
            CountDown = CountDown - 1;
            // Checks for exactly 0. Stopping here and sending SHOW_REGSENDCODE lets the user
            // request a new code.
            if (CountDown == 0)
            {
                m_VerCodeDispatcherTimer.Stop();
                ViewModelHelper.SendOpMessage("SHOW_REGSENDCODE");
            }
        }
        #endregion

        #region 属性

        /// <summary>
        /// 是否从主界面发起
        /// </summary>
        public string IsFromMain
        {
            get
            {
                return m_IsFromMain;
            }
            set
            {
                // Notifications are raised only on a real change. Passing true as the last
                // argument to MvvmLight's RaisePropertyChanged also broadcasts a
                // PropertyChangedMessage through the Messenger.
                if (m_IsFromMain != value)
                {
                    var oldValue = m_IsFromMain;
                    this.m_IsFromMain = value;
                    this.RaisePropertyChanged<string>("IsFromMain", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 是否男性
        /// </summary>
        public bool IsMan
        {
            get
            {
                return m_IsMan;
            }
            set
            {
                // IsMan and IsWoman are stored independently and neither setter clears the other.
                // Registration reads only IsMan.
                if (m_IsMan != value)
                {
                    var oldValue = m_IsMan;
                    this.m_IsMan = value;
                    this.RaisePropertyChanged<bool>("IsMan", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 是否女性
        /// </summary>
        public bool IsWoman
        {
            get
            {
                return m_IsWoman;
            }
            set
            {
                // Defaults to true while IsMan defaults to false, so the form starts on the second
                // option. That maps to Sex "1" at registration.
                if (m_IsWoman != value)
                {
                    var oldValue = m_IsWoman;
                    this.m_IsWoman = value;
                    this.RaisePropertyChanged<bool>("IsWoman", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 企业名称
        /// </summary>
        public string OrgName
        {
            get
            {
                return m_OrgName;
            }
            set
            {
                if (m_OrgName != value)
                {
                    var oldValue = m_OrgName;
                    this.m_OrgName = value;
                    this.RaisePropertyChanged<string>("OrgName", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 手机号注册用户
        /// </summary>
        public string CloudAdminName
        {
            get
            {
                return m_CloudAdminName;
            }
            set
            {
                if (m_CloudAdminName != value)
                {
                    var oldValue = m_CloudAdminName;
                    m_CloudAdminName = value;
                    this.RaisePropertyChanged<string>("CloudAdminName", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string CloudAdminPhone
        {
            get
            {
                return m_CloudAdminPhone;
            }
            set
            {
                if (m_CloudAdminPhone != value)
                {
                    var oldValue = m_CloudAdminPhone;
                    m_CloudAdminPhone = value;
                    this.RaisePropertyChanged<string>("CloudAdminPhone", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 管理账号密码
        /// </summary>
        public string CloudAdminPassWord
        {
            get
            {
                return m_CloudAdminPassWord;
            }
            set
            {
                if (m_CloudAdminPassWord != value)
                {
                    var oldValue = m_CloudAdminPassWord;
                    m_CloudAdminPassWord = value;
                    this.RaisePropertyChanged<string>("CloudAdminPassWord", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 验证码倒计时
        /// </summary>
        public int CountDown
        {
            get
            {
                return m_CountDown;
            }
            set
            {
                if (m_CountDown != value)
                {
                    var oldValue = m_CountDown;
                    this.m_CountDown = value;
                    // Setting the same value again raises nothing, so SendVerCode can reset
                    // CountDown to 60 without an extra notification when it is already 60.
                    this.RaisePropertyChanged<int>("CountDown", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 双重验证码
        /// </summary>
        public string CloudAdminVerCode
        {
            get
            {
                return m_CloudAdminVerCode;
            }
            set
            {
                if (m_CloudAdminVerCode != value)
                {
                    var oldValue = m_CloudAdminVerCode;
                    this.m_CloudAdminVerCode = value;
                    this.RaisePropertyChanged<string>("CloudAdminVerCode", oldValue, value, true);
                }
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// Loaded
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 注册K/Cloud
        /// </summary>
        public RelayCommand RegisterCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public RelayCommand SendVerCodeCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// 关闭窗体
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 密码是否选中
        /// </summary>
        public RelayCommand<RoutedEventArgs> chkShowPWDCommand
        {
            get;
            private set;
        }
        #endregion
        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingCommand()
        {
            // The RegisterCommand and SendVerCodeCommand CanExecute delegates run the full
            // validation, including message boxes. They run whenever the command system re-queries
            // them, not only when the button is pressed.
            LoadedCommand = new RelayCommand(() => Loaded(), () => { return true; });
            RegisterCommand = new RelayCommand(() => RegisterCloud(), () => CanRegister());
            SendVerCodeCommand = new RelayCommand(() => SendVerCode(), () => CanSendVerCode());
            ClosingCommand = new RelayCommand(() => Closing(), () => { return true; });
            chkShowPWDCommand = new RelayCommand<RoutedEventArgs>(arg => ShowPWD(arg), arg => { return true; }); 
        }

        #region 命令操作

        /// <summary>
        /// 关闭事件
        /// </summary>
        private object Closing()
        {

            // Logs a cancel only if no registration was attempted. The view model is then
            // unregistered from the locator whether or not registration ran.
            if (!isRegisterOk) GUtility.WriteServerMgLog("Server-CommitTrial-Cancel");
            ViewModelLocator.UnRegisterModel(ModelType.KCloudRegisterViewModel);
            return null;
        }

        /// <summary>
        /// 双重密码
        /// </summary>
        public object ShowPWD(RoutedEventArgs e)
        {
            // Only a CheckBox as the routed event source is handled; any other source does
            // nothing.
            CheckBox item = e.Source as CheckBox;
            if (item != null)
            {
                // Showing or hiding the password is left to whichever receiver handles the
                // SHOW_REGPWD and HIDE_REGPWD messages.
                if (item.IsChecked.Value)
                    ViewModelHelper.SendOpMessage("SHOW_REGPWD");
                else
                    ViewModelHelper.SendOpMessage("HIDE_REGPWD");
            }
            return null;
        }

        /// <summary>
        /// Loaded
        /// </summary>
        private object Loaded()
        {
            // Bound to LoadedCommand but does no work.
            return null;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        private object SendVerCode()
        {
            string strMes = string.Empty;
            string strLog = string.Empty;
            // The phone is sent as entered; CanSendVerCode has already checked it with
            // IsRightPhone.
            Dictionary<string, string> inPara = new Dictionary<string, string>
            {
                {"Mobile",CloudAdminPhone},
                {"Type","1"},//验证码类型（0-登录、1-注册）
                {"From","1"}//请求的发起方客户端类型
            };
            // Result 0 means the number is already registered, so the user is offered a direct
            // login. Result 1 means the code was sent. Any other value is treated as a failure,
            // and strMes and strLog carry the details.
            switch (DRAVEZACloudPassOPT.SendVerCode(inPara, out strLog, out strMes))
            {
                case 0:
                    if (GUtility.ShowQuestionMessage("手机号已经注册，是否直接登录？") == System.Windows.MessageBoxResult.Yes)
                    {
                        DoRelogin();
                    }
                    break;
                case 1:
                    // Reset before Start, so the first tick shows 59 even if an earlier countdown
                    // had been cut short.
                    CountDown = 60;
                    // Hides the send button while the countdown runs; the tick handler shows it
                    // again at 0.
                    ViewModelHelper.SendOpMessage("HIDE_REGSENDCODE");
                    m_VerCodeDispatcherTimer.Start();
                    GUtility.ShowOKMessage("验证码发送成功，请查看手机短信获取验证码！");
                    break;
                default:
                    // On failure the countdown is reset and the timer stopped, so a countdown left
                    // over from an earlier send cannot hide the button again.
                    CountDown = 60;
                    ViewModelHelper.SendOpMessage("SHOW_REGSENDCODE");
                    m_VerCodeDispatcherTimer.Stop();
                    GUtility.ShowErrorMessage(strMes, strLog);
                    FileOperatorDAL.WriteManageLog(strLog);
                    break;
            }

            return null;
        }

        /// <summary>
        /// 注册K/Cloud
        /// </summary>
        private object RegisterCloud()
        {
            // Registration is by phone only; the wrapper returns null to match the other command
            // handlers.
            RegisterKCloudByPhone();

            return null;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 使用手机号码注册
        /// </summary>
        private void RegisterKCloudByPhone()
        {
            // Set before the confirmation prompt, so answering No still stops Closing from logging
            // a cancel.
            isRegisterOk = true;
            GUtility.WriteServerMgLog("Server-CreateOrg");
            // Answering No returns before any service call, leaving the form open for edits.
            if (GUtility.ShowQuestionMessage("请确认录入的企业名称与企业营业执照的完全一致，确认后将不能再进行修改") == System.Windows.MessageBoxResult.No) return;
            string strMes = string.Empty;
            string strLog = string.Empty;
            // Maps IsMan true to "0" and everything else to "1", so having both boxes false also
            // sends "1".
            string sexType = IsMan ? "0" : "1";
            Dictionary<string, string> inPara = new Dictionary<string, string>
            {
                {"Mobile",CloudAdminPhone},
                {"ProductID",GUtility.KISProductID},
                {"Captcha",CloudAdminVerCode},
                {"CustName",OrgName},
                {"Name",CloudAdminName},
                {"Sex",sexType},
                {"Password",CloudAdminPassWord},
                {"Email",""}
            };
            // Same result codes as SendVerCode: 0 is an already-registered number, 1 is success,
            // and anything else is shown and logged.
            switch (DRAVEZACloudPassOPT.RegisterCloudPass(inPara, out strLog, out strMes))
            {
                case 0:
                    if (GUtility.ShowQuestionMessage("手机号已经注册，是否直接登录？") == System.Windows.MessageBoxResult.Yes)
                    {
                        DoRelogin();
                    }
                    break;
                case 1:
                    // On success the phone number and password become the saved login credentials
                    // in the shared ServiceConfig.
                    GUtility.ServiceConfig.LoginName = CloudAdminPhone;
                    GUtility.ServiceConfig.LoginPWD = CloudAdminPassWord;
                    // Config is written to Server.cfg before DoRelogin sends its close and refresh
                    // messages.
                    GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");

                    DoRelogin();
                    break;
                default:
                    GUtility.ShowErrorMessage(strMes, strLog);
                    FileOperatorDAL.WriteManageLog(strLog);
                    break;
            }
        }



        /// <summary>
        /// 重新登录操作
        /// </summary>
        private void DoRelogin()
        {
            // Compares with the string "1". The default "0" and any other value take the shorter
            // branch, which leaves the main window open.
            if (IsFromMain == "1")
            {
                //打开登录界面
                ViewModelHelper.SendOpMessage("OPEN_RELOGIN");
                // Refresh is sent before the close messages, in both branches.
                ViewModelHelper.SendOpMessage("RELOGIN_REFRESH");
                ViewModelHelper.SendOpMessage("CLOSE_REGISTER");
                // Closes the main window only when registration was opened from it.
                ViewModelHelper.SendOpMessage("CLOSE_MAIN"); //关闭当前界面
            }
            else
            {
                ViewModelHelper.SendOpMessage("RELOGIN_REFRESH");
                ViewModelHelper.SendOpMessage("CLOSE_REGISTER");
            }
        }

        /// <summary>
        /// 是否可以发送验证码
        /// </summary>
        private bool CanSendVerCode()
        {
            // Checked first, so an offline machine shows only the network message, never the phone
            // message.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接星河云服务器异常，请检查您的网络！");
                return false;
            }

            // Unlike CheckCloudAdminPhone, a whitespace-only number is not rejected separately
            // here; it goes straight to IsRightPhone.
            if (string.IsNullOrEmpty(CloudAdminPhone) || !GUtility.IsRightPhone(CloudAdminPhone))
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否可以注册
        /// </summary>
        private bool CanRegister()
        {
            // The checks run in a fixed order: connection, name, organisation name, phone,
            // password, code. The first failure stops the chain, so at most one message box
            // appears per evaluation.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接星河云服务器异常，请检查您的网络！");
                return false;
            }

            if (!CheckCloudAdminName())
            {
                return false;
            }

            if (!CheckOrgName())
            {
                return false;
            }

            // CheckCloudAdminPhone shows nothing itself, so the message is shown here.
            if (!CheckCloudAdminPhone())
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }

            if (!CheckAdminPassWord())
            {
                return false;
            }

            if (!CheckVerCode())
            {
                return false;
            }

            return true;
        }

        private bool CheckOrgName()
        {
            // Whitespace-only input such as "   " is treated as empty.
            if (string.IsNullOrEmpty(OrgName) || OrgName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的企业名称！");
                return false;
            }

            // The characters GUtility.IsContainSpCH rejects are defined there; the message lists
            // the ones shown to the user.
            if (GUtility.IsContainSpCH(OrgName))
            {
                GUtility.ShowOKMessage("企业名称不允许包含特殊字符\r:*?'\"<>|/\\{}");
                return false;
            }

            // Measured on the untrimmed string, so surrounding spaces count: 79 letters plus two
            // spaces (81) is rejected.
            if (OrgName.Length > ORGNAME_MAXLEN)
            {
                GUtility.ShowOKMessage($"企业名称不能超过{ORGNAME_MAXLEN}个字符");
                return false;
            }
            return true;
        }

        private bool CheckCloudAdminName()
        {
            if (string.IsNullOrEmpty(CloudAdminName) || CloudAdminName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的称呼！");
                return false;
            }

            if (GUtility.IsContainSpCH(CloudAdminName))
            {
                GUtility.ShowOKMessage("称呼不允许包含特殊字符\r:*?'\"<>|/\\{}");
                return false;
            }
            // Same untrimmed rule: 21 characters including spaces fail.
            if (CloudAdminName.Length > ADMINNAME_MAXLEN)
            {
                GUtility.ShowOKMessage($"称呼长度不能超过{ADMINNAME_MAXLEN}个字符");
                return false;
            }
            return true;
        }

        private bool CheckCloudAdminPhone()
        {
            // Empty, whitespace-only and IsRightPhone failures all return false without a message.
            if (string.IsNullOrEmpty(CloudAdminPhone) || CloudAdminPhone.Trim().Length == 0 || !GUtility.IsRightPhone(CloudAdminPhone))
                return false;
            return true;
        }

        private bool CheckAdminPassWord()
        {
            if (string.IsNullOrEmpty(CloudAdminPassWord) || CloudAdminPassWord.Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的密码！");
                return false;
            }

            // Per its message, IsPWDSpace rejects leading or trailing spaces. It runs before the
            // length checks, so " abc" fails on spaces first.
            if (GUtility.IsPWDSpace(CloudAdminPassWord))
            {
                GUtility.ShowOKMessage("密码的开头和结尾不允许有空格！");
                return false;
            }

            if (GUtility.IsContainCN(CloudAdminPassWord))
            {
                GUtility.ShowOKMessage("密码中不允许包含中文！");
                return false;
            }

            // Spaces inside the password count toward the length: "ab cd1" is 6 characters and
            // passes.
            if (CloudAdminPassWord.Length < ADMINPASSWORD_MINLEN)
            {
                GUtility.ShowOKMessage($"密码长度为{ADMINPASSWORD_MINLEN}-{ADMINPASSWORD_MAXLEN}个字符");
                return false;
            }

            if (CloudAdminPassWord.Length > ADMINPASSWORD_MAXLEN)
            {
                GUtility.ShowOKMessage($"密码长度为{ADMINPASSWORD_MINLEN}-{ADMINPASSWORD_MAXLEN}个字符");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The verification code must be exactly six digits to pass: "12345" and "12a456" fail,
        /// "123456" passes.
        /// </summary>
        private bool CheckVerCode()
        {
            //验证验证码
            if (!Regex.IsMatch(CloudAdminVerCode, @"^\d{6}$"))
            {
                GUtility.ShowOKMessage("请输入正确的验证码！");
                return false;
            }

            if (string.IsNullOrEmpty(CloudAdminVerCode) || CloudAdminVerCode.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入验证码！");
                return false;
            }
            return true;
        }

        #endregion

        #region 验证

        /// <summary>
        /// No object-level error is reported; only per-property errors come through the indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns whatever ValidateProperty yields for that property name, checked against the
        /// attributes on KCloudRegisterViewModelMetadata.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this.ValidateProperty<KCloudRegisterViewModelMetadata>(columnName);
            }
        }

        /// <summary>
        /// Carries only the validation attributes for binding errors. Its limits (80, 20, 6-18)
        /// copy the constants used by the message-box checks, so a limit changed in one place must
        /// also be changed in the other.
        /// </summary>
        private class KCloudRegisterViewModelMetadata
        {
            [StringLength(80, ErrorMessage = "企业名称长度不能超过80个字符")]
            [Required(ErrorMessage = "请输入您的企业名称")]
            public string OrgName
            {
                get;
                set;
            }

            [StringLength(20, ErrorMessage = "称呼长度不能超过20个字符")]
            [Required(ErrorMessage = "请输入您的称呼")]
            public string CloudAdminName
            {
                get;
                set;
            }

            [Required(ErrorMessage = "请输入密码")]
            [StringLength(18, ErrorMessage = "密码长度为6-18个字符", MinimumLength = 6)]
            public string CloudAdminPassWord
            {
                get;
                set;
            }

            [Required(ErrorMessage = "请输入手机号")]
            [PhoneValidation()]
            public string CloudAdminPhone
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A null or non-string value is invalid. Any string is judged by GUtility.IsRightPhone,
        /// the same test used by the command checks.
        /// </summary>
        private class PhoneValidation : ValidationAttribute
        {
            public override bool IsValid(object value)
            {
                string input = value as string;
                return (input != null && GUtility.IsRightPhone(input));
            }
            public override string FormatErrorMessage(string name)
            {
                // The property name is ignored, so the message is the same wherever the attribute
                // is used.
                return "请输入正确的手机号！";
            }
        }

        /// <summary>
        /// Holds a single member, RegPhone = 0.
        /// </summary>
        private enum RegisterType
        {
            RegPhone = 0
        }
        #endregion
    }

}
