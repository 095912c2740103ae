/*
 * Code-behind for a modal forum sign-in dialog. It checks a user name and password through
 * APILicenseManager.CheckForumPassword with the product ID, or accepts the credentials from a
 * ForumRegister dialog. On success it stores the trimmed credentials, sets the result flag and
 * closes, and the caller reads Result, UserName and UserPwd once the window is gone. Focus
 * handlers clear the error label when a box is entered and show a prompt when one is left empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Utility;

using Kingdee.DRAVEZA.MobWeb.DBDAL.BaseData.BizData;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;

using Kingdee.DRAVEZA.MobWeb.Models.Base;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// ForumLogin.xaml 的交互逻辑
    /// </summary>
    public partial class ForumLogin : Window
    {
        public ForumLogin()
        {
            InitializeComponent();
            //窗口启动后自动获得焦点
            this.txtName.Focus();
            //处理窗口的LostFocus事件，失去焦点后一定要显示错误信息
            this.txtName.LostFocus += new RoutedEventHandler(txtName_LostFocus);
            this.txtPwd.LostFocus += new RoutedEventHandler(txtPwd_LostFocus);
        }

        void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPwd.Password.Trim() == "")
                this.errMsg.Content = "请输入密码";
        }

        void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtName.Text.Trim() == "")
                this.errMsg.Content = "请输入用户名";
        }

        #region 字段
        private string mUserName;
        private string mUserPwd;
        /// <summary>
        /// Stays false unless a password check or a registration succeeds; Result exposes it to the
        /// caller.
        /// </summary>
        private bool mResult = false;
        #endregion //字段

        #region 事件
        private void binActive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtName.Text) || string.IsNullOrEmpty(this.txtPwd.Password))
                {
                    this.errMsg.Content = "请输入用户名及密码";
                    return;
                }

                // The button is disabled for the duration of the synchronous check and re-enabled
                // in finally, whether the check passes, fails or throws.
                btnActive.IsEnabled = false;

                mUserName = this.txtName.Text.Trim();
                mUserPwd = this.txtPwd.Password.Trim();

                string sRespMsg = null;

                // When the check returns false, the text returned through sRespMsg is what the
                // error label shows.
                var ret = APILicenseManager.CheckForumPassword(GUtility.KISProductID, this.mUserName, this.mUserPwd, out sRespMsg);
                if (ret)
                {
                    this.errMsg.Content = "";
                    mResult = true;
                    this.Close();
                }
                else
                {
                    // Credentials are cleared on failure and on exception, so UserName and UserPwd
                    // do not keep a rejected pair.
                    mUserName = "";
                    mUserPwd = "";
                    this.errMsg.Content = sRespMsg;
                }

            }
            catch (Exception exp)
            {
                mUserName = "";
                mUserPwd = "";
                GUtility.ShowErrorMessage(exp.Message);
            }
            finally
            {
                // This also runs after a successful Close, since finally executes whatever path
                // the try block took.
                btnActive.IsEnabled = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion 事件

        #region 属性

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
                return mUserName;
            }
        }

        internal string UserPwd
        {
            get
            {
                return mUserPwd;
            }
        }
        #endregion //属性

        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.errMsg.Content = "";
        }

        private void txtPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            this.errMsg.Content = "";
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            ForumRegister register = new ForumRegister();
            register.ShowDialog();

            // A successful registration counts as a successful sign-in: its credentials are
            // adopted without a further password check.
            if (register.Result)
            {
                mUserName = register.UserName;
                mUserPwd = register.UserPwd;
                mResult = true;
                this.Close();
            }
        }

        private void ForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            string nextProcessURL = "http://assistant.example/getpwd/retrievePwd.do";
            // The retrieval address is fixed and the dialog stays open while it is shown.
            GUtility.OpenURL(nextProcessURL);
        }
    }
}
