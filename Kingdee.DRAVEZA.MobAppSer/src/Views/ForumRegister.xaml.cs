/*
 * Collects a name, mobile number, email and a password entered twice in a registration dialog,
 * with hint labels that update as focus enters, text changes and focus leaves. Each Check method
 * validates one field, writes its hint and, when asked, moves focus back to that field.
 * Register_Click runs these checks in order and stops at the first failure. On success it sends
 * the fields to APILicenseManager.RegisterForumUser, sets Result and closes, so a caller reads
 * Result, UserName and UserPwd after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    public partial class ForumRegister : Window {
        /// <summary>
        /// Stays false unless registration succeeds, so closing the dialog any other way reports
        /// failure through Result.
        /// </summary>
        private Boolean mResult = false;
        public ForumRegister() {
            InitializeComponent();
            txtName.Focus();
        }

        internal Boolean Result {
            get { return mResult; }
        }

        internal String UserName {
            get { return this.txtName.Text.Trim(); }
        }

        /// <summary>
        /// Returns the trimmed password, the same form that Register_Click sends.
        /// </summary>
        internal String UserPwd {
            get { return this.txtPwd.Password.Trim(); }
        }

        /// <summary>
        /// The hint is cleared only when text is present; emptying the box again does not bring the
        /// prompt back until focus re-enters.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e) {
            if ( !String.IsNullOrEmpty( txtName.Text.ToString())) {
                this.labNameMsg.Content = "";
            }
        }
        /// <summary>
        /// Entering an empty or whitespace-only box shows the prompt and resets any whitespace to
        /// an empty string.
        /// </summary>
        private void txtName_GotFocus(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(this.txtName.Text.Trim())) {
                this.labNameMsg.Content = "请输入姓名";
                this.txtName.Text = "";
            }
        }
        private void txtName_LostFocus(object sender, RoutedEventArgs e) {
            CheckUserName();
        }
        private void txtMobile_TextChanged(object sender, TextChangedEventArgs e) {
            if (!String.IsNullOrEmpty(txtMobile.Text.Trim())) {
                this.labMobileMsg.Content = "";
            }
        }
        private void txtMobile_GotFocus(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(this.txtMobile.Text.Trim())) {
                this.labMobileMsg.Content = "请输入手机号码";
                this.txtMobile.Text = "";
            }
        }

        private void txtMobile_LostFocus(object sender, RoutedEventArgs e) {
            if (!CheckMobile()) {
                this.labMobileMsg.Content = "请输入正确的手机号码";
            }
        }

        /// <summary>
        /// Key.ToString("d") yields the enum's numeric value, which is then compared against Key
        /// constants. Digits from both the main row and the keypad pass, and so do Tab and Enter so
        /// the user can leave the field. Every other key is marked handled and does not reach the
        /// box.
        /// </summary>
        private void txtMobile_KeyDown( object sender, System.Windows.Input.KeyEventArgs e ) {
            //对大键盘和小键盘都进行了支持
            int iKey=Convert.ToInt32( e.Key.ToString("d"));
            if ((iKey >= (int)Key.D0 && iKey <= (int)Key.D9) || (iKey >= (int)Key.NumPad0 && iKey <= (int)Key.NumPad9)) {
                return;
            } else if(iKey!=(int)Key.Tab && iKey!=(int)Key.Enter) {
                e.Handled = true;
            }
        }

        private void txtPwd_GotFocus(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(this.txtPwd.Password.Trim())) {
                this.labPwdMsg.Content = "请输入密码";
                this.txtPwd.Password = "";
            }
        }

        private void txtPwd_PasswordChanged(object sender, RoutedEventArgs e) {
            if (!String.IsNullOrEmpty(this.txtPwd.Password.Trim())) {
                this.labPwdMsg.Content = "";
            }
        }
        private void txtPwd_LostFocus(object sender, RoutedEventArgs e) {
            CheckPassword();
        }
        private void txtPwd1_GotFocus(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(this.txtPwd1.Password.Trim())) {
                this.labPwd1Msg.Content = "请再次输入密码";
                this.txtPwd1.Password = "";
            }
        }
        private void txtPwd1_LostFocus(object sender, RoutedEventArgs e) {
            // Compares the raw passwords without trimming, unlike CheckPassword.
            if (this.txtPwd1.Password != this.txtPwd.Password ) {
                this.labPwd1Msg.Content = "输入的密码不一致";
            }
        }
        private void txtPwd1_PasswordChanged(object sender, RoutedEventArgs e) {
            if (!String.IsNullOrEmpty(this.txtPwd1.Password.Trim())) {
                this.labPwd1Msg.Content = "";
            }
        }

        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e) {
            if (!String.IsNullOrEmpty(txtEmail.Text.Trim())) {
                this.labEmailMsg.Content = "";
            }
        }
        private void txtEmail_GotFocus(object sender, RoutedEventArgs e) {
            if (String.IsNullOrEmpty(this.txtEmail.Text.Trim())) {
                this.labEmailMsg.Content = "请输入Email地址";
            }
        }
        private void txtEmail_LostFocus(object sender, RoutedEventArgs e) {
            CheckEmail();
        }

        private void Register_Click(object sender, RoutedEventArgs e) {
            try {
                // The checks run in order and return at the first failure, so only that field's
                // hint updates and focus moves there.
                if (!CheckUserName(true)) return;
                if (!CheckMobile(true)) return;
                if (!CheckEmail(true)) return;
                if (!CheckPassword(true)) return;
                // The confirmation box has no Check method; it is compared only here and on its
                // LostFocus.
                if (txtPwd.Password != txtPwd1.Password ) {
                    this.labPwd1Msg.Content = "输入密码不一致";
                    this.labPwd1Msg.Focus();
                    return;
                }
                ForumUserInfo objUserInfo = new ForumUserInfo();
                // RealName and NickName are a fixed placeholder string, not values taken from the
                // form.
                objUserInfo.RealName = "Kis+User";
                objUserInfo.Mobile = txtMobile.Text.Trim();
                objUserInfo.UserName = txtName.Text.Trim();
                objUserInfo.NickName = "Kis+User";
                objUserInfo.Password = txtPwd.Password.Trim();
                objUserInfo.EMail = txtEmail.Text.Trim();

                string strError;

                // On a false return the reason arrives in strError and is shown, and the dialog
                // stays open for another try. Exceptions are shown the same way and leave mResult
                // false.
                if (!APILicenseManager.RegisterForumUser(GUtility.KISProductID, objUserInfo, out strError)) {
                    GUtility.ShowErrorMessage(strError);
                    return;
                }

                this.mResult = true;
                GUtility.ShowOKMessage("注册成功！");
                this.Close();
            } catch (System.Exception ex) {
                GUtility.ShowErrorMessage(ex.Message);
            }
        }

        private Boolean CheckUserName(Boolean bFocus=false) {
            String strCurrent = txtName.Text.Trim();
            // Matches one or more ASCII letters, digits or underscores, not starting with an
            // underscore. For example, "user_1" passes, while "_user" and "" fail.
            Regex rg = new Regex(@"^(?!_)[a-zA-Z0-9_]+$");
            if (!rg.IsMatch(strCurrent)) {
                this.labNameMsg.Content = "请输入数字、字母、下划线";
                if(bFocus)txtName.Focus();
                return false;
            }
            return true;
        }

        private Boolean CheckEmail(Boolean bFocus = false) {
            String strCurrent = txtEmail.Text.Trim();
            Regex rg = new Regex(@"^[a-zA-Z0-9_-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$");    //Email的正则表达式
            if (String.IsNullOrEmpty(strCurrent) || !rg.IsMatch(strCurrent)) {
                this.labEmailMsg.Content = "请输入正确的Email地址";
                if(bFocus)txtEmail.Focus();
                return false;
            }
            return true;
        }

        private Boolean CheckMobile(Boolean bFocus = false) {
            String strCurrent = txtMobile.Text.Trim();
            // A string whose length is not exactly 11 fails at once, before IsRightPhone is
            // called.
            if (strCurrent.Length != 11 || !GUtility.IsRightPhone(strCurrent)) {
                this.labMobileMsg.Content = "请输入正确的手机号码";
                if(bFocus)txtMobile.Focus();
                return false;
            }
            return true;
        }

        private Boolean CheckPassword(Boolean bFocus = false) {
            String strCurrent = txtPwd.Password.Trim();
            // The length is counted after trimming, so "  abc123  " counts 6 and passes.
            if (strCurrent.Length < 6 || strCurrent.Length > 20) {
                this.labPwdMsg.Content = "请输入6-20位长度密码";
                if(bFocus)txtPwd.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only for a non-empty string in which every character satisfies
        /// Char.IsDigit, which includes Unicode decimal digits as well as ASCII.
        /// </summary>
        private Boolean IsNumberic(String strValue) {
            if (String.IsNullOrEmpty(strValue)) return false;
            foreach (char c in strValue) {
                if (!Char.IsDigit(c)) {
                    return false;
                }
            }
            return true;
        }
    }
}
