/*
 * Backs an account-set registration window. Loaded starts a one-shot 100 ms DispatcherTimer whose
 * tick shows a loading message, fetches unregistered data entities as JSON from PlatBizExtend and
 * binds them to AcctManInfoList. Selecting a ListView row copies its AcctNumber into AcctNum.
 * RegAcct validates AcctNum, AcctName and Company, uses ExistDB to check that neither the entity
 * nor the name is already registered, then serializes an AcctManInfo and submits it; on success it
 * refreshes the list and clears the inputs. Closing unregisters the view model.
 */
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 账套注册类
    /// </summary>
    public class RegisterAcctModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 数据对象的构造函数
        /// </summary>
        public RegisterAcctModel()
        {
            // All commands are created in the constructor, before the view binds to them.
            BingCommand();
        }

        ObservableCollection<Models.AcctManInfo> m_acctList = new ObservableCollection<Models.AcctManInfo>();
        /// <summary>
        /// The bound list starts empty. ToGetAcctList replaces it wholesale and sets it to null
        /// when the service returns nothing, which RegAcct then reports as no data entities.
        /// </summary>
        ObservableCollection<Models.AcctManInfo> m_AcctManInfoList = new ObservableCollection<Models.AcctManInfo>();
        /// <summary>
        /// 数据实体集合
        /// </summary>
        public ObservableCollection<Models.AcctManInfo> AcctManInfoList
        {

            get { return m_AcctManInfoList; }
            set
            {
                if (m_AcctManInfoList != value)
                {
                    var temp = m_AcctManInfoList;
                    m_AcctManInfoList = value;
                    // The broadcast flag also sends a PropertyChangedMessage through the
                    // Messenger.
                    this.RaisePropertyChanged("AcctManInfoList", temp, value, true);
                }
            }
        }
     
        /// <summary>
        /// 实体编码
        /// </summary>
        string m_AcctNum = string.Empty;

        /// <summary>
        /// Filled by ToAcctListSelection rather than by typing, and cleared after a successful
        /// registration.
        /// </summary>
        public string AcctNum
        {

            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum != value)
                {
                    var temp = m_AcctNum;
                    m_AcctNum = value;
                    this.RaisePropertyChanged("AcctNum", temp, value, true);
                }
            }
        }
        /// <summary>
        /// 账套名称
        /// </summary>
        string m_AcctName = string.Empty;

        public string AcctName
        {

            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    var temp = m_AcctName;
                    m_AcctName = value;
                    this.RaisePropertyChanged("AcctName", temp, value, true);
                }
            }
        }
        /// <summary>
        /// 账套描述
        /// </summary>
        string m_Desc = string.Empty;

        public string Desc
        {

            get { return m_Desc; }
            set
            {
                if (m_Desc != value)
                {
                    var temp = m_Desc;
                    m_Desc = value;
                    this.RaisePropertyChanged("Desc", temp, value, true);
                }
            }
        }
        /// <summary>
        /// 公司名称
        /// </summary>
        string m_Company = string.Empty;

        public string Company
        {

            get { return m_Company; }
            set
            {
                if (m_Company != value)
                {
                    var temp = m_Company;
                    m_Company = value;
                    this.RaisePropertyChanged("Company", temp, value, true);
                }
            }
        }

        /// <summary>
        /// 注册账套命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand AcctRegCommand { get; private set; }
        /// <summary>
        /// 窗口加载命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// 窗口关闭命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand { get; private set; }
        /// <summary>
        /// 选择变更命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.Controls.SelectionChangedEventArgs> SelectionChangedCommand { get; private set; }
        DispatcherTimer m_OparetWaitTimer = null;
        /// <summary>
        ///  非阻塞之后自动退出
        /// </summary>
        private void CallAutoExitDispatcher()
        {
            // A new timer is created on each Loaded; its Tick runs on the UI thread about 100 ms
            // after Loaded returns, so the fetch blocks the UI while it runs.
            m_OparetWaitTimer = new DispatcherTimer();
            m_OparetWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_OparetWaitTimer.Tick += OparetWaitTimer_Tick;
            m_OparetWaitTimer.Start();
        }

        /// <summary>
        /// 计时器触发函数,用于实现提取账套的过程 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OparetWaitTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Any exception from the fetch is swallowed by the empty catch below.
                ViewModelHelper.SendOpMessage("SHOW_REGISTERACCTLOADING");
                //将数据中心的数据提取出来，然后显示到界面
                ToGetAcctList();
            }
            catch
            {
            }
            finally
            {

                // Sent in finally, so the loading indicator is hidden even when the fetch threw.
                ViewModelHelper.SendOpMessage("HIDE_REGISTERACCTLOADING");

                // Stopping on the first tick makes the timer fire only once.
                m_OparetWaitTimer.Stop();
                m_OparetWaitTimer.IsEnabled = false;

            }


        }

        /// <summary>
        /// 绑定命令函数
        /// </summary>
        private void BingCommand()
        {
            //界面加载的时候需要将未注册的账套显示出来
            LoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Loaded(), () => true);
            AcctRegCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => RegAcct(), () => true);
            // The generic command receives the SelectionChangedEventArgs passed from the view.
            SelectionChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>((arg) => ToAcctListSelection(arg), (arg) => true);

            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Closing(), () => true);
        }
        /// <summary>
        /// 处理选择数据实体之后得到的实体编码对象
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        object ToAcctListSelection(SelectionChangedEventArgs e)
        {
            //对界面的的数据实体中的数据进行一次输出
            var lstAcct = e.Source as ListView;
            // Nothing changes unless the event source is a ListView with a selected item; clearing
            // the selection leaves the previous AcctNum in place.
            if (lstAcct == null || lstAcct.SelectedItem == null) return null;
            var selectedItem = lstAcct.SelectedItem as Models.AcctManInfo;
            // A null or empty number from the selected item becomes an empty string.
            AcctNum = String.IsNullOrEmpty(selectedItem.AcctNumber) ? string.Empty : selectedItem.AcctNumber;
            return null;
        }

        /// <summary>
        /// 实现账套注册函数
        /// </summary>
        /// <returns></returns>
        object RegAcct()
        {
            // Checks run in order: list present, entity selected, then name and company rules,
            // then database uniqueness. The first failure shows a message and returns.
            if (AcctManInfoList == null)
            {
                GUtility.ShowOKMessage("没有可用的数据实体。");
                return null;
            }
            else if (String.IsNullOrEmpty(AcctNum))
            {
                GUtility.ShowOKMessage("请选择数据实体。");
                return null;
            }
            else
            {
                // The trimmed name is written back through the setter, so a name made only of
                // spaces becomes empty and is rejected below.
                AcctName = AcctName.Trim();
                //账套名称为空提示
                if (String.IsNullOrEmpty(AcctName))
                {
                    GUtility.ShowOKMessage("账套名称不可为空，请输入内容。");
                    return null;
                }
                // Names longer than 255 characters are rejected; exactly 255 is allowed.
                if (AcctName.Length > 255)
                {
                    GUtility.ShowOKMessage("账套名称项输入内容不正确，请修改！");
                    return null;
                }
                // Rejects the name if it contains any of * \ / ? | : ' < > " { } anywhere, for
                // example "A/B".
                if (System.Text.RegularExpressions.Regex.IsMatch(AcctName, "[*\\\\/?\\|:'<>\"{}]"))
                {
                    GUtility.ShowOKMessage("账套名称不允许包含特殊字符\r\\:*?'\"<>|/{}");
                    return null;
                }
                //公司名称为空值提示
                if (String.IsNullOrEmpty(Company))
                {
                    // Company is not trimmed, so a value made only of spaces passes this check.
                    GUtility.ShowOKMessage("公司名称不可为空，请输入内容。");
                    return null;
                }
                if (Company.Length > 255)
                {
                    GUtility.ShowOKMessage("公司名称项输入内容不正确，请修改！");
                    return null;
                }

                // Reused as the out flag for both existence checks.
                bool exist = false;
                
                //判断是否已经有注册为正式账套
                GUtility.PlatBizExtend.ExistDB("FAcctNumber='" + AcctNum.Replace("'", "''") + "'", WebAPICommon.ST_TLB, out exist);
                // The filter is built as SQL text with single quotes doubled, so O'Neil becomes
                // 'O''Neil'.
                if (exist)
                {
                    GUtility.ShowOKMessage("数据实体：" + AcctNum + "已被注册");
                    return null;
                }
                //判断账套名称是否已经被注册
                GUtility.PlatBizExtend.ExistDB("FAcctName='" + AcctName.Replace("'", "''") + "' and FPID='"+GUtility.PID + "'", WebAPICommon.ST_TLB, out exist);
                // Name uniqueness is checked only among rows with the current GUtility.PID.
                if (exist)
                {
                    GUtility.ShowOKMessage("账套名称已被使用，请修改！");
                    return null;
                }
                //保存注册账套信息
                if (String.IsNullOrEmpty(AcctNum))
                    return null;
                string data = string.Empty;
                // New registrations are sent with AcctID "0" and the untrimmed Desc.
                Models.AcctManInfo acct = new Models.AcctManInfo()
                {
                    AcctName = m_AcctName,
                    AcctNumber = m_AcctNum,
                    Company = m_Company,
                    Desc = m_Desc,
                    AcctID="0"
                };

                // The whole AcctManInfo is sent to RegisterAcct as a JSON string.
                data = JsonConvert.SerializeObject(acct);
                string message = string.Empty;
                // On success the list is fetched again synchronously, and AcctNum, AcctName and
                // Company are cleared; Desc keeps its value.
                if (GUtility.PlatBizExtend.RegisterAcct(GUtility.PID, data, out message))
                {
                    GUtility.ShowOKMessage("注册账套成功");
                    GUtility.WriteServerMgLog("Kingdee.KIS.MobAppSer.ViewModel.RegisterAcctModel.RegAcct_Register Acct");
                    ToGetAcctList();
                    AcctNum = string.Empty;
                    AcctName = string.Empty;
                    Company = string.Empty;

                }
                else
                {
                    // The service's message is shown as the failure detail.
                    GUtility.ShowErrorMessage("注册账套失败", message);
                }

                return null;
            }
        }

        /// <summary>
        /// 窗口关闭函数
        /// </summary>
        /// <returns></returns>
        object Closing()
        {
            //反注册ViewModel
            ViewModelLocator.UnRegisterModel(ModelType.UnRegisterAcctModel);
            // Uses the UnRegisterAcctModel key when unregistering from ViewModelLocator.
            return null;
        }
        /// <summary>
        /// 页面加载的时候触发的事件  
        /// </summary>
        /// <returns></returns>
        object Loaded()
        {
            //直接从注册中的数据实体中提取账套列表
            CallAutoExitDispatcher();
            // The fetch is deferred to the timer tick instead of running inside Loaded.
            return null;
        }
        /// <summary>
        /// 将未注册的账套提取出来，显示到界面中
        /// </summary>
        void ToGetAcctList()
        {
            try
            {
                //获取未注册的账套集合
                string responseJson = string.Empty;
                ObservableCollection<Models.AcctManInfo> acctRtevialist = null;
                // The JSON arrives through the out parameter; an empty response skips
                // deserialization.
                GUtility.PlatBizExtend.GetUnRegisterAcct(out responseJson);              
                if (!String.IsNullOrEmpty(responseJson))
                    acctRtevialist = JsonConvert.DeserializeObject<ObservableCollection<Models.AcctManInfo>>(responseJson);

                // Null here means an empty response or the JSON literal null, and it clears the
                // bound list.
                if (acctRtevialist == null)
                {
                    AcctManInfoList = acctRtevialist;
                    return;
                }
                //处理为未注册的账套，显示到界面中
                foreach (Models.AcctManInfo acct in acctRtevialist)
                {
                    m_acctList.Add(new Models.AcctManInfo { AcctNumber = acct.AcctNumber });
                }
                // The bound list is the deserialized collection itself, with all fields as
                // returned.
                AcctManInfoList = acctRtevialist;
            }
            catch (Exception err)
            {
                // Service or deserialization errors are only logged, and the bound list keeps its
                // previous value.
                FileOperatorDAL.WriteManageLog("获取未注册账套列表失败！" + err.Message);
            }
        }
    }
}
