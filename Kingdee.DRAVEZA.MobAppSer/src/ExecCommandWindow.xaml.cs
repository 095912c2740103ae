/*
 * Hosts the ExecCommandModel view model in a window that listens for messenger notifications from
 * construction until it closes. Depending on the notification string, it closes itself or switches
 * between the wait and hand cursors.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// ExecCommandWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExecCommandWindow : ChromeWindowEx
    {
        public ExecCommandWindow(object temp)
        {
            SimpleIoc.Default.Register<ExecCommandModel>();
            DataContext = SimpleIoc.Default.GetInstance<ExecCommandModel>();
            this.InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => this.OnNotificationMessage(msg));
            // Sent last, once the view model is bound and the window is already registered,
            // passing the caller's object through unchanged.
            GUtility.SendOpMessage(temp, "Load_ExecSQLWindow");
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            // Notification strings not listed here are ignored.
            switch (msg.Notification)
            {
                case "CLOSE_EXECSQL":
                    this.Close();
                    break;
                case "ACCT_WAITING":
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    break;
                case "ACCT_COMMON":
                    this.Cursor = System.Windows.Input.Cursors.Hand;
                    break;
                default:
                    break;
            }
        }
    }
}
