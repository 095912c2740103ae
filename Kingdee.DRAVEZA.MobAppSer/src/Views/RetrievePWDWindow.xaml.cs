/*
 * Code-behind for a three-step password-retrieval window: enter a phone number or email, enter a
 * verification code, then set a new password. The window takes no input logic itself. The
 * registered view model sends Messenger notifications, and the window answers by showing or hiding
 * the matching grids, images and buttons. Plain notifications toggle the countdown, the send-code
 * button and password visibility, or close the window. String notifications carry the current step
 * number for moving forward or back. The window subscribes to both message types when it is
 * constructed and unsubscribes when it closes.
 */
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.Model;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// 找回密码窗口 
    /// </summary>
    public partial class RetrievePWDWindow : ChromeWindowEx
    {
        /// <summary>
        /// A null loginName makes Regex.IsMatch throw, so callers must pass a string, even an empty
        /// one.
        /// </summary>
        public RetrievePWDWindow(String loginName)
        {
            // The view model is registered before InitializeComponent loads the XAML that binds to
            // it.
            ViewModelLocator.RegisterModel(ModelType.RetrievePWDViewModel);
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage<String>>(this, msg => OnNotificationMessage(msg));
            // The pattern is not anchored, so a name qualifies if it contains a '1', then one
            // character from the class, then nine digits anywhere. An 11-digit number starting
            // with "13" is one example. Only then is the name copied into the phone/email box.
            if (Regex.IsMatch(loginName, @"1[3|5|7|8|][0-9]{9}"))
                this.txtCloudAdminPhoneOrEmail.Text = loginName;
            this.txtCloudAdminPhoneOrEmail.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Both subscriptions are removed so the messenger stops delivering notifications to
            // the closed window.
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<String>>(this);
        }

        /// <summary>
        /// Unrecognised notifications are ignored.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "HIDE_RETPWDSENDCODE":
                    {
                        this.tbCountdown.Visibility = System.Windows.Visibility.Hidden;
                        // When the countdown is hidden, the send-code button is re-enabled.
                        btnSendVerCode.IsEnabled = true;
                    }
                    break;
                case "SHOW_RETPWDSENDCODE":
                    {
                        this.txtCloudAdminVerCode.Focus();
                        this.tbCountdown.Visibility = System.Windows.Visibility.Visible;
                        // While the countdown is visible, the send-code button is disabled so a
                        // new code cannot be requested.
                        btnSendVerCode.IsEnabled = false;
                    }
                    break;
                case "CLOSE_RETRIEVE":
                    {
                        this.Close();
                    }
                    break;
                case "SHOW_REPWD":
                    {
                        // SHOW_REPWD shows the new password as plain text by swapping the text box
                        // in for the password box, and HIDE_REPWD swaps them back.
                        this.txtUserPwd.Visibility = System.Windows.Visibility.Visible;
                        this.pbUserPwd.Visibility = System.Windows.Visibility.Hidden;
                    }
                    break;
                case "HIDE_REPWD":
                    {
                        this.txtUserPwd.Visibility = System.Windows.Visibility.Hidden;
                        this.pbUserPwd.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
            }
            return null;
        }

        private object OnNotificationMessage(NotificationMessage<String> msg)
        {
            switch (msg.Notification)
            {
                case "RETPWD_NEXT":
                    {
                        // NotificationMessage<String> derives from GenericMessage<String>, so the
                        // cast reaches Content, which holds the step number being left.
                        DoNext(((GenericMessage<String>)msg).Content);
                    }
                    break;
                case "RETPWD_PRE":
                    {
                        DoPre(((GenericMessage<String>)msg).Content);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// The step is the one being left. "1" moves to the verification-code step, and "2" moves
        /// to the new-password step, where Save replaces Next. Any other value changes nothing.
        /// </summary>
        private void DoNext(String step)
        {
            if (step == "1")
            {
                this.GPhoneOrEmail.Visibility = System.Windows.Visibility.Hidden;
                this.GPhoneOrEmail_img.Visibility = System.Windows.Visibility.Hidden;
                this.txtCloudAdminVerCode.Focus();
                this.GVerCode.Visibility = System.Windows.Visibility.Visible;
                this.GVerCode_img.Visibility = System.Windows.Visibility.Visible;
                this.GRetrieve.Visibility = System.Windows.Visibility.Hidden;
                this.GRetrieve_img.Visibility = System.Windows.Visibility.Hidden;

                this.btPre.Visibility = System.Windows.Visibility.Visible;
                this.btNext.Visibility = System.Windows.Visibility.Visible;
                this.btSave.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (step == "2")
            {
                this.GPhoneOrEmail.Visibility = System.Windows.Visibility.Hidden;
                this.GPhoneOrEmail_img.Visibility = System.Windows.Visibility.Hidden;
                this.GVerCode.Visibility = System.Windows.Visibility.Hidden;
                this.GVerCode_img.Visibility = System.Windows.Visibility.Hidden;
                this.GRetrieve.Visibility = System.Windows.Visibility.Visible;
                this.GRetrieve_img.Visibility = System.Windows.Visibility.Visible;
                this.pbUserPwd.Focus();

                this.btPre.Visibility = System.Windows.Visibility.Visible;
                this.btNext.Visibility = System.Windows.Visibility.Hidden;
                this.btSave.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The step is the one being left. "2" returns to the phone/email step with Previous
        /// hidden, and "3" returns to the verification-code step. Any other value changes nothing.
        /// </summary>
        private void DoPre(String step)
        {
            if (step == "2")
            {
                this.GPhoneOrEmail.Visibility = System.Windows.Visibility.Visible;
                this.GPhoneOrEmail_img.Visibility = System.Windows.Visibility.Visible;
                this.txtCloudAdminPhoneOrEmail.Focus();
                this.GVerCode.Visibility = System.Windows.Visibility.Hidden;
                this.GVerCode_img.Visibility = System.Windows.Visibility.Hidden;
                this.GRetrieve.Visibility = System.Windows.Visibility.Hidden;
                this.GRetrieve_img.Visibility = System.Windows.Visibility.Hidden;

                // The first step has nothing before it, so Previous is hidden.
                this.btPre.Visibility = System.Windows.Visibility.Hidden;
                this.btNext.Visibility = System.Windows.Visibility.Visible;
                this.btSave.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (step == "3")
            {
                this.GPhoneOrEmail.Visibility = System.Windows.Visibility.Hidden;
                this.GPhoneOrEmail_img.Visibility = System.Windows.Visibility.Hidden;
                this.txtCloudAdminVerCode.Focus();
                this.GVerCode.Visibility = System.Windows.Visibility.Visible;
                this.GVerCode_img.Visibility = System.Windows.Visibility.Visible;
                this.GRetrieve.Visibility = System.Windows.Visibility.Hidden;
                this.GRetrieve_img.Visibility = System.Windows.Visibility.Hidden;

                this.btPre.Visibility = System.Windows.Visibility.Visible;
                this.btNext.Visibility = System.Windows.Visibility.Visible;
                this.btSave.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
