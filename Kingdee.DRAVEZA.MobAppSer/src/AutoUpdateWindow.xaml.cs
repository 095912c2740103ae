/*
 * Shows an update prompt window. The caller fills the write-only properties (version, need-update
 * flag, history text) before showing it. On Loaded, the window picks one of two panels, copies in
 * those values and fills the labels from update info fetched through BizCommonDAL. The update
 * button sets ConfirmUpdate and closes the window. Closing by any route stores the "don't remind"
 * checkbox state, which the caller reads through UnRemind afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// AutoUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AutoUpdateWindow : ChromeWindowEx
    {
        /// <summary>
        /// Stays false unless the update button is clicked or the caller sets ConfirmUpdate, so
        /// closing the window any other way means "not confirmed".
        /// </summary>
        private bool mConfirmUpdate; // 是否确定更新
        private bool mRunByUser; // 是否是用户启动
        private string mLocalVersion; // 本地程序版本
        private bool mNeedUpdate; // 是否需要更新
        private bool mUnRemind; // 是否不再提醒
        private string mUpdateMessage; // 本次更新说明
        private string mHistoryList; // 更新历史列表

        /// <summary>
        /// 构造
        /// </summary>
        public AutoUpdateWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 是否确认
        /// </summary>
        public bool ConfirmUpdate
        {
            get { return mConfirmUpdate; }
            set { mConfirmUpdate = value; }
        }
        /// <summary>
        /// 是否用户启动程序
        /// </summary>
        public bool RunByUser
        {
            set { mRunByUser = value; }
        }
        /// <summary>
        /// 设置本地版本号
        /// </summary>
        public string LocalVersion
        {
            // Read only in the Loaded handler, so this and the other setters must run before the
            // window is shown to take effect.
            set { mLocalVersion = value; }
        }
        /// <summary>
        /// 是否需要更新
        /// </summary>
        public bool NeedUpdate
        {
            set { mNeedUpdate = value; }
        }
        /// <summary>
        /// 是否不再提示
        /// </summary>
        public bool UnRemind
        {
            get { return mUnRemind; }
        }
        /// <summary>
        /// 更新公告
        /// </summary>
        public string Message
        {
            get { return mUpdateMessage; }
            set { mUpdateMessage = value; }
        }
        /// <summary>
        /// 更新历史列表
        /// </summary>
        public string HistoryList
        {
            set { mHistoryList = value; }
        }
        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param Name="sender"></param>
        /// <param Name="e"></param>
        private void ChromeWindowEx_Loaded(object sender, RoutedEventArgs e)
        {
            #region 初始化界面
            // With NeedUpdate true, the window shows the current version and the ExistLastVer
            // panel. Otherwise only UnExistLastVer is shown and txtCurrentVer is left untouched.
            if (mNeedUpdate) // 需要更新，显示更新提示界面
            {
                this.txtCurrentVer.Text = mLocalVersion;
                this.UnExistLastVer.Visibility = Visibility.Collapsed;
                this.ExistLastVer.Visibility = Visibility.Visible;
            }
            else // 不需要更新，显示无需更新提示界面
            {
                this.UnExistLastVer.Visibility = Visibility.Visible;
                this.ExistLastVer.Visibility = Visibility.Collapsed;
            }
            // The history text is filled in both branches.
            this.txtHistory.Text = mHistoryList;
            #endregion
           // The label texts come from the returned dictionary-like info, looked up by fixed keys.
           // The info is fetched again each time the window loads.
           var info =   BizCommonDAL.CreateInstance(GUtility.KISProductID).GetUpdateInfo(); 
           labelDes.Text = info["labelDesStr"];
           lblLastVer.Text = info["lalLastVerStr"];
           lblHistory.Text = info["lblHistoryStr"];


        }
        /// <summary>
        /// 确认下载
        /// </summary>
        /// <param Name="sender"></param>
        /// <param Name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            mConfirmUpdate = true;
            Close();
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param Name="sender"></param>
        /// <param Name="e"></param>
        private void ChromeWindowEx_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including the one from btnUpdate_Click, so UnRemind always
            // reflects the checkbox at the moment of closing.
            mUnRemind = ckbUnRemind.IsChecked.Value;
        }
    }
}
