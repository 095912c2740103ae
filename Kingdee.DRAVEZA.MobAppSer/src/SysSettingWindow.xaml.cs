/*
 * Shows and saves service options held in the local dictionary table. The options are the
 * activation password, remembering the login password, the shield check, and, for one product ID,
 * the client warehouse password. The constructor loads each stored flag into its checkbox. On
 * confirm, each flag is written back as "1" or "0", and the config file is rewritten only when the
 * remember-password choice changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// SysSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SysSettingWindow : ChromeWindowEx
    {
        /// <summary>
        /// This holds the remember-password state at open, and confirm compares against it so the
        /// config file is not rewritten when nothing changed.
        /// </summary>
        bool defaultRemPwd = false;

        public SysSettingWindow()
        {
            InitializeComponent();

            // The shield checkbox is shown only when a shield ID exists and matches the bound one.
            if (!string.IsNullOrEmpty(EncryptGUtility.ShieldID) && EncryptGUtility.BindShieldId == EncryptGUtility.ShieldID)
            {
                chkShield.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                chkShield.Visibility = System.Windows.Visibility.Collapsed;
            }

            string value = PubDBDAL.GetDictionaryFromDB("NeedActivePwd");
            // NeedActivePwd defaults to off, while RememberLoginPwd below defaults to on and is
            // off only when stored as "0".
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                chkActivePWD.IsChecked = false;
            }
            else
            {
                chkActivePWD.IsChecked = true;
            }

            string value2 = PubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
            if (!string.IsNullOrEmpty(value2) && value2 == "0")
            {
                chkRemLoginPWD.IsChecked = defaultRemPwd = false;
            }
            else
            {
                chkRemLoginPWD.IsChecked = defaultRemPwd = true;
            }

            string check = PubDBDAL.GetDictionaryFromDB("CheckShield");
            // The shield check is off only for "0" or "false" in any letter case, so an empty
            // value turns it on.
            if (check == "0" || check.ToLower() == "false")
            {
                chkShield.IsChecked = false;
            }
            else
            {
                chkShield.IsChecked = true;
            }

            //K/3直通车版特殊处理,启用仓库密码由用户所指定;
            if (GUtility.KISProductID == "S1S052S002")
            {
                this.chkClientCKPWD.IsChecked = GUtility.BizExtend.GetBizClientCKPwdParam();
                this.bd_acctset.Visibility = Visibility.Visible;
            }
        }

        private void btnComfirmSet_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkActivePWD.IsChecked.Value)
            {
                PubDBDAL.SetDictionaryToDB("NeedActivePwd", "1");
            }
            else
            {
                PubDBDAL.SetDictionaryToDB("NeedActivePwd", "0");
            }

            bool rem = this.chkRemLoginPWD.IsChecked.Value;
            if (this.defaultRemPwd != rem)
            {
                if (rem)
                {
                    PubDBDAL.SetDictionaryToDB("RememberLoginPwd", "1");
                    // Checking the box copies the current login password into the config so it is
                    // saved; unchecking stores an empty password.
                    GUtility.ServiceConfig.LoginPWD = GUtility.LoginPWD;
                }
                else
                {
                    PubDBDAL.SetDictionaryToDB("RememberLoginPwd", "0");
                    GUtility.ServiceConfig.LoginPWD = "";
                }
                //保存到配置文件			
                GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, "Server.cfg");
                // The config is reloaded from the file so that the in-memory copy matches what was
                // written.
                GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile("Server.cfg") as ServiceConfig;
            }

            if (this.chkShield.IsChecked.Value)
            {
                PubDBDAL.SetDictionaryToDB("CheckShield", "1");
            }
            else
            {
                PubDBDAL.SetDictionaryToDB("CheckShield", "0");
            }

            //K/3直通车版特殊处理,启用仓库密码由用户所指定;
            if (GUtility.KISProductID == "S1S052S002" && this.chkClientCKPWD.IsChecked.Value)
            {
                GUtility.BizExtend.SetBizClientCKPwdParam(1);
            }
            else if (GUtility.KISProductID == "S1S052S002")
            {
                GUtility.BizExtend.SetBizClientCKPwdParam(0);
            }

            this.Close();
        }
    }
}
