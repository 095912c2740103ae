/*
 * Runs a three-step wizard window that collects the settings for a new account: currency, start
 * year and period, tax rate, folder path and account system. Each step is a pair of panels
 * (can1–can3 with gd_step1–gd_step3), and istep records which pair is visible. SetInitValue fills
 * the combo boxes once at construction. Key, text-input and focus handlers keep the year, period,
 * rate and currency fields in range. ShowPeriodSet sends the current period settings to a
 * PeriodSet dialog and writes its results back into hidden labels and the period list. MVVM Light
 * NotificationMessages can close the window, reset it to step 1 or restyle the next button, and
 * the window drops that subscription when it closes.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// NewAcctWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewAcctWindow : ChromeWindowEx
    {
        /// <summary>
        /// Current wizard step, from 1 to 3. StepClick, StepPreClick, goStep and the NEWACCT_OK
        /// message all change it, and each of them sets panel visibility to match.
        /// </summary>
        int  istep = 1;
        /// <summary>
        /// Scratch index used to preselect combo items. It first holds the current year's position,
        /// then it is reset and reused for the current month's position.
        /// </summary>
        private int iIndex = 0;
        private string s = string.Empty;
        /// <summary>
        /// Current month as text without a leading zero, such as "3". It matches the period list
        /// values and is the value the period box falls back to.
        /// </summary>
        private string smonth;
        /// <summary>
        /// Period choices, keyed by zero-based index with the period number as text. ShowPeriodSet
        /// rebuilds it whenever the period dialog returns a new period count.
        /// </summary>
        Dictionary<int, string> periodlist;

        private PeriodSet ps;


        /// <summary>
        /// Order matters here. The model is registered before GetInstance resolves it. SetInitValue
        /// runs after InitializeComponent because it uses the named controls that
        /// InitializeComponent creates.
        /// </summary>
        public NewAcctWindow()
        {
            SimpleIoc.Default.Register<NewAcctModel>(); 
            DataContext = SimpleIoc.Default.GetInstance<NewAcctModel>();
            InitializeComponent();
            SetInitValue();
            // Subscribes this window to every NotificationMessage sent on the default messenger.
            // It pairs with the Unregister call in OnClosed.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => {
                OnNotificationMessage(msg);
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Drops the messenger subscription so a closed window no longer handles notifications.
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// 对itemsouce进行赋值
        /// </summary>
        private void SetInitValue()
        {
            // Start-up defaults. An empty lblPeriodDates is the signal ShowPeriodSet later reads
            // to send default natural-period settings.
            lblStartYear.Content = DateTime.Now.ToString("yyyy");
            lblPeriodCount.Content = "12";
            lblPeriodDates.Content = "";
            smonth = DateTime.Now.ToString("MM");
            // Strips a leading zero, so "07" becomes "7". This lets the string compare below match
            // a period value such as "7".
            if (smonth.Substring(0, 1) == "0")
            {
                smonth = smonth.Substring(1, 1);
            }
            // Keys 0–5 line up with the index cases in ChangeCurrencyNo, which turns the selected
            // index into a currency code, so both lists must keep the same order.
            Dictionary<int, string> currencyName = new Dictionary<int, string>()
            {
                {0, GUtility.DisText(80)},
                {1, GUtility.DisText(81)},
                {2, GUtility.DisText(82)},
                {3, GUtility.DisText(83)},
                {4, GUtility.DisText(84)},
                {5, GUtility.DisText(85)}
            };

            cboCyName.ItemsSource = currencyName;
            cboCyName.SelectedValuePath = "Key";
            cboCyName.DisplayMemberPath = "Value";

            cboCyName.SelectedIndex = 0;
            int year = 0;
            Dictionary<int, string> Years = new Dictionary<int, string>();
            // Lists years 1970 through 2099, keyed by year minus 1970; for example, 1975 gets key
            // 5. When the loop reaches the current year, iIndex records its key so the box opens
            // on that year.
            for (year = 1970; year < 2100; year++)
            {
                Years.Add(year - 1970, year.ToString());
                if (string.Compare(year.ToString(), DateTime.Now.ToString("yyyy")) == 0)
                {
                    iIndex = year - 1970;
                }
            }          
            
            this.cboYear.ItemsSource = Years;
            this.cboYear.SelectedValuePath = "Key";
            this.cboYear.DisplayMemberPath = "Value";

            this.cboYear.SelectedIndex = iIndex;

            periodlist = new Dictionary<int, string>();
            iIndex = 0;
            // Lists periods 1 to 12 under keys 0 to 11. The entry equal to smonth gives the start
            // selection; for example, smonth "7" selects index 6.
            for (year = 1; year < 13; year++)
            {
                periodlist.Add(year - 1, year.ToString());
                if (string.Compare(year.ToString(), smonth) == 0)
                {
                    iIndex = year - 1;
                }
            }

            this.cboPeriod.ItemsSource = periodlist;
            this.cboPeriod.SelectedValuePath = "Key";
            this.cboPeriod.DisplayMemberPath = "Value";

            this.cboPeriod.SelectedIndex = iIndex;

            // Account-system choices come from GUtility.BizExtend.GetAccSys. The selected Key is
            // shown in lblDefaultType and passed to ViewAcctDetailWindow.
            cboAcct.ItemsSource = GUtility.BizExtend.GetAccSys();
            cboAcct.SelectedValuePath = "Key";
            cboAcct.DisplayMemberPath = "Value";
            cboAcct.SelectedIndex = 0;
            // SelectedValue is null when the list is empty, and then lblDefaultType keeps its
            // design-time content.
            if (cboAcct.SelectedValue != null)
            {
                lblDefaultType.Content = cboAcct.SelectedValue.ToString(); 
            }

        }

        /// <summary>
        /// 根据币种名字设置币别代码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeCurrencyNo(object sender, SelectionChangedEventArgs e)
        {
            string cyno = string.Empty;
            // Maps the selected index to a code. An index outside 0–5, such as -1 when nothing is
            // selected, leaves cyno empty, and that empty code clears both txtCyNo and lblCyNo.
            switch (this.cboCyName.SelectedIndex)
            {
                case 0:
                    cyno = "RMB";
                    break;
                case 1:
                    cyno = "USD";
                    break;
                case 2:
                    cyno = "HKD";
                    break;
                case 3:
                    cyno = "EUR";
                    break;
                case 4:
                    cyno = "GBP";
                    break;
                case 5:
                    cyno = "JPY";
                    break;
            }
            this.txtCyNo.Text = cyno;
            this.lblCyNo.Content = cyno; 
        }

        /// <summary>
        /// Advances one step on each click. At step 3 it does not move; it only refreshes lblStep
        /// and the button text.
        /// </summary>
        private void StepClick(object sender, RoutedEventArgs e)
        {
            if (istep == 1)
            {
                this.can2.Visibility = System.Windows.Visibility.Visible;
                this.gd_step2.Visibility = System.Windows.Visibility.Visible;

                this.can1.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step1.Visibility = System.Windows.Visibility.Hidden;

                this.can3.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                istep = 2;
                // Text id 87 is used on steps before the last, and id 86 on step 3.
                imgNext.Content = GUtility.DisText(87);
            }
            else if (istep == 2)
            {
                this.can3.Visibility = System.Windows.Visibility.Visible;
                this.gd_step3.Visibility = System.Windows.Visibility.Visible;

                this.can1.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step1.Visibility = System.Windows.Visibility.Hidden;

                this.can2.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step2.Visibility = System.Windows.Visibility.Hidden;
                istep = 3;
                imgNext.Content = GUtility.DisText(86);
            }
            else if (istep == 3)
            {
                lblStep.Content = istep.ToString();
                imgNext.Content = GUtility.DisText(86);
            }
        }

        /// <summary>
        /// Opens the WinForms folder picker starting at the current path. The window is dimmed to
        /// 40% opacity while the modal picker is open. The path changes only when the result is OK,
        /// so Cancel keeps the old text, and the using block disposes the dialog.
        /// </summary>
        private void GetPath(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog())
            {
                folder.SelectedPath = this.txtPath.Text;
                this.Opacity = 0.4;
                System.Windows.Forms.DialogResult result = folder.ShowDialog();
                this.Opacity = 1;

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtPath.Text = folder.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Steps back one step. Nothing happens at step 1, and any step of 3 or more returns to
        /// step 2.
        /// </summary>
        private void StepPreClick(object sender, RoutedEventArgs e)
        {
            if (istep == 2)
            {
                this.can1.Visibility = System.Windows.Visibility.Visible;
                this.gd_step1.Visibility = System.Windows.Visibility.Visible;

                this.can2.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step2.Visibility = System.Windows.Visibility.Hidden;

                this.can3.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                istep = 1;
                imgNext.Content = GUtility.DisText(87);
                lblStep.Content = istep.ToString();
            }
            else if (istep >= 3)
            {
                this.can2.Visibility = System.Windows.Visibility.Visible;
                this.gd_step2.Visibility = System.Windows.Visibility.Visible;

                this.can1.Visibility = System.Windows.Visibility.Hidden;
                this.gd_step1.Visibility = System.Windows.Visibility.Hidden;

                this.can3.Visibility = System.Windows.Visibility.Collapsed;
                this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                imgNext.Content = GUtility.DisText(87);
                istep = 2;
                lblStep.Content = istep.ToString();
            }
        }

        /// <summary>
        /// Each radio button fills in its own default rate. If neither is checked, the current rate
        /// text is left unchanged.
        /// </summary>
        private void ChangeTaxRate(object sender, RoutedEventArgs e)
        {
            if (rdoSmall.IsChecked == true)
            {
                this.txtTaxRate.Text = "3";
            }
            if (rdoCommon.IsChecked == true)
            {
                this.txtTaxRate.Text = "17";
            }
        }

        /// <summary>
        /// Returns true only for a non-empty string whose every character passes Char.IsDigit,
        /// which accepts Unicode decimal digits. A sign or a decimal point makes it false.
        /// </summary>
        private bool IsNumberic(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return false;
            foreach (char chrTemp in strValue)
            {
                if (!Char.IsDigit(chrTemp))
                    return false;
            }
            return true;
        }

        private void ShowAcctDeatil(object sender, RoutedEventArgs e)
        {
            object selectKey = this.cboAcct.SelectedValue;
            if (selectKey != null)
            {
                // Opens the detail window modally, with this window as its owner, for the selected
                // account-system key.
                ViewAcctDetailWindow wnd = new ViewAcctDetailWindow(selectKey.ToString());
                wnd.Owner = this;
                wnd.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a string dictionary with the keys StartYear, IsNature, PeriodCount and InitDates
        /// for the PeriodSet constructor, shows the dialog, then applies its results.
        /// </summary>
        private void ShowPeriodSet(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the year typed or selected in cboYear, and falls back to lblStartYear when
                // the box text is empty.
                string startyear = string.IsNullOrEmpty(this.cboYear.Text) ? this.lblStartYear.Content.ToString() : this.cboYear.Text;

                Dictionary<string, string> PerodSetCollection = new Dictionary<string, string>();

                PerodSetCollection.Add("StartYear", startyear);
                // An empty lblPeriodDates means no period dialog result has been stored yet. In
                // that case fixed defaults are sent: natural periods, 12 periods and a fixed
                // InitDates string. Otherwise the values saved from the last dialog are sent back.
                if (this.lblPeriodDates.Content.ToString() == "")
                {
                    PerodSetCollection.Add("IsNature", "1");
                    PerodSetCollection.Add("PeriodCount", "12");
                    PerodSetCollection.Add("InitDates", "010102010301040105010601070108010901100111011201");
                }
                else
                {
                    // Only the exact text "1" counts as natural periods; any other label content
                    // is sent as "0".
                    if (this.lblNature.Content.ToString() == "1")
                        PerodSetCollection.Add("IsNature", "1");
                    else
                        PerodSetCollection.Add("IsNature", "0");
                    PerodSetCollection.Add("PeriodCount", this.lblPeriodCount.Content.ToString());
                    PerodSetCollection.Add("InitDates", this.lblPeriodDates.Content.ToString());
                }


                ps = new PeriodSet(PerodSetCollection);
                ps.Owner = this;
                ps.startYear = startyear;
                ps.txtYear.Text = startyear;
                // lblYearPeriod is cleared when lblNature is null or "1"; for any other value the
                // old text is kept. Either way the result is copied into the dialog before it
                // opens.
                if(lblNature.Content == null)
                    lblYearPeriod.Content = "";
                else if (lblNature.Content.ToString() == "1")
                {
                    lblYearPeriod.Content = "";
                }
               

                ps.lblYearPeriod.Content = lblYearPeriod.Content;
                ps.ShowDialog();
                // Results are applied only when the dialog reports bClosed and a non-empty
                // startYear. Otherwise every label and the period list stay as they were.
                if (!string.IsNullOrEmpty(ps.startYear.ToString()) && ps.bClosed)
                {
                    lblStartYear.Content = ps.startYear.ToString();
                    lblPeriodCount.Content = ps.PeriodCoount;
                    this.lblPeriodDates.Content = ps.dateinfo;

                    this.cboYear.Text = ps.startYear.ToString();

                    this.lblYearPeriod.Content = ps.lblYearPeriod.Content.ToString();

                    // A checked natural box is stored as "1" and clears the year-period text. An
                    // unchecked box is stored as "0".
                    if (ps.chkNature.IsChecked == true)
                    {
                        lblNature.Content = "1";
                        lblYearPeriod.Content = "";
                    }
                    else{
                        lblNature.Content = "0";
                    }
                    // Rebuilds the period list with PeriodCount entries and keeps the current
                    // selection, clamped to the last entry. For example, if index 11 was selected
                    // and the count is 4, the selection becomes index 3, which is period "4". A
                    // count that cannot be parsed throws, and the outer catch handles it.
                    if (!string.IsNullOrEmpty(lblPeriodCount.Content.ToString()))
                    {
                        int year = 0;

                        periodlist = new Dictionary<int, string>();

                        int index = this.cboPeriod.SelectedIndex;

                        for (year = 1; year < int.Parse(lblPeriodCount.Content.ToString()) + 1; year++)
                        {
                            periodlist.Add(year - 1, year.ToString());
                        }
                        if (index > int.Parse(lblPeriodCount.Content.ToString()) - 1)
                        {
                            index = int.Parse(lblPeriodCount.Content.ToString()) - 1;
                        }
                        this.cboPeriod.ItemsSource = periodlist;
                        this.cboPeriod.SelectedValuePath = "Key";
                        this.cboPeriod.DisplayMemberPath = "Value";

                        this.cboPeriod.SelectedIndex = index;
                    }
                }

                // Removes the PeriodSetModel registration after each dialog round. This step is
                // skipped when an exception is thrown earlier in the block.
                SimpleIoc.Default.Unregister<PeriodSetModel>();
            }
            catch
            {
                // Any failure in the block discards the dialog reference without showing a
                // message.
                ps = null;
            }
        }

        /// <summary>
        /// Handles three notification strings and ignores all others. Exceptions thrown while
        /// handling them are swallowed.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                switch (msg.Notification)
                {
                    case "CLOSE_CREATEACCT":
                        ps = null;
                        this.Close();
                        break;
                    // Resets the wizard to step 1 and selects all of the account name, ready for
                    // the next entry.
                    case "NEWACCT_OK":
                        istep = 1;
                        this.can2.Visibility = 
                        this.can3.Visibility = 
                        this.gd_step2.Visibility = 
                        this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                        this.can1.Visibility = 
                        this.gd_step1.Visibility = System.Windows.Visibility.Visible;
                        lblStep.Content = istep.ToString();
                        imgNext.Content = GUtility.DisText(87);

                        txtAcctName.Focus();
                        txtAcctName.SelectAll();

                        break;
                    case "UPDATESSH_STATUSBARTEXT":
                        // Copies imgPre's style onto imgNext.
                        imgNext.Style = imgPre.Style;
                        ps = null;
                        break;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Disables account-system selection and its update button, and gives the button imgPre's
        /// style. SetViewAcctEnable reverses this.
        /// </summary>
        private void SetViewAcct(object sender, RoutedEventArgs e)
        {
            this.btnUpdateAcct.IsEnabled = false;
            this.cboAcct.IsEnabled = false;
            this.btnUpdateAcct.Style = imgPre.Style;
        }

        private void SetViewAcctEnable(object sender, RoutedEventArgs e)
        {
            this.btnUpdateAcct.IsEnabled = true;
            this.cboAcct.IsEnabled = true;
            this.btnUpdateAcct.Style = imgNext.Style;
        }

        /// <summary>
        /// Runs when a step label is clicked. When leaving step 2, it first corrects the year
        /// (1970–2998) and the period (1–13), trims the currency name to 40 characters and checks
        /// the currency code. An invalid code stops the move. The target step is then chosen by
        /// matching the clicked label's text.
        /// </summary>
        private void goStep(object sender, MouseButtonEventArgs e)
        {
            if (istep == 2)
            {
                string yy = this.cboYear.Text;
                try
                {
                    // Text that is empty or not numeric makes int.Parse throw, and the catch
                    // resets the year to the current year.
                    if (int.Parse(yy) < 1970 || int.Parse(yy) >= 2999)
                    {
                        this.cboYear.Text = DateTime.Now.ToString("yyyy");
                    }
                }
                catch
                {
                    this.cboYear.Text = DateTime.Now.ToString("yyyy");
                }

                string mm = this.cboPeriod.Text;
                try
                {
                    // Out-of-range or unparsable period text falls back to smonth.
                    if (int.Parse(mm) < 1 || int.Parse(mm) >= 14)
                    {
                        this.cboPeriod.Text = smonth;
                    }
                }
                catch
                {
                    this.cboPeriod.Text = smonth;
                }
                try
                {
                    string name = this.cboCyName.Text;
                    if (name.Length > 40)
                    {
                        this.cboCyName.Text = name.Substring(0, 40);
                    }

                    this.lblCyNo.Content = this.txtCyNo.Text; 
                }
                catch
                {
                }

                // CheckCyNo has already shown a message and cleared the code when it fails, so
                // returning here keeps the user on step 2.
                if (CheckCyNo(txtCyNo.Text) == false)
                {
                    return;
                }
            }
            // The label's text is compared with text ids 88, 544 and 90. Text that matches none of
            // them leaves istep unchanged, and the panels are redrawn for the current step.
            Label lblstep = (Label)e.Source;
            if (lblstep.Content.ToString() == GUtility.DisText(88))
            {
                istep = 1;
            }
            if (lblstep.Content.ToString() == GUtility.DisText(544))
            {
                istep = 2;
            }
            if (lblstep.Content.ToString() == GUtility.DisText(90))
            {
                istep = 3;
            }

            if (istep == 1)
            {
                this.can2.Visibility = this.can3.Visibility = this.gd_step2.Visibility =
                this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                this.can1.Visibility = this.gd_step1.Visibility = System.Windows.Visibility.Visible;
                lblStep.Content = istep.ToString();
                imgNext.Content = GUtility.DisText(87);
            }
            else if (istep == 2)
            {
                this.can1.Visibility = this.can3.Visibility = this.gd_step1.Visibility
                = this.gd_step3.Visibility = System.Windows.Visibility.Hidden;
                this.can2.Visibility = this.gd_step2.Visibility = System.Windows.Visibility.Visible;
                imgNext.Content = GUtility.DisText(87);
                lblStep.Content = istep.ToString();
            }
            else if (istep == 3)
            {
                this.can1.Visibility = this.can2.Visibility = this.gd_step1.Visibility
                = this.gd_step2.Visibility = System.Windows.Visibility.Hidden;
                this.can3.Visibility = this.gd_step3.Visibility = System.Windows.Visibility.Visible;
                imgNext.Content = GUtility.DisText(86);
                lblStep.Content = istep.ToString();
            }
        }

        private void CloseWindow(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while can3 is disabled.
            if (can3.IsEnabled == false)
                e.Cancel = true;
        }

        /// <summary>
        /// 当启用年度文本失去焦点时如果清空或者不为数字，则默认为当前登录年
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboYear_LostFocus(object sender, RoutedEventArgs e)
        {
            // Resets the year to the current year when the text is out of the 1970–2099 range of
            // the Years list, or when it cannot be parsed.
            ComboBox cbo = e.Source as ComboBox;
            try
            {
                string yy = cbo.Text;

                if (int.Parse(yy) < 1970 || int.Parse(yy) > 2099)
                {
                    cbo.Text = DateTime.Now.ToString("yyyy");
                }
            }
            catch
            {
                cbo.Text = DateTime.Now.ToString("yyyy");
            }
        }

        private void CboYear_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Allows digit keys, the period key, Back, Delete and Tab, and marks every other key
            // handled so it never reaches the box.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.OemPeriod || e.Key == Key.Back
                || e.Key == Key.Delete || e.Key == Key.Tab)
            {
            }
            else
            {
                e.Handled = true;
            }

            // Left and Right are rejected by the check above, so this step allows them again for
            // moving the cursor.
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
        }

        private void CboYear_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Caps the editable text at 4 characters. Text that is not all digits, such as a typed
            // ".", is then rejected at this stage.
            ControlInputLength(this.cboYear, 4);
            e.Handled = !isNumberic(e.Text);
        }


        private void CboPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            // Resets the period to smonth when the text is outside 1–13 or cannot be parsed.
            ComboBox cboPeriod = e.Source as ComboBox;
            try
            {
                string mm = cboPeriod.Text;

                if (int.Parse(mm) < 1 || int.Parse(mm) >= 14)
                {
                    cboPeriod.Text = smonth;
                }
            }
            catch
            {
                cboPeriod.Text = smonth;
            }
        }

        private void CboPeriod_PreKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
               || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
               || e.Key == Key.OemPeriod || e.Key == Key.Back
               || e.Key == Key.Delete || e.Key == Key.Tab)
            {
            }
            else
            {
                e.Handled = true;
            }

            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
        }

        private void CboPeriod_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Caps the editable period text at 2 characters and rejects non-digit text.
            ControlInputLength(cboPeriod, 2);
            e.Handled = !isNumberic(e.Text); 
        }

        private void txtRate_PreKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
               || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
               || e.Key == Key.OemPeriod || e.Key == Key.Back
               || e.Key == Key.Delete || e.Key == Key.Tab)
            {
            }
            else
            {
                e.Handled = true;
            }

            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
        }

        private void txtRate_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts only digit text. No length limit is applied to this field.
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// 数字类型判断
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
                return false;
            foreach (char c in _string)
            {
                if (!System.Char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 控制ComboBox输入长度
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="len">控制长度</param>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                TextBox _TextBox = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                _TextBox.MaxLength = len;
            }
            catch
            {

            }
        }

        /// <summary>
        /// 币别名称控制长度在20个汉化字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboCyName_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Limits typed currency-name input to 20 characters.
            ControlInputLength(cboCyName, 20);

        }

        /// <summary>
        /// 粘贴时截取前20个字符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboCyName_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Handles Ctrl+V. Clipboard text longer than 20 characters is cut to its first 20 and
            // set directly, and the key is marked handled so the normal paste does not also run.
            // Shorter text pastes normally.
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && e.Key == Key.V)
            {
                // 粘帖时处理
                string text = System.Windows.Forms.Clipboard.GetText();
                if (text != null && text.Length > 20)
                {
                    cboCyName.Text = text.Substring(0, 20);

                    e.Handled = true;
                    return;
                }
            }

            e.Handled = false;
        }

        private void txtCyName_LostFos(object sender, RoutedEventArgs e)
        {
            // Trims the currency name to 40 characters and shows the current code in lblCyNo.
            string name = this.cboCyName.Text;
            if (name.Length > 40)
            {
                this.cboCyName.Text = name.Substring(0, 40);
            }
            this.lblCyNo.Content = this.txtCyNo.Text; 
        }

        private void txtCyScale_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Allows only digits 0–4, the arrow keys, Back and Delete. Every other key, Tab
            // included, is swallowed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D4)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad4)
                || e.Key == Key.Left || e.Key == Key.Right
                || e.Key == Key.Back || e.Key == Key.Delete)
            {
            }
            else
            {
                e.Handled = true;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the routed command query handled without setting CanExecute.
            e.Handled = true;
        }

        # region 

        private void txtCyNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // Checks the code when the field loses focus. The result is ignored here, because a
            // failed check has already cleared and refocused the field.
            CheckCyNo(this.txtCyNo.Text);
        }

        private bool CheckCyNo(string s)
        {


            // Rejects the code when GUtility.IsContainCN or IsContainNo reports a match. It then
            // shows message 76, clears the field, puts focus back and returns false.
            if (GUtility.IsContainCN(s) || GUtility.IsContainNo(s))
            {
                GUtility.ShowOKMessage(GUtility.DisText(76));
                this.txtCyNo.Text = "";
                this.txtCyNo.Focus();
                return false;
            }
            else
            {
                // An accepted code is upper-cased and passed through GUtility.ToDBC, then mirrored
                // into lblCyNo.
                this.txtCyNo.Text = GUtility.ToDBC(s.ToUpper());
                this.lblCyNo.Content = this.txtCyNo.Text; 
            }
            return true;
        }

        #endregion 
    }
}
