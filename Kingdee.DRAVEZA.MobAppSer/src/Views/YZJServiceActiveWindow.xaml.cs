/*
 * Activates a service from a code the user types in. The handler first rejects the experience,
 * trial, pirate and expired license states. It then looks up a license for the code and compares
 * it with a license encoded locally from the account ID and service code. If they match, it
 * downloads the app license, reads it back by service code, and installs it through GUtility. The
 * constructor reads the product fields and the service code from settings once, when the window is
 * created. Each failing step shows a message and returns, leaving the window open; only a
 * successful install closes it.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// YZJServiceActiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class YZJServiceActiveWindow : ChromeWindowEx
    {
        public YZJServiceActiveWindow()
        {
            InitializeComponent();

            m_ProductID = GUtility.KISProductID;
            m_ProductVersion = EncryptGUtility.BizProductInfo.VersionNo;
            m_ProductSerialNo = EncryptGUtility.BizProductInfo.SerialNo;
            m_SrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
            m_YZJServiceCode = Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.YZJServiceCode;
        }

        #region "私有变量和属性"
        private string m_ProductID = string.Empty;
        private string m_ProductVersion = string.Empty;
        private string m_ProductSerialNo = string.Empty;
        private string m_SrvSoftCode = string.Empty;
        private string m_YZJServiceCode = string.Empty;

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 激活YZJ服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnActive_Click(object sender, RoutedEventArgs e)
        {
            string sErrMsg = string.Empty;
            // The text is trimmed, so input made only of spaces is rejected before any license
            // state is checked.
            string sACode = tbActiveCode.Text.Trim();
            if (sACode == "")
            {
                GUtility.ShowOKMessage("请输入激活码。");
                return;
            }

            //1、验证当前是否能激活
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
            {
                GUtility.ShowOKMessage("对不起，体验版的产品无法激活服务！");
                return;
            }
            if (EncryptGUtility.SerAuth == ServAuthType.eTrial)
            {
                GUtility.ShowOKMessage("对不起，试用版的产品无法激活服务！");
                return;
            }
            if (EncryptGUtility.SerAuth == ServAuthType.ePirate)
            {
                GUtility.ShowOKMessage("对不起，无效的产品，无法激活服务！");
                return;
            }
            if (EncryptGUtility.SerAuth == ServAuthType.eOverTime
              || EncryptGUtility.SerAuth == ServAuthType.eWhbOverTime)
            {
                GUtility.ShowOKMessage("对不起，产品许可已过有效期，无法激活服务！");
                return;
            }

            //2、验证激活码
            string sAccID = "KDKIS" + GUtility.EID;
              
            string sLicense = Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APILicenseManager.GetLicenseByAcitveCode(sAccID,
                m_YZJServiceCode, sACode);
            // When the lookup yields nothing, the typed code itself is treated as the license and
            // compared in step 3.
            if (string.IsNullOrEmpty(sLicense))
                sLicense = sACode;
            if (string.IsNullOrEmpty(sLicense))
            {
                GUtility.ShowErrorMessage("激活失败", "请检查激活码是否正确！");
                return;
            }

            //3、进行安装认证
            string sEncodeLicense = Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APILicenseManager.EncodeAppLicense(sAccID, "", m_YZJServiceCode);

            // Activation goes ahead only when this value equals the one encoded from the account
            // ID and the service code captured at construction.
            if (sEncodeLicense != sLicense)
            {
                GUtility.ShowErrorMessage("激活失败，请检查激活码是否正确！");
                return;
            }

            //获取
            string strResult = string.Empty;
            // On failure, strResult carries the error text, which is both shown and written to the
            // management log.
            if (!Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APILicenseManager.GetAppLicense(m_YZJServiceCode, sAccID, out strResult, sACode))
            {
                GUtility.ShowErrorMessage("激活失败！", strResult);

                Kingdee.DRAVEZA.MobWeb.Utility.FileOperatorDAL.WriteManageLog("应用商店下载KIS云之家服务License失败：" + strResult);
                return;
            }

            // The entry is read by the service code from settings, which is the same source
            // m_YZJServiceCode was taken from.
            Kingdee.DRAVEZA.MobWeb.Entity.LicenseInfo sAuthLic = Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APILicenseManager.
                GetSingleAppLicInfo(Kingdee.DRAVEZA.MobAppSer.Properties.Settings.Default.YZJServiceCode);


            if (string.IsNullOrEmpty(sAuthLic.License))
            {
                GUtility.ShowErrorMessage("激活失败！", "未获取到KIS云之家服务License信息");
                return;
            }

            string sMsg = string.Empty;
            //4、安装认证码
            if (GUtility.DoSetKISYZJAuthInfo(sAuthLic, sACode, out strResult, out sMsg))
            {
                GUtility.ShowOKMessage("激活成功！");
                this.Close();
            }
            else {
                Kingdee.DRAVEZA.MobWeb.Utility.FileOperatorDAL.WriteManageLog("激活失败：" + strResult);
                GUtility.ShowErrorMessage("激活失败！", sMsg);
            }

        }
    }
}
