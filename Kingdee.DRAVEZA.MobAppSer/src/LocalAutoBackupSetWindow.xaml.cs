/*
 * Runs the dialog for scheduling an automatic local backup. The constructor binds a
 * LocalAutoBackupSetModel from SimpleIoc, subscribes to NotificationMessage, fills the five combo
 * boxes with their fixed choices and then passes its argument on through GUtility.SendOpMessage.
 * Key and text-input handlers keep the editable combo boxes to digits and short lengths, and the
 * OK button pulls each typed value back into range. Close and cursor changes arrive as
 * notifications, and the subscription is removed when the window closes.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Shell;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 设置自动备份
    /// </summary>
    public partial class LocalAutoBackupSetWindow : ChromeWindowEx
    {


        public LocalAutoBackupSetWindow(object temp)
        {
            // The model is registered and fetched before InitializeComponent, so the bindings find
            // it when the window loads.
            SimpleIoc.Default.Register<LocalAutoBackupSetModel>();
            DataContext = SimpleIoc.Default.GetInstance<LocalAutoBackupSetModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => { this.OnNotificationMessage(msg); });
            // The lists are filled before the load message is sent, so the defaults are already in
            // place.
            InitSetting();

            GUtility.SendOpMessage<object>(temp, "Load_LocalAutoBakSetWindow");
        }


        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops notifications from reaching a window that has closed.
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void InitSetting()
        {
            // Keys run from 0 to 29 and texts from '1' to '30', so key = day - 1. Both day boxes
            // share this one dictionary.
            Dictionary<int, string> cboHyp = new Dictionary<int, string>();
            for (int i = 1; i <= 30; i++)
            {
                cboHyp.Add(i - 1, i.ToString());
            }
            cbooverday.ItemsSource = cboHyp;
            cbooverday.SelectedValuePath = "Key";
            cbooverday.DisplayMemberPath = "Value";
            // Index 6 holds key 6 with text '7', so both day boxes start at 7.
            cbooverday.SelectedIndex = 6;

            cbohappend.ItemsSource = cboHyp;
            cbohappend.SelectedValuePath = "Key";
            cbohappend.DisplayMemberPath = "Value";
            cbohappend.SelectedIndex = 6;

            Dictionary<int, string> cbohhHyp = new Dictionary<int, string>();
            for (int i = 0; i < 24; i++)
            {
                // One-digit numbers get a leading zero: 5 becomes '05', while 12 stays '12'.
                if (i.ToString().Length == 1)
                {
                    cbohhHyp.Add(i, "0" + i.ToString());
                }
                else
                {
                    cbohhHyp.Add(i, i.ToString());
                }
            }

            cbohh.ItemsSource = cbohhHyp;
            cbohh.SelectedValuePath = "Key";
            cbohh.DisplayMemberPath = "Value";
            // Index 12 shows '12'. The minute and second boxes below share one 0 to 59 dictionary
            // and start at index 0, shown as '00'.
            cbohh.SelectedIndex = 12;

            Dictionary<int, string> cboDivHyp = new Dictionary<int, string>();
            for (int i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                {
                    cboDivHyp.Add(i, "0" + i.ToString());
                }
                else
                {
                    cboDivHyp.Add(i, i.ToString());
                }
            }
            cboMM.ItemsSource = cboDivHyp;
            cboMM.SelectedValuePath = "Key";
            cboMM.DisplayMemberPath = "Value";
            cboMM.SelectedIndex = 0;

            cboss.ItemsSource = cboDivHyp;
            cboss.SelectedValuePath = "Key";
            cboss.DisplayMemberPath = "Value";
            cboss.SelectedIndex = 0;
        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The window is dimmed while the modal folder dialog is open; the chosen folder
                // replaces the text only on OK.
                dlg.SelectedPath = this.txtBKDir.Text;
                this.Opacity = 0.4d;
                var result = dlg.ShowDialog();
                this.Opacity = 1d;
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtBKDir.Text = dlg.SelectedPath;
                }
            }
        }

        private void OnNotificationMessage(NotificationMessage msg)
        {
            if (msg.Notification == "Close_LocalAutoBackSet")
            {
                this.Close();
                return;
            }
            else if (msg.Notification == "ACCT_WAITING")
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                return;
            }
            else if (msg.Notification == "ACCT_COMMON")
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
                return;
            }
        }

        private void ctl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            KeyDownCommon(e);
        }

        /// <summary>
        /// Top-row and keypad digits pass, as do Left, Right, Backspace, Delete, Tab and End. Any
        /// other key is marked handled, which stops it before the control acts on it.
        /// </summary>
        private static void KeyDownCommon(System.Windows.Input.KeyEventArgs e)
        {
            bool flag1 = e.Key >= Key.D0 && e.Key <= Key.D9;//数字键上面的1234
            bool flag3 = e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9; // 数字键
            if (!flag1 && !flag3)//limit input 1234val
            {
                if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab && e.Key != Key.End)
                {
                    e.Handled = true;
                }
            }
        }

        private void ControlInputLength(System.Windows.Controls.ComboBox cbo, int len)
        {
            try
            {
                // The editable text box exists only once the template has been applied. If it is
                // not found, textbox is null, the thrown exception is swallowed and the length
                // limit stays as it was.
                TextBox textbox = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                textbox.MaxLength = len;
            }
            catch
            {
            }
        }

        private void Cbohappend_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The limit is set again on every typed character. The character is dropped unless it
            // is all digits.
            ControlInputLength(cbohappend, 3);
            e.Handled = !isNumberic(e.Text);
        }

        private void Cbohh_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cbohh, 2);
            e.Handled = !isNumberic(e.Text);
        }

        private void CboMM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboMM, 2);
            e.Handled = !isNumberic(e.Text);
        }

        private void Cboss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboss, 2);
            e.Handled = !isNumberic(e.Text);
        }

        private void Cbooverday_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A fourth character starts over: once the text is three characters long, it is
            // cleared before the new digit is taken in.
            if (cbooverday.Text.Length == 3)
            {
                cbooverday.Text = "";
            }
            e.Handled = !isNumberic(e.Text);
        }

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marking the query handled without setting CanExecute leaves it false, so the bound
        /// command is reported as unavailable.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Null or empty input gives false. Char.IsDigit accepts any Unicode decimal digit, not
        /// only 0 to 9.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (char C in _string)
            {
                if (!Char.IsDigit(C))
                {
                    return false;
                }
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores full opacity on the owner and brings it forward before this window closes.
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1d;
                this.Owner.Activate();
            }
            Window wind = Window.GetWindow(this);
            SystemCommands.CloseWindow(wind);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Normalises the text of each field in place: the two day counts first, then hour (0
            // to 23), minute and second (0 to 59).
            CheckDate(cbohappend.Text, 0);
            CheckDate(cbooverday.Text, 1);
            CheckComboBoxInput(cbohh, 23);
            CheckComboBoxInput(cboMM, 59);
            CheckComboBoxInput(cboss, 59);
        }
        /// <summary>
        /// 验证时间输入
        /// </summary>
        private void CheckComboBoxInput(ComboBox cbInput, int maxValue)
        {
            string str = cbInput.Text;
            // msg holds the replacement text and stays empty when the typed value may stand. For
            // example, '' and '123' give '00'; '5' becomes '05'; '09' and '45' stay; '75' with max
            // 59 gives '00'; 'ab' makes int.Parse throw and gives '00'.
            string msg = string.Empty;
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    if (str.Length > 2)
                    {
                        msg = "00";
                    }
                    else
                    {
                        if (str.Length == 1)
                        {
                            // Because the padding comes first, a one-digit entry is written back
                            // in two-digit form even when it is in range.
                            str = "0" + str;
                            msg = str;
                        }
                        // A leading zero is dropped before parsing, so '07' is checked as 7.
                        if (str.Substring(0, 1) == "0")
                        {
                            str = str.Substring(1, 1);
                        }
                        if (int.Parse(str) > maxValue)
                        {
                            msg = "00";
                        }
                    }
                }
                catch
                {
                    msg = "00";
                }
            }
            else
            {
                msg = "00";
            }
            if (!string.IsNullOrEmpty(msg))
            {
                cbInput.Text = msg;
            }
        }
        /// <summary>
        /// 验证天数输入
        /// </summary>
        private void CheckDate(string s, int itype)
        {
            // Empty or unparseable text, including numbers too big for int, gives '7'. Zero gives
            // '1' and anything above 30 gives '30'. Values from 1 to 30, and negative numbers,
            // leave the text as it is.
            string msg = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    if (int.Parse(s) == 0)
                    {
                        msg = "1";
                    }
                    else if (int.Parse(s) > 30)
                    {
                        msg = "30";
                    }
                }
                catch
                {
                    msg = "7";
                }
            }
            else
            {
                msg = "7";
            }
            // itype picks the box that is written back: 0 for cbohappend, 1 for cbooverday. Any
            // other value writes nothing.
            if (!string.IsNullOrEmpty(msg) && itype == 0)
            {
                cbohappend.Text = msg;
            }
            else if (!string.IsNullOrEmpty(msg) && itype == 1)
            {
                cbooverday.Text = msg;
            }
        }
    }
}
