/*
 * Handles a password-change dialog. It registers its view model, focuses the old-password box,
 * copies the three password boxes into the view model on every change, and closes itself on a
 * CLOSE_OFFLINEPWD notification.
 */
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// OffLinePwdWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OffLinePwdWindow : ChromeWindowEx
    {
        public OffLinePwdWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.OffLinePwdViewModel);
            InitializeComponent();
            txtOldPwd.Focus();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }


        /// <summary>
        /// 当离线操作窗口关闭时注销消息
        /// </summary>
        /// <param name="e"></param>
        // PasswordBox.Password cannot be bound; the typed passwords go to the view model here.
        private void Pwd_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // All three values are copied when any one box changes, so the view model always holds
            // the current contents of every box. DataContext must be an OffLinePwdViewModel, or
            // the cast throws.
            OffLinePwdViewModel vm = (OffLinePwdViewModel)DataContext;
            vm.OldPassword = txtOldPwd.Password;
            vm.NewPassword = txtNewPwd.Password;
            vm.NewPassword1 = txtNewPwd1.Password;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering after close stops the messenger from delivering further notifications
            // to the closed window.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            if (msg.Notification == "CLOSE_OFFLINEPWD")
                this.Close();
            return null;
        }
    }
}
