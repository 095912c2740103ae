/*
 * Code-behind for an update-notice window. The caller sets LocalVersion, NeedUpdate, HistoryList
 * and the other write-only properties before showing it. The Loaded handler uses them to choose
 * between the new-version and up-to-date panels and fills labels from the product's update info.
 * Clicking the update button sets ConfirmUpdate and closes the window, and the Closing handler
 * captures the do-not-remind checkbox however the window is closed, so the caller reads
 * ConfirmUpdate and UnRemind afterwards.
 */
using GalaSoft.MvvmLight;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// AutoUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AutoUpdateWindow : ChromeWindowEx
    {
        /// <summary>
        /// 记录用户是否点击下载更新按钮
        /// </summary>
        bool mConfirmUpdate = false;
        /// <summary>
        /// 记录检查版本是否是用户主动运行
        /// </summary>
        bool mRunByUser = false;
        /// <summary>
        /// 本地版本
        /// </summary>
        string mLocalVersion;
        /// <summary>
        /// 是否需要跟新
        /// </summary>
        bool mNeedUpdate = false;
        /// <summary>
        /// 不在当前显示
        /// </summary>
        bool mUnRemind = false;
        /// <summary>
        /// 更新提示
        /// </summary>
        string mUpdateMessage;
        /// <summary>
        /// 版本变更记录
        /// </summary>
        string mHistoryList;

        public AutoUpdateWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 用户是否点击下载更新按钮
        /// </summary>
        public bool ConfirmUpdate
        {
            get
            {
                return mConfirmUpdate;
            }
            set
            {
                mConfirmUpdate = value;
            }
        }
        /// <summary>
        /// 是否用户主动运行
        /// </summary>
        public bool RunByUser
        {
            set
            {
                mRunByUser = value;
            }
        }
        /// <summary>
        /// 本地版本信息
        /// </summary>
        public string LocalVersion
        {
            set
            {
                mLocalVersion = value;
            }
        }
        /// <summary>
        /// 是否有新版本
        /// </summary>
        public bool NeedUpdate
        {
            set
            {
                mNeedUpdate = value;
            }
        }
        /// <summary>
        /// 下次不在当前显示
        /// </summary>
        public bool UnRemind
        {
            get
            {
                return mUnRemind;
            }
        }
        /// <summary>
        /// 消息界面显示的消息
        /// </summary>
        public string Message
        {
            get
            {
                return mUpdateMessage;
            }
            set
            {
                mUpdateMessage = value;
            }
        }
        /// <summary>
        /// 更新历史
        /// </summary>
        public string HistoryList
        {
            set
            {
                mHistoryList = value;
            }
        }

        #region 事件

        private void ChromeWindowEx_Loaded(object sender, RoutedEventArgs e)
        {
            // NeedUpdate must be set before the window loads, because setting it afterwards does
            // not change which panel shows.
            if (mNeedUpdate)
            {
                txtCurrentVer.Text = mLocalVersion;
               
                UnExistLastVer.Visibility = System.Windows.Visibility.Collapsed;
                ExistLastVer.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {

                // With no new version the do-not-remind checkbox is hidden, so UnRemind then
                // reflects only its untouched state.
                ckbUnRemind.Visibility = System.Windows.Visibility.Collapsed;
                UnExistLastVer.Visibility = System.Windows.Visibility.Visible;
                ExistLastVer.Visibility = System.Windows.Visibility.Collapsed;
            }
            txtHistory.Text = mHistoryList;
            // The dictionary indexer throws KeyNotFoundException if the product's update info
            // lacks any of the three keys read below.
            Dictionary<string, string> strDic = BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).GetUpdateInfo();
            labelDes.Text = strDic["labelDesStr"];
            lblLastVer.Text = strDic["lalLastVerStr"];
            lblHistory.Text = strDic["lblHistoryStr"];
        }
         

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag is in place when the caller inspects ConfirmUpdate
            // after the window closes. Any other way of closing leaves it unchanged.
            mConfirmUpdate = true;
            this.Close();
        }
        #endregion

        private void ChromeWindowEx_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close path, including the update button, so UnRemind is current once
            // the window is closed. IsChecked.Value throws if the checkbox state is null.
            mUnRemind = ckbUnRemind.IsChecked.Value;
        }

    }
}
