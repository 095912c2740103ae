/*
 * Loads operation-log rows into a bindable list. LoadedCommand runs Loaded, which fetches a
 * DataTable from GUtility.BizExtend. Loaded turns each row into an OperationLogInfo holding a
 * 1-based index and text for user, caption and time, then swaps the finished collection in with
 * one assignment. ClosingCommand removes the view model's container registration.
 */
#region Using directives

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Windows;

#endregion Using directives
namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class OperationLogViewModel : ViewModelBase
    {
        public OperationLogViewModel()
        {
            BingCommand();
        }

        /// <summary>
        /// Starts empty so bindings have a non-null source before Loaded runs.
        /// </summary>
        private ObservableCollection<OperationLogInfo> m_OperationLogInfoList = new ObservableCollection<OperationLogInfo>();
        public ObservableCollection<OperationLogInfo> OperationLogInfoList
        {
            get
            {
                return this.m_OperationLogInfoList;
            }
            set
            {
                // Compares references, so any new collection raises the change. The broadcast flag
                // also sends the old and new lists through the messenger.
                if (m_OperationLogInfoList != value)
                {
                    var oldValue = m_OperationLogInfoList;
                    m_OperationLogInfoList = value;
                    this.RaisePropertyChanged("OperationLogInfoList", oldValue, value, true);
                }
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns></returns>
        private Object Loaded()
        {
            // The empty catch drops any failure, such as a column name not found in the table. The
            // current list stays unchanged and nothing is logged.
            try
            {
                //界面数据绑定
                string message = string.Empty;
                // Filled on the side and assigned once, so the bound list changes only once per
                // load.
                ObservableCollection<OperationLogInfo> operationLogInfoList = new ObservableCollection<OperationLogInfo>();
                DataTable dtOperationLogInfo = GUtility.BizExtend.GetOperationLog(out message);
                // A null table keeps the current list and only logs the returned message.
                if (dtOperationLogInfo == null)
                {
                    FileOperatorDAL.WriteManageLog("获取操作日志信息失败！" + message);
                }
                else
                {
                    // Row 0 gets LogIndex "1" and row 1 gets "2". DBNull becomes an empty string,
                    // and OpTime is the value's ToString text, so its format follows the stored
                    // type and the current culture.
                    for (int i = 0; i < dtOperationLogInfo.Rows.Count; i++)
                    {
                        operationLogInfoList.Add(new OperationLogInfo()
                        {
                            LogIndex = (i + 1).ToString(),
                            UserName = dtOperationLogInfo.Rows[i]["FUserName"] == DBNull.Value ? "" : dtOperationLogInfo.Rows[i]["FUserName"].ToString(),
                            OpDescription = dtOperationLogInfo.Rows[i]["FOpCaption"] == DBNull.Value ? "" : dtOperationLogInfo.Rows[i]["FOpCaption"].ToString(),
                            OpTime = dtOperationLogInfo.Rows[i]["FOpTime"] == DBNull.Value ? "" : dtOperationLogInfo.Rows[i]["FOpTime"].ToString()
                        });
                    }
                    // Even an empty table replaces the list, clearing entries from an earlier
                    // load.
                    this.OperationLogInfoList = operationLogInfoList;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 加载绑定
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        private void BingCommand()
        {
            // The constructor loads nothing; the list fills only when the view invokes
            // LoadedCommand.
            this.LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            this.ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <returns></returns>
        private Object Closing()
        {
            // Reading the locator's OperationLog property afterwards needs this type registered
            // again.
            ViewModelLocator.UnRegisterModel(ModelType.OperationLogViewModel);
            return null;
        }
    }

}
