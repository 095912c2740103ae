/*
 * Drives a window for starting a cloud backup: the constructor binds it to a CloudHandBakModel
 * from the SimpleIoc container, subscribes to NotificationMessage broadcasts and then passes its
 * argument on through GUtility.SendOpMessage. Later notifications switch the controls between an
 * idle state and a running state, or close the window, always by way of the window's dispatcher.
 * The subscription is dropped in OnClosed.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Shell;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 云备份窗口
    /// </summary>
    public partial class CloudHandBakWindow : ChromeWindowEx
    {
        public CloudHandBakWindow(object acctinfo)
        {
            // The model is registered and fetched before InitializeComponent, so the XAML bindings
            // already see the DataContext when they first load.
            SimpleIoc.Default.Register<CloudHandBakModel>();
            DataContext = SimpleIoc.Default.GetInstance<CloudHandBakModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => { this.OnNotificationMessage(msg); });

            // This is sent last, after the DataContext and the message handler are both in place.
            GUtility.SendOpMessage<object>(acctinfo, "LoadCDBackWindow");
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            if (msg.Notification == "CLOUDDISK_START")
            {
                // Dispatcher.Invoke runs the control changes on the window's own thread and blocks
                // the sender until they are done; the empty string only fills the Action<string>
                // parameter and is not used.
                this.Dispatcher.Invoke(new Action<string>(
                    inMsg =>
                    {
                        this.btnStartBK.IsEnabled = false;
                        this.btnCancelBK.Visibility = Visibility.Visible;
                        this.txtAcctName.IsEnabled = false;
                        this.btnDir.IsEnabled = false;
                        this.pg.Visibility = Visibility.Visible;
                    }), "");
                return;
            }
            // Notification names are compared exactly; any other text falls through and is
            // ignored.
            if (msg.Notification == "CloudDisk_Close")
            {
                this.Dispatcher.Invoke(new Action<string>(
                    inMsg =>
                    {
                        this.Close();
                    }), "");
                return;
            }
            else if (msg.Notification == "CloudDisk_Reset")
            {
                this.Dispatcher.Invoke(new Action<string>(
                    inMsg =>
                    {
                        this.btnStartBK.IsEnabled = true;
                        this.btnCancelBK.Visibility = Visibility.Collapsed;
                        this.txtAcctName.IsEnabled = true;
                        this.btnDir.IsEnabled = true;
                        this.pg.Visibility = Visibility.Collapsed;
                    }), "");
                return;
            }
        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.SelectedPath = this.txtBKDir.Text;
                // The window is dimmed while the modal folder dialog is open. Only OK replaces the
                // path, so Cancel keeps the old text.
                this.Opacity = 0.4d;
                var result = dlg.ShowDialog();
                this.Opacity = 1d;
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtBKDir.Text = dlg.SelectedPath;
                }
            }
        }

        private void btnCancelBK_Click(object sender, RoutedEventArgs e)
        {
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1d;
                this.Owner.Activate();
            }
            Window wind = Window.GetWindow(this);
            SystemCommands.CloseWindow(wind);
        }
    }
}
