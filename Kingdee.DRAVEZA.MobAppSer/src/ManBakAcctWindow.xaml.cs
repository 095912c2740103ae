/*
 * Acts as the hub for manual and automatic account backup. It resolves its view model from the
 * container and subscribes to both plain and object-carrying notifications. Each notification
 * either toggles the loading indicator, locks the cloud auto-backup area or opens a child window
 * modally with this window as owner. Object-carrying notifications pass their Content to the child
 * window's constructor.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;


namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Manually Backup Acct Window
    /// </summary>
    public partial class ManBakAcctWindow : ChromeWindowEx
    {
        public ManBakAcctWindow()
        {
            SimpleIoc.Default.Register<ManBakAcctModel>();
            // The DataContext is assigned before InitializeComponent so the bindings resolve
            // against the model when the window first loads.
            DataContext = SimpleIoc.Default.GetInstance<ManBakAcctModel>();
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, OnNotificationMessage);
            // The two registrations call different OnNotificationMessage overloads, chosen by the
            // message type: one for plain notifications and one for notifications carrying an
            // object.
            Messenger.Default.Register<NotificationMessage<object>>(this, OnNotificationMessage);
        }

        /// <summary>
        /// 关闭时,注销所有消息接收
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Unregistering here keeps the messenger from opening child windows or changing
            // controls on this window after it has closed.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }

        // 处理消息
        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case AcctGUtility.Show_ManBakAcct_Loading:
                    this.ShowManBakAcctLoading(true);
                    break;
                case AcctGUtility.Hide_ManBakAcct_Loading:
                    this.ShowManBakAcctLoading(false);
                    break;
                case AcctGUtility.Show_CloudHandBakList:
                    CloudHandBakListWindow win1 = new CloudHandBakListWindow();
                    win1.Owner = this;
                    // ShowDialog blocks this handler until the child window closes, so a later
                    // notification is handled only after that.
                    win1.ShowDialog();
                    break;
                case AcctGUtility.Show_CloudAutoBakList:
                    CloudAutoBakListWindow win = new CloudAutoBakListWindow();
                    win.Owner = this;
                    win.ShowDialog();
                    break;
                case AcctGUtility.Lock_GDCloudautoBak:
                    // Besides disabling the area, its opacity is lowered to 0.4 to show that it is
                    // locked. Nothing in this window turns it back on.
                    this.GDCloudautoBak.IsEnabled = false;
                    this.GDCloudautoBak.Opacity = 0.4;
                    break;
                case AcctGUtility.Show_LocalBatchAutoBakAcctSet:
                    LocalBatchAutoBackupSetWindow setLbbPage = new LocalBatchAutoBackupSetWindow();
                    setLbbPage.Owner = this;
                    setLbbPage.ShowDialog();
                    break;
            }
        }

        private void ShowManBakAcctLoading(bool visi)
        {
            this.Dispatcher.Invoke(new Action<bool>(delegate(bool tempVisi)
            {
                // Hidden keeps the indicator's layout space when it is not shown, whereas the list
                // window uses Collapsed.
                this.LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Hidden;
            }), visi);
        }
      
        // 处理消息
        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            ChromeWindowEx win=null;
            switch (msg.Notification)
            {
                case AcctGUtility.Show_LocalAcctBak:
                    // Every case opens its child window modally with this window as owner. The
                    // message Content is forwarded as the child's constructor argument, and
                    // LocalAcctBakWindow also receives 0.
                    win = new LocalAcctBakWindow(msg.Content,0);
                    win.Owner = this;
                    win.ShowDialog();                    
                    break;
                case AcctGUtility.Show_LocalAutoBackAcctSet:
                    win = new LocalAutoBackupSetWindow(msg.Content);
                    win.Owner = this;
                    win.ShowDialog();
                    break;
                case AcctGUtility.Show_CloudAutoBackupSet:
                    win = new CloudAutoBackupSetWindow(msg.Content);
                    win.Owner = this;
                    win.ShowDialog();
                    break;
                case AcctGUtility.Show_CloudHandBak:
                    win = new CloudHandBakWindow(msg.Content);
                    win.Owner = this;
                    win.ShowDialog();
                    break;
            }
        }      
    }
}
