/*
 * Code-behind for a window whose logic sits in a registered view model. The constructor registers
 * the model, loads the XAML, shows the iSource number in a label, subscribes to messenger
 * notifications and sends the temp object with a LoadWindow operation. Notifications close the
 * window or switch the cursor. The other handlers let the user pick a backup folder and keep
 * characters Windows forbids out of a file-name box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.Common;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    public partial class DupAcctWindow:ChromeWindowEx
    {
        public DupAcctWindow(object temp,int iSource)
        {
            // Registered before InitializeComponent, so the model exists when the XAML loads.
            ViewModelLocator.RegisterModel(ModelType.DupAcctModel);
            InitializeComponent();
            lblSource.Content = iSource.ToString();
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
            // Sent after the messenger subscription, so notifications the model sends while
            // loading reach this window.
            ViewModelHelper.SendOpMessage<Object>(temp, "LoadWindow");
        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            // Opens at the folder already typed in the box and writes the choice back only on OK.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = txtBKDir.Text;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                    this.txtBKDir.Text = dialog.SelectedPath;
            }
        }

        private void onClosed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_UPGRADEACT":
                    this.Close();
                    break;
                case "ACCT_WAITING":
                    this.Cursor = Cursors.Wait;
                    break;
                case "ACCT_COMMON":
                    this.Cursor = Cursors.Hand;
                    break;
            }
            return null;
        }

        //文件名中不允许输入非法字符
        private void FileName_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Blocks these keys before they produce text. The text handler below catches the
            // characters themselves.
            if (e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.Divide || e.Key == Key.Oem1 || e.Key == Key.Oem2 || e.Key == Key.Oem5)
            {
                e.Handled = true;
            }
        }

        private void FileName_PreTextInput(object sender, TextCompositionEventArgs e)
        {
            string inputTxt = e.Text;
            // Rejects characters Windows forbids in file names when they arrive as text, whatever
            // key produced them.
            if (inputTxt == "*" || inputTxt == "<" || inputTxt == ">" || inputTxt == "?" || inputTxt == "\\" || inputTxt == ":" || inputTxt == "|")
            {
                e.Handled = true;
            }
        }
    }
}
