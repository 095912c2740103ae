/*
 * Shows the about dialog. The constructor registers the AboutMeViewModel with ViewModelLocator
 * before InitializeComponent, then subscribes to messenger notifications. The window closes itself
 * when an "ABOUT_OK" notification arrives and drops its subscription once it has closed.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
    using Kingdee.DRAVEZA.MobAppSer.ViewModel;
    using System;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    /// <summary>
    /// AboutMeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutMeWindow : ChromeWindowEx
    {
        public AboutMeWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.AboutMeViewModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unregistering stops later notifications from reaching a window that has already
            // closed.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch(msg.Notification)
            {
                case "ABOUT_OK":
                    this.Close();
                    break;
                default:
                    break;
            }
            // The registered lambda discards this return value.
            return null;
        }
    }
}
