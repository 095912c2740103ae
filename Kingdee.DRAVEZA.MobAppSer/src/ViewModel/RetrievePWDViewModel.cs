/*
 * Drives a three-step password recovery dialog: step 1 takes a phone number, step 2 takes a code
 * sent to that phone, and step 3 takes a new password, which is submitted together with the phone
 * and code. The current step is kept as a string in m_cuStep and moved by the previous and next
 * commands, which broadcast the step being left with RETPWD_PRE or RETPWD_NEXT. After a code is
 * sent, a one-second DispatcherTimer counts down from 60 and sends SHOW_RETPWDSENDCODE when it
 * reaches zero. The CanExecute checks validate input and show message boxes, while IDataErrorInfo
 * gives binding-level errors from attribute metadata. On success the new credentials are saved to
 * the server configuration and CLOSE_RETRIEVE is sent.
 */
#region Namespace

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging; //消息
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.APIManager.BizDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class RetrievePWDViewModel : ViewModelBase, IDataErrorInfo
    {
        private const int ORGNAME_MAXLEN = 80;
        private const int ADMINNAME_MAXLEN = 20;
        /// <summary>
        /// Password length bounds, both inclusive. They feed CheckAdminPassWord, its messages and
        /// the StringLength attribute on the metadata class, so changing them changes all of these.
        /// </summary>
        private const int ADMINPASSWORD_MAXLEN = 18;
        private const int ADMINPASSWORD_MINLEN = 6;
        #region 私有变量

        /// <summary>
        /// Created in the constructor with a one-second interval. It is started only after a
        /// successful send, and stopped when CountDown reaches zero or when a send fails.
        /// </summary>
        private DispatcherTimer m_VerCodeDispatcherTimer = null;

        /// <summary>
        /// The wizard step as a string from "1" to "3". Next moves 1→2→3 and previous moves 3→2→1;
        /// neither command moves below "1" or above "3".
        /// </summary>
        private string m_cuStep = "1";

        //====================找回密码==============================

        private string m_CloudAdminPhoneOrEmail = string.Empty;
        //找回密码时，使用管理员密码
        private string m_CloudAdminPassWord = string.Empty;

        /// <summary>
        /// Seconds left before another code may be requested. It is reset to 60 on every send
        /// attempt and lowered by one on each timer tick.
        /// </summary>
        private int m_CountDown = 60;
        private string m_CloudAdminVerCode = string.Empty;
        #endregion

        #region 构造函数
        /// <summary>
        /// The timer is only configured here, not started; nothing ticks until SendVerCode
        /// succeeds.
        /// </summary>
        public RetrievePWDViewModel()
        {
            BingCommand();
            m_VerCodeDispatcherTimer = new DispatcherTimer();
            m_VerCodeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            m_VerCodeDispatcherTimer.Tick += new EventHandler(VerCodeDispatcherTimer_Tick);
        }
        #endregion

        #region 计时器

        /// <summary>
        /// Example: after a successful send CountDown is 60, so the sixtieth tick lowers it to 0,
        /// stops the timer and sends SHOW_RETPWDSENDCODE.
        /// </summary>
        private void VerCodeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.CountDown = this.CountDown - 1;

            if (this.CountDown == 0)
            {
                m_VerCodeDispatcherTimer.Stop();
                ViewModelHelper.SendOpMessage("SHOW_RETPWDSENDCODE");
            }
        }
        #endregion

        #region 属性

        public string CloudAdminPhoneOrEmail
        {
            get 
            { 
                return m_CloudAdminPhoneOrEmail; 
            }
            set
            {
                if (m_CloudAdminPhoneOrEmail != value)
                {
                    var oldValue = m_CloudAdminPhoneOrEmail;
                    m_CloudAdminPhoneOrEmail = value;
                    // With broadcast set to true, MVVM Light also sends a property-changed message
                    // carrying the old and new values through the messenger, on top of the binding
                    // notification.
                    RaisePropertyChanged("CloudAdminPhoneOrEmail", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Holds the new password entered in step 3. It is submitted as Password and, on success,
        /// saved as the login password.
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
                    RaisePropertyChanged("CloudAdminPassWord", oldValue, value, true);
                }
            }
        }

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
                    m_CountDown = value;
                    RaisePropertyChanged("CountDown", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// The step 2 code. CheckVerCode accepts exactly six digits; RetPWDPreNextStep only
        /// requires that it is not empty.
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
                    m_CloudAdminVerCode = value;
                    RaisePropertyChanged("CloudAdminVerCode", oldValue, value, true);
                }
            }
        }

        #endregion

        #region Command
        //密码找回
        /// <summary>
        /// 密码找回 上一步
        /// </summary>
        public RelayCommand RetPWDPreCommand { get; private set; }
        /// <summary>
        /// 密码找回 下一步
        /// </summary>
        public RelayCommand RetPWDPreNextCommand { get; private set; }
        /// <summary>
        /// 密码找回 提交
        /// </summary>
        public RelayCommand RetPWDSaveCommand { get; private set; }

        /// <summary>
        /// 密码找回 发送验证码
        /// </summary>
        public RelayCommand SendVerCodeCommand { get; private set; }

        public RelayCommand ClosingCommand { get; private set; }
        /// <summary>
        /// Receives the routed event arguments from the check box, so ShowPWD can read the box's
        /// checked state.
        /// </summary>
        public RelayCommand<RoutedEventArgs> chkShowPWDCommand { get; private set; }
        #endregion

        #region 绑定Command
        /// <summary>
        /// Each RelayCommand pairs an action with its CanExecute method. For next, save and send,
        /// those methods also show message boxes, so the messages can appear whenever WPF asks
        /// whether the command may run, not only on click.
        /// </summary>
        private void BingCommand()
        {
            RetPWDPreCommand = new RelayCommand(() => this.RetPWDPreStep(), () => this.CanRetPWDPreStep());
            RetPWDPreNextCommand = new RelayCommand(() => this.RetPWDPreNextStep(), () => this.CanRetPWDPreNextStep());
            RetPWDSaveCommand = new RelayCommand(() => this.RetPWDSaveAction(), () => this.CanSave());
            SendVerCodeCommand = new RelayCommand(() => this.SendVerCode(), () => this.CanSendVerCode());

            ClosingCommand = new RelayCommand(() => this.Closing(), () => true);

            chkShowPWDCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) => this.ShowPWD(arg), (RoutedEventArgs arg) => true);
        }

        /// <summary>
        /// 找回密码 上一步
        /// </summary>
        /// <returns></returns>
        public object RetPWDPreStep()
        {
            // The message carries the step before it changes. On step "1" the message is still
            // sent, but the step stays "1".
            ViewModelHelper.SendOpMessage(m_cuStep, "RETPWD_PRE");
            switch (m_cuStep)
            {
                case "3":
                    m_cuStep = "2";
                    break;
                case "2":
                    m_cuStep = "1";
                    break;
            }
            return null;
        }
        /// <summary>
        /// 找回密码 下一步
        /// </summary>
        /// <returns></returns>
        public object RetPWDPreNextStep()
        {
            // Steps 1 and 2 repeat part of the CanExecute checks before advancing. In step "3" no
            // case matches, so no message is sent and the step stays "3".
            switch (m_cuStep)
            {
                case "1":
                    {
                        
                        if (GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail) == false)
                        {
                            GUtility.ShowOKMessage("请输入正确的手机号！");
                            return null;
                        }
                        ViewModelHelper.SendOpMessage(m_cuStep, "RETPWD_NEXT");
                        m_cuStep = "2";

                        break;
                    }
                case "2":
                    {
                        // Only emptiness is checked here; the six-digit format is enforced by
                        // CheckVerCode on the CanExecute path.
                        if (string.IsNullOrEmpty(this.CloudAdminVerCode))
                        {
                            GUtility.ShowOKMessage("请输入验证码！");
                            return null;
                        }
                        ViewModelHelper.SendOpMessage(m_cuStep, "RETPWD_NEXT");
                        m_cuStep = "3";
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// 找回密码 上一步 条件
        /// </summary>
        /// <returns></returns>
        public bool CanRetPWDPreStep()
        {
            return true;
        }
        /// <summary>
        ///找回密码 下一步 条件
        /// </summary>
        /// <returns></returns>
        private bool CanRetPWDPreNextStep()
        {            
            // The connection check comes first, so with no network the user sees the network
            // message rather than any input error.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接Contoso云服务器异常，请检查您的网络！");
                return false;
            }
            else if (m_cuStep == "1" && IsPhoneOrEmailOk() == false)
            {
                return false;
            }
            else if (m_cuStep == "2" && CheckVerCode() == false)
            {
                return false;
            }
           
            // In step "3" neither input check applies, so the command stays enabled while a
            // connection exists.
            return true;
        }
        /// <summary>
        /// 找回密码 发送验证码 条件
        /// </summary>
        /// <returns></returns>
        private bool CanSendVerCode()
        {

            // A code can be requested only when there is a connection and a non-empty, well-formed
            // phone number.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接Contoso云服务器异常，请检查您的网络！");
                return false;
            }
            else if (string.IsNullOrEmpty(this.CloudAdminPhoneOrEmail) || GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail)==false)
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }

            return true;
        }

        //“显示密码”CheckBox
        public object ShowPWD(RoutedEventArgs e)
        {
            // Only a CheckBox source is handled; for any other source no message is sent and the
            // view is left as it is.
            CheckBox chk = e.Source as CheckBox;
            if (chk != null)
            {
                if (chk.IsChecked.Value)
                    ViewModelHelper.SendOpMessage("SHOW_REPWD");
                else
                    ViewModelHelper.SendOpMessage("HIDE_REPWD");
            }
            return null;
        }

        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.RetrievePWDViewModel);
            return null;
        }

        /// <summary>
        /// 密码找回 提交条件
        /// </summary>
        /// <returns></returns>
        private bool CanSave()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接Contoso云服务器异常，请检查您的网络！");
                return false;
            }
            
            // Only the password is checked before submitting; the phone and code are not validated
            // again at this step.
            return CheckAdminPassWord();  
        }
        /// <summary>
        /// 密码找回 提交
        /// </summary>
        /// <returns></returns>
        private object RetPWDSaveAction()
        {
            RetrievePWD();
            return null;
        }


        /// <summary>
        /// 找回密码 发送验证码
        /// </summary>
        /// <returns></returns>
        private object SendVerCode()
        {
            string strErrCode = string.Empty;
            string strErrMsg = string.Empty;

            // The phone number goes under Mobile; the other two entries are fixed values for this
            // request.
            var parameter = new Dictionary<string, string>() {
                { "Mobile", this.CloudAdminPhoneOrEmail },
                { "Type", "2" },
                { "From", "1"}//找回密码。短信验证码
            };
            // A result of 1 is success. Any other value is handled as failure, using the error
            // code and message returned through the out parameters.
            int Res = DRAVEZACloudPassOPT.SendVerCode(parameter, out strErrCode, out strErrMsg);

            if (Res == 1) //1 success
            {
                // On success the countdown restarts at 60, the send control is hidden, and the
                // timer runs until CountDown reaches zero.
                this.CountDown = 60;
                ViewModelHelper.SendOpMessage("HIDE_RETPWDSENDCODE");
                m_VerCodeDispatcherTimer.Start();
                GUtility.ShowOKMessage("验证码发送成功，请查看手机短信获取验证码！");
                
            }           
            else
            {
                // On failure the send control is shown again at once and the timer is stopped, so
                // the user can retry immediately. The error code is also written to the management
                // log.
                this.CountDown = 60;
                ViewModelHelper.SendOpMessage("SHOW_RETPWDSENDCODE");

                m_VerCodeDispatcherTimer.Stop();
                GUtility.ShowErrorMessage(strErrMsg, strErrCode);
                FileOperatorDAL.WriteManageLog(strErrCode);
            }
            return null;
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        /// <returns></returns>
        private object RetrievePWD()
        {
            //手机找回密码
            RetrievePWDByPhone(this.CloudAdminPhoneOrEmail,
                this.CloudAdminVerCode,
                this.CloudAdminPassWord);     
            return null;
        }

        /// <summary>
        /// Submits phone, code and new password in one call. On success the saved login name and
        /// password are replaced and written to Server.cfg before CLOSE_RETRIEVE, so the next login
        /// uses the new credentials. On failure nothing is saved and only the error is shown and
        /// logged.
        /// </summary>
        private void RetrievePWDByPhone(string phone,string verCode,string passWord)
        {
            string strError = string.Empty;
            string strErrCode = string.Empty;
            var parameter = new Dictionary<string, string>() {
                    { "Mobile", phone},
                    { "Captcha", verCode},
                    { "Password", passWord}
                };
            if (DRAVEZACloudPassOPT.RetrievePassByPhone(parameter, out strErrCode, out strError))
            {
                GUtility.WriteServerMgLog("Server-RetrievePWD-SF");
                GUtility.ServiceConfig.LoginName = this.CloudAdminPhoneOrEmail;
                GUtility.ServiceConfig.LoginPWD = this.CloudAdminPassWord;
                GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");

                GUtility.ShowOKMessage("手机找回密码成功，请重新登录！");
                ViewModelHelper.SendOpMessage("CLOSE_RETRIEVE");
            }
            else
            {
                GUtility.WriteServerMgLog("Server-RetrievePWD-FL");
                GUtility.ShowErrorMessage(strError, strErrCode);
                FileOperatorDAL.WriteManageLog(strErrCode);
            }
        }

        #endregion

        #region 数据校验
        /// <summary>
        /// 是手机号/邮箱
        /// </summary>
        /// <returns></returns>
        private bool IsPhoneOrEmailOk()
        {
            // Empty or whitespace-only input gets the "enter phone number" message. Any other
            // input that fails IsRightPhone gets the "enter a correct phone number" message.
            if (CheckCloudAdminPhoneNull() == false)
            {
                GUtility.ShowOKMessage("请输入手机号！");
                return false;
            }
            if (GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail) == false)
            {
                GUtility.ShowOKMessage("请输入正确的手机号！");
                return false;
            }
            
            return true;
        }

        private bool CheckCloudAdminPhoneNull()
        {
            // True only when the text has at least one non-whitespace character; for example, "
            // " gives false, and null is caught by IsNullOrEmpty before Trim runs.
            return !(string.IsNullOrEmpty(this.CloudAdminPhoneOrEmail) || this.CloudAdminPhoneOrEmail.Trim().Length == 0);
        }

        #region 重置密码

        /// <summary>
        /// The checks run in order and stop at the first failure, each with its own message: empty,
        /// the GUtility space check, the Chinese-character check, then length. Example: "abc12"
        /// passes the first three checks and fails the minimum of 6 with the 6-18 range message.
        /// </summary>
        private bool CheckAdminPassWord()
        {
            if (string.IsNullOrEmpty(this.CloudAdminPassWord) || this.CloudAdminPassWord.Length == 0)
            {
                GUtility.ShowOKMessage("请输入用户密码！");
                return false;
            }
            if (GUtility.IsPWDSpace(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage("密码的开头和结尾不允许有空格！");
                return false;
            }
            if (GUtility.IsContainCN(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage("密码中不允许包含中文！");
                return false;
            }
            if (this.CloudAdminPassWord.Length < ADMINPASSWORD_MINLEN)
            {
                GUtility.ShowOKMessage(string.Format("密码长度为{0}-{1}个字符", ADMINPASSWORD_MINLEN, ADMINPASSWORD_MAXLEN));
                return false;
            }
            if (this.CloudAdminPassWord.Length > ADMINPASSWORD_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format("密码长度为{0}-{1}个字符", ADMINPASSWORD_MINLEN, ADMINPASSWORD_MAXLEN));
                return false;
            }
            return true;
        }

        private bool CheckVerCode()
        {
            // The pattern accepts exactly six digits, so "12345" and "1234567" both fail.
            if (Regex.IsMatch(this.CloudAdminVerCode, @"^\d{6}$") == false)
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
        #endregion
        #endregion


        /// <summary>
        /// The object-level error is always empty; errors are reported per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Binding calls this indexer with each property name. The name is passed to
        /// ValidateProperty together with RetrievePWDViewModelMetadata, whose attributes describe
        /// CloudAdminPassWord and CloudAdminPhoneOrEmail.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this.ValidateProperty<RetrievePWDViewModelMetadata>(columnName);
            }
        }

        /// <summary>
        /// Only holds validation attributes. Its property names mirror the view-model properties
        /// they describe.
        /// </summary>
        private class RetrievePWDViewModelMetadata
        {
            /// <summary>
            /// The 6 to 18 range mirrors CheckAdminPassWord, but the message text writes 6-18 out
            /// directly instead of reading the constants.
            /// </summary>
            [Required(ErrorMessage = "请输入密码")]
            [StringLength(ADMINPASSWORD_MAXLEN, ErrorMessage = "密码长度为6-18个字符", MinimumLength = ADMINPASSWORD_MINLEN)]
            public string CloudAdminPassWord { get; set; }

            [Required(ErrorMessage = "请输入手机号")]
            [PhoneOrEmail]
            public string CloudAdminPhoneOrEmail { get; set; }
        }

        private class PhoneOrEmail : ValidationAttribute
        {
            /// <summary>
            /// Null or non-string values are invalid. A string is valid when IsRightPhone accepts
            /// it, so only the phone rule is applied.
            /// </summary>
            public override bool IsValid(object value)
            {
                string phone = value as string;
                return phone != null && GUtility.IsRightPhone(phone);
            }

            /// <summary>
            /// Returns the same fixed message whatever property name is passed.
            /// </summary>
            public override string FormatErrorMessage(string name)
            {
                return "请输入正确的手机号！";
            }
        }
    }
}
