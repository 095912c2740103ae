using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using mshtml;
using System.Threading;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Text;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using System.ServiceProcess;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.Properties;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// AppShopWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppShopWindow : ChromeWindowEx
    {
        /// <summary>
        /// 应用商店访问地址
        /// </summary>
        const string STR_APPSTORE_URL = "http://images.appstore.example/cmcloud/images/appcenter/client/kiszyb_server/index.htm";
        /// <summary>
        /// The single detail or submit window; ShowDetail, ShowSubmit and the browser's Unloaded
        /// handler close any existing one before replacing or dropping it.
        /// </summary>
        private AppDetailWindow mFrmDetail;
        private bool mLoadStore = false;
        /// <summary>
        /// Product ID and version sent to the page and used for status lookups; the constructor
        /// fills them from GUtility, with a fallback pair.
        /// </summary>
        private string mProductID = "";
        private string mProductVer = "";
        private DispatcherTimer mDispatcherTimer = null;
        /// <summary>
        /// Serial number and soft code are filled only by EnterAppStore from BizProductInfo; an
        /// empty soft code makes the Navigating handler reject add requests.
        /// </summary>
        private string mProductSNO = "";
        private string mSrvSoftCode = "";
        private string mEID = "";
        /// <summary>
        /// True while DoAddApp runs on its worker thread; the timer tick returns early while it is
        /// set, so queued apps start one after another.
        /// </summary>
        private bool mIsAddingApp = false;
        /// <summary>
        /// FIFO queue of app codes from "addapp" requests; the timer removes index 0 on each tick
        /// that starts a thread.
        /// </summary>
        private List<string> mAppAddList;

        /// <summary>
        /// Signature matching ExecJsScript, used with Dispatcher.Invoke so the worker thread in
        /// DoAddApp can run scripts on the UI thread that owns the browser.
        /// </summary>
        private delegate void addAppDelegage(string script);

        #region Windows API Functions
        /// <summary>
        /// WinINet call that removes a URL from the WinINet cache; Window_Loaded calls it before
        /// navigating so the store page is fetched again.
        /// </summary>
        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeleteUrlCacheEntryA(string UrlName);
        #endregion

        public AppShopWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.AppShopViewModel);

            this.InitializeComponent();
            // Receives detail requests sent through the MVVM Light messenger; OnClosed removes
            // this registration.
            Messenger.Default.Register<NotificationMessage<string>>(
                this, (msg) => OnNotificationMessage(msg));
            mAppAddList = new List<string>();
            mDispatcherTimer = new DispatcherTimer();
            // 500 ms between queue checks; the timer is started when an add request arrives and
            // stops itself once the queue is empty.
            mDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mDispatcherTimer.Tick += new EventHandler(AppDispatcherTimer_Tick);
            try
            {
                mEID = GUtility.EID;
                mProductID = GUtility.KISProductID;
                mProductVer = GUtility.BizProductInfo.VersionNo;
            }
            catch { 
                // The fallback pair is used only when reading GUtility throws and one of the two
                // values is still empty; if nothing throws, the values read are kept even when
                // empty.
                if (mProductID == "" || mProductVer == "")
                {
                    mProductID = "S1S003S003"; //服务心产品的ID
                    mProductVer = "6.0";
                } 
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering after close stops the messenger from calling OnNotificationMessage on
            // a closed window.
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
        }

        object OnNotificationMessage(NotificationMessage<string> msg)
        {
            // For a detail request, an app whose status is already eAdded opens the single app
            // view; any other status asks the page to add it through its addApp function.
            if (msg.Notification == "OPERATEAPPSHOP_DETAILAPP")
            {
                string strAppCode = msg.Content.ToString();
                AppStatus eStatus = GUtility.GetStatus(strAppCode, mProductID);
                if (eStatus == AppStatus.eAdded)
                    ViewModelHelper.SendOpMessage("OPEN_SINGLEAPP");
                else
                    this.ExecJsScript("addApp('" + HttpUtility.JavaScriptStringEncode(strAppCode) + "')");
            }
            return null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string strAppStoreUrl = STR_APPSTORE_URL;
            // Clears the cached copy of the store page so the browser does not show an older
            // version.
            DeleteUrlCacheEntryA(strAppStoreUrl);
            this.appShopWebBrower.Navigate(strAppStoreUrl);
            BehaviorLog log = new BehaviorLog();
            log.SendMgLog(this.mProductID, GUtility.Version, "C011C001", "LoadAppStore");
        }

        private bool appShopWebBrower_oncontextmenu()
        {
            //屏蔽右键菜单
            return false;
        }

        private void EnterAppStore()
        {
            try
            {
                // Backslashes are doubled because the path is placed inside a single-quoted
                // JavaScript literal; for example C:\Web\AppService becomes C:\\Web\\AppService in
                // the script, which JavaScript reads back as single backslashes.
                string strServerUrl = WebAPICommon.SYS_PATH + "AppService";
                strServerUrl = strServerUrl.Replace("\\", "\\\\");
                if (GUtility.BizProductInfo != null)
                {
                    mProductSNO = GUtility.BizProductInfo.SerialNo;
                    mSrvSoftCode = GUtility.BizProductInfo.SoftCode;
                }
                string strSerAuthStatu = GUtility.GetRealSerAuthStatu();
                // Product details must reach the page before the app lists, and refresh() runs
                // last so the page redraws with all registered data.
                ExecJsScript("regProdcutInfo('" + mProductID + "','" + mProductVer + "','" +
                    strServerUrl.ToString() + "','" + strSerAuthStatu + "');"); //注册相应信息
                ExecJsScript("regProdcutInfo2('" + mSrvSoftCode + "','" + mProductSNO + "');");
                List<StoreAppInfor> lstInstalledAppInfor = APIManagerDBDAL
                    .GetAllLocalStoreAppInfor(mProductID);
                List<LocalAppInfor> lstLocalAppInfor = APIManagerDBDAL.GetLocalAppInfos(this.mProductID);
                bool bUpdate = false;
                // Each locally set-up app is reported as added; it is also reported as updatable
                // when the store library holds a newer date for the same app code.
                foreach (LocalAppInfor localApp in lstLocalAppInfor)
                {
                    ExecJsScript("regAddedApp('" + HttpUtility.JavaScriptStringEncode(localApp.AppCode) + "')");
                    StoreAppInfor findAppInfo = lstInstalledAppInfor.Find(x =>
                        x.AppCode == localApp.AppCode);
                    if (findAppInfo != null)
                    {
                        // Reset on every app so a result from the previous app does not carry
                        // over.
                        bUpdate = false;
                        //当已安装应用库时间大于本地服务时间时，说明有应该可以升级
                        DateTime dtInstall;
                        DateTime dtLocal;
                        // Both dates must parse; if either fails, bUpdate stays false and no
                        // update is reported. A library date later than the local setup date marks
                        // the app for update; an equal date does not.
                        if (DateTime.TryParse(findAppInfo.Date, out dtInstall)
                            && DateTime.TryParse(localApp.SetupDate, out dtLocal))
                        {
                            if (dtInstall > dtLocal)
                                bUpdate = true;
                        }

                        if (bUpdate)
                            ExecJsScript("regUpdateApp('" + HttpUtility.JavaScriptStringEncode(localApp.AppCode) + "')");
                    }
                }
                ExecJsScript("refresh()");
            }
            catch (Exception ex)
            {
                // Any failure here is only written to the manage log, so the page may be left with
                // part of the data registered.
                FileOperatorDAL.WriteManageLog("进入应用商店出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 执行Js脚本
        /// </summary>
        /// <param name="script"></param>
        private void ExecJsScript(string script)
        {
            try
            {
                // The WPF browser's Document is the mshtml document; scripts run through its
                // window's execScript as JScript. Every exception, such as a document that has not
                // loaded yet, is ignored, so callers get no sign that a script did not run.
                HTMLDocument document = (HTMLDocument)appShopWebBrower.Document;
                document.parentWindow.execScript(script, "JScript");
            }
            catch { }
        }

        public void UpdateAppStatus(string appCode, AppStatus status)
        {
            // The page receives the numeric value of AppStatus; ToString("d") writes it as a plain
            // decimal integer.
            ExecJsScript("feedbackAddAppResult('" + HttpUtility.JavaScriptStringEncode(appCode) + "'," +
                    ((int)status).ToString("d") + ")");
        }

        private void ShowDetail(string param)
        {
            string appCode = GUtility.GetProperty(param, "appcode");
            // The status is read before the window is built so the detail page gets it in its
            // State query parameter.
            AppStatus appState = GUtility.GetStatus(appCode, mProductID);

            if (this.mFrmDetail != null)
            {
                this.mFrmDetail.Close();
                this.mFrmDetail = null;
            }

            this.mFrmDetail = new AppDetailWindow();
            string url = GUtility.GetProperty(param, "url");
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);
            // The parameters start with "&", so the decoded url from the page must already hold a
            // query string; otherwise the first parameter lacks a "?".
            StringBuilder sbUrlParam = new StringBuilder();
            sbUrlParam.Append("&appCode=" + mProductID);
            sbUrlParam.Append("&appVersion=" + mProductVer);
            sbUrlParam.Append("&OperateURL=OperateApp");
            sbUrlParam.Append("&LoginURL=LoginIn");
            sbUrlParam.Append("&State=" + ((int)appState).ToString("d"));
            url = url + sbUrlParam.ToString();
            this.mFrmDetail.Keyword = "detail";
            this.mFrmDetail.AppCode = appCode;
            this.mFrmDetail.Url = url;
            // Only the detail window gets this window as Owner; the submit window in ShowSubmit is
            // shown without one.
            this.mFrmDetail.Owner = this;
            this.mFrmDetail.Show();
        }

        private void ShowSubmit(string param)
        {
            if (mFrmDetail != null)
            {
                mFrmDetail.Close();
                mFrmDetail = null;
            }

            mFrmDetail = new AppDetailWindow();
            string url = GUtility.GetProperty(param, "url");
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);
            mFrmDetail.Keyword = "submit";
            mFrmDetail.Url = url;
            mFrmDetail.Show();
        }

        /// <summary>
        /// Runs on a worker thread started by the timer tick with an app code as its argument. It
        /// installs a new app or resets an existing one, then checks the licence, shows the result
        /// and reports it to the page; the finally block clears mIsAddingApp on every path,
        /// including the early return.
        /// </summary>
        private void DoAddApp(object appCodeObject)
        {
            this.mIsAddingApp = true;
            string appCode = appCodeObject.ToString();
            string reason = string.Empty;
            try
            {
                string appName = string.Empty;
                // Only apps that are not standalone count against the service limit; when the
                // limit blocks them, the reason goes to the status bar and a message box, and the
                // page gets no feedback.
                if (!APILicenseManager.IsAloneApp(appCode)) //不属于单独的应用，需要控制服务数量
                {
                    if (!GUtility.MobileAppCanDo(out reason))
                    {
                        ViewModelHelper.SendOpMessage<string>(reason, "UPDATESSH_STATUSBARTEXT");
                        GUtility.ShowOKMessage(reason);
                        return;
                    }
                }
                // The shared IniParam is filled with the enterprise, organisation and app before
                // the install or reset call, which reads it.
                GUtility.IniParam.SerEID = this.mEID;
                GUtility.IniParam.SerEName = GUtility.OrgName;
                GUtility.IniParam.AppCode = appCode;

                DealResult rltAddApp;
                // An app already present locally is reset and keeps its local name; otherwise it
                // is added, and appName is whatever IsAppExistLocal returned.
                if (APIManagerEnter.IsAppExistLocal(mProductID, appCode, out appName))
                {
                    GUtility.IniParam.AppName = appName;
                    rltAddApp = APIManagerEnter.ResetSingleApp(GUtility.IniParam, out reason);
                }
                else
                {
                    GUtility.IniParam.AppName = appName;
                    rltAddApp = APIManagerEnter.AddSingleApp(GUtility.IniParam, out reason);
                }
                if (rltAddApp == DealResult.InstallSucceed 
                    || rltAddApp == DealResult.SelfSucceed 
                    || rltAddApp == DealResult.ChangeSucceed)
                {
                    // bBuy stays true for free products or when the licence check throws; only
                    // CheckAppLicense returning false leads to the expired-trial path.
                    bool bBuy = true;
                    //若应用存在免费试用期限，则校验此限制，否则不用验证
                    try
                    {
                        if(!APILicenseManager.IsProductFree(GUtility.KISProductID, appCode, out reason))
                            bBuy = AppActiveWindow.CheckAppLicense(appCode, out reason, false);
                    }
                    catch { }
                    // The message shows the app's caption when the local record exists, and
                    // otherwise the app code.
                    string sZhName = appCode;
                    LocalAppInfor appInfo = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, this.mProductID);
                    if (appInfo != null)
                        sZhName = appInfo.AppCaption;
                    // An expired trial stops the service just installed; this branch sends no
                    // result to the page.
                    if (!bBuy)
                    {
                        GUtility.ShowOKMessage("服务【" + sZhName + "】已过试用期，请购买使用。");
                        //如果该应用是过试用期的，则下载后停止该服务。
                        //因此应请在发布应用商店库更新信息时标识该应用
                        APIManagerEnter.StopSingleApp(mEID, this.mProductID,
                            appCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out reason);
                    }
                    else
                    {   
                        // SelfSucceed shows no message; all three success results still report to
                        // the page and refresh the main app list.
                        if(rltAddApp == DealResult.InstallSucceed)
                            GUtility.ShowOKMessage("服务【" + sZhName + "】添加成功，请手动启动服务。");
                        else if (rltAddApp == DealResult.ChangeSucceed)
                            GUtility.ShowOKMessage("服务【" + sZhName + "】添加成功，请重新启动本程序体验新的服务。");

                        this.Dispatcher.Invoke(new addAppDelegage(this.ExecJsScript), new object[]{"feedbackAddAppResult('" + HttpUtility.JavaScriptStringEncode(appCode) + "'," +
                            ((int)AppStatus.eAddNotBuy).ToString("d") + ");"});
                        ViewModelHelper.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");
                    }

                    BehaviorLog log = new BehaviorLog();
                    log.SendMgLog(this.mProductID, Kingdee.DRAVEZA.MobAppSer.BizLibrary.GUtility.Version,
                        "C011C002", appCode);
                }
                else
                {
                    // Every other install result shows the reason and reports eUnknow, so the page
                    // can reset that app's state.
                    GUtility.ShowOKMessage(reason);
                    this.Dispatcher.Invoke(new addAppDelegage(this.ExecJsScript), new object[]{"feedbackAddAppResult('" + HttpUtility.JavaScriptStringEncode(appCode) + "'," +
                        ((int)AppStatus.eUnknow).ToString("d") + ");"});
                }

            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("添加服务【" + appCode + "】时发生错误：" + ex.Message);
                GUtility.ShowErrorMessage(("添加服务【" + appCode + "】时发生错误：" + ex.Message));
            }
            finally
            {
                this.mIsAddingApp = false;
            }
        }

        private void appShopWebBrower_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            string url = e.Uri.OriginalString;
            if (url == null || url.Length == 0) return;
            if (url.IndexOf("http://kisapstore/", StringComparison.OrdinalIgnoreCase) == -1) return;

            try
            {
                string param = url.Substring(18);
                string opt = GUtility.GetProperty(param, "opt");
                switch (opt)
                {
                    case "addapp":
                        string appCode = GUtility.GetProperty(param, "appcode");
                        // Adding needs a product version and the soft code set by EnterAppStore;
                        // without them the page gets eUnknow straight away and nothing is queued.
                        if (mProductVer == "" || mSrvSoftCode == "")
                        {
                            GUtility.ShowOKMessage("服务下载失败，请先正确安装产品并启动系统管理。");
                            ExecJsScript("feedbackAddAppResult('" + HttpUtility.JavaScriptStringEncode(appCode) + "'," +
                                ((int)AppStatus.eUnknow).ToString("d") + ");");
                            return;
                        }
                        mAppAddList.Add(appCode);
                        mDispatcherTimer.Start();
                        break;
                    case "showdetail":
                        ShowDetail(param);
                        break;
                    case "submit":
                        ShowSubmit(param);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                GUtility.ShowOKMessage("应用商店导航出错：" + ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return, so store command addresses never
                // load in the browser.
                e.Cancel = true;
            }
        }

        private void appShopWebBrower_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closing the detail window here stops it from outliving the browser it came from.
            if (this.mFrmDetail != null)
            {
                this.mFrmDetail.Close();
                this.mFrmDetail = null;
            }
        }

        private void ChromeWindowEx_Activated(object sender, EventArgs e)
        {
        }

        private void AppDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // A tick that comes while an add is running does nothing, and the queue keeps its
            // items for later ticks.
            if (this.mIsAddingApp) return;
            if (mAppAddList == null || mAppAddList.Count == 0) mDispatcherTimer.Stop();
            else
            {
                try
                {
                    string appCode = mAppAddList[0];
                    // The code is removed before the thread starts, so a thread that fails to
                    // start drops that app without retrying it.
                    mAppAddList.RemoveAt(0);
                    ParameterizedThreadStart threadMethod = new ParameterizedThreadStart(this.DoAddApp);
                    Thread thd = new Thread(threadMethod);
                    thd.Start(appCode);
                }
                catch
                {
                }
            }
                
        }

        private void ChromeWindowEx_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer stops it from starting add threads after the window has unloaded.
            if (this.mDispatcherTimer != null) mDispatcherTimer.Stop();
        }
    }
}
