/*
 * Main window of the server application: it hides itself rather than closing, shows and hides
 * status controls, opens dialog windows, and watches a hardware encryption lock. Other code sends
 * it MVVM Light notification messages, and it routes each one through one of four
 * OnNotificationMessage overloads, one per message type. Its work goes to the UI thread through
 * each control's Dispatcher, or through the window's own. A Win32 message hook added in
 * OnSourceInitialized takes window messages from other processes to run callbacks, bring the
 * window back, or shut down. The GUtility.NeedClose and NeedShutdown flags, set in the constructor
 * and by messages, decide whether closing really closes and whether it shuts down the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Management;
using System.IO;


using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Utility;

using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ChromeWindowEx
    {
        /// <summary>
        /// Largest logo file, in bytes, that ShowChangeLogo accepts. A file of 1,000,001 bytes or
        /// more is rejected with a message.
        /// </summary>
        private const int LOGFILE_MAXLEN = 1000000;

        /// <summary>
        /// Lock watcher. It stays null when no lock ID is set, so OnClosed checks for null before
        /// removing it.
        /// </summary>
        private ShieldWatcher m_shieldWatcher;
        /// <summary>
        /// Toggles between 0 and 1 on each lock event. ShieldEventHandler acts only on the events
        /// that arrive while it is 1, so only every second event is examined.
        /// </summary>
        private UInt32 m_iNum = 0; //监控加密锁参数

        /// <summary>
        /// Countdown timer started when the lock is reported pulled. When it ticks, the application
        /// shuts down.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_removeShieldExitTimer;

        public MainWindow()
        {
            // The view model is registered with the IoC container and resolved before
            // InitializeComponent, so the XAML bindings find the DataContext already set. Each of
            // the four notification types is then registered with its own handler, and OnClosed
            // unregisters all four.
            SimpleIoc.Default.Register<MainViewModel>();
            DataContext = SimpleIoc.Default.GetInstance<MainViewModel>();
            InitializeComponent();

            //消息机制
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<string>>(this,
                (msg) =>
                {
                    OnNotificationMessage(msg);
                }
                );
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this,
                (msg) =>
                {
                    OnNotificationMessage(msg);
                }
                );

            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<object>>(this,
                (msg) =>
                {
                    OnNotificationMessage(msg);
                }
                );

            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<bool>>(this,
                (msg) =>
                {
                    OnNotificationMessage(msg);
                }
                );

            //使得tray里的winow对象获取主界面父对象
            Application.Current.MainWindow = null;
            // MainWindow is reset to this instance so that tray windows, and DoMainDisplay's
            // checks on Application.Current.MainWindow, use this window as the main parent.
            Application.Current.MainWindow = this;
            this.Name = "MainWindow";

            // Starting state: a real close shuts the application down, but the close button only
            // hides the window (see OnClosing).
            GUtility.NeedShutdown = true;
            GUtility.NeedClose = false;

            // Runs after the messages are registered, so lock events that lead to messages have a
            // window to reach.
            AddShieldWatcher(); //初始化加密锁监控

            // Loads the title image through GUtility.CreateBitmapImage from a relative file name.
            mainTitleImage.ImageSource = GUtility.CreateBitmapImage(@"MainTitle.png"); //加载图片
        }

        #region 初始化

        /// <summary>
        /// 初始化加密锁监控器
        /// </summary>
        private void AddShieldWatcher()
        {
            // With no lock ID there is nothing to watch, m_shieldWatcher stays null, and no lock
            // events are handled.
            if (String.IsNullOrEmpty(EncryptGUtility.ShieldID))
                return;

            m_shieldWatcher = new ShieldWatcher();
            // Subscribes ShieldEventHandler to the watcher's events, passing a one-second
            // interval.
            m_shieldWatcher.AddShieldEventWatcher(new EventArrivedEventHandler(ShieldEventHandler), new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// 加密锁监控处理
        /// </summary>
        private void ShieldEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Events alternate between arming and checking. For events 1, 2, 3 and 4, events 1 and
            // 3 only set m_iNum to 1, while events 2 and 4 are checked for deletion and reset it
            // to 0.
            if (m_iNum == 1)
            {
                // Only an instance deletion event counts as the lock being removed. Any other
                // event class just resets the toggle.
                if ("__InstanceDeletionEvent" == e.NewEvent.ClassPath.ClassName)
                {
                    // The exit runs only when DoDeviceRemoved, called with the hand-removal type,
                    // returns true.
                    if (EncryptGUtility.DoDeviceRemoved(DeviceRemoveType.HandRemove))
                    {
                        //直接退出
                        EncryptGUtility.ExitAppOnRemoveShield();
                    }
                }
                // Reset whether or not a removal was found, so the next event arms the check
                // again.
                m_iNum = 0;
            }
            else
            {
                // First event of a pair: nothing is checked, the toggle is only armed.
                m_iNum = 1;
            }
        }

        private void CallRemoveShieldDispatcher()
        {
            // A new timer is created on each call and stored in the field, then ticks once after
            // 10 seconds on the UI thread.
            m_removeShieldExitTimer = new DispatcherTimer();
            m_removeShieldExitTimer.Interval = new TimeSpan(0, 0, 10);
            m_removeShieldExitTimer.Tick += new EventHandler(AutoRemoveShieldTimer_Tick);
            m_removeShieldExitTimer.Start();
        }

        private void AutoRemoveShieldTimer_Tick(object sender, EventArgs arg)
        {
            // Stopped before shutdown so the tick does not fire again while the application is
            // closing down.
            m_removeShieldExitTimer.Stop();
            m_removeShieldExitTimer.IsEnabled = false;
            GUtility.ShutDown(Application.Current, 9);
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // NeedClose is set by the CLOSE_MAIN message. In that case the close goes ahead and
            // OnClosed runs.
            if (GUtility.NeedClose) //直接关闭
            {
                base.OnClosing(e);
                return;
            }

            // Otherwise the close is cancelled and the window is hidden and taken off the taskbar.
            // DoMainDisplay later shows it again and puts it back on the taskbar.
            e.Cancel = true;
            base.OnClosing(e);
            // The window is hidden, not closed, so the view model, the message registrations and
            // the lock watcher stay alive.
            this.Visibility = Visibility.Hidden;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 窗口关闭结束
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // The four unregistrations match the four registrations made in the constructor,
                // so a closed window receives no more messages.
                Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage<string>>(this);
                Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this);
                Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage<object>>(this);
                Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage<bool>>(this);

                // The watcher exists only when a lock ID was set (see AddShieldWatcher).
                if (m_shieldWatcher != null)
                    m_shieldWatcher.RemoveShieldEventWatcher();

                base.OnClosed(e);
            }
            finally
            {
                // Runs even if the cleanup above throws. CLOSE_MAIN clears NeedShutdown, so a
                // close made through that message does not shut the application down here.
                if (GUtility.NeedShutdown)
                {
                    GUtility.ShutDown(Application.Current, 10);
                }
            }
        }
        #endregion

        #region 消息处理

        private void ShowLicEQBindInfor(bool visi)
        {
            // Dispatcher.Invoke runs the change on the control's UI thread and waits for it, so
            // any thread that sends a message can call this. The other Show helpers below follow
            // the same pattern.
            LstLicEqBindInfor.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                LstLicEqBindInfor.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
            }), visi);
        }


        private void ShowLstEncryptLoginInfor(bool visi)
        {
            LstEncryptLoginInfor.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                LstEncryptLoginInfor.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
            }), visi);
        }       

        private void ShowPartnerIdentify()
        {
            PartnerIdentify.Dispatcher.Invoke(new Action(() =>
            {
                PartnerIdentify.Visibility = Visibility.Visible;
            }));
        }

        private void ShowExpireLeaveTip(string inMsg)
        {
            SPExpireLeaveTip.Dispatcher.Invoke(new Action<string>((tempinMsg) =>
            {
                SPExpireLeaveTip.Visibility = Visibility.Visible;
                lblExpireLeaveTip.Visibility = Visibility.Visible;
                if (!String.IsNullOrEmpty(tempinMsg))
                {
                    runExpireDate.Text = tempinMsg;
                }
            }), inMsg);                        
        }

        private void ShowInternetInfo(bool visi)
        {
            InternetInfo.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                InternetInfo.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                sshStatusInfo.Visibility = tempVisi ? Visibility.Collapsed : Visibility.Visible;
            }), visi);
        }

        private void ShowTxtEID(bool visi)
        {
            txtEID.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                // The EID label and text box use Hidden, so their space stays reserved, while the
                // login button does the opposite of them: visi true shows EID and collapses the
                // button.
                lblEID.Visibility = tempVisi ? Visibility.Visible : Visibility.Hidden;
                txtEID.Visibility = tempVisi ? Visibility.Visible : Visibility.Hidden;
                btExpToLogin.Visibility = tempVisi ? Visibility.Collapsed : Visibility.Visible; // 正式版 认证按钮 不显示
            }), visi);
        }

        private void ShowSPTrialButton(bool visi)
        {
            SPTrialButton.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                // Trial controls use Hidden, so the layout does not shift when they disappear.
                SPTrialButtonBorder.Visibility = tempVisi ? Visibility.Visible : Visibility.Hidden;
                SPTrialButton.Visibility = tempVisi ? Visibility.Visible : Visibility.Hidden;
            }), visi);
            //防止 认证变为未认证时  认证按钮判断异常
            bdAttestation.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                // The attestation border always takes the opposite state of the trial button, so
                // exactly one of the two is shown.
                bdAttestation.Visibility = tempVisi ? Visibility.Collapsed : Visibility.Visible;
            }), visi);
        }

        private void ShowActiveButton(bool visi)
        {
            ActiveButton.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                ActiveButton.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
            }), visi);
        }

        private void ShowMainLoading(bool visi)
        {
            // While loading, the list is disabled with a wait cursor and SetItemEnable is cleared.
            // Passing false restores the arrow cursor and enables the list again.
            MainDataList.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                MainDataList.Cursor = tempVisi ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Arrow;
                MainDataList.IsEnabled = !tempVisi;
                SetItemEnable = !tempVisi;
            }), visi);
        }

        private void ShowShieldPng(bool visi)
        {
            shieldPng.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                shieldPng.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
            }), visi);
        }

        private void ShowBindShieldButton(bool visi)
        {
            BindShieldButton.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                BindShieldButton.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                // The button panel's margin is changed only when the button is shown. Hiding the
                // button leaves the margin as it was.
                if (tempVisi)
                {
                    sp_encry_btns.Margin = new Thickness(666, 0, 0, 0);
                }
            }), visi);
        }

        private void ShowImportLicenseButton(bool visi)
        {
            ImportLicenseButton.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                ImportLicenseButton.Visibility = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                if (tempVisi)
                {
                    // Same margin change as in ShowBindShieldButton, so either button being shown
                    // moves the panel to the same place.
                    sp_encry_btns.Margin = new Thickness(666, 0, 0, 0);
                }
            }), visi);
        }

        /// <summary>
        /// 显示认证状态
        /// </summary>
        private void ShowAttestation(GalaSoft.MvvmLight.Messaging.NotificationMessage<string> msg)
        {
            bdAttestation.Dispatcher.Invoke(new Action<string>((inMsg) =>
            {
                // Border colour and button colour both come from GetBdAttestationBrush, so they
                // always match for the same status code.
                bdAttestation.BorderBrush = GetBdAttestationBrush(inMsg);
            }), msg.Content);
            btAttestation.Dispatcher.Invoke(new Action<string>((inMsg) =>
            {
                btAttestation.Content = GetBtAttestationContent(inMsg);
                btAttestation.Foreground = GetBdAttestationBrush(inMsg);
            }), msg.Content);
        }

        private Brush GetBdAttestationBrush(string attestStatus)
        {
            // Status codes: "0" is not yet verified (an orange hex colour), "1" is under review
            // (blue), "2" is verified (a green hex colour). "3", and any other value including
            // null, falls to the failed case (orange).
            switch (attestStatus)
            {
                case "0":
                    var brurshconvert = new System.Windows.Media.BrushConverter();
                    return (Brush)brurshconvert.ConvertFromString("#FFFF991C"); //未认证;
                case "1":
                     return Brushes.Blue; // "审核中";
                case "2":
                     var brushconvert = new System.Windows.Media.BrushConverter();
                     return (Brush)brushconvert.ConvertFromString("#FF2DBE91");//"已认证";
                case "3":
                default:
                     return Brushes.Orange; //认证失败
            }
        }

        private string GetBtAttestationContent(string attestStatus)
        {
            // Gives the button text for the same codes as GetBdAttestationBrush. Unknown codes
            // show the "verification failed" text.
            switch (attestStatus)
            {
                case "0":
                    return "未认证";
                case "1":
                    return "审核中";
                case "2":
                    return "已认证";
                case "3":
                default:
                    return "认证失败";
            }
        }
        private void UpdateInternetInfo(GalaSoft.MvvmLight.Messaging.NotificationMessage<string> msg)
        {
            InternetInfo.Dispatcher.Invoke(new Action<string>((inMsg) =>
            {
                // Content is "text|code". For "Connected to server ok|200" the colour is green,
                // the text is "Connected to server ok" (22 characters), and only its first 15
                // characters plus "..." are shown. Any code other than 200 gives red, and a
                // message without "|" is shown in blue. Only the second part is checked, even if
                // the message has more than two parts.
                string[] parms = inMsg.Split(new Char[] { '|' });
                if (parms.Count() > 1)
                {
                    if (parms[1] == "200")
                    {
                        InternetInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                    else
                    {
                        InternetInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                    inMsg = parms[0];
                }
                else
                {
                    InternetInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                }
                // The label holds at most 15 characters plus the ellipsis. Longer text is cut.
                if (inMsg.Length > 15)
                { inMsg = inMsg.Substring(0, 15) + "..."; }
                InternetInfo.Content = inMsg;

            }), msg.Content);
        }

        private void UpdateSSHStatus(GalaSoft.MvvmLight.Messaging.NotificationMessage<string> msg)
        {
            sshStatusInfo.Dispatcher.Invoke(new Action<string>((inMsg) =>
            {
                string[] parms = inMsg.Split(new Char[] { '|' });
                if (parms.Count() > 1)
                {
                    if (parms[1] == "200")
                    {
                        sshStatusInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                    else
                    {
                        // Code 900 does not change the status bar: the first part is saved in the
                        // dictionary under SSHLICENCRYPT, and the method returns before the label
                        // is touched.
                        if (parms[1] == "900")
                        {
                            PubDBDAL.SetDictionaryToDB("SSHLICENCRYPT", parms[0]);
                            return;
                        }
                        else
                        sshStatusInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                    inMsg = parms[0];
                }
                else
                {
                    sshStatusInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                }
                // The SSH label is cut at 10 characters, shorter than the 15 allowed for the
                // internet label.
                if (inMsg.Length > 10)
                { inMsg = inMsg.Substring(0, 10) + "..."; }
                sshStatusInfo.Content = inMsg;

            }), msg.Content);
        }

        /// <summary>
        /// 更换Logo图片
        /// </summary>
        private void ShowChangeLogo()
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "Image files(*.jpg,*.gif,*.png)|*.jpg;*.gif;*.png|All files|*.*";
            openFileDlg.Multiselect = false;
            // The window is dimmed while the modal file dialog is open and fully restored
            // afterwards, whatever the result.
            this.Opacity = 0.4;

            Nullable<bool> result = openFileDlg.ShowDialog(this);
            this.Opacity = 1;

            if (result == true)
            {
                FileInfo fileinfo = new FileInfo(openFileDlg.FileName);
                // Oversized files are rejected with message text 51 before anything is copied.
                if (fileinfo.Length > LOGFILE_MAXLEN)
                {
                    MainHelper.ShowMainOKMessage(GUtility.DisText(51));
                    return;
                }

                try
                {
                    // The copy is named with a 14-digit timestamp plus the original extension and
                    // overwrites a file of the same name. The new path is then sent as
                    // CHANGELOGO_SETFILENAME for the receiver to apply. If the copy or the send
                    // throws, the method ends without a message.
                    string strFileName = WebAPICommon.SYS_PATH + "\\Images\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + fileinfo.Extension;
                    fileinfo.CopyTo(strFileName, true);
                    GUtility.SendOpMessage<string>(strFileName, "CHANGELOGO_SETFILENAME");
                }
                catch
                { }
            }
        }

        #endregion

        #region 主窗口消息机制

        private void OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage<bool> msg)
        {
            // Boolean messages: Content says whether to show or hide, and each name maps to one
            // helper. Names not listed are ignored.
            switch (msg.Notification)
            {
                case "SHOW_EID":
                    ShowTxtEID(msg.Content);
                    break;

                case "SHOW_INTERNETINFO":
                    ShowInternetInfo(msg.Content);
                    break;

                case "SHOW_TRIALBUTTON":
                    ShowSPTrialButton(msg.Content);
                    break;

                case "SHOW_ACTIVEBUTTON":
                    ShowActiveButton(msg.Content);
                    break;

                case "SHOW_MAINLOADING":
                    ShowMainLoading(msg.Content);
                    break;

                case "SHOW_SHIELDPNG":
                    ShowShieldPng(msg.Content);
                    break;

                case "SHOW_BINDSHIELDBUTTON":
                    ShowBindShieldButton(msg.Content);
                    break;

                case "SHOW_IMPORTLIC_BUTTON":
                    ShowImportLicenseButton(msg.Content);
                    break;

                // Only sets the toggle to checked. Content is not read here.
                case "STARTCLOUD_CHECKED":
                    WisdomStartCloudBtn.Dispatcher.Invoke(new Action(() =>
                    {
                        WisdomStartCloudBtn.IsChecked = true;
                    }));
                    break;
            }
        }

        /// <summary>
        /// 收集系统返回的消息函数
        /// </summary>
        /// <param name="msg">返回的消息类实体</param>
        private void OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage<string> msg)
        {
            // String messages. The SSH and internet status texts use the "text|code" format (see
            // UpdateInternetInfo and UpdateSSHStatus). Names not listed are ignored.
            switch (msg.Notification)
            {
                case "UPDATESSH_STATUSBARTEXT":
                    UpdateSSHStatus(msg);
                    break;
                case "UPDATESSH_INTERNETINFO":
                    UpdateInternetInfo(msg);
                    break;
                case "SHOW_ATTESTATION":
                    ShowAttestation(msg);
                    break;
                case "SHOW_PARTNERBUTTON":
                    ShowPartnerIdentify();
                    break;
                // These two cases switch between two lists, so exactly one of them is visible
                // afterwards.
                case "SHOW_LSTENCRYPTLOGININFOR":
                    ShowLicEQBindInfor(false);
                    ShowLstEncryptLoginInfor(true);
                    break;
                case "SHOW_LSTLICEQBINDINFOR":
                    ShowLicEQBindInfor(true);
                    ShowLstEncryptLoginInfor(false);
                    break;
                case "SHOW_EXPIREOVERDATETIP":
                    ShowExpireLeaveTip(msg.Content);
                    break;
                case "CLEAR_SELECTED":
                    // Clears the selection by setting SelectedIndex to -1.
                    DogRegular.Dispatcher.Invoke(new Action<string>((tempValue) =>
                    {
                        DogRegular.SelectedIndex = -1;
                    }), msg.Content);
                    break;
                case "CallBackToShowMainSucMessage":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MainHelper.ShowMainSuccessMessage(msg.Content);
                    }));
                    break;
                case "CallBackToShowMainErrMessage":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MainHelper.ShowMainErrorMessage(msg.Content);
                    }));
                    break;
            }
        }

        /// <summary>
        /// 收集系统返回的消息函数
        /// </summary>
        /// <param name="msg">返回的消息类实体</param>
        private void OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            // Plain messages. Cases that set subWindow are shown modally, owned by this window,
            // after the switch. Other cases act on their own, some through the Dispatcher and some
            // directly.
            ChromeWindowEx subWindow = null;
            switch (msg.Notification)
            {
                case "OPEN_RELOGIN":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LoginWindow login = new LoginWindow();
                        ReLoginNotification content = new ReLoginNotification(){ IsReLogin = true};

                        Messenger.Default.Send<ReLoginNotification>(content); //发送消息
                        login.Show();
                    }));
                    break;
                case "CLOSE_MAIN":
                    // Sets the flags before Close, so OnClosing lets the close go ahead and
                    // OnClosed does not shut down the application.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        GUtility.NeedShutdown = false;
                        GUtility.NeedClose = true;
                        Close();
                    }));
                    break;
                case "HIDE_MAIN":
                    // Hides the window directly, without going through OnClosing. Clearing
                    // NeedShutdown means a later real close does not shut the application down.
                    GUtility.NeedShutdown = false;
                    this.Visibility = Visibility.Hidden;
                    break;
                case "SHOW_CREATEACCT":
                    BizCommonDAL.CreateInstance(GUtility.KISProductID).ShowCreateAcct(this);
                    break;
                case "CHANGELOGO_FILEDIALOG":
                    ShowChangeLogo();
                    break;
                case "SHOW_ACTIVEPWD":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ActivePwdWindow activePwdWindow = new ActivePwdWindow();
                        activePwdWindow.Owner = this;
                        activePwdWindow.ShowDialog();
                    }));
                    break;
                case "SHOW_SYSSETTING":
                    // From here on, cases create the window on the calling thread and give it this
                    // window as Owner, so these messages are expected on the UI thread.
                    subWindow = new SysSettingWindow();
                    break;
                case "SHOW_SETIP":
                    subWindow = new SetIPWindow();
                    break;
                case "TOCHECK_STARTSSH":
                    chkboxStartSSH.IsChecked = true;
                    // Ticking the box in code raises no Click, so the start runs as a click on it would.
                    ((MainViewModel)DataContext).chkStartSSHCommand.Execute(new RoutedEventArgs(CheckBox.ClickEvent, chkboxStartSSH));
                    break;
                case "OPEN_APPSHOP":
                    subWindow = new AppShopWindow();
                    break;
                case "SHOW_OFFLINEPWD":
                    subWindow = new OffLinePwdWindow();
                    break;
                case "SHOW_IMPORTTEMPLIC":
                    subWindow = new ImportTempLicenseWindow();
                     break;
                case "Show_Menu_CloudHandBakList":
                     subWindow = new CloudHandBakListWindow();
                    break;
                case "SHOW_REGACCT":
                    subWindow = new RegisterAcctWindow();
                    break;
                case "SHOW_UNREGACCT":
                    subWindow = new UnRegisterAcctWindow();
                    break;
                case "SHOW_RECOVERACCT":
                    subWindow = new RecoverAcctWindow();
                    break;
                case "SHOW_ACCTUSERSET":
                    subWindow = new AcctUserSetWindow(string.Empty);
                    break;
                case "SHOW_MANBAKACCT":
                    subWindow = new ManBakAcctWindow();
                    break;
                case "REGISTER_KCLOUDPASS":
                    subWindow = new KCloudRegisterWindow("1");
                    break;
                case "OPEN_PLATFORMACTIVE":
                    subWindow = new PlatformActiveWindow();
                    break;
                case "SHOW_OPERATIONLOG":
                    subWindow = new OperationLogWindow();
                    break;
                case "OPEN_ABOUTME":
                    subWindow = new AboutMeWindow();
                    break;
            }

            // Only one modal window opens per message. ShowDialog blocks until it is closed.
            if (subWindow != null)
            {
                subWindow.Owner = this;
                subWindow.ShowDialog();
            }
        }



        private void OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage<object> msg)
        {
            ChromeWindowEx subWindow = null;
            switch (msg.Notification)
            {
                case "Show_LocalAcctBak_Update":
                    // Same window for both cases. The second argument chooses the mode: 0 for
                    // update, 1 for delete.
                    subWindow = new LocalAcctBakWindow(msg.Content, 0);
                    break;
                case "Show_LocalAcctBak_Del":
                    subWindow = new LocalAcctBakWindow(msg.Content, 1);
                    break;
                case "SHOW_EXECSQL":
                    subWindow = new ExecCommandWindow(msg.Content);
                    break;
                case "SHOW_UPGRADEACCT":
                    subWindow = new UpgradeAcctWindow(msg.Content);
                    break;
                case "SHOW_USERDETAILD":
                    subWindow = new UserDetailWindow(msg.Content);
                    break;
                case "SHOW_ATTESTATIONTIP":
                    // Content is passed as a string into the Invoke delegate, so this case expects
                    // a string payload.
                    this.Dispatcher.Invoke(new Action<string>((inMsg) =>
                    {
                        AttestationTipWindow attestationTipWindow = new AttestationTipWindow(inMsg);
                        attestationTipWindow.Owner = this;
                        attestationTipWindow.ShowDialog();
                    }), msg.Content);
                    break;
                case "CallBackToShowMainErrDetailMessage":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The casts in this case and in SHOW_APPDETAIL expect a matching payload
                        // type. Any other type throws when the cast runs.
                        Kingdee.DRAVEZA.MobAppSer.ErrMessage data = (Kingdee.DRAVEZA.MobAppSer.ErrMessage)msg.Content;
                        MainHelper.ShowMainErrorMessage(data.Message, data.DetailInfor);
                    }));
                    break;
                case "SHOW_APPDETAIL":
                    // Cast outside the try, so a wrong payload type is not caught by the handler
                    // below.
                    Kingdee.DRAVEZA.MobAppSer.AppInfo appInfo = (Kingdee.DRAVEZA.MobAppSer.AppInfo)msg.Content;
                    try
                    {
                        // The status is read first so it can be sent in the URL as the numeric
                        // value of AppStatus, since ToString("d") gives the number and not the
                        // name.
                        AppStatus state = AppGUtility.GetStatus(appInfo.AppCode, GUtility.KISProductID); //获取状态；

                        //使用新的用户中心打开应用详情
                        var baseUrl = String.Format("{0}apps.example/store/appList.do?", Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.HttpPrefix);
                        string text = "text={productId:'" + GUtility.KISProductID + "',productVer:'"
                            + @EncryptGUtility.BizProductInfo.VersionNo + "',productRegNo:'',serverAdditionalInfo:'',"
                            + "additionalInfo:'',accountCode:'',accountUser:'draveza'}";
                        // The query carries the product ID and version in the text block, the
                        // action "detail", the app code as serviceCode, the product ID as appCode,
                        // and the numeric status.
                        string Url = baseUrl + text
                            + "&action=detail&serviceCode=" + appInfo.AppCode + "&appCode=" + GUtility.KISProductID
                            + "&appVersion=" + EncryptGUtility.BizProductInfo.VersionNo
                            + "&OperateURL=OperateApp&LoginURL=LoginIn&State=" + ((AppStatus)state).ToString("d");

                        AppDetailWindow detailsWindow = new AppDetailWindow();
                        detailsWindow.Keyword = "detail";
                        detailsWindow.AppCode = appInfo.AppCode;
                        detailsWindow.Url = Url;
                        detailsWindow.Owner = this;
                        detailsWindow.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        // Any failure in reading the status, building the URL or opening the
                        // window is both logged and shown, using format text 337 with the app
                        // name.
                        GUtility.WriteSerLog(String.Format(GUtility.DisText(337), appInfo.AppName) + ex.Message);
                        MainHelper.ShowMainErrorMessage(String.Format(GUtility.DisText(337), appInfo.AppName), ex.Message);
                    }
                    break;
            }
            if (subWindow != null)
            {
                subWindow.Owner = this;
                subWindow.ShowDialog();
            }
        }
        #endregion


        #region 进程间消息处理



        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added once the window has a Win32 handle, which is why this is
            // done here and not in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Each handled message number maps to one action: 1025 runs the callback from
                // lParam, 74 brings the window back, 90 shuts down, and 106 starts the 10-second
                // exit after the lock is reported pulled.
                switch (msg)
                {
                    case 1025:
                        DoMainCallBack(lParam);
                        break;
                    case 74:
                        DoMainDisplay();
                        break;
                    case 90:
                        GUtility.ShutDown(Application.Current, 11);
                        break;
                    case 106:
                        // The timer starts before the message box is shown, so the 10 seconds run
                        // while the user reads the message.
                        CallRemoveShieldDispatcher();   //检测到机器狗拔出10s后退出
                        MainHelper.ShowMainOKMessage(GUtility.DisText(52));  //检测到机器狗拔出，并且仅剩10秒运行时间，请连接加密锁继续使用宝表
                        GUtility.WriteSerLog(GUtility.DisText(53) + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                }
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog(e.Message);
            }
            // handled is never set, so WPF still processes every message. Exceptions from the
            // actions are only logged.
            return IntPtr.Zero;
        }

        private void DoMainCallBack(IntPtr lParam)
        {
            // lParam is read as a COPYDATASTRUCT, and only its lpData is passed to a new
            // CallBackServer.
            Kingdee.DRAVEZA.MobWeb.Utility.COPYDATASTRUCT cds = (Kingdee.DRAVEZA.MobWeb.Utility.COPYDATASTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(Kingdee.DRAVEZA.MobWeb.Utility.COPYDATASTRUCT));
            CallBackServer callBack = new CallBackServer();
            callBack.CallBack(cds.lpData);
        }

        private void DoMainDisplay()
        {
            if (Application.Current.MainWindow == null)
                return;

            // The window is made visible when it was Collapsed or Hidden, as left by OnClosing or
            // HIDE_MAIN.
            if (System.Windows.Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                System.Windows.Application.Current.MainWindow.Visibility = Visibility.Visible;
                // Only when the window was not already visible: a stored value of "1" for
                // NeedActivePwd sends SHOW_ACTIVEPWD, which the plain-message handler turns into a
                // modal ActivePwdWindow.
                string needActivePwd = PubDBDAL.GetDictionaryFromDB("NeedActivePwd");
                if (!string.IsNullOrEmpty(needActivePwd) && needActivePwd == "1")
                {
                    GUtility.SendOpMessage("SHOW_ACTIVEPWD");
                }
            }

            // Restores a minimised window and puts it back on the taskbar, undoing what OnClosing
            // did when it hid the window.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            if (!Application.Current.MainWindow.ShowInTaskbar)
                Application.Current.MainWindow.ShowInTaskbar = true;
        }

        #endregion

        private void AcctName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves keyboard focus to the next control, as Tab would, and marks the key
            // handled so the focused element does not also receive it.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UIElement elementx = e.OriginalSource as UIElement;
                elementx.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }






    }
}
