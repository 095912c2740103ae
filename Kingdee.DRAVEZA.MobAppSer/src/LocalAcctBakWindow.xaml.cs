/*
 * Shows a window bound to LocalAcctBakModel, with the iSource value in a label, a folder picker
 * that fills txtBKDir, and filters on a file-name field. Messenger notifications close the window
 * or toggle its loading state; registration happens in the constructor and is undone in OnClosed.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// LocalAcctBakWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocalAcctBakWindow : ChromeWindowEx
    {
        public LocalAcctBakWindow(object temp, int iSource)
        {
            SimpleIoc.Default.Register<LocalAcctBakModel>();
            DataContext = SimpleIoc.Default.GetInstance<LocalAcctBakModel>();
            this.InitializeComponent();
            this.lblSource.Content = iSource.ToString();
            Messenger.Default.Register<NotificationMessage>(this,  (msg) => this.OnNotificationMessage(msg));
            GUtility.SendOpMessage(temp, "Load_LocalAcctBakWindow");
        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the directory already typed. The window is dimmed to 0.4
                // while the modal dialog is up and restored whatever the result, and the text box
                // changes only on OK.
                dialog.SelectedPath = this.txtBKDir.Text;
                this.Opacity = 0.4;
                DialogResult dret = dialog.ShowDialog();
                this.Opacity = 1;

                if (dret == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtBKDir.Text = dialog.SelectedPath;                    
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);            
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "Close_LocalAcctBak" :
                    // Closing goes through the dispatcher so it runs on the UI thread whichever
                    // thread posted the message.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                    }));
                    break;
                case "Show_LocalAcctBak_Loading":
                    ShowLoading(true);
                    break;
                case "Hide_LocalAcctBak_Loading":
                    ShowLoading(false);
                    break;
            }
        }

        private void ShowLoading(bool visi)
        {
            // visi is passed to the delegate as its argument: true shows the loading element with
            // a wait cursor, false collapses it and returns to the hand cursor.
            this.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                this.LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                this.Cursor = tempVisi ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Hand;
            }), visi);
        }

        private void FileName_PreKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Suppresses numpad add and divide plus OemPlus, Oem1, Oem2 and Oem5, which on a US
            // layout type + = ; : / ? \ |.
            if ((e.Key == Key.Add) || (e.Key == Key.OemPlus) || (e.Key == Key.Divide) || (e.Key == Key.Oem1) || (e.Key == Key.Oem2) || (e.Key == Key.Oem5))
            {
                e.Handled = true;
            }
        }

        private void FileName_PreTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string s = e.Text;
            // Together with the key filter, this keeps characters Windows forbids in file names
            // out of the field.
            if ((s == "*") || (s == "<") || (s == ">") || (s == "?") || (s == "\\") || (s == ":") || (s == "|"))
            {
                e.Handled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores the owner to full opacity and focus before this window closes.
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1;
                this.Owner.Activate();
            }
            Window window = GetWindow(this);
            System.Windows.SystemCommands.CloseWindow(window);
        }
    }
}
