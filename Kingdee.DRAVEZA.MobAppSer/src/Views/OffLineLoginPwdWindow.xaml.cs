/*
 * Code-behind for the offline login password window. It registers its view model, focuses the
 * password box, and closes itself when the CLOSE_OFFLINELOGINPWD notification arrives through the
 * MvvmLight Messenger.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// OffLineLoginPwdWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OffLineLoginPwdWindow : ChromeWindowEx
    {
        public OffLineLoginPwdWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.OffLineLoginPwdViewModel);
            InitializeComponent();
            txtAdminPwd.Focus();
            Messenger.Default.Register<NotificationMessage>(this,
                (msg) =>
                    OnNotificationMessage(msg)
              );
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Ending the Messenger subscription stops a closed window from reacting to later
            // notifications.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        // PasswordBox.Password cannot be bound; the typed password goes to the view model here.
        private void txtAdminPwd_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            ((OffLineLoginPwdViewModel)DataContext).AdminPwd = txtAdminPwd.Password;
        }

        #region 消息
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                // Every NotificationMessage sent through the default Messenger reaches this
                // handler, so any other notification text is ignored.
                case "CLOSE_OFFLINELOGINPWD":
                    this.Close();
                    break;
            }
            return null;
        }
        #endregion
    }
}
