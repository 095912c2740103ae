/*
 * Sets the main window's title, menu item and tab visibility, enablement and opacity for each
 * product state: trial, genuine, expired, partner-edition variants and loading. Also shows the
 * certification status and handles internet availability. Manages the administrator list and the
 * account-set list commands. Runs per-account automatic backups on a one-second UI-thread timer,
 * and batch cloud backups on a thread-pool System.Timers.Timer. Both backup paths share a pattern:
 * the schedule is reloaded, each day's list of accounts already backed up is reset on a new day,
 * and the timer is reused once created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Newtonsoft.Json;
using GalaSoft.MvvmLight.Command;
using H.NotifyIcon;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer {
    public partial class MainViewModel : ParentViewModel {
        /// <summary>
        /// Applies the trial layout. In WPF, casting 2 to Visibility gives Collapsed and 0 gives
        /// Visible, so the encrypt main button and change-cloud item are hidden while the trial and
        /// refresh items are shown. When offline, the internet-dependent items and the app and user
        /// tabs are disabled and dimmed to 0.4 opacity.
        /// </summary>
        private void SetTrial(bool isInternetOk) {
            TitleVerInfor = GUtility.DisText(290);

            int intVis = 2;
            Visibility VisTemp = (Visibility)(byte) intVis;
            IsChangeCloudItemVis = (Visibility)(byte) intVis;
            VisiEncryptMainButton = VisTemp;

            intVis = 0;
            VisTemp = (Visibility)(byte) intVis;
            IsTrial = (Visibility)(byte) intVis;

            IsRefreshEncryVis = VisTemp;

            IsChangePCItemVis = Visibility.Visible;
            IsMyCloudVisi = Visibility.Visible;
            
            IsEncryptTabItemEnable = IsWisdomTabItemEnable = IsAcctTabItemEnable = IsTabItemEnable = true;
            EncryptTabItemOpacity = WisdomTabItemOpacity = AcctTabItemOpacity = 1;
            if (isInternetOk) {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsClubItemEnable = IsChangePCItemEnable = IsChKSSHItemEnable =
                    IsChKUpdateItemEnable = true;
                IsAppTabItemEnable = IsUserTabItemEnable = true;

                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;
            } else {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsClubItemEnable = IsChangePCItemEnable =
                    IsChKSSHItemEnable = IsChKUpdateItemEnable = false;
                IsAppTabItemEnable = IsUserTabItemEnable = false;
                // The chained assignment yields 0.4, which is then reused for the tab and club
                // opacities.
                double tempOpacity = MyCloudItemOpacity = MyOrderItemOpacity = ChKSSHItemOpacity = ChKUpdateItemOpacity =
                    ChangePCItemOpacity = 0.4;
                UserTabItemOpacity = AppTabItemOpacity = tempOpacity;
                ClubItemOpacity = tempOpacity;
            }

            GUtility.SendOpMessage<bool>(true, "SHOW_EID");

            // The activate button is offered only when the shield is not in offline mode.
            if (!EncryptGUtility.IsOffLineShield) {
                IsActiveItemVis = Visibility.Visible;
                GUtility.SendOpMessage<bool>(true, "SHOW_ACTIVEBUTTON");
            } else {
                IsActiveItemVis = Visibility.Collapsed;
                GUtility.SendOpMessage<bool>(false, "SHOW_ACTIVEBUTTON");
            }
            GUtility.SendOpMessage<bool>(false, "SHOW_TRIALBUTTON");

            // For this fixed cloud product id, compared upper-cased, the partner button is shown
            // and the change-cloud item is hidden, overriding the value set above.
            if (GUtility.CloudProId.ToUpper() == "S1S007S001") {
                GUtility.SendOpMessage<string>("", "SHOW_PARTNERBUTTON");
                IsChangeCloudItemVis = Visibility.Collapsed;
            }
            // Certification status needs the network, so it is queried only when online. Trial
            // passes false, so no free-certification tip is shown.
            if (isInternetOk) {
                ShowAttestation(isInternetOk, false);
            }
        }

        private void SetGenuine(bool isInternetOk) {
            SetGenuineCommon(isInternetOk, GUtility.DisText(291));
            EncryptGUtility.ShowExpireDateTip();
        }

        /// <summary>
        /// Partner-edition genuine state. The change-cloud item is collapsed after SetGenuineCommon
        /// because that method sets it to Visible; reversing the order would leave it shown.
        /// </summary>
        private void SetWhbGenuine(bool isInternetOk) {
            SetGenuineCommon(isInternetOk, GUtility.DisText(292));
            GUtility.SendOpMessage<string>("", "SHOW_PARTNERBUTTON");
            IsChangeCloudItemVis = Visibility.Collapsed;
            EncryptGUtility.ShowExpireDateTip();
        }

        /// <summary>
        /// Shared genuine layout: every menu item is visible except the activate item and the trial
        /// marker, which are collapsed.
        /// </summary>
        private void SetGenuineCommon(bool isInternetOk, string titleVer) {
            TitleVerInfor = titleVer;

            int intVis = 0;
            Visibility VisTemp = (Visibility) (byte) intVis;
            IsChangePCItemVis = IsMyCloudVisi = IsChangeCloudItemVis = VisTemp;
            IsRefreshEncryVis = VisTemp;
            VisiEncryptMainButton = VisTemp;
            IsEncryptTabItemEnable = IsWisdomTabItemEnable = IsAcctTabItemEnable = IsTabItemEnable = true;
            EncryptTabItemOpacity =  WisdomTabItemOpacity = AcctTabItemOpacity = 1;

            intVis = 2;
            VisTemp = (Visibility) (byte) intVis;
            IsActiveItemVis = (Visibility) (byte) intVis;

            IsTrial = VisTemp;

            if (isInternetOk) {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsRefreshEncryItemEnable = IsClubItemEnable =
                    IsChKSSHItemEnable = IsChKUpdateItemEnable = true;
                IsAppTabItemEnable = IsUserTabItemEnable = true;
                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;

                // When the machine is bound to a shield id, changing cloud or PC is disabled and
                // dimmed. Otherwise both are enabled, but their opacity is not changed here.
                if (string.IsNullOrEmpty(EncryptGUtility.BindShieldId)) {
                    IsChangeCloudItemEnable = IsChangePCItemEnable = true;
                } else {
                    IsChangeCloudItemEnable = IsChangePCItemEnable = false;
                    ChangeCloudItemOpacity = ChangePCItemOpacity = 0.4;
                }
            } else {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsRefreshEncryItemEnable = IsClubItemEnable =
                    IsChangeCloudItemEnable = IsChangePCItemEnable = IsChKSSHItemEnable = IsChKUpdateItemEnable = false;
                IsAppTabItemEnable = IsUserTabItemEnable = false;
                ChangeCloudItemOpacity = MyCloudItemOpacity = MyOrderItemOpacity = RefreshEncryOpacity = ClubItemOpacity =
                    ChangePCItemOpacity = ChKUpdateItemOpacity = ChKSSHItemOpacity = 0.4;
                UserTabItemOpacity = AppTabItemOpacity = 0.4;
            }

            GUtility.SendOpMessage<bool>(true, "SHOW_EID");
            GUtility.SendOpMessage<bool>(false, "SHOW_ACTIVEBUTTON");
            GUtility.SendOpMessage<bool>(false, "SHOW_TRIALBUTTON");
            // Genuine is the only state that passes true, allowing the free-certification tip when
            // uncertified.
            if (isInternetOk) {
                ShowAttestation(isInternetOk, true);
            }
        }

        private void SetOverDate(bool isInternetOk) {
            SetOverDateCommon(isInternetOk, GUtility.DisText(293));
            EncryptGUtility.ShowExpireDateTip();
        }

        /// <summary>
        /// Partner-edition expired state. The common method already collapses the change-cloud
        /// item; the extra assignment keeps the partner-specific step alongside the partner button
        /// message.
        /// </summary>
        private void SetWhbOverDate(bool isInternetOk) {
            SetOverDateCommon(isInternetOk, GUtility.DisText(294));
            GUtility.SendOpMessage<string>("", "SHOW_PARTNERBUTTON");
            IsChangeCloudItemVis = Visibility.Collapsed;
            EncryptGUtility.ShowExpireDateTip();
        }

        /// <summary>
        /// Expired layout: the change-PC and my-cloud items and the encrypt button stay visible,
        /// while change-cloud and activate are collapsed. Unlike the genuine layout, it does not
        /// set IsRefreshEncryItemEnable or RefreshEncryOpacity.
        /// </summary>
        private void SetOverDateCommon(bool isInternetOk, string titleVer) {
            TitleVerInfor = titleVer;
            IsEncryptTabItemEnable = IsWisdomTabItemEnable = IsAcctTabItemEnable = IsTabItemEnable = true;
            EncryptTabItemOpacity = WisdomTabItemOpacity = AcctTabItemOpacity = 1;

            int intVis = 0;
            Visibility VisTemp = (Visibility) (byte) intVis;
            VisiEncryptMainButton = (Visibility) (byte) intVis;
            IsTrial = IsRefreshEncryVis= VisTemp;

            IsChangePCItemVis = Visibility.Visible;
            IsMyCloudVisi = Visibility.Visible;

            intVis = 2;
            VisTemp = (Visibility) (byte) intVis;
            IsChangeCloudItemVis = (Visibility) (byte) intVis;

            IsActiveItemVis = VisTemp;

            if (isInternetOk) {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsClubItemEnable
                    = IsChKSSHItemEnable = IsChKUpdateItemEnable = true;
                IsAppTabItemEnable = IsUserTabItemEnable = true;
                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;
                if (string.IsNullOrEmpty(EncryptGUtility.BindShieldId)) {
                    IsChangeCloudItemEnable = IsChangePCItemEnable = true;
                } else {
                    IsChangeCloudItemEnable = IsChangePCItemEnable = false;
                    ChangeCloudItemOpacity = ChangePCItemOpacity = 0.4;
                }
            } else {
                IsMyCloudItemEnable = IsMyOrderItemEnable = IsChangeCloudItemEnable
                    = IsChangePCItemEnable = IsClubItemEnable = IsChKSSHItemEnable = IsChKUpdateItemEnable = false;
                IsAppTabItemEnable = IsUserTabItemEnable = false;
                ChangeCloudItemOpacity = MyCloudItemOpacity = MyOrderItemOpacity = ClubItemOpacity = ChKSSHItemOpacity
                    = ChKUpdateItemOpacity = ChangePCItemOpacity = 0.4;
                UserTabItemOpacity = AppTabItemOpacity = 0.4;
            }

            GUtility.SendOpMessage<bool>(true, "SHOW_EID");
            GUtility.SendOpMessage<bool>(false, "SHOW_ACTIVEBUTTON");
            GUtility.SendOpMessage<bool>(false, "SHOW_TRIALBUTTON");
            if (isInternetOk) {
                ShowAttestation(isInternetOk, false);
            }
        }

        /// <summary>
        /// Fetches the certification status and publishes it to the menu through GUtility.OrgStatus
        /// and a SHOW_ATTESTATION message. Status 2 with a non-empty organisation name also sets
        /// the enterprise title.
        /// </summary>
        private void ShowAttestation(bool isInternetOk, bool showTipMsg) {
            string orgName;
            int stautsCode = m_mainHelper.GetAttestationStatus(isInternetOk, out orgName);
            // 设置菜单的认证状态
            GUtility.OrgStatus = stautsCode;
            GUtility.SendOpMessage<string>(stautsCode.ToString(), "SHOW_ATTESTATION");
            if (stautsCode == 2 && !string.IsNullOrEmpty(orgName))  {
                // 设置企业标题
                GUtility.OrgName = orgName;
                EnterpriseName = orgName;
            }

            // 未认证的，提示可免费认证
            if (!showTipMsg || stautsCode != 0) return;
            string whenActive = PubDBDAL.GetDictionaryFromDB("ActiveDate");
            DateTime activeTime;
            if (DateTime.TryParse(whenActive, out activeTime) && activeTime <= DateTime.Now) {
                whenActive = activeTime.AddMonths(1).ToString("yyyy-MM-dd");
                GUtility.SendOpMessage<object>(whenActive, "SHOW_ATTESTATIONTIP");
            }
        }

        /// <summary>
        /// Loading state: sets the title, hides the trial and activate buttons, and loads the logo
        /// path.
        /// </summary>
        private void SetLoading() {
            TitleVerInfor = GUtility.DisText(295);

            GUtility.SendOpMessage<bool>(false, "SHOW_TRIALBUTTON");
            GUtility.SendOpMessage<bool>(false, "SHOW_ACTIVEBUTTON");

            string logoFileName = PubDBDAL.GetDictionaryFromDB("LogoFileName");
            // The bundled default logo under SYS_PATH is passed as the fallback when the
            // dictionary has no LogoFileName.
            EnterpriseLogoPath = GUtility.NoNullString(logoFileName,
                WebAPICommon.SYS_PATH + "Images\\" + "EnterpriseLogo_Comm.png");
        }

        /// <summary>
        /// When online, updates the status text, pushes ServerIP to the cloud settings with flag
        /// "1", initialises local sub-licence trial data and sends the activation log. When
        /// offline, it sends the same offline text to both the info area and the status bar.
        /// </summary>
        private void DealByInernet(bool isInternetOk) {
            if (isInternetOk) {
                GUtility.SendOpMessage<string>(GUtility.DisText(296), "UPDATESSH_INTERNETINFO");
                GUtility.SetIPSettingToKISCloud(GUtility.ServerIP, "1", "");
                m_mainHelper.InitiaLocalSubLicTrialData();
                GUtility.DoSendActiveLog();
            } else {
                GUtility.SendOpMessage<string>(GUtility.DisText(297), "UPDATESSH_INTERNETINFO");
                GUtility.SendOpMessage<string>(GUtility.DisText(297), "UPDATESSH_STATUSBARTEXT");
            }
        }


        #region //管理员

        /// <summary>
        /// Raises the change only when a different collection instance is assigned. The true
        /// argument also broadcasts the old and new values through the MVVM Light messenger.
        /// </summary>
        public ObservableCollection<UserManInfo> UserManInfoList {
            get { return m_UserManInfoList; }
            set {
                if (m_UserManInfoList != value) {
                    ObservableCollection<UserManInfo> oldValue = m_UserManInfoList;
                    m_UserManInfoList = value;
                    this.RaisePropertyChanged("UserManInfoList", oldValue, value, true);
                }
            }
        }

        public RelayCommand ToChangeAdminCommand { get; private set; }
        public RelayCommand UserAdminRefreshCommand { get; private set; }

        private void BindUserManCommand() {
            ToChangeAdminCommand = new RelayCommand(() => ToChangeAdmin());
            UserAdminRefreshCommand = new RelayCommand(() => UserAdminRefresh());
        }

        /// <summary>
        /// Does nothing when the list is empty. Otherwise it logs the action and, if online, opens
        /// the detail view for the first entry only.
        /// </summary>
        private void ToChangeAdmin() {
            if (UserManInfoList == null || UserManInfoList.Count == 0) return;

            GUtility.WriteServerMgLog("Server-ModifyAdmin");
            if (GUtility.IsConnectInternet()) {
                GUtility.SendOpMessage<object>(UserManInfoList[0], "SHOW_USERDETAILD");
            } else {
                MainHelper.ShowMainOKMessage(GUtility.DisText(491));
            }
        }

        /// <summary>
        /// After confirmation, calls DeleteUser with an empty id and then forces a fresh login. Any
        /// exception is shown to the user instead of escaping the command.
        /// </summary>
        private void UserAdminRefresh() {
            try {
                string msg = string.Empty;
                if (MainHelper.ShowMainQuestionMessage("刷新用户，需要重新登录系统管理，是否继续？", false)
                    == System.Windows.MessageBoxResult.Yes) {
                    GUtility.BizExtend.DeleteUser(string.Empty, out msg);
                    OpenReLogin();
                }
            }
            catch (Exception ex) {
                GUtility.ShowErrorMessage("操作失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Loads the list only on the first call. The flag is set whether or not the refresh
        /// succeeded, so repeated calls do not reload; use RefreshUserManInfoList to reload.
        /// </summary>
        private void LoadUserManInfoList() {
            if (!m_IsLoadedUserMan) {
                RefreshUserManInfoList();
                m_IsLoadedUserMan = true;
            }
        }

        /// <summary>
        /// Deserialises the JSON user list from GetUserList. A null result keeps the current list
        /// and logs msg. An exception is captured into msg, so any non-empty msg, whether from the
        /// service or the exception, ends in a log entry.
        /// </summary>
        private void RefreshUserManInfoList() {
            string msg = string.Empty;
            try {
                string userList = GUtility.BizExtend.GetUserList(out msg);
                ObservableCollection<UserManInfo> list = JsonConvert.DeserializeObject<ObservableCollection<UserManInfo>>(userList);
                if (list == null) {
                    GUtility.WriteSerLog(GUtility.DisText(379) + msg);
                } else {
                    UserManInfoList = list;
                }
            } catch (Exception ex) {
                msg = ex.Message + "\r\n" + ex.Source;
            }
            if (msg != "") {
                GUtility.WriteSerLog(GUtility.DisText(379) + msg);
                return;
            }
        }

        #endregion

        #region //账套管理

        /// <summary>
        /// Same change and broadcast pattern as UserManInfoList, but holds a List, so item
        /// additions raise no notification; only replacing the list does.
        /// </summary>
        public List<AcctManInfo> AcctManInfoList {
            get { return m_AcctManInfoList; }
            set {
                if (m_AcctManInfoList != value) {
                    List<AcctManInfo> oldValue = m_AcctManInfoList;
                    m_AcctManInfoList = value;
                    this.RaisePropertyChanged("AcctManInfoList", oldValue, value, true);
                }
            }
        }

        public RelayCommand ToCreateAcctCommand { get; private set; }
        public RelayCommand ToRecoverAcctCommand { get; private set; }
        public RelayCommand ToViewAcctCommand { get; private set; }
        public RelayCommand ToRegisterAcctCommand { get; private set; }
        public RelayCommand ToUnRegisterAcctCommand { get; private set; }
        public RelayCommand ToShowManBakAcctCommand { get; private set; }
        public RelayCommand<AcctManInfo> ToDeleteAcctCommand { get; private set; }
        public RelayCommand<AcctManInfo> ToShrinkAcctCommand { get; private set; }
		public RelayCommand<AcctManInfo> ToUpdateAcctCommand { get; private set; }
        public RelayCommand<AcctManInfo> ToExcSqlCommand { get; private set; }

        //采用MVVM Light完成命令绑定
        public RelayCommand<SelectionChangedEventArgs> AcctSelectionChangedCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> ShowAcctNameEditCommand { get; private set; }
        public RelayCommand SaveNameEditCommand { get; private set; }
        public RelayCommand MyCloudCommand { get; private set; }//访问对应云主页
        
        /// <summary>
        /// Wires each account-set command to its handler. MyCloudCommand can execute only while
        /// CanConnectInternet reports a connection.
        /// </summary>
        private void BingAcctManCommand() {
            //账套备份还原
            ToCreateAcctCommand = new RelayCommand(() => ToCreateAcct());
            ToRecoverAcctCommand = new RelayCommand(() => ToRecoverAcct());
            ToViewAcctCommand = new RelayCommand(() => ToViewAcct());
            ToRegisterAcctCommand = new RelayCommand(() => ToRegisterAcct());
            ToUnRegisterAcctCommand = new RelayCommand(() => ToUnRegisterAcct());
            ToDeleteAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToDeleteAcct(arg));
            ToShrinkAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToShrinkAcct(arg));
			ToUpdateAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToUpdateAcct(arg));
            ToExcSqlCommand = new RelayCommand<AcctManInfo>((arg) => ToExcSqlAcct(arg));

            MyCloudCommand = new RelayCommand(() => ToShowMyCloud(), () => m_mainHelper.CanConnectInternet());//访问对应云主页
            AcctSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) => AcctListView_SelectionChanged(arg));
            SaveNameEditCommand = new RelayCommand(() => ToUpdateAcctName());
            ShowAcctNameEditCommand = new RelayCommand<MouseButtonEventArgs>((arg) => ShowAcctNameEdit(arg));
            ToShowManBakAcctCommand = new RelayCommand(() => ToShowManBakAcct());
        }

        /// <summary>
        /// Exceptions are logged rather than thrown, so a failing sync does not escape the timer
        /// tick.
        /// </summary>
        private void SyncSearchInfoTimer_Tick(object sender, EventArgs e) {
            try {
                GUtility.BizExtend.SyncSearchInfo();
            } catch (Exception ex) {
                GUtility.WriteSerLog(GUtility.DisText(298) + ex.Message);
            }
        }

        /// <summary>
        /// 当帐套列表编辑状态时，需要还原默认的显示状态
        /// </summary>
        private void ResumeDefaultDis(List<AcctManInfo> acctInfoList) {
            // Items in edit mode, where the TextBlock is not visible, are switched back to
            // TextBlock display; items already in display mode are left unchanged.
            foreach (AcctManInfo item in acctInfoList) {
                if (item.acctNameBlockVisi != Visibility.Visible) { // 帐套名称的编辑控件显示的时候，恢复TextBlock显示
                    item.acctNameBlockVisi = Visibility.Visible;
                    item.acctNameTextVisi = Visibility.Collapsed;
                }
            }
        }

        // 检查列表从数据库加载来的原始帐套名，和当前帐套列表名是否一致
        private bool CanUpdateName() {
            // Compares names by position, so m_acctList must be in the same order and at least as
            // long as m_AcctManInfoList. Only the first differing name is checked; if none differ,
            // newName stays empty and the check runs on the empty string.
            string newName = string.Empty;
            for (int i = 0; i < m_AcctManInfoList.Count; i++) {
                if (m_acctList[i].AcctName != m_AcctManInfoList[i].AcctName) // 标记新的帐套名
                {
                    newName = m_AcctManInfoList[i].AcctName;
                    break;
                }
            }

            if (GUtility.IsContainSpCH(newName)) {
                MainHelper.ShowMainOKMessage(string.Format(GUtility.DisText(299), "\r\n") + ":*?'\"<>|/\\{}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修改帐套列表的名称，将 TextBlock 改为 TextBox
        /// </summary>
        /// <param name="arg"></param>
        private void ShowAcctNameEdit(MouseButtonEventArgs arg) {
            // Works only when the event source is the ListView itself with a selected item. It
            // then swaps that row from TextBlock to TextBox.
            ListView lst = arg.Source as ListView;
            if (lst != null && lst.SelectedItem != null) {
                AcctManInfo itemInfo = lst.SelectedItem as AcctManInfo;
                itemInfo.acctNameTextVisi = Visibility.Visible;
                itemInfo.acctNameBlockVisi = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the register request, then reloads the account list so the view reflects the
        /// change.
        /// </summary>
        private void ToRegisterAcct() {
            GUtility.SendOpMessage("SHOW_REGACCT");
            RefreshAcctManInfoList();
        }

        private void ToUnRegisterAcct() {
            GUtility.SendOpMessage("SHOW_UNREGACCT");
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// Unlike the user list, this reloads on every call.
        /// </summary>
        private void LoadAcctManInfoList() {
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 设置账套自动计划备份的账套列表
        /// </summary>
        private void LoadAutoBackInfo(string specialAcctNum) {
            // The experience edition has no automatic backup, so it returns before touching the
            // schedule or the timer.
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience) return;//体验版不备份

            m_AcctAutoList = null;
            string msg;
            if (GUtility.BizExtend.GetAutoBackInfo(string.Empty, out msg)) {
                m_AcctAutoList = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(msg);
            } else {
                GUtility.WriteSerLog(GUtility.DisText(301) + msg);
            }
            if (m_TodayAutoBackUpAcctList == null) m_TodayAutoBackUpAcctList = new List<string>();
            // Removing the given account from today's done-list lets it be backed up again today,
            // for example after its schedule was edited.
            if (!string.IsNullOrEmpty(specialAcctNum) && m_TodayAutoBackUpAcctList.Count > 0) {
                m_TodayAutoBackUpAcctList.Remove(specialAcctNum);
            }
            // m_Day marks the day the done-list belongs to; the tick handler compares it with the
            // current date to detect a new day.
            m_Day = DateTime.Now.Date;
            // The DispatcherTimer is created once and then only re-enabled. If there are no
            // scheduled accounts, including when loading failed, an existing timer is stopped.
            if (m_AcctAutoList != null && m_AcctAutoList.Count > 0) {
                if (autoBackupAcctTimer == null) {
                    autoBackupAcctTimer = new System.Windows.Threading.DispatcherTimer();
                    autoBackupAcctTimer.Interval = TimeSpan.FromSeconds(1);
                    autoBackupAcctTimer.Tick += new EventHandler(AutoBackupAcctTimer_Tick);
                    autoBackupAcctTimer.IsEnabled = true;
                    autoBackupAcctTimer.Start();
                }else if(!autoBackupAcctTimer.IsEnabled){
                    autoBackupAcctTimer.IsEnabled = true;
                }                     
            } else if (autoBackupAcctTimer != null) {
                autoBackupAcctTimer.Stop();
                autoBackupAcctTimer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread every second. Nothing happens until the shared counter passes 180,
        /// which is about three minutes of ticks after the timer first starts.
        /// </summary>
        private void AutoBackupAcctTimer_Tick(object sender, EventArgs e) {
            autoCount++;
            if (autoCount <= 180) return;
            
            string accNum = "";
            try {
                if (m_AcctAutoList == null) return;
                DateTime currTime = DateTime.Now.Date;
                // On a new day, clears the done-list and reloads the schedule. If the reload
                // fails, the previous schedule is kept.
                if (currTime != m_Day) {
                    m_Day = DateTime.Now.Date;
                    m_TodayAutoBackUpAcctList = new List<string>();
                    string msg;
                    if (GUtility.BizExtend.GetAutoBackInfo(string.Empty, out msg)) {
                        m_AcctAutoList = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(msg);
                    }
                }
                foreach (AcctManInfo item in m_AcctAutoList) {
                    accNum = item.AcctNumber;
                    // Skips accounts already backed up today, accounts with no time set, and
                    // accounts whose GetBackupTime is today or later.
                    if (m_TodayAutoBackUpAcctList.Contains(accNum) ||
                        string.IsNullOrEmpty(item.HappenTime) || m_Day <= GetBackupTime(item)) continue;
                    //设置符合条件 并且大于最新时间
                    DateTime dt = DateTime.Now;
                    DateTime happenDt = Convert.ToDateTime(item.HappenTime);
                    // HappenTime is a time of day, so Convert.ToDateTime places it on today's
                    // date. With 02:00:00, a tick at 02:00:03 satisfies 02:00:00 < now <=
                    // 02:00:10, so the backup runs; a tick at 02:00:11 falls outside the window.
                    if (item.HappenTime == dt.ToString("HH:mm:ss")  ||   (happenDt < dt && dt <= happenDt.AddSeconds(10))) {
                        // The account is added before the backup call so later ticks in the same
                        // window do not start it again. A successful call clears accNum, so the
                        // catch block keeps it marked.
                        m_TodayAutoBackUpAcctList.Add(accNum);
                        if (GUtility.BizExtend.AutoBakUpDB(JsonConvert.SerializeObject(item))) accNum = "";
                    }
                }
            } catch (Exception ex) {
                // If an exception occurs, the current account is unmarked so a later tick within
                // its window can retry it.
                if (m_TodayAutoBackUpAcctList.Contains(accNum)) m_TodayAutoBackUpAcctList.Remove(accNum);
                GUtility.WriteSerLog(GUtility.DisText(300) + ex.Message.ToString() + ex.Source + ex.StackTrace);
            }
        }
        /// <summary>
        /// 获取备份时间
        /// </summary>
        private DateTime GetBackupTime(AcctManInfo item) {
            DateTime backDt;
            if (!string.IsNullOrEmpty(item.SettingTime))
            {
                DateTime setDt = DateTime.Parse(item.SettingTime);
                // Applies when the schedule was saved today. If the backup time of day is later
                // than the save time, it may still run today.
                if (DateTime.Parse(setDt.ToString("yyyyy-MM-dd") + " " + item.HappenTime).TimeOfDay > setDt.TimeOfDay)
                {
                    if (m_Day.Date == setDt.Date)
                    {
                        return m_Day.AddHours(-1);
                    }
                }
                else
                {
                    // Here the backup time of day was not later than the save time. If saved
                    // today, that time has passed, so the account is blocked until tomorrow. If
                    // saved yesterday, it is allowed.
                    if (m_Day.Date == setDt.Date)
                    {
                        return m_Day.AddHours(1);
                    }
                    else if (m_Day.Date == setDt.Date.AddDays(1))
                    {
                        return m_Day.AddHours(-1);
                    }
                }
            }

            // Falls through to here when SettingTime is empty or its date is neither today nor
            // yesterday.
            if (string.IsNullOrEmpty(item.AutoBackTime))
            {
                return m_Day.AddHours(-1);
            }
            else
            {
                if (item.HappenDay.Length > 0)
                {
                    // The base date is the AutoBackTime date plus HappenDay minus 1 days. With
                    // HappenDay "3" and an AutoBackTime date of day D, the result is D+2. Because
                    // the tick skips when m_Day <= D+2, the account first runs on day D+3.
                    backDt = DateTime.Parse(item.AutoBackTime).AddDays((double.Parse(item.HappenDay) - 1));
                    backDt = backDt.Date;
                }
                else
                {
                    backDt = DateTime.Parse(item.AutoBackTime);
                    backDt = backDt.Date;
                }
                return backDt;
            }
        }
        #endregion


        #region 批量云备份
        /// <summary>
        /// Batch counterpart of LoadAutoBackInfo, keeping its own settings, schedule list,
        /// done-list, day and timer.
        /// </summary>
        private void LoadBatchAutoBackInfo(List<string> specialAccNumList)
        {
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience) return;//体验版不备份

            m_AcctBatchAutoList = null;
            string msg;
            if (GUtility.BizExtend.GetBatchAutoBackupSetting(out msg))
            {
                m_BatchAutoBakSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchAutoBackupSet>(msg);
                // An empty backup directory defaults to the account save path for "BKPath".
                if (string.IsNullOrEmpty(m_BatchAutoBakSetting.BakDir))
                {
                    m_BatchAutoBakSetting.BakDir = AcctGUtility.GetAcctSavePath("BKPath");
                }
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(597) + msg);
                // If the settings cannot be read, it logs and starts a timer that fires every
                // 600000 ms, which is ten minutes, for a later reload. It then returns with the
                // batch list left null.
                reLoadBatchAutoBackupTimer = new System.Timers.Timer();
                reLoadBatchAutoBackupTimer.Interval = 600000;
                reLoadBatchAutoBackupTimer.Elapsed += new System.Timers.ElapsedEventHandler(ReLoadBatchAutoBackupTimer_Elapsed);
                reLoadBatchAutoBackupTimer.Start();
                return;
            }

            // msg is passed by ref, so the call receives the settings text as its input and
            // replaces it with the list or an error.
            if (GUtility.BizExtend.GetBatchAutoBackInfo(ref msg))
            {
                m_AcctBatchAutoList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(msg);
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(601) + msg);
            }
            if (m_TodayBatchAutoBackUpAcctList == null) m_TodayBatchAutoBackUpAcctList = new List<string>();
            // Each listed account is removed from today's batch done-list so it can run again
            // today. Nothing is removed while the done-list is empty.
            if (specialAccNumList != null && m_TodayBatchAutoBackUpAcctList.Count > 0)
            {
                for (int i = 0; i < specialAccNumList.Count; i++)
                {
                    m_TodayBatchAutoBackUpAcctList.Remove(specialAccNumList[i]);
                }
            }
            m_BatchDay = DateTime.Now.Date;
            if (m_AcctBatchAutoList != null && m_AcctBatchAutoList.Count > 0)
            {
                if (batchAutoBackupAcctTimer == null)
                {
                    // This System.Timers.Timer fires every second on a thread-pool thread, not the
                    // UI thread. It is created once and later only re-enabled, or stopped when no
                    // accounts are scheduled.
                    batchAutoBackupAcctTimer = new System.Timers.Timer();
                    batchAutoBackupAcctTimer.Interval = 1000;
                    batchAutoBackupAcctTimer.Elapsed += new System.Timers.ElapsedEventHandler(BatchAutoBackupAcctTimer_Elapsed);
                    batchAutoBackupAcctTimer.Start();
                }
                else if (!batchAutoBackupAcctTimer.Enabled)
                {
                    batchAutoBackupAcctTimer.Enabled = true;
                }
            }
            else if (batchAutoBackupAcctTimer != null)
            {
                batchAutoBackupAcctTimer.Stop();
            }
        }
        #endregion
    }
}
