/*
 * Shows a window with an EID text box and reacts to string notifications from the default
 * MvvmLight messenger. A cancel notification closes it, and two others show or hide the loading
 * overlay. An OK notification closes it, stops the services and asks for the re-login window to
 * open and the main window to close. The view model is registered with the locator before
 * InitializeComponent builds the XAML, and the messenger registration made in the constructor is
 * removed in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    public partial class CheckEIDWindow : ChromeWindowEx {
        public CheckEIDWindow( String eid ) {
            ViewModelLocator.RegisterModel(ModelType.CheckEIDViewModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            // A non-empty eid is shown locked, while a null or empty eid leaves the box blank and
            // editable.
            this.txtEID.IsReadOnly = !String.IsNullOrEmpty(eid);
            this.txtEID.Text = eid;
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        private Object OnNotificationMessage(NotificationMessage msg) {
            switch (msg.Notification) {
                case "CHECKEID_CANCEL":
                    // Dispatcher.Invoke runs each handler on the window's UI thread, so it works
                    // even when the notification is sent from another thread. The string argument
                    // is unused.
                    this.Dispatcher.Invoke(new Action<string>((inMsg) => {
                        this.Close();
                    }), "");

                    break;
                case "SHOW_CHECKEID_LOADING":
                    this.Dispatcher.Invoke(new Action<string>((inMsg) => {
                        this.LoadingVisi = Visibility.Visible;
                    }), "");
                    
                    break;

                case "HIDE_CHECKEID_LOADING":
                    this.Dispatcher.Invoke(new Action<string>(( inMsg ) => {
                        this.LoadingVisi = Visibility.Hidden;
                    }), "");
                    
                    break;
                case "CHECKEID_OK":
                    this.Dispatcher.Invoke(new Action<string>(( inMsg ) => {
                        // The window closes first, then the services stop, and only then do the
                        // two operation messages go out.
                        this.Close();
                        AppGUtility.StopAllServices();
                        ViewModelHelper.SendOpMessage("OPEN_RELOGIN");
                        ViewModelHelper.SendOpMessage("CLOSE_MAIN");
                    }), "");
                    
                    break;
            }

            return null;
        }
    }
}
