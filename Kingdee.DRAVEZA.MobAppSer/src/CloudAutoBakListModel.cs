/*
 * Lists the cloud automatic backup files and lets the user select, download or delete them, singly
 * or in a batch. Loading runs through the delegate's BeginInvoke. The worker sends the
 * show-loading message and fills FileInfoList through RefreshInfo, then the completion callback
 * sends the hide-loading message. Check-all and button-visibility changes arrive from child view
 * models as NotificationMessage<bool> and are applied to every item in FileInfoList. Single and
 * batch actions each funnel into one shared download or delete method, and their CanExecute goes
 * through CanConnectInternet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class CloudAutoBakListModel : ParentViewModel
    {
        /// <summary>
        /// Commands are bound before the messenger registrations. The CleanupNotification handler
        /// calls Cleanup, while Closing unregisters only the NotificationMessage&lt;bool&gt; type.
        /// </summary>
        public CloudAutoBakListModel()
        {
            BingCloudAutoBakListCommand();

            Messenger.Default.Register<CleanupNotification>(this, msg =>
            {
                Cleanup();
            });

            Messenger.Default.Register<NotificationMessage<bool>>(this, OnNotificationMessage);
        }

        string m_CheckFile = string.Empty;
        /// <summary>
        /// Summary text of selected count over total count; it is rewritten only by SelectAllClick
        /// and RefreshInfo.
        /// </summary>
        public string SelectInfo
        {
            get { return m_SelectInfo; }
            set
            {
                if (m_SelectInfo == value)
                {
                    return;
                }
                string oldValue = m_SelectInfo;
                m_SelectInfo = value;
                RaisePropertyChanged("SelectInfo", oldValue, value, true);
            }
        }
        string m_SelectInfo = "已选中0个账套文件/共0个账套文件";

        /// <summary>
        /// A reload replaces the whole list rather than changing it in place. The setter then
        /// raises PropertyChanged and, through the final true argument, broadcasts the old and new
        /// lists over the messenger.
        /// </summary>
        List<CloudAutoBakFileInfo> m_FileInfoList = new List<CloudAutoBakFileInfo>();
        public List<CloudAutoBakFileInfo> FileInfoList
        {
            get { return m_FileInfoList; }
            set
            {
                if (m_FileInfoList == value)
                {
                    return;
                }
                List<CloudAutoBakFileInfo> oldValue = m_FileInfoList;
                m_FileInfoList = value;
                RaisePropertyChanged("FileInfoList", oldValue, value, true);
            }
        }

        public RelayCommand AcctUserSetCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand DeleteFileCommand { get; private set; }
        public RelayCommand DownLoadCommand { get; private set; }
        public RelayCommand<CloudAutoBakFileInfo> ToSingleDownloadCloudDiskBakCommand { get; private set; }
        public RelayCommand<CloudAutoBakFileInfo> ToSingleDeleteCloudDiskBakCommand { get; private set; }

        /// <summary>
        /// Each download and delete command uses CanConnectInternet as its CanExecute, so while
        /// offline the command is disabled. Each time that check is evaluated it shows the
        /// network-required message.
        /// </summary>
        private void BingCloudAutoBakListCommand()
        {
            LoadedCommand = new RelayCommand(() =>
            {
                Loaded();
            });

            ClosingCommand = new RelayCommand(() =>
            {
                Closing();
            });

            DeleteFileCommand = new RelayCommand(() =>
            {
                BatchDeleteFile();
            }, () => CanConnectInternet());

            DownLoadCommand = new RelayCommand(() =>
            {
                ShowDownLoad();
            }, () => CanConnectInternet());

            ToSingleDownloadCloudDiskBakCommand = new RelayCommand<CloudAutoBakFileInfo>((arg) =>
            {
                ShowSingleDownLoad(arg);
            }, (arg) => { return CanConnectInternet(); });

            ToSingleDeleteCloudDiskBakCommand = new RelayCommand<CloudAutoBakFileInfo>((arg) =>
            {
                SingleDeleteFile(arg);
            }, (arg) => { return CanConnectInternet(); });

        }

        private void Loaded()
        {
            CallAsyncCloudAutoBakListLoading();
        }

        /// <summary>
        /// 来自子VM传过来的消息通知的处理
        /// </summary>
        private void OnNotificationMessage(NotificationMessage<bool> msg)
        {
            // The bool is read by casting to GenericMessage<bool>, the base class of
            // NotificationMessage<bool>. Any exception in a handler is swallowed by the empty
            // catch, which can leave the list partly updated with no message.
            try
            {
                switch (msg.Notification)
                {
                    case "CheckAll_CloudAuto_BakList":
                        bool check = ((GenericMessage<bool>)msg).Content;
                        SelectAllClick(check);
                        break;
                    case "CloudAuto_SetOpBtnsVisible":
                        bool visi = ((GenericMessage<bool>)msg).Content;
                        SetOpBtnsVisible(visi);
                        break;               
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 异步数据处理
        /// </summary>
        private void CallAsyncCloudAutoBakListLoading()
        {
            // CloudAutoBakListLoading runs off the calling thread, and
            // LoadCloudAutoBakListBackMethod is invoked when it ends.
            AsyncDealCommonVoid caculateCompute = new AsyncDealCommonVoid(CloudAutoBakListLoading);
            caculateCompute.BeginInvoke(new AsyncCallback(LoadCloudAutoBakListBackMethod), caculateCompute);
        }

        private void LoadCloudAutoBakListBackMethod(IAsyncResult ar)
        {
            // The completion callback also runs when RefreshInfo throws, so the loading indicator
            // is hidden in that case too.
            GUtility.SendOpMessage("Hide_CloudAutoBakList_Loading");
        }

        private void CloudAutoBakListLoading()
        {
            GUtility.SendOpMessage("Show_CloudAutoBakList_Loading");
            RefreshInfo();
        }

        /// <summary>
        /// 判断是否能连接到外网
        /// </summary>
        public bool CanConnectInternet()
        {
            if (GUtility.IsConnectInternet())
                return true;
            GUtility.ShowOKMessage(GUtility.DisText(491)/**有网络才可操作噢，请联网重试~**/); return false;
        }

        /// <summary>
        /// 设置操作按钮是否可见
        /// </summary>
        private void SetOpBtnsVisible(bool visi)
        {
            // False maps to Collapsed rather than Hidden, so hidden buttons take no layout space.
            for (int j = 0; j < this.FileInfoList.Count; j++)
            {
                this.FileInfoList[j].OpBtnsVisi = visi ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 全选账套文件
        /// </summary>
        private void SelectAllClick(bool checkAll)
        {
            for (int j = 0; j < this.FileInfoList.Count; j++)
            {
                this.FileInfoList[j].FileChk = checkAll;
            }
            // The selected count comes from the flag, not from counting FileChk. With 5 files,
            // checking all gives 已选中5个账套文件/共5个账套文件 and unchecking gives 已选中0个账套文件/共5个账套文件.
            int selectnum = this.FileInfoList.Count;
            if (!checkAll)
            {
                selectnum = 0;
            }
            this.SelectInfo = string.Format("已选中{0}个账套文件/共{1}个账套文件", selectnum, this.FileInfoList.Count);
        }

        /// <summary>
        /// BeforeClosing runs first; then this instance stops receiving bool notifications and is
        /// removed from SimpleIoc.
        /// </summary>
        private void Closing()
        {
            BeforeClosing();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<NotificationMessage<bool>>(this);
            SimpleIoc.Default.Unregister<CloudAutoBakListModel>();
        }

        /// <summary>
        /// Wraps one file key in a list so single and batch downloads share ShowDownLoadCommon.
        /// </summary>
        private void ShowSingleDownLoad(CloudAutoBakFileInfo fileInfo)
        {
            List<string> tempFilelist = new List<string>();
            tempFilelist.Add(fileInfo.FileKey);
            ShowDownLoadCommon(tempFilelist);
        }

        private void ShowDownLoad()
        {
            List<string> tempFilelist = GetCheckedDownloadFiles();
            ShowDownLoadCommon(tempFilelist);
        }

        private void ShowDownLoadCommon(List<string> tempFilelist)
        {
            try
            {
                // An empty selection is reported and nothing is downloaded. Exceptions from the
                // download call are swallowed by the empty catch.
                if (tempFilelist.Count == 0)
                {
                    GUtility.ShowOKMessage("没有可以下载的账套文件！"); return;
                }
                AcctGUtility.ToDownloadCloudObjStoreBak(tempFilelist, "1");

            }
            catch
            {
            }
        }

        private void RefreshInfo()
        {
            // The selection text restarts at zero of the new total; for example, 3 files gives
            // 已选中0个账套文件/共3个账套文件.
            this.FileInfoList = AcctGUtility.GetCloudAutoBakList();
            SelectInfo = string.Format("已选中{0}个账套文件/共{1}个账套文件", 0, this.FileInfoList.Count);
        }

        /// <summary>
        /// Downloads need only each checked item's FileKey, while GetCheckedDeleteFiles passes
        /// whole CloudAutoBakFileInfo objects.
        /// </summary>
        private List<string> GetCheckedDownloadFiles()
        {
            List<string> tempFilelist = new List<string>();
            for (int i = 0; i < this.FileInfoList.Count; i++)
            {
                if (this.FileInfoList[i].FileChk)
                {
                    tempFilelist.Add(this.FileInfoList[i].FileKey);
                }
            }
            return tempFilelist;
        }

        private List<CloudAutoBakFileInfo> GetCheckedDeleteFiles()
        {
            List<CloudAutoBakFileInfo> tempFilelist = new List<CloudAutoBakFileInfo>();
            for (int i = 0; i < this.FileInfoList.Count; i++)
            {
                if (this.FileInfoList[i].FileChk)
                {
                    tempFilelist.Add(this.FileInfoList[i]);
                }
            }
            return tempFilelist;
        }

        /// <summary>
        /// Wraps one item in a list so single and batch deletion share DeleteFileCommon.
        /// </summary>
        private void SingleDeleteFile(CloudAutoBakFileInfo fileInfo)
        {
            List<CloudAutoBakFileInfo> tempFilelist = new List<CloudAutoBakFileInfo>();
            tempFilelist.Add(fileInfo);
            DeleteFileCommon(tempFilelist);
        }

        private void BatchDeleteFile()
        {
            List<CloudAutoBakFileInfo> tempFilelist = GetCheckedDeleteFiles();
            DeleteFileCommon(tempFilelist);
 
        }

        /// <summary>
        /// The show-loading message is sent before the empty check. The finally block sends the
        /// hide message on every exit: an empty list, a cancelled question, success, failure or an
        /// exception.
        /// </summary>
        private void DeleteFileCommon(List<CloudAutoBakFileInfo> tempFilelist)
        {
            try
            {
                GUtility.SendOpMessage("Show_CloudAutoBakList_Loading");

                if (tempFilelist.Count == 0)
                {
                    GUtility.ShowOKMessage("没有可删除的文件！"); return;
                }

                // Deletion goes ahead only on an explicit Yes; any other answer returns without a
                // message.
                MessageBoxResult deleteResult = GUtility.ShowQuestionMessage("删除云端备份后将不可恢复，确认要删除吗？", false);
                if (deleteResult != MessageBoxResult.Yes) return;

                string errmsg = string.Empty;
                // On success the list is reloaded in the background.
                // After_DeleteCloudAutoBakList_File is sent after both success and failure, but
                // not after an empty list or a cancel.
                bool bRet = AcctGUtility.ToDeleteCloudAutoBak(tempFilelist, out errmsg);
                if (bRet)
                {
                    GUtility.ShowOKMessage("删除成功！"); CallAsyncCloudAutoBakListLoading();
                }
                else
                {
                    GUtility.ShowErrorMessage("删除失败，请查看详情！", errmsg);
                }
                GUtility.SendOpMessage("After_DeleteCloudAutoBakList_File");

            }
            catch
            {

            }
            finally
            {
                GUtility.SendOpMessage("Hide_CloudAutoBakList_Loading");
            }

        }

    }
}
