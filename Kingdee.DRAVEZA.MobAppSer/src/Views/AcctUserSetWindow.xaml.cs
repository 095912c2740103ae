/*
 * Code-behind for a window that assigns users to one account, whose number is shown in lbl. It
 * registers its view model with ViewModelLocator and closes itself on the
 * "CLOSE_ACCTUSERSETWINDOW" notification. Checking a user checkbox forwards that checkbox's Tag
 * with "ACCTUSERSET_REFRESHRIGHT", and clicking the select-all column header sets or clears
 * AcctChecked on every row.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.Models;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// AcctUserSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AcctUserSetWindow : ChromeWindowEx
    {
        public AcctUserSetWindow(string acctnumber)
        {
            // The view model is registered before InitializeComponent runs, so it is already in
            // ViewModelLocator while the XAML is built.
            ViewModelLocator.RegisterModel(ModelType.AcctUserSetModel);
        
            InitializeComponent();
            lbl.Text = acctnumber;
            // Every NotificationMessage sent through the default messenger reaches this handler;
            // only the close string triggers an action.
            Messenger.Default.Register<NotificationMessage>(this, msg => { OnNotificationMessage(msg); });

        }
        private object OnNotificationMessage(GalaSoft.MvvmLight.Messaging.NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_ACCTUSERSETWINDOW":
                    this.Close();
                    break;
            }
            return null;
        }

        private void userChk_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox's Tag text is sent with ACCTUSERSET_REFRESHRIGHT; a sender that is not
            // a CheckBox is ignored.
            var chk = sender as CheckBox;
            if (chk != null)
                ViewModelHelper.SendOpMessage(chk.Tag.ToString(), "ACCTUSERSET_REFRESHRIGHT");
               
        
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only clicks whose original source is a column header act; the header text picks
                // the action and is then flipped, e.g. "全选" checks every row and becomes "全清", and
                // the next click clears every row and turns it back.
                if (e.OriginalSource is GridViewColumnHeader)
                {
                    GridViewColumn column = (e.OriginalSource as GridViewColumnHeader).Column;
                    if (column != null)
                    {
                        ObservableCollection<AcctManInfo> userlist = new ObservableCollection<AcctManInfo>();
                        // The cast requires ItemsSource to be an
                        // ObservableCollection<AcctManInfo>; if it is not, or the header is null,
                        // the exception is swallowed by the empty catch and the click does
                        // nothing.
                        userlist = (ObservableCollection<AcctManInfo>)dg.ItemsSource;
                        string name = column.Header.ToString();
                        switch (name)
                        {
                            case "全选":
                                foreach (AcctManInfo item in userlist)
                                {
                                    item.AcctChecked = true;                                   
                                }

                                dg.ItemsSource = userlist;
                                column.Header = "全清";
                                break;
                            case "全清":
                                foreach (AcctManInfo item in userlist)
                                {
                                    item.AcctChecked = false;
                                }

                                dg.ItemsSource = userlist;
                                column.Header = "全选";
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        
    }
}
