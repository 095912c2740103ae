/*
 * Receives a list of cloud file entries over the default messenger and, when the download command
 * runs, downloads each one into a chosen local folder on a background worker, in 1 MiB byte
 * ranges. The constructor creates the commands, registers the messenger handlers and wires the
 * worker's events. OnNotificationMessage fills cFileInfo. DownLoadFile starts the worker, whose
 * DoWork checks the path and calls DownLoadFromCloud once per entry. Progress flows back through
 * ReportProgress into pgValue. The bound properties STips, pgVisible and DLEnabled are set from
 * the worker thread. When the worker finishes, a message asks for the window to close.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Enter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class KCloudDownLoadModel : ViewModelBase
    {
        public KCloudDownLoadModel()
        {
            // Commands are created before anything can bind, because their private setters raise
            // no change notification.
            BingCommand();
            this.pgVisible = Visibility.Collapsed;
            // The registration lasts until Closing unregisters it; only the "KCloudDownLoad"
            // notification is acted on.
            Messenger.Default.Register<NotificationMessage<object>>(this, ((Action<NotificationMessage<object>>)((NotificationMessage<Object> obj) => { this.OnNotificationMessage(obj); })));
            Messenger.Default.Register<CleanupNotification>(this, ((Action<CleanupNotification>)((msg) => { Cleanup(); })));

            bkWorker = new BackgroundWorker();
            this.pgVisible = Visibility.Collapsed;
            // ReportProgress throws InvalidOperationException unless this is true, and DoWork and
            // DownLoadFromCloud call it repeatedly.
            this.bkWorker.WorkerReportsProgress = true;
            this.bkWorker.WorkerSupportsCancellation = true;
            // ProgressChanged and RunWorkerCompleted are raised through the starting thread's
            // synchronization context, so these handlers run on the UI thread when the command
            // starts the worker.
            this.bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            this.bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            this.bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(NotificationMessage<object> msg)
        {
            if (msg.Notification == "KCloudDownLoad")
            {
                // The sender must put a List<CloudFileInfo> in the content: the "as" cast gives
                // null otherwise, and the next line reads Count.
                cFileInfo = ((GenericMessage<object>)msg).Content as List<Models.CloudFileInfo>;
                this.STips = "共有" + cFileInfo.Count.ToString() + "个下载项目";
            }
            return null;
        }
        #region 窗体事件
        private RelayCommand louadedCommand;
        private RelayCommand closingCommand;
        private RelayCommand downLoadCommand;
        public RelayCommand LoadedCommand
        {
            get { return louadedCommand; }
            private set { louadedCommand = value; }
        }
        public RelayCommand ClosingCommand
        {
            get { return closingCommand; }
            private set { closingCommand = value; }
        }
        public RelayCommand DownLoadCommand
        {
            get { return downLoadCommand; }
            private set { downLoadCommand = value; }
        }
        /// <summary>
        /// 绑定事件
        /// </summary>
        private void BingCommand()
        {
            // CanExecute is always true, so re-entry is blocked only by the IsBusy check in
            // DownLoadFile and by the view's use of DLEnabled.
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
            DownLoadCommand = new RelayCommand(() => DownLoadFile(), () => true);
        }

        private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs after every worker run, including the early returns for an empty or
            // missing path, so the window is asked to close in those cases too.
            ViewModelHelper.SendOpMessage("CLOSE_KCLOUDDOWNLOADWINDOW");
        }

        /// <summary>
        /// 处理进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // pgValue is the last percentage applied on the UI thread; DoWork passes it as the
            // start value for each file.
            this.pgValue = args.ProgressPercentage;
        }
        /// <summary>
        /// 执行DoWork
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void bkWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            // This runs on a thread-pool thread, so property changes made inside DoWork raise
            // PropertyChanged off the UI thread.
            DoWork(this.bkWorker);
        }
        /// <summary>
        /// 执行DoWork
        /// </summary>
        /// <param name="bk"></param>
        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                // The button stays disabled for the whole run; every exit path below, including
                // the catch, sets it back to true.
                this.DLEnabled = false;
                // Trim runs before the empty check, so a null path throws here, and the catch
                // below reports it.
                this.DLoadPath = this.DLoadPath.Trim();
                if (string.IsNullOrEmpty(this.DLoadPath))
                {
                    GUtility.ShowOKMessage("路径不可为空。");
                    this.DLEnabled = true;
                    return;
                }
                if (!System.IO.Directory.Exists(this.DLoadPath))
                {
                    GUtility.ShowOKMessage("路径不存在。");
                    this.DLEnabled = true;
                    return;
                }

                if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress(1);

                int failed = 0;
                string errCode = string.Empty;
                string sErrMsg = string.Empty;
                int fCount = 0;//下载文件的个数    
                // The bar becomes visible only after the path is validated, and it is not hidden
                // again in this method.
                this.pgVisible = Visibility.Visible;
                for (int i = 0; i < cFileInfo.Count; i++)
                {
                    // The bar drops back to 2 at the start of every item. With 3 files the
                    // sequence is 1, 2, …, 33, 2, …, 66, 2, …, 99, 100.
                    if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress(2);
                    this.STips = "共有" + cFileInfo.Count.ToString() + "个下载项目，正在下载第" + (i + 1).ToString() + "个项目";
                    fCount++;
                    errCode = string.Empty;
                    // The target is (100 / Count) * (i + 1) in integer division. For 3 files this
                    // gives 33, 66 and 99. For more than 100 files, 100 / Count is 0, so every
                    // target is 0. The start value is read from pgValue, which is posted
                    // asynchronously and may hold an older report.
                    if (this.DownLoadFromCloud(cFileInfo[i], this.pgValue, (100 / cFileInfo.Count) * (i + 1), out errCode) == false)
                    {
                        failed++;
                        // Failure texts are appended back to back with no separator.
                        sErrMsg += errCode;
                    }
                    if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress((100 / cFileInfo.Count) * (i + 1));
                }
                if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress(100);

                this.STips = "共有" + cFileInfo.Count.ToString() + "个下载项目,成功下载" + (cFileInfo.Count - failed).ToString() + "个，失败" + failed.ToString() + "个。";
                // Every false return from DownLoadFromCloud sets a non-empty message, so this
                // branch runs whenever at least one file failed.
                if (string.IsNullOrEmpty(sErrMsg) == false)
                {

                    GUtility.ShowErrorMessage(this.STips, sErrMsg);

                    GUtility.WriteOparetionLog(sErrMsg);
                }
                else { GUtility.ShowOKMessage(this.STips); }

                this.DLEnabled = true;
            }
            catch (Exception ex)
            {
                GUtility.ShowErrorMessage("下载出错：" + ex.Message.ToString());
                this.DLEnabled = true;
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <returns></returns>
        private object DownLoadFile()
        {
            // A second request while the worker runs is ignored silently.
            if (bkWorker.IsBusy == true) return null;
            ViewModelHelper.SendOpMessage("UPDATESSH_STATUSBARTEXT");
            bkWorker.RunWorkerAsync();
            return null;
        }
        /// <summary>
        /// 从KCloud下载文件
        /// </summary>
        /// <param name="cfile"></param>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        private bool DownLoadFromCloud(Models.CloudFileInfo cfile, int ifrom, int ito, out string sMsg)
        {
            try
            {
                // Out parameters must be assigned before any return; the catch sets the message
                // again.
                sMsg = string.Empty;
                string sCode = string.Empty;
                string sErrMsg = string.Empty;
                int iFragment = 0;
                long iStartIndex = 0;
                // iSize sets the range offsets and iTempF sets the fragment count; the ranges line
                // up with the file only while both are equal.
                int iSize = 1048576;//1024*1024
                int iTempF = 1048576;
                // A fresh organization token is requested for every file. If none is returned,
                // nothing is downloaded and the failure is logged.
                string gCloudToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out sErrMsg, out sCode);
                if (string.IsNullOrEmpty(gCloudToken))
                {
                    GUtility.WriteOparetionLog("获取企业Token失败。" + sErrMsg);
                    sMsg = sMsg + " 获取企业Token失败。" + sErrMsg;
                    return false;
                }
                sErrMsg = string.Empty;
                string sDestPath = string.Empty;
                // DoWork has already ensured the path is non-empty, so Substring(Length - 1) is
                // valid. For example, "D:\dl" becomes "D:\dl\".
                if (this.DLoadPath.Substring(this.DLoadPath.Length - 1) != "\\") sDestPath = this.DLoadPath + "\\";
                else sDestPath = this.DLoadPath;
                string sBaseDir = System.IO.Path.GetFullPath(sDestPath);
                sDestPath += cfile.SFileName;
                // Both paths are resolved to full form. A file name such as "..\x.txt", or a
                // rooted name, resolves outside sBaseDir and is refused before any file is
                // touched.
                if (!System.IO.Path.GetFullPath(sDestPath).StartsWith(sBaseDir, StringComparison.OrdinalIgnoreCase))
                {
                    sMsg = "下载文件" + cfile.SFileName + "失败：文件名无效。";
                    return false;
                }
                // An existing file with the same name is removed before any range is written to
                // that path.
                if (System.IO.File.Exists(sDestPath)) System.IO.File.Delete(sDestPath);
                //1
                int iTemp = 0;
                // SFileSize is parsed as int, so sizes above int.MaxValue throw and end up in the
                // catch. For 2,500,000 bytes, iFragment = 2 and iTemp = 2,500,000 − 2,097,152 =
                // 402,848.
                iFragment = int.Parse(cfile.SFileSize) / iTempF;
                iTemp = int.Parse(cfile.SFileSize) - iFragment * iTempF;
                for (int j = 0; j < iFragment; j++)
                {
                    // Each request covers an inclusive range: j = 1 gives 1,048,576 to 2,097,151.
                    // The product j * iSize is computed in int before widening to long.
                    iStartIndex = j * iSize;
                    if (DRAVEZACloudPassOPT.DownLoadBigFileFromKDCloud(GUtility.LoginUID, cfile.File_ID, sDestPath, "", gCloudToken, true, iStartIndex, (int)iStartIndex + iSize - 1, out sErrMsg) == false)
                    {
                        sMsg = "下载文件" + cfile.SFileName + "失败：" + sErrMsg;
                        return false;
                    }
                    // The value is a share of (ito − ifrom) and is not added to ifrom. For ifrom
                    // 2, ito 33 and 2 fragments, the step is 31 / 3 = 10, so 10 and then 20 are
                    // reported.
                    if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress((ito - ifrom) / (iFragment + 1) * (j + 1));
                }
                //2
                iStartIndex = iFragment * iSize;
                // The tail runs from iFragment * iSize to the file size, which is passed as the
                // end value. When the size is an exact multiple of 1 MiB, iTemp is 0, so no tail
                // request is made and ito is not reported.
                if (iTemp > 0)
                    if (DRAVEZACloudPassOPT.DownLoadBigFileFromKDCloud(GUtility.LoginUID, cfile.File_ID, sDestPath, "", gCloudToken, true, iStartIndex, int.Parse(cfile.SFileSize), out sErrMsg) == true)
                    {
                        if (!this.bkWorker.CancellationPending) this.bkWorker.ReportProgress(ito);
                    }
                    else
                    {
                        sMsg = "下载文件" + cfile.SFileName + "失败：" + sErrMsg;
                        return false;
                    }
                return true;

            }
            catch (Exception ex)
            {
                // Parse failures and exceptions from the download calls become a per-file failure
                // message instead of stopping the loop in DoWork.
                sMsg = "下载文件" + cfile.SFileName + "失败：" + ex.Message.ToString();
                return false;
            }
        }
        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            // Only the NotificationMessage handler is unregistered here; the CleanupNotification
            // registration from the constructor is left as it is.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.KCloudDownLoadModel);
            return null;
        }
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            // Re-enables the download button whenever the window loads.
            this.DLEnabled = true;
            return null;
        }
        #endregion
        #region 属性
        private string m_DLoadPath = string.Empty;
        /// <summary>
        /// Every setter here raises PropertyChanged only when the value actually changes. It passes
        /// the old and new values with broadcast set to true, so MVVM Light also sends a
        /// PropertyChangedMessage through the messenger.
        /// </summary>
        public string DLoadPath
        {
            get { return m_DLoadPath; }
            set
            {
                if (m_DLoadPath != value)
                {
                    string oldvalue = m_DLoadPath;
                    m_DLoadPath = value;
                    RaisePropertyChanged("DLoadPath", oldvalue, value, true);
                }
            }
        }
        private string m_STips = string.Empty;
        public string STips
        {
            get { return m_STips; }
            set
            {
                if (m_STips != value)
                {
                    string oldvalue = m_STips;
                    m_STips = value;
                    RaisePropertyChanged("STips", oldvalue, value, true);
                }
            }
        }
        private int m_pgValue = 0;
        public int pgValue
        {
            get { return m_pgValue; }
            set
            {
                if (m_pgValue != value)
                {
                    int oldvalue = m_pgValue;
                    m_pgValue = value;
                    RaisePropertyChanged("pgValue", oldvalue, value, true);
                }
            }
        }
        private Visibility m_pgVisible = Visibility.Collapsed;
        public Visibility pgVisible
        {
            get { return m_pgVisible; }
            set
            {
                if (m_pgVisible != value)
                {
                    Visibility oldvalue = m_pgVisible;
                    m_pgVisible = value;
                    RaisePropertyChanged("pgVisible", oldvalue, value, true);
                }
            }
        }
        private bool m_DLEnabled = true;
        public bool DLEnabled
        {
            get { return m_DLEnabled; }
            set
            {
                if (m_DLEnabled != value)
                {
                    bool oldvalue = m_DLEnabled;
                    m_DLEnabled = value;
                    RaisePropertyChanged("DLEnabled", oldvalue, value, true);
                }
            }
        }
        #endregion
        private BackgroundWorker bkWorker = null;
        private List<Models.CloudFileInfo> cFileInfo = new List<Models.CloudFileInfo>();
        private string sfilelist = string.Empty;
    }
}
