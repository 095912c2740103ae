/*
 * Backs a list of cloud backup files drawn from two sources, marked by FileSrc "1" and "2", and
 * lets the view check, download and delete them. Loading runs the fetch on a delegate worker
 * between show and hide loading messages. RefreshInfo merges both sources, sorts them newest first
 * and resets the selection text and the usage gauge. Download and delete collect either one row or
 * the checked rows, split them by FileSrc and call each source's routine separately. File_IDs of
 * failed source "1" deletions are kept in m_CheckFile, which the next RefreshInfo hands to both
 * list fetches and then clears.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Newtonsoft.Json;
using System.IO.Compression;


namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Each instance subscribes to the default Messenger in its constructor, and Closing removes
    /// this type's registration from SimpleIoc.
    /// </summary>
    public class CloudHandBakListModel : ParentViewModel
    {
        public CloudHandBakListModel()
        {
            // Commands are built before the messenger subscriptions are made.
            BingCloudHandBakListCommand();
            // A CleanupNotification from any sender calls ViewModelBase.Cleanup, which in MVVM
            // Light unregisters this instance from its messenger.
            Messenger.Default.Register<CleanupNotification>(this, (msg) =>
            {
                this.Cleanup();
            });

            // Check-all and button-visibility notifications are routed here; OnNotificationMessage
            // ignores any other notification string.
            Messenger.Default.Register<NotificationMessage<bool>>(this, (msg) => { this.OnNotificationMessage(msg); });

        }

        #region 命令

        /// <summary>
        /// 调到账套用户管理
        /// </summary>
        public RelayCommand AcctUserSetCommand { get; private set; }

        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand ClosingCommand { get; private set; }

        public RelayCommand BatchDeleteFileCommand { get; private set; }

        public RelayCommand BatchDownLoadCommand { get; private set; }

        public RelayCommand<CloudHandFileInfo> ToSingleDownloadCloudDiskBakCommand { get; private set; }

        public RelayCommand<CloudHandFileInfo> ToSingleDeleteCloudDiskBakCommand { get; private set; }

        #endregion

        #region 方法

        private void BingCloudHandBakListCommand()
        {

            // Loaded and Closing have no CanExecute, so they always run; the four file commands
            // are gated by CanConnectInternet.
            LoadedCommand = new RelayCommand(() => Loaded());

            ClosingCommand = new RelayCommand(() => Closing());

            // CanConnectInternet shows a message box when offline, so every evaluation of these
            // guards while offline can show the warning again.
            BatchDeleteFileCommand = new RelayCommand(() => BatchDeleteFile(), () => CanConnectInternet());

            BatchDownLoadCommand = new RelayCommand(() => ShowDownLoad(), () => CanConnectInternet());

            // The single-row commands take the row's CloudHandFileInfo as their parameter, and the
            // guard ignores it.
            ToSingleDownloadCloudDiskBakCommand = new RelayCommand<CloudHandFileInfo>(arg => ShowSingleDownLoad(arg), arg => CanConnectInternet());

            ToSingleDeleteCloudDiskBakCommand = new RelayCommand<CloudHandFileInfo>(arg => SingleDeleteFile(arg), arg => CanConnectInternet());

        }


        /// <summary>
        /// 处理发送的消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage<bool> msg)
        {
            try
            {
                // Both cases cast to GenericMessage<bool>, the MVVM Light base of
                // NotificationMessage<bool>, to read the bool payload. The empty catch discards
                // any exception, including one thrown by the handlers.
                switch (msg.Notification)
                {
                    case "CheckAll_CloudHand_BakList":
                        //点击全选/全不选
                        this.SelectAllClick(((GenericMessage<bool>)msg).Content);
                        break;
                    case "CloudHand_SetOpBtnsVisible":
                        this.SetOpBtnsVisible(((GenericMessage<bool>)msg).Content);
                        break;
                }

            }
            catch { }


        }

        #region 加载

        /// <summary>
        /// 开启异步执行加载信息
        /// </summary>
        private void CallAsyncCloudHandBakListLoading()
        {
            //启动等待加载            
            AsyncDealCommonVoid async = this.CloudHandBakListLoading;
            // BeginInvoke runs CloudHandBakListLoading on a thread-pool thread and calls
            // CloudHandBakListBackMethod when it ends, so RefreshInfo and the property changes it
            // raises happen off the calling thread.
            async.BeginInvoke(this.CloudHandBakListBackMethod, async);
        }

        /// <summary>
        /// Runs after loading ends whether or not RefreshInfo succeeded, because RefreshInfo
        /// swallows its own exceptions.
        /// </summary>
        private void CloudHandBakListBackMethod(IAsyncResult ar)
        {
            GUtility.SendOpMessage("Hide_CloudHandBakList_Loading");
        }

        /// <summary>
        /// The show message is sent on the worker thread before the fetch, which pairs it with the
        /// hide message sent by the completion callback.
        /// </summary>
        private void CloudHandBakListLoading()
        {
            GUtility.SendOpMessage("Show_CloudHandBakList_Loading");
            this.RefreshInfo();
        }

        /// <summary>
        /// Returns false and warns the user when GUtility reports no connection.
        /// </summary>
        public bool CanConnectInternet()
        {
            if (GUtility.IsConnectInternet())
                return true;
            GUtility.ShowOKMessage(GUtility.DisText(491));//"当前网络异常，无法连接互联网！"
            return false;
        }
        #endregion

        /// <summary>
        /// 加载云备份空间数量
        /// </summary>
        /// <param name="BKUsedCount"></param>
        private void LoadCloudStoreValue(int BKUsedCount)
        {
            // The total is fixed at 30 and the percentage is truncated toward zero. For example, 7
            // files give "7个/30个" and (int)(7/30*100) = (int)23.33 = 23; 30 files give 100, and
            // more than 30 files give a value above 100.
            CloudStoreInfor = string.Format("{0}个/{1}个", BKUsedCount, 30d);
            CloudStoreValue = (int)(BKUsedCount / 30d * 100);
        }

        /// <summary>
        /// Only rows in FileInfoList at the time of the call change; rows loaded by a later refresh
        /// are not touched.
        /// </summary>
        private void SetOpBtnsVisible(bool visi)
        {
            for (int i = 0; i < FileInfoList.Count; i++)
                FileInfoList[i].OpBtnsVisi = visi ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 点击全选/取消全选的处理
        /// </summary>
        /// <param name="checkAll"></param>
        private void SelectAllClick(bool checkAll)
        {
            // Every row is set, so the count shown is either all rows or zero. With 5 rows, true
            // gives 5 of 5 and false gives 0 of 5.
            for (int i = 0; i < FileInfoList.Count; i++)
                FileInfoList[i].FileChk = checkAll;
         
            int count = FileInfoList.Count;
            if (!checkAll)
                count = 0;
            SelectInfo = string.Format(GUtility.DisText(380), count, FileInfoList.Count);//"已选中{0}个账套文件/共{1}个账套文件"
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void Closing()
        {
            // Only the NotificationMessage<bool> subscription is removed here; the
            // CleanupNotification subscription stays until Cleanup runs.
            BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<bool>>(this);
            SimpleIoc.Default.Unregister<CloudHandBakListModel>();
        }

        /// <summary>
        /// 单个下载文件
        /// </summary>
        /// <param name="fileInfo"></param>
        private void ShowSingleDownLoad(CloudHandFileInfo fileInfo)
        {
            // Wrapping the row in a one-item list lets single and batch downloads share
            // ShowDownLoadCommon.
            List<CloudHandFileInfo> tempFilelist = new List<CloudHandFileInfo>();
            tempFilelist.Add(fileInfo);
            ShowDownLoadCommon(tempFilelist);
        }

        /// <summary>
        /// 批量下载文件
        /// </summary>
        private void ShowDownLoad()
        {
            // Selection is read from FileChk, so it includes rows checked one by one and rows
            // checked through check-all.
            List<CloudHandFileInfo> tempFilelist = GetCheckedFiles();
            ShowDownLoadCommon(tempFilelist);
        }

        private void ShowDownLoadCommon(List<CloudHandFileInfo> tempFilelist)
        {
            try
            {
  
                // An empty selection shows a prompt and stops before any download call.
                if (tempFilelist.Count == 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(381));//"请选择需要下载的账套文件"
                    return;
                }

                // K3二开云盘文件和云端备份文件分开操作
                List<string> kd_bak_id_list = new List<string>();
                List<string> objStore_bak_id_list = new List<string>();               
                // Source "1" rows are identified by File_ID and source "2" rows by FileKey; rows
                // with any other FileSrc are skipped without notice.
                foreach (var item in tempFilelist)
                {
                    if (item.FileSrc == "1")
                    {
                        //KD云文件
                        kd_bak_id_list.Add(item.File_ID);
                    }
                    else if (item.FileSrc == "2")
                    {
                        //KIS云文件
                        objStore_bak_id_list.Add(item.FileKey);
                    }

                }
                //下载KIS云文件
                if (objStore_bak_id_list.Count > 0)
                {
                    // Source "2" downloads start first. Both downloads share one try, so an
                    // exception here skips the source "1" download.
                    AcctGUtility.ToDownloadCloudObjStoreBak(objStore_bak_id_list, "2");
                }

                //下载KD云文件
                if (kd_bak_id_list.Count > 0)
                {
                    AcctGUtility.ToDownloadKDCloudBak(kd_bak_id_list);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns at once while the list loads in the background.
        /// </summary>
        private void Loaded()
        {
            CallAsyncCloudHandBakListLoading();
        }

        /// <summary>
        /// 单个删除文件
        /// </summary>
        /// <param name="fileInfo"></param>
        private void SingleDeleteFile(CloudHandFileInfo fileInfo)
        {
            // Uses the same one-item wrapping as single download, so DeleteFileCommon serves both
            // paths.
            List<CloudHandFileInfo> tempFilelist = new List<CloudHandFileInfo>();
            tempFilelist.Add(fileInfo);
            DeleteFileCommon(tempFilelist);
        }

        /// <summary>
        /// 批量删除文件
        /// </summary>
        private void BatchDeleteFile()
        {
            List<CloudHandFileInfo> tempFilelist = GetCheckedFiles();
            DeleteFileCommon(tempFilelist);
        }
        /// <summary>
        /// 刷新信息
        /// </summary>
        private void RefreshInfo()
        {
            // If anything throws, FileInfoList, SelectInfo and m_CheckFile keep their old values,
            // because they are assigned only after both fetches and the sort succeed.
            try
            {
                
                List<CloudHandFileInfo> FileInfoTmps = new List<CloudHandFileInfo>();
              
                // Both fetches receive m_CheckFile, which is either empty or the comma-terminated
                // File_IDs of source "1" deletions that failed in the last DeleteFileCommon.
                List<CloudHandFileInfo> temoFilelist1 = AcctGUtility.GetKDCloudHandBakList(m_CheckFile);
                FileInfoTmps.AddRange(temoFilelist1); 

                List<CloudHandFileInfo> tempFilelist2 = AcctGUtility.GetCloudHandBakList(m_CheckFile);
                FileInfoTmps.AddRange(tempFilelist2);

                //按照上传时间降序排列
                FileInfoTmps.Sort((CloudHandFileInfo x, CloudHandFileInfo y) => { return y.UpTime.CompareTo(x.UpTime); });

                // A new list instance is assigned, so the setter's reference check always sees a
                // change and raises a notification. Checkmarks from the old list are not carried
                // over.
                FileInfoList = FileInfoTmps;
                SelectInfo = string.Format("已选中{0}个账套文件/共{1}个账套文件", 0, FileInfoTmps.Count);
                // Cleared after use, so the failed IDs affect only the first refresh after a
                // deletion.
                m_CheckFile = string.Empty;
                // The usage gauge counts rows from both sources together.
                LoadCloudStoreValue(FileInfoTmps.Count);
            }
            catch { }
        }

        /// <summary>
        /// 得到被选中的文件信息
        /// </summary>
        /// <returns></returns>
        private List<CloudHandFileInfo> GetCheckedFiles()
        {
            List<CloudHandFileInfo> tempFilelist = new List<CloudHandFileInfo>();
            // Rows are returned in FileInfoList order, which is newest first after a refresh.
            for (int i = 0; i < FileInfoList.Count; i++)
            {
                if (FileInfoList[i].FileChk)
                    tempFilelist.Add(FileInfoList[i]);
            }
            return tempFilelist;
        }

        /// <summary>
        /// 删除文件的通用方法
        /// </summary>
        /// <param name="tempFilelist"></param>
        private void DeleteFileCommon(List<CloudHandFileInfo> tempFilelist)
        {
            try
            {
                #region
                // The loading indicator is shown before the empty check and the confirmation. The
                // finally block hides it on every return path, including the early ones.
                GUtility.SendOpMessage("Show_CloudHandBakList_Loading");

                if (tempFilelist.Count == 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(384));//"请选择要删除的账套文件"
                    return;
                }
                // Any answer other than Yes cancels without touching m_CheckFile or the list.
                if (GUtility.ShowQuestionMessage(GUtility.DisText(385)) != MessageBoxResult.Yes)//"是否要删除选择的账套备份文件?"
                    return;


                // K3二开云盘文件和云端备份文件分开操作
                List<CloudHandFileInfo> kdZipTempFilelist = new List<CloudHandFileInfo>();
                List<CloudHandFileInfo> scCloudTempFilelist = new List<CloudHandFileInfo>();
                // Uses the same FileSrc split as downloads, but keeps whole rows because the two
                // delete routines read different fields.
                foreach (var item in tempFilelist)
                {
                    if (item.FileSrc == "1")
                    {
                        //K3二开云盘文件
                        kdZipTempFilelist.Add(item);
                    }
                    else if (item.FileSrc == "2")
                    {
                        //KIS云端备份文件
                        scCloudTempFilelist.Add(item);
                    }

                }

                string logMsg = string.Empty;
                string tipMsg = string.Empty;
                string tempTipMsg = string.Empty;
                string tempLogMsg = string.Empty;
                // Reset before deleting, so only this run's source "1" failures are collected for
                // the refresh.
                m_CheckFile = string.Empty;

                //标记KD云操作
                bool flagKDcheck = true;
                if (kdZipTempFilelist.Count > 0)
                {
                    // On failure the messages are copied aside, because the next call reuses
                    // logMsg and tipMsg as out parameters.
                    flagKDcheck = DeleteKDCloudFile(kdZipTempFilelist, out logMsg, out tipMsg);
                    if (!flagKDcheck)
                    {
                        tempTipMsg = tipMsg;
                        tempLogMsg = logMsg;
                    }
                }



                //标记KIS云操作
                bool flagSCcheck = true;
                if (scCloudTempFilelist.Count > 0)
                {
                    flagSCcheck = DeleteCloudObjStoreFile(scCloudTempFilelist, out logMsg, out tipMsg);
                    if (!flagSCcheck)
                    {
                        // The messages are appended. If both sources fail, the text is the source
                        // "1" failures followed by the source "2" failures; if only this source
                        // fails, the temporaries start out empty.
                        tempTipMsg += tipMsg;
                        tempLogMsg += logMsg;
                    }
                }

                // Groups with no rows keep their flag true, so only a group that was actually
                // called can cause a failure.
                if ((!flagKDcheck) || (!flagSCcheck))
                {              
                    GUtility.WriteOparetionLog(tempLogMsg);
                    GUtility.ShowErrorMessage(tempTipMsg, tempLogMsg);
                }
                else
                {
                    GUtility.ShowSuccessMessage(GUtility.DisText(369));//"删除成功！"
                    // The after-delete message is sent only when everything succeeds, while the
                    // RefreshInfo call below runs in both cases.
                    GUtility.SendOpMessage("After_DeleteCloudHand_File");//刷新
                }
                // Reloads both sources on the current thread; RefreshInfo catches its own
                // exceptions, so they never reach the catch below.
                RefreshInfo();

                #endregion
            }
            catch (Exception ex) { GUtility.ShowErrorMessage(GUtility.DisText(387), ex.Message.ToString()); }//"账套恢复处理错误"
            finally
            {
                GUtility.SendOpMessage("Hide_CloudHandBakList_Loading");
            }
        }
        /// <summary>
        /// 批量删除KD二开的文件
        /// </summary>
        /// <param name="tempFilelist"></param>
        /// <param name="logMsg"></param>
        /// <param name="tipMsg"></param>
        /// <returns></returns>
        private bool DeleteKDCloudFile(List<CloudHandFileInfo> tempFilelist, out string logMsg, out string tipMsg)
        {
            // Returns false if any file fails, yet still attempts every file in the list.
            string KDCloudToken = string.Empty;

            #region K3云Token
            // When the token comes back empty, the out messages from the token request are the
            // ones the caller reports.
            KDCloudToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out logMsg, out tipMsg);
            if (string.IsNullOrEmpty(KDCloudToken))
            {
                return false;
            }
            #endregion

            #region 发送删除文件的结果
            bool result = true;
            foreach (CloudHandFileInfo item in tempFilelist)
            {
                // logMsg is reset for each file, so after the loop it holds only the last file's
                // message; per-file failure text builds up in tipMsg instead.
                logMsg = string.Empty;
                Dictionary<string, string> desPara = new Dictionary<string, string>();
                desPara.Add("access_token", KDCloudToken);
                desPara.Add("file_id", item.File_ID);
                desPara.Add("uid", GUtility.LoginUID);

                bool bolKDResult = Kingdee.DRAVEZA.MobAppSer.KCloud.DRAVEZACloudPassOPT.KDriveDelFile(desPara, out logMsg);
                if (!bolKDResult)
                {
                    result = false;
                    // Builds a comma-terminated list: two failures with IDs a and b give "a,b,",
                    // which RefreshInfo later passes to the list fetches.
                    m_CheckFile = m_CheckFile + item.File_ID + ",";
                    // tipMsg starts with whatever the token request returned and gains one line
                    // per failed file, each line ending with a carriage return.
                    tipMsg = tipMsg + string.Format(GUtility.DisText(386), item.SFileName) + logMsg + "\r";
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// 批量删除KIS的文件
        /// </summary>
        /// <param name="tempFilelist"></param>
        /// <param name="logMsg"></param>
        /// <param name="tipMsg"></param>
        /// <returns></returns>
        private bool DeleteCloudObjStoreFile(List<CloudHandFileInfo> tempFilelist,out string logMsg,out string tipMsg)
        {
            // Unlike the source "1" path, all files go out in one request, so a single result
            // covers the whole batch.
            logMsg = string.Empty;

            var objTokenParm = GUtility.GetUserTokenParamDic();
            string KIScloudToken = Kingdee.DRAVEZA.MobAppSer.KCloud.DRAVEZACloudPassOPT.GetDRAVEZACloudToken(objTokenParm, out logMsg, out tipMsg);
            if (string.IsNullOrEmpty(KIScloudToken))
            {
                // A token failure is written to the service log and also returned to the caller
                // through logMsg and tipMsg.
                GUtility.WriteSerLog("删除云端备份前，获取KIS云Token失败:" + logMsg);
                return false;
            }

            List<CloudObjStoreDelItem> checkList = new List<CloudObjStoreDelItem>();

            foreach (var item in tempFilelist)
            {
                // Both account fields take SFileName, and key carries FileKey, the same value used
                // to download this source.
                CloudObjStoreDelItem dObject = new CloudObjStoreDelItem
                {
                    acct_name = (item.SFileName),
                    acct_number = item.SFileName,
                    key = item.FileKey       //  数据中心key                   
                };
                checkList.Add(dObject);
            }

            Dictionary<string, string> objDelpara = new Dictionary<string, string>();
            objDelpara.Add("Tid", GUtility.OrgID);
            objDelpara.Add("Pid", GUtility.PID);
            objDelpara.Add("Token", KIScloudToken);
            objDelpara.Add("Uid", GUtility.LoginUID);


            // The rows are sent as a JSON array of CloudObjStoreDelItem under the name "List";
            // DeleteFileCommon uses the returned bool as flagSCcheck.
            return DRAVEZACloudPassOPT.CloudObjStoreBakDelete(objDelpara, "List", JsonConvert.SerializeObject(checkList), out logMsg);
        }

        #endregion

        #region 属性
        /// <summary>
        /// The starting text matches the zero-file state and is shown until the first refresh.
        /// </summary>
        private string m_SelectInfo = "已选中0个账套文件/共0个账套文件";
        private List<CloudHandFileInfo> m_FileInfoList = new List<CloudHandFileInfo>();
        private int m_CloudStoreValue;
        private string m_CloudStoreInfor;
        /// <summary>
        /// Holds comma-terminated File_IDs of failed source "1" deletions. DeleteKDCloudFile
        /// appends to it, while DeleteFileCommon and RefreshInfo clear it.
        /// </summary>
        private string m_CheckFile = string.Empty;

        public string SelectInfo
        {
            get { return m_SelectInfo; }
            set
            {
                if (m_SelectInfo == value)
                    return;
                var oldValue = m_SelectInfo;
                m_SelectInfo = value;
                // With broadcast set to true, MVVM Light also sends a PropertyChangedMessage
                // holding the old and new values through the messenger.
                RaisePropertyChanged(() => SelectInfo, oldValue, value, true);
            }
        }

        public List<CloudHandFileInfo> FileInfoList
        {
            get { return m_FileInfoList; }
            set
            {
                // The check compares references, so adding or removing rows in the current list
                // raises nothing; only assigning a different list instance does.
                if (m_FileInfoList == value)
                    return;
                var oldValue = m_FileInfoList;
                m_FileInfoList = value;
                RaisePropertyChanged(() => FileInfoList, oldValue, value, true);
            }
        }

        public int CloudStoreValue
        {
            get { return m_CloudStoreValue; }
            set
            {
                // LoadCloudStoreValue sets this to a truncated percentage of 30.
                if (m_CloudStoreValue == value)
                    return;
                var oldValue = m_CloudStoreValue;
                m_CloudStoreValue = value;
                RaisePropertyChanged(() => CloudStoreValue, oldValue, value, true);
            }
        }

        public string CloudStoreInfor
        {
            get { return m_CloudStoreInfor; }
            set
            {
                // The field has no initializer, so the value is null until the first refresh.
                if (m_CloudStoreInfor == value)
                    return;
                var oldValue = m_CloudStoreInfor;
                m_CloudStoreInfor = value;
                RaisePropertyChanged(() => CloudStoreInfor, oldValue, value, true);
            }
        }
        #endregion
    }
}
