/*
 * Drives a three-step window that resets the cloud administrator password by phone: step one takes
 * the phone number, step two the SMS verification code, step three the new password. m_cuStep
 * holds the current step as the strings "1" to "3". The previous and next commands move it and
 * post RETPWD_PRE or RETPWD_NEXT messages carrying the step being left. A one-second
 * DispatcherTimer counts CountDown down after a code is sent, and posts messages that hide and
 * show the send button. Saving sends the phone, code and password to DRAVEZACloudPassOPT and, on
 * success, writes the new login into the saved service configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 找回云之家访问密码 ViewModel
    /// </summary>
    public class RetrievePWDViewModel : ParentViewModel
    {
        #region 字段定义
        private const int ORGNAME_MAXLEN = 80;
        /// <summary>
        /// Counts down the wait before another code can be sent. It is created and wired in the
        /// constructor and started only by a successful SendVerCode. It is stopped when CountDown
        /// reaches zero, when sending fails, or when the window closes.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_VerCodeDispatcherTimer;


        private const int ADMINNAME_MAXLEN = 20;
        private const int ADMINPASSWORD_MAXLEN = 18;
        private const int ADMINPASSWORD_MINLEN = 6;

        /// <summary>
        /// Current wizard step as a string, "1", "2" or "3". RetPWDPreNextStep only moves it up and
        /// RetPWDPreStep only moves it down, so it stays in that range. CanRetPWDPreNextStep reads
        /// it to decide which field to validate.
        /// </summary>
        private string m_cuStep = "1";//第几步

        /// <summary>
        /// 构造函数
        /// </summary>
        public RetrievePWDViewModel()
        {
            //绑定命令
            BingCommand();
            m_VerCodeDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // A one-second interval makes each Tick take one from CountDown, so the default of 60
            // reads as seconds left.
            m_VerCodeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            m_VerCodeDispatcherTimer.Tick += new EventHandler(VerCodeDispatcherTimer_Tick);


        }


        /// <summary>
        /// DispatcherTimer raises Tick through the dispatcher, so this runs on the UI thread.
        /// Example: after SendVerCode sets CountDown to 60, the 60th tick brings it to 0, which
        /// stops the timer and asks the view to show the send button again.
        /// </summary>
        private void VerCodeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            CountDown -= 1;
            if (CountDown == 0)
            {
                this.m_VerCodeDispatcherTimer.Stop();
                GUtility.SendOpMessage("SHOW_RETPWDSENDCODE");
            }


        }
        #endregion

        /// <summary>
        /// 云管理员手机号
        /// </summary>
        public string CloudAdminPhoneOrEmail
        {
            get { return this.m_CloudAdminPhoneOrEmail; }
            set
            {
                // Equal values return early, so no change notification fires. Otherwise the old
                // value is kept and passed with the new one to RaisePropertyChanged, with the
                // broadcast flag set. The other setters in this class follow the same pattern.
                if (this.m_CloudAdminPhoneOrEmail == value)
                    return;

                string opvalue = this.m_CloudAdminPhoneOrEmail;

                this.m_CloudAdminPhoneOrEmail = value;
                this.RaisePropertyChanged("CloudAdminPhoneOrEmail", opvalue, value, true);
            }
        }
        private string m_CloudAdminPhoneOrEmail = string.Empty;

        /// <summary>
        /// 云管理员密码
        /// </summary>
        public string CloudAdminPassWord
        {
            get { return this.m_CloudAdminPassWord; }
            set
            {
                if (this.m_CloudAdminPassWord == value)
                    return;

                string opvalue = this.m_CloudAdminPassWord;

                this.m_CloudAdminPassWord = value;
                this.RaisePropertyChanged("CloudAdminPassWord", opvalue, value, true);
            }
        }
        private string m_CloudAdminPassWord = string.Empty;

        /// <summary>
        /// Seconds left before the send-code button returns; it is bound for display and
        /// decremented by the timer. It starts at 60, and SendVerCode resets it to 60 on both
        /// success and failure.
        /// </summary>
        public int CountDown
        {
            get { return this.m_CountDown; }
            set
            {
                if (this.m_CountDown == value)
                    return;

                var opValue = this.m_CountDown;

                this.m_CountDown = value;
                this.RaisePropertyChanged("CountDown", opValue, value, true);
            }
        }
        private int m_CountDown = 60;

        /// <summary>
        /// 云管理员验证短信验证码（找回密码）
        /// </summary>
        public string CloudAdminVerCode
        {
            get { return this.m_CloudAdminVerCode; }
            set
            {
                if (this.m_CloudAdminVerCode == value)
                    return;

                string opvalue = this.m_CloudAdminVerCode;

                this.m_CloudAdminVerCode = value;
                this.RaisePropertyChanged("CloudAdminVerCode", opvalue, value, true);
            }
        }
        private string m_CloudAdminVerCode = string.Empty;

        /// <summary>
        /// 上一步按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RetPWDPreCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 下一步按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RetPWDPreNextCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 重置云密码按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RetPWDSaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand SendVerCodeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭窗体命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 是否显示密码命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.RoutedEventArgs> chkShowPWDCommand
        {
            get;
            private set;
        }
        #region 命令

        /// <summary>
        /// 绑定命令函数
        /// </summary>
        private void BingCommand()
        {
            //上一步按钮命令
            RetPWDPreCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.RetPWDPreStep(); });

            //下一步
            RetPWDPreNextCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.RetPWDPreNextStep(); }, () => { return CanRetPWDPreNextStep(); });

            //保存
            RetPWDSaveCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.RetPWDSaveAction(); }, () => { return CanSave(); });

            //发送短信验证码
            SendVerCodeCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.SendVerCode(); }, () => { return CanSendVerCode(); });
            //关闭窗体
            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {

                // The timer is stopped before the view model is unregistered, because a running
                // DispatcherTimer keeps ticking and would go on posting send-button messages after
                // the window is gone.
                if (this.m_VerCodeDispatcherTimer != null)
                {
                    this.m_VerCodeDispatcherTimer.Stop();
                    this.m_VerCodeDispatcherTimer.IsEnabled = false;

                }
                BeforeClosing();
                // Removes the RetrievePWDViewModel registration from the SimpleIoc container,
                // after BeforeClosing has run.
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<RetrievePWDViewModel>();
            });

            //是否显示密码命令
            chkShowPWDCommand = new GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.RoutedEventArgs>((System.Windows.RoutedEventArgs arg) => { ShowPWD(arg); });

        }

        /// <summary>
        /// 上一步
        /// </summary>
        public void RetPWDPreStep()
        {
            // The message carries the step being left, before m_cuStep changes. At step "1" the
            // message is still sent, but the step stays "1".
            GUtility.SendOpMessage<string>(m_cuStep, "RETPWD_PRE");

            switch (m_cuStep)
            {
                case "3":
                    m_cuStep = "2";
                    break;
                case "2":
                    m_cuStep = "1";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        public void RetPWDPreNextStep()
        {
            switch (m_cuStep)
            {
                case "1":
                    // Step 1 rechecks the phone with GUtility.IsRightPhone even though the
                    // can-execute check already did. If the check fails, it shows message 100 and
                    // stays on step 1.
                    if (!GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail))
                    {
                        GUtility.ShowOKMessage(GUtility.DisText(100));

                        return;
                    }
                    // RETPWD_NEXT is sent with the old step value and then m_cuStep advances; a
                    // failed check returns before either happens.
                    GUtility.SendOpMessage<string>(m_cuStep, "RETPWD_NEXT");
                    m_cuStep = "2";
                    break;
                case "2":
                    // Here step 2 only requires a non-empty code; the six-digit format is enforced
                    // by CheckVerCode in the can-execute check.
                    if (string.IsNullOrEmpty(this.CloudAdminVerCode))
                    {
                        GUtility.ShowOKMessage(GUtility.DisText(228));
                        return;
                    }
                    GUtility.SendOpMessage<string>(m_cuStep, "RETPWD_NEXT");
                    m_cuStep = "3";
                    break;
                // At step "3" the next command does nothing; saving goes through
                // RetPWDSaveCommand.
                default:
                    break;
            }
        }

        /// <summary>
        /// 下一步的条件
        /// </summary>
        /// <returns></returns>
        private bool CanRetPWDPreNextStep()
        {
            // This can-execute check shows a message box every time it fails, because the bound
            // command evaluates it whenever it asks whether the button is enabled, not only on
            // click. Step 1 validates the phone, step 2 the code, and step 3 needs only a
            // connection.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }

            if (m_cuStep == "1")
            {
                if (!this.IsPhoneOrEmailOk())
                    return false;

            }
            if (m_cuStep == "2")
            {
                if (!this.CheckVerCode())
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

            // Requires a connection and a non-empty number accepted by GUtility.IsRightPhone; it
            // does not look at m_cuStep or CountDown.
            if (string.IsNullOrEmpty(this.CloudAdminPhoneOrEmail) || !GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail))
            {
                GUtility.ShowOKMessage(GUtility.DisText(100));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否显示新密码
        /// </summary>
        /// <param name="e"></param>
        public void ShowPWD(System.Windows.RoutedEventArgs e)
        {
            // Only a CheckBox source is handled; any other source leaves the password view
            // unchanged. A checked box posts SHOW_REPWD and an unchecked one posts HIDE_REPWD.
            CheckBox tempBox = e.Source as CheckBox;
            if (tempBox != null)
            {
                if (tempBox.IsChecked.Value)
                {
                    //显示
                    GUtility.SendOpMessage("SHOW_REPWD");
                }
                else
                {
                    //不显示
                    GUtility.SendOpMessage("HIDE_REPWD");
                }
            }
        }

        private bool CanSave()
        {
            // Saving needs a connection and a password that passes CheckAdminPassWord; the phone
            // and code are not rechecked here.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }

            return CheckAdminPassWord();
        }

        /// <summary>
        /// 保存修改到通讯平台
        /// </summary>
        private void RetPWDSaveAction()
        {
            RetrievePWD();
        }


        /// <summary>
        /// 发送验证码
        /// </summary>
        private void SendVerCode()
        {
            string errCode = string.Empty;
            string errDesc = string.Empty;

            // Type and From are sent as fixed values. The number is sent under the Mobile key
            // whatever the property name says.
            var paramDic = new Dictionary<string, string>()
                                        {
                                            {"Mobile",this.CloudAdminPhoneOrEmail},
                                            {"Type","2"},
                                            {"From","1"}
                                        };
            int retCode = DRAVEZACloudPassOPT.SendVerCode(paramDic, out errCode, out errDesc);

            // Any return code other than 1 takes the failure path. On success the countdown
            // restarts from 60, and the send button stays hidden until the timer reaches zero.
            if (retCode == 1)//成功
            {
                this.CountDown = 60;

                GUtility.SendOpMessage("HIDE_RETPWDSENDCODE");
                this.m_VerCodeDispatcherTimer.Start();//启动
                GUtility.ShowSuccessMessage(GUtility.DisText(216));//"验证码已发出，请注意查收短信。"
            }
            else
            {
                // Failure resets CountDown to 60 and stops the timer. This cancels a countdown
                // still running from an earlier send and shows the button at once. The server's
                // error text and code are shown, and the code is logged.
                this.CountDown = 60;
                GUtility.SendOpMessage("SHOW_RETPWDSENDCODE");
                this.m_VerCodeDispatcherTimer.Stop();

                GUtility.ShowErrorMessage(errDesc, errCode);
                GUtility.WriteSerLog(errCode);
            }
        }


        /// <summary>
        /// 找回密码
        /// </summary>
        private void RetrievePWD()
        {
            // Passes the bound phone, code and password unchanged, as entered in the wizard's
            // three steps.
            RetrievePWDByPhone(this.CloudAdminPhoneOrEmail, this.CloudAdminVerCode, this.CloudAdminPassWord);
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="phone">手机号</param>
        /// <param name="verCode">验证码</param>
        /// <param name="passWord">密码</param>
        private void RetrievePWDByPhone(string phone, string verCode, string passWord)
        {
            string errCode = string.Empty;
            string errDesc = string.Empty;

            var paramDic = new Dictionary<string, string>()
                                        {
                                           {"Mobile",phone},
                                           { "Captcha",verCode},
                                           {"Password",passWord}
                                         };
            // Success is reported as a bool here, unlike the integer return code of SendVerCode.
            bool isSucced = DRAVEZACloudPassOPT.RetrievePassByPhone(paramDic, out errCode, out errDesc);
            if (isSucced)
            {
                //密码找回之后修改本地配置密码
                GUtility.WriteServerMgLog("Server-RetrievePWD-SF");

                // The login in memory is updated first, then the whole ServiceConfig is written to
                // Server.cfg, so the stored password becomes the new one. The window is closed
                // only after the confirmation message.
                GUtility.ServiceConfig.LoginName = phone;
                GUtility.ServiceConfig.LoginPWD = passWord;
                GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");
                GUtility.ShowOKMessage(GUtility.DisText(439));

                GUtility.SendOpMessage("CLOSE_RETRIEVE");
            }
            else
            {
                GUtility.WriteServerMgLog("Server-RetrievePWD-FL");
                GUtility.ShowErrorMessage(errDesc, errCode);
                GUtility.WriteSerLog(errCode);
            }
        }

        /// <summary>
        /// 验证手机号
        /// </summary>
        /// <returns></returns>
        private bool IsPhoneOrEmailOk()
        {
            // A blank entry shows message 99 and one rejected by IsRightPhone shows message 100;
            // either result keeps the next command disabled on step 1.
            if (!this.CheckCloudAdminPhoneNull())
            {
                GUtility.ShowOKMessage(GUtility.DisText(99));
                return false;
            }

            if (!GUtility.IsRightPhone(this.CloudAdminPhoneOrEmail))

            {
                GUtility.ShowOKMessage(GUtility.DisText(100));
                return false;
            }
            return true;
        }
        /// <summary>
        /// 检查是否空
        /// </summary>
        /// <returns></returns>
        private bool CheckCloudAdminPhoneNull()
        {
            // Returns false for null, empty or whitespace-only input and true otherwise. The Trim
            // test catches the whitespace-only case that IsNullOrEmpty misses.
            if (string.IsNullOrEmpty(this.CloudAdminPhoneOrEmail) || this.CloudAdminPhoneOrEmail.Trim().Length <= 0)
                return false;

            return true;
        }
        private bool CheckAdminPassWord()
        {
            // The checks run in a fixed order and stop at the first failure, so only one message
            // appears: empty, leading or trailing whitespace, Chinese characters, then length.
            if (string.IsNullOrEmpty(this.CloudAdminPassWord) || this.CloudAdminPassWord.Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(223));//"您输入密码长度不合法"
                return false;
            }

            if (GUtility.IsPWDSpace(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage(GUtility.DisText(224));//"您输入的密码不合法，密码不能以空白字符串开始或结束"
                return false;
            }

            if (GUtility.IsContainCN(this.CloudAdminPassWord))
            {
                GUtility.ShowOKMessage(GUtility.DisText(225));// "您输入密码不合法，不能包含中文字符。"
                return false;
            }

            // Length must be between 6 and 18 inclusive, and both bounds are formatted into
            // message 226. Example: a 5-character password fails here and a 19-character one fails
            // the next test, while 6 and 18 characters pass.
            if (this.CloudAdminPassWord.Length < ADMINPASSWORD_MINLEN)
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
        /// <summary>
        /// 检查找回密码的验证码
        /// </summary>
        /// <returns></returns>
        private bool CheckVerCode()
        {
            // The pattern requires exactly six digits with nothing before or after. Example:
            // "123456" passes, while "12345" or "12a456" shows message 227. In .NET, \d also
            // matches non-ASCII Unicode digits.
            string sPattern = "^\\d{6}$";
            if (!Regex.IsMatch(this.CloudAdminVerCode, sPattern))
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
