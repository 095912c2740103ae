/*
 * Shows the list of cloud auto-backup files and tracks how many rows are checked, using the ichk
 * counter. Each row check or uncheck updates the count text and enables or disables the operation
 * buttons. It also broadcasts "CloudAuto_SetOpBtnsVisible" and keeps the select-all box in step
 * with the rows. The isNeedEvent flag stops the select-all handlers from rebroadcasting when the
 * code changes that box itself. Incoming notifications reset the counter after a delete and show
 * or hide the loading indicator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System;
using Kingdee.DRAVEZA.MobWeb.Enter;


namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Cloud Auto Backup List Window
    /// </summary>
    public partial class CloudAutoBakListWindow : ChromeWindowEx
    {
        //record cnt of the count is checked
        int ichk = 0;

        // Control when SelectAll event be checked
        bool isNeedEvent = true;

        public CloudAutoBakListWindow()
        {
            SimpleIoc.Default.Register<CloudAutoBakListModel>();
            DataContext = SimpleIoc.Default.GetInstance<CloudAutoBakListModel>();
            InitializeComponent();

            // Deletion and loading notifications arrive here, and OnClosed removes the
            // subscription again.
            Messenger.Default.Register<NotificationMessage>(this, OnNotificationMessage);
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                switch (msg.Notification)
                {
                    case AcctGUtility.After_DeleteCloudAutoBakList_File:
                        // After a delete the counter restarts at zero, so later row clicks count
                        // from an empty selection.
                        ichk = 0;
                        break;
                    case AcctGUtility.Show_CloudAutoBakList_Loading:
                        ShowCloudAutoBakListLoading(true);
                        break;
                    case AcctGUtility.Hide_CloudAutoBakList_Loading:
                        ShowCloudAutoBakListLoading(false);
                        break;
                }
            }
            catch
            {
                //无需处理
            }
        }

        // Control LoadingImg Visible
        private void ShowCloudAutoBakListLoading(bool visi)
        {
            // Dispatcher.Invoke runs the update on the UI thread, so the notification may be
            // raised from another thread. The delete button stays disabled for as long as the
            // loading indicator is shown.
            this.Dispatcher.Invoke(new Action<bool>(delegate(bool tempVisi)
            {
                this.LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                btnCloudDel.IsEnabled = !tempVisi;
            }), visi);
        }

        /// <summary>
        /// A item checkbox be checked
        /// </summary>
        private void Check_Clicked(object sender, RoutedEventArgs e)
        {
            ichk++;
            int index = this.tbSelectInfo.Text.IndexOf(GUtility.DisText(97));
            // Keeps the part of the text from the DisText(97) marker onward and replaces
            // everything before it. For example, with ichk 3 the result is DisText(96), then "3",
            // then the original tail.
            this.tbSelectInfo.Text = GUtility.DisText(96) + ichk.ToString() + this.tbSelectInfo.Text.Substring(index);                       
            if (ichk > 0)
            {
                sp_opButtons.IsEnabled = true;
                GUtility.SendOpMessage(false, "CloudAuto_SetOpBtnsVisible");
            }
            // When every row is checked, the select-all box is ticked with isNeedEvent off, so
            // chkAll_Checked does not send the check-all message back to the rows.
            if (ichk == this.lstinfo.Items.Count)
            {
                isNeedEvent = false;
                this.chkAll.IsChecked = true;
                isNeedEvent = true;
            } 
        }

        // A item checkbox be unchecked
        private void UnCheck_Clicked(object sender, RoutedEventArgs e)
        {
            ichk--;
            int index = this.tbSelectInfo.Text.IndexOf(GUtility.DisText(97));
            // The count text is rebuilt in the same way as in Check_Clicked. When the count
            // reaches zero, the buttons are disabled and the opposite visibility flag is sent.
            this.tbSelectInfo.Text = GUtility.DisText(96) + ichk.ToString() + this.tbSelectInfo.Text.Substring(index);
            if (ichk <= 0)
            {
                sp_opButtons.IsEnabled = false;
                GUtility.SendOpMessage(true, "CloudAuto_SetOpBtnsVisible");
            }
            // Any unchecked row clears select-all silently, again with isNeedEvent off so the rows
            // are not all unchecked.
            if (ichk < this.lstinfo.Items.Count)
            {
                isNeedEvent = false;
                this.chkAll.IsChecked = false;
                isNeedEvent = true;
            }
        }

        private void chkAll_Checked(object sender, RoutedEventArgs e)
        {
            if (isNeedEvent)
            { 
                // Check-all is broadcast only for a non-empty list, so an empty list never enables
                // the operation buttons.
                if (this.lstinfo.Items.Count > 0)
                {
                    GUtility.SendOpMessage(true, "CheckAll_CloudAuto_BakList");
                    sp_opButtons.IsEnabled = true;
                    GUtility.SendOpMessage(false, "CloudAuto_SetOpBtnsVisible");
                }
            }
        }

        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isNeedEvent)
            {
                // Unlike checking, unchecking all is broadcast even when the list is empty.
                GUtility.SendOpMessage(false, "CheckAll_CloudAuto_BakList");
                sp_opButtons.IsEnabled = false;
                GUtility.SendOpMessage(true, "CloudAuto_SetOpBtnsVisible");
            }
        }
    }
}
