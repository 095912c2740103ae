/*
 * Code-behind for a three-step password-recovery wizard: phone or email, then verification code,
 * then new password. Plain messenger notifications toggle the send-code countdown, swap the
 * password fields or close the window. String notifications carry the current step, which DoNext
 * and DoPre turn into panel and button visibility. Both registrations last until OnClosed removes
 * them.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// RetrievePWDWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RetrievePWDWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public RetrievePWDWindow(string loginName)
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<RetrievePWDViewModel>();
            DataContext = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<RetrievePWDViewModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) =>
            {
                OnNotificationMessage(msg);
            });
            // Messenger delivers by exact message type, so NotificationMessage<string> needs its
            // own registration here and its own unregistration in OnClosed.
            Messenger.Default.Register<NotificationMessage<string>>(this, (msg) =>
            {
                OnNotificationMessage(msg);
            });

            if (Regex.IsMatch(loginName, "1[3|5|7|8|][0-9]{9}"))
            {
                txtCloudAdminPhoneOrEmail.Text = loginName;
            }
            txtCloudAdminPhoneOrEmail.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                // This case focuses the code box, shows the countdown and disables the send
                // button; SHOW_RETPWDSENDCODE reverses the last two.
                case "HIDE_RETPWDSENDCODE":
                    txtCloudAdminVerCode.Focus();
                    this.tbCountdown.Visibility = Visibility.Visible;
                    this.btnSendVerCode.IsEnabled = false;
                    break;
                case "SHOW_RETPWDSENDCODE":
                    this.tbCountdown.Visibility = Visibility.Collapsed;
                    this.btnSendVerCode.IsEnabled = true;
                    break;
                case "CLOSE_RETRIEVE":
                    this.Close();
                    break;
                case "SHOW_REPWD":
                    // SHOW_REPWD shows the password as plain text and HIDE_REPWD returns to the
                    // masked box; exactly one of the two is visible after either case.
                    this.txtUserPwd.Visibility = Visibility.Visible;
                    this.pbUserPwd.Visibility = Visibility.Collapsed;
                    break;
                case "HIDE_REPWD":
                    this.txtUserPwd.Visibility = Visibility.Collapsed;
                    this.pbUserPwd.Visibility = Visibility.Visible;
                    break;
            }
        }
        // PasswordBox.Password cannot be bound; the typed password goes to the view model here.
        private void pbUserPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((RetrievePWDViewModel)DataContext).CloudAdminPassWord = pbUserPwd.Password;
        }

        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            switch (msg.Notification)
            {
                // Content holds the step the user is on; other notifications and step values are
                // ignored.
                case "RETPWD_NEXT":
                    DoNext(msg.Content);
                    break;
                case "RETPWD_PRE":
                    DoPre(msg.Content);
                    break;
            }
        }

        /// <summary>
        /// "1" moves from the phone/email panel to the code panel with Back and Next, and "2" moves
        /// from the code panel to the password panel, where Save replaces Next. Each branch sets
        /// every panel, image and button, so the result does not depend on what was showing before.
        /// </summary>
        private void DoNext(string step)
        {
            if (step == "1")
            {
                GPhoneOrEmail.Visibility = Visibility.Collapsed;
                GPhoneOrEmail_img.Visibility = Visibility.Collapsed;

                txtCloudAdminVerCode.Focus();
                GVerCode.Visibility = Visibility.Visible;
                GVerCode_img.Visibility = Visibility.Visible;

                GRetrieve.Visibility = Visibility.Collapsed;
                GRetrieve_img.Visibility = Visibility.Collapsed;

                btPre.Visibility = Visibility.Visible;
                btNext.Visibility = Visibility.Visible;
                btSave.Visibility = Visibility.Collapsed;
            }
            else if (step == "2")
            {
                GPhoneOrEmail.Visibility = Visibility.Collapsed;
                GPhoneOrEmail_img.Visibility = Visibility.Collapsed;

                GVerCode.Visibility = Visibility.Collapsed;
                GVerCode_img.Visibility = Visibility.Collapsed;

                GRetrieve.Visibility = Visibility.Visible;
                GRetrieve_img.Visibility = Visibility.Visible;
                pbUserPwd.Focus();

                btPre.Visibility = Visibility.Visible;
                btNext.Visibility = Visibility.Collapsed;
                btSave.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// "2" returns to the phone/email panel with Back hidden, and "3" returns to the code panel
        /// with Back and Next. Other values change nothing.
        /// </summary>
        private void DoPre(string step)
        {
            if (step == "2")
            {
                GPhoneOrEmail.Visibility = Visibility.Visible;
                GPhoneOrEmail_img.Visibility = Visibility.Visible;
                txtCloudAdminPhoneOrEmail.Focus();

                GVerCode.Visibility = Visibility.Collapsed;
                GVerCode_img.Visibility = Visibility.Collapsed;

                GRetrieve.Visibility = Visibility.Collapsed;
                GRetrieve_img.Visibility = Visibility.Collapsed;

                btPre.Visibility = Visibility.Collapsed;
                btNext.Visibility = Visibility.Visible;
                btSave.Visibility = Visibility.Collapsed;
            }
            else if (step == "3")
            {
                GPhoneOrEmail.Visibility = Visibility.Collapsed;
                GPhoneOrEmail_img.Visibility = Visibility.Collapsed;
                txtCloudAdminVerCode.Focus();

                GVerCode.Visibility = Visibility.Visible;
                GVerCode_img.Visibility = Visibility.Visible;

                GRetrieve.Visibility = Visibility.Collapsed;
                GRetrieve_img.Visibility = Visibility.Collapsed;

                btPre.Visibility = Visibility.Visible;
                btNext.Visibility = Visibility.Visible;
                btSave.Visibility = Visibility.Collapsed;
            }
        }
    }
}
