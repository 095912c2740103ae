/*
 * Code-behind for the JGJ new-account window. It binds the window to a NewAcctJGJModel taken from
 * SimpleIoc, then listens on the default MvvmLight messenger for notifications that close the
 * window or put focus on the account-name box. A folder-browser handler fills txtPath. Two helpers
 * limit a combo box's editable text length and test whether a string holds only digits. The
 * messenger registration made in the constructor is removed again in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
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
    /// 新建账套窗口《JGJ版》
    /// </summary>
    public partial class NewAcctJGJWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public NewAcctJGJWindow()
        {
            // DataContext is set before InitializeComponent so XAML bindings resolve against the
            // view model from the start; GetInstance without a key returns SimpleIoc's shared
            // default instance, so every window of this type binds to the same model object.
            SimpleIoc.Default.Register<NewAcctJGJModel>();//注入ViewModel
            DataContext = SimpleIoc.Default.GetInstance<NewAcctJGJModel>();

            InitializeComponent();
            // Registered after InitializeComponent because the handler touches txtAcctName; the
            // lambda ignores the handler's null return value.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }
        #region Window事件
        /// <summary>
        /// 摧毁时，解除消息注册
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Dropping the registration keeps a closed window from reacting to later
            // CLOSE_CREATEACCT or NEWACCTSM_OK broadcasts.
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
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
                // The dialog opens at the path already typed; the window is dimmed to 0.4 while
                // the modal dialog blocks and restored whatever the result.
                this.Opacity = 0.4;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                this.Opacity = 1;

                // Cancelling leaves txtPath unchanged.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }
        }
        #endregion

        #region 消息处理函数
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            try
            {
                // Unknown notifications fall through, and an exception from Close or the focus
                // calls is swallowed; the method returns null in every case.
                switch (msg.Notification)
                {
                    case "CLOSE_CREATEACCT":
                        this.Close();
                        break;
                    case "NEWACCTSM_OK":
                        txtAcctName.Focus();
                        txtAcctName.SelectAll();
                        break;
                }
            }
            catch
            {

            }
            return null;
        }
        #endregion

        #region DIY函数
        /// <summary>
        /// 限制combox内输入字符串的的长度
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="len"></param>
        private void ControlInputLength(ComboBox cbo, int len)
        {
            try
            {
                // The editable text part exists only in an editable template; if it is missing, tb
                // is null, the assignment throws, and the catch leaves the limit unset.
                TextBox tb = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                tb.MaxLength = len;
            }
            catch
            {

            }

        }
        /// <summary>
        /// 判断是否是整数
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        public static bool isNumberic(string _string)
        {
            // Char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9: "2024" gives
            // true, while "20a4", "-5", null and "" give false.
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

        #endregion
    }
}
