/*
 * Lets the user enter an activation code for one application and provides two static helpers,
 * CheckAppLicense and ShowActiveWindow. The product fields are static, so every instance and every
 * static call shares them. The constructor and both helpers reload them from GUtility and
 * EncryptGUtility before use, so the values from the most recent call are the ones in effect.
 * ShowActiveWindow works out the current usufruct type, shows the window modally and, if
 * btnActive_Click reports a successful activation through IsUsufructTypeChange, reads the local
 * type again and returns the new one.
 */
using System;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    /// <summary>
    /// AppActiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppActiveWindow : ChromeWindowEx {
        #region "字段..."

        /// <summary>
        /// Static fields: a second window or a concurrent static call overwrites the values the
        /// first one loaded.
        /// </summary>
        private static string mProductID;
        private static string mProductVersion;
        private static string mProductSerialNo;
        private static string mSrvSoftCode;
        private static string mAppCode;
        private int m_LeaveDays = 0;
        #endregion

        #region "构造函数..."
        /// <summary>构造函数</summary>
        public AppActiveWindow(string appCode) {
            // Only the empty string is rejected here; a null appCode passes this check.
            if (appCode == "")
                throw new System.Exception("应用编码不能为空！");
            InitializeComponent();
            mAppCode = appCode;
            mProductID = GUtility.KISProductID;
            mProductVersion = EncryptGUtility.BizProductInfo.VersionNo;
            mProductSerialNo = EncryptGUtility.BizProductInfo.SerialNo;
            mSrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
        }
        #endregion

        #region 界面事件
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            base.Close();
        }

        #region 属性

        /// <summary>
        /// 授权类型是否改变。
        /// </summary>
        public bool IsUsufructTypeChange {
            get {
                return mIsUsufructTypeChange;
            }
        }

        /// <summary>
        /// 当前授权类型。
        /// </summary>
        public UsufructType CurUsufructType {
            // Write-only; btnActive_Click reads the stored value to decide whether to ask before
            // replacing an existing code.
            set {
                mCurUsufructType = value;
            }
        }

        /// <summary>
        /// 剩余天数。
        /// </summary>
        public int LeaveDays {
            get {
                return m_LeaveDays;
            }
            set {
                m_LeaveDays = value;
            }
        }
        #endregion
        private bool mIsUsufructTypeChange;
        private UsufructType mCurUsufructType;
        /// <summary>
        /// 激活按扭事件
        /// </summary>
        private void btnActive_Click(object sender, RoutedEventArgs e) {
            // Leading and trailing spaces are trimmed, so a code typed with stray spaces still
            // matches and whitespace-only input counts as empty.
            string activeCode = tbActiveCode.Text.Trim();
            if (activeCode == "") {
                GUtility.ShowOKMessage("请输入激活码。");
                return;
            }

            // A trial server authorization stops activation before any license lookup happens.
            if (EncryptGUtility.SerAuth == ServAuthType.eTrial) {
                GUtility.ShowOKMessage("对不起，试用版的产品无法激活服务，请支持正版产品！");
                return;
            }

            // When the app already has utProbational status, anything other than Yes in the
            // confirmation leaves the current license unchanged.
            if (mCurUsufructType == UsufructType.utProbational) {
                if (GUtility.ShowQuestionMessage("该应用已激活，是否要更换激活码？", false) != MessageBoxResult.Yes) {
                    return;
                }
            }

            string license = "";
            // If the lookup by activation code returns null or empty, the typed code itself is
            // treated as the license string.
            license = APILicenseManager.GetLicenseByAcitveCode(mProductSerialNo, mAppCode, activeCode);
            if (string.IsNullOrEmpty(license)) {
                license = activeCode;
            }
            if (license != "") {
                // A license is accepted only if it equals the value EncodeAppLicense computes for
                // this serial number and app code; then the stored license record is updated and
                // saved.
                string s = APILicenseManager.EncodeAppLicense(mProductSerialNo, "", mAppCode);
                if (s == license) {
                    Kingdee.DRAVEZA.MobWeb.Entity.LicenseInfo license2 = APILicenseManager.GetSingleAppLicInfo(mAppCode);
                    license2.License = license;
                    APILicenseManager.UpdateLicenseInfo(license2);
                    // Tells ShowActiveWindow, after ShowDialog returns, to read the usufruct type
                    // again because it has changed.
                    mIsUsufructTypeChange = true;
                    GUtility.ShowOKMessage("激活成功！");
                    base.Close();
                    return;
                }
            }
            // Shown for any license that does not match the encoded value.
            GUtility.ShowOKMessage("激活失败，请检查激活码是否正确！");
        }
        #endregion

        #region 静态方法
        /// <summary>
        /// 检查应用授权类型。
        /// </summary>
        /// <param name="appCode">应用编码。</param>
        /// <param name="msg">返回的信息。</param>
        /// <param name="showBuyWindow">是否显示订购窗体。</param>
        /// <returns>检查是否通过。</returns>
        public static bool CheckAppLicense(string appCode, out string msg, bool showBuyWindow = true) {
            // msg is cleared first so an out value is always assigned, including on the exception
            // path.
            msg = "";
            mProductID = GUtility.KISProductID;
            mProductVersion = EncryptGUtility.BizProductInfo.VersionNo;
            mProductSerialNo = EncryptGUtility.BizProductInfo.SerialNo;
            mSrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
            mAppCode = appCode;
            try {
                UsufructType curUsufructType;
                int tmpLeaveDays = 0;
                // The server date, not the local clock, is what the license is checked against.
                DateTime today = GUtility.GetServerDate();
                APILicenseManager.CheckAppLicense(mProductVersion, mProductSerialNo, mSrvSoftCode,
                    appCode, today, out curUsufructType, out tmpLeaveDays, out msg);

                // msg is replaced by a name that GetUsufructTypeName builds from the type and the
                // message returned by the check.
                msg = APILicenseManager.GetUsufructTypeName(curUsufructType, msg);

                // The pass/fail result depends only on the usufruct type; msg is informational.
                return APILicenseManager.IsUsufructTypeCanUse(curUsufructType);
            } catch (Exception ex) {
                // Any failure during the check is reported as "not usable", with the exception
                // text in msg.
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 显示应用激活窗问。
        /// </summary>
        /// <param name="appCode">应用编码。</param>
        /// <param name="today">当前时间。</param>
        /// <param name="usufructType">授权类型。</param>
        /// <returns>授权类型可能会改变。</returns>
        public static UsufructType ShowActiveWindow(string appCode, DateTime today,
            UsufructType usufructType = UsufructType.utUnknow) {
            mProductID = GUtility.KISProductID;
            mProductVersion = EncryptGUtility.BizProductInfo.VersionNo;
            mProductSerialNo = EncryptGUtility.BizProductInfo.SerialNo;
            mSrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
            int leaveDays = 0;
            string errMessage = "";

            // The local type is queried only when the caller passes utUnknow; otherwise leaveDays
            // stays 0 when it is handed to the window.
            if (usufructType == UsufructType.utUnknow) {
                APILicenseManager.GetLocalUsufructType(mProductSerialNo, mSrvSoftCode, appCode, out leaveDays, out usufructType, today, out errMessage);
            }

            AppActiveWindow window = new AppActiveWindow(appCode);
            window.CurUsufructType = usufructType;

            // Setting Owner keeps the modal dialog tied to the main window; with no main window it
            // opens unowned.
            if (Application.Current.MainWindow != null) {
                window.Owner = Application.Current.MainWindow;
            }
            window.LeaveDays = leaveDays;
            window.ShowDialog();
            if (window.IsUsufructTypeChange) {
                // Reads the type again only after a successful activation, so the caller receives
                // the new type instead of the one passed in.
                APILicenseManager.GetLocalUsufructType(mProductSerialNo, mSrvSoftCode, appCode, out leaveDays, out usufructType, today, out errMessage);
            }
            window.Close();
            window = null;

            return usufructType;
        }

        #endregion
    }
}
