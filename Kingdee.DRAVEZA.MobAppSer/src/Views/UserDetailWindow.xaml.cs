/*
 * Code-behind of a three-step user detail dialog that is driven almost entirely by MVVM Light
 * Messenger notifications. The constructor registers the view model, loads the XAML, broadcasts
 * the user to edit, then subscribes to plain and string-carrying notifications; OnClosed removes
 * both subscriptions. Notification strings switch the verification-code countdown, the plain or
 * masked password box, the visible step panel with its Prev/Next/Save buttons, and the update or
 * new-user layout.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// UserDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserDetailWindow : ChromeWindowEx
    {
        public UserDetailWindow(object userInfo)
        {
            // Runs before InitializeComponent, so XAML resolving the view model through
            // ViewModelLocator is loaded after this registration.
            ViewModelLocator.RegisterModel(ModelType.UserDetailViewModel);
            InitializeComponent();

            // A null argument skips binding and leaves the fields empty; any non-null argument
            // that is not a UserManInfo throws InvalidCastException.
            if (userInfo != null) this.BindUser((UserManInfo)userInfo);
            txtUserPhone.Focus();
            // 关闭界面通知
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this,
                (msg) => OnNotificationMessage(msg));

            // 切换步骤响应通知
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<string>>(this,
                (msg) => OnNotificationMessage(msg));
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="userInfo"></param>
        private void BindUser(UserManInfo userInfo)
        {
            UserDetailInfoNotification msg = new UserDetailInfoNotification();
            msg.UserDetailInfo = userInfo;
            // The default Messenger delivers synchronously, and this window has not yet registered
            // its own handlers, so any notification sent back during this call does not reach it.
            Messenger.Default.Send<UserDetailInfoNotification>(msg);
        }

        // PasswordBox.Password cannot be bound; the typed password goes to the view model here.
        private void pbUserPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((UserDetailViewModel)DataContext).Password = pbUserPwd.Password;
        }

        /// <summary>
        /// 窗体关闭接口
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Removes both subscriptions made in the constructor so a closed window stops reacting
            // to notifications still sent on the shared default Messenger.
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this);
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage<string>>(this);
        }

        /// <summary>
        /// 界面通知响应
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            // Every NotificationMessage on the default Messenger arrives here, so these strings
            // must be unique across the application; unknown ones are ignored and the null return
            // is unused.
            switch (msg.Notification)
            {
                case "CLOSE_USERDETAILD":
                    this.Close();
                    break;
                // Starts the resend wait: focus moves to the code box, the countdown shows and the
                // send button is disabled until SHOW_UDSENDCODE reverses both.
                case "HIDE_UDSENDCODE":
                    this.txtCloudAdminVerCode.Focus();
                    tbCountdown.Visibility = Visibility.Visible;
                    this.btnSendVerCode.IsEnabled = false;
                    break;
                case "SHOW_UDSENDCODE":
                    tbCountdown.Visibility = Visibility.Collapsed;
                    this.btnSendVerCode.IsEnabled = true;
                    break;
                // Swaps the plain-text box in for the PasswordBox; HIDE_UDPWD swaps them back.
                case "SHOW_UDPWD":
                    this.txtUserPwd.Visibility = Visibility.Visible;
                    this.pbUserPwd.Visibility = Visibility.Collapsed;
                    break;
                case "HIDE_UDPWD":
                    this.txtUserPwd.Visibility = Visibility.Collapsed;
                    this.pbUserPwd.Visibility = Visibility.Visible;
                    break;
            }
            return null;
        }

        /// <summary>
        /// 切换步骤响应通知
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage<string> msg)
        {
            // The message content carries the number of the step being left, as a string.
            switch (msg.Notification)
            {
                case "USERDETAILD_NEXT":
                    this.DoNext(msg.Content);
                    break;
                case "USERDETAILD_PRE":
                    this.DoPre(msg.Content);
                    break;
                case "USERDETAILD_UPDATE":
                    this.DoUpdate();
                    break;
                case "USERDETAILD_NEW":
                    this.DoNew();
                    break;
            }
            return null;
        }

        /// <summary>
        /// Exactly one panel and its _img twin stay visible. From step "1" it moves to the
        /// base-info panel with Prev and Next; from "2" to the update-admin panel, where Save
        /// replaces Next. Other values change nothing.
        /// </summary>
        private void DoNext(string step)
        {
            if (step == "1")
            {
                this.GBaseInfo_img.Visibility = Visibility.Visible;
                this.GBaseInfo.Visibility = Visibility.Visible;
                this.GAdminPhone.Visibility = Visibility.Collapsed;
                this.GAdminPhone_img.Visibility = Visibility.Collapsed;
                this.GUpdateAdmin.Visibility = Visibility.Collapsed;
                this.GUpdateAdmin_img.Visibility = Visibility.Collapsed;

                this.btPre.Visibility = Visibility.Visible;
                this.btNext.Visibility = Visibility.Visible;
                this.btSave.Visibility = Visibility.Collapsed;
            }
            else if (step == "2")
            {
                this.GUpdateAdmin.Visibility = Visibility.Visible;
                this.GUpdateAdmin_img.Visibility = Visibility.Visible;
                this.GAdminPhone.Visibility = Visibility.Collapsed;
                this.GAdminPhone_img.Visibility = Visibility.Collapsed;
                this.GBaseInfo_img.Visibility = Visibility.Collapsed;
                this.GBaseInfo.Visibility = Visibility.Collapsed;

                this.btNext.Visibility = Visibility.Collapsed;
                this.btPre.Visibility = Visibility.Visible;
                this.btSave.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// From step "2" it returns to the admin-phone panel, the first step, so Prev is hidden;
        /// from "3" it returns to the base-info panel with Prev and Next. Other values change
        /// nothing.
        /// </summary>
        private void DoPre(string step)
        {
            if (step == "2")
            {
                this.GAdminPhone.Visibility = Visibility.Visible;
                this.GAdminPhone_img.Visibility = Visibility.Visible;
                this.GUpdateAdmin.Visibility = Visibility.Collapsed;
                this.GUpdateAdmin_img.Visibility = Visibility.Collapsed;
                this.GBaseInfo_img.Visibility = Visibility.Collapsed;
                this.GBaseInfo.Visibility = Visibility.Collapsed;

                this.btNext.Visibility = Visibility.Visible;
                this.btPre.Visibility = Visibility.Collapsed;
                this.btSave.Visibility = Visibility.Collapsed;
            }
            else if (step == "3")
            {
                this.GBaseInfo_img.Visibility = Visibility.Visible;
                this.GBaseInfo.Visibility = Visibility.Visible;
                this.GAdminPhone.Visibility = Visibility.Collapsed;
                this.GAdminPhone_img.Visibility = Visibility.Collapsed;
                this.GUpdateAdmin.Visibility = Visibility.Collapsed;
                this.GUpdateAdmin_img.Visibility = Visibility.Collapsed;

                this.btNext.Visibility = Visibility.Visible;
                this.btPre.Visibility = Visibility.Visible;
                this.btSave.Visibility = Visibility.Collapsed;
            }
        }

        private void DoUpdate()
        {
            this.sp_userName.Visibility = Visibility.Collapsed;
            // Hidden keeps the sex row's layout space while the other two rows are Collapsed and
            // give up theirs.
            this.sp_userSex.Visibility = Visibility.Hidden;
            this.labName.Visibility = Visibility.Collapsed;
        }

        private void DoNew()
        {
            // Restores the three rows that DoUpdate hides, for entering a new user.
            this.sp_userName.Visibility = Visibility.Visible;
            this.sp_userSex.Visibility = Visibility.Visible;
            this.labName.Visibility = Visibility.Visible;
        }
    }
}
