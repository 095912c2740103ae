/*
 * Code-behind for a cloud-account registration window bound to a KCloudRegisterViewModel from
 * SimpleIoc. The view model cannot reach the password box, so the PasswordChanged handler copies
 * the password over. Messenger notifications toggle the send-code button and countdown, swap the
 * plain and masked password fields, or close the window. Messages are handled from construction
 * until OnClosed unregisters them.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// KCloudRegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class KCloudRegisterWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public KCloudRegisterWindow(string isFromMain)
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<KCloudRegisterViewModel>();
            DataContext = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<KCloudRegisterViewModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) =>
            {
                OnNotificationMessage(msg);
            });
            // The caller's isFromMain string is placed in tbIsFromMain's text, and the agreement
            // box starts checked.
            tbIsFromMain.Text = isFromMain;
            chkAgreeKD.IsChecked = true;
            txtCloudAdminName.Focus();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        // PasswordBox.Password cannot be bound; the typed password goes to the view model here.
        private void pbCloudAdmin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((KCloudRegisterViewModel)DataContext).CloudAdminPassWord = pbCloudAdmin.Password;
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "HIDE_REGSENDCODE":
                    // This case focuses the code box before it disables the send button and shows
                    // the countdown.
                    txtCloudAdminVerCode.Focus();
                    ShowRegSendCode(false);
                    break;
                case "SHOW_REGSENDCODE":
                    ShowRegSendCode(true);
                    break;
                case "CLOSE_REGISTER":
                    this.Close();
                    break;
                case "SHOW_REGPWD":
                    ShowRegPwd(true);
                    break;
                case "HIDE_REGPWD":
                    ShowRegPwd(false);
                    break;
            }
        }
        private void ShowRegSendCode(bool visi)
        {
            // With visi true the countdown is collapsed and the send button is enabled; with false
            // the countdown shows and the button is disabled.
            tbCountdown.Visibility = visi ? Visibility.Collapsed : Visibility.Visible;
            btnSendVerCode.IsEnabled = visi;
        }
        private void ShowRegPwd(bool visi)
        {
            // After either call exactly one of the two password fields is visible: true shows the
            // plain text box, false shows the masked PasswordBox.
            txtCloudAdmin.Visibility = visi ? Visibility.Visible : Visibility.Collapsed;
            pbCloudAdmin.Visibility = visi ? Visibility.Collapsed : Visibility.Visible;
        }

    }
}
