/*
 * Shows progress while an account is upgraded. The constructor sets the progress bar's maximum to
 * 100, subscribes to notifications, and sends the caller's argument with "LoadUpgradeAcctWindow"
 * to start loading. On CLOSE_UPGRADEACT it shows any failure text, then closes.
 */
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// UpgradeAcctWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeAcctWindow : ChromeWindowEx
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="temp">参数</param>
        public UpgradeAcctWindow(Object temp)
        {
            ViewModelLocator.RegisterModel(ModelType.UpgradeAcctModel);
            InitializeComponent();
            this.pg.Maximum = 100;
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            // Sent after registration, so notifications raised while the request is handled
            // already reach this window.
            ViewModelHelper.SendOpMessage(temp, "LoadUpgradeAcctWindow");
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            if (msg.Notification == "CLOSE_UPGRADEACT")
            {
                //升级账套时可能有升级失败的提示
                if (!string.IsNullOrEmpty(this.lbFail.Content.ToString()))
                {
                    // The window is hidden first so the failure message appears on its own. The
                    // window closes whether or not there was a failure.
                    this.Hide();
                    GUtility.ShowOKMessage(this.lbFail.Content.ToString());
                }
                this.Close();
            }
            return null;
        }
    }
}
