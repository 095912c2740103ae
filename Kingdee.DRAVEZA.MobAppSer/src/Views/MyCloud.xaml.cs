/*
 * Runs a cloud-file window that keeps a count of checked items in ichk and rewrites the selection
 * text as boxes are checked or unchecked. Plain notifications resync the count from a label after
 * a delete, switch the cursor, and show or hide the loading overlay. A notification that carries
 * an object opens a modal download window for a list of cloud files. Both messenger registrations
 * are made in the constructor and removed in OnClosed.
 */
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System;

using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobAppSer.Models;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
namespace Kingdee.DRAVEZA.MobAppSer.Views {
    /// <summary>
    /// MyCloud.xaml 的交互逻辑
    /// </summary>
    public partial class MyCloud : ChromeWindowEx {
        /// <summary>
        /// Count of checked items, changed by one on each check or uncheck and resynced from
        /// lblCheckCount after a delete.
        /// </summary>
        private int ichk = 0;
        public MyCloud() {
            ViewModelLocator.RegisterModel(ModelType.MyCloudModel);
            InitializeComponent();

            InitList();
            Messenger.Default.Register<NotificationMessage>(this, msg => this.OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage<Object>>(this, obj => OnNotificationMessage(obj));
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
        }

        private void InitList() {
            
        }

        private object OnNotificationMessage(NotificationMessage msg) {
            try {
                switch (msg.Notification) {
                    case "AFTER_DELCLOUDFILE":
                        // If the label is not an integer, int.Parse throws and the empty catch
                        // below swallows it, leaving ichk unchanged.
                        ichk = int.Parse(this.lblCheckCount.Content.ToString());

                        break;

                    case "ACCT_WAITING":
                        this.Cursor = Cursors.Wait;
                        break;

                    case "ACCT_COMMON":
                        this.Cursor = Cursors.Hand;
                        break;

                    case "SHOW_MYCLOUD_LOADING":
                        this.Dispatcher.Invoke(new Action<string>((inMsg) => {
                            this.LoadingVisi = Visibility.Visible;
                        }), "");

                        break;

                    case "HIDE_MYCLOUD_LOADING":
                        this.Dispatcher.Invoke(new Action<string>(( inMsg ) => {
                            this.LoadingVisi = Visibility.Hidden;
                        }), "");

                        break;
                }

            } catch {

            }
            return null;
        }

        private void Check_Clicked( object sender, RoutedEventArgs e ) {
            ichk = ichk + 1;
            // Keeps the text from the first "个" onward and rebuilds the prefix with the new count,
            // so only the number changes.
            int iindex = this.tbSelectInfo.Text.IndexOf("个");
            string sIndex = tbSelectInfo.Text.Substring(iindex);
            this.tbSelectInfo.Text = "已选中" + ichk.ToString() + sIndex;
        }

        private void UnCheck_Clicked( object sender, RoutedEventArgs e ) {
            // Mirrors Check_Clicked, lowering the count by one and rebuilding the same prefix.
            ichk = ichk - 1;
            int iindex = this.tbSelectInfo.Text.IndexOf("个");
            this.tbSelectInfo.Text = "已选中" + ichk.ToString() + this.tbSelectInfo.Text.Substring(iindex);
        }

        private object OnNotificationMessage( NotificationMessage<Object> msg ) {
            switch (msg.Notification) {
                case "SHOW_KCLOUDDOWNLOADWINDOW":
                    // The as cast yields null when the content is not a List<CloudFileInfo>. The
                    // window is owned by this one and shown modally, so this handler blocks until
                    // it closes.
                    KCloudDownLoadWindow dlw = new KCloudDownLoadWindow( ((GenericMessage<Object>)msg).Content as List<CloudFileInfo>);
                    dlw.Owner = this;
                    dlw.ShowDialog();
                    break;
            }
            return null;
        }

    }
}
