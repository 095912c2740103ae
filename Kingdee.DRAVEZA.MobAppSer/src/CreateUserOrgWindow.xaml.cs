/*
 * Code-behind for an organisation-creation window whose view model comes from SimpleIoc. Messenger
 * notifications drive it: one closes the window and two toggle the loading indicator, each through
 * the window's dispatcher. It listens from construction until OnClosed unregisters it.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// CreateUserOrgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateUserOrgWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public CreateUserOrgWindow()
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<CreateUserOrgViewModel>();
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this view model. SimpleIoc's GetInstance returns the container's shared instance for
            // this type.
            DataContext = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<CreateUserOrgViewModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) =>
            {
                OnNotificationMessage(msg);
            });
            // Controls exist only after InitializeComponent, so focus and texts are set after it.
            txtOrgName.Focus();
            this.Title = GUtility.DisText(585);
            labEPName.Text = GUtility.DisText(586);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_CREATEORG":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                    }));
                    break;
                case "SHOW_LOADING":
                    ShowLoading(true);
                    break;
                case "HIDE_LOADING":
                    ShowLoading(false);
                    break;
            }
        }
        private void ShowLoading(bool visi)
        {
            // Invoke runs the setter on the UI thread and blocks the caller until it finishes;
            // true gives Visible and false gives Collapsed.
            this.Dispatcher.Invoke(new Action<bool>((tempVisi)=>
            {
                LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Collapsed;
            }), visi);
        }

    }
}
