/*
 * Drives the login window from string notifications. The constructor takes LoginViewModel from the
 * MVVM Light container as its DataContext, shows sp_logintemp instead of sp_login, picks which
 * login button to show from the product ID, and subscribes to NotificationMessage.
 * OnNotificationMessage runs on the UI thread and turns each notification text into one action: a
 * panel swap, a cursor change, a focus move, closing the window, opening the main window, or a
 * modal dialog owned by this window. A window-procedure hook restores the window from minimized
 * when one message arrives, and the password is copied into the view model by hand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : LoginChromeWindowEx
    {
        public LoginWindow()
        {
            // 初始化化IOC
            SimpleIoc.Default.Register<LoginViewModel>();
            // GetInstance returns the container's cached instance, so any other code that resolves
            // LoginViewModel from SimpleIoc.Default shares this same DataContext.
            DataContext = SimpleIoc.Default.GetInstance<LoginViewModel>();

            InitializeComponent();
            // Only the LOGINLOADING notification swaps these two panels.
            sp_logintemp.Visibility = System.Windows.Visibility.Visible;
            sp_login.Visibility = System.Windows.Visibility.Collapsed;

            // Every NotificationMessage sent through the default messenger reaches this window
            // until OnClosed unregisters it.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));

            this.loginTopImage.Source = GUtility.CreateBitmapImage("LoginTop.png");
            this.loginTitleImage.Source = GUtility.CreateBitmapImage("LoginTitle.png");
            string proid = GUtility.KISProductID;
            // One product ID shows BtnLogin_Pro, and two others show BtnLogin_SM. Any other ID
            // leaves both buttons as the XAML sets them.
            if (proid == "S1S052S002")
            {
                this.BtnLogin_Pro.Visibility = System.Windows.Visibility.Visible;
                this.BtnLogin_SM.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (proid == "S1S052S001" || proid == "S1S052S004")
                {
                    this.BtnLogin_Pro.Visibility = System.Windows.Visibility.Collapsed;
                    this.BtnLogin_SM.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops later notifications from acting on a window that has closed.
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }
        /// <summary>
        /// 监听通知消息
        /// </summary>
        /// <param name="msg"></param>
        void OnNotificationMessage(NotificationMessage msg)
        {
            // Dispatcher.Invoke runs the handler on the UI thread and blocks the sender until it
            // returns, including while any dialog opened below stays open. The notification text
            // is passed in as the lambda's argument.
            Dispatcher.Invoke(new Action<string>((string showWinName) =>
            {
                ChromeWindowEx tipWindow = null;
                // Matching is by exact, case-sensitive string. Unknown texts fall through and do
                // nothing.
                switch (showWinName)
                {
                    case "LOGIN_COMMON":
                        this.LoadingVisi = System.Windows.Visibility.Collapsed;
                        System.Windows.Input.Cursor cursor = System.Windows.Input.Cursors.Hand;
                        this.Cursor = cursor;
                        break;
                    case "LOGINLOADING":
                        sp_logintemp.Visibility = System.Windows.Visibility.Collapsed;
                        sp_login.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "LOGINING":
                        this.LoadingVisi = System.Windows.Visibility.Visible;
                        System.Windows.Input.Cursor cursor2 = System.Windows.Input.Cursors.Wait;
                        this.Cursor = cursor2;
                        break;
                    case "CLOSE_LOGIN":
                        Close();
                        break;
                    case "MOVEINPUTFOCUSTO_LOGINNAME":
                        this.LoginName.Focus();
                        break;
                    case "MOVEINPUTFOCUSTO_PASSWORD":
                        this.LoginPWD.Focus();
                        break;
                    case "OPENMAIN_NOTCLOSELOGIN":
                        // Hide is used instead of Close, so this window and its messenger
                        // subscription stay alive while the main window is open.
                        this.Hide();
                        MainWindow mainWin = new MainWindow();
                        mainWin.Show();
                        // The resource key is the product prefix followed by "NotifyIcon".
                        // FindResource throws if no resource has that key.
                        App.AppNotifyIcon = (H.NotifyIcon.TaskbarIcon)FindResource(GUtility.GetProductPre() + "NotifyIcon");
                        App.AppNotifyIcon.ForceCreate(false);
                        // DisText(0) is used as a format string whose only argument is the product
                        // name.
                        App.AppNotifyIcon.ToolTipText = string.Format(GUtility.DisText(0), EncryptGUtility.BizProductInfo.Name);
                        break;
                    case "OPEN_CREATEORG":
                        tipWindow = new CreateUserOrgWindow();
                        break;
                    case "OPEN_SELECTLOGINORG":
                        tipWindow = new SelectLoginOrgWindow();
                        break;
                    case "SHOW_RETRIEVEPWD":
                        tipWindow = new RetrievePWDWindow(this.LoginName.Text);
                        break;
                    case "SHOW_OFFLINELOGINPWD":
                        tipWindow = new OffLineLoginPwdWindow();
                        break;
                    case "SHOW_PRODUCTCONFIRM":
                        tipWindow = new ProductConfirmWindow();
                        break;
                    case "REGISTER_KCLOUDPASS":
                        tipWindow = new KCloudRegisterWindow("0");
                        break;
                }
                // Only the dialog cases set tipWindow. Owner ties the dialog to this window, and
                // ShowDialog does not return until the dialog closes.
                if (tipWindow != null)
                {
                    tipWindow.Owner = this;
                    tipWindow.ShowDialog();
                }
            }), msg.Notification);
        }
        #region
        /// <summary>
        /// The window handle exists only from this point on, so the hook is added here and not in
        /// the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AddHook(WndProc);
            }
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // When this message arrives, a minimized window returns to Normal. handled stays
                // false and zero is returned, so the message is still processed as usual.
                if (msg == 0x4A)//外部启动时，最小化最大化设置
                {
                    if (this.WindowState == System.Windows.WindowState.Minimized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so nothing is thrown back into message
                // processing.
                GUtility.WriteSerLog(ex.Message);
            }
            return IntPtr.Zero;
        }
        // PasswordBox.Password cannot be bound; the typed password goes to the view model here.
        private void LoginPWD_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).LoginPWD = this.LoginPWD.Password;
        }
        private void LoginPWD_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets the next keystrokes replace the existing password.
            this.LoginPWD.SelectAll();
        }

        #endregion
    }
}
