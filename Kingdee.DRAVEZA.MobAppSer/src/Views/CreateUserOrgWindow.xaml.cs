/*
 * Code-behind for the window that creates a user organisation. It registers CreateUserOrgViewModel
 * with ViewModelLocator before building the XAML. Until the window closes, it handles plain
 * messenger notifications that close it or show and hide its loading overlay.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// CreateUserOrgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateUserOrgWindow : ChromeWindowEx
    {
        public CreateUserOrgWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.CreateUserOrgViewModel);
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            this.txtOrgName.Focus();
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering here stops a closed window from reacting to later notifications.
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_CREATEORG":
                    // Each action goes through Dispatcher.Invoke, so a notification sent from a
                    // worker thread still acts on the window's UI thread; the string argument
                    // passed in is not used.
                    this.Dispatcher.Invoke((Action<string>)((string inMsg) =>
                    {
                        this.Close();
                    }), "");
                    break;

                case "SHOW_LOADING":
                    this.Dispatcher.Invoke((Action<string>)((string inMsg) =>
                    {
                        this.LoadingVisi = Visibility.Visible;
                    }), "");
                    break;

                case "HIDE_LOADING":
                    this.Dispatcher.Invoke((Action<string>)((string inMsg) =>
                    {
                        this.LoadingVisi = Visibility.Hidden;
                        
                    }), "");
                    break;
            }
            return null;
        }
    }
}
