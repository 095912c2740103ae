/*
 * Runs an account upgrade on a BackgroundWorker and shows its progress and result in a bound
 * window. A LoadWindow notification supplies the account ID, number and version, and Loaded starts
 * the worker with whatever those fields hold at that moment. The worker passes itself to
 * PlatBizExtend.UpgradeAcct, so progress reports update pgValue and Tips. The result flag and
 * message are stored in fields, which the completion handler reads to log and show success or
 * failure. Completion ends by sending CLOSE_UPGRADEACT, the same notification
 * OnNotificationMessage handles by calling Closing.
 */
#region N namespace
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.APIManager.BizDAL;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
#endregion

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class UpgradeAcctModel : ViewModelBase
    {
        private BackgroundWorker bkWorker = new BackgroundWorker();

        /// <summary>
        /// Set to 1 after the first start, so later activations of the window do not start the
        /// upgrade again.
        /// </summary>
        private int iFirst = 0;

        /// <summary>
        /// Result and message of the upgrade, written during DoWork and read in RunWorkerCompleted.
        /// smsg is passed by ref so the upgrade call can fill it.
        /// </summary>
        private bool bOK = true;
        private string smsg = string.Empty;

        private int m_pgValue =0;

        private string m_Tips = string.Empty;

        private string m_FailTips = string.Empty;

        private Visibility m_pgVisible = Visibility.Visible;

        private string m_AcctID = string.Empty;
        private string m_AcctNum = string.Empty;
        private string m_Ver =string.Empty;
#region 构造函数

        public UpgradeAcctModel()
        {
            BingCommand();
            //绑定消息触发事件
            Messenger.Default.Register<NotificationMessage<object>>(this, (obj) => this.OnNotificationMessage(obj));

            this.pgValue = 0;
            this.pgVisible = Visibility.Collapsed;
 
            // Needed because the worker is passed to UpgradeAcct, which can report progress
            // through it; ReportProgress throws when WorkerReportsProgress is false.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }

        #region 属性

        public int pgValue
        {
            get
            {
                return m_pgValue;
            }
            set
            {
                if (m_pgValue != value)
                {
                    var oldValue = m_pgValue;
                    m_pgValue = value;
                    RaisePropertyChanged("pgValue", oldValue, value, true);
                }
            }
        }

        public string Tips
        {
            get
            {
                return m_Tips;
            }
            set
            {
                if (m_Tips != value)
                {
                    var oldValue = m_Tips;
                    m_Tips = value;
                    RaisePropertyChanged("Tips", oldValue, value, true);
                }
            }
        }

        public string FailTips
        {
            get
            {
                return m_FailTips;
            }
            set
            {
                if (m_FailTips != value)
                {
                    var oldValue = m_FailTips;
                    m_FailTips = value;
                    RaisePropertyChanged("FailTips", oldValue, value, true);
                }
            }
        }

        public Visibility pgVisible
        {
            get
            {
                return m_pgVisible;
            }
            set
            {
                if (m_pgVisible != value)
                {
                    var oldValue = m_pgVisible;
                    m_pgVisible = value;
                    RaisePropertyChanged("pgVisible", oldValue, value, true);
                }
            }
        }
        #endregion

        /// <summary>
        /// 消息触发事件
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadWindow":
                    // Precondition: the notification must be a GenericMessage<object> whose
                    // content is an AcctManInfo, since its fields are read directly.
                    AcctManInfo selvo = (msg as GenericMessage<object>).Content as AcctManInfo;
                    m_AcctID = selvo.AcctID;
                    m_AcctNum = selvo.AcctNumber;
                    m_Ver = selvo.AcctVer;
                    break;
                case "CLOSE_UPGRADEACT":
                    Closing();
                    break;
            }
            return null;
        }

        #endregion
        #region Command
        /// <summary>
        /// Command to invoke when Loaded.
        /// </summary>
        public RelayCommand ActivatedCommand { get; private set; }
        /// <summary>
        /// Command to invoke when Closing.
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }
        #endregion

        #region 绑定Command
        private void BingCommand()
        {
            ActivatedCommand = new RelayCommand(() => this.Loaded(), () => true);
            ClosingCommand = new RelayCommand(() => this.Closing(), () => true);

        }

        /// <summary>
        /// 窗体Loaded
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            // Example: the first activation resets progress, starts the worker and sets iFirst to
            // 1, and every later activation returns at once. If the worker is busy, iFirst stays
            // 0.
            if (iFirst == 1)
                return null;
            pgValue = 0;            
            if (bkWorker.IsBusy)
                return null;
            bkWorker.RunWorkerAsync(); 
            iFirst = 1;
            return null;
        }

        /// <summary>
        /// 关闭处理
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            // Unregisters the messenger handler before removing the model, so this instance stops
            // receiving notifications.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.UpgradeAcctModel);
            return null;
        }
        #endregion
        /// <summary>
        /// 升级账套,后台开始处理
        /// </summary>
        private void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            pgVisible = Visibility.Visible;
            DoWork(bkWorker);

        }

        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                // Uses the bkWorker field rather than the bk parameter; both refer to the same
                // worker here.
                bOK = GUtility.PlatBizExtend.UpgradeAcct(m_AcctID, m_AcctNum, m_Ver, bkWorker, ref smsg);
            }
            catch (Exception ex)
            {
                // An exception is caught here, so e.Error stays null and bOK is set to false.
                // Completion then follows the bOK branch.
                bOK = false;
                smsg = ex.Message;
                pgVisible = Visibility.Hidden;
                Tips = "升级账套失败：" + ex.Message.ToString();
            }
            
        }
        /// <summary>
        /// 升级账套，处理结束
        /// </summary>
        private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Error == null)
            {
                // On success the progress bar stays as it is and Tips shows completion. On failure
                // the bar is hidden and the message goes to FailTips rather than Tips.
                if (bOK == true)
                {
                    Tips = "升级账套完成";
                    GUtility.WriteServerMgLog("Upgrade Success:"+m_Ver);
                    GUtility.ShowOKMessage("升级账套成功"); 
                }
                else
                {
                    pgVisible = Visibility.Hidden;
                    GUtility.WriteServerMgLog("Upgrade Fail:" + m_Ver+":"+smsg);
                    FailTips = "升级账套失败：" + smsg;
                }
     
            }
            else
            {
                FailTips = e.Error.ToString();
  
            }
            // Sent after either outcome, so the window is closed after success and after failure
            // alike.
            ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
        }

        /// <summary>
        /// 升级账套，进度
        /// </summary>
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only a percentage of exactly 1 selects the account-upgrade text. Any other value
            // selects the script text; for example, 40 with state "s2" gives "正在执行升级脚本：40%s2".
            pgValue = e.ProgressPercentage;
            if (pgValue == 1)
                Tips = "正在升级账套："+ e.ProgressPercentage + "%" + e.UserState;
            else
                Tips = "正在执行升级脚本：" + e.ProgressPercentage + "%" + e.UserState;
        }
    }
}
