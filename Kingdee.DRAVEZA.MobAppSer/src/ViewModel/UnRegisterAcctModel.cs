/*
 * Shows the accounts registered with the cloud service and lets the user unregister one. On
 * Loaded, GetRegisterAcct fills a JSON string that is deserialized into the bound AcctManInfoList.
 * The list selection stores the chosen account number in m_SelectedAcctnum, which AcctUnRegCommand
 * passes to UnRegisterAcct, reloading the list after a success. Failures are written to the
 * management log or shown in a message box rather than thrown to the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer;
using Kingdee.DRAVEZA.MobWeb.Utility;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class UnRegisterAcctModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public UnRegisterAcctModel()
        {
            BingCommand();

        }

        /// <summary>
        /// Each load appends a copy of every loaded account's ID, name, number and company here; it
        /// is not exposed through a property.
        /// </summary>
        private ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();

        /// <summary>
        /// 已注册账套列表
        /// </summary>
        private ObservableCollection<AcctManInfo> m_AcctManInfoList = new ObservableCollection<AcctManInfo>();
        public ObservableCollection<AcctManInfo> AcctManInfoList
        {
            get { return m_AcctManInfoList; }
            set
            {
                if (m_AcctManInfoList != value)
                {
                    var tempValue = m_AcctManInfoList;
                    m_AcctManInfoList = value;
                    RaisePropertyChanged("AcctManInfoList", tempValue, value, true);
                }
            }
        }

        #region 命令定义
        /// <summary>
        /// 反注册账套命令
        /// </summary>
        public RelayCommand AcctUnRegCommand { get; private set; }

        /// <summary>
        /// 加载Loaded事件
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 账套List选择改变
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> SelectionChangedCommand { get; private set; }
        #endregion 命令定义

        #region Command调用方法
        /// <summary>
        /// Loaded事件
        /// </summary>
        private object Loaded()
        {
            ToGetAcctList();
          
            return null;
        }

        /// <summary>
        /// 绑定账套列表
        /// </summary>
        private void ToGetAcctList()
        {
            try
            {
                string ret = string.Empty;
                ObservableCollection<AcctManInfo> acctlist = new ObservableCollection<AcctManInfo>();
                // The service writes its JSON result into ret through the ref parameter; an empty
                // reply is only logged and leaves acctlist as an empty collection.
                GUtility.PlatBizExtend.GetRegisterAcct(ref ret);//调云服务接口获取已注册账套号
                if (ret != string.Empty)
                    acctlist = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(ret);
                else
                    FileOperatorDAL.WriteManageLog("获取注册账套列表信息失败：" + ret);
                // After an empty reply acctlist is still the empty collection and gets bound, so
                // this null branch is reached only when the JSON deserializes to null, e.g. the
                // text "null".
                if (acctlist == null)
                    FileOperatorDAL.WriteManageLog("获取注册账套列表信息失败！");
                else
                {
                    foreach (var item in acctlist)
                        m_acctList.Add(new AcctManInfo()
                        {
                            AcctID = item.AcctID,
                            AcctName = item.AcctName,
                            AcctNumber = item.AcctNumber,
                            Company = item.Company
                        });

                    // The deserialized collection itself is bound, replacing the previous list; a
                    // change is raised only when it is a different instance.
                    AcctManInfoList = acctlist;
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as malformed JSON or a failing service call, is logged and
                // leaves the previously bound list in place.
                FileOperatorDAL.WriteManageLog("获取注册账套列表失败！"+ex.Message);
            }
        }

        /// <summary>
        /// 账套List选择改变,保存所选中的账套编号
        /// </summary>
        private object ToAcctListSelection(SelectionChangedEventArgs e)
        {
            // Stores the selected account number, or an empty string when nothing is selected or
            // the number is null or empty, which makes the unregister command do nothing.
            ListView listView = e.Source as ListView;
             AcctManInfo item = listView.SelectedItem as AcctManInfo;
             if (item != null)
                 m_SelectedAcctnum = string.IsNullOrEmpty(item.AcctNumber) ? string.Empty : item.AcctNumber;
             else
                 m_SelectedAcctnum = "";
            return null;
        }

        private string m_SelectedAcctnum = string.Empty;
        /// <summary>
        /// 反注册账套
        /// 调用云注册接口反注册账套
        /// </summary>
        private object UnRegAcct()
        {
            // With no account selected the command returns without any message.
            if (string.IsNullOrEmpty(m_SelectedAcctnum))
                return null;
             
            string message = string.Empty;
            // On success the list is reloaded and the selection cleared; on failure the service's
            // message is shown and the stored selection is kept.
            if (GUtility.PlatBizExtend.UnRegisterAcct(m_SelectedAcctnum, ref message))//调云服务接口反注册账套
            {
                GUtility.ShowOKMessage("反注册账套成功");
                GUtility.WriteServerMgLog("UnRegister Acct");
                ToGetAcctList();
                // Clearing after the reload means a second click does nothing until the user
                // selects an account again.
                m_SelectedAcctnum = string.Empty;
            }
            else
                GUtility.ShowErrorMessage("反注册账套失败", message);

            return null;
        }



        /// <summary>
        /// Closing事件
        /// </summary>
        private object Closing()
        {
            // Removes this view model from ViewModelLocator when the window closes.
            ViewModelLocator.UnRegisterModel(ModelType.UnRegisterAcctModel);
            return null;
        }

        #endregion

        private void BingCommand()
        {
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            AcctUnRegCommand = new RelayCommand(() => UnRegAcct(), () => true);
            SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(arg => ToAcctListSelection(arg), arg => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }
    }
}
