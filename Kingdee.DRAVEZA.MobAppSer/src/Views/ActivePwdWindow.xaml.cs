/*
 * A modal password check whose window refuses to close until the entered password is accepted.
 * When the session is online, the input is compared directly with the login password held in
 * GUtility. Otherwise the administrator password is read from the database and compared with the
 * encoded input, and an empty stored password accepts only an empty input.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// ActivePwdWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ActivePwdWindow : ChromeWindowEx
    {
        public ActivePwdWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.OffLineLoginPwdViewModel);
            InitializeComponent();
            this.txtAdminPwd.Focus();
        }
        private bool m_isCheckOk = false;
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close attempt, including the title-bar button, is cancelled until a password
            // check has succeeded.
            if (m_isCheckOk == false)
            {
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
            }
        }
        private void btnComfirmPwd_Click(object sender, RoutedEventArgs e)
        {
            if (GUtility.LoginInterType == InternetType.OnLine)
            {
                // The online path compares the plain text with the stored login password and never
                // reads the database.
                if (GUtility.LoginPWD != this.txtAdminPwd.Password)
                {
                    m_isCheckOk = false;
                    GUtility.ShowOKMessage("对不起，确定密码错误！");
                }
                else
                {
                    m_isCheckOk = true;
                    this.Close();
                }

                return;
            }

            string errMsg = null;
            string sPwd = Kingdee.DRAVEZA.MobAppSer.BizLibrary.KISManagerBizDBDAL.GetAdminPWD(ref errMsg);
            // No stored password and an empty entry count as a match.
            if (string.IsNullOrEmpty(sPwd) && string.IsNullOrEmpty(this.txtAdminPwd.Password))
            {
                m_isCheckOk = true;
                this.Close();
                return;
            }

            // The stored value is compared with the encoded form of the input, not with the raw
            // text.
            if (sPwd != GUtility.EncodeUserPassword(this.txtAdminPwd.Password))
            {
                m_isCheckOk = false;
                GUtility.ShowErrorMessage("对不起，确定密码错误！");
                return;
            }
            else
            {
                m_isCheckOk = true;
                this.Close();
            }
        }
    }
}
