/*
 * Code-behind for a step-by-step new-account wizard. It binds to a NewAcctSMModel from SimpleIoc,
 * fills the currency, year and period combo boxes, and shows one of three step panels; the current
 * step number is kept as text in lblStep. The previous and next buttons and the clickable step
 * labels all go through SetViewByStep, which rewrites that label, and the button handlers parse it
 * back, so lblStep must always hold an integer. Key and text handlers keep the year within
 * 1970-2099 and the period within 1-12, rebuild the AcctDate caption from both, and validate the
 * currency code. Messenger notifications close the window, reset it to step 1, or restyle the next
 * button, and OnClosed drops the registration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

using GalaSoft.MvvmLight.Ioc;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 新建账套窗口《SM版》
    /// </summary>
    public partial class NewAcctSMWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public NewAcctSMWindow()
        {
            // DataContext is assigned before InitializeComponent so bindings resolve against the
            // model at load; without a key, GetInstance returns SimpleIoc's shared default
            // instance.
            SimpleIoc.Default.Register<NewAcctSMModel>();//注入ViewModel
            DataContext = SimpleIoc.Default.GetInstance<NewAcctSMModel>();

            InitializeComponent();
            // Runs after InitializeComponent because it fills controls created there.
            SetInitValue();
            // Registration comes last; OnClosed removes it so a closed window ignores later
            // broadcasts.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }
        #region Window事件
        /// <summary>
        /// 摧毁时，解除消息注册
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }
        #endregion

        #region 初始化值
        /// <summary>
        /// 初始化值
        /// </summary>
        private void SetInitValue()
        {
            // Keys 0-5 double as combo indexes and must stay in the same order as the codes
            // assigned in Currency_Name_TextChanged, where 0 maps to RMB and 5 to JPY.
            Dictionary<int, string> currencys = new Dictionary<int, string>()
            {
                {0, GUtility.DisText(ResoString.People_monetary_fund)},
                {1, GUtility.DisText(ResoString.US_Dollar)},
                {2, GUtility.DisText(ResoString.HONGKONG_DOLLAR)},
                {3, GUtility.DisText(ResoString.euro)},
                {4, GUtility.DisText(ResoString.pound_sterling)},
                {5, GUtility.DisText(ResoString.japanese_yen)},
            };
            this.Currency_Name.ItemsSource = currencys;
            this.Currency_Name.SelectedValuePath = "Key";
            this.Currency_Name.DisplayMemberPath = "Value";
            // The book currency starts on the first entry.
            this.Currency_Name.SelectedIndex = 0;
            int i = 0;
            int index = 0;
            // Years 1970 to 2099 are keyed by their offset from 1970, and the entry whose text
            // equals the current four-digit year is selected; for example, 2024 gives index 54. If
            // no year matches, index stays 0, which is 1970.
            Dictionary<int, string> years = new Dictionary<int, string>();
            for (i = 1970; i < 2100; i++)
            {
                years.Add(i - 1970, i.ToString());
                if (string.Compare(i.ToString(), DateTime.Now.ToString("yyyy")) == 0)
                {
                    index = i - 1970;
                }
            }
            this.cboYear.ItemsSource = years;
            this.cboYear.SelectedValuePath = "Key";
            this.cboYear.DisplayMemberPath = "Value";
            this.cboYear.SelectedIndex = index;

            index = 0;
            Dictionary<int, string> ps = new Dictionary<int, string>();
            // Months are listed 1-12 under keys 0-11. The current month's two-digit text loses its
            // leading zero so it can match the unpadded item; for example, "03" becomes "3" and
            // selects index 2.
            string curMonth = DateTime.Now.ToString("MM").TrimStart(new char[] { '0' });
            for (i = 1; i < 13; i++)
            {
                ps.Add(i - 1, i.ToString());
                if (i.ToString() == curMonth) index = i - 1;
            }
            this.cboPeriod.ItemsSource = ps;
            this.cboPeriod.SelectedValuePath = "Key";
            this.cboPeriod.DisplayMemberPath = "Value";
            this.cboPeriod.SelectedIndex = index;
        }
        #endregion

        #region 获取文件夹路径
        /// <summary>
        /// 获取文件夹路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPath(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = txtPath.Text;
                // The dialog opens at the typed path, and the window is dimmed to 0.4 while it
                // blocks, then restored; Cancel leaves txtPath unchanged.
                this.Opacity = 0.4;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                this.Opacity = 1;

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }
        }
        #endregion

        #region 设置对应步骤时的界面
        /// <summary>
        /// 设置对应步骤时的界面
        /// </summary>
        /// <param name="inStep"></param>
        private void SetViewByStep(int inStep)
        {
            // Values outside 1-4 are ignored, which stops PreStep at step 1, and NextStep past
            // step 4, from changing anything.
            if (inStep <= 0 || inStep > 4)
            {
                return;
            }

            // lblStep is the only record of the current step, and PreStep_Click and NextStep_Click
            // parse it back to compute the neighbour.
            lblStep.Content = inStep.ToString();//标识当前步骤
            switch (inStep)
            {
                case 1://第一步相关界面
                    gd_step1.Visibility = Visibility.Visible;
                    can1.Visibility = Visibility.Visible;
                    // Each case shows its own grid and canvas and hides the other two pairs, so
                    // only one step page is visible.
                    gd_step2.Visibility = gd_step3.Visibility = can2.Visibility = can3.Visibility = Visibility.Hidden;
                    imgNext.Content = "下一步";
                    break;
                case 2://第二步相关界面
                    gd_step2.Visibility = Visibility.Visible;
                    can2.Visibility = Visibility.Visible;
                    gd_step1.Visibility = gd_step3.Visibility = can1.Visibility = can3.Visibility = Visibility.Hidden;
                    imgNext.Content = "下一步";
                    break;
                case 3://第三步相关界面
                    gd_step3.Visibility = Visibility.Visible;
                    can3.Visibility = Visibility.Visible;
                    gd_step1.Visibility = gd_step2.Visibility = can1.Visibility = can2.Visibility = Visibility.Hidden;
                    imgNext.Content = "开始建账";
                    break;
                case 4://第四步相关界面
                    // Step 4 only updates lblStep and leaves the step-3 panels showing; pressing
                    // next again asks for 5, which the range check drops.
                    break;
            }
        }
        #endregion

        #region 前进退后与关闭窗口
        /// <summary>
        /// 前进上一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreStep_Click(object sender, RoutedEventArgs e)
        {
            // At step 1 this asks for 0, which SetViewByStep rejects, so the page stays put.
            SetViewByStep(int.Parse(lblStep.Content.ToString()) - 1);
        }

        /// <summary>
        /// 进入下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextStep_Click(object sender, RoutedEventArgs e)
        {
            // From step 3 this asks for 4, so the label then reads 4 while the step-3 page stays
            // visible.
            SetViewByStep(int.Parse(lblStep.Content.ToString()) + 1);
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow(object sender, CancelEventArgs e)
        {
            // Closing is blocked for as long as can3 stays disabled; once it is enabled, the
            // window closes normally.
            if (!can3.IsEnabled)//创建账套时
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 记账本位币处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Currency_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The code follows the selected index, not the typed text. Indexes match the currency
            // keys built in SetInitValue, and any other index, such as -1, leaves Currency_Code
            // untouched.
            switch (this.Currency_Name.SelectedIndex)
            {
                case 0:
                    this.Currency_Code.Text = "RMB";
                    break;
                case 1:
                    this.Currency_Code.Text = "USD";
                    break;
                case 2:
                    this.Currency_Code.Text = "HKD";
                    break;
                case 3:
                    this.Currency_Code.Text = "EUR";
                    break;
                case 4:
                    this.Currency_Code.Text = "GBP";
                    break;
                case 5:
                    this.Currency_Code.Text = "JPY";
                    break;
            }
        }
        #endregion

        #region 消息处理函数
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                // Unknown notifications are ignored, and any exception thrown while handling one
                // is swallowed, so a failing Close or focus call ends silently.
                switch (msg.Notification)
                {
                    case "CLOSE_CREATEACCT":
                        this.Close();
                        break;
                    case "NEWACCTSM_OK":
                        // Returning to step 1 first makes the step-1 page, which holds the name
                        // box, visible before the box takes focus.
                        SetViewByStep(1);
                        txtAcctName.Focus();
                        txtAcctName.SelectAll();
                        break;
                    case "UPDATESSH_STATUSBARTEXT":
                        imgNext.Style = imgPre.Style;
                        break;
                }
            }
            catch
            {

            }
        }
        #endregion

        #region DIY事件处理
        /// <summary>
        /// 上方步骤跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoStep(object sender, MouseButtonEventArgs e)
        {
            // The handler assumes the click came from a Label and picks the step by matching that
            // label's visible text, so renaming a label in XAML stops its jump.
            Label lbl = (Label)e.Source;
            switch (lbl.Content.ToString())
            {
                case "建账第1步":
                    SetViewByStep(1);
                    break;
                case "建账第2步":
                    SetViewByStep(2);
                    break;
                case "建账第3步":
                    SetViewByStep(3);
                    break;
            }
        }

        /// <summary>
        /// cboYear输入只能是数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboYear_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Top-row and keypad digits pass, as do period, Backspace, Delete and Tab; every other
            // key is marked handled and never reaches the box.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9))
            {
                if (e.Key != Key.OemPeriod && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab)
                {
                    e.Handled = true;
                }
            }
            // Left and Right fail the digit test above and were just marked handled, so they must
            // be released here.
            if (e.Key == Key.Left || e.Key == Key.Right)//这行代码是为了能通过键盘左右方向键来移动光标。
            {
                e.Handled = false;
            }
        }

        private void CboYear_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Sets the editable text box's MaxLength to 4 on every text input, so the year field
            // takes at most four characters.
            ControlInputLength(cboYear, 4);
        }

        /// <summary>
        /// cboPeriod输入只能是数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboPeriod_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Same key filter as the year box.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9))
            {
                if (e.Key != Key.OemPeriod && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab)
                {
                    e.Handled = true;
                }
            }
            if (e.Key == Key.Left || e.Key == Key.Right)//这行代码是为了能通过键盘左右方向键来移动光标。
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// 限制combox内输入字符串的的长度
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="len"></param>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                // FindName looks up the editable text part in the combo box template; if it is
                // absent, tb is null, the assignment throws, and the catch leaves the length
                // unlimited.
                TextBox tb = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                tb.MaxLength = len;
            }
            catch
            {

            }

        }

        /// <summary>
        /// 限制combox内输入字符串的的长度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboPeriod_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Two characters are enough for periods up to 12.
            ControlInputLength(cboPeriod, 2);
        }

        /// <summary>
        /// 判断是否是整数
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        public static bool isNumberic(string _string)
        {
            // Char.IsDigit accepts any Unicode decimal digit: "12" gives true, while "1a", "-1",
            // null and "" give false.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (char c in _string)
            {
                if (!Char.IsDigit(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// 币别代码失去焦点事件验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Currency_Code_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text flagged by either GUtility check is rejected outright: a warning is shown, the
            // field is cleared and refocused, and the normalization below is skipped.
            if (GUtility.IsContainCN(this.Currency_Code.Text) || GUtility.IsContainNo(this.Currency_Code.Text))
            {
                GUtility.ShowOKMessage(GUtility.DisText(ResoString.account_currency_number_is_illegal));//币别代码含有非法字符,请重新输入!
                this.Currency_Code.Text = "";
                this.Currency_Code.Focus();
                return;
            }
            // Length is counted after trailing spaces are trimmed, so "USD   " passes. An
            // over-long code is cleared and refocused, but with no return here the normalization
            // below still runs on the now-empty text.
            if (this.Currency_Code.Text.TrimEnd().Length > 8)
            {
                GUtility.ShowOKMessage(GUtility.DisText(ResoString.account_currency_leng_is_too_long));//币别代码长度大于8,请重新输入币别代码!
                this.Currency_Code.Text = "";
                this.Currency_Code.Focus();
            }
            // Accepted codes lose trailing spaces, are upper-cased, and then pass through
            // GUtility.ToDBC before being written back.
            this.Currency_Code.Text = GUtility.ToDBC(this.Currency_Code.Text.TrimEnd().ToUpper());
            return;
        }

        /// <summary>
        /// 账套日期年处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            ComboBox cbo = e.Source as ComboBox;
            try
            {
                // Non-numeric text makes int.Parse throw and lands in the catch. Both that case
                // and a number outside 1970-2099, such as "1969" or "3000", reset the text to the
                // current year.
                if (int.Parse(cbo.Text) < 1970 || int.Parse(cbo.Text) > 2099)  cbo.Text = DateTime.Now.ToString("yyyy");
            }
            catch
            {
                cbo.Text = DateTime.Now.ToString("yyyy");
            }
            // The AcctDate caption is rebuilt from both boxes' current text plus the localized
            // year and month words; the period handler writes it the same way.
            this.AcctDate.Content = cboYear.Text + GUtility.DisText(ResoString.year) + cboPeriod.Text + GUtility.DisText(ResoString.month);
        }

        /// <summary>
        /// 账套日期期间处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboPeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ComboBox cbo = e.Source as ComboBox;
                // Accepted periods are 1-12. "0", "13" or non-numeric text resets the box to the
                // current month without a leading zero; in March, for example, it becomes "3".
                if (int.Parse(cbo.Text) < 1 || int.Parse(cbo.Text) >= 13) cbo.Text = DateTime.Now.ToString("MM").TrimStart(new char[] { '0' });
            }
            catch
            {
                ComboBox cbo = e.Source as ComboBox;
                cbo.Text = DateTime.Now.ToString("MM").TrimStart(new char[] { '0' });
            }
            // Same caption as the year handler, so editing either box keeps AcctDate in step with
            // both.
            this.AcctDate.Content = cboYear.Text + GUtility.DisText(ResoString.year) + cboPeriod.Text + GUtility.DisText(ResoString.month);
        }
        #endregion
    }
}
