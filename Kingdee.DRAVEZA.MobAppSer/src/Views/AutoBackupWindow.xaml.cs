/*
 * Code-behind for a backup scheduling dialog whose combo boxes hold day counts, hours, minutes and
 * seconds. The constructor registers a view-model type, fills the combo lists, subscribes to
 * messenger notifications that close the window or switch its cursor, and sends a LoadWindow
 * message carrying the caller's object. Key and text-input handlers keep typed entries to digits
 * as they arrive. btnOK_Click then rewrites empty or out-of-range entries to defaults through
 * CheckDate and CheckMMSS.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System.Windows.Threading;

using System.Windows.Media.Animation;

using Kingdee.DRAVEZA.MobAppSer.Foundation;
using GalaSoft.MvvmLight.Messaging;

using System.Windows.Interop;

using System.Windows.Controls.Primitives;


namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// 自动备份设置窗口
    /// </summary>
    public partial class AutoBackupWindow
    {
        public AutoBackupWindow(object temp)
        {
            ViewModelLocator.RegisterModel(ModelType.AutoBackAcctModel);
            InitializeComponent();
            InitSetting();
            // The subscription is made before LoadWindow is sent, so any notification raised while
            // that message is handled already reaches OnNotificationMessage.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            ViewModelHelper.SendOpMessage(temp, "LoadWindow");
            InitSetting();
        }

        private void InitSetting()
        {
            //保存时间X天前
            int i = 0;
            // Keys run 0 to 997 and display texts run "1" to "998", one ahead of the key.
            // SelectedIndex 6 therefore picks key 6 shown as "7", the same default CheckDate
            // writes for unparsable input, and this one dictionary instance backs both day combos.
            Dictionary<int, string> dic = new Dictionary<int, string>();
            for (i = 1; i < 999; i++)
            {
                dic.Add(i - 1, i.ToString());
            }
            cbooverday.ItemsSource = dic;
            cbooverday.SelectedValuePath = "Key";
            cbooverday.DisplayMemberPath = "Value";
            cbooverday.SelectedIndex = 6;
            cbohappend.ItemsSource = dic;
            cbohappend.SelectedValuePath = "Key";
            cbohappend.DisplayMemberPath = "Value";
            cbohappend.SelectedIndex = 6;

            //保存时间时分秒
            Dictionary<int, string> dic1 = new Dictionary<int, string>();
            // Hours 0 to 23 are shown zero-padded, e.g. key 5 displays "05", and SelectedIndex 2
            // starts the box at "02".
            for (i = 0; i < 24; i++)
            {
                if (i.ToString().Length == 1)
                {
                    dic1.Add(i, '0' + i.ToString());
                }
                else
                {
                    dic1.Add(i, i.ToString());
                }
                
            }
            cbohh.ItemsSource = dic1;
            cbohh.SelectedValuePath = "Key";
            cbohh.DisplayMemberPath = "Value";
            cbohh.SelectedIndex = 2;
            Dictionary<int, string> dic2 = new Dictionary<int, string>();
            // Minutes and seconds share this one 0 to 59 list, padded the same way, and both start
            // at "00".
            for (i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                {
                    dic2.Add(i, '0' + i.ToString());
                }
                else
                {
                    dic2.Add(i, i.ToString());
                }

            }
            cboMM.ItemsSource = dic2;
            cboMM.SelectedValuePath = "Key";
            cboMM.DisplayMemberPath = "Value";
            cboMM.SelectedIndex = 0;
            cboss.ItemsSource = dic2;
            cboss.SelectedValuePath = "Key";
            cboss.DisplayMemberPath = "Value";
            cboss.SelectedIndex = 0;
        }

        /// <summary>
        /// The folder dialog opens at the path already typed, the text box changes only when the
        /// user confirms with OK, and the using block disposes the dialog either way.
        /// </summary>
        private void btnDir_Clicked(Object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                //将已选路径写入对话框中 
                dialog.SelectedPath = txtBKDir.Text;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    //将路径写入路径框，此时的路径是用户选择的路径
                    txtBKDir.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Only these three notification strings have an effect and any other is ignored; the
        /// returned null is discarded by the lambda registered in the constructor.
        /// </summary>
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

        //只能输入数字
        private void ctl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys outside the allowed set are marked handled, which stops the keystroke before
            // the control acts on it. Digits, number-pad digits, Left, Right, Backspace, Delete,
            // Tab and End pass, while every other key, such as letters, Space or Home, is blocked.
            KeyDownCommon(e);
        }


        //只放行数字键及编辑键，其余按键拦截
        private static void KeyDownCommon(System.Windows.Input.KeyEventArgs e)
        {
            //数字键及编辑键放行
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Left
               || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.End)
            {

            }
            else
            {
                e.Handled = true;
            }
        }

        private void ctl_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Limits typing in an editable combo box by setting MaxLength on the TextBox its template
        /// names PART_EditableTextBox. If there is no template or no such part, the resulting
        /// exception is swallowed and the keystroke goes on without a limit.
        /// </summary>
        private void ControlInputLength(ComboBox cbo, Int32 len)
        {
            try
            {
                TextBox tb = (TextBox)cbo.Template.FindName("PART_EditableTextBox", cbo);
                tb.MaxLength = len;
            }
            catch
            {

            }
        }
        /// <summary>
        /// The length limit is set again on every keystroke, 3 characters for the day count and 2
        /// for hours, minutes and seconds, and Handled is true for any text that is not all digits,
        /// so such characters never reach the box.
        /// </summary>
        private void Cbohappend_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ControlInputLength(cbohappend, 3);
            e.Handled = !isNumberic(e.Text);
        }
        private void Cbohh_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ControlInputLength(cbohh, 2);
            e.Handled = !isNumberic(e.Text);
        }
        private void CboMM_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ControlInputLength(cboMM, 2);
            e.Handled = !isNumberic(e.Text);
        }
        private void Cboss_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ControlInputLength(cboss, 2);
            e.Handled = !isNumberic(e.Text);
        }
        private void Cbooverday_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The overwrite-day box gets no length limit; once it already holds three characters
            // the next keystroke clears it first, so typing 1, 2, 3, 4 leaves "4".
            if (cbooverday.Text.Length == 3)
                cbooverday.Text = "";
            e.Handled = !isNumberic(e.Text);
        }
        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // 不能粘贴文本的命令绑定

        }
        /// <summary>
        /// CanExecute is left at its default false and the event is marked handled, so the command
        /// routed to this binding reports itself unavailable and the query goes no further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Returns false for null or empty text and true only when every character passes
        /// char.IsDigit.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
                return false;
            foreach (char c in _string)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 点击确定按钮时 对各控件录入的值进行应检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //对保存时间X天前的录入检查
            CheckDate(cbohappend.Text, 0);
            //对覆盖时间X天前的录入检查
            CheckDate(cbooverday.Text, 1);
            //对保存时间小时检查
            string shh = cbohh.Text;
            // Hours are checked inline: empty text, more than two characters, non-numeric text or
            // a value above 23 becomes "00". A single digit is padded, e.g. "7" is written back as
            // "07" and then parsed as 7, which passes. Valid two-digit text such as "15" is left
            // as typed, and nothing in this handler saves the values or closes the window.
            if (!string.IsNullOrEmpty(shh))
            {
                try
                {
                    if (shh.Length > 2)
                        cbohh.Text = "00";
                    else
                    {
                        if (shh.Length == 1)
                        {
                            shh = "0" + shh;
                            cbohh.Text = shh;
                        }
                        if (shh.Substring(0, 1) == "0")
                            shh = shh.Substring(1, 1);
                        if (int.Parse(shh) > 23)
                            cbohh.Text = "00";
                    }
                }
                catch
                {
                    cbohh.Text = "00";
                }
            }
            else
                cbohh.Text = "00";//如果用户选中的控件为空换为默认值
            //保存时间分钟和保存时间秒钟的录入检查
            CheckMMSS(cboMM.Text, 0);
            CheckMMSS(cboss.Text, 1);
        }
        /// <summary>
        /// 保存时间分钟和保存时间秒钟的录入检查
        /// </summary>
        /// <param name="s">用户选中或录入的值</param>
        /// <param name="itype">需要检查的时间类型 0-分钟 1-秒</param>
        private void CheckMMSS(string s, int itype)
        {
            // stext stays empty when the input is already a valid two-digit value, and a box is
            // written only when stext is non-empty. For example, "5" becomes "05", "75" and "abc"
            // become "00", and "30" is left untouched. An itype other than 0 or 1 computes a value
            // but writes nothing.
            string stext = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    if (s.Length > 2)
                        stext = "00";
                    else
                    {
                        if (s.Length == 1)
                        {
                            s = "0" + s;
                            stext = s;
                        }
                        if (s.Substring(0, 1) == "0")
                            s = s.Substring(1, 1);
                        if (int.Parse(s) > 59)
                            stext = "00";
                    }

                }
                catch
                {
                    stext = "00";
                }
            }
            else
                stext = "00";

            if (!string.IsNullOrEmpty(stext))
            {
                if (itype == 0)
                    cboMM.Text = stext;
                if (itype == 1)
                    cboss.Text = stext;
            }
               
        }

        /// <summary>
        /// 保存时间X天前覆盖时间X天前录入时间的检查
        /// </summary>
        /// <param name="s">用户选中或录入的时间</param>
        /// <param name="itype">需要检查的时间类型 0-保存时间X天前 1-覆盖时间X天前</param>
        private void CheckDate(string s, int itype)
        {
            // Day counts follow the same pattern with other defaults. Empty or unparsable text,
            // including a number too large for int, becomes "7", zero becomes "1" and anything
            // above 999 becomes "999". Any other parsed value, such as "45", is left as typed.
            string stext = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    if (int.Parse(s) == 0)
                        stext = "1";
                    else if (int.Parse(s) > 999)
                        stext = "999";
                }
                catch
                {
                    stext = "7";
                }
            }
            else
                stext = "7";
            if (!string.IsNullOrEmpty(stext))
            {
                if (itype == 0)
                    cbohappend.Text = stext;
                if (itype == 1)
                    cbooverday.Text = stext;
            }
                
        }

    }
}
