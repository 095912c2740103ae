/*
 * Code-behind for a window that picks the organisation to log into, bound to a
 * SelectLoginOrgViewModel from SimpleIoc. It reacts to messenger notifications only by closing on
 * CLOSE_SELECTLOGINORG, and it stops listening once OnClosed unregisters it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// SelectLoginOrgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectLoginOrgWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public SelectLoginOrgWindow()
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SelectLoginOrgViewModel>();
            DataContext = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<SelectLoginOrgViewModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) =>
            {
                OnNotificationMessage(msg);
            });
            this.Title = "选择登录企业";
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            // Every notification goes through Dispatcher.Invoke, so Close runs on the UI thread
            // while the sender waits for it to return; any other string does nothing.
            this.Dispatcher.Invoke(new Action<string>((notification) =>
            {
                if (notification == "CLOSE_SELECTLOGINORG")
                {
                    this.Close();
                }
            }), msg.Notification);
        }
    }
}
