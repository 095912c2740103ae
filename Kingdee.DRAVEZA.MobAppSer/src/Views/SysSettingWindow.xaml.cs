/*
 * Shows and saves three system settings. The constructor reads the flags from the dictionary store
 * through KISManagerPubDBDAL to set the checkboxes, and it hides the shield row unless a non-empty
 * shield ID matches the bound one. On confirm, each checkbox is written back as "1" or "0", and
 * the remembered login password is kept or cleared in ServiceConfig. The config is then saved to
 * Server.cfg, reloaded into GUtility.ServiceConfig, and the window closes.
 */
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using System;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public partial class SysSettingWindow : ChromeWindowEx
    {
        public SysSettingWindow()
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(GUtility.ShieldID) && GUtility.BindShieldId == GUtility.ShieldID)
                sp_chkShield.Visibility = System.Windows.Visibility.Visible;
            else 
                sp_chkShield.Visibility = System.Windows.Visibility.Collapsed;

            string strNeedActivePwd = KISManagerPubDBDAL.GetDictionaryFromDB("NeedActivePwd");
            // Null, empty or "0" leaves the box unchecked; any other value, such as "1", checks
            // it.
            if (string.IsNullOrEmpty(strNeedActivePwd) || strNeedActivePwd == "0")
                chkActivePWD.IsChecked = false;
            else
                chkActivePWD.IsChecked = true;

            string strRemberPwd = KISManagerPubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
            // Only exactly "0" unchecks the box; a missing or empty value checks it, the opposite
            // default to NeedActivePwd above.
            if (!string.IsNullOrEmpty(strRemberPwd) && strRemberPwd == "0")
                chkRemLoginPWD.IsChecked = false;
            else
                chkRemLoginPWD.IsChecked = true;

            // A null from the lookup leaves the check on. Only "0" or "false" (any case) turn the
            // check off.
            string strCheckShield = KISManagerPubDBDAL.GetDictionaryFromDB("CheckShield");
            if (strCheckShield == "0" || (strCheckShield != null && strCheckShield.ToLower() == "false"))
                chkShield.IsChecked = false;
            else
                chkShield.IsChecked = true;
        }

        /// <summary>
        /// IsChecked.Value needs each checkbox to hold true or false; a null (indeterminate) state
        /// throws InvalidOperationException.
        /// </summary>
        private void btnComfirmSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //记录设置项功能
            if (chkActivePWD.IsChecked.Value)
                KISManagerPubDBDAL.SetDictionaryToDB("NeedActivePwd", "1");
            else
                KISManagerPubDBDAL.SetDictionaryToDB("NeedActivePwd", "0");

            if (chkRemLoginPWD.IsChecked.Value)
            {
                KISManagerPubDBDAL.SetDictionaryToDB("RememberLoginPwd", "1");
                // Copies the session's login password into the config, which is written to
                // Server.cfg below; unchecking blanks it there.
                GUtility.ServiceConfig.LoginPWD = GUtility.LoginPWD;
            }
            else
            {
                KISManagerPubDBDAL.SetDictionaryToDB("RememberLoginPwd", "0");
                GUtility.ServiceConfig.LoginPWD = "";
            }
            
            if (chkShield.IsChecked.Value)
                KISManagerPubDBDAL.SetDictionaryToDB("CheckShield", "1");
            else
                KISManagerPubDBDAL.SetDictionaryToDB("CheckShield", "0");

            // The saved file is read back straight away, and the in-memory config is replaced with
            // what was loaded; the as cast gives null if the loaded object is not a ServiceConfig.
            GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, @"Server.cfg");
            //重新加载系统配置，更新内存中配置信息的值
            GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile(@"Server.cfg") as ServiceConfig;

            this.Close();
        }

    }
}
