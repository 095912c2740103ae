/*
 * Code-behind for a window driven by the ExecCommand view model. It registers the model, loads the
 * XAML, subscribes to messenger notifications and then sends the temp object with a
 * LoadExecSQLWindow operation. CLOSE_EXECSQL closes the window, and ACCT_WAITING and ACCT_COMMON
 * switch between the wait and hand cursors.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.Common;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    public partial class ExecCommandWindow : ChromeWindowEx
    {
        public ExecCommandWindow(object temp)
        {
            ViewModelLocator.RegisterModel(ModelType.ExecCommandModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
            ViewModelHelper.SendOpMessage<Object>(temp, "LoadExecSQLWindow");
        }

        /// <summary>
        /// Notifications not listed are ignored, and the return value is always null.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_EXECSQL":
                    this.Close();
                    break;
                case "ACCT_WAITING":
                    this.Cursor = Cursors.Wait;
                    break;
                case "ACCT_COMMON":
                    this.Cursor = Cursors.Hand;
                    break;
            }
            return null;
        }
    }
}
