/*
 * Code-behind for a three-step wizard window that collects settings for a new account set:
 * currency, start year and period, period layout and tax rate. The istep field holds the current
 * step. StepClick, StepPreClick, goStep and the NEWACCT_OK message each switch the visible canvas
 * and grid pairs (can1/gd_step1 to can3/gd_step3) and the next-button caption to match that step.
 * The constructor registers a view model, fills the combo boxes from the clock and subscribes to
 * MVVM Light notification messages, which OnClosed unregisters. ShowPeriodSet opens a PeriodSet
 * dialog and copies its result back into labels and the period list, while key and text-input
 * handlers restrict what the year, period, rate and currency fields accept.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// NewAcct.xaml 的交互逻辑
    /// </summary>
    public partial class NewAcct : ChromeWindowEx
    {
        /// <summary>
        /// Current wizard step, 1 to 3. Every navigation handler reads and rewrites it before
        /// toggling panels, so it has to agree with which canvas is visible.
        /// </summary>
        int istep = 1;
        /// <summary>
        /// Scratch index shared by both loops in SetInitValue. It is reset to 0 before the period
        /// loop, so if no month matches, the first period stays selected.
        /// </summary>
        int iIndex = 0;
        string s = string.Empty;

        /// <summary>
        /// Current month without a leading zero, for example "07" becomes "7". It is the default
        /// period and also the fallback when period input is out of range.
        /// </summary>
        private string smonth;
        /// <summary>
        /// Period combo items use 0-based keys and 1-based text, for example key 0 holds "1".
        /// ShowPeriodSet rebuilds this list when the period count changes.
        /// </summary>
        private Dictionary<int, string> periodlist;
        public NewAcct()
        {

            ViewModelLocator.RegisterModel(ModelType.NewAcctModel);
            InitializeComponent();
            SetInitValue();

            
            // The subscription is keyed on this window instance; OnClosed removes it again.
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
        }

        /// <summary>
        /// Fills the labels and the three combo boxes from the clock: the current year as start
        /// year and a period count of 12. The period-dates label is left empty, which ShowPeriodSet
        /// treats as "send the default layout".
        /// </summary>
        private void SetInitValue()
        {
            lblStartYear.Content = DateTime.Now.ToString("yyyy");
            lblPeriodCount.Content = "12";
            lblPeriodDates.Content = "";

            // ToString("MM") always gives two digits, so stripping a leading '0' makes it match
            // the period item text, for example "03" becomes "3". Without this, the period loop
            // would never match in months one to nine.
            smonth = DateTime.Now.ToString("MM");
            if (smonth.Substring(0, 1) == "0")
                smonth = smonth.Substring(1, 1);

            // Display names keyed 0 to 5. ChangeCurrencyNo maps the same selected indexes to
            // codes, so the order here and the order of its cases must stay aligned.
            Dictionary<int, string> rootList = new Dictionary<int, string>();
            rootList.Add(0, "人民币");
            rootList.Add(1, "美元");
            rootList.Add(2, "港币");
            rootList.Add(3, "欧元");
            rootList.Add(4, "英磅");
            rootList.Add(5, "日元");


            cboCyName.ItemsSource = rootList;
            cboCyName.SelectedValuePath = "Key";
            cboCyName.DisplayMemberPath = "Value";
            cboCyName.SelectedIndex = 0;

            int i = 0;
            Dictionary<int, string> rootList1 = new Dictionary<int, string>();
            // Years 1970 to 2099 are keyed by their offset from 1970, for example year 2030 gets
            // key 60. iIndex records the key of the current year so that year starts selected.
            for (i = 1970; i < 2100; i++)
            {
                rootList1.Add(i - 1970, (i).ToString());
                if (string.Compare (i.ToString (),DateTime.Now.ToString ("yyyy"))==0)
                    iIndex = i-1970;
            }
                

            cboYear.ItemsSource = rootList1;
            cboYear.SelectedValuePath = "Key";
            cboYear.DisplayMemberPath = "Value";
            cboYear.SelectedIndex = iIndex;

            periodlist = new Dictionary<int, string>();
            iIndex=0;
            // Periods 1 to 12 get keys 0 to 11, and the key of the current month is selected; for
            // example month "7" selects key 6.
            for (i = 1; i < 13; i++)
            {
                periodlist.Add(i - 1, i.ToString());
                if (string.Compare (i.ToString (),smonth)==0)
                    iIndex=i-1;
            }
                

            cboPeriod.ItemsSource = periodlist;
            cboPeriod.SelectedValuePath = "Key";
            cboPeriod.DisplayMemberPath = "Value";
            cboPeriod.SelectedIndex = iIndex;


        }

        /// <summary>
        /// Maps the selected currency index to its code and mirrors that code into lblCyNo. Any
        /// index outside 0 to 5, such as -1 when nothing is selected, leaves txtCyNo unchanged, but
        /// it is still copied to the label.
        /// </summary>
        private void ChangeCurrencyNo(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (cboCyName.SelectedIndex)
            {
                case 0:
                    txtCyNo.Text = "RMB";
                    break;
                case 1:
                    txtCyNo.Text = "USD";
                    break;
                case 2:
                    txtCyNo.Text = "HKD";
                    break;
                case 3:
                    txtCyNo.Text = "EUR";
                    break;
                case 4:
                    txtCyNo.Text = "GBP";
                    break;
                case 5:
                    txtCyNo.Text = "JPY";
                    break;
                default:
                    break;
            }
            lblCyNo.Content = txtCyNo.Text;
        }

        #region   changeStep
        /// <summary>
        /// Advances one step. From step 1 it shows panel pair 2; from step 2 it shows pair 3 and
        /// switches the caption to the build text. At step 3 it only refreshes lblStep and the
        /// caption and never goes further.
        /// </summary>
        private void StepClick(object sender, RoutedEventArgs e)
        {
            if (istep == 1)
            {
                can2.Visibility = Visibility.Visible;
                gd_step2.Visibility = Visibility.Visible;
                can1.Visibility = Visibility.Collapsed;
                gd_step1.Visibility = Visibility.Collapsed;
                can3.Visibility = Visibility.Collapsed;
                gd_step3.Visibility = Visibility.Collapsed;
                istep = 2;
                imgNext.Content = "下一步";


            }
            else if (istep == 2)
            {
                can3.Visibility = Visibility.Visible;
                gd_step3.Visibility = Visibility.Visible;
                can1.Visibility = Visibility.Collapsed;
                gd_step1.Visibility = Visibility.Collapsed;
                can2.Visibility = Visibility.Collapsed;
                gd_step2.Visibility = Visibility.Collapsed;
                istep = 3;
                imgNext.Content = "开始建账";

            }
            else if (istep == 3)
            {
                lblStep.Content = istep.ToString();
                imgNext.Content = "开始建账";
            }
        }

        /// <summary>
        /// Opens a Windows Forms folder picker starting at the current txtPath value. The path is
        /// replaced only when the user confirms with OK, and the using block disposes the dialog
        /// afterwards.
        /// </summary>
        private void GetPath(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = txtPath.Text;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }

        }

        /// <summary>
        /// Moves back one step and refreshes lblStep; at step 1 nothing happens. Any istep of 3 or
        /// more goes back to step 2.
        /// </summary>
        private void StepPreClick(object sender, RoutedEventArgs e)
        {
            if (istep == 2)
            {
                can1.Visibility = Visibility.Visible;
                gd_step1.Visibility = Visibility.Visible;
                can2.Visibility = Visibility.Collapsed;
                gd_step2.Visibility = Visibility.Collapsed;
                can3.Visibility = Visibility.Collapsed;
                gd_step3.Visibility = Visibility.Collapsed;
                istep = 1;
                imgNext.Content = "下一步";
                lblStep.Content = istep.ToString();
            }
            else if (istep >= 3)
            {
                can2.Visibility = Visibility.Visible;
                gd_step2.Visibility = Visibility.Visible;
                can1.Visibility = Visibility.Collapsed;
                gd_step1.Visibility = Visibility.Collapsed;
                // can3 is set to Hidden here rather than Collapsed, so unlike the other hidden
                // panels it still takes up layout space.
                can3.Visibility = Visibility.Hidden;
                gd_step3.Visibility = Visibility.Collapsed;
                imgNext.Content = "下一步";
                istep = 2;
                lblStep.Content = istep.ToString();
            }
        }
        #endregion


        private bool IsNumberic(string strValue)
        {
            if (strValue == null || strValue == "") return false;
            foreach (char ch in strValue)
                if (!char.IsDigit(ch)) return false;
            return true;
        }

        private void DoFinish(object sender, RoutedEventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        void SelectVchGroup(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the rate from whichever radio button is checked: rdoSmall gives 3 and rdoCommon
        /// gives 17. With neither checked, the text is left as it is.
        /// </summary>
        private void ChangeTaxRate(object sender, RoutedEventArgs e)
        {
            if (rdoSmall.IsChecked == true )
                txtTaxRate.Text = "3";
            if (rdoCommon.IsChecked == true)
                txtTaxRate.Text = "17";
        }

        #region 建立新账套OK以后，ssh新建帐套完成后，清空临时对象
        /// <summary>
        /// The PeriodSet dialog opened by ShowPeriodSet. It is set to null on the close message, on
        /// the status-bar message and when ShowPeriodSet throws.
        /// </summary>
        private PeriodSet ps;

        /// <summary>
        /// Dispatches messenger notifications by their name and ignores unknown names. Any
        /// exception is caught, so a failing UI update here never propagates back to the sender;
        /// the method returns null on every path.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                string notificationMessageName = msg.Notification;
                switch (notificationMessageName)
                {

                    // Closing the window also runs OnClosed, which removes this message
                    // subscription.
                    case "CLOSE_CREATEACCT":
                        {
                            ps = null;
                            this.Close();
                            break;
                        }
                    // Resets the wizard to step 1 and puts the cursor in the account name with its
                    // text selected, ready for another account set.
                    case "NEWACCT_OK":
                        {
                            istep = 1;
                            can2.Visibility = Visibility.Collapsed;
                            can3.Visibility = Visibility.Collapsed; ;
                            can1.Visibility = Visibility.Visible;
                            // Each grid copies its canvas's visibility, so the grids always follow
                            // their canvases.
                            gd_step1.Visibility = can1.Visibility;
                            gd_step2.Visibility = can2.Visibility;
                            gd_step3.Visibility = can3.Visibility;
                            lblStep.Content = istep.ToString();
                            imgNext.Content = "下一步";
                            txtAcctName.Focus();
                            txtAcctName.SelectAll();
                            break;
                        }
                    case "UPDATESSH_STATUSBARTEXT":
                        {
                            // Gives the next button the previous button's style and drops the
                            // PeriodSet reference.
                            imgNext.Style = imgPre.Style;
                            ps = null;                            
                            break;
                        }
                    default:
                        break;
                }
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// The base close logic runs first, then the subscription made in the constructor is
        /// removed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        #endregion

        #region 会计科目
        /// <summary>
        /// Locks the account selection: it disables the update button and cboAcct and gives the
        /// button imgPre's style. SetViewAcctEnable reverses this, using imgNext's style.
        /// </summary>
        private void SetViewAcct(object sender, RoutedEventArgs e)
        {
            btnUpdateAcct.IsEnabled = false;
            cboAcct.IsEnabled = false;
            btnUpdateAcct.Style = imgPre.Style;
        }

        private void SetViewAcctEnable(object sender, RoutedEventArgs e)
        {
            btnUpdateAcct.IsEnabled = true;
            cboAcct.IsEnabled = true;
            btnUpdateAcct.Style = imgNext.Style;
        }
        /// <summary>
        /// Turns the combo index into the id passed to ViewAcctDetailWindow. Indexes 0 to 4 become
        /// 1 to 5, and later indexes skip four ids, so index 5 gives 10 and index 6 gives 11. The
        /// detail window is modal and owned by this window.
        /// </summary>
        private void ShowAcctDeatil(object sender, RoutedEventArgs e)
        {
            int ai;

            if (cboAcct.SelectedIndex < 5)
                ai = cboAcct.SelectedIndex + 1;
            else
                ai = cboAcct.SelectedIndex + 1 + 4;
            ViewAcctDetailWindow nvd = new ViewAcctDetailWindow(ai.ToString());
            nvd.Owner = this;
            nvd.ShowDialog();
        }

        #endregion

        #region  会计年度 / 会计期间
        /// <summary>
        /// Builds the settings dictionary for PeriodSet and shows the dialog modally. If the dialog
        /// reports bClosed, it copies the start year, period count, date string and nature flag
        /// back into labels, then rebuilds the period combo to match the new count.
        /// </summary>
        private void ShowPeriodSet(object sender, RoutedEventArgs e)
        {
            try
            {
                string sYear = string.Empty;
                // An empty year box falls back to the start-year label, which SetInitValue fills
                // with the current year.
                if (string.IsNullOrEmpty (cboYear.Text))
                    sYear = lblStartYear.Content.ToString();
                else
                    sYear = cboYear.Text;
                Dictionary<string, string> infos = new Dictionary<string, string>();
                infos.Add("StartYear", sYear);

                // An empty dates label means no layout has been accepted yet, so nature "1", 12
                // periods and a fixed date string are sent. Otherwise the values from the last
                // accepted dialog are sent back.
                if (lblPeriodDates.Content.ToString() == "")
                {
                    infos.Add("IsNature", "1");
                    infos.Add("PeriodCount", "12");
                    infos.Add("InitDates", "010102010301040105010601070108010901100111011201");
                }
                else
                {
                    if (lblNature.Content.ToString() == "1")
                        infos.Add("IsNature", "1");
                    else
                        infos.Add("IsNature", "0");
                    infos.Add("PeriodCount", lblPeriodCount.Content.ToString());
                    infos.Add("InitDates", lblPeriodDates.Content.ToString());
                }

                ps = new PeriodSet(infos);
                ps.Owner = this;
                ps.startYear = sYear;
                ps.txtYear.Text = sYear;
                // When there is no nature flag, or the flag is "1", the year-period text is
                // cleared before it is handed to the dialog.
                if (lblNature.Content == null)
                    lblYearPeriod.Content = "";
                else if (lblNature.Content.ToString() == "1")
                    lblYearPeriod.Content = "";
                ps.lblYearPeriod.Content = lblYearPeriod.Content;
                ps.ShowDialog();

                // Results are applied only when the dialog has set bClosed and has a non-empty
                // start year; otherwise the labels and the period list stay as they were.
                if (!string.IsNullOrEmpty(ps.startYear.ToString()) && ps.bClosed)
                {

                    lblStartYear.Content = ps.startYear.ToString();
                    lblPeriodCount.Content = ps.PeriodCoount;
                    lblPeriodDates.Content = ps.dateinfo;
                    cboYear.Text = ps.startYear.ToString();
                    lblYearPeriod.Content = ps.lblYearPeriod.Content.ToString();
                    // A checked nature box stores "1" and clears the year-period text. The next
                    // call reads this flag to choose the IsNature value.
                    if (ps.chkNature.IsChecked == true)
                    {
                        lblNature.Content = "1";
                        lblYearPeriod.Content = "";
                    }
                    else
                        lblNature.Content = "0";

                    if (!string.IsNullOrEmpty( lblPeriodCount.Content.ToString()))
                    {
                        int i = 0;
                        periodlist = new Dictionary<int, string>();
                        int isel = cboPeriod.SelectedIndex;
                        // Rebuilds periods 1 to the new count and keeps the previous selection,
                        // clamped to the last period. For example, period 12 selected with a new
                        // count of 10 becomes index 9.
                        for (i = 1; i < int.Parse(lblPeriodCount.Content.ToString()) + 1; i++)
                            periodlist.Add(i - 1, i.ToString());
                        if (isel > int.Parse(lblPeriodCount.Content.ToString()) - 1)
                            isel = int.Parse(lblPeriodCount.Content.ToString()) - 1;
                        cboPeriod.ItemsSource = periodlist;
                        cboPeriod.SelectedValuePath = "Key";
                        cboPeriod.DisplayMemberPath = "Value";
                       
                        cboPeriod.SelectedIndex = isel;

                    }
                }
                //添加在PeridSet 会计年会中使用
                ViewModelLocator.UnRegisterModel(ModelType.PeriodSetModel);
            }
            catch
            {
                ps = null;
            }
        }

        #endregion

        /// <summary>
        /// Jumps straight to the step whose label was clicked. When leaving step 2, it first
        /// repairs the year and period text and validates the currency code; an invalid code
        /// cancels the jump.
        /// </summary>
        private void goStep(object sender, MouseButtonEventArgs e)
        {
            string scboYear = string.Empty;
            string scboPeriod = string.Empty;
            if (istep == 2)
            {
                scboYear = cboYear.Text;
                try
                {
                    // Years outside 1970 to 2998 reset to the current year. Non-numeric text makes
                    // int.Parse throw, and the catch applies the same reset.
                    if (int.Parse(scboYear) < 1970 || int.Parse(scboYear) >= 2999)
                        cboYear.Text = DateTime.Now.ToString("yyyy");
                }
                catch
                {
                    cboYear.Text = DateTime.Now.ToString("yyyy");
                }
                scboPeriod = cboPeriod.Text;
                try
                {
                    // Periods outside 1 to 13, or text that is not a number, reset to the current
                    // month.
                    if (int.Parse(scboPeriod) < 1 || int.Parse(scboPeriod) >= 14)
                        cboPeriod.Text = smonth;
                }
                catch
                {
                    cboPeriod.Text = smonth;
                }

                try
                {
                    if (cboCyName.Text.Length > 40)
                        cboCyName.Text = cboCyName.Text.Substring(0, 40);
                    lblCyNo.Content = txtCyNo.Text;
                }
                catch
                {
                }
                // On failure CheckCyNo clears the code and focuses it, so returning here keeps the
                // user on step 2.
                if (!CheckCyNo(txtCyNo.Text))
                {
                    return;
                }


            }

            // The event source must be a Label. Its text chooses the step, and any other text
            // leaves istep unchanged, so the current step is just redrawn.
            Label lb = (Label)e.Source;
            if (lb.Content.ToString() == "系统信息")
                istep = 1;
            if (lb.Content.ToString() == "参数设置")
                istep = 2;
            if (lb.Content.ToString() == "基础资料")
                istep = 3;

            if (istep == 1)
            {
                can2.Visibility = Visibility.Collapsed;
                can3.Visibility = Visibility.Collapsed; ;
                can1.Visibility = Visibility.Visible;
                gd_step1.Visibility = can1.Visibility;
                gd_step2.Visibility = can2.Visibility;
                gd_step3.Visibility = can3.Visibility;
                lblStep.Content = istep.ToString();
                imgNext.Content = "下一步";

            }
            else if (istep == 2)
            {
                can1.Visibility = Visibility.Collapsed;
                can3.Visibility = Visibility.Collapsed; ;
                can2.Visibility = Visibility.Visible;
                gd_step1.Visibility = can1.Visibility;
                gd_step2.Visibility = can2.Visibility;
                gd_step3.Visibility = can3.Visibility;
                imgNext.Content = "下一步";
                lblStep.Content = istep.ToString();
            }
            else if (istep == 3)
            {
                can1.Visibility = Visibility.Collapsed;
                can2.Visibility = Visibility.Collapsed;
                can3.Visibility = Visibility.Visible; ;
                gd_step1.Visibility = can1.Visibility;
                gd_step2.Visibility = can2.Visibility;
                gd_step3.Visibility = can3.Visibility;
                imgNext.Content = "开始建账";
                lblStep.Content = istep.ToString();
            }

        }


        private void CloseWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled for as long as can3 is disabled.
            if (can3.IsEnabled == false)
                e.Cancel = true;
        }

        #region change value
        /// <summary>
        /// When the year box loses focus, text outside 1970 to 2099, or text that is not a number
        /// such as "20a", is replaced by the current year.
        /// </summary>
        private void CboYear_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            try
            {
                if (int.Parse(cb.Text) < 1970 || int.Parse(cb.Text) > 2099)
                    cb.Text = DateTime.Now.ToString("yyyy");
            }
            catch
            {
                cb.Text = DateTime.Now.ToString("yyyy");
                
            }

        }


        private void CboYear_PreKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blocks every key except main-row and numpad digits, period, Backspace, Delete and
            // Tab. Left and Right are then let through again.
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key == Key.OemPeriod || e.Key == Key.Back || e.Key == Key.Delete) || e.Key == Key.Tab))
                e.Handled = true;
            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;

        }

        /// <summary>
        /// Caps the editable text at 4 characters and rejects composed text that is not all digits.
        /// </summary>
        private void CboYear_PreInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ControlInputLength(cboYear, 4);
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// When the period box loses focus, text outside 1 to 13, or text that is not a number, is
        /// replaced by the current month.
        /// </summary>
        private void CboPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            try
            {
                if (int.Parse(cb.Text) < 1 || int.Parse(cb.Text) >= 14)
                    cb.Text = smonth;
            }
            catch
            {
                cb.Text = smonth;
            }
        }

        private void CboPeriod_PreKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Same key filter as the year box: digits, period, Backspace, Delete, Tab, Left and
            // Right.
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key == Key.OemPeriod || e.Key == Key.Back || e.Key == Key.Delete) || e.Key == Key.Tab))
                e.Handled = true;
            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void CboPeriod_PreInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Caps typed period text at 2 characters and accepts digits only.
            ControlInputLength(cboPeriod, 2);
            e.Handled = !isNumberic(e.Text);
        }
        #endregion

        #region 税率
        private void txtRate_PreKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Same key filter as the year and period boxes, applied to the tax rate.
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key == Key.OemPeriod || e.Key == Key.Back || e.Key == Key.Delete) || e.Key == Key.Tab))
                e.Handled = true;
            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }
        private void txtRate_PreInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only all-digit text is accepted, so typing a decimal separator is rejected here even
            // though the key filter lets the period key through.
            e.Handled = !isNumberic(e.Text);

        }
        #endregion
        /// <summary>
        /// Returns true only for a non-empty string in which char.IsDigit holds for every
        /// character. Null and empty return false, so the input handlers reject an empty
        /// composition.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (_string == null || _string == "") return false;
            foreach (char ch in _string)
                if (!char.IsDigit(ch)) return false;
            return true;
        }


        /// <summary>
        /// Sets MaxLength on the template's PART_EditableTextBox. If the part cannot be found, the
        /// resulting exception is swallowed and no limit is set.
        /// </summary>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                TextBox txt = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                txt.MaxLength = len;
            }
            catch
            {
            }
        }

        private void CboCyName_PreInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Limits typed currency names to 20 characters.
            ControlInputLength(cboCyName, 20);
        }

        private void CboCyName_PreKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+V with more than 20 clipboard characters puts only the first 20 into the box
            // and suppresses the normal paste. Shorter text pastes normally.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                string str;
                str = System.Windows.Forms.Clipboard.GetText();

                if (str != null)
                {
                    if (str.Length > 20)
                    {
                        cboCyName.Text = str.Substring(0, 20);
                        e.Handled = true;
                        return;
                    }
                }
            }
            e.Handled = false;
        }

        private void txtCyNo_PreKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void txtCyNo_PreTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Trims the currency name to 40 characters and copies the code into lblCyNo, the same
        /// steps goStep runs when leaving step 2.
        /// </summary>
        private void txtCyName_LostFos(object sender, RoutedEventArgs e)
        {
            if (cboCyName.Text.Length > 40)
                cboCyName.Text = cboCyName.Text.Substring(0, 40);
            lblCyNo.Content = txtCyNo.Text;
        }

        private void txtCyScale_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Accepts only digit keys 0 to 4, from the main row or the numpad, plus Left, Right,
            // Backspace and Delete. Every other key, including Tab, is blocked.
            if (!((e.Key >= Key.D0 && e.Key <= Key.D4) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad4) ||
                (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Delete)))
                e.Handled = true;
        }

        private void txtCyScale_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the event handled without setting CanExecute.
            e.Handled = true;
        }

        private void txtCyNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // The result is ignored here; an invalid code is still cleared and refocused inside
            // CheckCyNo.
            CheckCyNo(txtCyNo.Text);
        }

        /// <summary>
        /// Rejects a code that GUtility.IsContainCN or IsContainNo flags: it shows a message,
        /// clears and focuses txtCyNo, and returns false. Otherwise it upper-cases the code, passes
        /// it through GUtility.ToDBC, and writes the result to both txtCyNo and lblCyNo.
        /// </summary>
        private bool CheckCyNo(string s)
        {

            if (GUtility.IsContainCN(s) || GUtility.IsContainNo(s))
            {
                GUtility.ShowOKMessage("币别代码应该全是字母");
                txtCyNo.Text = "";
                txtCyNo.Focus();
 
                return false;
            }
            else
            {
                txtCyNo.Text = GUtility.ToDBC(s.ToUpper());
                lblCyNo.Content = txtCyNo.Text;
                return true;
            }

        }

        private void txtAcctName_GotFocus(object sender, RoutedEventArgs e)
        {
        }

    

    }
}
