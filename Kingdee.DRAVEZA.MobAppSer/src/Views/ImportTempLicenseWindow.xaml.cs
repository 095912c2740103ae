/*
 * Code-behind for the import-temporary-license window: it registers its view model with
 * ViewModelLocator, closes itself when a "CLOSE_IMPORTLIC" notification arrives, and unregisters
 * from the messenger once it has closed.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// ImportTempLicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImportTempLicenseWindow : ChromeWindowEx
    {
        public ImportTempLicenseWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.ImportTempLicenseModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, msg => { OnNotificationMessage(msg); });

        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering after close stops later notifications from reaching the handler of a
            // window that is already closed.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }
        
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_IMPORTLIC":
                    this.Close();
                    break;
            }
            return null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
