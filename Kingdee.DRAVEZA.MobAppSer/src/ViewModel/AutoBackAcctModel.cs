/*
 * The window sends a "LoadWindow" notification with an AcctManInfo, which fills AcctNum and
 * AcctName. LoadedCommand then reads the stored plan as JSON and copies it into the bound
 * properties and m_AcctInfo. BackupAcctCommand validates in two passes, builds a key=value string
 * and saves it; ClearSetCommand saves an empty string instead. Both success paths send
 * CLOSE_UPGRADEACT. ClosingCommand removes the messenger and locator registrations. Order matters:
 * only Loaded sets m_AcctInfo, and saving, clearing and the clash check read its AcctNumber.
 */
using System.Collections.ObjectModel;
using System.Text;

using System;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using Newtonsoft.Json;
using Kingdee.DRAVEZA.MobAppSer.Models;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// View model for the scheduled backup plan of one accounting book: folder, day, time and
    /// removal of old copies. It loads the plan, validates edits and saves or clears it through
    /// GUtility.BizExtend.
    /// </summary>
    public class AutoBackAcctModel : ViewModelBase
    {
        string m_AcctName =string.Empty;
        string m_AcctPath = string.Empty;
        string m_AcctNum = string.Empty;
        string m_FileName = string.Empty;
        /// <summary>
        /// Default backup day; Loaded resets StartDay to "7" and replaces it only when the stored
        /// plan has a HappenDay.
        /// </summary>
        string m_StartDay = "7";
        /// <summary>
        /// Time parts are kept as strings for the text boxes and are parsed only in CheckSecond.
        /// </summary>
        string m_StartHH = "00";
        string m_StartMM = "00";
        string m_StartSS = "00";
        bool m_IsDel = false;
        /// <summary>
        /// Days after which old copies are removed; validated only when IsDel is true, though
        /// BuilderInfo writes it in every case.
        /// </summary>
        string m_OverDay = "7";
        /// <summary>
        /// The plan entry last read by Loaded; its AcctNumber keys the save, clear and same-time
        /// checks.
        /// </summary>
        AcctManInfo m_AcctInfo;
        /// <summary>
        /// Clearing is enabled only when a stored plan has both a time containing a colon and a
        /// HappenDay.
        /// </summary>
        bool m_ClearEnable = false;

        public AutoBackAcctModel()
        {
            BingCommand();
            // Closing removes this registration, so after the window closes this view model stops
            // receiving notifications.
            Messenger.Default.Register<NotificationMessage<object>>(this, (obj) => OnNotificationMessage(obj));
        }
        /// <summary>
        /// Each setter raises PropertyChanged only when the value really changes, and the final
        /// true also broadcasts the old and new values through the MvvmLight messenger.
        /// </summary>
        public string AcctName
        {
            get
            {
                return m_AcctName;
            }
            set
            {
                if (m_AcctName != value)
                {
                    string oldVal = m_AcctName;
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName", oldVal, value, true);
                }
            }
        }
        public string AcctPath
        {
            get
            {
                return m_AcctPath;
            }
            set
            {
                if (m_AcctPath != value)
                {
                    string oldVal = m_AcctPath;
                    m_AcctPath = value;
                    RaisePropertyChanged("AcctPath", oldVal, value, true);
                }
            }
        }
        public string AcctNum
        {
            get
            {
                return m_AcctNum;
            }
            set
            {
                if (m_AcctNum != value)
                {
                    string oldVal = m_AcctNum;
                    m_AcctNum = value;
                    RaisePropertyChanged("AcctNum", oldVal, value, true);
                }
            }
        }
        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                if (m_FileName != value)
                {
                    string oldVal = m_FileName;
                    m_FileName = value;
                    RaisePropertyChanged("FileName", oldVal, value, true);
                }
            }
        }

        public string StartDay
        {
            get
            {
                return m_StartDay;
            }
            set
            {
                if (m_StartDay != value)
                {
                    string oldVal = m_StartDay;
                    m_StartDay = value;
                    RaisePropertyChanged("StartDay", oldVal, value, true);
                }
            }
        }
        public string StartHH
        {
            get
            {
                return m_StartHH;
            }
            set
            {
                if (m_StartHH != value)
                {
                    string oldVal = m_StartHH;
                    m_StartHH = value;
                    RaisePropertyChanged("StartHH", oldVal, value, true);
                }
            }
        }
        public string StartMM
        {
            get
            {
                return m_StartMM;
            }
            set
            {
                if (m_StartMM != value)
                {
                    string oldVal = m_StartMM;
                    m_StartMM = value;
                    RaisePropertyChanged("StartMM", oldVal, value, true);
                }
            }
        }
        public string StartSS
        {
            get
            {
                return m_StartSS;
            }
            set
            {
                if (m_StartSS != value)
                {
                    string oldVal = m_StartSS;
                    m_StartSS = value;
                    RaisePropertyChanged("StartSS", oldVal, value, true);
                }
            }
        }
        /// <summary>
        /// BackupAcct turns this flag into the text "1" or "0" sent as IsDel in the plan string.
        /// </summary>
        public bool IsDel
        {
            get
            {
                return m_IsDel;
            }
            set
            {
                if (m_IsDel != value)
                {
                    bool oldVal = m_IsDel;
                    m_IsDel = value;
                    RaisePropertyChanged("IsDel", oldVal, value, true);
                }
            }
        }
        public string OverDay
        {
            get
            {
                return m_OverDay;
            }
            set
            {
                if (m_OverDay != value)
                {
                    string oldVal = m_OverDay;
                    m_OverDay = value;
                    RaisePropertyChanged("OverDay", oldVal, value, true);
                }
            }
        }

        public bool ClearEnable
        {
            get
            {
                return m_ClearEnable;
            }
            set
            {
                if (m_ClearEnable != value)
                {
                    bool oldVal = m_ClearEnable;
                    m_ClearEnable = value;
                    RaisePropertyChanged("ClearEnable", oldVal, value, true);
                }
            }
        }

      
        /// <summary>
        /// Only "LoadWindow" is handled, and its content is expected to be an AcctManInfo.
        /// </summary>
        private object OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadWindow":
                    AcctManInfo entity = msg.Content as AcctManInfo;
                    // AcctNum is the key Loaded later uses to look up the stored plan.
                    AcctNum = entity.AcctNumber;
                    AcctName = entity.AcctName;
                    break;
            }
            return null;
        }

   
        public RelayCommand BackupAcctCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取窗体所有设置的命令
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }
       

        /// <summary>
        /// 清除自动备份设置
        /// </summary>
        public RelayCommand ClearSetCommand
        {
            get;
            private set;
        }
     
        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingCommand()
        {
            // All four commands are always enabled; validation happens inside BackupAcct instead
            // of in a CanExecute check.
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            BackupAcctCommand = new RelayCommand(() => BackupAcct(), () => true);
            ClearSetCommand = new RelayCommand(() => ClearSet(), () => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);            
        }
        /// <summary>
        /// 关闭调用
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            // Both registrations are removed here, so a new window gets a fresh locator entry and
            // this instance no longer receives messages.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.AutoBackAcctModel);
            return null;
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            string outStr = string.Empty;
            // The clear flag and day are reset before reading, so an account set with no stored
            // plan shows day 7 and cannot be cleared.
            ClearEnable = false;
            StartDay = "7";

            // When GetAutoBackInfo returns false, the defaults set above are kept and m_AcctInfo
            // is left unchanged.
            if (GUtility.BizExtend.GetAutoBackInfo(AcctNum, out outStr))
            {
                ObservableCollection<AcctManInfo> inPlan = new ObservableCollection<AcctManInfo>();
                // outStr is a JSON array of AcctManInfo; the empty collection created on the line
                // above is replaced by this result.
                inPlan = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(outStr);
                if (inPlan == null)
                {
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败！");
                    return null;
                }
                // Every entry writes the same properties, so with several entries the last one
                // wins, and m_AcctInfo ends up as the last entry.
                foreach (AcctManInfo info in inPlan)
                {
                    AcctPath = info.BackPath;
                    if (!string.IsNullOrEmpty(info.HappenDay))
                        StartDay = info.HappenDay;
                    // IndexOf > 0 requires a colon after the first character; "08:30:00" splits
                    // into HH "08", MM "30" and SS "00", and only then is clearing enabled.
                    if(info.HappenTime.IndexOf(":")>0)
                    {
                        string[] time = info.HappenTime.Split(':');
                        StartHH = time[0];
                        StartMM = time[1];
                        StartSS = time[2];
                        ClearEnable = true;
                    }


                    // Only the text "1" turns removal on; any other value leaves IsDel and OverDay
                    // as they were.
                    if (info.IsDel == "1")
                    {
                        IsDel = true;
                        OverDay = info.overday;
                    }
                    // This runs after the time check, so a missing HappenDay disables clearing
                    // even when a valid time was found.
                    if (string.IsNullOrEmpty(info.HappenDay))
                        ClearEnable = false;
                    m_AcctInfo = info;

                }
            }
            return null;

        }
        /// <summary>
        /// 清除服务器上的自动备份设置
        /// </summary>
        /// <returns></returns>
        private object ClearSet()
        {
            string outerr = string.Empty;
            // An empty plan string is what clears the stored settings; m_AcctInfo must already
            // have been set by Loaded.
            if (GUtility.BizExtend.SetAutoBackInfo(m_AcctInfo.AcctNumber, "", out outerr))
            {
                GUtility.ShowOKMessage("清除成功！");
                // Sends the same close message as a successful save, so the window is asked to
                // close after either.
                ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
                return null;
            }
            else
            {
                GUtility.ShowOKMessage("自动备份设置清除失败，失败原因：" + outerr);
                return null;
            }
        }

        /// <summary>
        /// First validation pass, covering path, file prefix and removal days without parsing
        /// numbers. It shows the first problem found and returns false.
        /// </summary>
        private bool CheckFirst()
        {
            if (string.IsNullOrEmpty(AcctPath.Trim()))
            {
                GUtility.ShowOKMessage("备份路径不可为空。");
                return false;
            }
            if (!Directory.Exists(AcctPath))
            {
                GUtility.ShowOKMessage("备份路径无效。");
                return false;
            }
            if (string.IsNullOrEmpty(AcctName))
            {
                GUtility.ShowOKMessage("文件前缀为空。");
                return false;
            }
            if (IsDel)
            {
                if (string.IsNullOrEmpty(OverDay))
                {
                    GUtility.ShowOKMessage("删除文件的对应天数不为空。");
                    return false;
                }
                // Only the exact text "0" is rejected here; CheckSecond later checks only that the
                // value parses as an integer.
                if (OverDay == "0")
                {
                    GUtility.ShowOKMessage("删除文件的对应天数不能为0。");
                    return false;
                }
            }
            // The trimmed path is written back, so the network-path test and the saved plan use it
            // without surrounding spaces.
            AcctPath = AcctPath.Trim();
            // Paths starting with two backslashes, such as a UNC share, are refused; a path of two
            // characters or fewer skips this test.
            if (AcctPath.Length > 2)
            {
                string s = AcctPath.Substring(0, 2);
                if (s == "\\\\")
                {
                    GUtility.ShowOKMessage("不支持网络路径备份。");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Second pass: hours must parse in 0-23, and minutes and seconds in 0-59. For example,
        /// "24" fails the range test, while "ab" throws in int.Parse and is reported as a format
        /// error. StartDay only needs to parse as an integer, and OverDay is parsed only when sDel
        /// is "1".
        /// </summary>
        private bool CheckSecond(string sDel)
        {
            try
            {
                if (int.Parse(StartHH) > 23 || int.Parse(StartHH) < 0)
                {
                    GUtility.ShowOKMessage("备份的小时不能超过23。");
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage("备份的小时格式不对。");
                return false;
            }
            try
            {
                if (int.Parse(StartMM) > 59 || int.Parse(StartMM) < 0)
                {
                    GUtility.ShowOKMessage("备份的分不能超过60。");
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage("备份的分格式不对。");
                return false;
            }
            try
            {
                if (int.Parse(StartSS) > 59 || int.Parse(StartSS) < 0)
                {
                    GUtility.ShowOKMessage("备份的秒不能超过60。");
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage("备份的秒格式不对。");
                return false;
            }
            try
            {
                int.Parse(StartDay);
            }
            catch
            {
                GUtility.ShowOKMessage("发生的天格式不对。");
                return false;
            }

            try
            {
                if (sDel == "1")
                    int.Parse(OverDay);
            }
            catch
            {
                GUtility.ShowOKMessage("删除文件的天格式不对。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the text sent to SetAutoBackInfo, e.g.
        /// FAcctName=A,FDBName=001,BKDir=D:\Bak,FileName=A,HappendDay=7,HappendTime=08:30:00,IsDel=1,OverDay=7;
        /// AcctName fills both FAcctName and FileName.
        /// </summary>
        private string BuilderInfo(string sDel)
        {
             StringBuilder info = new StringBuilder();
            info.Append("FAcctName=");
            info.Append(AcctName);
            info.Append(",FDBName=");
            info.Append(m_AcctInfo.AcctNumber);
            info.Append(",BKDir=");
            info.Append(AcctPath);
            info.Append(",FileName=");
            info.Append(AcctName);
            info.Append(",HappendDay=");
            info.Append(StartDay);
            info.Append(",HappendTime=");
            info.Append(StartHH);
            info.Append(":");
            info.Append(StartMM);
            info.Append(":");
            info.Append(StartSS);
            info.Append(",IsDel=");
            info.Append(sDel);
            info.Append(",OverDay=");
            info.Append(OverDay);
            return info.ToString();
        }
        /// <summary>
        /// 备份账套
        /// </summary>
        /// <returns></returns>
        private object BackupAcct()
        {
            // Any exception from validation, building or the server calls is logged and swallowed,
            // and the window stays open.
            try
            {
                //第一份判断
                if (!CheckFirst())
                    return null;
                // The flag travels as the text "1" or "0", the same form Loaded compares against
                // when reading the plan back.
                string isDel = "0";
                if (IsDel)
                    isDel = "1";

                // Parsing runs only after CheckFirst, so the path and prefix are already checked
                // before the time fields are.
                if (!CheckSecond(isDel))
                    return null;
                string info = BuilderInfo(isDel);

                //判断其它方案的时间是否相同
                string outerr = string.Empty;
                // When another plan uses the identical HH:MM:SS, the user must confirm, and only
                // Yes continues to the save.
                if (GUtility.BizExtend.HasSameBackupPlan(m_AcctInfo.AcctNumber, StartHH + ":" + StartMM + ":" + StartSS, out outerr))
                {
                    if (GUtility.ShowQuestionMessage("当前方案的备份时间与其它方案的备份时间相同，将导致自动备份失效。建议您设置备份时间差至少10分钟以上。是否继续保存？",false) != MessageBoxResult.Yes)
                    {
                        return null;
                    }
                }
                    
                // outerr is reused from the clash check; if saving fails, it carries the save
                // error shown to the user.
                if (GUtility.BizExtend.SetAutoBackInfo(m_AcctInfo.AcctNumber, info, out outerr))
                {
                    GUtility.ShowOKMessage("自动备份方案设置成功！");
                    ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
                    return null;
                }
                else
                {
                    GUtility.ShowOKMessage("自动备份设置保存失败，失败原因：" + outerr);
                    return null;
                }


            }
            catch (Exception er)
            {
                GUtility.WriteOparetionLog("自动备份出错：" + er.ToString());
                return null;
            }


        }


       
    }

   
}
