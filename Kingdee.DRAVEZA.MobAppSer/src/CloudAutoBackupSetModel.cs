/*
 * Backs the cloud auto-backup settings window for a single account. The constructor registers for
 * NotificationMessage<object>, and a "LoadCloudAutoBackAcctWindow" message fills the bound
 * properties from a CloudAutoAcctInfo, using defaults for empty fields. Ticking the auto-backup
 * box runs the main licence check and then CheckCloudAutoSubLic, which can offer a trial through
 * ToTrailSubLic. Any failure shows a message and unticks the box through SetUnvalidAutoStatus.
 * Saving checks the path, then the time, warns if another plan has the same schedule, stores the
 * settings, and then broadcasts a reload message and a close message. Closing drops both the
 * messenger registration and the SimpleIoc registration.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class CloudAutoBackupSetModel : ParentViewModel
    {
        /// <summary>
        /// The same product id is passed to the purchased and trial sub-licence queries, to the
        /// trial commit (as "ProdID") and to the local trial update (as "encryptid").
        /// </summary>
        private const string CloudAutoBackup_ProdID = "<cloud-auto-backup-product-id>";

        public CloudAutoBackupSetModel()
        {
            BingCommand();
            // The registration lasts until Closing unregisters it. Only the
            // LoadCloudAutoBackAcctWindow notification does anything; every other notification
            // falls to the empty default branch.
            Messenger.Default.Register<NotificationMessage<object>>(this, (obj) => OnNotificationMessage(obj));
        }

        #region “清除设置”命令属性

        /// <summary>
        /// 界面操作状态
        /// </summary>
        private bool m_ClearEnable;

        /// <summary>
        /// Enabled only when the loaded account already has a stored backup hour, so a clear can
        /// only be offered for a plan that was saved earlier.
        /// </summary>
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
                // With the final argument true, MvvmLight also broadcasts a PropertyChangedMessage
                // through the messenger. Every setter here does this except SpecialFolder.
                RaisePropertyChanged("ClearEnable", oldValue, value, true);
            }
        }

        #endregion “清除设置”命令属性

        #region 备份存储路径属性

        private string m_BKPath = string.Empty;

        /// <summary>
        /// Starts empty. On load it takes the account's stored path, or
        /// AcctGUtility.GetAcctSavePath("BKPath") when none is stored. CheckFirst validates it
        /// before saving.
        /// </summary>
        public string BKPath
        {
            get { return m_BKPath; }
            set
            {
                if (m_BKPath == value)
                {
                    return;
                }
                string oldValue = m_BKPath;
                m_BKPath = value;
                RaisePropertyChanged("BKPath", oldValue, value, true);
            }
        }

        #endregion 备份存储路径属性

        #region 账套编号属性

        private string m_AcctNum = string.Empty;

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

        #endregion 账套编号属性

        #region 系统目录属性

        private string m_SpecialFolder;

        public string SpecialFolder
        {
            get { return m_SpecialFolder; }
            set
            {
                if (m_SpecialFolder == value)
                {
                    return;
                }
                m_SpecialFolder = value;
                // Raises only the plain PropertyChanged event, with no messenger broadcast.
                RaisePropertyChanged("SpecialFolder");
            }
        }

        #endregion 系统目录属性

        #region 定时备份的小时属性

        /// <summary>
        /// Kept as text and parsed only by CheckSecond at save time. The default "12" is the same
        /// fallback the load uses when an account has no hour.
        /// </summary>
        private string m_BKSetTimeHour = "12";

        public string BKSetTimeHour
        {
            get { return m_BKSetTimeHour; }
            set
            {
                if (m_BKSetTimeHour == value)
                {
                    return;
                }
                string oldValue = m_BKSetTimeHour;
                m_BKSetTimeHour = value;
                RaisePropertyChanged("BKSetTimeHour", oldValue, value, true);
            }
        }

        #endregion 定时备份的小时属性

        #region 定时备份的分属性

        /// <summary>
        /// Text default "00", matching the fallback used on load when no minute is stored.
        /// </summary>
        private string m_BKSetTimeMin = "00";

        public string BKSetTimeMin
        {
            get { return m_BKSetTimeMin; }
            set
            {
                if (m_BKSetTimeMin == value)
                {
                    return;
                }
                string oldValue = m_BKSetTimeMin;
                m_BKSetTimeMin = value;
                RaisePropertyChanged("BKSetTimeMin", oldValue, value, true);
            }
        }

        #endregion 定时备份的分属性

        #region 自动备份启停属性

        private bool m_AutoStatus;

        /// <summary>
        /// Bound to the auto-backup checkbox. AutoStatusCheck and ToTrailSubLic reset it to false
        /// when the licence fails, and it is saved as "1" or "0".
        /// </summary>
        public bool AutoStatus
        {
            get { return m_AutoStatus; }
            set
            {
                if (m_AutoStatus == value)
                {
                    return;
                }
                bool oldValue = m_AutoStatus;
                m_AutoStatus = value;
                RaisePropertyChanged("AutoStatus", oldValue, value, true);
            }
        }

        #endregion 自动备份启停属性

        #region 消息处理

        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadCloudAutoBackAcctWindow":
                    // The message content must be a CloudAutoAcctInfo; the as-cast gives null for
                    // any other type.
                    CloudAutoAcctInfo acctInfo = ((GenericMessage<object>)msg).Content as CloudAutoAcctInfo;
                    this.AcctNum = acctInfo.DBName;
                    if (string.IsNullOrEmpty(acctInfo.BKPath))
                    {
                        this.BKPath = AcctGUtility.GetAcctSavePath("BKPath");
                    }
                    else
                    {
                        this.BKPath = acctInfo.BKPath;
                    }
                    this.SpecialFolder = acctInfo.SpecialFolder;

                    //如果已经设置过，下次再点时就可以点击清除设置
                    if (!string.IsNullOrEmpty(acctInfo.BKSetTimeHour))
                    {
                        this.ClearEnable = true;
                    }
                    else
                    {
                        this.ClearEnable = false;
                    }
                    // The hour and minute are set after ClearEnable, so the fallbacks "12" and
                    // "00" do not affect whether clearing is offered.
                    this.BKSetTimeHour = string.IsNullOrEmpty(acctInfo.BKSetTimeHour) ? "12" : acctInfo.BKSetTimeHour;
                    this.BKSetTimeMin = string.IsNullOrEmpty(acctInfo.BKSetTimeMin) ? "00" : acctInfo.BKSetTimeMin;
                    this.AutoStatus = acctInfo.AutoStatus;
                    break;

                default:
                    break;
            }
        }

        #endregion 消息处理

        #region 命令

        /// <summary>
        /// 账套备份命令
        /// </summary>
        public RelayCommand BackupAcctCommand { get; private set; }

        /// <summary>
        /// 窗体关闭命令
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        //清除设置
        public RelayCommand ClearSetCommand { get; private set; }

        /// <summary>
        /// 自动备份启用校验命令
        /// </summary>
        public RelayCommand<RoutedEventArgs> AutoStatusCheckCommand { get; private set; }

        /// <summary>
        /// Wires the four commands. None of them has a CanExecute condition.
        /// </summary>
        private void BingCommand()
        {
            BackupAcctCommand = new RelayCommand(() => {
                SetBackupAcctInfor(); });
            ClearSetCommand = new RelayCommand(() =>
            {
                ClearBackupAcctInfor();
            });
            ClosingCommand = new RelayCommand(() => { Closing(); });
            AutoStatusCheckCommand = new RelayCommand<RoutedEventArgs>(arg => { AutoStatusCheck(arg); });
        }

        /// <summary>
        /// 自动备份启用开关
        /// </summary>
        /// <param name="e"></param>
        private void AutoStatusCheck(RoutedEventArgs e)
        {
            // Takes the CheckBox from the routed event's Source; any other source is ignored.
            CheckBox checkBox = e.Source as CheckBox;
            if (checkBox == null)
            {
                return;
            }
            // Unticking is never checked against the licence. Only switching auto backup on goes
            // through the checks below.
            if (!checkBox.IsChecked.Value) //关闭不需要校验
            {
                return;
            }

            int subLicType = 0;
            string failedTipMsg = string.Empty;
            // The main licence is checked first; if it fails, the sub-licence is not looked at.
            if (!EncryptGUtility.CheckCloudAutoStatusMainLic(out failedTipMsg))
            {
                SetUnvalidAutoStatus(failedTipMsg);
                return;
            }

            if (!CheckCloudAutoSubLic(this.AcctNum, out subLicType, out failedTipMsg))
            {
                // Type 3 means a trial exists but has not started. Its message is a yes/no
                // question, so it goes to the trial prompt. Every other failure shows an error and
                // unticks the box. On success the box stays ticked and no message appears.
                if (subLicType == 3)//未启用云端试用，合并提示
                {
                    ToTrailSubLic(failedTipMsg);
                }
                else
                {
                    SetUnvalidAutoStatus(failedTipMsg);
                }
            }
        }

        /// <summary>
        /// 检测子产品授权
        /// </summary>
        /// <param name="acctNum"></param>
        /// <param name="subLicType">1正式-2试用-3未试用-4无子产品</param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckCloudAutoSubLic(string acctNum, out int subLicType, out string errMsg)
        {
            bool success = false;
            errMsg = "当前产品异常，不允许开启云端自动备份。";
            subLicType = 4;//默认无子产品授权

            //是否启用了云端备份
            int remain = 0;
            int totalCount = 0;
            DateTime maxEndDate = DateTime.MinValue;
            var genuineDatas = PubDBDAL.GetSpecialSubLicGenuineDataList(GUtility.PID, CloudAutoBackup_ProdID);
            if (genuineDatas != null && genuineDatas.Rows.Count > 0)
            {
                subLicType = 1;
                // Each row's end date and count are decoded with GFunction.Base64Decrypt.
                // maxEndDate tracks the latest end date across all rows, expired or not. Only rows
                // that have not expired add their FMaxUseCount to totalCount. Example: one row
                // ending in 30 days with count 2 and one that ended 10 days ago with count 5 give
                // totalCount 2 and a maxEndDate 30 days ahead.
                foreach (DataRow row in genuineDatas.Rows)
                {
                    string tempEndDate = row["FLicEndDate"].ToString();
                    if (string.IsNullOrEmpty(tempEndDate))
                    {
                        continue;
                    }
                    tempEndDate = GFunction.Base64Decrypt(tempEndDate);
                    if (DateTime.Parse(tempEndDate) > maxEndDate)
                    {
                        maxEndDate = DateTime.Parse(tempEndDate);
                    }
                    // TimeSpan.Days truncates toward zero, so an end date 12 hours in the past
                    // gives 0 and the row still counts as valid.
                    if ((DateTime.Parse(tempEndDate) - GUtility.CurrDateTime).Days < 0)
                    {
                        continue;
                    }
                    string tempMaxCount = row["FMaxUseCount"].ToString();
                    if (string.IsNullOrEmpty(tempMaxCount))
                    {
                        continue;
                    }
                    totalCount += int.Parse(GFunction.Base64Decrypt(tempMaxCount));
                }
                // Expiry is judged on the latest end date only. Example: dayOver -30 gives the
                // renewal message and -120 gives the repurchase message. If every row had an empty
                // end date, maxEndDate stays at DateTime.MinValue and the repurchase message is
                // shown.
                int dayOver = (maxEndDate - GUtility.CurrDateTime).Days;
                if (dayOver < 0)
                {
                    if (Math.Abs(dayOver) < 90)
                    {
                        errMsg = string.Format("当前产品已于{0}到期，不允许开启云端自动备份，请续租后再开启！", maxEndDate);
                    }
                    else
                    {
                        errMsg = string.Format("当前产品已于{0}到期，且过期超过90天，不允许开启云端自动备份，请重新购买后再开启！", maxEndDate);
                    }
                }
                else
                {
                    // count is how many accounts already have auto backup enabled, as returned by
                    // GetAutoStatusCountByStart. Enabling succeeds only while count is below
                    // totalCount: 2 enabled with 3 bought passes, 3 with 3 fails. The errMsg from
                    // this call is overwritten on both branches.
                    int count = GUtility.BizExtend.GetAutoStatusCountByStart(acctNum, out errMsg);
                    if (count >= totalCount)
                    {
                        errMsg = "启用云端备份账套个数超过已购买数，启用失败！";
                    }
                    else
                    {
                        errMsg = "启动云端备份成功！";
                        success = true;
                    }
                }
                return success;
            }

            // Only the first trial row is read. Status "1" or "2" counts as an active trial and
            // "0" as a trial not yet started.
            var trailDatas = PubDBDAL.GetSpecialSubLicTrialDataList(GUtility.PID, CloudAutoBackup_ProdID);
            string trailStatus = string.Empty;
            if (trailDatas != null && trailDatas.Rows.Count > 0)
            {
                trailStatus = trailDatas.Rows[0]["FTrialStatus"].ToString();
                if (trailStatus == "1" || trailStatus == "2")
                {
                    subLicType = 2;
                    string tempEndDate = trailDatas.Rows[0]["FLicEndDate"].ToString();
                    if (!string.IsNullOrEmpty(tempEndDate))
                    {
                        // An empty trial end date leaves maxEndDate at DateTime.MinValue, which
                        // gives the expired message. An empty count leaves totalCount at 0, so the
                        // count test fails.
                        maxEndDate = DateTime.Parse(GFunction.Base64Decrypt(tempEndDate));
                    }
                    string tempMaxCount = trailDatas.Rows[0]["FMaxUseCount"].ToString();
                    if (!string.IsNullOrEmpty(tempMaxCount))
                    {
                        totalCount = int.Parse(GFunction.Base64Decrypt(tempMaxCount));
                    }

                    if ((maxEndDate - GUtility.CurrDateTime).Days < 0)
                    {
                        errMsg = string.Format("当前试用产品已于{0}到期，不允许开启云端自动备份，请购买后再开启！", maxEndDate);
                    }
                    else
                    {
                        int count = GUtility.BizExtend.GetAutoStatusCountByStart(acctNum, out errMsg);
                        if (count >= totalCount)
                        {
                            errMsg = "启用云端备份账套个数超过试用数，启用失败！";
                        }
                        else
                        {
                            errMsg = "启动云端备份成功！";
                            success = true;
                        }
                    }
                }
                else if (trailStatus == "0")
                {
                    subLicType = 3;
                    errMsg = "当前产品暂未试用，不允许开启云端自动备份，是否立即试用？";
                }
            }
            return success;
        }

        /// <summary>
        /// 立即试用
        /// </summary>
        private void ToTrailSubLic(string questionMsg)
        {
            if (GUtility.ShowQuestionMessage(questionMsg, false) == MessageBoxResult.Yes)
            {
                Dictionary<string, string> procDict = new Dictionary<string, string>()
                {
                    {"Tid" , GUtility.OrgID},
                    {"Pid" , GUtility.PID},
                    {"ProductID" , GUtility.KISProductID},
                    {"ProdID" , CloudAutoBackup_ProdID},
                    {"ProductSN" , EncryptGUtility.BizProductInfo.SerialNo}
                };//子产品不传productversion

                string errMsg = string.Empty;
                string dravezaErrCode = string.Empty;
                var dravezaLic = Kingdee.DRAVEZA.MobAppSer.KCloud.DRAVEZACloudPassOPT.CommitSubLicTrial(procDict, out dravezaErrCode, out errMsg);//子应用的注册码不要传产品版本
                // A null result means the cloud commit failed, and errMsg carries the reason that
                // is shown.
                if (dravezaLic == null)
                {
                    SetUnvalidAutoStatus(errMsg);
                    return;
                }
                // Reads the "starttime", "endtime" and "maxcount" entries from the returned
                // licence.
                Dictionary<string, string> dicParam = new Dictionary<string, string>()
                    {
                        {"licstartdate" , dravezaLic["starttime"]},
                        {"licenddate" , dravezaLic["endtime"]},
                        {"maxusecount" , dravezaLic["maxcount"]},

                        {"pid" , GUtility.PID},
                        {"encryptid" , CloudAutoBackup_ProdID},
                        {"trialstatus" , "1"}
                    };
                if (PubDBDAL.UpdateSubLicTrialData(dicParam, out errMsg))
                {
                    GUtility.SendOpMessage("Refresh_LoginUserlist_Force");
                    return;
                }
                SetUnvalidAutoStatus(errMsg);
            }
            else
            {
                AutoStatus = false;
            }
        }

        /// <summary>
        /// Shows the reason, then sets AutoStatus to false so the bound checkbox unticks.
        /// </summary>
        private void SetUnvalidAutoStatus(string tipMsg)
        {
            GUtility.ShowErrorMessage(tipMsg);
            AutoStatus = false;
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        private void Closing()
        {
            BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<CloudAutoBackupSetModel>();
        }

        #endregion 命令

        #region 业务方法

        /// <summary>
        /// 清除备份账套设置信息
        /// </summary>
        private void ClearBackupAcctInfor()
        {
            string errMsg = string.Empty;
            bool isSucess = GUtility.BizExtend.ClearCloudAutoBackSetInfor(AcctNum, out errMsg);
            if (isSucess)
            {
                GUtility.ShowSuccessMessage("清除成功！");
                GUtility.SendOpMessage<string>(this.AcctNum, "ToLoad_CloudAuto_BakInfo");

                GUtility.SendOpMessage("Close_CloudAutoBackupSet");
            }
            else
            {
                GUtility.ShowOKMessage("自动备份设置清除失败，失败原因：" + errMsg);
            }
        }

        /// <summary>
        /// The checks run in order: empty path, then a directory that exists, then a network path.
        /// The first failure shows its message and returns false.
        /// </summary>
        private bool CheckFirst()
        {
            if (string.IsNullOrEmpty(BKPath.Trim()))
            {
                GUtility.ShowOKMessage("路径不可为空。");
                return false;
            }
            bool isPathExist = System.IO.Directory.Exists(BKPath);
            if (!isPathExist)
            {
                GUtility.ShowOKMessage("路径无效。");
                return false;
            }
            string path = BKPath.Trim();
            // A trimmed path that starts with two backslashes, such as \\server\share, is rejected
            // as a network path even when the directory exists.
            if (path.Length > 2)
            {
                string pathOfKCloud = path.Substring(0, 2);
                if (pathOfKCloud == @"\\")
                {
                    GUtility.ShowOKMessage("不支持网络路径备份。");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts hours 0 to 23 and minutes 0 to 59. Any int.Parse exception (empty, non-numeric
        /// or overflowing text) is caught and reported as a format error. Example: "7" and "5"
        /// pass, "24" fails the range check, and "ab" fails as bad format.
        /// </summary>
        private bool CheckSecond()
        {
            int hour;
            try
            {
                hour = int.Parse(BKSetTimeHour);
                if (hour > 23 || hour < 0)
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
                int min = int.Parse(BKSetTimeMin);
                if (min > 59 || min < 0)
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
            return true;
        }

        /// <summary>
        /// 保存账套备份设置
        /// </summary>
        private void SetBackupAcctInfor()
        {
            try
            {
                if (!CheckFirst())
                {
                    return;
                }

                if (!CheckSecond())
                {
                    return;
                }
                string dbName = string.Empty;
                // A matching time in another plan only triggers a warning. Answering Yes saves
                // anyway, and any other answer cancels.
                if (GUtility.BizExtend.HasSameCloudBackupPlan(AcctNum, BKSetTimeHour, BKSetTimeMin, out dbName))
                {
                    if (GUtility.ShowQuestionMessage("当前方案的备份时间与其它方案相同，将导致自动备份失效。建议您设置备份时间差至少20分钟以上。是否继续保存？", false) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                Dictionary<string, string> dicParam = new Dictionary<string, string>();
                dicParam.Add("AutoStatus", AutoStatus ? "1" : "0");
                dicParam.Add("BKPath", this.BKPath);//备份路径
                dicParam.Add("BKSetTimeHour", this.BKSetTimeHour);//备份时间-hour
                dicParam.Add("BKSetTimeMin", this.BKSetTimeMin);//备份时间-min
                string errMsg = string.Empty;

                bool isSucess = GUtility.BizExtend.SetCloudAutoBackSetInfo(AcctNum, dicParam, out errMsg);
                if (isSucess)
                {
                    GUtility.ShowSuccessMessage("云端自动备份方案设置成功！");

                    //设置完成，提示限定次数
                    if (this.AutoStatus)
                    {
                        string userID;
                        string privilege = string.Empty;
                        string token = Kingdee.DRAVEZA.MobAppSer.KCloud.DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out userID, out privilege);
                        if (!string.IsNullOrEmpty(token) && AcctGUtility.IsUploadCountOver("设置成功", token))
                        {
                            GUtility.ShowOKMessage("今日云端备份个数已使用完毕，设置将明天开始生效。");
                        }
                    }

                    // The reload message carries the account number and is sent before the close
                    // message.
                    GUtility.SendOpMessage<string>(this.AcctNum, "ToLoad_CloudAuto_BakInfo");

                    GUtility.SendOpMessage("Close_CloudAutoBackupSet");
                }
                else
                {
                    GUtility.ShowErrorMessage("云端自动备份设置保存失败，失败原因：" + errMsg);
                }
            }
            catch (Exception e)
            {
                GUtility.WriteOparetionLog("云端自动备份出错：" + e.ToString());
            }
        }

        #endregion 业务方法
    }
}
