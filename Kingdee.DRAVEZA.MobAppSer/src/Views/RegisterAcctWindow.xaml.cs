/*
 * Code-behind for the account registration window. It registers RegisterAcctModel with the
 * ViewModelLocator before loading the XAML and listens on the default Messenger for
 * NotificationMessage. SHOW_REGISTERACCTLOADING disables the window and shows the loading overlay;
 * HIDE_REGISTERACCTLOADING reverses both.
 */
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading; //dispatcher

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// RegisterAcctWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterAcctWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造
        /// </summary>
        public RegisterAcctWindow()
        {
            // Registration comes before InitializeComponent, so the model is already in the
            // locator when the XAML is loaded.
            ViewModelLocator.RegisterModel(ModelType.RegisterAcctModel);
            InitializeComponent();

            //Register Messenger
            Messenger.Default.Register<NotificationMessage>(this, (NotificationMessage msg) => this.OnNotificationMessage(msg));
        }

        /// <summary>
        ///    初始化消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            // Notifications other than these two are ignored.
            switch (msg.Notification)
            {
                case "SHOW_REGISTERACCTLOADING":
                    {
                        // Dispatcher.Invoke runs the change on the window's UI thread, since the
                        // message may be sent from a background thread, and blocks the sender
                        // until it is done.
                        this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                        {
                            this.IsEnabled = false;
                            this.LoadingVisi = Visibility.Visible;
                            this.SetItemEnable = false;
                        }), "");
                        break;
                    }
                case "HIDE_REGISTERACCTLOADING":
                    {
                        this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                        {
                            this.IsEnabled = true;
                            this.LoadingVisi = Visibility.Collapsed;
                            this.SetItemEnable = true;

                        }), "");
                        break;
                    }
            }

            return null;
        }
    }
}
