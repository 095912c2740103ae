/*
 * Backs a window that sets one shared automatic backup plan for a batch of accounts: it lists the
 * accounts, keeps track of which ones are checked, edits the schedule and cleanup options, and
 * saves them. When the view loads, the account list is read and flagged from each account's
 * IsBatchAutoBackup, and then the saved batch setting is read as JSON and loaded into the bound
 * string and bool properties. Check-one, check-all and check-none messages from the view update
 * the private list of checked account numbers, and that list decides which accounts are sent to
 * the save call as in or out of the batch. Saving runs CheckFirst and then CheckSecond before it
 * serializes a BatchAutoBackupSet and passes it on. Closing unregisters the view model and its
 * message handlers.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 批量备份设置控件ViewModel
    /// </summary>
    public class LocalBatchAutoBackupSetModel : ParentViewModel
    {
        #region property
        /// <summary>
        /// 选择的账套
        /// </summary>
        private AcctManInfo m_AcctInfo = null;

        /// <summary>
        /// 账套列表
        /// </summary>
        public List<AcctManInfo> BatchBackupAcctInfoList
        {
            get { return m_BatchBackupAcctInfoList; }
            set
            {
                if (m_BatchBackupAcctInfoList != value)
                {
                    List<AcctManInfo> oldValue = m_BatchBackupAcctInfoList;
                    m_BatchBackupAcctInfoList = value;
                    // The setter compares list references, so changing items in the current list
                    // raises nothing. Passing true as the broadcast flag also sends the old and
                    // new value through the MvvmLight messenger, along with the normal
                    // PropertyChanged event.
                    base.RaisePropertyChanged<List<AcctManInfo>>(() => BatchBackupAcctInfoList, oldValue, value, true);
                }
            }
        }
        private List<AcctManInfo> m_BatchBackupAcctInfoList = new List<AcctManInfo>();

        /// <summary>
        /// 是否勾选账套
        /// </summary>
        private List<string> m_AcctCheckedList = new List<string>();

        /// <summary>
        /// 账套名称
        /// </summary>
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    string oldValue = m_AcctName;
                    m_AcctName = value;
                    // Every string setter below works the same way: it raises and broadcasts only
                    // when the new text differs by value, so setting the same value twice fires a
                    // single notification.
                    base.RaisePropertyChanged<string>(() => AcctName, oldValue, value, true);
                }
            }
        }
        private string m_AcctName = string.Empty;

        /// <summary>
        /// 账套路径
        /// </summary>
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath != value)
                {
                    string oldValue = m_AcctPath;
                    m_AcctPath = value;
                    base.RaisePropertyChanged<string>(() => AcctPath, oldValue, value, true);
                }
            }
        }
        private string m_AcctPath = string.Empty;

        /// <summary>
        /// 账套编码
        /// </summary>
        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum != value)
                {
                    string oldValue = m_AcctNum;
                    m_AcctNum = value;
                    base.RaisePropertyChanged<string>(() => AcctNum, oldValue, value, true);
                }
            }
        }
        private string m_AcctNum = string.Empty;

        /// <summary>
        /// 备份文件名
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName != value)
                {
                    string oldValue = m_FileName;
                    m_FileName = value;
                    base.RaisePropertyChanged<string>(() => FileName, oldValue, value, true);
                }
            }
        }
        private string m_FileName = string.Empty;

        /// <summary>
        /// 备份频率
        /// </summary>
        public string StartDay
        {
            get { return m_StartDay; }
            set
            {
                if (m_StartDay != value)
                {
                    string oldValue = m_StartDay;
                    m_StartDay = value;
                    base.RaisePropertyChanged<string>(() => StartDay, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Holds the backup frequency as text, because it is bound to a text field. It is parsed
        /// with int.Parse only in CheckSecond and when saving, where it is stored as HappenDay. "7"
        /// is the default until a saved setting replaces it.
        /// </summary>
        private string m_StartDay = "7";

        /// <summary>
        /// 执行时间（时）
        /// </summary>
        public string StartHH
        {
            get { return m_StartHH; }
            set
            {
                if (m_StartHH != value)
                {
                    string oldValue = m_StartHH;
                    m_StartHH = value;
                    base.RaisePropertyChanged<string>(() => StartHH, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Hour, minute and second are kept as separate strings and joined as "HH:MM:SS" when
        /// saved; for example "12", "00" and "00" give "12:00:00". CheckSecond limits the hour to 0
        /// to 23 and the minute and second to 0 to 59.
        /// </summary>
        private string m_StartHH = "12";

        /// <summary>
        /// 执行时间（分）
        /// </summary>
        public string StartMM
        {
            get { return m_StartMM; }
            set
            {
                if (m_StartMM != value)
                {
                    string oldValue = m_StartMM;
                    m_StartMM = value;
                    base.RaisePropertyChanged<string>(() => StartMM, oldValue, value, true);
                }
            }
        }
        private string m_StartMM = "00";

        /// <summary>
        /// 执行时间（秒）
        /// </summary>
        public string StartSS
        {
            get { return m_StartSS; }
            set
            {
                if (m_StartSS != value)
                {
                    string oldValue = m_StartSS;
                    m_StartSS = value;
                    base.RaisePropertyChanged<string>(() => StartSS, oldValue, value, true);
                }
            }
        }
        private string m_StartSS = "00";

        /// <summary>
        /// 删除过期备份文件
        /// </summary>
        public bool IsDel
        {
            get { return m_IsDel; }
            set
            {
                if (m_IsDel != value)
                {
                    bool oldValue = m_IsDel;
                    m_IsDel = value;
                    base.RaisePropertyChanged<bool>(() => IsDel, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// When true, CheckFirst requires OverDay to be filled in and not "0", and CheckSecond
        /// requires it to parse as an integer.
        /// </summary>
        private bool m_IsDel = false;

        /// <summary>
        /// 过期天数
        /// </summary>
        public string OverDay
        {
            get { return m_OverDay; }
            set
            {
                if (m_OverDay != value)
                {
                    string oldValue = m_OverDay;
                    m_OverDay = value;
                    base.RaisePropertyChanged<string>(() => OverDay, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// Checked only while IsDel is true. It is still parsed with int.Parse when saving,
        /// whatever the value of IsDel.
        /// </summary>
        private string m_OverDay = "7";

        /// <summary>
        /// 可以删除
        /// </summary>
        public bool ClearEnable
        {
            get { return m_ClearEnable; }
            set
            {
                if (m_ClearEnable != value)
                {
                    bool oldValue = m_ClearEnable;
                    m_ClearEnable = value;
                    base.RaisePropertyChanged<bool>(() => ClearEnable, oldValue, value, true);
                }
            }
        }
        private bool m_ClearEnable = false;

        /// <summary>
        /// 每次提醒
        /// </summary>
        public bool EveryPrompt
        {
            get { return m_EveryPrompt; }
            set
            {
                if (m_EveryPrompt != value)
                {
                    bool oldValue = m_EveryPrompt;
                    m_EveryPrompt = value;
                    base.RaisePropertyChanged<bool>(() => EveryPrompt, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// EveryPrompt and OnlyOnePrompt are loaded as opposites of the saved PromptWay flag. Only
        /// EveryPrompt is read back when saving, as PromptWay = !EveryPrompt.
        /// </summary>
        private bool m_EveryPrompt = true;

        /// <summary>
        /// 提醒1次
        /// </summary>
        public bool OnlyOnePrompt
        {
            get { return m_OnlyOnePrompt; }
            set
            {
                if (m_OnlyOnePrompt != value)
                {
                    bool oldValue = m_OnlyOnePrompt;
                    m_OnlyOnePrompt = value;
                    base.RaisePropertyChanged<bool>(() => OnlyOnePrompt, oldValue, value, true);
                }
            }
        }
        private bool m_OnlyOnePrompt = false;

        #endregion

        #region command
        /// <summary>
        /// 加载command
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 关闭command
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 备份保存command
        /// </summary>
        public RelayCommand BatchBackupAcctSaveCommand { get; private set; }

        /// <summary>
        /// command绑定
        /// </summary>
        private void BingCommand()
        {
            // None of the three commands has a can-execute predicate, so they are always enabled.
            // Each one just calls the matching private method.
            LoadedCommand = new RelayCommand(() => Loaded());
            ClosingCommand = new RelayCommand(() => Closing());
            BatchBackupAcctSaveCommand = new RelayCommand(() => BatchBackupAcctSave());
        }

        #endregion

        #region function
        /// <summary>
        /// 构造函数
        /// </summary>
        public LocalBatchAutoBackupSetModel()
        {
            // The commands must exist before the view binds to them, so they are created first in
            // the constructor.
            BingCommand();

            // Two handlers are registered, one for string-carrying notifications and one for plain
            // ones, and the overload is chosen by message type. Both registrations are removed
            // again in Closing.
            Messenger.Default.Register<NotificationMessage<string>>(this, (msg) => OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        /// <summary>
        /// 视图加载完成
        /// </summary>
        private void Loaded()
        {
            //账套列表添加加载
            ToGetAcctList();
            // The account list is loaded before the setting, but the two are independent. A
            // failure in one does not stop the other from running, because ToGetAcctList catches
            // its own exceptions.
            ToGetBatchAutoBackSetting();
        }

        /// <summary>
        /// 获取账套备份账套列表
        /// </summary>
        private void ToGetAcctList()
        {
            try
            {
                string strMSG = string.Empty;
                // A null list is only logged, and BatchBackupAcctInfoList keeps its previous value
                // (an empty list on first load).
                List<AcctManInfo> list = AcctGUtility.LoadAcctList();
                if (null != list)
                {
                    List<string> acctListNo = new List<string>() { "kis_sample", "kilrpt_sample" };
                    // The two sample account numbers are left out of the list. The comparison is
                    // done on the lowercased number, so "KIS_Sample" is excluded as well.
                    list = list.Where(i => !acctListNo.Contains(i.AcctNumber.ToLower())).ToList();

                    int num = 0;
                    foreach (AcctManInfo AcctInfo in list)
                    {
                        // The saved IsBatchAutoBackup flag sets both the row's check box and the
                        // private checked list, so the list starts out matching what the view
                        // shows.
                        if (AcctInfo.IsBatchAutoBackup)
                        {
                            AcctInfo.AcctChecked = true;
                            m_AcctCheckedList.Add(AcctInfo.AcctNumber);
                        }
                        else
                        {
                            AcctInfo.AcctChecked = false;
                        }
                        //账套备份状态显示
                        if (string.IsNullOrEmpty(AcctInfo.HappenTime))
                        {
                            AcctInfo.BackupStatus = "";
                        }
                        else
                        {
                            AcctInfo.BackupStatus = "已手工设置自动备份方案";
                        }
                        // Alternates per row, starting at the first row: rows 0, 2 and 4 get true,
                        // and rows 1 and 3 get false.
                        AcctInfo.IsEvenNum = (num % 2 == 0);
                        num++;
                    }
                    BatchBackupAcctInfoList = list;
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(147) + "For批量自动备份");
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog("加载批量自动备份列表失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 获取批量自动备份账套配置
        /// </summary>
        private void ToGetBatchAutoBackSetting()
        {
            #region 获取批量自动备份账套配置信息
            string settingInfo = "";
            // The out parameter is always assigned, so on failure its text is appended to the log
            // entry.
            if (GUtility.BizExtend.GetBatchAutoBackupSetting(out settingInfo))
            {
                BatchAutoBackupSet setting = JsonConvert.DeserializeObject<BatchAutoBackupSet>(settingInfo);

                StartDay = setting.HappenDay.ToString();
                // HappenTime is expected in "HH:MM:SS" form. For example, "08:30:00" gives StartHH
                // "08", StartMM "30" and StartSS "00".
                string[] str = setting.HappenTime.Split(':');
                StartHH = str[0];
                StartMM = str[1];
                StartSS = str[2];
                IsDel = setting.IsDel;
                EveryPrompt = !setting.PromptWay;
                OnlyOnePrompt = setting.PromptWay;
                OverDay = setting.OverDay.ToString();
                string strPath = setting.BakDir;
                // An empty saved backup directory falls back to the path that AcctGUtility returns
                // for the "BKPath" key, so the path box is never left blank from loading alone.
                if (string.IsNullOrEmpty(strPath))
                {
                    strPath = AcctGUtility.GetAcctSavePath("BKPath");
                }
                AcctPath = strPath;
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(597) + settingInfo);
            }
            #endregion
        }

        /// <summary>
        /// 批量账套保存
        /// </summary>
        private void BatchBackupAcctSave()
        {
            try
            {
                // The order is fixed: first confirmation, then the path and cleanup checks in
                // CheckFirst, then the numeric schedule checks in CheckSecond. The int.Parse calls
                // further down depend on CheckSecond having already succeeded.
                if (GUtility.ShowQuestionMessage("确定要保存更改的操作？", false) == MessageBoxResult.Yes)
                {
                    //检查设置信息
                    if (!CheckFirst())
                    {
                        return;
                    }
                    string sDel = IsDel ? "1" : "0";

                    //检查备份计划
                    if (!CheckSecond(sDel))
                    {
                        return;
                    }
                    // This value is computed but is not used further in this method.
                    string reminder = EveryPrompt ? "0" : "1";

                    // Selects the accounts left out of the batch that already have a manual plan.
                    // Only these are compared against the new batch time, to look for an identical
                    // backup plan.
                    List<string> list = m_BatchBackupAcctInfoList.Where(i => !m_AcctCheckedList.Contains(i.AcctNumber) && !string.IsNullOrEmpty(i.HappenTime)).Select(i => i.AcctNumber).ToList();
                    if (list != null && list.Count > 0)
                    {
                        string acctName = string.Empty;
                        //是否包含同样的备份计划
                        if(GUtility.BizExtend.HasSameBackupPlanForBatch(list, StartHH + ":" + StartMM + ":" + StartSS, out acctName))
                        {
                            // If a matching plan is found, the user must answer Yes to go on. Any
                            // other answer returns without saving.
                            if(GUtility.ShowQuestionMessage(GUtility.DisText(599), false) != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        else
                        {
                            GUtility.WriteOparetionLog(GUtility.DisText(598) + acctName);
                        }
                    }

                    //保存配置
                    list = m_BatchBackupAcctInfoList.Where(i => !m_AcctCheckedList.Contains(i.AcctNumber)).Select(i => i.AcctNumber).ToList();
                    // The list is rebuilt here to include every unchecked account, whether or not
                    // it has a manual plan. The save call receives this list together with the
                    // checked list.
                    BatchAutoBackupSet setting = new BatchAutoBackupSet();
                    setting.BakDir = AcctPath;
                    setting.HappenDay = int.Parse(StartDay);
                    setting.HappenTime = StartHH + ":" + StartMM + ":" + StartSS;
                    setting.IsDel = IsDel;
                    setting.OverDay = int.Parse(OverDay);
                    // SettingTime records the moment of saving. PromptWay is true when the
                    // prompt-once option is chosen.
                    setting.SettingTime = DateTime.Now;
                    setting.PromptWay = !EveryPrompt;

                    string settingInfo = JsonConvert.SerializeObject(setting);

                    string outMSG;
                    // On success, two messages are sent. One closes this window, and the other
                    // passes the checked account numbers so the receiver can reload backup info
                    // for them.
                    if (GUtility.BizExtend.SaveBatchAutoBackupSetting(m_AcctCheckedList, list, settingInfo, out outMSG))
                    {
                        GUtility.ShowSuccessMessage(GUtility.DisText(600));
                        GUtility.WriteOparetionLog(GUtility.DisText(600));

                        //关闭局域网批量自动备份账套设置窗口
                        GUtility.SendOpMessage("Close_LocalBatchAutoBakAcctSet");

                        GUtility.SendOpMessage<List<string>>(m_AcctCheckedList,"ToLoad_BatchAutoHand_BakInfo");
                    }
                    else
                    {
                        GUtility.ShowSuccessMessage(GUtility.DisText(598));
                        GUtility.WriteOparetionLog(GUtility.DisText(598) + outMSG);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception in the save path, including from parsing or serialization, is
                // shown and logged with the full exception text. The window then stays open.
                GUtility.ShowSuccessMessage(GUtility.DisText(598));
                GUtility.WriteOparetionLog(GUtility.DisText(598) + ex.ToString());
            }
        }

        /// <summary>
        /// 批量账套备份设置窗口关闭
        /// </summary>
        private void Closing()
        {
            // BeforeClosing from the base class runs first. After that, the type is removed from
            // SimpleIoc and both messenger registrations are dropped, so this instance stops
            // receiving check messages.
            BeforeClosing();

            SimpleIoc.Default.Unregister<LocalBatchAutoBackupSetModel>();
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
        }

        /// <summary>
        /// 接收消息（传值）
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            // The message content is an account number. The row's AcctChecked value is read as the
            // state after the user clicked it.
            switch (msg.Notification)
            {
                //设置勾选其中一个账套
                case "CheckOne_LocalBatchAutoBakAcct":
                    if (m_BatchBackupAcctInfoList.Count > 0)
                    {
                        //本次选中账套
                        AcctManInfo acctInfo = m_BatchBackupAcctInfoList.Where(i => i.AcctNumber == msg.Content).First();
                        if (acctInfo != null)
                        {
                            //本次选中账套勾选状态
                            bool isChecked = acctInfo.AcctChecked;
                            //本次选中账套的编码
                            string acctNum = acctInfo.AcctNumber;
                            if (isChecked)
                            {
                                //1.是否已手工设置自动备份方案
                                if (!string.IsNullOrEmpty(acctInfo.HappenTime))
                                {
                                    // Checking an account that has its own plan asks for
                                    // confirmation. Answering No clears the row's AcctChecked and
                                    // leaves the checked list unchanged.
                                    if (GUtility.ShowQuestionMessage("已手工设置自动备份方案，勾选后将按照右边的批量自动备份设置方案对该账套进行备份，是否确定勾选？", false) == MessageBoxResult.No)
                                    {
                                        acctInfo.AcctChecked = false;
                                        return;
                                    }
                                    else
                                    {
                                        // The Contains checks keep each account number in the list
                                        // at most once, even when the same check message repeats.
                                        if (!m_AcctCheckedList.Contains(acctNum))
                                        {
                                            m_AcctCheckedList.Add(acctNum);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!m_AcctCheckedList.Contains(acctNum))
                                    {
                                        m_AcctCheckedList.Add(acctNum);
                                    }
                                }
                            }
                            else
                            {
                                // Unchecking removes the number. Remove takes out only the first
                                // occurrence.
                                if (m_AcctCheckedList.Contains(acctNum))
                                {
                                    m_AcctCheckedList.Remove(acctNum);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                //设置勾选所有账套
                case "CheckAll_LocalBatchAutoBakAcct":
                    // Adds every listed account number that is missing, without duplicates. The
                    // rows' AcctChecked values are not changed here.
                    foreach (var acct in m_BatchBackupAcctInfoList)
                    {
                        if (!m_AcctCheckedList.Contains(acct.AcctNumber))
                        {
                            m_AcctCheckedList.Add(acct.AcctNumber);
                        }
                    }
                    break;
                //设置不勾选所有账套
                case "CheckNone_LocalBatchAutoBakAcct":
                    // Replaces the list with a new empty one instead of clearing it in place, so
                    // every account will be treated as unchecked on save.
                    m_AcctCheckedList = new List<string>();
                    break;
            }
        }

        /// <summary>
        /// 备份设置检查
        /// </summary>
        private bool CheckFirst()
        {
            // Trim is called directly on AcctPath, so this requires it to be non-null. Loading and
            // the field initializer both set it to a string.
            if (string.IsNullOrEmpty(AcctPath.Trim()))
            {
                GUtility.ShowOKMessage(GUtility.DisText(154));
                return false;
            }
            if (!System.IO.Directory.Exists(AcctPath))
            {
                GUtility.ShowOKMessage(GUtility.DisText(155));
                return false;
            }
            if (IsDel)
            {
                if (string.IsNullOrEmpty(OverDay))
                {
                    GUtility.ShowOKMessage(GUtility.DisText(157));
                    return false;
                }
                // Compares the raw text, so only the exact string "0" is caught here. Whether the
                // value is numeric is checked later, in CheckSecond.
                if (OverDay == "0")
                {
                    GUtility.ShowOKMessage(GUtility.DisText(158));
                    return false;
                }
            }

            // The trimmed path is written back, and a change raises AcctPath's notification. For
            // example, " D:\Bak " becomes "D:\Bak".
            AcctPath = AcctPath.Trim();
            if (AcctPath.Length > 2)
            {
                string tempPath = AcctPath.Substring(0, 2);
                // Rejects paths that begin with two backslashes, such as "\\server\share". The
                // check runs only when the path is longer than two characters.
                if (tempPath == "\\\\")
                {
                    GUtility.ShowOKMessage(GUtility.DisText(159));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 计划检查
        /// </summary>
        private bool CheckSecond(string sDel)
        {
            #region 小时
            try
            {
                // Two kinds of failure give different messages. "24" passes parsing but fails the
                // range test, which shows text 160. "ab" makes int.Parse throw, and the catch
                // shows text 161 instead.
                if (int.Parse(StartHH) > 23 || int.Parse(StartHH) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(160));
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(161));
                return false;
            }
            #endregion

            #region 分
            try
            {
                // The minute check follows the same pattern as the hour check. For example, "60"
                // is out of range and "6x" fails parsing.
                if (int.Parse(StartMM) > 59 || int.Parse(StartMM) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(162));
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(163));
                return false;
            }
            #endregion

            #region 秒
            try
            {
                if (int.Parse(StartSS) > 59 || int.Parse(StartSS) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(164));
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(165));
                return false;
            }
            #endregion

            #region 备份频率
            try
            {
                // The frequency only needs to parse as an integer. No range is enforced, so "0" or
                // "-3" gets through.
                int.Parse(StartDay);
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(166));
                return false;
            }
            #endregion

            #region 过期天
            try
            {
                // The sDel flag from the caller is "1" exactly when IsDel is true, so OverDay is
                // validated here only when cleanup is on.
                if (sDel == "1")
                {
                    int.Parse(OverDay);
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(167));
                return false;
            }
            #endregion

            // Reaching here means every field that was checked holds an integer in range, so the
            // int.Parse calls in BatchBackupAcctSave will succeed on those values.
            return true;
        }
        #endregion
    }
}
