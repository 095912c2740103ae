/*
 * Dialog that registers a forum account. Each field (name, mobile, email, password, confirmation)
 * shows a hint label when it gains focus while empty, clears the label once text is entered, and
 * is validated on losing focus through the shared Check* methods. Register_Click runs those checks
 * again in order, this time moving focus to the first field that fails, and then compares the two
 * password entries. It then builds a ForumUserInfo and calls APILicenseManager.RegisterForumUser.
 * The caller reads Result, UserName and UserPwd after the dialog closes.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// ForumRegister.xaml 的交互逻辑
    /// </summary>
    public partial class ForumRegister : ChromeWindowEx
    {
        /// <summary>
        /// Stays false unless the server registration succeeds.
        /// </summary>
        private bool mResult = false;
        public ForumRegister()
        {
            InitializeComponent();
            this.txtName.Focus();
        }

        internal bool Result
        {
            get
            {
                return mResult;
            }
        }

        internal string UserName
        {
            get
            {
                // Trimmed, matching the value sent in Register_Click.
                return this.txtName.Text.Trim();
            }
        }

        internal string UserPwd
        {
            get
            {
                // Trimmed the same way as the password sent to the server, so the caller receives
                // the value that was registered.
                return this.txtPwd.Password.Trim();
            }
        }

        //输入用户名
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtName.Text))
            {
                labNameMsg.Content = "";
            }
        }
        //用户名获取焦点
        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text.Trim()))
            {
                labNameMsg.Content = GUtility.DisText(98);
                // Resets whitespace-only content to empty.
                txtName.Text = "";
            }
        }

        //用户名失去焦点
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // bFocus defaults to false, so a failure on blur only shows the message and does not
            // pull focus back.
            CheckUserName();
        }
        //输入手机号
        private void txtMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMobile.Text.Trim()))
            {
                labMobileMsg.Content = "";
            }
        }
        //手机号获取焦点
        private void txtMobile_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMobile.Text.Trim()))
            {
                labMobileMsg.Content = GUtility.DisText(99);
                txtMobile.Text = "";
            }
        }

        //手机号失去焦点
        private void txtMobile_LostFocus(object sender, RoutedEventArgs e)
        {
            // CheckMobile has already set DisText(108) on failure; this replaces it with
            // DisText(100).
            if (!CheckMobile())
            {
                labMobileMsg.Content = GUtility.DisText(100);
            }
        }

        private void txtMobile_KeyDown(object sender, KeyEventArgs e)
        {
            // ToString("d") gives the Key enum value as decimal text, which is then parsed to an
            // int.
            int iKey = Convert.ToInt32(e.Key.ToString("d"));
            //小键盘区域
            if (((iKey >= 74) && (iKey <= 83)) || ((iKey >= 34) && (iKey <= 43)))
            {
                // 34–43 are the main-row digit keys D0–D9 and 74–83 are NumPad0–NumPad9, so digit
                // keystrokes pass through.
                return;
            }
            // Tab (3) and Enter (6) are also let through.
            if (iKey == 3 || iKey == 6) {
                return;
            }
            // Any other key is marked handled, so it produces no input.
            e.Handled = true; 
        }


        /// <summary>
        /// 密码获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            //如果文本内容为空，则显示提示消息
            if (string.IsNullOrEmpty(txtPwd.Password.Trim()))
            {
                labPwdMsg.Content = GUtility.DisText(101);
                // Resets whitespace-only content to empty.
                txtPwd.Password = "";
            }
        }
        private void txtPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            //如果密码不为空，则隐藏提示消息
            if (!string.IsNullOrEmpty(txtPwd.Password.Trim()))
            {
                labPwdMsg.Content = "";
            }
        }
        private void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            //如果密码不合法，显示提示消息
            CheckPassword();
        }

        private void txtPwd1_GotFocus(object sender, RoutedEventArgs e)
        {
            //如果密码为空，则显示提示消息
            if (string.IsNullOrEmpty(txtPwd1.Password.Trim()))
            {
                // Shows the confirmation hint when the box is focused while empty.
                labPwd1Msg.Content = GUtility.DisText(102);
                txtPwd1.Password = "";
            }
        }

        /// <summary>
        /// 再次输入密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPwd1_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            // Compares the untrimmed passwords, while CheckPassword measures the trimmed one.
            if ( txtPwd1.Password != txtPwd.Password)
            {
                labPwd1Msg.Content = GUtility.DisText(103);
            }
        }
        private void txtPwd1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPwd1.Password.Trim()))
            {
                labPwd1Msg.Content = "";
            }
        }

        //输入邮箱
        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtEmail.Text.Trim()))
            {
                labEmailMsg.Content = "";
            }
        }
        //邮箱获取焦点
        private void txtEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEmail.Text.Trim()))
            {
                // Unlike the name and mobile handlers, this one does not reset whitespace-only
                // content.
                labEmailMsg.Content = GUtility.DisText(104);
            }
        }

        //邮箱失去焦点
        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckEmail();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            string sError = "";
            try
            {
                // Checks run in the order name, mobile, email, password. The first failure sets
                // its label, takes focus and stops, so later fields are not checked.
                if (!CheckUserName(true))
                {
                    return;
                }
                if (!CheckMobile(true))
                {
                    return;
                }
                if (!CheckEmail(true))
                {
                    return;
                }
                if (!CheckPassword(true))
                {
                    return;
                }
                // Same untrimmed comparison and message as txtPwd1_LostFocus, plus focus moves to
                // the confirmation box.
                if (txtPwd.Password != txtPwd1.Password)
                {
                    labPwd1Msg.Content = GUtility.DisText(103);
                    txtPwd1.Focus();
                    return;
                }
                ForumUserInfo fInfo = new ForumUserInfo();
                // RealName and NickName are fixed values; only mobile, name, password and email
                // come from the form.
                fInfo.RealName = "Draveza+User";
                fInfo.Mobile = this.txtMobile.Text.Trim();
                fInfo.UserName = this.txtName.Text.Trim();
                fInfo.NickName = "Draveza+User";
                fInfo.Password = this.txtPwd.Password.Trim();
                fInfo.EMail = this.txtEmail.Text.Trim();
                // On false, sError carries the message to show, and the dialog stays open with
                // Result false.
                if (!Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APILicenseManager.RegisterForumUser(GUtility.KISProductID, fInfo, out sError))
                {
                    GUtility.ShowErrorMessage(sError);
                    return;
                }
                // Set before Close so the caller sees true once the dialog returns.
                mResult = true;
                GUtility.ShowSuccessMessage(GUtility.DisText(105));
                Close();
            }
            catch (Exception ex)
            {
                // An exception is shown to the user and Result stays false.
                GUtility.ShowErrorMessage(ex.Message);
            }
        }

        private bool CheckUserName(bool bFocus = false)
        {
            string sName = txtName.Text.Trim();
            //匹配字母，数字，下划线，首字符不能是下划线
            if (!Regex.IsMatch(sName.Trim(), @"^(?!_)[a-zA-Z0-9_]+$"))
            {
                labNameMsg.Content = GUtility.DisText(106);
                if (bFocus)
                {
                    txtName.Focus();
                }
                return false;
            }
            return true;
        }
        private bool CheckEmail(bool bFocus = false)
        {
            string sEmial = txtEmail.Text.Trim();
            if(string.IsNullOrEmpty(sEmial) || !Regex.IsMatch(sEmial, @"^[a-zA-Z0-9_-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$"))
            {
                labEmailMsg.Content = GUtility.DisText(107);
                if (bFocus)
                {
                    txtEmail.Focus();
                }
                return false;
            }
            return true;
        }

        private bool CheckMobile(bool bFocus = false)
        {
            string sMobile = this.txtMobile.Text.Trim();
            //手机号必须是11位数字
            if (sMobile.Length != 11 || !GUtility.IsRightPhone(sMobile))
            {
                labMobileMsg.Content = GUtility.DisText(108);
                if (bFocus)
                {
                    txtMobile.Focus();
                }
                return false;
            }
            return true;
        }
        private bool CheckPassword(bool bFocus = false)
        {
            string sPassword = txtPwd.Password.Trim();
            // Valid lengths are 6 to 20 after trimming; for example, "  abc123  " trims to 6
            // characters and passes.
            if (sPassword.Length < 6 || sPassword.Length > 20)
            {
                labPwdMsg.Content = GUtility.DisText(109);
                if (bFocus)
                {
                    txtPwd.Focus();
                }
                return false;
            }
            return true;
        }
        private bool IsNumberic(string strValue)
        {
            // Returns false for null or empty input.
            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }
            string strGuid = strValue;
            foreach (char c in strGuid)//判断输入的字符串里面是否都是数字
            {
                // Char.IsDigit accepts any Unicode decimal digit, not just 0–9.
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
