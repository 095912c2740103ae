/*
 * Shows the cloud backup list, with a CloudHandBakListModel registered in SimpleIoc as its
 * DataContext. It keeps a count of checked rows in ichk, and keeps the select-all box, the
 * operation button panel and the selection text in line with that count. Messages run both ways:
 * incoming NotificationMessage strings reset the count or show and hide the loading state, and
 * outgoing bool messages ask listeners to check or uncheck every row or to toggle button
 * visibility. The isNeedEvent flag keeps chkAll changes made in code from re-entering its own
 * handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// CloudHandBakListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudHandBakListWindow : ChromeWindowEx
    {
        /// <summary>
        /// Count of checked rows. The per-row handlers add and subtract one, and the
        /// delete-finished message sets it back to 0; the select-all handlers leave it unchanged.
        /// </summary>
        private int ichk = 0; //计划选中数
        /// <summary>
        /// Set to false around IsChecked assignments made in code, so that chkAll_Checked and
        /// chkAll_Unchecked skip their broadcasts when the change comes from a row click.
        /// </summary>
        private bool isNeedEvent = true; //是否需要进入checkall_changed事件
        public CloudHandBakListWindow()
        {
            SimpleIoc.Default.Register<CloudHandBakListModel>();
            // GetInstance resolves the type registered on the line above, so the order of these
            // two calls matters.
            DataContext = SimpleIoc.Default.GetInstance<CloudHandBakListModel>();
            InitializeComponent();

            // The window itself is the recipient, which is what lets OnClosed unregister it.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            // No row is checked at start, so the operation buttons begin disabled.
            this.sp_opButtons.IsEnabled = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops the messenger from calling handlers on a closed window.
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            base.OnClosed(e);
        }

        //处理全局消息
        private void OnNotificationMessage(NotificationMessage msg)
        {
            // Any exception from a handler is swallowed here, so it never reaches the code that
            // sent the message.
            try
            {
                //删除云备份备份成功后消息处理
                if (msg.Notification == "After_DeleteCloudHand_File")
                {
                    // The checked rows have just been deleted, so the count starts again from
                    // zero.
                    ichk = 0;
                }
                else if (msg.Notification == "Show_CloudHandBakList_Loading")
                {
                    ShowMyCloudLoading(true);
                }
                else if (msg.Notification == "Hide_CloudHandBakList_Loading")
                {
                    ShowMyCloudLoading(false);
                }
            }
            catch 
            {
            }
        }

        //显示或隐藏加载状态
        private void ShowMyCloudLoading(bool visi)
        {
            // Dispatcher.Invoke runs the update synchronously on the window's thread, so messages
            // sent from other threads can still touch controls; visi is passed in as tempVisi.
            this.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                this.LoadingVisi = tempVisi ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // The delete button is disabled while the loading state is visible.
                this.btnCloudDel.IsEnabled = !tempVisi;
            }), visi);
        }

        #region checkbox的选中控制
        private void Check_Clicked(object sender, RoutedEventArgs e)
        {
            ichk++;
            // The text is rebuilt as DisText(96), then the count, then everything from the
            // DisText(97) marker onward. It must already contain that marker; otherwise IndexOf
            // returns -1 and Substring throws.
            int tempIndex = this.tbSelectInfo.Text.IndexOf(GUtility.DisText(97));
            this.tbSelectInfo.Text = GUtility.DisText(96) + ichk.ToString() + this.tbSelectInfo.Text.Substring(tempIndex);
            if (ichk > 0)
            {
                this.sp_opButtons.IsEnabled = true;
                // Sends false as soon as anything is selected; the uncheck path sends true once
                // nothing is.
                GUtility.SendOpMessage<bool>(false, "CloudHand_SetOpBtnsVisible");
            }

            // Example: with 5 rows, the fifth click makes ichk 5, equal to Count, so chkAll is
            // ticked. isNeedEvent is false meanwhile, so no check-all broadcast goes out.
            if (ichk == this.lstinfo.Items.Count)
            {
                isNeedEvent = false;
                this.chkAll.IsChecked = true;
                isNeedEvent = true;
            }
        }

        private void UnCheck_Clicked(object sender, RoutedEventArgs e)
        {
            ichk--;
            int tempIndex = this.tbSelectInfo.Text.IndexOf(GUtility.DisText(97));
            this.tbSelectInfo.Text = GUtility.DisText(96) + ichk.ToString() + this.tbSelectInfo.Text.Substring(tempIndex);
            if (ichk <= 0)
            {
                this.sp_opButtons.IsEnabled = false;
                GUtility.SendOpMessage<bool>(true, "CloudHand_SetOpBtnsVisible");
            }

            // After any uncheck the count is below the total, so chkAll is cleared quietly rather
            // than unchecking every row through chkAll_Unchecked.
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
                // On an empty list nothing is broadcast and the panel stays disabled.
                if (this.lstinfo.Items.Count > 0)
                {
                    GUtility.SendOpMessage<bool>(true, "CheckAll_CloudHand_BakList");
                    this.sp_opButtons.IsEnabled = true;
                    GUtility.SendOpMessage<bool>(false, "CloudHand_SetOpBtnsVisible");
                }
            }
        }

        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isNeedEvent)
            {
                // Unlike the checked handler, this path does not look at the item count.
                GUtility.SendOpMessage<bool>(false, "CheckAll_CloudHand_BakList");
                this.sp_opButtons.IsEnabled = false;
                GUtility.SendOpMessage<bool>(true, "CloudHand_SetOpBtnsVisible");
            }
        }
        #endregion

    }
}
