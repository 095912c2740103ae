/*
 * Runs a two-step setup window whose panel pairs (can1/gd_step1 and can2/gd_step2) are swapped by
 * StepClick, StepPreClick and goStep. The istep field records which step is showing, and imgNext's
 * caption changes with it. SetInitValue fills the currency, year and period combo boxes from the
 * current date. ShowPeriodSet opens a PeriodSet dialog, copies its results into labels and
 * rebuilds the period list from them. Key and text-input handlers hold several fields to digits
 * and fixed lengths, and CheckCyNo must pass before goStep leaves step 2. Messenger notifications
 * close the window or reset it to step 1; the constructor subscribes and OnClosed unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.Common;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// NewAcctOEM.xaml 的交互逻辑
    /// </summary>
    public partial class NewAcctOEM : ChromeWindowEx
    {
        /// <summary>
        /// Current step, 1 or 2. Every navigation handler reads it to choose the panel, and the
        /// NEWACCTOEM_OK message resets it to 1.
        /// </summary>
        private int istep = 1;
        /// <summary>
        /// Scratch index used by SetInitValue: first the current year's position in the year list,
        /// then the current month's position in the period list.
        /// </summary>
        private int iIndex = 0;
        private string s = string.Empty;
        /// <summary>
        /// Current month without a leading zero, e.g. "03" becomes "3". It is matched against
        /// period texts and is the fallback when the period box holds an invalid entry.
        /// </summary>
        private string smonth;
        /// <summary>
        /// Items for cboPeriod, keyed 0..n-1 with texts "1".."n". Rebuilt when PeriodSet returns a
        /// new period count.
        /// </summary>
        private Dictionary<int, string> periodlist;
        /// <summary>
        /// Last PeriodSet opened by ShowPeriodSet. Set to null after an exception and on the close
        /// and status-bar messages.
        /// </summary>
        private PeriodSet ps;

        /// <summary>
        /// Registers the model with the locator before the XAML loads, then fills the controls. The
        /// NotificationMessage subscription is keyed on this instance, so OnClosed can remove it.
        /// </summary>
        public NewAcctOEM()
        {
            ViewModelLocator.RegisterModel(ModelType.NewAcctOEMModel);
            InitializeComponent();
            SetInitValue();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        #region 界面初始化
        /// <summary>
        /// Seeds the period labels with the current year, 12 periods and empty dates. The empty
        /// lblPeriodDates later tells ShowPeriodSet that no period setup has been saved yet.
        /// </summary>
        private void SetInitValue()
        {
            // 会计期间及单据日期
            lblStartYear.Content = DateTime.Now.ToString("yyyy");
            lblPeriodCount.Content = "12";
            lblPeriodDates.Content = "";

            smonth = DateTime.Now.ToString("MM");
            // ToString("MM") always gives two digits, so only the first character can be a leading
            // zero.
            if (smonth.Substring(0, 1) == "0")
                smonth = smonth.Substring(1, 1);

            // Keys 0–5 follow the same order as the SelectedIndex cases in ChangeCurrencyNo, which
            // turn the chosen entry into its code.
            Dictionary<int, string> d1 = new Dictionary<int, string>();
            d1.Add(0, "人民币");
            d1.Add(1, "美元");
            d1.Add(2, "港币");
            d1.Add(3, "欧元");
            d1.Add(4, "英磅");
            d1.Add(5, "日元");
            Dictionary<int, string> dbinfo = d1;

            // Binding a dictionary shows each pair's Value and makes SelectedValue its Key; index
            // 0 selects the first entry.
            cboCyName.ItemsSource = dbinfo;
            cboCyName.SelectedValuePath = "Key";
            cboCyName.DisplayMemberPath = "Value";
            cboCyName.SelectedIndex = 0;

            int i = 0;

            // 年、会计期间赋值 
            Dictionary<int, string> ItOrder = new Dictionary<int, string>();
            // Years 1970 to 2099 are keyed by their offset from 1970, so a key is also the list
            // index. For example, 1975 gets key 5, and if it is the current year iIndex becomes 5.
            for (i = 1970; i < 2100; i++)
            {
                ItOrder.Add(i - 1970, i.ToString());
                if (string.Compare(i.ToString(), DateTime.Now.ToString("yyyy")) == 0)
                    iIndex = i - 1970;
            }

            cboYear.ItemsSource = ItOrder;
            cboYear.SelectedValuePath = "Key";
            cboYear.DisplayMemberPath = "Value";
            cboYear.SelectedIndex = iIndex;

            periodlist = new Dictionary<int, string>();
            // Reset so the first period stays selected if no month text matches.
            iIndex = 0;
            // Periods 1–12 are keyed 0–11, so smonth "3" selects index 2.
            for (i = 1; i < 13; i++)
            {
                periodlist.Add(i - 1, i.ToString());
                if (string.Compare(i.ToString(), smonth) == 0)
                    iIndex = i - 1;
            }

            cboPeriod.ItemsSource = periodlist;
            cboPeriod.SelectedValuePath = "Key";
            cboPeriod.DisplayMemberPath = "Value";
            cboPeriod.SelectedIndex = iIndex;
        }

        #region 币别名称联动币代码
        /// <summary>
        /// Writes the code for the selected entry into txtCyNo and mirrors it into lblCyNo. An
        /// index outside 0–5, such as -1 with no selection, keeps the previous code.
        /// </summary>
        private void ChangeCurrencyNo(object sender, SelectionChangedEventArgs e)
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
            }
            lblCyNo.Content = txtCyNo.Text;
        }
        #endregion

        #region 更改步骤
        /// <summary>
        /// Forward button. From step 1 it hides the step-1 panels, shows step 2 and changes the
        /// caption. From step 2 it only refreshes lblStep and the caption.
        /// </summary>
        private void StepClick(object sender, RoutedEventArgs e)
        {            
            if (istep == 1)
            {
                can2.Visibility = System.Windows.Visibility.Visible;
                // Each grid copies its canvas's visibility, so the two members of a pair always
                // change together.
                gd_step2.Visibility = can2.Visibility;

                can1.Visibility = System.Windows.Visibility.Hidden;
                gd_step1.Visibility = can1.Visibility; 
                istep = 2;
                imgNext.Content = "开始建账";
             }
            else
            if (istep == 2)
            {
                lblStep.Content = istep.ToString();               
                imgNext.Content = "开始建账";
            }
        }
        
        #region 路径选择
        /// <summary>
        /// Opens a WinForms folder browser at the current txtPath text and writes back the chosen
        /// folder only on OK. The using block disposes the dialog.
        /// </summary>
        private void GetPath(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = txtPath.Text;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                    txtPath.Text = dialog.SelectedPath;
             }
        }
        #endregion

        #region 步骤更改
        /// <summary>
        /// Back button. It acts only on step 2, returning to step 1 with the first caption and an
        /// updated lblStep.
        /// </summary>
        private void StepPreClick(object sender, RoutedEventArgs e)
        {
            if (istep == 2)
            {
                can1.Visibility = System.Windows.Visibility.Visible;
                gd_step1.Visibility = can1.Visibility;

                can2.Visibility = System.Windows.Visibility.Hidden;
                gd_step2.Visibility = can2.Visibility;
                istep = 1;
                imgNext.Content = "下一步";

                lblStep.Content = istep.ToString();
            }
        }
        #endregion

        #region 税率变化
        /// <summary>
        /// Fills the tax rate from the checked radio button: 3 for rdoSmall, 17 for rdoCommon. If
        /// neither is checked, the text is left as it is.
        /// </summary>
        private void ChangeTaxRate(object sender, RoutedEventArgs e)
        {
            if (rdoSmall.IsChecked == true)
                txtTaxRate.Text = "3";
            if (rdoCommon.IsChecked == true)
                txtTaxRate.Text = "17";
        }
        #endregion

        /// <summary>
        /// True only for non-empty text in which every character passes Char.IsDigit.
        /// </summary>
        private bool IsNumberic(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return false;

            foreach (char c1 in strValue)
            {
                if (!Char.IsDigit(c1))
                    return false;
            }

            return true;
        }
        #endregion
        #region 选择会计期间日期
        /// <summary>
        /// Sends the saved period settings to a modal PeriodSet and applies what it returns. Any
        /// exception drops the dialog reference silently and skips the model unregistering at the
        /// end.
        /// </summary>
        private void ShowPeriodSet(object sender, RoutedEventArgs e)
        {
            try
            {
                string syear = string.Empty;
                // Typed year text wins; lblStartYear is used only when the combo box text is
                // empty.
                if (string.IsNullOrEmpty(cboYear.Text))
                    syear = lblStartYear.Content.ToString();
                else
                    syear = cboYear.Text;

                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("StartYear", syear);
                // With no saved dates, a natural year of 12 periods and a fixed default date
                // string are requested. Otherwise the stored nature flag, period count and dates
                // are sent, so the dialog reopens with them.
                if (lblPeriodDates.Content.ToString() == "")
                {
                    dic.Add("IsNature", "1");
                    dic.Add("PeriodCount", "12");
                    dic.Add("InitDates", "010102010301040105010601070108010901100111011201");
                }
                else
                {
                    if (lblNature.Content.ToString() == "1")
                        dic.Add("IsNature", "1");
                    else
                        dic.Add("IsNature", "0");
                    dic.Add("PeriodCount", lblPeriodCount.Content.ToString());
                    dic.Add("InitDates", lblPeriodDates.Content.ToString());
                }
                ps = new PeriodSet(dic);
                ps.Owner = this;
                ps.startYear = syear;
                ps.txtYear.Text = syear;
                // The year-period text is cleared when there is no nature flag or the year is
                // natural. A non-natural setup keeps its stored text for the dialog.
                if (lblNature.Content == null)
                    lblYearPeriod.Content = "";
                else if (lblNature.Content.ToString() == "1") // 自然年
                    lblYearPeriod.Content = "";                

                ps.lblYearPeriod.Content = lblYearPeriod.Content;

                // ShowDialog blocks until PeriodSet closes, so its fields are read only after the
                // user is done.
                ps.ShowDialog();
                // Results are applied only when startYear is non-empty and the dialog set bClosed.
                if (!string.IsNullOrEmpty(ps.startYear.ToString()) && ps.bClosed) // 有参数传进来
                {
                    lblStartYear.Content = ps.startYear.ToString();
                    lblPeriodCount.Content = ps.PeriodCoount;
                    lblPeriodDates.Content = ps.dateinfo;
                    cboYear.Text = ps.startYear.ToString();

                    lblYearPeriod.Content = ps.lblYearPeriod.Content.ToString();

                    // 生成自然年标志
                    if (ps.chkNature.IsChecked == true)
                    {
                        lblNature.Content = "1";
                        lblYearPeriod.Content = "";
                    }
                    else
                        lblNature.Content = "0";

                    // Rebuilds the period list for the new count and clamps the old selection to
                    // the last period. For example, count 10 with index 11 selected gives index 9,
                    // so period 10 is shown.
                    if (!string.IsNullOrEmpty(lblPeriodCount.Content.ToString()))
                    {
                        int i = 0;
                        periodlist = new Dictionary<int, string>();
                        int index = cboPeriod.SelectedIndex;
                        for (i = 1; i < int.Parse(lblPeriodCount.Content.ToString()) + 1; i++)
                            periodlist.Add(i - 1, i.ToString());
                        if (index > int.Parse(lblPeriodCount.Content.ToString()) - 1)
                            index = int.Parse(lblPeriodCount.Content.ToString()) - 1;

                        cboPeriod.ItemsSource = periodlist;
                        cboPeriod.SelectedValuePath = "Key";
                        cboPeriod.DisplayMemberPath = "Value";
                        cboPeriod.SelectedIndex = index;
                    }
                }

                // Runs after every dialog pass that did not throw, whether or not results were
                // applied.
                ViewModelLocator.UnRegisterModel(ModelType.PeriodSetModel);
            }
            catch { ps = null; }
        }
        #endregion

        #endregion

        #region Messager信使函数
        /// <summary>
        /// Acts on the notification text. CLOSE_CREATEACCTOEM closes the window. NEWACCTOEM_OK
        /// returns to step 1 and selects the account name for the next entry.
        /// UPDATESSH_STATUSBARTEXT gives imgNext the style of imgPre. Other texts and any exception
        /// are ignored, and the return value is always null.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                switch (msg.Notification)
                {
                    case "CLOSE_CREATEACCTOEM":
                        ps = null;
                        this.Close();
                        break;

                    // 账套创建成功 
                    case "NEWACCTOEM_OK":
                        istep = 1;
                        can2.Visibility = System.Windows.Visibility.Hidden;
                        can1.Visibility = System.Windows.Visibility.Visible;

                        gd_step1.Visibility = can1.Visibility;
                        gd_step2.Visibility = can2.Visibility;
                        lblStep.Content = istep.ToString();
                        imgNext.Content = "下一步";
                        txtAcctName.Focus();
                        txtAcctName.SelectAll();
                        break;

                    case "UPDATESSH_STATUSBARTEXT":
                        imgNext.Style = imgPre.Style;                       
                        ps = null;
                        break;

                }
            }
            catch
            {
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Removes the messenger registration so a closed window gets no further notifications.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        #region 直接跳转步骤
        /// <summary>
        /// Jump by clicking a step label. When leaving step 2, invalid year and period text is
        /// repaired and the currency name trimmed, and a failed CheckCyNo cancels the jump. The
        /// clicked label's text then picks the target step, and the panels are redrawn to match.
        /// </summary>
        private void goStep(object sender, MouseButtonEventArgs e)
        {
            string scyno;
           
            if (istep == 2)
            {
                scyno = cboYear.Text;
                try {
                    // Year text that does not parse or is out of range is replaced by the current
                    // year.
                    if (int.Parse(scyno) < 1970 || int.Parse(scyno) >= 2999)
                        cboYear.Text = DateTime.Now.ToString("yyyy");
                }
                catch {
                    cboYear.Text = DateTime.Now.ToString("yyyy");
                }

                scyno = cboPeriod.Text;
                try {
                    // Period text that does not parse or is out of range is replaced by the
                    // current month.
                    if (int.Parse(scyno) < 1 || int. Parse(scyno) >= 14)
                        cboPeriod.Text = smonth;
                }
                catch
                {
                    cboPeriod.Text = smonth;
                }
               
                try
                {
                    // The currency name is cut to 40 characters, and the current code is copied to
                    // lblCyNo.
                    if (cboCyName.Text.Length > 40)
                        cboCyName.Text = cboCyName.Text.Substring(0, 40);                   
                    lblCyNo.Content = txtCyNo.Text;
                }
                catch { }

                // On failure CheckCyNo has already cleared and focused txtCyNo, so the window
                // stays on step 2.
                if (!CheckCyNo(txtCyNo.Text))
                {                    
                    return;
                }

            }

            // 直接取得相应的面板状态
            Label mm = (Label)e.Source;
            // A label with any other text leaves istep unchanged, and the current step's panels
            // are simply shown again.
            if (mm.Content.ToString() == "系统信息")
                istep = 1;
            else if (mm.Content.ToString() == "基础设置")
                istep = 2; 

            if (istep == 1)
            {
                can2.Visibility = System.Windows.Visibility.Hidden;

                can1.Visibility = System.Windows.Visibility.Visible;
                gd_step1.Visibility = can1.Visibility;
                gd_step2.Visibility = can2.Visibility;
                lblStep.Content = istep.ToString();
                imgNext.Content = "下一步";
            }
            else if (istep == 2)
            {
                can1.Visibility = System.Windows.Visibility.Hidden;

                can2.Visibility = System.Windows.Visibility.Visible;
                gd_step1.Visibility = can1.Visibility;
                gd_step2.Visibility = can2.Visibility;
                imgNext.Content = "开始建账";

                lblStep.Content = istep.ToString();
            }
        }
        #endregion

        private void CloseWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while can2 is disabled.
            if (can2.IsEnabled == false)
                e.Cancel = true;
        }

        #region 控件
        /// <summary>
        /// On focus loss, any year that is not a number from 1970 to 2099 becomes the current year;
        /// a parse failure reaches the same result through the catch.
        /// </summary>
        private void CboYear_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cbo = e.Source as ComboBox;
            try {
                if (int.Parse(cbo.Text) < 1970 || int.Parse(cbo.Text) > 2099)
                    cbo.Text = DateTime.Now.ToString("yyyy");
            }
            catch {
                cbo.Text = DateTime.Now.ToString("yyyy");
            }
        }

        /// <summary>
        /// Marks as handled every key except main-row and keypad digits, period, Backspace, Delete,
        /// Tab and Enter; the second check then lets Left and Right through. This relies on D0–D9
        /// and NumPad0–NumPad9 being consecutive in the Key enum.
        /// </summary>
        private void CboYear_PreKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key < Key.D0 || e.Key > Key.D9)
                 && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                &&
                    (e.Key != Key.OemPeriod
                   && e.Key != Key.Back
                   && e.Key != Key.Delete
                   && e.Key != Key.Tab)
                   && e.Key != Key.Enter)
                e.Handled = true;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        #region 控制输入长度
        /// <summary>
        /// Finds the editable combo box's inner TextBox by its template part name and sets
        /// MaxLength. If the part is not found, the null dereference is caught and nothing changes.
        /// </summary>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                TextBox tb = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                tb.MaxLength = len;
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Applies the 4-character limit on each text input and rejects input that is not all
        /// digits.
        /// </summary>
        private void CboYear_PreInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboYear, 4);
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// On focus loss, the period becomes the current month unless it parses to 1 through 13.
        /// </summary>
        private void CboPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cbo = e.Source as ComboBox;
            try
            {
                if (int.Parse(cbo.Text) < 1 || int.Parse(cbo.Text) >= 14)
                    cbo.Text = smonth;
            }
            catch {
                cbo.Text = smonth;
            }
        }
        /// <summary>
        /// Same key filter as the year box, so only digits, editing and navigation keys reach the
        /// period box.
        /// </summary>
        private void CboPeriod_PreKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key < Key.D0 || e.Key > Key.D9)
                 && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                &&
                    (e.Key != Key.OemPeriod
                   && e.Key != Key.Back
                   && e.Key != Key.Delete
                   && e.Key != Key.Tab)
                   && e.Key != Key.Enter)
                e.Handled = true;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void CboPeriod_PreInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboPeriod, 2);
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// Same key filter for the rate field; typed characters are also checked by
        /// txtRate_PreInput.
        /// </summary>
        private void txtRate_PreKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key < Key.D0 || e.Key > Key.D9)
                 && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                &&
                    (e.Key != Key.OemPeriod
                   && e.Key != Key.Back
                   && e.Key != Key.Delete
                   && e.Key != Key.Tab)
                   && e.Key != Key.Enter)
                e.Handled = true;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void txtRate_PreInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// False for null or empty text and for any character Char.IsDigit rejects, so "12" passes
        /// and "1.5" fails.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (String.IsNullOrEmpty(_string))
                return false;

            foreach (char c in _string)
            {
                if (!Char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Limits typed currency names to 20 characters through the template's TextBox.
        /// </summary>
        private void CboCyName_PreInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboCyName, 20);
        }

        /// <summary>
        /// On Ctrl+V, clipboard text longer than 20 characters is pasted as its first 20, and the
        /// default paste is suppressed. Shorter text falls through to the normal paste.
        /// </summary>
        private void CboCyName_PreKeyDown(object sender, KeyEventArgs e)
        {

            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == System.Windows.Input.Key.V)
            {
                string s = System.Windows.Forms.Clipboard.GetText();
                if (s != null && s.Length > 20)
                {
                    cboCyName.Text = s.Substring(0, 20);
                    e.Handled = true;
                    return;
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

        private void txtCyName_LostFos(object sender, RoutedEventArgs e)
        {
            // Cuts the currency name to 40 characters on focus loss and keeps lblCyNo in step with
            // the code box.
            if (cboCyName.Text.Length > 40)
                cboCyName.Text = cboCyName.Text.Substring(0, 40);
            lblCyNo.Content = txtCyNo.Text;
        }

        private void txtCyScale_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Accepts only digits 0–4 from the main row or keypad, plus arrows, Backspace, Delete,
            // Tab and Enter.
            if ((e.Key < Key.D0 || e.Key > Key.D4)
                 && (e.Key < Key.NumPad0 || e.Key > Key.NumPad4)
                &&
                    (e.Key != Key.Left
                   && e.Key != Key.Right
                   && e.Key != Key.Back
                   && e.Key != Key.Delete
                   && e.Key != Key.Tab)
                   && e.Key != Key.Enter)
                e.Handled = true;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void txtCyScale_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }


        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// CanExecute stays at its default of false, and Handled stops further routing, so the
        /// bound command stays disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region 输入币别代码失去焦点
        private void txtCyNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // The result is not used here, because CheckCyNo itself clears and refocuses the box
            // on failure.
            CheckCyNo(txtCyNo.Text);
        }
        /// <summary>
        /// If GUtility.IsContainCN or GUtility.IsContainNo flags the code, it shows a message,
        /// clears and focuses txtCyNo and returns false. Otherwise it stores the upper-cased code,
        /// passed through GUtility.ToDBC, in txtCyNo and lblCyNo and returns true.
        /// </summary>
        private bool CheckCyNo(string s)
        {
            if (GUtility.IsContainCN(s) || GUtility.IsContainNo(s))
            {
                GUtility.ShowOKMessage("币别代码应该全是字母");
                txtCyNo.Text = ""; // 如果含有非法字符就直接清空再重新输入
                txtCyNo.Focus();
                return false;
            }

            // 全角转换半角
            txtCyNo.Text = GUtility.ToDBC(s.ToUpper());            
            lblCyNo.Content = txtCyNo.Text; // 币代码也提交

            return true;
        }

        #endregion

    }

}
