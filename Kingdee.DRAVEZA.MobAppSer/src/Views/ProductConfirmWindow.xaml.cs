/*
 * Code-behind for the product confirmation window. It registers ProductConfirmViewModel with
 * ViewModelLocator before building the XAML and closes itself on a CLOSE_PRODUCTCONFIRM
 * notification.
 */
using System;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// ProductConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProductConfirmWindow : ChromeWindowEx
    {
        public ProductConfirmWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.ProductConfirmViewModel);
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering before base.OnClosed means no further notification reaches a window
            // that is closing.
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_PRODUCTCONFIRM":
                    // Close is called without the Dispatcher, so this notification must be sent on
                    // the window's UI thread.
                    this.Close();
                    break;
            }
            return null;
        }
    }
}
