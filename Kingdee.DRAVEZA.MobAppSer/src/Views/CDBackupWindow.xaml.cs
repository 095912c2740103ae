/*
 * Runs a dialog that backs an account set up to the cloud disk. The constructor registers a view
 * model and subscribes this window to MVVM Light notification messages. It then sends the account
 * information with a "LoadWindow" operation. Incoming notifications and the window's own button
 * clicks both write a status code into iUpLoadStatus and then call LoadFrom. LoadFrom rebuilds the
 * captions, enabled flags and style of the controls for that code on the UI thread. The click
 * handlers decide what to do from the captions LoadFrom set, so the captions double as state.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobWeb.APIManager;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// CDBackupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CDBackupWindow : ChromeWindowEx
    {
        /// <summary>
        /// 0:备份未开始
        /// 1:备份中
        /// 2:备份完毕
        /// 3:备份暂停
        /// 4:备份取消
        /// </summary>
        private int iUpLoadStatus = 0;

        /// <summary>
        /// 账套备份
        /// </summary>
        /// <param name="acctinfo">账套信息</param>
        public CDBackupWindow(object acctinfo)
        {
            // The model is registered before InitializeComponent runs, so it is in place before
            // the XAML elements are created.
            ViewModelLocator.RegisterModel(ModelType.CDBackAcctModel);
            InitializeComponent();
            // Subscribing before SendOpMessage lets this window receive any notification the model
            // sends while it loads. The handler's return value is discarded.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            //通知模型加载
            ViewModelHelper.SendOpMessage(acctinfo, "LoadWindow"); //加载窗口

        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering after close stops a closed window from reacting to later backup
            // notifications.
            Messenger.Default.Unregister<NotificationMessage >(this);
        }

        /// <summary>
        /// 响应消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            // Each recognised notification string either sets a status and refreshes the layout,
            // or toggles buttons directly. Any other string is ignored and the method still
            // returns null.
            switch (msg.Notification)
            {
                case "CLOUDDISK_NOSTART":
                    //未进行备份  备份按钮可以点 备份取消按钮不能点 我的云盘可以点
                    this.iUpLoadStatus = 0;
                    this.LoadFrom();
                    break;
                case "CLOUDDISK_START":
                    //备份中 备份按钮不能点 备份取消按钮可以点 我的云盘不能点
                    this.iUpLoadStatus = 1;
                    LoadFrom();
                    break;
                // Success sets status 2 but closes the window instead of calling LoadFrom. Closing
                // triggers OnClosed, which drops the subscription.
                case "CLOUDDISK_SUCCESS":
                    this.iUpLoadStatus = 2;
                    this.Close();
                    break;
                case "CLOUDDISK_PAUSE":
                    this.iUpLoadStatus = 3;
                    this.LoadFrom();
                    break;
                // These two messages change only the enabled flags of imgOK and imgContinue and
                // leave iUpLoadStatus alone. The next LoadFrom call overwrites them.
                case "ACCT_WAITING":
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                        {
                            this.imgOK.IsEnabled = false;
                            this.imgContinue.IsEnabled = false;
                        }), "");
                    break;
                case "ACCT_COMMON":
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                       {
                           this.imgOK.IsEnabled = true;
                           this.imgContinue.IsEnabled = true;
                       }), "");
                    break;
                case "SHOW_MYCLOUD":
                    {
                        // The cloud-disk window is modal and owned by this one, so this call
                        // blocks until the user closes it.
                        var myCloud = new MyCloud() { Owner = this };
                        myCloud.ShowDialog();
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// 根据上传状态对界面加载
        /// </summary>
        private void LoadFrom()
        {
            // Every case applies its layout through Dispatcher.Invoke, which runs on the UI thread
            // and blocks the caller until it is done. This is what allows notifications from other
            // threads to call LoadFrom. The "" argument is passed only to satisfy Action<string>.
            // A status outside 0–5 leaves every control unchanged.
            switch (this.iUpLoadStatus)
            {
                case 0:
                    //未进行备份  备份按钮可以点 备份取消按钮不能点 我的云盘可以点
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                    {
                        // StartUploadClick and ControlUpLoadClick compare against these exact
                        // caption strings, so any change here must be matched there.
                        this.imgOK.Content = "开始备份";
                        this.lblAcctStatus.Content = "0";
                        this.imgOK.IsEnabled = true;
                        this.txtAcctName.IsEnabled = true;
                        this.imgContinue.IsEnabled = false;
                        this.CloudDiskMgr.IsEnabled = true;
                        this.btnDir.IsEnabled = true;
                        // CloudDiskMgr gets CancelButtonStyle only while the status is 1. Every
                        // other case restores ConfirmButtonStyle.
                        object tempStyle = this.FindResource("ConfirmButtonStyle");
                        if (tempStyle != null)
                            this.CloudDiskMgr.Style = (Style)tempStyle;
                    }), "");
                    break;
                case 1:
                    //备份中 备份按钮不能点 备份取消按钮可以点 我的云盘不能点
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                   {
                       this.imgOK.Content = "取消备份";
                       this.imgOK.IsEnabled = true;
                       this.lblAcctStatus.Content = "1";
                       this.imgContinue.Content = "暂停";
                       this.imgContinue.IsEnabled = true;
                       this.txtAcctName.IsEnabled = false;
                       this.btnDir.IsEnabled = false;
                       this.CloudDiskMgr.IsEnabled = false;
                       object tempStyle = this.FindResource("CancelButtonStyle");
                        if (tempStyle != null)
                            this.CloudDiskMgr.Style = (Style)tempStyle;
                   }), "");
                   break;
                case 2:
                    //备份完成 备份按钮可已点击进行重新备份 备份取消按钮不能点 我的云盘可以点
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                   {
                       this.imgOK.Content = "开始备份";
                       this.imgOK.IsEnabled = true;
                       this.imgContinue.Content = "暂停";
                       this.lblAcctStatus.Content = "2";
                       this.imgContinue.IsEnabled = false;
                       this.txtAcctName.IsEnabled = true;
                       this.CloudDiskMgr.IsEnabled = true;
                       this.btnDir.IsEnabled = true;
                       object tempStyle = this.FindResource("ConfirmButtonStyle");
                       if (tempStyle != null)
                           this.CloudDiskMgr.Style = (Style)tempStyle;
                   }), "");
                   break;
                case 3:
                    //备份暂停 备份按钮可以点击 备份取消按钮可以点击 备份暂停变成继续 继续按钮可以点击 
                    //我的云盘可以点击
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                    {
                        // In the paused layout imgOK still reads "取消备份" and imgContinue reads
                        // "继续". ControlUpLoadClick treats "继续" as a request to resume.
                        this.imgOK.Content = "取消备份";
                        this.imgOK.IsEnabled = true;
                        this.lblAcctStatus.Content = "3";
                        this.imgContinue.Content = "继续";
                        this.imgContinue.IsEnabled = true;
                        this.txtAcctName.IsEnabled = false;
                        this.CloudDiskMgr.IsEnabled = true;
                        this.btnDir.IsEnabled = false;
                        object tempStyle = this.FindResource("ConfirmButtonStyle");
                        if (tempStyle != null)
                            this.CloudDiskMgr.Style = (Style)tempStyle;
                    }), "");
                    break;
                case 4:
                    //手工取消 备份按钮可以点击 备份取消按钮不能点击 备份继续按钮不能点击
                    //备份账套名称可修改  我的云盘可以点击
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                   {
                       this.imgOK.Content = "开始备份";
                       this.imgOK.IsEnabled = true;
                       this.lblAcctStatus.Content = "4";
                       this.imgContinue.IsEnabled = false;
                       this.txtAcctName.IsEnabled = true;
                       this.CloudDiskMgr.IsEnabled = true;
                       this.btnDir.IsEnabled = true;
                       object tempStyle = this.FindResource("ConfirmButtonStyle");
                       if (tempStyle != null)
                           this.CloudDiskMgr.Style = (Style)tempStyle;
                   }), "");
                    break;
                // Status 5 is what the cancel branch of StartUploadClick sets. Its layout matches
                // case 4 except that the label shows "5".
                case 5:
                    //手工取消 备份按钮可以点击 备份取消按钮不能点击 备份继续按钮不能点击
                    //备份账套名称可修改  我的云盘可以点击
                    this.Dispatcher.Invoke(new Action<string>((string inMsg) =>
                    {
                        this.imgOK.Content = "开始备份";
                        this.imgOK.IsEnabled = true;
                        this.lblAcctStatus.Content = "5";
                        this.imgContinue.IsEnabled = false;
                        this.txtAcctName.IsEnabled = true;
                        this.CloudDiskMgr.IsEnabled = true;
                        this.btnDir.IsEnabled = true;
                        object tempStyle = this.FindResource("ConfirmButtonStyle");
                        if (tempStyle != null)
                            this.CloudDiskMgr.Style = (Style)tempStyle;
                    }), "");
                    break;
            }
        }

        private void txtAcctName_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void btnDir_Clicked(object sender, RoutedEventArgs e)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog opens at the path already typed. Cancelling it leaves txtBKDir
                // unchanged, and the using block disposes the WinForms dialog.
                folderBrowserDialog.SelectedPath = this.txtBKDir.Text;
                System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtBKDir.Text = folderBrowserDialog.SelectedPath;
                }  
            }
        }

        private void StartUploadClick(object sender, RoutedEventArgs e)
        {
            // The action comes from the caption LoadFrom gave this button: "开始备份" starts the
            // backup and "取消备份" cancels it. Starting only sets status 1 and redraws the layout.
            if (((ContentControl)sender).Content.ToString() == "开始备份")
            {
                this.iUpLoadStatus = 1;
                LoadFrom();
            }
            else if (((ContentControl)sender).Content.ToString() == "取消备份")
            {
                // Cancelling is refused when both count labels show the same text. For example,
                // "12" and "12" shows the message and changes nothing, while "12" and "7" moves to
                // status 5. If lblUpAllNum is null the check is skipped. A null lblUpNum converts
                // to "", which matches no non-empty total.
                if (this.lblUpAllNum.Content != null && this.lblUpAllNum.Content.ToString() == Convert.ToString(this.lblUpNum.Content))
                {
                    GUtility.ShowOKMessage("正在进行数据传送，无法取消");
                }
                else
                {
                    this.iUpLoadStatus = 5;
                    this.LoadFrom();
                }
            }
        }

        private void ControlUpLoadClick(object sender, RoutedEventArgs e)
        {
            // Pausing uses the same equal-count check as cancelling; for example, "5" and "5"
            // refuses, while "5" and "3" moves to status 3.
            if (((ContentControl)sender).Content.ToString() == "暂停")
            {
                if (this.lblUpAllNum.Content != null && this.lblUpAllNum.Content.ToString() == Convert.ToString(this.lblUpNum.Content))
                {
                    GUtility.ShowOKMessage("正在进行数据传送，无法暂停");
                }
                else
                {
                    this.iUpLoadStatus = 3;
                    this.LoadFrom();
                }
            }
            else if (((ContentControl)sender).Content.ToString() == "继续")
            {
                // Resuming sets status 1 again, which restores the "暂停" caption and the cancel
                // style on CloudDiskMgr.
                this.iUpLoadStatus = 1;
                this.LoadFrom();
            }
        }
    }
}
