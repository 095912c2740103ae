/*
 * Shows a download window for a list of cloud files and takes commands from its view model through
 * the MvvmLight default Messenger. The constructor registers the view model, builds the XAML,
 * subscribes to NotificationMessage and then sends the file list with the "KCloudDownLoad" token.
 * OnNotificationMessage closes the window or switches the cursor, depending on the notification
 * string. OnClosed unsubscribes, so the messenger stops delivering to a closed window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    /// <summary>
    /// KCloudDownLoadWindow.xaml 的交互逻辑
    /// </summary>
    public partial class KCloudDownLoadWindow : ChromeWindowEx {

        /// <summary>
        ///  构造函数
        /// </summary>
        public KCloudDownLoadWindow(List<CloudFileInfo> infolist) {
            // Runs before InitializeComponent, so the model is already registered when the XAML is
            // loaded.
            ViewModelLocator.RegisterModel(ModelType.KCloudDownLoadModel);
            InitializeComponent();
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this,
                msg => OnNotificationMessage(msg));
            // Sent last, after the window is subscribed and its XAML is built; the list goes out
            // as a plain object under the "KCloudDownLoad" token.
            ViewModelHelper.SendOpMessage<object>(infolist, "KCloudDownLoad");
        }

        /// <summary>
        /// 消息通知方法
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg) {
            string notification = msg.Notification;
            // Every window registered for NotificationMessage receives every such message, so
            // unknown strings simply fall through and are ignored.
            switch (notification) {
                case ("CLOSE_KCLOUDDOWNLOADWINDOW"): {
                        base.Close();
                        break;
                    }
                case ("ACCT_WAITING"): {
                        // A wait cursor is set while the view model signals busy work;
                        // "ACCT_COMMON" switches it to the hand cursor, not the default arrow.
                        base.Cursor = Cursors.Wait;
                        break;
                    }
                case ("ACCT_COMMON"): {
                        base.Cursor = Cursors.Hand;
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// 窗体关闭的触发事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Without this the default Messenger would keep a registration for this window after
            // it closes and go on routing messages to it.
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this);
        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e) {
            // This uses the WinForms folder browser inside a WPF window; the using block disposes
            // it after the dialog closes.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog()) {
                // Starts browsing at the path currently in the text box; if the user cancels, the
                // text is left unchanged.
                dialog.SelectedPath = this.txtBKDir.Text;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK) {
                    string path = dialog.SelectedPath;
                    this.txtBKDir.Text = path;
                }
            }
        }
    }
}
