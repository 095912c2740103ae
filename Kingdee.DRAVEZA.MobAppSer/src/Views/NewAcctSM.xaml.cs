/*
 * Runs a three-step account-creation wizard window. The constructor registers its view model,
 * fills the currency, year and month lists, and subscribes to notifications that close the window,
 * restart at step 1 or restyle the next button. The current step is kept only as lblStep's text.
 * The previous and next buttons and the step labels parse or name a step and pass it to
 * SetViewByStep, which swaps the visible panels. Key and input handlers limit the year and month
 * boxes to short numeric entry, and text-change handlers keep both in range and rebuild the
 * start-date label from them.
 */
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// NewAcctSM.xaml 的交互逻辑
    /// </summary>
    public partial class NewAcctSM : ChromeWindowEx
    {
        public NewAcctSM()
        {
            ViewModelLocator.RegisterModel(ModelType.NewAcctSMModel);
            InitializeComponent();
            // The lists are filled after InitializeComponent, because the combo boxes it creates
            // must exist first.
            SetInitValue();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        private void SetInitValue()
        {
            // Dictionary keys equal list positions, so SelectedIndex and the Key value agree.
            // Currency_Name_TextChanged relies on the same positions to pick a currency code.
            System.Collections.Generic.Dictionary<int, string> ds = new System.Collections.Generic.Dictionary<int, string>();
            ds.Add(0, "人民币");
            ds.Add(1, "美元");
            ds.Add(2, "港币");
            ds.Add(3, "欧元");
            ds.Add(4, "英磅");
            ds.Add(5, "日元");

            this.Currency_Name.ItemsSource = ds; //当d为字典类型时，key为绑定值，value为显示值
            this.Currency_Name.SelectedValuePath = "Key";
            this.Currency_Name.DisplayMemberPath = "Value";
            this.Currency_Name.SelectedIndex = 0;

            int m = 0;
            int ic = 0;

            System.Collections.Generic.Dictionary<int, string> d = new System.Collections.Generic.Dictionary<int, string>();
            // Years 1970 to 2099 map to keys 0 to 129. The current year Y is selected at index Y −
            // 1970, and if Y falls outside that range, index 0 (1970) stays selected.
            for (m = 1970; m < 2100; m++)
            {
                d.Add(m - 1970, m.ToString());

                if (string.Compare(m.ToString(), DateTime.Now.ToString("yyyy")) == 0)
                {
                    ic = m - 1970;
                }
            }

            this.cboYear.ItemsSource = d; //当d为字典类型时，key为绑定值，value为显示值
            this.cboYear.SelectedValuePath = "Key";
            this.cboYear.DisplayMemberPath = "Value";
            this.cboYear.SelectedIndex = ic;

            System.Collections.Generic.Dictionary<int, string> d1 = new System.Collections.Generic.Dictionary<int, string>();
            ic = 0;
            // TrimStart removes the leading zero so the string matches the unpadded list text. For
            // example, "07" becomes "7" and selects index 6, while "10" stays "10" because only
            // leading zeros are trimmed.
            string nowM = DateTime.Now.ToString("MM").TrimStart('0');

            for (m = 1; m < 13; m++)
            {
                d1.Add(m - 1, m.ToString());
                if (m.ToString() == nowM)
                {
                    ic = m - 1;
                }
            }

            this.cboPeriod.ItemsSource = d1; //当d为字典类型时，key为绑定值，value为显示值
            this.cboPeriod.SelectedValuePath = "Key";
            this.cboPeriod.DisplayMemberPath = "Value";
            this.cboPeriod.SelectedIndex = ic;
        }

        private void GetPath(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog opens at the path already typed, and the box keeps its text unless
                // the user confirms with OK.
                dlg.SelectedPath = this.txtPath.Text;
                System.Windows.Forms.DialogResult rs = dlg.ShowDialog();
                if (rs == System.Windows.Forms.DialogResult.OK)
                    this.txtPath.Text = dlg.SelectedPath;
            }
        }

        private void SetViewByStep(int inStep)
        {
            // Steps outside 1–4 are ignored and leave lblStep unchanged, which stops Previous at
            // step 1. Step 4 updates the label but switches no panels. From step 3, Next shows "4"
            // with the step-3 panel still in view, and a further Next (5) does nothing.
            if (inStep > 0 && inStep <= 4)
            {
                this.lblStep.Content = inStep.ToString();

                switch (inStep)
                {
                    case 1:
                        this.gd_step1.Visibility = Visibility.Visible;
                        this.can1.Visibility = Visibility.Visible;
                        this.gd_step2.Visibility = Visibility.Collapsed;
                        this.can2.Visibility = Visibility.Collapsed;
                        this.gd_step3.Visibility = Visibility.Collapsed;
                        this.can3.Visibility = Visibility.Collapsed;
                        this.imgNext.Content = "下一步";
                        break;
                    case 2:
                        this.gd_step2.Visibility = Visibility.Visible;
                        this.can2.Visibility = Visibility.Visible;
                        this.gd_step1.Visibility = Visibility.Collapsed;
                        this.can1.Visibility = Visibility.Collapsed;
                        this.gd_step3.Visibility = Visibility.Collapsed;
                        this.can3.Visibility = Visibility.Collapsed;
                        this.imgNext.Content = "下一步";
                        break;
                    case 3:
                        this.gd_step3.Visibility = Visibility.Visible;
                        this.can3.Visibility = Visibility.Visible;
                        this.gd_step1.Visibility = Visibility.Collapsed;
                        this.can1.Visibility = Visibility.Collapsed;
                        this.gd_step2.Visibility = Visibility.Collapsed;
                        this.can2.Visibility = Visibility.Collapsed;
                        this.imgNext.Content = "开始建账";
                        break;
                    case 4: break;
                    default: break;
                }
            }
        }

        private void PreStep_Click(object sender, RoutedEventArgs e)
        {

            // lblStep is the only record of the current step. From step 2 this parses "2" and asks
            // for step 1, while from step 1 the request for step 0 is rejected by SetViewByStep.
            int inStep = int.Parse(this.lblStep.Content.ToString());
            inStep -= 1;
            this.SetViewByStep(inStep);
        }

        private void NextStep_Click(object sender, RoutedEventArgs e)
        {
            int inStep = int.Parse(this.lblStep.Content.ToString());
            inStep += 1;
            this.SetViewByStep(inStep);
        }

        /// <summary>
        /// 强制关闭屏蔽，点叉号隐藏被模态窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow(object sender, CancelEventArgs e)
        {
            // Closing from the title bar is cancelled while can3 is disabled. The window can close
            // only when that control is enabled.
            if (!this.can3.IsEnabled)
                e.Cancel = true;
        }

        /// <summary>
        /// 币种发生变化的时候，查找对应的代码.
        /// </summary> 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Currency_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keyed on the selected position, not the text. Positions without a case, such as −1
            // when the typed name matches no item, leave the code box as it is.
            switch (this.Currency_Name.SelectedIndex)
            {
                case 0://人民币
                    this.Currency_Code.Text = "RMB";
                    break;
                case 1://美元
                    this.Currency_Code.Text = "USD";
                    break;
                case 2://港币
                    this.Currency_Code.Text = "HKD";
                    break;
                case 3://欧元
                    this.Currency_Code.Text = "EUR";
                    break;
                case 4://英磅
                    this.Currency_Code.Text = "GBP";
                    break;
                case 5://日元
                    this.Currency_Code.Text = "JPY";
                    break;
            }
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                // Notifications are matched by exact text. Any exception from these reactions is
                // swallowed, so it never reaches the messenger.
                if (msg.Notification == "CLOSE_CREATEACCT")
                    this.Close();
                else if (msg.Notification == "NEWACCTSM_OK")
                {
                    this.SetViewByStep(1);
                    this.txtAcctName.Focus();
                    this.txtAcctName.SelectAll();
                }
                else if (msg.Notification == "UPDATESSH_STATUSBARTEXT")
                {
                    // The next button takes on the previous button's style.
                    imgNext.Style = imgPre.Style;
                }
            }
            catch { }
            return null;
        }

        private void GoStep(object sender, MouseButtonEventArgs e)
        {
            // The clicked source must be a Label. The step is chosen by matching its exact
            // caption, and any other caption does nothing.
            Label ll = (Label)e.Source;
            switch (ll.Content.ToString())
            {
                case "建账第1步":
                    this.SetViewByStep(1);
                    break;

                case "建账第2步":
                    this.SetViewByStep(2);
                    break;

                case "建账第3步":
                    this.SetViewByStep(3);
                    break;


                default:
                    break;
            }
        }

        private void CboYear_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Digits from either key row, period, Backspace, Delete and Tab pass. Every other key
            // is marked handled and dropped. Left and Right are then let through again so the
            // caret can still move.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.OemPeriod
                || e.Key == Key.Back
                || e.Key == Key.Delete
                || e.Key == Key.Tab)
            { }
            else
                e.Handled = true;

            //保留左右方向键
            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void CboYear_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Caps the editable text at four characters whenever text input arrives.
            ControlInputLength(this.cboYear, 4);
        }

        private void CboPeriod_PreKeyDown(object sender, KeyEventArgs e)
        {
            // Same key filter as the year box.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.OemPeriod
                || e.Key == Key.Back
                || e.Key == Key.Delete
                || e.Key == Key.Tab)
            { }
            else
                e.Handled = true;

            //保留左右方向键
            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = false;
        }

        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                // The text box is the editable part of the combo's template. If the template has
                // not been applied, the lookup gives null, and the resulting exception is
                // swallowed, leaving the length uncapped.
                TextBox txtBox = (cbo.Template.FindName("PART_EditableTextBox", cbo)) as TextBox;
                txtBox.MaxLength = len;
            }
            catch { }
        }

        private void CboPeriod_PreInput(object sender, TextCompositionEventArgs e)
        {
            // Caps month entry at two characters.
            ControlInputLength(this.cboPeriod, 2);
        }

        public static bool isNumberic(string _string)
        {
            // Null or empty input returns false. Otherwise every character must pass Char.IsDigit.
            if (string.IsNullOrEmpty(_string)) return false;
            foreach (char c in _string)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        private void Currency_Code_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text containing Chinese characters or digits is rejected: a message is shown, the
            // box is cleared and focus returns to it.
            if (GUtility.IsContainCN(this.Currency_Code.Text) || GUtility.IsContainNo(this.Currency_Code.Text))
            {//if不能包含数字不能包含字符
                GUtility.ShowOKMessage("币别代码应该全是字母！");
                this.Currency_Code.Text = "";
                this.Currency_Code.Focus();
            }
            else
            {
                // Text longer than eight characters after trimming trailing spaces is cleared, and
                // the conversion below then runs on the empty text. Valid text is trimmed and
                // upper-cased before ToDBC, so "usd " becomes "USD" first.
                if (this.Currency_Code.Text.TrimEnd().Length > 8)
                {
                    GUtility.ShowOKMessage("币别代码长度不能超过8！");
                    this.Currency_Code.Text = "";
                    this.Currency_Code.Focus();
                }
                this.Currency_Code.Text = GUtility.ToDBC(this.Currency_Code.Text.TrimEnd().ToUpper());
            }
        }

        private void cboYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            //检测是否为有效值
            ComboBox cbo = e.Source as ComboBox;
            try
            {
                // Non-numeric text throws in int.Parse and falls to the same reset as an
                // out-of-range year. Anything outside 1970–2099, the same range as the list, is
                // replaced with the current year.
                if (int.Parse(cbo.Text) < 1970 || int.Parse(cbo.Text) > 2099)
                    cbo.Text = DateTime.Now.ToString("yyyy");
            }
            catch
            {
                cbo.Text = DateTime.Now.ToString("yyyy");
            }

            // The start-date label is rebuilt from both boxes whenever either changes, and the day
            // is always 1.
            this.AcctDate.Content = this.cboYear.Text + " 年 " + cboPeriod.Text + " 月 1 日";
        }

        private void cboPeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            //检测是否为有效值
            ComboBox cbo = e.Source as ComboBox;
            try
            {
                // Valid months are 1–12. Anything else, including non-numeric text, is reset to
                // the current month without a leading zero.
                if (int.Parse(cbo.Text) < 1 || int.Parse(cbo.Text) >= 13)
                    cbo.Text = DateTime.Now.ToString("MM").TrimStart('0');
            }
            catch
            {
                cbo.Text = DateTime.Now.ToString("MM").TrimStart('0');
            }

            this.AcctDate.Content = this.cboYear.Text + " 年 " + cboPeriod.Text + " 月 1 日";
        }
    }
}
