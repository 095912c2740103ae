/*
 * Drives a dialog that sets up batch automatic backup for a list of AcctManInfo rows. The
 * constructor binds the window to the model's SimpleIoc default instance, fills the day and time
 * combo boxes, and listens on the default Messenger for the notification that closes the window.
 * Key and text-input handlers keep the combos to digits and short lengths, and the OK handler then
 * rewrites empty or out-of-range text to fallback values. Row check boxes and the
 * select-all/clear-all column header report changes through GUtility.SendOpMessage as named
 * operations.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using GalaSoft.MvvmLight.Threading;
using System.Collections.Generic;
using System.Timers;
using Kingdee.DRAVEZA.MobWeb.Utility;



namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// LocalBatchAutoBackupSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocalBatchAutoBackupSetWindow : ChromeWindowEx
    {
        #region 方法
        public LocalBatchAutoBackupSetWindow()
        {
            SimpleIoc.Default.Register<LocalBatchAutoBackupSetModel>();
            // GetInstance without a key returns the container's default instance, so every opening
            // of this window shares the same model object and its state.
            DataContext = SimpleIoc.Default.GetInstance<LocalBatchAutoBackupSetModel>();
            this.InitializeComponent();
            // Must run after InitializeComponent, because it uses the named combo boxes that
            // InitializeComponent creates.
            InitSetting();
            // The window is the recipient, so OnNotificationMessage runs for every
            // NotificationMessage sent on the default Messenger.
            Messenger.Default.Register<NotificationMessage>(this, msg =>
            {
                this.OnNotificationMessage(msg);
            });
        }

        /// <summary>
        /// 设置初始化
        /// </summary>
        private void InitSetting()
        {
            #region 日期
            //是否覆盖执行天数
            Dictionary<int, string> diccbo = new Dictionary<int, string>();
            // Keys run 0 to 29 while the shown text runs "1" to "30", so a key is always one less
            // than the day count it shows.
            for (int i = 1; i <= 30; i++)
            {
                diccbo.Add(i - 1, i.ToString());
            }
            this.cbooverday.ItemsSource = diccbo;
            this.cbooverday.SelectedValuePath = "Key";
            this.cbooverday.DisplayMemberPath = "Value";
            // Index 6 selects key 6, shown as "7".
            this.cbooverday.SelectedIndex = 6;

            //重复出现的时间
            this.cbohappend.ItemsSource = diccbo;
            // Shares the same dictionary as cbooverday, with the same one-off key-to-text mapping.
            this.cbohappend.SelectedValuePath = "Key";
            this.cbohappend.DisplayMemberPath = "Value";
            this.cbohappend.SelectedIndex = 6;

            //时间设置:小时
            Dictionary<int, string> diccbohh = new Dictionary<int, string>();
            for (int i = 0; i < 24; i++)
            {
                // Single-digit values get a leading zero, so key 5 shows "05" and key 14 shows
                // "14".
                if (i.ToString().Length == 1)
                {
                    diccbohh.Add(i, "0" + i.ToString());
                }
                else
                {
                    diccbohh.Add(i, i.ToString());
                }
            }
            this.cbohh.ItemsSource = diccbohh;
            this.cbohh.SelectedValuePath = "Key";
            this.cbohh.DisplayMemberPath = "Value";
            // Index 12 shows "12", so the hour starts at noon.
            this.cbohh.SelectedIndex = 12;

            //时间设置:分、秒
            Dictionary<int, string> diccboMMss = new Dictionary<int, string>();
            // Builds the same zero-padded text for 0 to 59, used by both the minute and the second
            // combo.
            for (int i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                {
                    diccboMMss.Add(i, "0" + i.ToString());
                }
                else
                {
                    diccboMMss.Add(i, i.ToString());
                }
            }
            this.cboMM.ItemsSource = diccboMMss;
            this.cboMM.SelectedValuePath = "Key";
            this.cboMM.DisplayMemberPath = "Value";
            this.cboMM.SelectedIndex = 0;
            this.cboss.ItemsSource = diccboMMss;
            this.cboss.SelectedValuePath = "Key";
            this.cboss.DisplayMemberPath = "Value";
            this.cboss.SelectedIndex = 0;


            #endregion

        }



        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Each check rewrites a combo's text when it is empty, non-numeric or out of range,
            // and pads single-digit times; valid entries stay as typed.
            CheckDate(this.cbohappend.Text, 0);
            CheckDate(this.cbooverday.Text, 1);
            CheckComboBoxInput(this.cbohh, 23);
            CheckComboBoxInput(this.cboMM, 59);
            CheckComboBoxInput(this.cboss, 59);
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns the owner to full opacity and focus before this window closes.
            if (this.Owner != null)
            {
                Owner.Opacity = 1;
                Owner.Activate();
            }
            System.Windows.Window w = System.Windows.Window.GetWindow(this);
            SystemCommands.CloseWindow(w);
        }

        /// <summary>
        /// 选择备份目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Opens the folder browser at the path currently in the text box.
                dlg.SelectedPath = txtBKDir.Text;
                // Dims this window while the modal folder dialog is open; opacity is restored
                // after ShowDialog returns, whatever the result.
                this.Opacity = 0.4;
                System.Windows.Forms.DialogResult dlgResult = dlg.ShowDialog();
                this.Opacity = 1;
                if (dlgResult == System.Windows.Forms.DialogResult.OK)
                {
                    txtBKDir.Text = dlg.SelectedPath;
                }
            }
        }

        //全选/全清账套
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Handles only clicks that come from a column header; clicks routed from any other
                // source are ignored.
                if (e.OriginalSource is System.Windows.Controls.GridViewColumnHeader)
                {
                    GridViewColumn clickedColumn = (e.OriginalSource as System.Windows.Controls.GridViewColumnHeader).Column;
                    if (clickedColumn != null)
                    {
                        List<AcctManInfo> mAcctManInfoList = new List<AcctManInfo>();
                        // The cast needs ItemsSource to be a List<AcctManInfo>; any exception
                        // here, including a failed cast, is caught and ignored by the empty catch.
                        mAcctManInfoList = (List<AcctManInfo>)dg.ItemsSource;

                        // The header text chooses the action, and both actions replace that header
                        // with DisText text, so later clicks depend on that text matching one of
                        // these cases.
                        switch (clickedColumn.Header.ToString())
                        {
                            case "全选":
                                AllSelete(clickedColumn, mAcctManInfoList);
                                break;
                            case "全清":
                                AllClear(clickedColumn, mAcctManInfoList);
                                break;

                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 单个选中账套
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkAcct_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk != null)
            {
                // Sends the check box's Tag text with the operation name; a check box with a null
                // Tag throws here.
                GUtility.SendOpMessage(chk.Tag.ToString(), "CheckOne_LocalBatchAutoBakAcct");
            }
        }

        /// <summary>
        /// 全选账套
        /// </summary>
        /// <param name="clickedColumn"></param>
        /// <param name="mAcctManInfoList"></param>
        private void AllSelete(GridViewColumn clickedColumn, List<AcctManInfo> mAcctManInfoList)
        {
            // Stays true unless the user answers No to the question asked below.
            bool tag = true;
            foreach (AcctManInfo item in mAcctManInfoList)
            {
                // Targets a row that has a HappenTime but is not yet checked.
                if ((!string.IsNullOrEmpty(item.HappenTime)) && (!item.AcctChecked))
                {
                    // Only the first such row raises the question. Any answer other than No keeps
                    // tag true and breaks out to select every row.
                    if (MessageBoxResult.No != GUtility.ShowQuestionMessage("已有账套手工设置自动备份方案，是否继续对所有账套进行批量自动备份设置？", false))
                    {
                        break;
                    }
                    else
                    {
                        tag = false;
                        break;
                    }
                }
            }
            if (tag)
            {
                foreach (AcctManInfo item in mAcctManInfoList)
                {
                    item.AcctChecked = true;
                }
                dg.ItemsSource = mAcctManInfoList;
                // Replaces the clicked header with display text 133, which the header switch will
                // then match against on the next click.
                clickedColumn.Header = GUtility.DisText(133);
                GUtility.SendOpMessage("CheckAll_LocalBatchAutoBakAcct");
            }
        }

        /// <summary>
        /// 全清 账套
        /// </summary>
        /// <param name="clickedColumn"></param>
        /// <param name="mAcctManInfoList"></param>
        private void AllClear(GridViewColumn clickedColumn, List<AcctManInfo> mAcctManInfoList)
        {
            // Clears every row without asking, unlike AllSelete.
            foreach (AcctManInfo item in mAcctManInfoList)
            {
                item.AcctChecked = false;
            }
            dg.ItemsSource = mAcctManInfoList;
            // Replaces the header with display text 134, which the header switch will then match
            // against on the next click.
            clickedColumn.Header = GUtility.DisText(134);
            GUtility.SendOpMessage("CheckNone_LocalBatchAutoBakAcct");
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// 是否允许粘贴命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the query handled while CanExecute stays at its default of false, so the bound
            // command stays disabled and other handlers never see the query.
            e.Handled = true;
        }

        private void ctl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyDownCommon(e);
        }


        #region 方法
        /// <summary>
        /// 键盘事件控制
        /// </summary>
        /// <param name="e"></param>
        private static void KeyDownCommon(KeyEventArgs e)
        {
            // Lets through top-row and numpad digits plus Left, Right, Backspace, Delete, Tab and
            // End; any other key is marked handled and dropped.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.End))
            {
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 下拉框输入控制[最大长度控制]
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="len"></param>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                // Looks up the editable text box inside the combo's template; if the template has
                // no such part, tb is null and the exception is swallowed.
                TextBox tb = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                tb.MaxLength = len;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 判断输入字符是否为纯数字
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        public static bool isNumberic(string _string)
        {
            // Null or empty text counts as non-numeric; char.IsDigit also accepts Unicode decimal
            // digits outside 0 to 9.
            if (string.IsNullOrEmpty(_string)) return false;
            foreach (char c in _string)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 检查输入值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cbohappend_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Caps this combo at three characters, while the hour, minute and second combos get
            // two.
            ControlInputLength(this.cbohappend, 3);
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// 检查输入值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cbohh_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(this.cbohh, 2);
            e.Handled = !isNumberic(e.Text);
        }

        /// <summary>
        /// 检查输入值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboMM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(this.cboMM, 2);
            e.Handled = !isNumberic(e.Text);
        }
        /// <summary>
        /// 检查输入值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cboss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(this.cboss, 2);
            e.Handled = !isNumberic(e.Text);
        }
        /// <summary>
        /// 检查输入值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cbooverday_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Instead of capping the length, this clears the text once it already holds three
            // characters, so the next digit starts over from an empty box.
            if (this.cbooverday.Text.Length == 3)
            {
                this.cbooverday.Text = "";
            }
            e.Handled = !isNumberic(e.Text);
        }
        #endregion

        /// <summary>
        /// 检查Combo组件输入值
        /// </summary>
        /// <param name="cbInput"></param>
        /// <param name="maxValue">最大值</param>
        private void CheckComboBoxInput(ComboBox cbInput, int maxValue)
        {
            // Trace: empty or longer than two characters gives "00"; "5" becomes "05"; "07" is
            // valid and stays; "45" with a maximum of 23 gives "00"; "a" fails to parse and gives
            // "00".
            string cbValue = cbInput.Text;
            string cbReValue = string.Empty;
            if (!string.IsNullOrEmpty(cbValue))
            {
                try
                {
                    if (cbValue.Length > 2)
                    {
                        cbReValue = "00";
                    }
                    else
                    {
                        if (cbValue.Length == 1)
                        {
                            cbValue = "0" + cbValue;
                            // Setting cbReValue here makes a valid single digit still be written
                            // back in padded form.
                            cbReValue = cbValue;
                        }
                        // Drops the leading zero, so "07" is checked as 7.
                        if (cbValue.Substring(0, 1) == "0")
                        {
                            cbValue = cbValue.Substring(1, 1);
                        }
                        if (int.Parse(cbValue) > maxValue)
                        {
                            cbReValue = "00";
                        }
                    }
                }
                catch
                {
                    cbReValue = "00";
                }
            }
            else
            {
                cbReValue = "00";
            }
            // An empty cbReValue means the two-character text was valid, so the combo is left
            // untouched.
            if (!string.IsNullOrEmpty(cbReValue))
            {
                cbInput.Text = cbReValue;
            }
        }

        /// <summary>
        /// 检查输入的日期值
        /// </summary>
        /// <param name="s">输入值</param>
        /// <param name="itype">0为曾重否出现的时间，1为覆盖执行的天数</param>
        private void CheckDate(string s, int itype)
        {
            string retValue = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    // Trace: "0" gives "1", "45" gives "30", "12" is valid and unchanged, and
                    // empty or unparsable text gives "7".
                    if (int.Parse(s) == 0)
                    {
                        retValue = "1";
                    }
                    else if (int.Parse(s) > 30)
                    {
                        retValue = "30";
                    }
                }
                catch
                {
                    retValue = "7";
                }
            }
            else
            {
                retValue = "7";
            }
            if (!string.IsNullOrEmpty(retValue))
            {
                // Only 0 and 1 name a combo; any other itype computes a value but writes nothing.
                if (itype == 0)
                {
                    cbohappend.Text = retValue;
                }
                else if (itype == 1)
                {
                    cbooverday.Text = retValue;
                }

            }

        }



        private void OnNotificationMessage(NotificationMessage msg)
        {
            var notification = msg.Notification;
            // Only the close notification is acted on; any other text falls through the switch
            // with no effect.
            switch (notification)
            {
                case "Close_LocalBatchAutoBakAcctSet":      //关闭窗口
                    this.Close();
                    break;
            }
        }
        #endregion
       
    }

}
