/*
 * Shows a tip window with a date text passed by the caller. It registers AttestationTipViewModel
 * before InitializeComponent builds the XAML. It subscribes to NotificationMessage on the default
 * Messenger and closes itself when "CLOSE_ATTESTATIONTIP" arrives. The subscription is removed in
 * OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// AttestationTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AttestationTipWindow : ChromeWindowEx
    {
        /// <summary>
        /// attDate is displayed exactly as passed.
        /// </summary>
        public AttestationTipWindow(String attDate)
        {
            ViewModelLocator.RegisterModel(ModelType.AttestationTipViewModel);

            InitializeComponent();
            //订阅消息(窗口关闭)
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(
                this, msg => OnNotificationMessage(msg));

            // tbAttDate is an element declared in the window's XAML, so this line must come after
            // InitializeComponent.
            this.tbAttDate.Text = attDate;
        }

        protected override void OnClosed(EventArgs e)
        {
            // After the base close handling, the subscription is removed, so the default Messenger
            // no longer delivers messages to the closed window.
            base.OnClosed(e);
            //取消订阅
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this);
        }

        /// <summary>
        /// 窗口关闭消息处理
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            //窗口关闭
            if (msg.Notification == "CLOSE_ATTESTATIONTIP")
            {
                // Any other notification text is ignored.
                this.Close();
            }
            return null;
        }
    }
}
