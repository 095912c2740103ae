/*
 * Login dialog that checks a forum user name and password against
 * APILicenseManager.CheckForumPassword for the product ID in GUtility. When the user verifies or
 * registers successfully, it stores the credentials, sets the result flag and closes. The caller
 * reads Result, UserName and UserPwd after ShowDialog returns. Focus handlers show a message for a
 * blank field and clear it again when a field regains focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;

namespace Kingdee.DRAVEZA.MobAppSer
{       
    /// <summary>
    /// 论坛账套登录
    /// </summary>
    public partial class ForumLogin : ChromeWindowEx
    {
        /// <summary>
        /// These fields hold the credentials that are returned to the caller. They are cleared
        /// whenever verification fails or throws, so a false Result never comes with stale values.
        /// </summary>
        private string mUserName;
        private string mUserPwd;
        private bool mResult;
        
        public ForumLogin()
        {
            InitializeComponent();
            txtName.Focus();
            txtName.LostFocus += new RoutedEventHandler(txtName_LostFocus);
            txtPwd.LostFocus += new RoutedEventHandler(txtPwd_LostFocus);
        }

        void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {           
            if (txtPwd.Password.Trim() == "")
            {
                errMsg.Content = GUtility.DisText(101);
            }
        }

        void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
           if (txtName.Text.Trim() == "")
            {
                errMsg.Content = GUtility.DisText(110);
            }           
        }

        #region private method and property
        private void binActive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This test uses the untrimmed text, so input made only of spaces passes here and
                // is then sent trimmed to empty.
                if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtPwd.Password))
                {
                    this.errMsg.Content = GUtility.DisText(111);
                    return;
                }
                // The button is disabled during the synchronous check, and the finally block
                // re-enables it on every path, including the early return above.
                this.btnActive.IsEnabled = false;
                this.mUserName = txtName.Text.Trim();
                this.mUserPwd = txtPwd.Password.Trim();
               
                string strErrorInfo;
                // On success the dialog closes with mResult set. On failure, the error text
                // returned by the check is shown and the dialog stays open.
                if (APILicenseManager.CheckForumPassword(GUtility.KISProductID,this.mUserName, this.mUserPwd,out strErrorInfo))
                {
                    this.errMsg.Content = "";
                    this.mResult = true;
                    this.Close();
                }
                else
                {
                    
                    this.mUserName = "";
                    this.mUserPwd = "";
                    this.errMsg.Content = strErrorInfo;
                }
            }
            catch(Exception ex)
            {
                this.mUserName = "";
                this.mUserPwd = "";
                GUtility.ShowErrorMessage(ex.Message);
            }
            finally
            {
                this.btnActive.IsEnabled = true;
            }
                       
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            errMsg.Content = "";
        }

        private void txtPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            errMsg.Content = "";
        }

        /// <summary>
        /// 调用注册窗体
        /// </summary>
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            // Registration runs as a modal child. Its credentials are adopted only when it reports
            // success, which closes this dialog with a positive Result as well.
            ForumRegister win = new ForumRegister();
            win.Owner = this;
            win.ShowDialog();
            if (win.Result)
            {
                this.mUserName = win.UserName;
                this.mUserPwd = win.UserPwd;
                this.mResult = true;
                this.Close();
            }         
        }

        /// <summary>
        /// 调用找回密码窗体
        /// </summary>
        private void ForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            // Hands a fixed password-retrieval address to GUtility.OpenURL and leaves this dialog
            // open.
            string forumUrl = "http://assistant.forumcloud.example/getpwd/retrievePwd.do";
            GUtility.OpenURL(forumUrl);
        }

        /// <summary>
        /// 获取参数信息
        /// </summary>
        internal bool Result
        {
            // Reads false until a verification or registration succeeds.
            get { return mResult; }
        }

        internal string UserName
        {
            get { return mUserName; }
        }

        internal string UserPwd
        {
            get { return mUserPwd; }
        }
               
        #endregion
    }    
}
