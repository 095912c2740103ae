/*
 * Lists the EIDs open to the current organization and switches the organization to a chosen one.
 * LoadedCommand clears the list and starts a background load: it sends SHOW_CHANGEEID_LOADING,
 * gets a token, queries EIDs by organization name and fills ChangeEIDInfoList, and the completion
 * callback sends HIDE_CHANGEEID_LOADING. ToChangeEIDCommand either calls the change service
 * directly or sends SHOW_CHECKEID so the view can collect more input. ToChangeEIDByInputCommand
 * sends SHOW_CHECKEID with no EID chosen, and ClosingCommand unregisters the view model.
 */
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using System;
using System.Windows;
using System.Collections.ObjectModel;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class ChangeEIDViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty collection, but Loaded and a failed EID query set it to null, so
        /// bindings must accept null.
        /// </summary>
        private ObservableCollection<ChangeEIDInfo> m_ChangeEIDInfoList = new ObservableCollection<ChangeEIDInfo>();

        public ChangeEIDViewModel()
        {
            BingCommand();
        }

        #region 实体
        /// <summary>
        /// 企业号列表
        /// </summary>
        public ObservableCollection<ChangeEIDInfo> ChangeEIDInfoList
        {
            get
            {
                return m_ChangeEIDInfoList;
            }
            set
            {
                // The check compares references only: assigning the same collection raises
                // nothing, while a new collection with equal contents still raises.
                if (m_ChangeEIDInfoList != value)
                {
                    ObservableCollection<ChangeEIDInfo> old_ChangeEIDInfoList = m_ChangeEIDInfoList;
                    m_ChangeEIDInfoList = value;
                    // The final true makes MvvmLight also broadcast a PropertyChangedMessage with
                    // the old and new collections through the Messenger, besides the normal
                    // PropertyChanged event.
                    base.RaisePropertyChanged("ChangeEIDInfoList", old_ChangeEIDInfoList, value, true);
                }
            }
        }

        #endregion

        #region Load
        /// <summary>
        /// 加载窗口时初始信息
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            // The list is cleared first so entries from an earlier load are not shown while the
            // background query runs.
            ChangeEIDInfoList = null;
            // Returns at once, because the query runs on a thread-pool thread through the
            // delegate's BeginInvoke.
            CallAsyncEIDInforLoading();
            return null;
        }
        #endregion

        #region Asycn代理

        public delegate bool AsyncEIDInforLoading();

        #endregion

        #region Command

        /// <summary>
        /// 切换企业号
        /// </summary>
        public RelayCommand<ChangeEIDInfo> ToChangeEIDCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 切换企业号by输入
        /// </summary>
        public RelayCommand ToChangeEIDByInputCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 加载企业列表时执行的命令"LoadedCommand"
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭窗口时执行的命令"Closing"
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        private void BingCommand()
        {
            LoadedCommand = new RelayCommand(() => { Loaded(); });
            ClosingCommand = new RelayCommand(() => { Closing(); });
            // The always-true CanExecute keeps the command enabled, and ToChangeEID filters out a
            // null argument or an empty EID instead.
            ToChangeEIDCommand = new RelayCommand<ChangeEIDInfo>((arg) => { ToChangeEID(arg); }, (arg) => { return true; });
            ToChangeEIDByInputCommand = new RelayCommand(() => { ToChangeEIDByInput(); });
        }

        #endregion

        #region 异步加载企业账号

        private bool CallAsyncEIDInforLoading()
        {
            AsyncEIDInforLoading EIDInforLoading = new AsyncEIDInforLoading(this.EIDInforLoading);
            // The delegate itself is passed as the async state, and the callback runs after
            // EIDInforLoading returns.
            EIDInforLoading.BeginInvoke(new AsyncCallback(LoadEIDInforBackMethod), EIDInforLoading);
            return true;
        }

        private void LoadEIDInforBackMethod(IAsyncResult ar)
        {
            // Sent after every load attempt, including the early return for a missing token, so
            // the indicator shown by EIDInforLoading is hidden again.
            ViewModelHelper.SendOpMessage("HIDE_CHANGEEID_LOADING");
        }

        /// <summary>
        /// 数据初始化加载
        /// </summary>
        /// <returns></returns>
        private bool EIDInforLoading()
        {
            // Runs on the background thread, so handlers of this message are called off the UI
            // thread.
            ViewModelHelper.SendOpMessage("SHOW_CHANGEEID_LOADING");
            this.EIDInforLoadCommon();
            return true;
        }

        private void EIDInforLoadCommon()
        {
            try
            {
                ObservableCollection<ChangeEIDInfo> cei = new ObservableCollection<ChangeEIDInfo>();
                string meaasge = string.Empty;

                string innertoken = String.Empty;
                string userid = String.Empty;
                string accesstoken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out innertoken, out userid);

                //调用服务接口
                if (String.IsNullOrEmpty(accesstoken))
                {
                    // With no token nothing is queried, and the list stays null from Loaded.
                    return;
                }

                // The query uses the token plus the current organization name and EID, and the
                // service's error text lands in meaasge without being shown.
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                paramDic.Add("Token", accesstoken);
                paramDic.Add("OrgName", GUtility.OrgName);
                paramDic.Add("EID", GUtility.EID);
                Dictionary<string, string> costList = DRAVEZACloudPassOPT.GetEIDListFromName(paramDic, ref meaasge);
                if (costList != null)
                {
                    // Each dictionary entry becomes one row, with the key as EID and the value as
                    // EName. The collection is assigned only once it is complete, so the setter
                    // raises a single change.
                    foreach (var item in costList)
                    {
                        cei.Add(new ChangeEIDInfo() { EID = item.Key, EName = item.Value });
                    }
                    ChangeEIDInfoList = cei;
                }
                else
                {

                    // A null result leaves the list null, not empty.
                    ChangeEIDInfoList = null;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 窗口关闭时执行的命令"Closing"
        /// </summary>
        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.ChangeEIDViewModel);
            return null;
        }
        /// <summary>
        /// 切换企业号
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToChangeEID(ChangeEIDInfo arg)
        {
            if (arg != null && !string.IsNullOrEmpty(arg.EID))
            {
                // The change is attempted here, without a password, only when GUtility.OrgStatus
                // equals 2. Any other status goes straight to SHOW_CHECKEID with the chosen EID.
                if (GUtility.OrgStatus == 2)
                {
                    this.ToChangeEIDCommon(arg.EID);
                }
                else
                {
                    ViewModelHelper.SendOpMessage<string>(arg.EID, "SHOW_CHECKEID");
                }
            }
            return null;
        }

        /// <summary>
        /// 切换企业号通用方法
        /// </summary>
        /// <param name="EID"></param>
        /// <returns></returns>
        private object ToChangeEIDCommon(string EID)
        {
            string meaasge = string.Empty;
            string innermeaasge = string.Empty;
            // Password is sent empty, so the service can report through state 1 that the switch
            // needs one.
            Dictionary<string, string> paraDic = new Dictionary<string, string>() { 
               {"AccessToken",GUtility.LoginUIDToken},
                {"OrgName",GUtility.OrgName},
                {"TID",GUtility.OrgID},
                {"EID",EID},
                {"Password",""}
            };
            int state = DRAVEZACloudPassOPT.ChangeOrgEID(paraDic, out innermeaasge, out meaasge);
            switch (state)
            {
                // This method does not change GUtility.EID, so the log line reads current EID ->
                // new EID. CHANGEEID_CONFIRM is sent after the success message is shown.
                case 0:
                    //切换EID成功
                    GUtility.ShowOKMessage(string.Format("恭喜你更换企业号（{0}）成功，确认后系统管理会重新登录！", EID));
                    GUtility.WriteOparetionLog(string.Format("{0}->{1} 企业号更换成功", GUtility.EID, EID));
                    ViewModelHelper.SendOpMessage("CHANGEEID_CONFIRM");
                    break;
                case 1:
                    //需要输入密码
                    ViewModelHelper.SendOpMessage<string>(EID, "SHOW_CHECKEID");
                    break;
                // State 2 shows both messages and writes the user-facing one to the management
                // log. Any other state falls through the switch with no feedback.
                case 2:
                    //其他问题失败，考虑到用户没有输入密码但是需要密码的情况也在会流进这里
                    GUtility.ShowErrorMessage(innermeaasge, meaasge);
                    FileOperatorDAL.WriteManageLog(meaasge);
                    break;

            };

            return null;
        }

        /// <summary>
        /// 切换企业号by输入
        /// </summary>
        /// <returns></returns>
        private object ToChangeEIDByInput()
        {

            // Unlike ToChangeEID, this sends an empty EID, so the SHOW_CHECKEID handler gets no
            // preselected EID.
            ViewModelHelper.SendOpMessage<string>("", "SHOW_CHECKEID");
            return null;
        }
        #endregion
    }
}
