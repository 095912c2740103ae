/*
 * Code-behind for a hardware-change dialog that reacts to messenger notifications. Each handler
 * runs its work on the window's dispatcher with a blocking Invoke, passing an empty string that
 * the action ignores. The notifications toggle a loading indicator or open a modal CheckEIDWindow
 * with the message content. On confirmation the window closes, stops all services and asks for a
 * relogin and for the main window to close. Both subscriptions are removed in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using System.Management;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// 更改硬件的界面
    /// </summary>
    public partial class ChangeEIDWindow
    {
        public ChangeEIDWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.ChangeEIDViewModel);

            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage<string>>(this, (msg) => OnNotificationMessage(msg));
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CHANGEEID_CONFIRM":
                    // Close runs first, so OnClosed has already unregistered this window before
                    // StopAllServices and the two follow-up messages; OPEN_RELOGIN is sent before
                    // CLOSE_MAIN.
                    Dispatcher.Invoke(new Action<string>((inMsg) => {
                        Close();
                        AppGUtility.StopAllServices();
                        ViewModelHelper.SendOpMessage("OPEN_RELOGIN");
                        ViewModelHelper.SendOpMessage("CLOSE_MAIN");
                    }), "");
                    break;
                case "SHOW_CHANGEEID_LOADING":
                    Dispatcher.Invoke(new Action<string>((inMsg) => {
                        this.LoadingVisi = Visibility.Visible;
                    }), "");
                    break;
                case "HIDE_CHANGEEID_LOADING":
                    Dispatcher.Invoke(new Action<string>((inMsg) => {
                        this.LoadingVisi = Visibility.Hidden;
                    }), "");
                    break;
            }
            return null;
        }

        private object OnNotificationMessage(NotificationMessage<string> msg)
        {
            //根据消息文本进行分发
            switch (msg.Notification)
            {
                case "SHOW_CHECKEID":
                    Dispatcher.Invoke(new Action<string>((inMsg) => {
                        // ShowDialog runs inside Invoke, so the sender of SHOW_CHECKEID waits
                        // until the check window is closed.
                        new CheckEIDWindow(msg.Content) { Owner = this }.ShowDialog();
                    }), "");
                    break;
            }
   
            return null;
        }
    }
}
