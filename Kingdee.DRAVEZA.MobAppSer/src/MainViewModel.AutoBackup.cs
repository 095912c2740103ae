/*
 * Runs the scheduled local batch backup, the once-a-minute cloud auto-backup and the account-set
 * list actions. The batch handler reloads its setting and account list on the first run of each
 * date and waits for the configured time window. It then pauses its timer and backs up each
 * account not yet recorded for today in m_TodayBatchAutoBackUpAcctList. LoadCloudAutoBackInfo
 * creates or re-enables the cloud DispatcherTimer, whose tick checks each account's last backup
 * date and time, then backs up locally and uploads. Most list actions send an op message, then
 * RefreshAcctManInfoList rebuilds the m_acctList snapshot that isAcctNameChanged compares edited
 * names against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Newtonsoft.Json;
using System.Web;


namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 系统管理主窗体ViewModel--第三次改版
    /// </summary>
    public partial class MainViewModel : ParentViewModel
    {
        /// <summary>
        /// 定时器触发--从定时备份设置里获取账套信息，执行自动备份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BatchAutoBackupAcctTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The first 180 elapsed events return at once; the counter is never reset here, so
            // every later event goes on to the checks below.
            autoBatchCount++;
            if (autoBatchCount <= 180)
            {
                return;
            }

            string tempDBName = "";
            try
            {
                // The list is also set to null below when the setting can't be read, and because
                // this check comes before the date check, this handler then ends before any
                // reload.
                if (m_AcctBatchAutoList == null)
                {
                    return;
                }

                DateTime today = DateTime.Now.Date;
                // Runs once per new date: the setting and account list are reloaded and the
                // per-day record of backed-up account numbers is emptied, so each account can be
                // backed up again today.
                if (today != m_BatchDay)
                {
                    m_BatchDay = DateTime.Now.Date;
                    m_TodayBatchAutoBackUpAcctList = new List<string>();

                    string setResult;
                    // 解析自动备份设置项
                    if (GUtility.BizExtend.GetBatchAutoBackupSetting(out setResult))
                    {
                        // On success setResult carries the setting JSON; on failure it carries the
                        // error text that the else branch logs.
                        this.m_BatchAutoBakSetting = JsonConvert.DeserializeObject<BatchAutoBackupSet>(setResult);

                        if (string.IsNullOrEmpty(this.m_BatchAutoBakSetting.BakDir))
                        {
                            // 如果在自动备份设置里没有存储备份路径，则这里直接从后台读取备份路径作为自动备份的路径
                            this.m_BatchAutoBakSetting.BakDir = AcctGUtility.GetAcctSavePath("BKPath");
                        }
                    }
                    else
                    {
                        m_AcctBatchAutoList = null;
                        GUtility.WriteSerLog(GUtility.DisText(597) + setResult);
                        return;
                    }

                    // setResult is reused for the account list JSON; when this read fails
                    // m_AcctBatchAutoList keeps its earlier value.
                    if (GUtility.BizExtend.GetBatchAutoBackInfo(ref setResult))
                    {
                        m_AcctBatchAutoList = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(setResult);
                    }
                }

                if (string.IsNullOrEmpty(this.m_BatchAutoBakSetting.HappenTime))
                {
                    // 如果发生时间为空，则不执行自动备份
                    return;
                }

                // Backup goes ahead only when today's date is after the returned time. Example: a
                // last backup on the 10th with HappenDay 3 gives the 12th, so the 12th returns
                // here and the 13th passes; with HappenDay 0 the 10th itself is returned, so the
                // 11th passes.
                var lastBackupTime = GetBatchBackupTime(this.m_BatchAutoBakSetting);
                if (m_BatchDay <= lastBackupTime)
                {
                    // 如果最后一次备份时间比今天要晚，则返回
                    return;
                }

                DateTime nowTime = DateTime.Now;
                // Convert.ToDateTime on a time-only string gives today's date at that time. The
                // handler continues when the clock text equals HappenTime exactly or when now
                // falls in the 10 seconds after it, e.g. HappenTime 02:00:00 passes up to 02:00:10
                // and returns at 02:00:11.
                DateTime happenTime = Convert.ToDateTime(this.m_BatchAutoBakSetting.HappenTime);
                if (this.m_BatchAutoBakSetting.HappenTime != nowTime.ToString("HH:mm:ss"))
                {
                    if (!(happenTime < nowTime && nowTime <= happenTime.AddSeconds(10)))
                    {
                        // 如果当前时间不是自动备份设置的发生时间，则返回
                        return;
                    }
                }

                // 设置了自动备份发生时间，则先暂停此定时器
                batchAutoBackupAcctTimer.Stop();
                // Stopping the timer keeps new elapsed events from being raised while the accounts
                // are backed up; it is started again after the loop or in the outer catch.
                foreach (AcctManInfo item in m_AcctBatchAutoList)
                {
                    try
                    {
                        tempDBName = item.AcctNumber;
                        if (m_TodayBatchAutoBackUpAcctList.Contains(tempDBName))
                        {
                            continue;
                        }
                        // The account is recorded before the backup call. A false result leaves it
                        // recorded, so it isn't retried today. An exception removes it again in
                        // the catch, so a later run inside the window can retry it.
                        m_TodayBatchAutoBackUpAcctList.Add(tempDBName);
                        // Copies the shared setting onto the account object itself, which is then
                        // serialized to JSON for AutoBakUpDB.
                        SetNeedBatchAutoBakSettingItem(item);

                        if (GUtility.BizExtend.AutoBakUpDB(JsonConvert.SerializeObject(item)))
                        {
                            tempDBName = "";
                        }
                    }
                    catch (Exception acctEx)
                    {
                        if (m_TodayBatchAutoBackUpAcctList.Contains(tempDBName))
                        {
                            m_TodayBatchAutoBackUpAcctList.Remove(tempDBName);
                        }
                        GUtility.WriteSerLog(GUtility.DisText(602) + tempDBName + "。" + acctEx.Message.ToString() + acctEx.Source + acctEx.StackTrace);
                    }
                }
                // 再次此启用后计算
                batchAutoBackupAcctTimer.Start();
            }
            catch (Exception ex)
            {
                // An exception outside the per-account catch can come after the Stop above, so the
                // timer is restarted here to keep the schedule running.
                if (batchAutoBackupAcctTimer != null && !batchAutoBackupAcctTimer.Enabled)
                {
                    batchAutoBackupAcctTimer.Start();
                }
                GUtility.WriteSerLog(GUtility.DisText(602) + ex.Message.ToString() + ex.Source + ex.StackTrace);
            }
        }

        /// <summary>
        /// 为避免手动备份，手动备份设置，自动备份设置耦合性，在执行手动备份动作后，重新加载自动备份设置信息
        /// 采用简单的去抖动机制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReLoadBatchAutoBackupTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // 尽快释放ReLoadBatchAutoBackupTimer
            reLoadBatchAutoBackupTimer.Stop();
            // The one-shot reload timer is stopped, disposed and its field cleared before the
            // reload, so each armed instance leads to a single LoadBatchAutoBackInfo call.
            reLoadBatchAutoBackupTimer.Dispose();
            reLoadBatchAutoBackupTimer = null;
            LoadBatchAutoBackInfo(null);
        }

        /// <summary>
        /// 自动备份--设置账套记录的属性值
        /// </summary>
        /// <param name="item"></param>
        private void SetNeedBatchAutoBakSettingItem(AcctManInfo item)
        {
            // Writes the setting onto the account in string form before serialization: IsDel
            // becomes "1" or "0", HappenDay and OverDay their decimal text, and IsBatchAutoBackup
            // marks the request as the scheduled kind.
            item.BackPath = this.m_BatchAutoBakSetting.BakDir;
            item.HappenDay = this.m_BatchAutoBakSetting.HappenDay.ToString();
            item.HappenTime = this.m_BatchAutoBakSetting.HappenTime;
            item.IsDel = this.m_BatchAutoBakSetting.IsDel ? "1" : "0";
            item.overday = this.m_BatchAutoBakSetting.OverDay.ToString();
            item.IsBatchAutoBackup = true; //是否是定时备份
        }

        /// <summary>
        /// 备份升级--获取最后一次备份的时间，即从这个时间开始计算备份时间
        /// </summary>
        private DateTime GetBatchBackupTime(BatchAutoBackupSet item)
        {
            // Returns a time that the caller compares with m_BatchDay: anything earlier than
            // today's date allows a backup today, while today or later skips it. The SettingTime
            // branch only decides the date the setting was saved and the day after; other dates
            // fall through to the LastBakTime rule.
            DateTime tempResult;

            // 这个版本里支持按天进行备份，比如每隔2天进行备份
            if (item.SettingTime.HasValue)
            {
                DateTime setTime = item.SettingTime.Value;
                var tempTime = DateTime.Parse(setTime.ToString("yyyyy-MM-dd") + " " + item.HappenTime);
                // If HappenTime was still ahead when the setting was saved, the save day is
                // allowed (today minus one hour). If it had already passed, the save day is
                // blocked (plus one hour) and the next day allowed. Example: saved at 10:00 with
                // HappenTime 02:00 first runs the next day; with HappenTime 15:00 it runs the same
                // day.
                if (tempTime.TimeOfDay > setTime.TimeOfDay)
                {
                    if (m_BatchDay.Date == setTime.Date)
                    {
                        return m_BatchDay.AddHours(-1);
                    }
                }
                else
                {
                    if (m_BatchDay.Date == setTime.Date)
                    {
                        return m_BatchDay.AddHours(1);
                    }
                    if (m_BatchDay.Date == setTime.Date.AddDays(1))
                    {
                        return m_BatchDay.AddHours(-1);
                    }
                }
            }

            if (!item.LastBakTime.HasValue) // 如果最后的备份时间没有设置，则立即备份
            {
                return m_BatchDay.AddHours(-1);
            }
            DateTime lastTime = item.LastBakTime.Value;
            if (item.HappenDay > 0)
            {
                tempResult = lastTime.AddDays(item.HappenDay - 1).Date; //半夜启动时，判断是否要备份，要减去1天
            }
            else
            {
                tempResult = lastTime.Date;
            }
            return tempResult;
        }

        #region 云端自动备份逻辑
        /// <summary>
        /// 加载云端自动备份记录
        /// </summary>
        private void LoadCloudAutoBackInfo(string specialAcctNum)
        {
            // Experience-type authorization skips cloud auto-backup entirely and leaves the timer
            // and lists as they are.
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
                return;

            m_acctCloudAutoList = null;
            // 目前上传了账套列表的账套缓存列表
            if (m_TodayCloudAutoBackUpAcctList == null)
            {
                m_TodayCloudAutoBackUpAcctList = new List<string>();
            }
            // 如果账套不为空，则移除当前正在连接中的上传缓存记录，跳转到下一次上传
            if (!string.IsNullOrEmpty(specialAcctNum) && m_TodayCloudAutoBackUpAcctList.Count > 0)
            {
                m_TodayCloudAutoBackUpAcctList.Remove(specialAcctNum);
            }
            // Setting m_CloudDay to today keeps the tick from treating today as a new date, so the
            // tick uses the list fetched here and keeps today's record.
            m_CloudDay = DateTime.Now.Date;
            if (AcctGUtility.ExistValidAutoCloudBak())
            {
                m_acctCloudAutoList = AcctGUtility.GetValidAutoCloudBakSetList();
                // The timer is created only once; later calls just re-enable it if it was stopped.
                if (null == this.cloudAutoBackupAcctTimer)
                {
                    cloudAutoBackupAcctTimer = new DispatcherTimer();
                    cloudAutoBackupAcctTimer.Interval = TimeSpan.FromMinutes(1);
                    this.cloudAutoBackupAcctTimer.Tick += new EventHandler(CloudAutoBackupAcctTimer_Tick);
                    this.cloudAutoBackupAcctTimer.IsEnabled = true;
                    this.cloudAutoBackupAcctTimer.Start();
                }
                else if (!cloudAutoBackupAcctTimer.IsEnabled)
                {
                    cloudAutoBackupAcctTimer.IsEnabled = true;
                }
                return;
            }
            else
            {
                // With no valid setting the timer is stopped and m_acctCloudAutoList stays null
                // from above.
                if (null != cloudAutoBackupAcctTimer)
                {
                    cloudAutoBackupAcctTimer.Stop();
                    cloudAutoBackupAcctTimer.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 云端自动备份账套定时器执行内容，每分钟执行一次
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloudAutoBackupAcctTimer_Tick(object sender, EventArgs e)
        {
            string tempDBName = "";
            try
            {
                // Settings are checked again on each tick, so removing the last valid one stops
                // the timer from here.
                if (!AcctGUtility.ExistValidAutoCloudBak())
                {
                    this.cloudAutoBackupAcctTimer.Stop();
                    this.cloudAutoBackupAcctTimer.IsEnabled = false;
                    return;
                }
                var today = DateTime.Now.Date;
                // On the first tick of a new date the per-day record is emptied and the account
                // list reloaded.
                if (today != m_CloudDay)
                {
                    m_CloudDay = DateTime.Now.Date;
                    m_TodayCloudAutoBackUpAcctList = new List<string>();
                    m_acctCloudAutoList = AcctGUtility.GetValidAutoCloudBakSetList();
                }

                foreach (CloudAutoAcctInfo item in m_acctCloudAutoList)
                {
                    tempDBName = item.DBName;
                    if (m_TodayCloudAutoBackUpAcctList.Contains(tempDBName))
                    {
                        continue;
                    }
                    // GetCloudBackupTime gives the date of the last backup, so an account already
                    // backed up today is skipped, and one with no recorded backup always passes.
                    DateTime lastBackupTime = GetCloudBackupTime(item);
                    if (this.m_CloudDay <= lastBackupTime)
                    {
                        continue;
                    }


                    // Reparsing the clock text gives today's date at the current second. An
                    // account runs when that is within one minute either way of item.HappenTime.
                    // With a one-minute tick, two ticks can fall in that range, and only the
                    // per-day record added on success keeps the second tick from repeating the
                    // backup.
                    DateTime nowTime = DateTime.Parse(DateTime.Now.ToString("HH:mm:ss"));
                    if (Math.Abs((nowTime - item.HappenTime).TotalMinutes) <= 1d)
                    {
                        string accessToken, setPath, errorInfo;
                        errorInfo = String.Empty;
                        string retUserCode = KCloud.DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out accessToken, out errorInfo);
                        // A failed token request or an exceeded upload count ends the whole tick,
                        // so the remaining accounts wait for the next tick.
                        if (string.IsNullOrEmpty(retUserCode))
                        {
                            GUtility.WriteSerLog(string.Format("云端自动备份上传前，在获取KIS云平台访问Token时失败:{0}", accessToken));
                            return;
                        }
                        if (AcctGUtility.IsUploadCountOver("定时备份", retUserCode))
                        {
                            GUtility.WriteSerLog("云端自动备份上传前，校验今日上传账套次数失败。");
                            return;
                        }                       
                            var setPars = new Dictionary<string, string>();
                        setPars.Add("BKPath", item.BKPath);
                        setPars.Add("AcctName", item.AcctName);
                        setPars.Add("SpecialFolder", item.SpecialFolder);
                        setPars.Add("AcctVer", item.AcctVer);

                        // After a successful local backup the account is recorded for today before
                        // the upload is called. On failure it stays unrecorded and
                        // CloudAutoBakSendSMSMsg is called, so a later tick still in range can try
                        // again.
                        if (GUtility.BizExtend.CloudAutoBackupToLocal(item.DBName,  setPars, out setPath))
                        {
                            this.m_TodayCloudAutoBackUpAcctList.Add(tempDBName);
                            AcctGUtility.CloudAutoBakUpload(item.DBName, item.AcctName, setPath);
                            tempDBName = "";
                        }
                        else { 
                                AcctGUtility.CloudAutoBakSendSMSMsg(item.AcctName, "本地进行账套自动备份时失败，请查看系统管理文件日志OpAcct_Log.txt。");
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // tempDBName holds the account being processed when the exception hit and is reset
                // after each success, so only an unfinished account is dropped from today's record
                // and can be retried.
                if (m_TodayCloudAutoBackUpAcctList.Contains(tempDBName))
                {
                    m_TodayCloudAutoBackUpAcctList.Remove(tempDBName);
                }
                GUtility.WriteSerLog("云端自动备份失败：" + ex.Message.ToString() + ex.Source + ex.StackTrace);
            }
        }

        /// <summary>
        /// 云端备份--获取最后一次云端备份时间
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private DateTime GetCloudBackupTime(CloudAutoAcctInfo item)
        {
            // With no recorded backup, an hour before today is returned so the account is due.
            // Otherwise only the date part counts, e.g. a last backup at 23:50 yesterday makes the
            // account due today.
            if (string.IsNullOrEmpty(item.LastBKTime))
            {
                return m_CloudDay.AddHours(-1);
            }
            return DateTime.Parse(item.LastBKTime).Date;
        }
        #endregion


        /// <summary>
        /// 刷新账套列表信息
        /// </summary>
        private void RefreshAcctManInfoList()
        {
            // LoadAcctList runs outside the try, so its exceptions reach the caller; only the
            // rebuild below is logged. The rebuild keeps ID, name and number copies in m_acctList
            // as the snapshot that isAcctNameChanged compares against the edited list.
            var accts = AcctGUtility.LoadAcctList();
            try
            {
                m_acctList.Clear();
                foreach (var acctItem in accts)
                {
                    m_acctList.Add(new AcctManInfo { AcctID = acctItem.AcctID, AcctName = acctItem.AcctName, AcctNumber = acctItem.AcctNumber });
                }
                AcctManInfoList = accts;
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(string.Concat(GUtility.DisText(302), ex.Message));
            }
        }

        /// <summary>
        /// 账套名称是否已修改
        /// </summary>
        /// <returns></returns>
        private bool isAcctNameChanged(out string acctName, out string acctID)
        {
            acctName = string.Empty;
            acctID = string.Empty;
            if (m_acctList == null)
            {
                return false;
            }
            // Rows are matched by position, so this relies on m_acctList and m_AcctManInfoList
            // coming from the same load in the same order. The first row whose name differs is
            // returned. Unchanged rows before it are switched back to display mode, and rows after
            // it are not visited.
            for (int i = 0; i < m_AcctManInfoList.Count; i++)
            {
                if (m_acctList[i].AcctName != m_AcctManInfoList[i].AcctName)
                {
                    acctName = m_AcctManInfoList[i].AcctName;
                    acctID = m_AcctManInfoList[i].AcctID;
                    return true;
                }
                else
                {
                    if (m_AcctManInfoList[i].acctNameBlockVisi != Visibility.Visible)
                    {
                        m_AcctManInfoList[i].acctNameBlockVisi = Visibility.Visible;
                        m_AcctManInfoList[i].acctNameTextVisi = Visibility.Collapsed;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 账套列表，选中某个账套时的事件
        /// </summary>
        /// <param name="e"></param>
        private void AcctListView_SelectionChanged(SelectionChangedEventArgs e)
        {
            // Only events raised by a ListView are handled; a selected item that isn't an
            // AcctManInfo clears m_SelAcctNumber.
            if (!(e.Source is ListView))
            {
                return;
            }
            object selectItem = (e.Source as ListView).SelectedItem;
            if (selectItem == null)
            {
                return;
            }
            AcctManInfo selectAcct = selectItem as AcctManInfo;
            m_SelAcctNumber = selectAcct != null ? selectAcct.AcctNumber : string.Empty;

            ResumeDefaultDis(m_AcctManInfoList);
        }

        /// <summary>
        /// 确认更新账套名称--执行
        /// </summary>
        private void ToUpdateAcctName()
        {
            string acctName, acctID;
            // When renaming isn't allowed the list is reloaded, which drops any name typed into a
            // row.
            if (!CanUpdateName())
            {
                RefreshAcctManInfoList();
                return;
            }
            if (!isAcctNameChanged(out acctName, out acctID))
            {
                return;
            }
            //重命名账套名称
            if (string.IsNullOrEmpty(acctName) || acctName.Trim().Length == 0)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(304));
            }
            else
            {
                string errMsg;
                if (IsDBNameExist(acctID, acctName.Trim(), out errMsg))
                {
                    MainHelper.ShowMainOKMessage(string.Format(GUtility.DisText(307), acctName));
                }
                else
                {
                    if (UpdateAcctName(acctID, acctName.Trim()))
                    {
                        GUtility.WriteOparetionLog(GUtility.DisText(306));
                    }
                    else
                    {
                        GUtility.WriteSerLog(GUtility.DisText(305));
                        MainHelper.ShowMainErrorMessage(GUtility.DisText(305));
                    }
                }
            }
            RefreshAcctManInfoList();
        }

        private bool IsDBNameExist(string acctID, string acctName, out string errMsg)
        {
            return GUtility.BizExtend.IsDBNameExist(acctID, acctName, out errMsg);
        }

        /// <summary>
        /// 更新当前账套名称
        /// </summary>
        /// <param name="acctName"></param>
        private bool UpdateAcctName(string acctID, string acctName)
        {
            return GUtility.BizExtend.UpdateDBName(acctID, acctName);
        }

        /// <summary>
        /// 显示云存储
        /// </summary>
        private void ToShowMyCloud()
        {
            GUtility.SendOpMessage("Show_Menu_CloudHandBakList"); //通知
            GUtility.WriteServerMgLog("MyEnCloudStore");
        }

        /// <summary>
        /// 建账
        /// </summary>
        private void ToCreateAcct()
        {
            GUtility.SendOpMessage("SHOW_CREATEACCT"); //通知
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 删除账套
        /// </summary>
        /// <param name="arg"></param>
        private void ToDeleteAcct(AcctManInfo arg)
        {
            if (arg == null)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(308));
                return;
            }

            if (MainHelper.ShowMainQuestionMessage(string.Format(GUtility.DisText(309), arg.AcctName), false) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            // Three ways out: Cancel does nothing, No deletes at once through DoDeleteAcctAction,
            // and Yes hands the account to the Show_LocalAcctBak_Del message instead of deleting
            // here.
            switch (MainHelper.ShowMainQuestionMessage(GUtility.DisText(310), true))
            {
                case MessageBoxResult.Cancel:
                    break;
                case MessageBoxResult.No:
                    DoDeleteAcctAction(arg);
                    break;
                case MessageBoxResult.Yes:
                    GUtility.SendOpMessage<object>(arg, "Show_LocalAcctBak_Del"); //通知
                    break;
            }

        }

        /// <summary>
        /// 删除账套操作
        /// </summary>
        /// <param name="acctArg"></param>
        private void DoDeleteAcctAction(AcctManInfo acctArg)
        {
            //判断账套是否被使用
            String sErrorMsg;
            // The in-use check is skipped when AcctID is null; when it finds the account in use,
            // the delete stops and shows its error text.
            if (acctArg.AcctID != null && GUtility.BizExtend.IsAcctUsed(acctArg.AcctID.ToString(), out sErrorMsg))
            {
                MainHelper.ShowMainOKMessage(string.Format(GUtility.DisText(311), "\r\n") + sErrorMsg);
                return;
            }

            string msgStr;
            if (GUtility.BizExtend.DeleteAcct(acctArg.AcctNumber, true,  out msgStr) )
            {
                GUtility.WriteOparetionLog(GUtility.DisText(312) + acctArg.AcctName);
                // After a successful delete, the account's cloud auto-backup setting is cleared
                // too; its result is not checked, and msgStr is overwritten by this call.
                GUtility.BizExtend.ClearCloudAutoBackSetInfor(acctArg.AcctNumber, out msgStr);

                RefreshAcctManInfoList();

                return;
            }
            MainHelper.ShowMainErrorMessage(GUtility.DisText(313), msgStr);
        }

        /// <summary>
        /// 账套备份管理
        /// </summary>
        private void ToShowManBakAcct()
        {
            GUtility.SendOpMessage("SHOW_MANBAKACCT");
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 恢复账套
        /// </summary>
        private void ToRecoverAcct()
        {
            GUtility.SendOpMessage("SHOW_RECOVERACCT");
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 查询账套
        /// </summary>
        private void ToViewAcct()
        {
            GUtility.SendOpMessage("SHOW_ACCTUSERSET");
        }

        /// <summary>
        /// 收缩账套空间
        /// </summary>
        /// <param name="arg"></param>
        private void ToShrinkAcct(AcctManInfo arg)
        {
            if (arg == null)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(314));
                return;
            }

            string message;

            if (GUtility.BizExtend.ShrinkDB(arg.AcctNumber, out message))
            {
                MainHelper.ShowMainSuccessMessage(GUtility.DisText(315));
            }
            else
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(316) + message);
            }
        }

        /// <summary>
        /// 升级账套
        /// </summary>
        /// <param name="arg"></param>
        private void ToUpdateAcct(AcctManInfo arg)
        {
            if (arg == null)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(317));
                return;
            }

            string errorMsg = string.Empty;

            if (!GUtility.BizExtend.BeforeUpgradeDB(arg.AcctID, arg.AcctNumber, arg.AcctVer, out errorMsg))
            {
                MainHelper.ShowMainOKMessage(errorMsg);
                return;
            }

            // 若是升级提示是否升级前备份，选择是则弹出备份页面
            switch (MainHelper.ShowMainQuestionMessage(GUtility.DisText(318), true))
            {
                case MessageBoxResult.Cancel:
                    return;
                case MessageBoxResult.Yes:
                    GUtility.SendOpMessage<object>(arg, "Show_LocalAcctBak_Update");
                    break;
            }

            GUtility.SendOpMessage<object>(arg, "SHOW_UPGRADEACCT");
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="arg"></param>
        private void ToExcSqlAcct(AcctManInfo arg)
        {
            GUtility.SendOpMessage<object>(arg, "SHOW_EXECSQL");
        }
    }
}
