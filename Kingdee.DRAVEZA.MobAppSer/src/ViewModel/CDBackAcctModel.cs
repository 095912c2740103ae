/*
 * Drives the upload of an account set backup to the cloud disk for one window. A LoadWindow
 * notification supplies the account and triggers a check for an unfinished upload, and the
 * commands then start, pause, resume or cancel the work. A single BackgroundWorker runs the job.
 * On a fresh start it validates the input, gets a folder and token, has the server build a
 * package, computes the package's MD5 and chunk count, and registers it to get an upload id; then
 * it sends chunks one by one. UpLoadStatus, m_StartUpFrm and a ManualResetEvent are shared between
 * the UI thread and the worker, and the event lets a pause block the worker between chunks. The
 * completion handler uses UpLoadStatus to choose success, failure or cancel cleanup.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Windows;


namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 这个类中是所有view可用属性和Command的载体。
    /// 在View(例如MainWindow.xaml)中通过DataContext属性绑定到在ViewModelLocator中创建的本类实例中。
    /// </summary>
    public class CDBackAcctModel : ViewModelBase
    {
        
        #region 字段
        /// <summary>
        /// <para>    采用BackgroundWorker接受上传到云盘结果  </para>
        /// </summary>
        private BackgroundWorker bkWorker = null;
        /// <summary>
        /// Starts signaled, so the worker passes WaitOne freely; Reset pauses it before the next
        /// chunk and Set lets it continue.
        /// </summary>
        private ManualResetEvent manualReset = new ManualResetEvent(true);
        private AcctManInfo m_AcctInfo = null;
        private string m_AcctName = string.Empty;
        private string m_BackPath = string.Empty;
        /// <summary>
        /// Holds the yyyyMMddHHmmss time stamp set on LoadWindow; StartUpLoad passes it, with a
        /// trailing backslash, as the directory argument when the package is built.
        /// </summary>
        private string m_AcctPath = string.Empty;
        private string m_AcctNum = string.Empty;
        private string m_AcctID = string.Empty;
        /// <summary>
        /// Upload id from the server. It stays "0" until StartUpLoad registers the package or a
        /// saved unfinished upload supplies FID, and it is sent as fid with every chunk.
        /// </summary>
        private string m_FUpID = "0";
        /// <summary>
        /// Compared against m_AcctUpLoadStatus values in every command and in the completion
        /// handler; it is written from both the UI thread and the worker.
        /// </summary>
        private int m_UpLoadStatus = (int)MobAppSer.Models.m_AcctUpLoadStatus.NoStart;
        /// <summary>
        /// Tracks whether the worker has already been started for this upload
        /// (m_UpFrm.WorkniGerFrm) or not (m_UpFrm.UploadFirstFrm); DoWork runs the preparation
        /// steps only while it still equals UploadFirstFrm.
        /// </summary>
        private int m_StartUpFrm = 0;
        /// <summary>
        /// <para>    文件名  </para>
        /// </summary>
        private string m_FileName = string.Empty;
        /// <summary>
        /// <para>    上传的次数  </para>
        /// </summary>
        private int m_UpNum = 0;
        /// <summary>
        /// <para>    上传的总数  </para>
        /// </summary>
        private int m_UpAllNum = 0;
        /// <summary>
        /// <para>    文件长度  </para>
        /// </summary>
        private Int64 m_FileSize = 0;
        /// <summary>
        /// <para>    MD5  </para>
        /// </summary>
        private string m_FileMd5 = string.Empty;
        /// <summary>
        /// <para>    文件本地路径  </para>
        /// </summary>
        private string m_FilePath = string.Empty;
        /// <summary>
        /// <para>    FolderID  </para>
        /// </summary>
        private string m_FolderID = "0";
        /// <summary>
        /// <para>    切片大小  </para>
        /// </summary>
        private int m_ChunkSize = 1408576;
        /// <summary>
        ///  上传TOKEN
        /// </summary>
        private string m_Token = string.Empty;
        /// <summary>
        /// /上传URL
        /// </summary>
        private string m_UploadUrl = string.Empty;
        /// <summary>
        /// 进度条提示
        /// </summary>
        private string m_AcctTips = string.Empty;
        /// <summary>
        /// 进度条操作
        /// </summary>
        private int m_pgValue = 0;
        /// <summary>
        /// 进度条可见性
        /// </summary>
        private Visibility m_pgVisible = Visibility.Collapsed;
        #endregion
        #region 构造方法
        /// <summary>
        /// Constructor
        /// </summary>
        public CDBackAcctModel()
        {
            BingCommand();
            // LoadWindow messages arrive here; the registration is removed again in Closing.
            Messenger.Default.Register<NotificationMessage<Object>>(this, obj => OnNotificationMessage(obj));

            bkWorker = new BackgroundWorker();
            pgValue = 0;
            m_StartUpFrm = 0;
            pgVisible = Visibility.Collapsed;
            // Both flags are needed: DoUploadCommon and StartUpLoad call ReportProgress and the
            // stop path calls CancelAsync, and BackgroundWorker throws on either when its flag is
            // off.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);
        }
        #endregion
        #region 属性
        /// <summary>
        /// 要备份的本地路径
        /// </summary>
        public String BackPath
        {
            get { return m_BackPath; }
            set
            {
                if (m_BackPath != value)
                {
                    String oldValue = m_BackPath;
                    m_BackPath = value;
                    // The final true makes MvvmLight also broadcast a PropertyChangedMessage with
                    // the old and new value; every property here follows this pattern and raises
                    // nothing when the value is unchanged.
                    RaisePropertyChanged(() => BackPath, oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// Holds an m_AcctUpLoadStatus value as an int; DoWork also sets it from the worker thread,
        /// which raises the change notification there.
        /// </summary>
        public Int32 UpLoadStatus
        {
            get { return m_UpLoadStatus; }
            set
            {
                if (m_UpLoadStatus != value)
                {
                    Int32 oldValue = m_UpLoadStatus;
                    m_UpLoadStatus = value;
                    RaisePropertyChanged(() => UpLoadStatus, oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 要备份的文件名称
        /// </summary>
        public String FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName != value)
                {
                    String oldValue = m_FileName;
                    m_FileName = value;
                    RaisePropertyChanged(() => FileName, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// <para>    上传的次数  </para>
        /// </summary>
        public Int32 UpNum
        {
            // Number of the last chunk sent, counted from 1; DoUploadCommon resumes at UpNum + 1,
            // so a value restored from a saved record skips chunks already sent.
            get { return m_UpNum; }
            set
            {
                if (m_UpNum != value)
                {
                    Int32 oldValue = m_UpNum;
                    m_UpNum = value;
                    RaisePropertyChanged(() => UpNum, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// <para>    上传的总数  </para>
        /// </summary>
        public Int32 UpAllNum
        {
            // Total chunk count: the file size divided by the chunk size, rounded up.
            get { return m_UpAllNum; }
            set
            {
                if (m_UpAllNum != value)
                {
                    Int32 oldValue = m_UpAllNum;
                    m_UpAllNum = value;
                    RaisePropertyChanged(() => UpAllNum, oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 账套上传进度描述
        /// </summary>
        public String AcctTips
        {
            get { return m_AcctTips; }
            set
            {
                if (m_AcctTips != value)
                {
                    String oldValue = m_AcctTips;
                    m_AcctTips = value;
                    RaisePropertyChanged(() => AcctTips, oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 进度条值
        /// </summary>
        public int pgValue
        {
            // Integer percentage from 0 to 100; ProgressChanged uses the reported value to pick
            // the tip text.
            get { return m_pgValue; }
            set
            {
                if (m_pgValue != value)
                {
                    int oldValue = m_pgValue;
                    m_pgValue = value;
                    RaisePropertyChanged(() => pgValue, oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 进度条可见性
        /// </summary>
        public Visibility pgVisible
        {
            get { return m_pgVisible; }
            set
            {
                if (m_pgVisible != value)
                {
                    Visibility oldValue = m_pgVisible;
                    m_pgVisible = value;
                    RaisePropertyChanged(() => pgVisible, oldValue, value, true);
                }
            }
        }
        #endregion
        #region 消息处理
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="msg"></param>
        private Object OnNotificationMessage(NotificationMessage<Object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadWindow":
                    // Content is expected to be an AcctManInfo; any other object leaves info null
                    // and the next line throws.
                    AcctManInfo info = msg.Content as AcctManInfo;
                    m_AcctInfo = info;
                    m_AcctID = m_AcctInfo.AcctID;
                    m_AcctNum = m_AcctInfo.AcctNumber;
                    m_AcctName = m_AcctInfo.AcctName;
                    // The default file name is the account name, an underscore and a 14-digit
                    // local time stamp; GetAcctUpLoadStatus may replace it with the name from a
                    // saved unfinished upload.
                    m_AcctPath = DateTime.Now.ToString("yyyyMMddHHmmss");
                    this.FileName = m_AcctName + "_" + m_AcctPath;
                    // Runs synchronously here and decides whether the window opens in the
                    // resumable PauseUpload state or in NoStart.
                    GetAcctUpLoadStatus();
                    break;
                default:
                    break;
            }
            return null;
        }
        #endregion
        #region 命令相关
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand OpenCloudDiskManageCommand { get; private set; }
        public RelayCommand StartUpLoadAcctCommand { get; private set; }
        public RelayCommand ControlUpLoadAcctCommand { get; private set; }
        private void BingCommand()
        {
            // Every command can always execute; each handler checks UpLoadStatus and m_StartUpFrm
            // itself to decide what to do.
            OpenCloudDiskManageCommand = new RelayCommand(() => OpenCloudDiskManage(), () => { return true; });
            ClosingCommand = new RelayCommand(() => Closing(), () => { return true; });
            StartUpLoadAcctCommand = new RelayCommand(() => StartUpLoadAcct(), () => { return true; });
            ControlUpLoadAcctCommand = new RelayCommand(() => ControlUpLoadAcct(), () => { return true; });
        }

        #region Closing---view unloaded
        private Object Closing()
        {
            // Resetting the event makes a running worker block at WaitOne before its next chunk,
            // so no further chunks are sent after the view unloads.
            this.StopManual();
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.CDBackAcctModel);
            return null;
        }
        #endregion
        private void StopManual()
        {
            try
            {
                manualReset.Reset();
            }
            catch
            {

            }
        }
        #region 相关事件处理
        /// <summary>
        /// Runs on the thread that created the worker once DoWork returns. DoWork catches its
        /// exceptions itself, so failures normally arrive as UploadFail in m_UpLoadStatus rather
        /// than in e.Error. A status left at NoStart after rejected preparation falls through to
        /// default and changes nothing.
        /// </summary>
        private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                switch (m_UpLoadStatus)
                {
                    case (int)MobAppSer.Models.m_AcctUpLoadStatus.StartUpload:
                        // On success, the package is moved into BackPath as FileName.ADF,
                        // replacing any file with that name, and the window returns to NoStart.
                        this.ReSetNoStartStatus(false, true);
                        GUtility.WriteServerMgLog("CloudBackup");
                        GUtility.ShowOKMessage("上传账套完毕。");
                        m_StartUpFrm = 0;
                        ViewModelHelper.SendOpMessage("CLOUDDISK_SUCCESS");
                        break;
                    case (int)MobAppSer.Models.m_AcctUpLoadStatus.UploadFail:
                        // A failure keeps the local package files. e.Result carries the message
                        // set by DoWork, and a fixed text is shown when none was set.
                        this.ReSetNoStartStatus(false, false);
                        string result = e.Result != null ? e.Result.ToString() : "账套上传失败！";
                        GUtility.ShowErrorMessage("账套上传失败！",result);
                        GUtility.WriteServerMgLog("CloudBackup Fail:"+result);
                        m_StartUpFrm = 0;
                        break;
                    case (int)MobAppSer.Models.m_AcctUpLoadStatus.StopUpload:
                        // A cancel deletes the package and its .bak and .dbb siblings.
                        this.ReSetNoStartStatus(true, false);
                        GUtility.ShowOKMessage("取消账套上传完毕。");
                        m_StartUpFrm = 0;
                        ViewModelHelper.SendOpMessage("CLOUDDISK_SUCCESS");
                        break;
                    default:

                        break;
                }
            }
            else
            {
                // An exception that escaped DoWork is handled like a cancel: the files are deleted
                // and the window is reset.
                this.ReSetNoStartStatus(true, false);
                GUtility.ShowErrorMessage("上传账套失败！", e.Error.ToString());
                GUtility.WriteServerMgLog("CloudBackup Fail:" + e.Error.ToString());
                ViewModelHelper.SendOpMessage("CLOUDDISK_SUCCESS");
                m_StartUpFrm = 0;
            }
        }

        /// <summary>
        /// 更新进度条信息和提示信息  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // One value drives both the bar and the tip. StartUpLoad reports 2, 4 and 6 for the
            // preparation steps, 100 means the last chunk, and any other value is a chunk
            // percentage or the 0 sent when stopping. With 100 chunks, chunk 1 gives 6 + 94 * 1 /
            // 100 = 6, so it shows the start-upload tip rather than a percentage.
            pgValue = e.ProgressPercentage;
            switch (e.ProgressPercentage)
            {
                case 100:
                    AcctTips = "账套上传完毕 ";
                    break;
                case 2:
                    AcctTips = "正在备份当前账套，请稍等...";
                    break;
                case 4:
                    AcctTips = "正在压缩当前账套，请稍等...";
                    break;
                case 6:
                    AcctTips = "开始上传当前账套，请稍等...";
                    break;
                default:
                    // ReportProgress is only ever called with an int here, so UserState is null
                    // and adds nothing to the text.
                    if (m_UpLoadStatus == (int)MobAppSer.Models.m_AcctUpLoadStatus.StopUpload)
                        AcctTips = "正在取消账套上传，请稍等... ";
                    else
                        AcctTips = "   账套已上传 " + e.ProgressPercentage + "%" + e.UserState;
                    break;
            }
        }
        private void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork(e);
        }
        #endregion
        #region 相关处理代码
        /// <summary>
        /// Runs on the worker thread. A fresh upload, with m_StartUpFrm still UploadFirstFrm and
        /// the status StartUpload, runs StartUpLoad first. An upload started by ControlUpLoadAcct
        /// has WorkniGerFrm set beforehand, so it goes straight to sending chunks with the token
        /// and counters restored by GetAcctUpLoadStatus.
        /// </summary>
        private void DoWork(DoWorkEventArgs e)
        {
            try
            {
                Boolean eok = true;
                if (m_StartUpFrm == (int)MobAppSer.Models.m_UpFrm.UploadFirstFrm && UpLoadStatus == (Int32)MobAppSer.Models.m_AcctUpLoadStatus.StartUpload)
                {
                    // Set before preparation starts, so that the stop command knows a worker is
                    // running and cancels it instead of cleaning up directly.
                    m_StartUpFrm = (int)MobAppSer.Models.m_UpFrm.WorkniGerFrm;//已经开始子线程
                    eok = StartUpLoad();
                    if (!eok)
                    {
                        // StartUpLoad has already shown its message. Going back to NoStart and
                        // UploadFirstFrm makes the completion handler do nothing and lets the user
                        // start again.
                        UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.NoStart;
                        m_StartUpFrm = (int)MobAppSer.Models.m_UpFrm.UploadFirstFrm;//回到订阅消息的子线程，方便重新上传。
                        ViewModelHelper.SendOpMessage("CLOUDDISK_NOSTART");
                    }
                }
                // Skipped when preparation failed or the status was reset to NoStart.
                if (eok && UpLoadStatus != (Int32)MobAppSer.Models.m_AcctUpLoadStatus.NoStart)
                {
                    // No chunk can be sent without a token; the text in e.Result is what the
                    // completion handler shows.
                    if (string.IsNullOrEmpty(m_Token))
                    {
                        e.Result = "云盘访问异常，云盘备份失败，请稍后再试！";
                        UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.UploadFail;
                        return;
                    }
                    DoUploadCommon();
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an UploadFail with its message as the result, so the
                // completion handler takes the failure branch.
                e.Result = ex.Message;
                UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.UploadFail;
                FileOperatorDAL.WriteManageLog("云盘上传出错：" + ex.Message + " " + ex.Source);
                GUtility.WriteServerMgLog("CloudBackup Fail:" + ex.Message);
            }
        }
        /// <summary>
        /// 上传的方法
        /// </summary>
        private void DoUploadCommon()
        {
            bool isnew = false;//false，文件存在；true，文件不存在
            m_UploadUrl = string.Empty;
            // Sends chunks UpNum + 1 through UpAllNum in order. If UpAllNum is 0 or every chunk is
            // already counted, nothing is sent. After CancelAsync the remaining passes still sleep
            // 100 ms each but send nothing.
            int num = m_UpNum + 1;
            for (int i = num; i <= m_UpAllNum; i++)
            {
                System.Threading.Thread.Sleep(100);
                // Blocks while paused or after Closing reset the event, so a pause takes effect
                // only between chunks; the stop command sets the event again so a paused worker
                // can reach the cancellation check.
                manualReset.WaitOne();
                if (!bkWorker.CancellationPending)
                {
                    //开始上传
                    this.UpNum = i;
                    string returnmessage = string.Empty;
                    Dictionary<string, string> content = new Dictionary<string, string>();
                    content.Add("uid", GUtility.LoginUID);
                    content.Add("access_token", m_Token);
                    content.Add("client_ip", GUtility.ServerIP);
                    content.Add("folder_id", m_FolderID);
                    content.Add("size", m_FileSize.ToString());
                    content.Add("md5", m_FileMd5);
                    content.Add("name", m_FileName + ".ADF");
                    content.Add("redirect_uri", "");
                    content.Add("fid", m_FUpID);
                    content.Add("chunksize", m_ChunkSize.ToString());
                    content.Add("allnum", m_UpAllNum.ToString());
                    // UpNum was set to i just before, so num is the number of the chunk being
                    // sent, counted from 1.
                    content.Add("num", m_UpNum.ToString());
                    content.Add("acctnum", m_AcctNum);
                    content.Add("path", m_FilePath);
                    // The upload_url returned for the previous chunk is passed with the next one;
                    // it starts empty for the first chunk of each run.
                    content.Add("upload_url", m_UploadUrl);
                    Dictionary<string, string> dic = GUtility.BizExtend.SetCloudDiskAcctPutFile(content, out isnew, out returnmessage);
                    // The token in the reply is taken only when none is held yet.
                    if (dic != null && string.IsNullOrEmpty(m_Token))
                        m_Token = dic["token"];
                    // A null reply marks the upload as failed and ends the loop; because no result
                    // is set, the completion handler shows its fixed failure text.
                    if (dic == null)
                    {
                        UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.UploadFail;
                        return;
                    }
                    m_UploadUrl = dic["upload_url"];
                    // Integer arithmetic maps chunks onto 6 to 100. With 3 chunks, chunk 1 gives 6
                    // + 94 / 3 = 37, chunk 2 gives 6 + 188 / 3 = 68 and chunk 3 gives 100.
                    pgValue = 6 + 94 * m_UpNum / m_UpAllNum;
                    this.bkWorker.ReportProgress(pgValue);
                }
            }
        }
        /// <summary>
        /// 获取上传状态
        /// </summary>
        private void GetAcctUpLoadStatus()
        {
            string returnmessage = string.Empty;
            string BackPathLocalSave = string.Empty;
            // Asks the service for a stored upload record of this account set; AcctID must parse
            // as an int or this throws. BackPathLocalSave supplies the default backup folder used
            // when no record comes back.
            Dictionary<string, string> DicAcctUpLoadInfo = GUtility.BizExtend.CheckCloudAcctUpLoadStatus(int.Parse(m_AcctID), m_AcctNum, out BackPathLocalSave, out returnmessage);
            if (DicAcctUpLoadInfo != null)
            {
                // A record counts as resumable only when its status is StartUpload and its local
                // package file still exists; otherwise the window starts in NoStart.
                if (DicAcctUpLoadInfo["FStatus"] == ((int)MobAppSer.Models.m_AcctUpLoadStatus.StartUpload).ToString()
                && !string.IsNullOrEmpty(DicAcctUpLoadInfo["FLocalPath"]) && File.Exists(DicAcctUpLoadInfo["FLocalPath"]))
                {
                    m_Token = Kingdee.DRAVEZA.MobAppSer.KCloud.DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out returnmessage, out returnmessage);
                    // A resumable upload opens in PauseUpload, and ControlUpLoadAcct later starts
                    // the worker directly at chunk FNum + 1 using the values restored below.
                    this.UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.PauseUpload;
                    this.pgVisible = Visibility.Visible;
                    UpNum = int.Parse(DicAcctUpLoadInfo["FNum"].ToString());
                    UpAllNum = int.Parse(DicAcctUpLoadInfo["FAllNum"].ToString());
                    // Uses the same mapping as DoUploadCommon, so the bar shows where the earlier
                    // run stopped: 2 of 5 chunks gives 6 + 188 / 5 = 43.
                    pgValue = 6 + 94 * m_UpNum / m_UpAllNum;
                    this.bkWorker.ReportProgress(pgValue);
                    m_FUpID = DicAcctUpLoadInfo["FID"].ToString();
                    FileName = DicAcctUpLoadInfo["FFileName"].ToString();
                    m_FileSize = long.Parse(DicAcctUpLoadInfo["FFileLength"].ToString());
                    m_FileMd5 = DicAcctUpLoadInfo["FFileMd5"].ToString();
                    m_FilePath = DicAcctUpLoadInfo["FLocalPath"].ToString();
                    BackPath = DicAcctUpLoadInfo["FLocalSavePath"].ToString();
                    m_FolderID = DicAcctUpLoadInfo["FfolderID"].ToString();
                    m_ChunkSize = int.Parse(DicAcctUpLoadInfo["FChunkSize"].ToString());
                    ViewModelHelper.SendOpMessage("CLOUDDISK_PAUSE");
                }
                else
                {
                    UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.NoStart;
                    ViewModelHelper.SendOpMessage("CLOUDDISK_NOSTART");
                }
            }
            else
            {
                UpLoadStatus = (Int32)MobAppSer.Models.m_AcctUpLoadStatus.NoStart;
                BackPath = BackPathLocalSave;
                ViewModelHelper.SendOpMessage("CLOUDDISK_NOSTART");
            }
        }
        /// <summary>
        /// 检查文件名是否合法
        /// </summary>
        /// <returns></returns>
        private bool CheckStartUpload()
        {
            // Runs on the worker thread inside StartUpLoad; each check shows its own message, and
            // the method stops at the first failure.
            if (FileName == "")
            {
                GUtility.ShowOKMessage("请输入文件名称。");
                return false;
            }
            if (string.IsNullOrEmpty(BackPath))
            {
                GUtility.ShowOKMessage("请输入本地备份路径。");
                return false;
            }
            // Rejects any of * \ / ? | : ' < > " { } in the name, because it becomes a local file
            // name with .ADF appended and is also sent as the upload name.
            if (Regex.IsMatch(FileName, "[*\\\\/?\\|:'<>\"{}]"))
            {
                GUtility.ShowOKMessage("文件名称不允许包含特殊字符\r\\:*?'\"<>|/{}");
                return false;
            }
            if (!Directory.Exists(BackPath))
            {
                GUtility.ShowOKMessage("本地备份路径不存在，请重新设置。");
                return false;
            }
            // On success the package is later moved to exactly this path, replacing the existing
            // file, so the user must confirm the overwrite; answering No cancels the start.
            if (File.Exists(BackPath + "\\" + FileName + ".ADF")
                && GUtility.ShowQuestionMessage("当前上传账套名称存在于本地备份路径下，如继续上传将覆盖本地的备份账套，您确认继续上传么？",false) == MessageBoxResult.No)
                return false;
            return true;
        }
        /// <summary>
        /// 获取云盘Token
        /// </summary>
        /// <returns></returns>
        private bool StartUpLoad()
        {
            // Prepares a fresh upload and returns false, after showing a message, when any step
            // fails. The steps run in a fixed order (folder and token, package, MD5 and size,
            // chunk count, then registration) because BuilderParaSend needs all of these values to
            // obtain the upload id.
            bool IsError = false;
            string strReturnErrorMessage = string.Empty;
            if (!CheckStartUpload())
                return false;

            GUtility.WriteServerMgLog("UpLoadAcct");
            ViewModelHelper.SendOpMessage("CLOUDDISK_START");
            pgVisible = Visibility.Visible;
            pgValue = 2;
            this.bkWorker.ReportProgress(pgValue);
            System.Threading.Thread.Sleep(100);
            ViewModelHelper.SendOpMessage("ACCT_WAITING");
            #region 验证文件夹是否已满、FolderID,Token
            // Here IsError true means the folder lookup failed; the reply carries FileNum,
            // AccessToken and FolderID.
            Dictionary<string, string> dicRusult = GUtility.BizExtend.GetCloudDiskOrgFolder(out IsError, out strReturnErrorMessage);
            if (IsError)
            {
                GUtility.ShowOKMessage(strReturnErrorMessage);
                ReSetNoStartStatus(false,false);
                return false;
            }

            // The folder holds at most 5 backups, so with 5 already present the start is refused.
            if (int.Parse(dicRusult["FileNum"]) >= 5)
            {
                GUtility.ShowOKMessage("云盘最多支持备份5个账套，当前已达到最大数，请进入“我的企业云盘”删除不用的账套备份后再进行备份。");
                ReSetNoStartStatus(false,false);
                return false;
            }
            #endregion
            
            m_Token = dicRusult["AccessToken"];
            m_FolderID = dicRusult["FolderID"];
            pgValue = 4;
            this.bkWorker.ReportProgress(pgValue);
            System.Threading.Thread.Sleep(100);
            #region 生成压缩包上传包文件地址,文件名_账套号_账套名称
            // For this call and for SetCloudDiskAcctAplication below, the flag is checked the
            // other way: false takes the failure path and true continues. The returned path is the
            // local package that is hashed and uploaded.
            m_FilePath = GUtility.BizExtend.UpgradeCloudDiskAcct(m_AcctPath + "\\", FileName, "", m_AcctNum, m_AcctName, out IsError, out strReturnErrorMessage);
            if (!IsError)
            {
                GUtility.ShowOKMessage(strReturnErrorMessage);
                // This path deletes whatever package files the call produced.
                this.ReSetNoStartStatus(true, false);
                return false;
            }
            #endregion

            #region 获取文件相关信息
            m_FileMd5 = GUtility.MD5FileString(m_FilePath);
            using (FileStream fs = new FileInfo(m_FilePath).OpenRead())
                m_FileSize = fs.Length;
            // A fresh upload always uses 4194304-byte chunks; a resumed upload keeps the chunk
            // size saved in its record.
            m_ChunkSize = 4194304;
            // The chunk count is rounded up. A 10,000,000-byte file gives 10000000 / 4194304 = 2
            // full chunks with 1,611,392 bytes left over, so UpAllNum becomes 3. An empty file
            // gives 0 chunks.
            this.UpAllNum = (int)(m_FileSize / m_ChunkSize);
            if ((m_FileSize - (m_UpAllNum * m_ChunkSize)) > 0)
                this.UpAllNum = m_UpAllNum + 1;
            #endregion

            pgValue = 6;
            this.bkWorker.ReportProgress(pgValue);
            System.Threading.Thread.Sleep(100);
            ViewModelHelper.SendOpMessage("ACCT_COMMON");
            #region 调用服务端生成Fid
            string fid = string.Empty;
            GUtility.BizExtend.SetCloudDiskAcctAplication(BuilderParaSend(), out fid, out IsError, out strReturnErrorMessage);
            if (!IsError)
            {
                GUtility.ShowOKMessage(strReturnErrorMessage);
                this.ReSetNoStartStatus(true, false);
                return false;
            }
            // The counters restart so DoUploadCommon begins at chunk 1, and the fid returned by
            // the server identifies this upload in every chunk request.
            this.UpNum = 0;
            pgValue = 0;
            m_FUpID = fid;
            return true;
            #endregion
        }
        /// <summary>
        /// 获取要所有上传参数的字典
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> BuilderParaSend()
        {
            // Reads the fields filled in by StartUpLoad, so it must be called after the package is
            // built, hashed and measured.
            return new Dictionary<string, string>() { 
                    {"md5",m_FileMd5},
                    {"token",m_Token},
                    {"size",m_FileSize.ToString()},
                    {"chunksize",m_ChunkSize.ToString()},
                    {"filename",FileName},
                    {"folder",m_FolderID.ToString()},
                    {"acctnum",m_AcctNum},
                    {"acctid",m_AcctID.ToString()},
                    {"path",m_FilePath},
                    {"savepath",this.BackPath},
                    {"allnum",m_UpAllNum.ToString()}
                };
        }
        /// <summary>
        /// 变更账套上传状态的时候---删除没有上传完毕的文件
        /// </summary>
        /// <param name="IsDeleteFile"></param>
        /// <param name="IsOK"></param>
        private void ReSetNoStartStatus(bool IsDeleteFile,bool IsOK)
        {
            // Returns the window to NoStart. It then removes the package files when IsDeleteFile
            // is true and IsOK is false, or moves the finished package into BackPath when IsOK is
            // true; with both false only the status and the bar change. Any exception ends the
            // method silently and leaves the later steps undone.
            try
            {
                this.UpLoadStatus = (int)MobAppSer.Models.m_AcctUpLoadStatus.NoStart;
                ViewModelHelper.SendOpMessage("CLOUDDISK_NOSTART");
                this.pgVisible = Visibility.Collapsed;
                if (IsDeleteFile && !IsOK)
                {
                    // Drops the last three characters of the package path and appends bak and dbb,
                    // so for a path ending in .ADF the siblings are the same name ending in .bak
                    // and .dbb.
                    string filename = m_FilePath.Substring(0, m_FilePath.Length - 3);
                    if (File.Exists(m_FilePath))
                        File.Delete(m_FilePath);
                    if (File.Exists(filename + "bak"))
                        File.Delete(filename + "bak");
                    if (File.Exists(filename + "dbb"))
                        File.Delete(filename + "dbb");
                    System.Threading.Thread.Sleep(100);
                }
                if (IsOK)
                {
                    //备份文件移到指定目录
                    string lastFile = this.BackPath + "\\" + this.FileName + ".ADF";
                    // An older file with the target name is deleted first, because File.Move
                    // throws when the destination already exists.
                    if (File.Exists(lastFile))
                        File.Delete(lastFile);
                    if (File.Exists(m_FilePath))
                        File.Move(m_FilePath, lastFile);
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch { }
        }

        #endregion
        #region 命令处理区
        private Object StartUpLoadAcct()
        {
            try
            {
                // The same command starts or stops, depending on UpLoadStatus. With StartUpload it
                // launches the worker, which prepares and uploads. With StopUpload it cancels,
                // either before the worker has started or while it runs.
                if (this.UpLoadStatus == (Int32)MobAppSer.Models.m_AcctUpLoadStatus.StartUpload)
                {
                    //开始上传
                    bkWorker.RunWorkerAsync();
                }
                else if (this.UpLoadStatus == (Int32)MobAppSer.Models.m_AcctUpLoadStatus.StopUpload)
                {
                    ViewModelHelper.SendOpMessage("ACCT_WAITING");
                    // Setting the event releases a paused worker so it reaches the cancellation
                    // check instead of staying blocked.
                    if (m_StartUpFrm == (int)MobAppSer.Models.m_UpFrm.WorkniGerFrm)
                        manualReset.Set();
                    // Reports 0 so that the tip switches to the cancelling text while the status
                    // is StopUpload.
                    this.bkWorker.ReportProgress(0);
                    // No worker has been started, so the cleanup happens here at once.
                    if (m_StartUpFrm == (int)MobAppSer.Models.m_UpFrm.UploadFirstFrm)
                    {
                        //1、取消上传
                        //2、取消的时候不需要重新登录云盘，故云盘账套信息依然存在，用户可以重新上传。
                        //3、将界面变的和默认打开界面一致，同时发送消息给控制。
                        this.ReSetNoStartStatus(true,false);
                        GUtility.ShowOKMessage("取消账套上传完毕！");
                    }
                    if (m_StartUpFrm == (int)MobAppSer.Models.m_UpFrm.WorkniGerFrm)
                    {
                        // The worker stops sending after the current chunk, and its completion
                        // handler then sees StopUpload and deletes the package.
                        bkWorker.CancelAsync();
                        m_StartUpFrm = (int)MobAppSer.Models.m_UpFrm.UploadFirstFrm;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                GUtility.WriteOparetionLog("出错：" + ex.ToString());
                GUtility.ShowErrorMessage("出错：" + ex.ToString());
                GUtility.WriteServerMgLog("CloudBackup Fail:" + ex.Message);
                return null;
            }
        }
        private Object ControlUpLoadAcct()
        {
            try
            {
                // Acts as the resume and pause command. With StartUpload, it either starts the
                // worker for a resumed upload, marking WorkniGerFrm first so DoWork skips
                // preparation, or releases an already running worker from pause. With PauseUpload,
                // it resets the event so the worker halts before its next chunk.
                if (this.UpLoadStatus == (Int32)MobAppSer.Models.m_AcctUpLoadStatus.StartUpload)
                {
                    if (m_StartUpFrm == (int)MobAppSer.Models.m_UpFrm.UploadFirstFrm)
                    {
                        m_StartUpFrm = (int)MobAppSer.Models.m_UpFrm.WorkniGerFrm;//已经开始子线程
                        bkWorker.RunWorkerAsync();
                    }
                    else
                        manualReset.Set();
                }
                else if (this.UpLoadStatus == (Int32)MobAppSer.Models.m_AcctUpLoadStatus.PauseUpload)
                {
                    //暂停上传
                    manualReset.Reset();
                    m_StartUpFrm = (int)MobAppSer.Models.m_UpFrm.WorkniGerFrm;//已经开始子线程
                }
                return null;
            }
            catch (Exception ex)
            {
                GUtility.WriteOparetionLog("出错：" + ex.ToString());
                GUtility.ShowOKMessage("出错：" + ex.ToString());
                return null;
            }
        }
        private Object OpenCloudDiskManage()
        {
            try
            {
                // Only asks, by message, for the cloud disk view to be shown, then logs the
                // action.
                ViewModelHelper.SendOpMessage("SHOW_MYCLOUD");
                GUtility.WriteServerMgLog("MyEnCloudStore");
                return null;
            }
            catch (Exception ex)
            {
                GUtility.WriteOparetionLog("出错：" + ex.ToString());
                return null;
            }
        }
        #endregion
        #endregion

    }
}
