/*
 * Shows an app-store page in an embedded browser, opened either as a detail view or as a submit
 * form. Keyword, Url and AppCode must be set before the window loads, because Window_Loaded sizes
 * the window from Keyword and navigates to Url. Once a page loads, its scrollbars and script error
 * prompts are suppressed. Navigations whose last path segment is loginin, operateapp or close are
 * cancelled and treated as commands to the window instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using mshtml;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// AppDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppDetailWindow : ChromeWindowEx
    {
        private string mKeyword;
        private string mUrl;
        private string mAppCode;

        public AppDetailWindow()
        {
            InitializeComponent();
        }

        public string Keyword
        {
            set { mKeyword = value; }
            get { return mKeyword; }
        }

        public string Url
        {
            set { mUrl = value; }
            get { return mUrl; }
        }

        public string AppCode
        {
            set { mAppCode = value; }
            get { return mAppCode; }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // "submit" gets the small 450 by 400 window, and every other keyword gets 820 by
                // 620.
                if (mKeyword == "submit")
                {
                    this.Width = 450;
                    this.Height = 400;
                }
                else
                {
                    this.Width = 820;
                    this.Height = 620;    
                }

                // The page URL carries forum login information derived from the product serial
                // number.
                string url = APILicenseManager.GetUrlWithForumLoginInfo(GUtility.KISProductID, mUrl, EncryptGUtility.BizProductInfo.SerialNo);
                this.appDetailWebBrower.Navigate(url);
            }
            catch (Exception ex)
            {
                GUtility.ShowOKMessage("展开详情出错：" + ex.Message);
            }
        }

        private void appDetailWebBrower_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The WPF browser exposes the page as an mshtml document, which allows its style and
            // scripts to be changed directly.
            HTMLDocument doc = (HTMLDocument)appDetailWebBrower.Document;
            //将Html的滚动条去掉
            doc.documentElement.style.overflow = "hidden";
            doc.documentElement.style.border = "none";
            //禁止脚本提示错误消息
            doc.parentWindow.execScript("window.opener= null;window.onerror = function(){return true;};", "JScript");

            //将Body的滚动条隐藏，根据关键词判断，控制展开详情还是申请内测的滚动条样式
            if (mKeyword == "detail")
                doc.body.setAttribute("scroll", "auto",1);
            else if(mKeyword=="submit")
                doc.body.setAttribute("scroll", "no",1);
        }

        private void appDetailWebBrower_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                string url = e.Uri.OriginalString;
                // Only the text after the last slash is compared, case-insensitively;
                // ".../app/LoginIn" gives "loginin".
                url = url.Substring(url.LastIndexOf("/") + 1);

                if (url.ToLower() == "loginin")
                {
                    e.Cancel = true;
                    ForumLogin login = new ForumLogin();
                    login.ShowDialog();
                    // Only a successful login reloads the page with the entered credentials; a
                    // cancelled dialog leaves the current page shown.
                    if (login.Result)
                    {
                        string reUrl = APILicenseManager.GetUrlWithForumLoginInfo(GUtility.KISProductID, mUrl, login.UserName, login.UserPwd);
                        this.appDetailWebBrower.Navigate(reUrl);
                    }
                }
                else if (url.ToLower() == "operateapp")
                {
                    e.Cancel = true;
                    // The window is hidden before the app code is sent, so the handler of
                    // OPERATEAPPSHOP_DETAILAPP runs with this window out of view.
                    this.Hide();
                    ViewModelHelper.SendOpMessage<string>(mAppCode, "OPERATEAPPSHOP_DETAILAPP");
                    this.Close();
                    
                }
                else if (url.ToLower() == "close")
                {
                    e.Cancel = true;
                    this.Close();
                }
            }
            catch {
                // Any error while handling a navigation closes the window.
                this.Close();
            }
        }
    }
}
