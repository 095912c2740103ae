/*
 * Edits the local automatic backup plan for one account. A Load_LocalAutoBakSetWindow message
 * supplies the account number and name, and LoadedCommand then reads the stored plan as JSON into
 * the bound properties, keeping the last item in m_AcctInfo. BackupAcctCommand validates the path
 * and schedule in two passes and builds a comma-separated key=value string. It then asks about
 * duplicate plans and batch mode, and saves through GUtility.BizExtend.SetAutoBackInfo.
 * ClearSetCommand saves an empty string for the same account. Both save paths read
 * m_AcctInfo.AcctNumber, so they need m_AcctInfo to have been set by Loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class LocalAutoBackupSetModel : ParentViewModel
    {
        public LocalAutoBackupSetModel()
        {
            BingCommand();

            Messenger.Default.Register<NotificationMessage<object>>(this, OnNotificationMessage);
        }

        /// <summary>
        /// 来自子VM传过来的消息通知的处理
        /// </summary>
        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            // This message must arrive before LoadedCommand runs, because Loaded looks the plan up
            // by AcctNum. The content is cast with as, so anything other than an AcctManInfo
            // yields null, and reading its members then throws.
            switch (msg.Notification)
            {
                case "Load_LocalAutoBakSetWindow":
                    AcctManInfo acctInfo = ((GalaSoft.MvvmLight.Messaging.GenericMessage<object>)msg).Content as AcctManInfo;
                    this.AcctNum = acctInfo.AcctNumber;
                    this.AcctName = acctInfo.AcctName;
                    break; 
                default:
                    break;
            }
        }

        /// <summary>
        /// Last stored plan item read by Loaded. Its AcctNumber, not AcctNum, is the key used when
        /// saving, clearing and checking for duplicates.
        /// </summary>
        AcctManInfo m_AcctInfo;

        public RelayCommand BackupAcctCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand ClearSetCommand { get; private set; }

        string m_AcctName = string.Empty;
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }
                string oldValue = m_AcctName;
                m_AcctName = value;
                RaisePropertyChanged("AcctName", oldValue, value, true);
            }
        }

        string m_AcctPath = string.Empty;
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath == value)
                {
                    return;
                }
                string oldValue = m_AcctPath;
                m_AcctPath = value;
                RaisePropertyChanged("AcctPath", oldValue, value, true);
            }
        }

        string m_AcctNum = string.Empty;
        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum == value)
                {
                    return;
                }
                string oldValue = m_AcctNum;
                m_AcctNum = value;
                RaisePropertyChanged("AcctNum", oldValue, value, true);
            }
        }

        string m_FileName = string.Empty;
        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName == value)
                {
                    return;
                }
                string oldValue = m_FileName;
                m_FileName = value;
                RaisePropertyChanged("FileName", oldValue, value, true);
            }
        }

        /// <summary>
        /// The day interval, hour, minute, second and OverDay are kept as text for binding and are
        /// parsed only in CheckSecond. The defaults are 7 days and 12:00:00.
        /// </summary>
        string m_StartDay = "7";
        public string StartDay
        {
            get { return m_StartDay; }
            set
            {
                if (m_StartDay == value)
                {
                    return;
                }
                string oldValue = m_StartDay;
                m_StartDay = value;
                RaisePropertyChanged("StartDay", oldValue, value, true);
            }
        }

        string m_StartHH = "12";
        public string StartHH
        {
            get { return m_StartHH; }
            set
            {
                if (m_StartHH == value)
                {
                    return;
                }
                string oldValue = m_StartHH;
                m_StartHH = value;
                RaisePropertyChanged("StartHH", oldValue, value, true);
            }
        }

        string m_StartMM = "00";
        public string StartMM
        {
            get { return m_StartMM; }
            set
            {
                if (m_StartMM == value)
                {
                    return;
                }
                string oldValue = m_StartMM;
                m_StartMM = value;
                RaisePropertyChanged("StartMM", oldValue, value, true);
            }
        }

        string m_StartSS = "00";
        public string StartSS
        {
            get { return m_StartSS; }
            set
            {
                if (m_StartSS == value)
                {
                    return;
                }
                string oldValue = m_StartSS;
                m_StartSS = value;
                RaisePropertyChanged("StartSS", oldValue, value, true);
            }
        }

        bool m_IsDel;
        public bool IsDel
        {
            get { return m_IsDel; }
            set
            {
                if (m_IsDel == value)
                {
                    return;
                }
                bool oldValue = m_IsDel;
                m_IsDel = value;
                RaisePropertyChanged("IsDel", oldValue, value, true);
            }
        }

        string m_OverDay = "7";
        public string OverDay
        {
            get { return m_OverDay; }
            set
            {
                if (m_OverDay == value)
                {
                    return;
                }
                string oldValue = m_OverDay;
                m_OverDay = value;
                RaisePropertyChanged("OverDay", oldValue, value, true);
            }
        }

        /// <summary>
        /// Ends up true only when a loaded plan has both a time containing a colon and a non-empty
        /// HappenDay; Loaded resets it to false first.
        /// </summary>
        bool m_ClearEnable = false;
        public bool ClearEnable
        {
            get { return m_ClearEnable; }
            set
            {
                if (m_ClearEnable == value)
                {
                    return;
                }
                bool oldValue = m_ClearEnable;
                m_ClearEnable = value;
                RaisePropertyChanged("ClearEnable", oldValue, value, true);
            }
        }
        /// <summary>
        /// 是否批量备份
        /// </summary>
        bool m_IsBatchAutoBackup = false;
        public bool IsBatchAutoBackup
        {
            get { return m_IsBatchAutoBackup; }
            set
            {
                if (m_IsBatchAutoBackup == value)
                {
                    return;
                }
                bool oldValue = m_IsBatchAutoBackup;
                m_IsBatchAutoBackup = value;
                RaisePropertyChanged("IsBatchAutoBackup", oldValue, value, true);
            }
        }

        private void BingCommand()
        {
            LoadedCommand = new RelayCommand(() =>
            {
                Loaded();
            });

            BackupAcctCommand = new RelayCommand(() =>
            {
                BackupAcct();
            });

            ClearSetCommand = new RelayCommand(() =>
            {
                ClearSet();
            });


            ClosingCommand = new RelayCommand(() =>
            {
                Closing();
            });
        }

        private void Closing()
        {
            BeforeClosing();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<NotificationMessage<object>>(this);
            SimpleIoc.Default.Unregister<LocalAutoBackupSetModel>();            
        }

        /// <summary>
        /// Only ClearEnable and StartDay are reset before the lookup; the other properties keep
        /// whatever they held, including values from an earlier load.
        /// </summary>
        private void Loaded()
        {
            string errMessage = string.Empty;
            ClearEnable = false;
            StartDay = "7";
            // On success the out parameter holds the plan as JSON, not an error text, and is
            // deserialized into AcctManInfo items. A null result is logged and leaves the
            // defaults.
            if (GUtility.BizExtend.GetAutoBackInfo(AcctNum, out errMessage))
            {
                ObservableCollection<AcctManInfo> lst = new ObservableCollection<AcctManInfo>();
                lst = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(errMessage);
                if (lst == null)
                {
                    GUtility.WriteSerLog(GUtility.DisText(147) /**获取本地自动备份设置失败！**/);
                    return;
                }
                // Each item overwrites the same properties, so with several items the last one
                // wins and becomes m_AcctInfo. With none, m_AcctInfo keeps its previous value.
                foreach (AcctManInfo item in lst)
                {
                    // An empty stored path falls back to the saved BKPath location.
                    this.AcctPath = string.IsNullOrEmpty(item.BackPath) ? AcctGUtility.GetAcctSavePath("BKPath") : item.BackPath;
                    if (!string.IsNullOrEmpty(item.HappenDay))
                    {
                        this.StartDay = item.HappenDay;
                    }
                    // IndexOf > 0 requires a colon after the first character, and the split then
                    // reads three parts: 08:30:15 gives StartHH 08, StartMM 30 and StartSS 15. A
                    // value with only one colon throws on the third index.
                    if (item.HappenTime.IndexOf(":") > 0)
                    {
                        string[] stringList = item.HappenTime.Split(':');
                        this.StartHH = stringList[0];
                        this.StartMM = stringList[1];
                        this.StartSS = stringList[2];
                        this.ClearEnable = true;
                    }
                    // IsDel is only ever set to true here, so a plan whose IsDel is not 1 leaves
                    // IsDel and OverDay as they were.
                    if (item.IsDel == "1")
                    {
                        this.IsDel = true;
                        this.OverDay = item.overday;
                    }
                    // A plan without a day disables clearing even when a time was found above.
                    if (string.IsNullOrEmpty(item.HappenDay))
                    {
                        ClearEnable = false;
                    }
                    this.IsBatchAutoBackup = item.IsBatchAutoBackup;
                    m_AcctInfo = item;
                }
            }
        }

        /// <summary>
        /// Clearing saves an empty info string under m_AcctInfo.AcctNumber. Success closes the
        /// window through Close_LocalAutoBackSet; on failure the returned error is appended to the
        /// message.
        /// </summary>
        private void ClearSet()
        {
            string errMessage = string.Empty;
            if (GUtility.BizExtend.SetAutoBackInfo(m_AcctInfo.AcctNumber, "", out errMessage))
            {
                GUtility.ShowSuccessMessage(GUtility.DisText(152) /**清除设定成功！**/);
                GUtility.SendOpMessage("Close_LocalAutoBackSet");
            }
            else
            {
                GUtility.ShowOKMessage(GUtility.DisText(153) /**清除设定失败！**/ + errMessage);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each with its own message:
        /// empty path, missing directory, empty AcctName, then OverDay when deletion is on. OverDay
        /// is compared as text, so 0 is rejected here, but 00 passes and is only parsed later.
        /// </summary>
        private bool CheckFirst()
        {
            if (string.IsNullOrEmpty(this.AcctPath.Trim()))
            {
                GUtility.ShowOKMessage(GUtility.DisText(154) /**备份路径不为空!**/); return false;
            }
            else if (!Directory.Exists(this.AcctPath))
            {
                GUtility.ShowOKMessage(GUtility.DisText(155) /**备份路径不存在!**/); return false;
            }
            else if (string.IsNullOrEmpty(this.AcctName))
            {
                GUtility.ShowOKMessage(GUtility.DisText(156) /**备份文件名不为空!**/); return false;
            }

            if (this.IsDel)
            {
                if (string.IsNullOrEmpty(this.OverDay))
                {
                    GUtility.ShowOKMessage(GUtility.DisText(157) /**删除指定天数前的备份文件，指定天数不能为空!**/); return false;
                }
                else if (this.OverDay == "0")
                {
                    GUtility.ShowOKMessage(GUtility.DisText(158)/**删除指定天数前的备份文件，指定天数不能为0!**/); return false;
                }
            }
            // The trimmed path is stored back, so the saved plan uses it. A path starting with two
            // backslashes, such as \\host\share, is refused, while values of two characters or
            // fewer skip this check.
            this.AcctPath = this.AcctPath.Trim();
            if (this.AcctPath.Length > 2)
            {
                string str = this.AcctPath.Substring(0, 2);
                if (str == @"\\")
                {
                    GUtility.ShowOKMessage(GUtility.DisText(159)/**备份路径必须在本地！**/); return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each field is parsed in its own try. A non-numeric value throws and shows the
        /// numbers-only message, while a parsed value out of range shows the range message. For
        /// example, StartHH 24 fails the range check, ab fails parsing, and -1 parses but is below
        /// 0.
        /// </summary>
        private bool CheckSecond(string sDel)
        {
            try
            {
                if (int.Parse(this.StartHH) > 23 || int.Parse(this.StartHH) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(160)/**开机开始备份时间(时)只能是0-23之间!**/);
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(161)/**开机开始备份时间(时)只能是数字!**/);
                return false;
            }
            try
            {
                if (int.Parse(this.StartMM) > 59 || int.Parse(this.StartMM) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(162)/**开机开始备份时间(分)只能是0-59之间!**/);
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(163)/**开机开始备份时间(分)只能是数字!**/);
                return false;
            }

            try
            {
                if (int.Parse(this.StartSS) > 59 || int.Parse(this.StartSS) < 0)
                {
                    GUtility.ShowOKMessage(GUtility.DisText(164)/**开机开始备份时间(秒)只能是0-59之间!**/);
                    return false;
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(165)/**开机开始备份时间(秒)只能是数字!**/);
                return false;
            }

            // StartDay is only checked to be an integer, with no range limit.
            try
            {
                int.Parse(this.StartDay);
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(166)/**系统间隔天数只能是数值!**/);
                return false;
            }

            // OverDay is parsed only when deletion is on (sDel is 1), so any text passes when it
            // is off.
            try
            {
                if (sDel == "1")
                {
                    int.Parse(this.OverDay);
                }
            }
            catch
            {
                GUtility.ShowOKMessage(GUtility.DisText(167)/**删除指定天数前的备份文件，指定天数只能是数值!**/);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Builds the plan as comma-separated key=value pairs. For example, name A, account 001,
        /// path D:\Bak, the defaults and no deletion give
        /// FAcctName=A,FDBName=001,BKDir=D:\Bak,FileName=A,HappendDay=7,HappendTime=12:00:00,IsDel=0,OverDay=7,IsAutoBackUp=0.
        /// AcctName fills both FAcctName and FileName, and OverDay is written even when IsDel is 0.
        /// </summary>
        private string BuilderInfo(string sDel, string sAutoBackUp = "0")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("FAcctName=");
            sb.Append(this.AcctName);
            sb.Append(",FDBName=");
            sb.Append(m_AcctInfo.AcctNumber);
            sb.Append(",BKDir=");
            sb.Append(this.AcctPath);
            sb.Append(",FileName=");
            sb.Append(this.AcctName);
            sb.Append(",HappendDay=");
            sb.Append(this.StartDay);
            sb.Append(",HappendTime=");
            sb.Append(this.StartHH);
            sb.Append(":");
            sb.Append(this.StartMM);
            sb.Append(":");
            sb.Append(this.StartSS);
            sb.Append(",IsDel=");
            sb.Append(sDel);
            sb.Append(",OverDay=");
            sb.Append(this.OverDay);
            sb.Append(",IsAutoBackUp=");
            sb.Append(sAutoBackUp);

            return sb.ToString();
        }

        /// <summary>
        /// Both validation passes run before any question is asked. Any exception, including one
        /// from an unset m_AcctInfo, is written to the operation log and not shown to the user.
        /// </summary>
        private void BackupAcct()
        {
            try
            {
                if (!CheckFirst())
                {
                    return;
                }
                //端备份后删除 否。 是。
                string sDel = this.IsDel ? "1" : "0"; //0  1
                // This dialog always sends 0 for IsAutoBackUp.
                string sAutoBackUp = "0";
                if (!CheckSecond(sDel))
                {
                    return;
                }

                string info = BuilderInfo(sDel, sAutoBackUp);

                // The out value is reused: HasSameBackupPlan fills it with the existing plan's
                // description, which is shown in 【】. The question is asked only when a plan for
                // the same account and time exists, and any answer but Yes stops.
                string errMessage = string.Empty;
                //判断是否有相同的备份计划存在
                if (GUtility.BizExtend.HasSameBackupPlan(m_AcctInfo.AcctNumber, this.StartHH + ":" + this.StartMM + ":" + this.StartSS, out errMessage)
                    && GUtility.ShowQuestionMessage(string.Format(GUtility.DisText(168)/**指定时间已存在该账套的本地备份计划{0}，是否确认继续设置此计划？**/, "【" + errMessage + "】"), false)
                    != MessageBoxResult.Yes)
                {
                    return;
                }
                // In batch mode a second confirmation is required before saving.
                if (m_IsBatchAutoBackup && GUtility.ShowQuestionMessage(GUtility.DisText(603) /**静默备份将备份账户下所有账套，是否继续设置此计划？**/, false) != MessageBoxResult.Yes)
                {
                    return;
                }
                // On success the window is closed, and the account number is sent with
                // ToLoad_AutoCloudHand_BakInfo. On failure the returned error follows the message.
                if (GUtility.BizExtend.SetAutoBackInfo(m_AcctInfo.AcctNumber, info, out errMessage))
                {
                    GUtility.ShowSuccessMessage(GUtility.DisText(169)/**设定成功！**/);
                    GUtility.SendOpMessage("Close_LocalAutoBackSet");
                    GUtility.SendOpMessage<string>(m_AcctInfo.AcctNumber, "ToLoad_AutoCloudHand_BakInfo");
                }
                else
                {
                    GUtility.ShowOKMessage(GUtility.DisText(170)/**设定失败！**/ + errMessage);
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteOparetionLog(GUtility.DisText(171)/**备份本地帐套失败，失败详情：**/ + ex.ToString());
            }
        }

    }
}
