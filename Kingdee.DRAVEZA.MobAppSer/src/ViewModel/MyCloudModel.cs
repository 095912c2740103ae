/*
 * Backs the cloud-disk backup window: it lists the account backup files held on the cloud disk,
 * tracks which ones are ticked, and deletes them or hands them to a download window. Loading runs
 * RefreshInfo on a pooled thread through a delegate's BeginInvoke, between show-loading and
 * hide-loading messages. DeleteFile gets an organisation token, deletes each ticked file and then
 * refreshes the list. The IDs whose delete failed are kept in m_CheckFile just long enough for
 * RefreshInfo to tick them again. Closing removes the model's messenger subscriptions and its
 * locator entry.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.Common;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

using UK = Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 描述：在线账套管理对象
    /// 业务：1.加载账套文件列表
    /// </summary>
    public class MyCloudModel : ViewModelBase
    {
        public MyCloudModel()
        {
            // The commands are built before the view can bind to them, and the CleanupNotification
            // subscription lets a global cleanup message run Cleanup on this instance.
            BingMyCloudCommand();
            Messenger.Default.Register<CleanupNotification>(this, (msg) => this.Cleanup());
        }

        #region 【显示字段属性】

        /// <summary>
        /// Comma-terminated list of file IDs whose delete failed, for example "a1,b2,". It is empty
        /// except during DeleteFile's refresh, where RefreshInfo looks for each file ID followed by
        /// a comma.
        /// </summary>
        string m_CheckFile = string.Empty;
        /// <summary>
        /// 已选择 XX 账套文件/共 XX 账套文件
        /// </summary>
        string m_SelectInfo = "已选中0个账套文件/共0个账套文件";
        public string SelectInfo
        {
            get { return m_SelectInfo; }
            set
            {
                if (m_SelectInfo != value)
                {
                    var oldValue = m_SelectInfo;
                    m_SelectInfo = value;
                    // Passing true as the broadcast flag also sends the old and new values through
                    // the messenger as a property-changed message, the same as in the other
                    // setters.
                    RaisePropertyChanged("SelectInfo", oldValue, value, true);
                }
            }
        }

        string m_ChkCount = "0";
        public string ChkCount
        {
            get { return m_ChkCount; }
            set
            {
                if (m_ChkCount != value)
                {
                    var oldValue = m_ChkCount;
                    m_ChkCount = value;
                    RaisePropertyChanged("ChkCount", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 云盘账套文件列表
        /// </summary>
        List<CloudFileInfo> m_FileInfoList = new List<CloudFileInfo>();
        public List<CloudFileInfo> FileInfoList
        {
            get { return m_FileInfoList; }
            set
            {
                // The setter compares references only, so ticking items inside the list raises
                // nothing; a refresh must assign a new list to notify the view.
                if (m_FileInfoList != value)
                {
                    var oldValue = m_FileInfoList;
                    m_FileInfoList = value;
                    RaisePropertyChanged("FileInfoList", oldValue, value, true);
                }
            }
        }

        bool m_DelEnabled = true;
        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool DelEnabled
        {
            get { return m_DelEnabled; }
            set
            {
                if (m_DelEnabled != value)
                {
                    var oldValue = m_DelEnabled;
                    m_DelEnabled = value;
                    RaisePropertyChanged("DelEnabled", oldValue, value, true);
                }
            }
        }
        #endregion

        #region 【绑定命令】
        /// <summary>
        /// 账户设置命令
        /// </summary>
        public RelayCommand AcctUserSetCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 加载命令
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 全选命令
        /// </summary>
        public RelayCommand<RoutedEventArgs> SelectAllClickCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        public RelayCommand DeleteFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 下载命令
        /// </summary>
        public RelayCommand DownLoadCommand
        {
            get;
            private set;
        }
        #endregion

        #region 【绑定命令的执行方法】


        /// <summary>
        /// Delete and download can run only while CanConnectInternet returns true; the other three
        /// commands can always run.
        /// </summary>
        private void BingMyCloudCommand()
        {
            //加载事件
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);

            //关闭事件
            ClosingCommand = new RelayCommand(() => Closing(), () => true);

            //全选事件
            SelectAllClickCommand = new RelayCommand<RoutedEventArgs>(arg => SelectAllClick(arg), arg => true);

            //删除
            DeleteFileCommand = new RelayCommand(() => DeleteFile(), () => CanConnectInternet());

            //下载
            DownLoadCommand = new RelayCommand(() => ShowDownLoad(), () => CanConnectInternet());
        }

        /// <summary>
        /// 显示加载状态并刷新列表
        /// </summary>
        private bool MyCloudInforLoading()
        {
            // Runs on the pooled thread started by CallAsyncMyCloudInforLoading. The matching hide
            // message comes from the completion callback after RefreshInfo returns, whatever
            // RefreshInfo found.
            ViewModelHelper.SendOpMessage("SHOW_MYCLOUD_LOADING");
            RefreshInfo();
            return true;
        }

        /// <summary>
        /// 如果连结金蝶云服务器异常，弹提示 返回false给界面，不能进行后继操作
        /// </summary>
        /// <returns></returns>
        public bool CanConnectInternet()
        {
            // When the cloud check fails, this predicate also shows a message box, so evaluating
            // it has a visible side effect.
            if (GUtility.IsConnectInternet())
            {
                return true;
            }
            else
            {
                GUtility.ShowOKMessage("连接金蝶云服务器异常，请检查您的网络！");
                return false;
            }
        }

        #region 全选操作
        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="e"></param>
        private object SelectAllClick(RoutedEventArgs e)
        {

            // The event source must be the header CheckBox, and every listed file takes its
            // checked state. Example: with 5 files, ticking gives a text of 5 selected out of 5,
            // and unticking gives 0 out of 5.
            System.Windows.Controls.CheckBox ck = (System.Windows.Controls.CheckBox)e.Source;
            for (int i = 0; i < FileInfoList.Count; i++)
            {
                CloudFileInfo fis = FileInfoList[i];
                fis.fileChk = ck.IsChecked.Value;
            }
            int fileCount = FileInfoList.Count;
            if (ck.IsChecked == false)
                fileCount = 0;
            SelectInfo = "已选中" + fileCount.ToString() + "个账套文件/共" + FileInfoList.Count.ToString() + "个账套文件";
            return null;
        }
        #endregion

        #region 关闭事件
        private object Closing()
        {
            // Drops the three notification subscriptions from the shared messenger and removes the
            // model from the locator, so the closed window's model stops receiving messages.
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.MyCloudModel);
            return null;
        }
        #endregion

        #region 打开下载窗体
        /// <summary>
        /// 打开下载窗体
        /// </summary>
        private object ShowDownLoad()
        {
            try
            {
                //取选中的文件列表
                List<CloudFileInfo> fileInfoList = GetCheckedFiles();
                if (fileInfoList.Count == 0)
                {
                    GUtility.ShowOKMessage("没有可以下载的账套文件！");
                    return null;
                }
                // The ticked files go to the download window as the message payload; any exception
                // in this method is swallowed without a prompt.
                ViewModelHelper.SendOpMessage<object>(fileInfoList, "SHOW_KCLOUDDOWNLOADWINDOW");

            }
            catch
            {
                // 屏蔽下载失败提示
            }
            return null;
        }
        #endregion

        #region 加载事件
        private object Loaded()
        {
            // Delete is enabled again on every load, before the list is fetched in the background.
            DelEnabled = true;
            CallAsyncMyCloudInforLoading();
            return null;
        }

        #region 刷新账套云盘备份文件列表数据
        /// <summary>
        /// 刷新账套云盘备份文件列表数据
        /// </summary>
        private void RefreshInfo()
        {
            try
            {
                //获取云盘备份文件列表
                string sMsg = string.Empty;
                bool isIgnoreErr = false;
                // The dictionary must contain a FileList entry holding a JSON array of objects
                // with name, size and file_id. A missing key or field throws, and the catch below
                // then returns, leaving the previous list unchanged.
                Dictionary<string, string> retDic = GUtility.BizExtend.GetCloudDiskOrgFolder(out isIgnoreErr, out sMsg);
                int delCount = 0;
                int fileCount = 0;
                if (retDic != null)
                {
                    if (retDic["FileList"] != "" && retDic["FileList"] != "[]")
                    {
                        JArray jsonArr = (JArray)JsonConvert.DeserializeObject(retDic["FileList"].ToString());
                        CloudFileInfo model = new CloudFileInfo();
                        List<CloudFileInfo> retList = new List<CloudFileInfo>();
                        for (int i = 0; i < jsonArr.Count; i++)
                        {
                            model = new CloudFileInfo();
                            model.SFileName = jsonArr[i]["name"].ToString();
                            model.SFileSize = jsonArr[i]["size"].ToString();
                            model.DisFileSize = GetFileSizeOfM(jsonArr[i]["size"].ToString());
                            model.File_ID = jsonArr[i]["file_id"].ToString();
                            // Files whose delete just failed are ticked again and counted. For
                            // example, after 2 of 7 deletes fail, the list shows 7 files with 2 of
                            // them ticked.
                            if (m_CheckFile.IndexOf(model.File_ID + ",") >= 0)
                            {
                                model.fileChk = true;
                                delCount++;
                            }
                            else
                            {
                                model.fileChk = false;
                            }
                            retList.Add(model);
                        }
                        FileInfoList = retList;
                        SelectInfo = "已选中" + delCount.ToString() + "个账套文件/共" + jsonArr.Count.ToString() + "个账套文件";

                    }
                    else
                    {
                        FileOperatorDAL.WriteManageLog("云盘备份文件共0个" + sMsg);
                        FileInfoList = new List<CloudFileInfo>();
                        SelectInfo = "已选中0个账套文件/共0个账套文件";
                        // After a short pause, sMsg is shown only when isIgnoreErr is true and
                        // there is text to show.
                        Thread.Sleep(500);
                        if (isIgnoreErr && !string.IsNullOrEmpty(sMsg))
                        {
                            GUtility.ShowOKMessage(sMsg);
                        }
                    }
                }
                else
                {
                    // A null dictionary means the cloud folder could not be read; only the log is
                    // written, and the list keeps its previous contents.
                    if (!string.IsNullOrEmpty(sMsg))
                        FileOperatorDAL.WriteManageLog("获取云盘目录失败" + sMsg);
                }
            }
            catch
            {
                return;
            }
        }
        #endregion

     
        #region 云盘获取的文件大小转换为M的字符串
        private string GetFileSizeOfM(string fileSizeStr)
        {
            if (string.IsNullOrEmpty(fileSizeStr))
                return "0M";
            // Integer division gives whole megabytes, and any remainder rounds the value up.
            // Example: 1572864 bytes divides to 1 with 524288 left over, giving "2M"; exactly
            // 1048576 bytes gives "1M". A size that is not numeric throws.
            long FileSize = long.Parse(fileSizeStr);
            double sizeOfM=FileSize/1048576;
            if ((FileSize - sizeOfM * 1048576) > 0)//不等于0，则需要+1
            {
                sizeOfM++;
            }
            return Math.Round(sizeOfM,2).ToString()+"M";
        }
        #endregion
        #endregion

        #region 取选中的文件
        private List<CloudFileInfo> GetCheckedFiles()
        {
            List<CloudFileInfo> delFile = new List<CloudFileInfo>();
            // Returns a new list holding the ticked item objects in list order; an empty result
            // means nothing is selected.
            for (int i = 0; i < FileInfoList.Count; i++)
            {
                if (this.FileInfoList[i].fileChk == true)
                {
                    delFile.Add(this.FileInfoList[i]);
                }
            }
            return delFile;
        }
        #endregion

        #region 删除事件
        private object DeleteFile()
        {
            List<CloudFileInfo> delFile = GetCheckedFiles();
            if (delFile.Count == 0)
            {
                GUtility.ShowOKMessage("没有可删除的文件！");
                return null;
            }
            // Any answer other than Yes cancels without touching the cloud disk.
            MessageBoxResult result = GUtility.ShowQuestionMessage("是否删除云盘账套备份文件，删除后将无法恢复，请确认？", false);
            if (result != MessageBoxResult.Yes)
            {
                return null;
            }
            int delCount = 0;
            try
            {
                //禁用和允许按钮的点击
                DelEnabled = false;
                string sErr = string.Empty;
                string errMsg = string.Empty;
                string tmpLoginUID = string.Empty;
                // 1.verify token
                m_CheckFile = string.Empty;
                ViewModelHelper.SendOpMessage("ACCT_WAITING");
                // One token is fetched up front and reused for every file. If it comes back empty,
                // the error is logged and shown, the cursor and delete button are restored, and
                // nothing is deleted.
                string token = UK.DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(),out tmpLoginUID, out errMsg);
                if (string.IsNullOrEmpty(token))
                {
                    // get new token failed
                    GUtility.WriteOparetionLog(tmpLoginUID);
                    GUtility.ShowErrorMessage(errMsg, tmpLoginUID);

                    ViewModelHelper.SendOpMessage("ACCT_COMMON");
                    DelEnabled = true;
                    return null;
                }

                // 2.call Delete
                bool blDelSucc = true;

                Dictionary<string, string> postDic = null;
                for (int i = 0; i < delFile.Count; i++)
                {
                    errMsg = string.Empty;
                    // 调用金蝶云盘接口                    
                    postDic = new Dictionary<string, string>()
                                {
                                    {"access_token", token},
                                    {"file_id",delFile[i].File_ID},
                                    {"uid",GUtility.LoginUID}
                                };

                    // A failed delete does not stop the loop: the file ID goes into m_CheckFile,
                    // the reason is appended to sErr, and delCount counts failures, not successes.
                    if (!(UK.DRAVEZACloudPassOPT.KDriveDelFile(postDic, out errMsg)))
                    {
                        blDelSucc = false;
                        m_CheckFile = m_CheckFile + delFile[i].File_ID + ",";
                        sErr = sErr + "删除文件【" + delFile[i].SFileName + "】失败：" + errMsg + "\r";
                        delCount++;
                    }
                }
                // RefreshInfo runs synchronously here, after a short pause, and m_CheckFile is
                // emptied as soon as it has been used to tick the failed files again.
                Thread.Sleep(500);
                //刷新列表
                RefreshInfo();
                m_CheckFile = string.Empty;
                
                // ChkCount ends as the number of failed deletes, or 0 when every delete succeeded;
                // AFTER_DELCLOUDFILE is sent only on full success.
                if (!blDelSucc)
                {
                    ChkCount = delCount.ToString();
                    GUtility.ShowOKMessage(sErr);
                }
                else
                {
                 
                    ChkCount = "0";
                    GUtility.ShowOKMessage("删除成功");
                    ViewModelHelper.SendOpMessage("AFTER_DELCLOUDFILE");
                }


                ViewModelHelper.SendOpMessage("ACCT_COMMON");
                DelEnabled = true;
                return null;
            }
            catch (Exception ex)
            {
                // On an exception, ChkCount reports the failures counted so far, and the normal
                // cursor message is sent before the error is shown.
                ChkCount = delCount.ToString();
                ViewModelHelper.SendOpMessage("ACCT_COMMON");
                GUtility.ShowErrorMessage("删除文件出错", ex.Message.ToString());
                return null;
            }
        }
        #endregion

        #region 异步调用加载执行信息
        public delegate bool AsyncMyCloudInforLoading();

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <returns></returns>
        private bool CallAsyncMyCloudInforLoading()
        {
            // BeginInvoke runs MyCloudInforLoading on a thread-pool thread, passing the delegate
            // itself as state, and calls LoadMyCloudInforBackMethod when it finishes.
            AsyncMyCloudInforLoading myDel = new AsyncMyCloudInforLoading(MyCloudInforLoading);

            myDel.BeginInvoke(new AsyncCallback(LoadMyCloudInforBackMethod), myDel);
            return true;
        }

        /// <summary>
        /// 异步回调方法
        /// </summary>
        /// <param name="ar"></param>
        private void LoadMyCloudInforBackMethod(IAsyncResult ar)
        {
            // Runs on the worker thread and ends the loading display that MyCloudInforLoading
            // started.
            ViewModelHelper.SendOpMessage("HIDE_MYCLOUD_LOADING");

        }
        #endregion
        #endregion
    }
}
