/*
 * Code-behind that registers the UnRegisterAcct view model before loading the XAML. It closes the
 * window when a CLOSE_ACCTUSERSETWINDOW notification arrives on the default messenger.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.Common;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    public partial class UnRegisterAcctWindow:ChromeWindowEx
    {
        public UnRegisterAcctWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.UnRegisterAcctModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
        }
        /// <summary>
        /// Any other notification is ignored, and null is returned.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_ACCTUSERSETWINDOW":
                    this.Close();
                    break;
            }
            return null;
        }
    }
}
