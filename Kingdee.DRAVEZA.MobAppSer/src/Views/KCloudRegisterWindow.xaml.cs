/*
 * Code-behind for the cloud registration window. It registers its view model, keeps the caller's
 * flag in a text block, and reacts to Messenger notifications by closing, toggling the
 * verification-code countdown and send button, or swapping a plain text box and a password box.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// KCloudRegister.xaml 的交互逻辑
    /// </summary>
    public partial class KCloudRegisterWindow : ChromeWindowEx
    {
        public KCloudRegisterWindow(string isFromMain)
        {
            // The view model is registered before InitializeComponent loads the XAML.
            ViewModelLocator.RegisterModel(ModelType.KCloudRegisterViewModel);

            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));

            // The caller's flag is only stored as the text of tbIsFromMain.
            tbIsFromMain.Text = isFromMain;

            this.txtCloudAdminName.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unregistering stops a closed window from still receiving notifications.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        #region 消息处理
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_REGISTER":
                    base.Close();
                    break;
                // While a code is pending, the countdown shows and the send button is disabled;
                // HIDE_REGSENDCODE undoes both.
                case "SHOW_REGSENDCODE":
                    tbCountdown.Visibility = Visibility.Visible;
                    this.txtCloudAdminVerCode.Focus();
                    this.btnSendVerCode.IsEnabled = false;
                    break;
                case "HIDE_REGSENDCODE":
                    tbCountdown.Visibility = Visibility.Collapsed;
                    this.btnSendVerCode.IsEnabled = true;
                    break;
                // The two password messages swap which of the text box and the password box is
                // visible.
                case "SHOW_REGPWD":
                    txtCloudAdmin.Visibility = Visibility.Visible;
                    pbCloudAdmin.Visibility = Visibility.Collapsed;
                    break;
                case "HIDE_REGPWD":
                    txtCloudAdmin.Visibility = Visibility.Collapsed;
                    pbCloudAdmin.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            return null;
        }
        #endregion
    }
}
