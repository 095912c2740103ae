/*
 * Backs the account backup management window, which has manual, local automatic and cloud
 * automatic tabs. Most commands send a GUtility.SendOpMessage, often carrying the clicked account,
 * to open another window and then reload a list; a few open help pages in the browser. Loading
 * fills HandBakAcctList off the UI thread, with show and hide loading messages around the work.
 * Switching tabs reloads the manual list or the cloud auto-backup list. Five cloud and help
 * commands use CanConnectInternet as their CanExecute.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ManBakAcctModel : ParentViewModel
    {
        public ManBakAcctModel()
        {
            BingManBakAcctCommand();
        }

        #region “加载”命令属性

        public RelayCommand LoadedCommand { get; private set; }

        #endregion “加载”命令属性

        #region “关闭”命令属性

        public RelayCommand ClosingCommand { get; private set; }

        #endregion “关闭”命令属性

        #region “手动备份”命令属性

        public RelayCommand<AcctManInfo> ToHandBakCommand { get; private set; }

        #endregion “手动备份”命令属性

        #region “本地自动备份”命令属性

        public RelayCommand<AcctManInfo> LocalAutoBakSetCommand { get; private set; }

        #endregion “本地自动备份”命令属性

        #region “查看自动备份文件”命令属性

        public RelayCommand<AcctManInfo> ToShowAutoBackupFileCommand { get; private set; }

        #endregion “查看自动备份文件”命令属性

        #region “云同步”命令属性

        public RelayCommand<AcctManInfo> ToCloudHandBakCommand { get; private set; }

        #endregion “云同步”命令属性

        #region “云端备份”命令属性

        public RelayCommand<CloudAutoAcctInfo> CloudAutoBackupSetCommand { get; private set; }

        #endregion “云端备份”命令属性

        #region “打开云备份列表”命令属性

        public RelayCommand OpenCloudHandBakListCommand { get; private set; }

        /// <summary>
        /// Used as CanExecute for the cloud and help commands, run when their button is clicked;
        /// a false result shows the message box.
        /// </summary>
        public bool CanConnectInternet()
        {
            if (GUtility.IsConnectInternet())
            {
                return true;
            }
            // Every call made while offline shows the message box again.
            GUtility.ShowOKMessage(GUtility.DisText(491));
            return false;
        }

        #endregion “打开云备份列表”命令属性

        #region “打开云自动备份列表”命令属性

        public RelayCommand OpenCloudAutoBakListCommand { get; private set; }

        #endregion “打开云自动备份列表”命令属性

        #region “切换TabControl”命令属性

        public RelayCommand<SelectionChangedEventArgs> ManBakSelectionChangedCommand { get; private set; }

        #endregion “切换TabControl”命令属性

        #region “查看自动备份规则”命令属性

        public RelayCommand ToShowCloudAutoBakRuleCommand { get; private set; }

        #endregion “查看自动备份规则”命令属性

        #region “查看差异说明”命令属性

        public RelayCommand DifferenceDesCommand { get; private set; }

        #endregion “查看差异说明”命令属性

        #region “详细设置”命令属性

        public RelayCommand OpenLocalBatchAutoBakAcctSetCommand { get; private set; }

        #endregion “详细设置”命令属性

        /// <summary>
        /// Commands given CanConnectInternet refuse to run while offline. The local commands have no
        /// condition.
        /// </summary>
        private void BingManBakAcctCommand()
        {
            LoadedCommand = new RelayCommand(() =>
            {
                Loaded();
            });

            ClosingCommand = new RelayCommand(() => { Closing(); });
            ToHandBakCommand = new RelayCommand<AcctManInfo>(arg => { ToHandBak(arg); });
            LocalAutoBakSetCommand = new RelayCommand<AcctManInfo>(arg => { LocalAutoBakSet(arg); });
            ToCloudHandBakCommand = new RelayCommand<AcctManInfo>(arg => { ToCloudHandBak(arg); }, arg => CanConnectInternet());
            OpenCloudHandBakListCommand = new RelayCommand(() => { OpenCloudHandBakList(); }, () => CanConnectInternet());
            ToShowAutoBackupFileCommand = new RelayCommand<AcctManInfo>(arg => { ToShowAutoBackupFile(arg); });
            CloudAutoBackupSetCommand = new RelayCommand<CloudAutoAcctInfo>(arg => { CloudAutoBackupSet(arg); });
            ManBakSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(
                arg => { ManBak_SelectionChanged(arg); });
            OpenCloudAutoBakListCommand = new RelayCommand(() => { OpenCloudAutoBakList(); }, () => CanConnectInternet());
            ToShowCloudAutoBakRuleCommand = new RelayCommand(() => { ToShowCloudAutoBakRule(); }, () => CanConnectInternet());
            DifferenceDesCommand = new RelayCommand(() => { DifferenceDes(); }, () => CanConnectInternet());
            OpenLocalBatchAutoBakAcctSetCommand = new RelayCommand(() => { OpenLocalBatchAutoBakAcctSet(); });
        }

        #region 手动备份列表属性

        private List<AcctManInfo> m_HandBakAcctList = new List<AcctManInfo>();

        /// <summary>
        /// Replaced as a whole by LoadHandBakAcctList. The setter compares by reference, so
        /// assigning the same list instance raises no change notification.
        /// </summary>
        public List<AcctManInfo> HandBakAcctList
        {
            get
            {
                return this.m_HandBakAcctList;
            }
            set
            {
                if (this.m_HandBakAcctList == value)
                {
                    return;
                }
                List<AcctManInfo> oldValue = this.m_HandBakAcctList;
                this.m_HandBakAcctList = value;
                RaisePropertyChanged<List<AcctManInfo>>("HandBakAcctList", oldValue, value, true);
            }
        }

        #endregion 手动备份列表属性

        #region 云同步备份列表属性

        private List<CloudAutoAcctInfo> m_CloudAutoBakAcctList = new List<CloudAutoAcctInfo>();

        /// <summary>
        /// Replaced as a whole by LoadCloudBakAcctList, with the same reference-equality check as
        /// HandBakAcctList.
        /// </summary>
        public List<CloudAutoAcctInfo> CloudAutoBakAcctList
        {
            get
            {
                return this.m_CloudAutoBakAcctList;
            }
            set
            {
                if (this.m_CloudAutoBakAcctList == value)
                {
                    return;
                }
                List<CloudAutoAcctInfo> oldValue = this.m_CloudAutoBakAcctList;
                this.m_CloudAutoBakAcctList = value;
                RaisePropertyChanged<List<CloudAutoAcctInfo>>("CloudAutoBakAcctList", oldValue, value, true);
            }
        }

        #endregion 云同步备份列表属性

        /// <summary>
        /// Shared by the load command, OpenCloudHandBakList and ToCloudHandBak. It reloads only the
        /// manual list.
        /// </summary>
        private void Loaded()
        {
            CallAsyncManBakAcctLoading();
        }

        #region 手动备份页面异步加载方法

        /// <summary>
        /// 手动备份页面异步加载方法
        /// </summary>
        private void CallAsyncManBakAcctLoading()
        {
            // BeginInvoke runs ManBakAcctLoading on a thread-pool thread. When it finishes,
            // ManBakAcctBackMethod runs and sends the hide message.
            AsyncDealCommonVoid command = new AsyncDealCommonVoid(ManBakAcctLoading);
            command.BeginInvoke(ManBakAcctBackMethod, command);
        }

        /// <summary>
        /// 异步调用方法
        /// </summary>
        /// <param name="ar"></param>
        private void ManBakAcctBackMethod(IAsyncResult ar)
        {
            GUtility.SendOpMessage("Hide_ManBakAcct_Loading");
        }

        /// <summary>
        /// 手动备份页面异步加载方法
        /// </summary>
        private void ManBakAcctLoading()
        {
            // The show message is sent from the worker thread just before loading, so the show and
            // hide pair brackets LoadHandBakAcctList.
            GUtility.SendOpMessage("Show_ManBakAcct_Loading");
            LoadHandBakAcctList();
        }

        #endregion 手动备份页面异步加载方法

        #region 查看差异说明

        /// <summary>
        /// 查看差异说明
        /// </summary>
        private void DifferenceDes()
        {
            try
            {
                // The help address is built from Settings.Default.HttpPrefix. Failures to open it
                // are logged, not shown.
                GUtility.OpenURL(string.Format("{0}help.example/web/#/69?page_id=1009", Settings.Default.HttpPrefix));
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog("打开差异说明失败：" + e.Message);
            }
        }

        #endregion 查看差异说明

        #region 详细设置

        /// <summary>
        /// 打开桌面批量自动备份设置
        /// </summary>
        private void OpenLocalBatchAutoBakAcctSet()
        {
            GUtility.SendOpMessage("Show_LocalBatchAutoBakAcctSet");
        }

        #endregion 详细设置

        #region 查看自动备份规则

        /// <summary>
        /// 查看自动备份规则
        /// </summary>
        private void ToShowCloudAutoBakRule()
        {
            try
            {
                GUtility.OpenURL(string.Format("{0}help.example/web/#/68?page_id=1008", Settings.Default.HttpPrefix));
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog("打开备份规则失败：" + e.Message);
            }
        }

        #endregion 查看自动备份规则

        /// <summary>
        /// 加载手动备份账套列表
        /// </summary>
        private void LoadHandBakAcctList()
        {
            try
            {
                // On an exception the failure is logged and the previous list stays in place.
                List<AcctManInfo> acctList = AcctGUtility.LoadAcctList();
                HandBakAcctList = acctList;
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog("加载手动备份列表失败：" + e.Message);
            }
        }

        /// <summary>
        /// 加载云备份账套列表
        /// </summary>
        private void LoadCloudBakAcctList()
        {
            // Has no catch, unlike LoadHandBakAcctList, so an exception reaches the caller.
            CloudAutoBakAcctList = AcctGUtility.LoadAutoCloudBakSetList();
            return;
        }

        /// <summary>
        /// 切换到自动备份时，加载列表数据
        /// </summary>
        /// <param name="e"></param>
        private void ManBak_SelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from inner selectors, so only events whose Source
            // is the TabControl itself are handled.
            if (e.Source is TabControl)
            {
                object selTab = ((TabControl)e.Source).SelectedItem;
                if (selTab == null)
                {
                    return;
                }

                string tabName = ((TabItem)selTab).Name;
                switch (tabName)
                {
                    // Tabs are matched by TabItem.Name. The manual and local automatic tabs both
                    // reload the same manual list.
                    case "handBak":
                    case "localautoBak":
                        LoadHandBakAcctList();
                        break;

                    case "cloudautoBak":
                        // For the two partner-service account types, the user is warned and
                        // Lock_GDCloudautoBak is sent, but the cloud list still loads.
                        if (EncryptGUtility.SerAuth == ServAuthType.eWhb || EncryptGUtility.SerAuth == ServAuthType.eWhbOverTime)
                        {
                            GUtility.ShowOKMessage("Contoso伙伴通用服务账号不支持使用此功能！");
                            GUtility.SendOpMessage("Lock_GDCloudautoBak");
                        }
                        LoadCloudBakAcctList();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 打开云端备份账套备份列表信息
        /// </summary>
        private void OpenCloudHandBakList()
        {
            try
            {
                GUtility.SendOpMessage("Show_CloudHandBakList");
                Loaded();
                GUtility.WriteServerMgLog("OpenCloudHandBakList");
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(189) + ex.ToString());
            }
        }

        /// <summary>
        /// 打开云端自动备份账套备份列表信息
        /// </summary>
        private void OpenCloudAutoBakList()
        {
            try
            {
                GUtility.SendOpMessage("Show_CloudAutoBakList");
                GUtility.WriteServerMgLog("OpenCloudAutoBakList");
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(189) + ex.ToString());
            }
        }

        /// <summary>
        /// 打开账套备份列表信息
        /// </summary>
        private void ToHandBak(AcctManInfo arg)
        {
            GUtility.SendOpMessage<object>(arg, "Show_LocalAcctBak");
            LoadHandBakAcctList();
        }

        /// <summary>
        /// 本地备份账套设置
        /// </summary>
        /// <param name="arg"></param>
        private void LocalAutoBakSet(AcctManInfo arg)
        {
            GUtility.SendOpMessage<object>(arg, "Show_LocalAutoBackAcctSet");
            LoadHandBakAcctList();
        }

        /// <summary>
        /// 云备份账套设置
        /// </summary>
        /// <param name="arg"></param>
        private void CloudAutoBackupSet(CloudAutoAcctInfo arg)
        {
            // Sends the account with Show_CloudAutoBackupSet and then reloads the cloud list.
            GUtility.SendOpMessage<object>(arg, "Show_CloudAutoBackupSet");
            LoadCloudBakAcctList();
        }

        /// <summary>
        /// 打开自动备份路径，有可能用户手动修改了路径，这里加判断
        /// </summary>
        /// <param name="arg"></param>
        private void ToShowAutoBackupFile(AcctManInfo arg)
        {
            // If the stored BackPath no longer exists, GetAutoBackInfo is asked for the current
            // setting. On success its errMsg output carries JSON for a collection of AcctManInfo.
            string backPath = arg.BackPath;
            if (!Directory.Exists(backPath))
            {
                string acctid = arg.AcctNumber;
                string errMsg = string.Empty;
                if (GUtility.BizExtend.GetAutoBackInfo(acctid, out errMsg))
                {
                    ObservableCollection<AcctManInfo> data = new ObservableCollection<AcctManInfo>();
                    data = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(errMsg);
                    if (data == null)
                    {
                        GUtility.WriteSerLog(GUtility.DisText(147));
                        return;
                    }
                    foreach (AcctManInfo i in data)
                    {
                        // The last entry in the collection wins. An entry with an empty BackPath
                        // falls back to the default save path.
                        backPath = string.IsNullOrEmpty(i.BackPath) ? AcctGUtility.GetAcctSavePath("BKPath") : i.BackPath;
                    }
                }
            }
            // The folder is opened in Explorer only if the final path exists; otherwise the error
            // message names that path.
            if (Directory.Exists(backPath))
            {
                Process.Start("explorer.exe", backPath);
            }
            else
            {
                GUtility.ShowErrorMessage(string.Format("本地自动备份目录不存在:{0}：", backPath));
            }
        }

        /// <summary>
        /// 打开账套云备份
        /// </summary>
        /// <param name="arg"></param>
        private void ToCloudHandBak(AcctManInfo arg)
        {
            GUtility.SendOpMessage<object>(arg, "Show_CloudHandBak");
            Loaded();
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        private void Closing()
        {
            // There is no messenger registration here to undo, only this type's SimpleIoc
            // registration.
            BeforeClosing();

            SimpleIoc.Default.Unregister<ManBakAcctModel>();
        }
    }
}
