/*
 * Asks the user to confirm the existing password before the activation password is turned on, and
 * keeps the window open until that check passes. Online, the input is compared directly with the
 * password used to log in. Offline, the input is encoded and compared with the stored admin
 * password.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;

using Kingdee.DRAVEZA.MobAppSer.KCloud;

using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// ActivePwdWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ActivePwdWindow : ChromeWindowEx
    {
        /// <summary>
        /// Only a successful check sets this to true, and OnClosing reads it to decide whether the
        /// window may close.
        /// </summary>
        bool m_isCheckOk = false;

        public ActivePwdWindow()
        {
            SimpleIoc.Default.Register<OffLineLoginPwdViewModel>();
            DataContext = SimpleIoc.Default.GetInstance<OffLineLoginPwdViewModel>();

            InitializeComponent();

            txtAdminPwd.Focus();
            // The label differs by login mode because each mode checks the input against a
            // different password.
            if (GUtility.LoginInterType == InternetType.OnLine)
            {
                labOldPwd.Text = GUtility.DisText("原激活密码：");
            }
            else
            {
                labOldPwd.Text = GUtility.DisText("激活密码原始密码：");
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (m_isCheckOk == false)
            {
                // Cancelling here also blocks the title-bar close button, so the window closes
                // only after a correct password.
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }

        private void btnComfirmPwd_Click(object sender, RoutedEventArgs e)
        {
            if (GUtility.LoginInterType == InternetType.OnLine)
            {
                if (GUtility.LoginPWD != txtAdminPwd.Password)
                {
                    m_isCheckOk = false;
                    GUtility.ShowOKMessage(GUtility.DisText("开启激活密码时，您需要先验证旧密码."));
                    return;
                }

                m_isCheckOk = true;
                this.Close();
            }
            else
            {
                string realAdminPWD = BizLibrary.BizDBDAL.GetAdminPWD(out realAdminPWD);

                // When no admin password is stored and the input is empty, the check passes
                // without any encoding.
                if (string.IsNullOrEmpty(realAdminPWD) && string.IsNullOrEmpty(txtAdminPwd.Password))
                {
                    m_isCheckOk = true;
                    this.Close();
                    return;
                }
                // The stored admin password is kept encoded, so the input goes through the same
                // encoding before the two are compared.
                if (realAdminPWD != GUtility.EncodeUserPassword(txtAdminPwd.Password))
                {
                    m_isCheckOk = false;
                    GUtility.ShowErrorMessage(GUtility.DisText("开启激活密码时，您需要先验证旧密码."));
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
}
