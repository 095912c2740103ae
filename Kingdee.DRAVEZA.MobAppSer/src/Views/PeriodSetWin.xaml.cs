/*
 * Edits the accounting period settings of a year: start year, 12 or 13 periods, the natural-year
 * option and the period end dates. The constructor fills the controls from a dictionary with the
 * keys StartYear, IsNature, PeriodCount and InitDates. Save writes the result into the public
 * fields PeriodCoount, startYear and dateinfo, sets bClosed and hides the window rather than
 * closing it, so the caller can still read those fields. A "CLOSE_REGISTER" message hides it the
 * same way without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.Models;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// PeriodSetWin.xaml 的交互逻辑
    /// </summary>
    public partial class PeriodSet : ChromeWindowEx
    {

        public long PeriodCoount = 0;
        public string startYear = string.Empty;
        public string dateinfo = string.Empty;
        public Boolean bClosed = false;
        public PeriodSet(Dictionary<string,string> dInfo)
        {
            // The model is registered before InitializeComponent, so it is available when the XAML
            // bindings are created.
            ViewModelLocator.RegisterModel(ModelType.PeriodSetModel);
            this.InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
            this.BindElement(dInfo);   
        }
        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_REGISTER":                    
                    bClosed = true;
                    this.Hide();                    
                    break;                
            }
            return null;
        }
        private void BindElement(Dictionary<string, string> dData)
        {
            // Every one of the four keys must exist, or the dictionary indexer throws
            // KeyNotFoundException.
            this.txtYear.Text = dData["StartYear"];
            // IsNature "1" forces 12 periods and locks the radio buttons and the date grid,
            // matching chkNature_Checked.
            if (dData["IsNature"] == "1")
            {
                chkNature.IsChecked = true;
                rdo12.IsEnabled = false;
                rdo12.IsChecked = true;
                rdo13.IsEnabled = false;
                rdo13.IsChecked = false;
                dg.IsEnabled = false;
                this.lblPeriodCount.Content = "12";
            }
            else
            {
                // Any PeriodCount other than "12" selects 13 periods.
                if (dData["PeriodCount"]=="12")
                {
                    rdo12.IsChecked = true;
                    this.lblPeriodCount.Content = "12";
                }
                else 
                {
                    rdo13.IsChecked = true;
                    this.lblPeriodCount.Content = "13";
                }
                rdo13.IsEnabled = true;
                rdo12.IsEnabled = true;
            }
            this.lblPeriodDates.Content = dData["InitDates"];
            int i = 0;
            int k = 0;

            Dictionary<int, string> dYear = new Dictionary<int, string>();
            // The list holds the years 1970 to 2099, keyed by their offset from 1970. A StartYear
            // of "2015" gives k = 45. A year outside the range leaves k at 0, which selects 1970.
            for (i = 1970; i < 2100; i++)
            {
                dYear.Add(i-1970, i.ToString());
                if (string.Compare(i.ToString(), dData["StartYear"]) == 0)
                k= i - 1970;
            }
            this.txtYear.ItemsSource = dYear;
            this.txtYear.SelectedValuePath = "Key";
            this.txtYear.DisplayMemberPath = "Value";
            this.txtYear.SelectedIndex = k;           
        }
        
        private void chkNature_Checked(object sender, RoutedEventArgs e)
        {
            // == binds tighter than ??, so this reduces to IsChecked ?? false and an unset box
            // counts as unchecked.
            if (this.chkNature.IsChecked ?? false == true)
            {
                rdo12.IsEnabled = false;
                rdo12.IsChecked = true;
                rdo13.IsEnabled = false;
                rdo13.IsChecked = false;
                dg.IsEnabled = false;
            }
            else
            {
                rdo12.IsEnabled = true;
                rdo13.IsEnabled = true;
                dg.IsEnabled = true;
            }
        }

        private void RefreshPeriod(object sender, RoutedEventArgs e)
        {
           
        }
        
        private void SaveInfo(object sender, RoutedEventArgs e)
        {
            if (this.rdo13.IsChecked ?? false == true)
                PeriodCoount = 13;
            else
                PeriodCoount = 12;
            // The year is read from the combo box's displayed text, not from its selected key.
            startYear=this.txtYear.Text;
            List<PeriodDateList> lstDate =this.dg.ItemsSource as List<PeriodDateList> ;

            dateinfo = string.Empty;
            foreach (PeriodDateList dInfo in lstDate)
            {
                DateTime dt;
                // Each end date becomes four digits once the dashes are removed below. A parsable
                // date is formatted as MM-dd, and anything else drops its first five characters.
                // Ends of 31 January and 28 February give "01310228".
                dateinfo += DateTime.TryParse(dInfo.DateTo, out dt) ? dt.ToString("MM-dd") : dInfo.DateTo.Substring(5);
            }

            dateinfo = dateinfo.Replace("-", "");
            bClosed = true;
            this.Hide();          
        }
        private void DateTo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next element, and marking the event handled keeps the
                // key from reaching the focused control.
                UIElement uiElement = e.OriginalSource as UIElement;

                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }
    }
}
