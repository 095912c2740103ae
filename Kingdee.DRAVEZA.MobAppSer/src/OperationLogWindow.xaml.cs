/*
 * Once the window has loaded, this code fetches the operation log as a DataTable and turns each
 * row into an OperationLogInfo. Each entry gets a 1-based index, and null columns become empty
 * strings. The resulting collection is bound to opLogList.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// OperationLogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OperationLogWindow : ChromeWindowEx
    {
        public OperationLogWindow()
        {
            InitializeComponent();
        }

        private void LoadData()
        {
            try
            {
                string errorMsg = string.Empty;
                ObservableCollection<OperationLogInfo> opLogCollection = new ObservableCollection<OperationLogInfo>();
                DataTable dtOpLog = GUtility.BizExtend.GetOperationLog(out errorMsg);
                // A null table means the fetch failed, so errorMsg is written to the service log
                // with a prefix and the list is left unbound.
                if (dtOpLog == null)
                {
                    GUtility.WriteSerLog(GUtility.DisText(423) + errorMsg);
                    return;
                }

                // LogIndex is the row position plus one, so the third row gets "3".
                for (int i = 0; i < dtOpLog.Rows.Count; i++)
                {
                    opLogCollection.Add(new OperationLogInfo()
                    {
                        LogIndex = (i + 1).ToString(),
                        UserName = (dtOpLog.Rows[i]["FUserName"] == DBNull.Value ? @"" : dtOpLog.Rows[i]["FUserName"].ToString()),
                        OpDescription = (dtOpLog.Rows[i]["FOpCaption"] == DBNull.Value ? @"" : dtOpLog.Rows[i]["FOpCaption"].ToString()),
                        OpTime = (dtOpLog.Rows[i]["FOpTime"] == DBNull.Value ? @"" : dtOpLog.Rows[i]["FOpTime"].ToString())
                    });
                }
                // Each load replaces any earlier ItemsSource with a new collection.
                this.opLogList.ItemsSource = opLogCollection;
            }
            catch
            {
            }
        }

        private void ChromeWindowEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Data is fetched here on Loaded, not in the constructor.
            LoadData();
        }
    }
}
