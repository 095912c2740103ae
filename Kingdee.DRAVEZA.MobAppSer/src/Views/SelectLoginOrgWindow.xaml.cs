/*
 * Shows the login-organization selection window and closes it when its view model sends the
 * "CLOSE_SELECTLOGINORG" notification through the MvvmLight default Messenger. The view model is
 * registered before InitializeComponent, and the subscription is removed when the window closes.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    /// <summary> 选择登录组织界面
    /// SelectLoginOrgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectLoginOrgWindow : ChromeWindowEx {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectLoginOrgWindow() {
            ViewModelLocator.RegisterModel(ModelType.SelectLoginOrgViewModel);
            InitializeComponent();

            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this,
                msg => OnNotificationMessage(msg));
        }

        protected override void OnClosed(System.EventArgs e) {
            // Unregisters before base.OnClosed, so no further notification can reach this window
            // while it is shutting down.
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// 消息通知方法
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg) {
            string notification = msg.Notification;
            // Any other notification string is ignored, because every registered window receives
            // each NotificationMessage.
            switch (notification) {
                case ("CLOSE_SELECTLOGINORG"): {
                        base.Close();
                        break;
                    }
            }
            return null;
        }
    }
}
