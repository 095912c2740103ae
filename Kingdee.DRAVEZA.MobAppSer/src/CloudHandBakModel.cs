/*
 * Drives a manual cloud backup of one account set from a WPF dialog. A "LoadCDBackWindow"
 * messenger notification supplies the account info and fills in the default file name and backup
 * folder. StartCloudBKCommand validates these inputs and then starts a BackgroundWorker. Its
 * DoWork first builds a local backup copy (LocalBKOk) and uploads it (DoUploadCommon) only if that
 * succeeds. Percentages reported through the worker reach bkWorker_ProgressChanged, which turns
 * them into pgValue and AcctTips for binding. ClosingCommand closes the wait handle and removes
 * the instance from the messenger and the IoC container.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 手动云备份账套
    /// </summary>
    public class CloudHandBakModel : ParentViewModel
    {
        #region 变量

        /// <summary>
        /// 账套名称
        /// </summary>
        string m_AcctName = string.Empty;

        /// <summary>
        /// 备份位置
        /// </summary>
        string m_BackPath = string.Empty;

        /// <summary>
        /// 时间目录
        /// </summary>
        string m_DatetimeDir = string.Empty;

        /// <summary>
        /// 账套编号 
        /// </summary>
        string m_AcctNum = string.Empty;

        /// <summary>
        /// 备份文件名
        /// </summary>
        string m_FileName = string.Empty;

        /// <summary>
        /// 备份文件路径
        /// </summary>
        string m_FilePath = string.Empty;

        /// <summary>
        /// 异步消息
        /// </summary>
        BackgroundWorker bkWorker;

        /// <summary>
        /// 账套基础资料
        /// </summary>
        AcctManInfo m_AcctInfo = null;

        /// <summary>
        /// 进度--初值为0
        /// </summary> 
        int m_pgValue = 0;

        /// <summary>
        /// 提示信息
        /// </summary>
        string m_AcctTips = string.Empty;

        /// <summary>
        /// Starts signalled; in this class it is never waited on or reset, only closed by
        /// StopManual, which runs after an upload and again on closing.
        /// </summary>
        ManualResetEvent manualReset = new ManualResetEvent(true);

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造
        /// </summary>
        public CloudHandBakModel()
        {
            //绑定命令
            BingCommand();

            ///消息
            Messenger.Default.Register<NotificationMessage<object>>(this, (obj) => OnNotificationMessage(obj));

            /// new 异步消息
            bkWorker = new BackgroundWorker();
            // The field already starts at 0, so this assignment returns early in the setter and
            // raises nothing. The worker's ProgressChanged and RunWorkerCompleted events are
            // raised on the context that calls RunWorkerAsync, while DoWork runs on a pool thread.
            pgValue = 0;
            //进度更新消息
            bkWorker.WorkerReportsProgress = true;
            // 异步取消
            bkWorker.WorkerSupportsCancellation = true;
            //进度事件
            bkWorker.ProgressChanged += (sender, e) => bkWorker_ProgressChanged(sender, e);
            //完成事件
            bkWorker.RunWorkerCompleted += (sender, e) => bkWorker_RunWorkerCompleted(sender, e);
            //开始同步进行的事件
            bkWorker.DoWork += (sender, e) => bkWorker_DoWork(sender, e);
        }
        #endregion

        #region 属性

        /// <summary>
        /// 备份目录
        /// </summary>
        public string BackPath
        {
            get
            {
                return this.m_BackPath;
            }
            set
            {
                // Assigning an equal string returns early, so bindings are notified only on real
                // changes; the final true asks the base class to broadcast the old and new values
                // as well.
                if (this.m_BackPath == value) return;
                string oldValue = this.m_BackPath;
                this.m_BackPath = value;
                base.RaisePropertyChanged<string>("BackPath", oldValue, value, true);
            }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return this.m_FileName;
            }
            set
            {
                if (this.m_FileName == value) return;
                string oldValue = this.m_FileName;
                this.m_FileName = value;
                base.RaisePropertyChanged<string>("FileName", oldValue, value, true);
            }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string AcctTips
        {
            get
            {
                return this.m_AcctTips;
            }
            set
            {
                if (this.m_AcctTips == value) return;
                string oldValue = this.m_AcctTips;
                this.m_AcctTips = value;
                base.RaisePropertyChanged<string>("AcctTips", oldValue, value, true);
            }
        }

        /// <summary>
        /// 进度条值
        /// </summary>
        public int pgValue
        {
            get
            {
                return this.m_pgValue;
            }
            set
            {
                // LocalBKOk sets this from the worker thread before reporting the same value, so
                // the ProgressChanged that follows finds it unchanged and raises no second
                // notification.
                if (this.m_pgValue == value) return;
                int oldValue = this.m_pgValue;
                this.m_pgValue = value;
                base.RaisePropertyChanged<int>("pgValue", oldValue, value, true);
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// Only the "LoadCDBackWindow" notification is handled; any other notification text is
        /// ignored.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadCDBackWindow":
                    // NotificationMessage<object> derives from GenericMessage<object> in
                    // MvvmLight, so the cast exposes Content, which is expected to be an
                    // AcctManInfo; its number and name are kept for the backup and upload calls.
                    this.m_AcctInfo = (msg as GenericMessage<object>).Content as AcctManInfo; ;
                    m_AcctNum = m_AcctInfo.AcctNumber;
                    m_AcctName = m_AcctInfo.AcctName;
                    // The 14-digit yyyyMMddHHmmss stamp is taken once at load and reused in the
                    // default name and as the sub-folder passed to UpgradeCloudDiskAcct; for an
                    // account named "Demo" FileName becomes "Demo_" followed by those 14 digits.
                    m_DatetimeDir = DateTime.Now.ToString("yyyyMMddHHmmss");
                    FileName = m_AcctName + "_" + m_DatetimeDir;
                    // BackPath and FileName are bindable, so the values CheckStartUpload later
                    // checks may differ from these defaults.
                    BackPath = AcctGUtility.GetAcctSavePath("BKPath");
                    break;
            }
        }

        #endregion

        #region 命令

        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        public RelayCommand StartCloudBKCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingCommand()
        {
            this.ClosingCommand = new RelayCommand(() => Closing());

            // The full validation, which can show message boxes, runs only when the command is
            // executed.
            this.StartCloudBKCommand = new RelayCommand(() => StartCloudBK());
        }

        /// <summary>
        /// The wait handle is closed, the messenger registration made in the constructor is removed
        /// so no later "LoadCDBackWindow" reaches this instance, and the type is unregistered from
        /// SimpleIoc so the container no longer holds it.
        /// </summary>
        private void Closing()
        {
            BeforeClosing();
            this.StopManual();
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<CloudHandBakModel>();
        }

        private void StopManual()
        {
            try
            {
                // Runs after every upload and again on closing, so it can be called twice; any
                // exception from Close is ignored.
                manualReset.Close();
            }
            catch { }
        }
        #endregion

        #region 事件

        /// <summary>
        /// Nothing happens here: DoWork catches its own exceptions, stores the message in e.Result
        /// and reports progress 0, so the result is already handled before completion.
        /// </summary>
        private void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// 备份文件异步事件
        /// </summary>
        private void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Steps 5, 10 and 15 come from LocalBKOk and 100 shows the completion text. Every
            // other value, including any percentage the upload routine reports through the worker
            // it is given, shows text 179 followed by the percentage and the UserState.
            this.pgValue = e.ProgressPercentage;
            switch (e.ProgressPercentage)
            {
                case 100:
                    AcctTips = GUtility.DisText(173);//备份完成
                    break;
                case 5:
                    AcctTips = GUtility.DisText(175);//正在保存本地账套信息...
                    break;
                case 10:
                    AcctTips = GUtility.DisText(176);//差异备份账套中...
                    break;
                case 15:
                    AcctTips = GUtility.DisText(177);//本地备份完成
                    break;
                default:
                    // ReportProgress(0) from the DoWork catch block has no UserState, so the tip
                    // reads text 179 + "0%"; ReportProgress(42, " x") would give text 179 + "42%
                    // x".
                    AcctTips = GUtility.DisText(179) + e.ProgressPercentage.ToString()
                        + "%" + e.UserState;//正在备份->
                    break;
            }
        }

        /// <summary>
        /// 备份的方法
        /// </summary>
        private void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork(e);
        }
        #endregion

        #region 辅助方法

        private void DoWork(DoWorkEventArgs e)
        {
            try
            {
                // The upload runs only when the local copy succeeded; on false, LocalBKOk has
                // already shown its message and reset the state.
                if (LocalBKOk())
                {
                    DoUploadCommon();
                }
            }
            catch (Exception ex)
            {
                // An exception from either step ends here, so RunWorkerCompleted never sees an
                // error; the bar goes back to 0, the failure is written to both logs and shown.
                e.Result = ex.Message;
                bkWorker.ReportProgress(0);

                GUtility.WriteSerLog(GUtility.DisText(181) + ex.Message + " " + ex.Source);//备份文件失败
                GUtility.ShowErrorMessage(GUtility.DisText(181) + ex.Message);
                GUtility.WriteServerMgLog("CloudBackup Fail:" + ex.Message);
            }
        }

        /// <summary>
        /// 普通账套
        /// </summary>
        private void DoUploadCommon()
        {
            string sMsg = string.Empty;
            // CloudHandBakUpload receives bkWorker so it can report its own progress; sMsg carries
            // the failure reason that is shown and logged below.
            if (AcctGUtility.CloudHandBakUpload(m_AcctNum, m_AcctName, m_FilePath, bkWorker, out sMsg))
            {
                GUtility.ShowSuccessMessage("云盘备份成功！");
            }
            else
            {
                // On failure the produced local file at m_FilePath and its .bak and .dbb siblings
                // are deleted; on success nothing here deletes them.
                ReSetNoStartStatus(true);

                GUtility.ShowErrorMessage("云盘备份失败！", sMsg);
                GUtility.WriteSerLog("云盘备份失败！" + sMsg);
            }
            // Reached on both outcomes: the wait handle is closed and "CloudDisk_Close" is sent
            // whatever the upload result.
            this.StopManual();
            GUtility.SendOpMessage("CloudDisk_Close");
        }


        /// <summary>
        /// 检查启动云备份
        /// </summary> 
        private bool CheckStartUpload()
        {
            // Checks run in this order and stop at the first failure, each with its own message:
            // empty name, empty folder, forbidden characters, missing folder, then an existing
            // .ADF file the user declines to overwrite.
            if (FileName == "")
            {
                GUtility.ShowOKMessage(GUtility.DisText(182));//请填写备份名称
                return false;
            }
            if (string.IsNullOrEmpty(BackPath))
            {
                GUtility.ShowOKMessage(GUtility.DisText(183));//请选择备份目录
                return false;
            }

            // The character class rejects * \ / ? | : ' < > " { }; for example "a:b" is refused
            // and "a_b" passes.
            if (Regex.IsMatch(FileName, @"[*\\/?\|:'<>""{}]"))
            {
                GUtility.ShowOKMessage(GUtility.DisText(184) + "\r\\:*?'\"<>|/{}");//备份文件名称不能包含这些字符
                return false;
            }
            //检查备份位置是不为可用
            if (!System.IO.Directory.Exists(BackPath))
            {
                GUtility.ShowOKMessage(GUtility.DisText(185));//备份目录不存在
                return false;
            }

            // The prompt appears only when BackPath\FileName.ADF already exists; answering No
            // cancels and any other answer continues.
            if (System.IO.File.Exists(BackPath + "\\" + FileName + ".ADF") &&
                GUtility.ShowQuestionMessage(GUtility.DisText(186), false)
                == MessageBoxResult.No)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 本地备份账套
        /// </summary>
        /// <returns></returns>
        private bool LocalBKOk()
        {
            // Runs on the worker thread and returns true only after the local copy exists;
            // "CLOUDDISK_START", "ACCT_WAITING" and "ACCT_COMMON" are sent around the database
            // work, and progress 5, 10 and 15 mark its stages.
            string errInfo = string.Empty;
            bool bResult = false;
            GUtility.WriteServerMgLog("UpLoadAcct");

            GUtility.SendOpMessage("CLOUDDISK_START");
            this.pgValue = 5;
            bkWorker.ReportProgress(pgValue);
            Thread.Sleep(100);
            GUtility.SendOpMessage("ACCT_WAITING");
            GUtility.BizExtend.ShrinkDB(m_AcctNum, out errInfo);

            int localBakCount = AcctGUtility.GetCloudHandBakCount();
            int firstOrgCount = 0;
            // The cloud count is taken from the "FileNum" entry when present and is 0 otherwise.
            Dictionary<string, string> firstDics = GUtility.BizExtend.GetCloudDiskOrgFolder(out bResult, out errInfo);
            if (firstDics.ContainsKey("FileNum"))
            {
                firstOrgCount = int.Parse(firstDics["FileNum"]);
            }
            // Local and cloud backups together are capped at 30: 25 local plus 5 in the cloud
            // gives 30 and stops here without deleting anything, while 25 plus 4 continues.
            if (localBakCount + firstOrgCount >= 30)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(187), 30));
                ReSetNoStartStatus(false);
                return false;
            }
            this.pgValue = 10;
            bkWorker.ReportProgress(pgValue);
            Thread.Sleep(100);

            // m_FilePath receives the produced local file; DoUploadCommon uploads it and
            // ReSetNoStartStatus deletes it on failure. The timestamp folder is passed with a
            // trailing backslash.
            m_FilePath = GUtility.BizExtend.UpgradeCloudDiskAcct(m_BackPath, FileName, m_DatetimeDir + "\\", m_AcctNum, m_AcctName, out bResult, out errInfo);
            if (!bResult)
            {
                GUtility.ShowOKMessage(errInfo);
                // On failure any files already written for m_FilePath are removed before returning
                // false.
                ReSetNoStartStatus(true);
                return false;
            }
            this.pgValue = 15;
            bkWorker.ReportProgress(pgValue);
            Thread.Sleep(100);
            GUtility.SendOpMessage("ACCT_COMMON");

            return true;
        }

        /// <summary>
        /// 重置状态的方法
        /// </summary> 
        private void ReSetNoStartStatus(bool IsDeleteFile,bool IsOK=false)
        {
            // "CloudDisk_Reset" is sent first. With IsOK the produced file replaces
            // BackPath\FileName.ADF; with IsDeleteFile it and its .bak and .dbb siblings are
            // deleted. Every exception is swallowed.
            try
            {
                GUtility.SendOpMessage("CloudDisk_Reset");
                if (IsOK)
                {
                    string localFile = this.BackPath + "\\" + this.FileName + ".ADF";
                    if (System.IO.File.Exists(localFile))
                    {
                        System.IO.File.Delete(localFile);
                    }
                    if (System.IO.File.Exists(m_FilePath))
                    {
                        System.IO.File.Move(m_FilePath, localFile);
                    }
                    Thread.Sleep(100);
                }
                if (IsDeleteFile)
                {
                    // Drops the last three characters and appends new extensions: "C:\bk\x.ADF"
                    // gives "C:\bk\x.", then "C:\bk\x.bak" and "C:\bk\x.dbb". A path shorter than
                    // three characters, such as an empty m_FilePath, throws here and is caught, so
                    // nothing is deleted.
                    string name = this.m_FilePath.Substring(0, m_FilePath.Length - 3);
                    if (System.IO.File.Exists(m_FilePath))
                    {
                        System.IO.File.Delete(m_FilePath);
                    }
                    if (System.IO.File.Exists(name + "bak"))
                    {
                        System.IO.File.Delete(name + "bak");
                    }
                    if (System.IO.File.Exists(name + "dbb"))
                    {
                        System.IO.File.Delete(name + "dbb");
                    }
                    Thread.Sleep(100);
                }
            }
            catch { }//吞掉异常
        }

        /// <summary>
        /// 开始云盘备份
        /// </summary>
        private void StartCloudBK()
        {
            if (!CheckStartUpload())
            { return; }
            try
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy,
                // so a second start during a backup ends in the catch below.
                bkWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(189) + ex.ToString());
                GUtility.ShowErrorMessage(GUtility.DisText(189) + ex.ToString());
                GUtility.WriteServerMgLog("CloudBackup Fail:" + ex.Message);
            }
        }
        #endregion
    }

}
