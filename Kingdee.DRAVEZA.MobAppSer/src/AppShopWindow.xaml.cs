using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using mshtml;
using System.Web;
using System.Runtime.InteropServices;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using System.Threading;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;

using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 应用商店主窗口
    /// </summary>
    public partial class AppShopWindow : ChromeWindowEx
    {
        private bool mLoadStore = false;
        /// <summary>
        /// The single detail or submit window. ShowDetail and ShowSubmit close any existing one
        /// before opening a new one, so at most one is open through this field.
        /// </summary>
        private AppDetailWindow mFrmDetail = null;
        /// <summary>
        /// Holds app codes waiting to be added, in click order. AppDispatcherTimer_Tick removes
        /// them from the front.
        /// </summary>
        private List<string> mAppAddList; //客户端点击应用添加按钮触发的应用添加异步列表，因为客户端控件是异步执行添加操作的，当添加多个应用时，需要先把添加的应用加入队列，等待后台处理
        private System.Windows.Threading.DispatcherTimer mDispatcherTimer; //触发自动添加应用的计时器
        /// <summary>
        /// Set and cleared by DoAddApp on its worker thread. The timer tick reads it so it never
        /// starts a second add while one is running.
        /// </summary>
        private bool mIsAddingApp = false; //是否正在添加应用

        #region 构造函数及事件处理函数

        public AppShopWindow()
        {
            this.InitializeComponent();
            // Paired with the Unregister call in OnClosed, so a closed window stops receiving
            // notifications.
            Messenger.Default.Register<NotificationMessage<string>>(this, (msg) => this.OnNotificationMessage(msg));

            mAppAddList = new List<string>();
            mDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // Ticks every 500 ms. The timer starts only when a code is queued and stops itself
            // once the queue is empty.
            mDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mDispatcherTimer.Tick += new EventHandler(AppDispatcherTimer_Tick);
            try
            {
                mEID = GUtility.EID;
                mProductID = GUtility.KISProductID;
                mProductVer = EncryptGUtility.BizProductInfo.VersionNo;
            }
            catch
            {//出错后，先默认使用V6
                // Defaults are applied only when the exception left the ID or the version still
                // empty; values read before the failure are kept.
                if (mProductID == "" || mProductVer == "")
                {
                    mProductID = "S1S003S003";
                    mProductVer = "6.0";
                }
            }
            // Loaded once here. AddGroupApps relies on this dictionary to know which group members
            // were already requested.
            InitiaGroupAppCodes(); ;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (mDispatcherTimer != null)
            {
                // Stopping the timer keeps a pending tick from starting an add thread after the
                // window is gone.
                mDispatcherTimer.Stop();
                mDispatcherTimer.IsEnabled = false;
            }
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
        }

        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            if (msg.Notification == "OPERATEAPPSHOP_DETAILAPP")
            {
                // Already added apps are opened through a message. Any other status asks the page
                // to run its addApp function for the code.
                string curAppCode =msg.Content.ToString();
                AppStatus appStatus = AppGUtility.GetStatus(curAppCode, mProductID);
                if (appStatus == AppStatus.eAdded)//已添加
                {
                    GUtility.SendOpMessage("OPEN_SINGLEAPP");
                }
                else
                {
                    ExecJsScript("addApp('" + JsStr(curAppCode) + "')");
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string initalURL = "http://images.appstore.example/appcenter/client/server/index.htm";
            // Removes the page from the WinINet cache, so each opening of the window fetches it
            // again instead of showing a cached copy.
            AppShopWindow.DeleteUrlCacheEntry(initalURL);
            appShopWebBrower.Navigate(initalURL);
        }

        /// <summary>
        /// Runs after every completed navigation, so a page reload registers the product and app
        /// state again.
        /// </summary>
        private void appShopWebBrower_LoadCompleted(object sender, NavigationEventArgs e)
        {
            //页面加载完成后，向页面登记产品信息及已添加的应用
            EnterAppStore();
        }

        private bool appShopWebBrower_oncontextmenu()
        {
            // Returning false is the HTML event convention for cancelling the browser's own
            // context menu.
            return false;
        }

        #endregion

        #region API管理APP信息

        /// <summary>
        /// 产品ID号
        /// </summary>
        private string mProductID = "";
        /// <summary>
        /// 产品版本
        /// </summary>
        private string mProductVer = "";
        private string mProductSNO = "";
        private string mSrvSoftCode = "";
        private string mEID = "";


        [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheEntry(string UrlName);


        /// <summary>
        /// 进入应用商店
        /// </summary>
        private void EnterAppStore()
        {
            try
            {
                // Sent to the page as the registry location value in regProdcutInfo.
                string registryPath = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.SYS_PATH + "AppService";
                //写上注册表位置
                if (EncryptGUtility.BizProductInfo != null)
                {
                    // Serial number and soft code are refreshed from the product info on each
                    // entry, when it is available.
                    mProductSNO = EncryptGUtility.BizProductInfo.SerialNo;
                    mSrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
                }
                string serStatu = EncryptGUtility.GetRealSerAuthStatu();
                ExecJsScript("regProdcutInfo('" + JsStr(mProductID) + "','" + JsStr(mProductVer) + "','" + JsStr(registryPath.ToString()) + "','" + JsStr(serStatu) + "');");
                //写上产品的社区编码和序列号，以便生成QQ群
                ExecJsScript("regProdcutInfo2('" + JsStr(mSrvSoftCode) + "','" + JsStr(mProductSNO) + "');");
                //执行js ,用于应用列表显示
                //step:检索出应用列表
                List<StoreAppInfor> allStoreAppInfor = APIManagerDBDAL.GetAllLocalStoreAppInfor(mProductID);
                // The local list drives the loop. The store list is only searched to find each
                // local app's store entry for the update check.
                List<LocalAppInfor> allLocalAppInfor = APIManagerDBDAL.GetLocalAppInfos(mProductID);
                string serverVersion = string.Empty, appMainPath = string.Empty;
                // For example, with local apps A and B where only B has a newer store version, the
                // page receives regAddedApp for A and B and regUpdateApp for B only.
                foreach (LocalAppInfor localApp in allLocalAppInfor)
                {
                    //step:标记那些已经被添加的应用
                    ExecJsScript("regAddedApp('" + JsStr(localApp.AppCode) + "')");

                    //step:检测应用是否需要升级，并标识出来
                    StoreAppInfor foundAppInfo = allStoreAppInfor.Find((findAppInfo) => findAppInfo.AppCode == localApp.AppCode);
                    // Apps with no store entry are still marked as added, but they are never
                    // flagged for update.
                    if (foundAppInfo != null && APIManagerDataDAL.IsAppNeedUpdate(localApp, foundAppInfo, out serverVersion, out appMainPath))
                    {
                        ExecJsScript("regUpdateApp('" + JsStr(localApp.AppCode) + "')");
                    }
                }
                //step:让页面识别状态变动
                ExecJsScript("refresh()");

            }
            catch (Exception err)
            {
                // Any failure is only logged, so the page may be left with part of the state
                // registered.
                GUtility.WriteSerLog((GUtility.DisText(118)) + err.Message);
            }
        }

        //转换为Js字符串内容
        private static string JsStr(string value)
        {
            // Escapes quotes, backslashes and control characters, so each value can sit inside the
            // single-quoted JavaScript literals built throughout this class.
            return HttpUtility.JavaScriptStringEncode(value);
        }

        //执行Js
        private void ExecJsScript(string script)
        {
            // Errors are swallowed, so script sent before the document is ready, or to a page
            // without the function, does nothing.
            try
            {
                HTMLDocument doc = (HTMLDocument)this.appShopWebBrower.Document;
                // Needs the UI thread. DoAddApp, which runs on a worker thread, reaches this
                // through Dispatcher.Invoke.
                doc.parentWindow.execScript(script, "JScript");
            }
            catch
            {
            }
        }

        //显示详情
        private void ShowDetail(string param)
        {
            // param is the text after the pseudo host, for example
            // "opt=showdetail&appcode=A1&url={...}". A braced url value may then contain '&'.
            string appCode = GetProperty(param, "appcode");
            AppStatus status = AppGUtility.GetStatus(appCode, mProductID);
            if (mFrmDetail != null)
            {
                mFrmDetail.Close();
                mFrmDetail = null;
            }
            mFrmDetail = new AppDetailWindow();
            string url = GetProperty(param, "url");
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);//url包含了参数及其它开发自定义业务使用的参数

            StringBuilder restrictParam = new StringBuilder();
            // With product ID "P", version "6.0" and a status whose numeric value is 2, the suffix
            // is "&appCode=P&appVersion=6.0&OperateURL=OperateApp&LoginURL=LoginIn&State=2".
            // Format "d" writes the enum as its number.
            restrictParam.Append("&appCode=" + mProductID);
            restrictParam.Append("&appVersion=" + mProductVer);
            restrictParam.Append("&OperateURL=OperateApp");
            restrictParam.Append("&LoginURL=LoginIn");
            restrictParam.Append("&State=" + status.ToString("d"));

            url = url + restrictParam.ToString();
            mFrmDetail.Keyword = "detail";
            mFrmDetail.AppCode = appCode;
            mFrmDetail.Url = url;
            mFrmDetail.Owner = this;
            mFrmDetail.Show();
        }

        //提交企业意见和建议
        private void ShowSubmit(string param)
        {
            if (mFrmDetail != null)
            {
                mFrmDetail.Close();
                mFrmDetail = null;
            }
            // Unlike ShowDetail, the window gets no AppCode, no Owner and no extra query
            // parameters; only the decoded url is passed.
            mFrmDetail = new AppDetailWindow();
            string url = GetProperty(param, "url");
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);//url包含了参数及其它开发自定义业务使用的参数
            mFrmDetail.Keyword = "submit";
            mFrmDetail.Url = url;
            mFrmDetail.Show();
        }

        /// <summary>
        /// 执行应用添加（添加应用，附加应用打开）
        /// </summary>
        /// <param name="appCodeObject"></param>
        private void DoAddApp(object appCodeObject)
        {
            mIsAddingApp = true;
            string curAppCode = appCodeObject.ToString();
            string errMsg = string.Empty;
            try
            {
                // Apps that stand alone skip the mobile capability check. All other apps stop here
                // with the error shown in the status bar and in a message box.
                bool isAlonApp = APILicenseManager.IsAloneApp(curAppCode);
                if (!isAlonApp && !AppGUtility.MobileAppCanDo(out errMsg))
                {
                    GUtility.SendOpMessage<string>(errMsg, "UPDATESSH_STATUSBARTEXT");
                    GUtility.ShowErrorMessage(errMsg);
                    return;
                }

                // The shared IniParam is filled in for this app before the add or reset call,
                // which receives it as its input.
                GUtility.IniParam.SerEID = mEID;
                GUtility.IniParam.SerEName = GUtility.OrgName;
                GUtility.IniParam.AppCode = curAppCode;

                string appName = "";
                DealResult rlt;
                // An app that already exists locally is reset rather than added again. The out
                // parameter supplies its stored name.
                if (APIManagerEnter.IsAppExistLocal(mProductID, curAppCode, out appName))
                {
                    GUtility.IniParam.AppName = appName;
                    rlt = APIManagerEnter.ResetSingleApp(GUtility.IniParam, out errMsg);
                }
                else
                {
                    GUtility.IniParam.AppName = appName;
                    rlt = APIManagerEnter.AddSingleApp(GUtility.IniParam, out errMsg);
                }

                // Only these three results count as success. Any other result goes to the else
                // branch, which shows errMsg and reports status eUnknow to the page.
                if (rlt == DealResult.Added || rlt == DealResult.Reset || rlt == DealResult.Appended)
                {
                    bool isAppLicOk = AppGUtility.IsAppLicOk(curAppCode, out errMsg);   //根据序列号判断是否可以打开应用

                    // Falls back to the name stored in the database when neither call produced
                    // one, so the messages below have a name to show.
                    appName = string.IsNullOrEmpty(appName) ? APIManagerDBDAL.GetSingleLocalAppName(curAppCode, mProductID) : appName;
                    if (!isAppLicOk)
                    {
                        //提示无授权
                        GUtility.ShowOKMessage(string.Format(GUtility.DisText(119), appName));

                        //停用应用
                        APIManagerEnter.StopSingleApp(mEID, mProductID, curAppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errMsg);
                    }
                    else
                    {
                        //xxx应用添加成功
                        if (rlt == DealResult.Added)
                        {
                            GUtility.ShowOKMessage(string.Format(GUtility.DisText(120), appName));
                        }
                        else if (rlt == DealResult.Appended)
                        {
                            GUtility.ShowOKMessage(string.Format(GUtility.DisText(121), appName)); //xxx应用附加成功
                        }
                        // The script call is sent to the UI thread because this method runs on a
                        // worker thread. A Reset result gets no message box but still sends this
                        // feedback.
                        this.Dispatcher.Invoke(new addAppDelegage(ExecJsScript), "feedbackAddAppResult('" + JsStr(curAppCode) + "'," + AppStatus.eAddNotBuy.ToString("d") + ");");
                        GUtility.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");
                    }
                }
                else
                {
                    GUtility.ShowOKMessage((errMsg));
                    this.Dispatcher.Invoke(new addAppDelegage(ExecJsScript), "feedbackAddAppResult('" + JsStr(curAppCode) + "'," + AppStatus.eUnknow.ToString("d") + ");");
                }
            }
            catch (Exception err)
            {
                GUtility.WriteSerLog(string.Format(GUtility.DisText(123), curAppCode) + err.Message);
                GUtility.ShowErrorMessage(string.Format(GUtility.DisText(123), curAppCode) + err.Message);
            }
            finally
            {
                // Cleared in finally, so the next timer tick can start the following queued app
                // even after an exception.
                mIsAddingApp = false;
            }
        }
        private delegate void addAppDelegage(string script);

        private void appShopWebBrower_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            //菜单区域点击触发的事件
            string url = e.Uri.OriginalString;
            // Navigations outside the pseudo host return early and load normally. Only pseudo host
            // URLs reach the finally block that cancels them.
            if (url.Length == 0) return;
            if (url.IndexOf("http://kisapstore/", StringComparison.OrdinalIgnoreCase) == -1) return;
            try
            {
                string param = url.Substring(18);
                string opt = GetProperty(param, "opt");
                switch (opt)
                {
                    case "addapp":
                        {
                            string appCode = GetProperty(param, "appcode");

                            //step:占位操作，以便用户重复点击时，阻止无效操作
                            mAppAddList.Add(appCode);
                            // 组装同组的APP一起添加
                            AddGroupApps(appCode);
                            // Starting a timer that is already running has no extra effect, so one
                            // timer serves every queued click.
                            mDispatcherTimer.Start();
                        }
                        break;
                    case "showdetail":
                        ShowDetail(param);// appcode,url
                        break;
                    case "submit":
                        ShowSubmit(param);// url
                        break;
                }
            }
            catch (Exception err)
            {
                GUtility.ShowOKMessage(GUtility.DisText(124) + err.Message);
            }
            finally
            {
                // Always cancelled, so the browser never tries to load the pseudo host, even when
                // parsing fails.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 按组添加所有APP
        /// </summary>
        /// <param name="appCode">组中的一个APPCode</param>
        private void AddGroupApps(string appCode)
        {
            Dictionary<string, string> allAppCodes = null;
            try
            {
                // A lookup failure is logged and leaves the dictionary null, so nothing is added
                // for the group.
                allAppCodes = PubDBDAL.GetAppCodesByGroup(appCode);

            }
            catch (Exception e)
            {
                GUtility.WriteSerLog(GUtility.DisText(125) + e.ToString());
            }
            if (allAppCodes != null && allAppCodes.Count > 0)
            {
                foreach (var item in allAppCodes)
                {
                    // Only codes whose entry in allGroupCodes is still empty are requested. Codes
                    // missing from that dictionary are skipped.
                    if (allGroupCodes.ContainsKey(item.Key) && allGroupCodes[item.Key] != null && allGroupCodes[item.Key] == "")
                    {
                        // Any non-empty value marks the code as requested, so later clicks on any
                        // group member do not request it again.
                        allGroupCodes[item.Key] = "123";
                        ExecJsScript("addApp('" + JsStr(item.Key.ToString()) + "')");
                    }
                }
            }
        }

        /// <summary>
        /// 获取所有应用的组应用编码
        /// </summary>
        private Dictionary<string, string> allGroupCodes = new Dictionary<string, string>();
        private void InitiaGroupAppCodes()
        {
            try
            {
                // On failure the field keeps its empty dictionary, and AddGroupApps then requests
                // nothing.
                allGroupCodes = PubDBDAL.GetAllAppCodesByGroup();
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog(GUtility.DisText(56) + e.ToString());
            }
        }

        private void appShopWebBrower_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mFrmDetail != null)
            {
                mFrmDetail.Close();
                mFrmDetail = null;
            }
        }

        /// <summary>
        /// 触发自动添加APP的计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppDispatcherTimer_Tick(object sender, EventArgs e)
        {

            // Returning without removing anything leaves the queue intact. The next tick, 500 ms
            // later, tries again.
            if (mIsAddingApp)//当前正在添加应用，则跳过
            {
                return;
            }
            //应用添加列表为空时，则终止计时器的监控
            if (mAppAddList == null || mAppAddList.Count == 0)
            {
                mDispatcherTimer.Stop();
                return;
            }
            try
            {
                // Codes leave in click order. Each tick starts at most one worker thread.
                string appCode = mAppAddList[0];
                mAppAddList.RemoveAt(0);

                System.Threading.ParameterizedThreadStart ts = new ParameterizedThreadStart(DoAddApp);
                Thread thread = new Thread(ts);
                thread.Start(appCode);

            }
            catch
            {
            }
        }
        
        private void ChromeWindowEx_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mDispatcherTimer != null)
            {
                mDispatcherTimer.Stop();
            }
        }

        #endregion

        #region 公共私有函数

        /// <summary>
        /// 获取属性
        /// </summary>
        /// <param name="mainString"></param>
        /// <param name="subName"></param>
        /// <returns></returns>
        private string GetProperty(string mainString, string subName)
        {
            try
            {
                // For "opt=addapp&appcode=A1" and subName "appcode", the match is at 11 and b
                // becomes 11+7+1=19. No '&' follows, so e is 20 and the result is "A1".
                if (mainString == "") return "";
                //第几位
                int b = mainString.IndexOf(subName + "=", StringComparison.OrdinalIgnoreCase);
                int e = 0;
                if (b == -1) return "";
                b = b + subName.Length + 1;
                //去除可能的空格
                for (; mainString.Substring(b, 1) == " "; b++)
                {
                }
                //是否存在属性带有：{}的
                if (mainString.Substring(b, 1) == "{")
                {
                    b++;
                    e = mainString.IndexOf("}", b);
                }
                else
                {
                    e = mainString.IndexOf("&", b);
                }
                // With no terminator, the value runs to the end of the string. Otherwise e steps
                // back so the terminator is excluded.
                if (e == -1)
                {
                    e = mainString.Length - 1;
                }
                else
                {
                    e--;
                }
                return mainString.Substring(b, e - b + 1);
            }
            catch
            {
                // Any out-of-range index, such as a name placed at the very end with no value,
                // yields an empty string instead of an exception.
                return "";
            }
        }

        #endregion
    }
}
