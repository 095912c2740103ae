/*
 * Hosts the cloud auto-backup schedule dialog, whose hour and minute combo boxes are limited to
 * digits and forced into a valid two-digit time. The constructor resolves the view model from the
 * container as the DataContext, fills the combo boxes and subscribes to plain notifications. It
 * then sends its constructor argument out under "LoadCloudAutoBackAcctWindow". Keyboard and
 * text-input handlers filter what can be typed, and btnOK_Click rewrites any invalid hour or
 * minute text before anything else reads it. The window closes itself when the
 * "Close_CloudAutoBackupSet" notification arrives, and OnClosed removes its subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// KIS Cloud Auto Backup Setting
    /// </summary>
    public partial class CloudAutoBackupSetWindow : ChromeWindowEx
    {        
        /// <summary>
        /// Constructor
        /// </summary>
        public CloudAutoBackupSetWindow(Object temp)
        {
            // The DataContext is set before InitializeComponent so the XAML bindings already find
            // the model when they are first evaluated.
            SimpleIoc.Default.Register<CloudAutoBackupSetModel>();
            DataContext = SimpleIoc.Default.GetInstance<CloudAutoBackupSetModel>();
            InitializeComponent();
            // InitSetting must come after InitializeComponent, because cboHH and cboMM exist only
            // once the XAML has been loaded.
            InitSetting();
            Messenger.Default.Register<NotificationMessage>(this, msg =>
            {
                OnNotificationMessage(msg);
            });

            // The load request goes out only after the subscription above, so a close notification
            // sent in reply is not missed.
            GUtility.SendOpMessage(temp, "LoadCloudAutoBackAcctWindow");
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops the messenger from delivering notifications to this window, and
            // from holding on to it, after it has closed.
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }

       
        /// <summary>
        /// Builds key-to-text maps in which each key is the hour or minute number and the text is
        /// zero-padded to two digits, for example 7 gives "07" and 15 gives "15". The combo boxes
        /// select by Key and show Value.
        /// </summary>
        private void InitSetting()
        {
           Dictionary<int,string> dict=new Dictionary<int,string>();
            for (int i = 0; i < 24; i++)
            {
                if (i.ToString().Length == 1)
                {
                    dict.Add(i, "0" + i.ToString());
                }
                else
                {
                    dict.Add(i, i.ToString());
                }
            }

            this.cboHH.ItemsSource = dict;
            this.cboHH.SelectedValuePath = "Key";
            this.cboHH.DisplayMemberPath = "Value";
            // Index 12 selects hour 12, because the keys start at 0 and are added in order.
            this.cboHH.SelectedIndex = 12;

            Dictionary<int, string> dictm = new Dictionary<int, string>();
            for (int j = 0; j < 60; j++)
            {
                if (j.ToString().Length == 1)
                {
                    dictm.Add(j, "0" + j.ToString());
                }
                else
                {
                    dictm.Add(j, j.ToString());
                }
            }

            this.cboMM.ItemsSource = dictm;
            this.cboMM.SelectedValuePath = "Key";
            this.cboMM.DisplayMemberPath = "Value";
            this.cboMM.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens the WinForms folder picker at the path already typed, and writes the chosen folder
        /// back only when the user confirms with OK.
        /// </summary>
        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {            
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                //指定初始路径  
                dialog.SelectedPath = txtBKDir.Text;

                // The window is dimmed while the modal picker is open, and full opacity is
                // restored whether the user confirms or cancels.
                this.Opacity = 0.4;
                var result = dialog.ShowDialog();
                this.Opacity = 1.0;

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtBKDir.Text = dialog.SelectedPath;
                }
            }
        }

               
        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "Close_CloudAutoBackupSet":
                    Close();
                    break;               
            }
        }

        private void ctl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            KeyDownCommon(e);
        }

        /// <summary>
        /// Marks every key outside the allowed set as handled so the control never receives it. The
        /// allowed keys are the top-row and numpad digits, Left, Right, Back, Delete, Tab and End.
        /// The range tests rely on D0 to D9 and NumPad0 to NumPad9 being consecutive values in the
        /// Key enum.
        /// </summary>
        private static void KeyDownCommon(System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key < Key.D0 || e.Key > Key.D9) //不是字母键盘的0-9
                        && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) //不是数字键盘的0-9
                        && e.Key != Key.Left  //不是左右方向键
                        && e.Key != Key.Right
                        && e.Key != Key.Back  //不是back和delete键
                        && e.Key != Key.Delete
                        && e.Key != Key.Tab //不是Tab键
                        && e.Key != Key.End //不是End
                        )
            {
                e.Handled = true; //过滤不是数字的键盘输入
            }
        }

        /// <summary>
        ///  控制下拉框可输入的长度
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="len"></param>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                // Looks up the editable text box inside the ComboBox template by its part name. If
                // the part is missing, the resulting exception is swallowed and the length limit
                // is simply not applied.
                var ComboTxt = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;  //知道控件名称就能找到对应的元素
                ComboTxt.MaxLength = len; //设置文本输入框的最大长度
            }
            catch { }
        }

        /// <summary>
        /// 文本输入时.控制其他不能输入
        /// </summary>
        private void Cbohh_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The two-character limit is reapplied on each keystroke, because the template part
            // can only be found once the template has been applied.
            ControlInputLength(cboHH,2);
            e.Handled = !CloudAutoBackupSetWindow.isNumberic(e.Text);

        }

        private void CboMM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ControlInputLength(cboMM, 2);
            e.Handled = !CloudAutoBackupSetWindow.isNumberic(e.Text);
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the query handled while CanExecute keeps its default of false reports the
            // bound command as unavailable, which blocks that route for putting non-digit text
            // into the boxes.
            e.Handled = true; //控制数字输入
        }

        /// <summary>
        /// Returns false for null or empty text, and true only when every character passes
        /// Char.IsDigit. That test accepts any Unicode decimal digit, not only ASCII 0 to 9.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string)) { return false; }
            foreach (var c in _string)
            {
                if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The owner is made opaque and activated again before this window closes, so focus
            // returns to it.
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1.0;
                this.Owner.Activate();
            }
            Window co = Window.GetWindow(this);
            System.Windows.SystemCommands.CloseWindow(co);
        }

        /// <summary>
        /// 手动点击确定时判断一下数据的输入信息
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only normalises the text in the two boxes: hours are capped at 23 and minutes at 59.
            this.CheckComboBoxInput(this.cboHH, 23);
            this.CheckComboBoxInput(this.cboMM, 59);
        }

        /// <summary>
        /// 读取ComboBox的输入文本的信息
        /// </summary>
        /// <param name="cbInput">ComboBox的对象</param>
        /// <param name="maxValue">输入的数限的范围（最大值）</param>
        private void CheckComboBoxInput(ComboBox cbInput, int maxValue)
        {
            // Rewrites the box text only when strErrorInfo ends up non-empty. Empty text, text
            // longer than two characters, non-numeric text and values above maxValue all become
            // "00". A single valid digit is padded, so "7" becomes "07". A two-digit valid value
            // such as "05" or "12" is left as typed.
            string str = cbInput.Text;
            string strErrorInfo = string.Empty;
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    if (str.Length > 2)
                    {
                        strErrorInfo = "00";
                    }
                    else
                    {
                        if (str.Length == 1)
                        {
                            str = "0" + str;
                            strErrorInfo = str;
                        }
                        // The leading zero is dropped before parsing, so "07" is checked as 7.
                        // With maxValue 23, "25" parses to 25 and is replaced by "00".
                        if (str.Substring(0, 1) == "0")
                        {
                            str = str.Substring(1, 1);
                        }
                        int strValue = int.Parse(str);
                        if (strValue > maxValue)
                        {
                            strErrorInfo = "00";
                        }
                    }
                }
                catch
                {
                    strErrorInfo = "00";
                }
            }
            else
            {
                strErrorInfo = "00";
            }
            if (!string.IsNullOrEmpty(strErrorInfo))
            {
                cbInput.Text = strErrorInfo;
            }
        }
    }

}
