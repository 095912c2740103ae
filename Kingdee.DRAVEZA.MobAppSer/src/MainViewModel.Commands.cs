/*
 * Runs the main management window's commands and its reactions to messages, for one part of a
 * partial view model. Most menu commands only post a string through GUtility.SendOpMessage and
 * leave the work to whatever view receives it. Switching tabs records the tab name, loads that
 * tab's list and sets the register-account button. Loaded starts validation on a background
 * delegate; ValidatePlatform then downloads and checks the license and chains, through
 * asynchronous callbacks, into CallStartInnerService, CallDownLoadAllAppList and StartAllService.
 * Shared state sits in static GUtility and EncryptGUtility members such as SerAuth, PID, ShieldID
 * and BindShieldId, and Closing tears down the timers, Messenger registrations and the IoC
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;

using Kingdee.DRAVEZA.MobAppSer.Foundation;

using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Enter;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;



using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class MainViewModel : ParentViewModel
    {
        #region 相关命令

        /// <summary>
        /// 1. 打开窗体帮助文件
        /// </summary>
        private void OpenHelp()
        {
            // The help key is looked up by m_curTabItemName, which MainTab_SelectionChanged sets,
            // so help follows the tab the user selected last.
            string sHelpFile = BizCommonDAL.CreateInstance(GUtility.KISProductID).GetTabTipKey(m_curTabItemName);
            GUtility.ShowHelp(sHelpFile);
        }

        /// <summary>
        /// 2. 设置离线管理密文
        /// </summary>
        private void SetOffLinePWD()
        {
            // The action is logged first; the password dialog itself belongs to whichever receiver
            // handles SHOW_OFFLINEPWD.
            GUtility.WriteServerMgLog("Server-SetLocalPWD");
            GUtility.SendOpMessage("SHOW_OFFLINEPWD");
        }

        /// <summary>
        /// 3. 修改登录LOGO
        /// </summary>
        private void ToChangeLogo()
        {
            // Only opens the file dialog through a message; the chosen path comes back as
            // CHANGELOGO_SETFILENAME and is handled in the NotificationMessage<string> overload
            // below.
            GUtility.SendOpMessage("CHANGELOGO_FILEDIALOG");
        }

        /// <summary>
        /// 更新样板区为固定账套标识
        /// </summary>
        private void UpdateSamplePID()
        {
            // A null or empty PID means there is nothing to update.
            if (string.IsNullOrEmpty(GUtility.PID))
            {
                return;
            }

            GUtility.BizExtend.UpdateSamplePID();
        }

        /// <summary>
        /// 更新离线账套为固定账套标识
        /// </summary>
        private void UpdateOfflineAcctPID()
        {
            // Returns when PID is unset or already "-2", the same value passed below, so the
            // update runs only when PID holds some other value.
            if (string.IsNullOrEmpty(GUtility.PID) || GUtility.PID == "-2")
            {
                return;
            }

            GUtility.BizExtend.UpdateOfflineAcctPID("-2");
        }
        #endregion

        #region 主界面的Tab切换时控制管理菜单
        /// <summary>
        /// 4. 标签切换动作
        /// </summary>
        /// <param name="e"></param>
        private void MainTab_SelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in lists or combo boxes
            // inside a tab also arrive here; only events whose source is a TabControl go on.
            if (!(e.Source is TabControl))
            {
                return;
            }

            // SelectedItem is null when nothing is selected; the cast below expects every item to
            // be a TabItem.
            object selItem = ((TabControl)e.Source).SelectedItem;
            if (selItem == null)
            {
                return;
            }

            string selItemName = ((TabItem)selItem).Name;
            // Stored before the switch, so OpenHelp uses the new tab even when the name matches no
            // case.
            this.m_curTabItemName = selItemName;

            // Each case sets SHOW_INTERNETINFO, loads its own list and sets IsRegAcctVisi; names
            // that match no case change nothing else.
            switch (selItemName)
            {
                // App management is the only tab that posts false for SHOW_INTERNETINFO.
                case "appMan":
                    //应用管理
                    GUtility.SendOpMessage<bool>(false, "SHOW_INTERNETINFO");
                    LoadAppInfoList();
                    this.IsRegAcctVisi = Visibility.Collapsed;
                    break;

                case "acctMan":
                    //帐套管理
                    GUtility.SendOpMessage<bool>(true, "SHOW_INTERNETINFO");
                    LoadAcctManInfoList();
                    // Under experience authorization the break skips the next line, so
                    // IsRegAcctVisi keeps whatever value it had, which SetExperience sets to
                    // Collapsed.
                    if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
                    {
                        break;
                    }

                    this.IsRegAcctVisi = Visibility.Visible;
                    break;


                case "wisdomMan":
                    //智慧会管理
                    GUtility.SendOpMessage<bool>(true, "SHOW_INTERNETINFO");
                    this.IsRegAcctVisi = Visibility.Collapsed;
                    LoadWisdomSettingInfo();
                    break;

                case "userMan":
                    //系统用户管理
                    GUtility.SendOpMessage<bool>(true, "SHOW_INTERNETINFO");
                    LoadUserManInfoList();
                    this.IsRegAcctVisi = Visibility.Collapsed;
                    break;

                case "encryptMan":
                    //加密管理
                    GUtility.SendOpMessage<bool>(true, "SHOW_INTERNETINFO");
                    LoadEncryptInfoList();
                    this.IsRegAcctVisi = Visibility.Collapsed;
                    break;

                default: break;
            }
        }
        #endregion

        /// <summary>
        /// 窗体界面初始化
        /// </summary>
        private void InitiaStatusBarInfor()
        {
            //获取服务器名称
            GUtility.ServerPCName = Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.GetLocalHostName();
            // GUtility.ServerPCName keeps the bare host name, while the view-model property holds
            // it behind the DisText(267) label for the status bar.
            this.ServerPCName = GUtility.DisText(267) + GUtility.ServerPCName;
            // Uses the same "IP：" prefix that SetIP uses when it rebuilds this text.
            this.ServerIP = @"IP：" + GUtility.ServerIP;
        }
        #region 本地配置相关命令接口

        /// <summary>
        /// 1.切换平台
        /// </summary>
        private void ChangeCloud()
        {
            // Any exception from the dialog, the logout or the cleanup steps is swallowed by the
            // empty catch below, and steps already done are not rolled back.
            try
            {
                // Every answer other than Yes leaves the method with nothing changed.
                MessageBoxResult msgResult = MainHelper.ShowMainQuestionMessage(GUtility.DisText(593), false);
                if (msgResult != MessageBoxResult.Yes) return;

                GUtility.WriteServerMgLog("Server-ChangeCloud");

                //退出并删除授权缓存数据
                string strErrInfor, strErrCode;
                // Local cleanup happens only after DoChangeCloudMod succeeds; on failure its out
                // strings are logged and shown, and the local license and configuration stay in
                // place.
                if (m_mainHelper.DoChangeCloudMod(out strErrInfor, out strErrCode))
                {
                    // The license cache, the "OrgInitia" and "CPUID" dictionary entries and the
                    // server configuration are removed, and the first-login flag is set.
                    EncryptGUtility.DeleteLocalLicense("ChangeCloud");

                    //清除账套管理中账套初始化存储的数据标记
                    PubDBDAL.RemoveDictionaryFromDB("OrgInitia");
                    PubDBDAL.RemoveDictionaryFromDB("CPUID");

                    App.SetFirstLogin();

                    GUtility.DeleteServerCfg(); //删除服务端配置信息

                    //因为退出授权时会做一次定期验证。比如V9.0-9.1的增强服务需要定期验证并最终会提示错误信息，此处我们需要将剩余的错误信息忽略掉
                    if (!string.IsNullOrEmpty(EncryptGUtility.ShieldID) && EncryptGUtility.BindShieldId == EncryptGUtility.ShieldID)
                    { //用户自行解除了加密狗绑定
                        // The shield license file is emptied only when ShieldID is present and
                        // equals BindShieldId; an absent or different ShieldID leaves it as it is.
                        EncryptGUtility.WriteShieldLicFile("");
                    }

                    GUtility.WriteSerLog(GUtility.DisText(594));
                    GUtility.WriteOparetionLog(GUtility.DisText(595));
                    MainHelper.ShowMainSuccessMessage(GUtility.DisText(594));

                    // Shuts down with argument 7, the same as ChangePC, while ExitServer passes 8.
                    GUtility.ShutDown(Application.Current, 7);
                }
                else
                {
                    GUtility.WriteSerLog(strErrInfor);
                    MainHelper.ShowMainErrorMessage(strErrCode, strErrInfor);
                }
            }
            catch { }
        }

        /// <summary>
        /// 2.切换加密站
        /// </summary>
        private void ChangePC()
        {
            // Works like ChangeCloud but logs out through DRAVEZACloudOrgLogout, and it does not
            // clear the shield license file.
            try
            {
                MessageBoxResult msgResult = MainHelper.ShowMainQuestionMessage(GUtility.DisText(268), false);
                if (msgResult != MessageBoxResult.Yes) return;
                GUtility.WriteServerMgLog("Server-ChangePC");

                //退出并删除授权缓存数据
                string strErrInfor, strErrCode;
                // As in ChangeCloud, the local cleanup below depends on the logout succeeding.
                if (m_mainHelper.DRAVEZACloudOrgLogout(out strErrInfor, out strErrCode))
                {
                    EncryptGUtility.DeleteLocalLicense("ChangePC");
                    //清除账套管理中账套初始化存储的数据标记
                    PubDBDAL.RemoveDictionaryFromDB("OrgInitia");
                    PubDBDAL.RemoveDictionaryFromDB("CPUID");

                    App.SetFirstLogin();

                    GUtility.DeleteServerCfg(); //删除服务端配置信息

                    GUtility.WriteSerLog(GUtility.DisText(269));
                    GUtility.WriteOparetionLog(GUtility.DisText(270));
                    MainHelper.ShowMainSuccessMessage(GUtility.DisText(269));

                    // Success ends the application; the failure branch leaves it running with an
                    // error dialog.
                    GUtility.ShutDown(Application.Current, 7);
                }
                else
                {
                    GUtility.WriteSerLog(strErrInfor);
                    MainHelper.ShowMainErrorMessage(strErrCode, strErrInfor);
                }
            }
            catch { }
        }

        /// <summary>
        /// 3.IP设置
        /// </summary>
        private void SetIP()
        {
            // "LocalIP" is read right after the message is posted, so the display only changes if
            // the SHOW_SETIP handler has stored a value by then; an empty or missing entry leaves
            // ServerIP unchanged.
            GUtility.SendOpMessage("SHOW_SETIP");

            string sValue = PubDBDAL.GetDictionaryFromDB("LocalIP");
            if (!string.IsNullOrEmpty(sValue))
            {
                GUtility.ServerIP = sValue;
                this.ServerIP = @"IP：" + GUtility.ServerIP;
            }
        }

        /// <summary>
        /// 4.免费注册
        /// </summary>
        private void ToRegisterTrial()
        {
            // Only logs and posts REGISTER_KCLOUDPASS; the registration itself belongs to the
            // receiver.
            GUtility.WriteServerMgLog("Server-CommitTrial");
            GUtility.SendOpMessage("REGISTER_KCLOUDPASS");
        }

        #endregion

        #region 接收消息触发事件集


        /// <summary>
        /// Matches the notification string exactly, case included, so "Refresh_LoginUserlist_Force"
        /// and "REFRESH_LOGINUSERLIST" are separate cases; unknown strings are ignored.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "REFRESHMAIN_LOCALAPPINFOLIST"://刷新主界面显示的本地已购应用列表
                    // Rebuilds the app list from the service-start and progress flags, then starts
                    // the image timer, which TimerStop stops on closing.
                    this.AppInfoList = m_mainHelper.InitiaAppInfoList(this.m_IsServiceStartOk, this.m_isProgressApp);
                    this.m_AppUpdateImageTimer.Start();
                    break;

                case "UPDATE_TITLEVERSION"://刷新主界面显示的授权状态
                    SetServAuthType();
                    break;
                case "REFRESH_USERLIST":  //刷新用户列表
                    RefreshUserManInfoList();
                    break;
                case "REFRESH_LOGINUSERLIST": //刷新加密界面中登录用户列表;
                    // The normal and forced refreshes differ only in the first two flags, (true,
                    // false) against (false, true), and both pass "0".
                    RefreshEncryptInfoList(true, false, "0");
                    break;
                case "Refresh_LoginUserlist_Force":
                    RefreshEncryptInfoList(false, true, "0");
                    break;
                case "REFRESH_SHIELD":  //刷新是否移除加密狗
                    // Posted by whatever detects a possible dongle change; RefreshShield decides
                    // whether to exit.
                    RefreshShield();
                    break;
            }
        }

        /// <summary>
        /// 检查是否移除加密狗
        /// </summary>
        private void RefreshShield()
        {
            //试用认证的情况，不考虑这个情况
            if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
            {
                // With no ShieldID there is nothing whose removal could be checked, so
                // DoDeviceRemoved is never called.
                return;
            }

            // The application exits only when DoDeviceRemoved reports a removal for a check of
            // type ClientCall.
            if (EncryptGUtility.DoDeviceRemoved(DeviceRemoveType.ClientCall))
            {
                EncryptGUtility.ExitAppOnRemoveShield();
            }

        }

        /// <summary>
        ///  检查授权状态
        /// </summary>
        private void SetServAuthType()
        {
            // Connectivity is checked once, up front, and passed to the setters that take it;
            // SetPirate and SetExperience do not use it.
            bool bInLine = GUtility.IsConnectInternet();
            switch (EncryptGUtility.SerAuth)
            {
                case ServAuthType.eGenuine:
                    this.SetGenuine(bInLine);
                    break;

                case ServAuthType.ePirate:
                    SetPirate();
                    break;

                case ServAuthType.eTrial:
                    // For a trial that IsCloudGenuine flags, an error carrying LicShowMsg as
                    // detail is posted first, and SetTrial still runs afterwards.
                    if (EncryptGUtility.IsCloudGenuine)
                    {
                        ErrMessage errMsg = new ErrMessage() { Message = GUtility.DisText(271), DetailInfor = EncryptGUtility.LicShowMsg };
                        GUtility.SendOpMessage<object>(errMsg, "CallBackToShowMainErrDetailMessage");
                    }
                    SetTrial(bInLine);
                    break;

                case ServAuthType.eExperience:
                    SetExperience();
                    break;

                case ServAuthType.eOverTime:
                    this.SetOverDate(bInLine);
                    break;

                //增强版 正版
                case ServAuthType.eWhb:
                    this.SetWhbGenuine(bInLine);
                    break;

                //增强版 过期
                case ServAuthType.eWhbOverTime:
                    SetWhbOverDate(bInLine);
                    break;
                // Any other authorization value leaves the title and tabs as they were.
                default: break;
            }
        }

        /// <summary>
        /// 自动备份账套动作消息通知
        /// </summary>
        /// <param name="msgObj"></param>
        private void OnNotificationMessage(NotificationMessage<AcctManInfo> msgObj)
        {
            string sNotification = msgObj.Notification;
            switch (sNotification)
            {
                case "DeleteAcct_AfterLocalBak":
                    // In MVVM Light, NotificationMessage<T> derives from GenericMessage<T>, so the
                    // cast gets at Content, the account to delete.
                    this.DoDeleteAcctAction(((GenericMessage<AcctManInfo>)msgObj).Content);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// 修改登录LOGO及备份信息消息通知
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            switch (msg.Notification)
            {
                case "CHANGELOGO_SETFILENAME"://修改登录LOGO时回传的信息
                    // The path is shown at once and also saved under "LogoFileName".
                    this.EnterpriseLogoPath = ((GenericMessage<string>)msg).Content;
                    PubDBDAL.SetDictionaryToDB("LogoFileName", ((GenericMessage<string>)msg).Content);
                    break;

                case "ToLoad_AutoCloudHand_BakInfo":   //自动备份账套信息/自动云端备份
                    // Loads single-account backup info from the string and then batch info with
                    // null, the reverse of the List<string> handler, which passes the list to the
                    // batch loader and null to the single one.
                    this.LoadAutoBackInfo(((GenericMessage<string>)msg).Content);
                    LoadBatchAutoBackInfo(null);
                    break;
                case "ToLoad_CloudAuto_BakInfo":   //当定时备份结束后调用
                    LoadCloudAutoBackInfo(((GenericMessage<string>)msg).Content);
                    break;
            }
        }

        /// <summary>
        /// Receives list payloads; only ToLoad_BatchAutoHand_BakInfo is acted on.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage<List<string>> msg)
        {
            string sNotification = msg.Notification;
            switch (sNotification)
            {
                case "ToLoad_BatchAutoHand_BakInfo":   //自动备份账套信息/自动云端备份
                    this.LoadBatchAutoBackInfo(((GenericMessage<List<string>>)msg).Content);
                    this.LoadAutoBackInfo(null);
                    break;
                default: break;
            }
        }
        #endregion


        /// <summary>
        /// 1. 联机激活
        /// </summary>
        private void ToActiveServer()
        {
            // Only posts OPEN_PLATFORMACTIVE; activation belongs to the receiver.
            GUtility.SendOpMessage("OPEN_PLATFORMACTIVE");
        }

        /// <summary>
        /// 2. 刷新授权状态
        /// </summary>
        private void ToRefreshLicense()
        {
            // Without a connection the method shows a message and returns before asking, so the
            // license is never deleted while offline.
            if (!(GUtility.IsConnectInternet()))
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(491));
                return;
            }

            //提示是否确认刷新授权
            MessageBoxResult msgResult = MainHelper.ShowMainQuestionMessage(GUtility.DisText(272), false);
            if (msgResult != MessageBoxResult.Yes) { return; }

            // The order matters: the local license is deleted, reloaded without a prompt, and then
            // OpenReLogin stops services and closes the main window; answering No returns before
            // anything is removed.
            EncryptGUtility.DeleteLocalLicense("ToRefreshLicense");

            EncryptGUtility.LoadSerLicenseUnTip();

            OpenReLogin();
        }

        /// <summary>
        /// 4. 登陆云平台，获取单点登录授权链接
        /// </summary>
        private void ToAttestation()
        {
            string strErrInfor, strErrCode;
            // 获取AccessToken
            string sToken = DRAVEZACloudPassOPT.GetKingdeePassToken(GUtility.GetUserTokenParamDic(), out strErrInfor, out strErrCode);
            // A null or empty token counts as failure and is reported with strErrInfor; the value
            // "-1" is handled apart and gets only an OK message.
            if (string.IsNullOrEmpty(sToken))
            {
                GUtility.WriteSerLog(GUtility.DisText(149) + strErrInfor);
                MainHelper.ShowMainErrorMessage(GUtility.DisText(149), strErrInfor);
                return;
            }

            if (sToken == "-1")
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(244));
                return;
            }

            // The one-login URL request sends the organisation id as "Tid" along with the token.
            Dictionary<string, string> dicAccessToken = new Dictionary<string, string>
            {
                {"Tid",GUtility.OrgID},
                {"AccessToken",sToken}
            };

            // 获取链接
            string sCloudUrl = DRAVEZACloudPassOPT.GetCloudOneLoginUrl(dicAccessToken, out strErrInfor);
            // An empty URL is reported the same way as a failed token, with the error text from
            // GetCloudOneLoginUrl.
            if (string.IsNullOrEmpty(sCloudUrl))
            {
                GUtility.WriteSerLog(GUtility.DisText(149) + strErrInfor);
                MainHelper.ShowMainErrorMessage(GUtility.DisText(149), strErrInfor);
                return;
            }
            // Opens the link only when the token and the URL were both obtained.
            GUtility.OpenURL(sCloudUrl);
        }

        /// <summary>
        /// 5. 操作日志
        /// </summary>
        private void OperationLog()
        {
            GUtility.SendOpMessage("SHOW_OPERATIONLOG");
        }

        /// <summary>
        /// 检查是否启动SSH成功
        /// </summary>
        private void CheckSSHStatus()
        {
            GUtility.WriteServerMgLog("Server-CheckSSH");
            // A null KCnnService means there is no connection service object, so the user is asked
            // whether to start SSH instead of being shown a status.
            if (ViewModel.ViewModelHelper.KCnnService != null)
            {
                string sCnnStatus;
                ViewModel.ViewModelHelper.KCnnService.GetIsSSHCnnOKStatus(out sCnnStatus);
                // The raw status, before splitting, goes to the status bar.
                GUtility.OnSetKCnnServiceStatus(sCnnStatus);

                //形如 状态|主机|端口 或 单独IP 的格式，保障向前兼容
                string[] ssss = sCnnStatus.Split('|');
                sCnnStatus = ssss.GetLength(0) > 1 ? ssss[0] : sCnnStatus;

                // A status longer than 200 characters goes into an error dialog as detail text; a
                // shorter one is appended to an OK message.
                if (sCnnStatus.Length > 200) //长度超了提示
                {
                    MainHelper.ShowMainErrorMessage(GUtility.DisText(273), sCnnStatus);
                }
                else
                {
                    MainHelper.ShowMainOKMessage(GUtility.DisText(274) + sCnnStatus);
                }
            }
            else
            {
                GUtility.OnSetKCnnServiceStatus(GUtility.DisText(275));

                MessageBoxResult msgResult = MainHelper.ShowMainQuestionMessage(GUtility.DisText(276), false);
                if (msgResult != MessageBoxResult.Yes) { return; }

                // Posted only after the user answers Yes; the SSH start belongs to the receiver.
                GUtility.SendOpMessage("TOCHECK_STARTSSH");
            }
        }

        /// <summary>
        /// 6. 退出系统
        /// </summary>
        private void ExitServer()
        {
            // The prompt appears only when online and today's cloud auto backup has not finished;
            // only an explicit No cancels, and offline the exit goes ahead without asking.
            if ((GUtility.IsConnectInternet()) && (!AcctGUtility.IsTodayCloudAutoBakFinished()))
            {
                MessageBoxResult msgResult = MainHelper.ShowMainQuestionMessage("当前设置的云端自动备份尚未执行完成，退出系统管理将导致执行不成功。确定要退出吗？", false);
                if (msgResult == MessageBoxResult.No) 
                { 
                    return; 
                }
            }
            
            try
            {                
                GUtility.WriteServerMgLog("Server-Exit");
                // NeedShutdown and NeedClose are set before Close() so that the window's closing
                // handlers see them; with no MainWindow the flags stay as they were.
                if (Application.Current.MainWindow != null)
                {
                    GUtility.NeedShutdown = false;//退出进程前的引擎及服务进程关闭，转由AppWatcher统一管理
                    GUtility.NeedClose = true;
                    Application.Current.MainWindow.Close();
                }
            }
            finally
            {
                // The finally block makes ShutDown with argument 8 run even when MainWindow is
                // null or closing throws.
                GUtility.ShutDown(Application.Current, 8);
            }
        }

        /// <summary>
        /// 8. 更新
        /// </summary>
        private void OpenCheckUpdate()
        {
            try
            {
                // Built from the product id and the licensed version number, like the updater in
                // ShowSysVersion.
                AutoUpdater mUpdater = new AutoUpdater(GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo);
                mUpdater.RunUpdateByUser();
                // When the updater says the main process must stop, Environment.Exit(0) ends it at
                // once, without going through GUtility.ShutDown; exceptions are only logged.
                if (mUpdater.NeedStopMainProc)
                {
                    GUtility.WriteSerLog(GUtility.DisText(277));
                    System.Environment.Exit(0);
                }
            }
            catch (Exception exp)
            {
                GUtility.WriteSerLog(GUtility.DisText(278) + exp.Message);
            }
        }

        /// <summary>
        /// 1. 重新激活平台
        /// </summary>
        private void OpenReLogin()
        {
            //--删除许可并重新登录---
            AppGUtility.StopAllServices();//---关闭所有服务--
            // Services are stopped and Exitprod runs before the relogin and close-main messages
            // are posted.
            GUtility.Exitprod();
            GUtility.WriteServerMgLog("Server-Exp-ToTrial");
            GUtility.SendOpMessage("OPEN_RELOGIN");
            GUtility.SendOpMessage("CLOSE_MAIN");
        }

        /// <summary>
        /// 2. 用户俱乐部
        /// </summary>
        private void OpenUserClub()
        {
            // Delegates entirely to GUtility.OpenUserClub.
            GUtility.OpenUserClub();
        }

        /// <summary>
        /// 3. 打开快捷应用商店
        /// </summary>
        private void OpenAppShop()
        {
            // Only posts OPEN_APPSHOP.
            GUtility.SendOpMessage("OPEN_APPSHOP");
        }

        /// <summary>
        /// 5. 关于我
        /// </summary>
        private void OpenAboutMe()
        {
            // Only posts OPEN_ABOUTME.
            GUtility.SendOpMessage("OPEN_ABOUTME");
        }

        /// <summary>
        /// 窗体加载时预处理相关应用数据
        /// </summary>
        private void Loaded()
        {
            try
            {
                //若判断就是当前自动登录的帐户，则显示系统正在加载中，不弹出登录框
                if (EncryptGUtility.SerAuth != ServAuthType.eExperience && GUtility.IsAutoLogin)
                {
                    // On auto-login outside experience mode, the main window is hidden when
                    // "RememberLoginPwd" is missing, empty or "1"; any other value leaves it
                    // shown.
                    string sSetting = PubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
                    if (string.IsNullOrEmpty(sSetting) || sSetting == "1")
                    {
                        GUtility.SendOpMessage("HIDE_MAIN");
                    }
                    // Cleared so that the hiding happens only once, on the first load after
                    // auto-login.
                    GUtility.IsAutoLogin = false;
                }

                // Runs before the service switch is created and before validation starts.
                InitData();

                //初始化服务开关
                if (null == AppGUtility.AllServiceSwitch)
                {
                    // Created only when absent, so a ServiceSwitch that already exists is reused.
                    AppGUtility.AllServiceSwitch = new ServiceSwitch();
                }

                //仅第一次启动时才提示
                if (GUtility.IsNotifyToShow)
                {
                    // Cleared first so the startup status shows once: SSH status when SoftCode is
                    // set, otherwise DisText(280).
                    GUtility.IsNotifyToShow = false;

                    if (!string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SoftCode))
                    {
                        GUtility.OnSetKCnnServiceStatus(GUtility.SSHStatuMsg);
                    }
                    else
                    {
                        GUtility.OnSetMainStatusBarStatus(GUtility.DisText(280));
                    }
                }

                // Validation runs on a background delegate, so Loaded returns before it finishes,
                // and ShowSysVersion runs right away on the calling thread.
                CallValidatePlatform();
                ShowSysVersion();
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(281) + ex.Message);
            }
        }


        /// <summary>
        /// 显示系统版本号
        /// </summary>
        private void ShowSysVersion()
        {
            string strVersion = string.Empty;
            try
            {

                AutoUpdater mUpdater = new AutoUpdater(GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo);
                strVersion = mUpdater.GetCurrentVersion();

                strVersion = string.IsNullOrEmpty(strVersion) ? "1.0.0.0" : strVersion;
                strVersion = string.Format(GUtility.DisText(282), strVersion);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(283) + ex.Message);
            }
            finally
            {
                // The finally block assigns even after an exception, in which case strVersion is
                // still empty and the version label is cleared.
                this.ServerVersion = strVersion;
            }
        }

        /// <summary>
        /// 验合法性调用
        /// </summary>
        private void CallValidatePlatform()
        {
            // BeginInvoke on the delegate runs ValidatePlatform on a thread-pool thread; with no
            // callback, EndInvoke is never called and its exceptions are not seen here.
            AsyncDealCommonVoid Dele = new AsyncDealCommonVoid(this.ValidatePlatform);
            Dele.BeginInvoke(null, Dele);//不需要等回调，直接执行完线程结束
        }

        /// <summary>
        /// 验合法性
        /// </summary>
        private void ValidatePlatform()
        {
            // Connectivity is read once; DealByInernet, the online-only steps and the
            // lease-contract branch all use this value.
            bool bInLine = GUtility.IsConnectInternet();
            GUtility.SendOpMessage<bool>(true, "SHOW_INTERNETINFO");
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");

            //如果是体验，则后续无需处理
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
            {
                // Experience mode starts the inner services, sets the experience logo and posts
                // UPDATE_TITLEVERSION, so SetServAuthType runs SetExperience; the license download
                // is skipped.
                this.CallStartInnerService();
                this.EnterpriseLogoPath = WebAPICommon.SYS_PATH + @"Images\EnterpriseLogo_Exp.png";
                GUtility.SendOpMessage<string>(GUtility.DisText(284), "UPDATESSH_INTERNETINFO");
                GUtility.SendOpMessage("UPDATE_TITLEVERSION");
                return;
            }


            this.SetLoading();

            // ZHZMMEMORY_KEY is set to KISProductID before DealByInernet runs.
            GUtility.ZHZMMEMORY_KEY = GUtility.KISProductID;

            this.DealByInernet(bInLine);

            string sErrMessage = string.Empty;
            //获取验证信息

            //联网时首先更新授权信息--在线情况下更新授权信互为操作的精华入口
            bool bIsOK = m_mainHelper.DownloadLicenseInfor(out sErrMessage);

            // Computed after DownloadLicenseInfor, whose bIsOK result decides below whether
            // offline info is saved.
            GUtility.BizExtend.SoftCode = GetValidSoftcode();

            // The download error goes to LoadSerLicenseWithTip, and sErrMessage is then reused as
            // IsPlatformValid's out parameter, so DoPlatFormError gets the validation message.
            EncryptGUtility.LoadSerLicenseWithTip(sErrMessage);

            //验证平台是否合法
            if (m_mainHelper.IsPlatformValid(out sErrMessage))
            {
                // When DoDeviceRemoved reports the ShieldID as removed, the loading overlay is
                // hidden and the app exits before any license data is saved.
                if (!string.IsNullOrEmpty(EncryptGUtility.ShieldID) && EncryptGUtility.DoDeviceRemoved(DeviceRemoveType.LoadMain))
                {
                    GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
                    EncryptGUtility.ExitAppOnRemoveShield();
                    return;
                }

                //如果联网获取授权信息成功，则覆盖脱机信息
                if (bIsOK)
                {
                    // A successful online download overwrites the offline info; failing that, an
                    // offline shield license is copied locally; with neither, stored data stays as
                    // it is.
                    m_mainHelper.SaveOfflineInfor(true);
                }
                else if (EncryptGUtility.IsOffLineShield)
                {
                    m_mainHelper.ReadShieldLicToLocal();
                }

                //获取服务端授权状态
                GUtility.IniParam.SerAuth = EncryptGUtility.GetRealSerAuthStatu();
                // GetPlatAuth always returns "3", so PlatAuth is the same on every run.
                GUtility.IniParam.PlatAuth = GetPlatAuth(); //获取平台授权状态
                DealCloudAutoAuth(); //只有云平台模式时才处理此业务

                if (bInLine)
                {
                    // These steps run online only: sub-license data is sent and committed and
                    // private-cloud info is submitted; a "StartWisdomCloud" entry with any
                    // non-empty value also starts the cloud and ticks its check box.
                    m_mainHelper.DoSendOrUpdateSubLicData();

                    EncryptGUtility.CommitSubLicDataList();

                    EncryptGUtility.SubmitPrivateCloudInfo();
                    //是否自动开启大数据云
                    if (!string.IsNullOrEmpty(PubDBDAL.GetDictionaryFromDB("StartWisdomCloud")))
                    {
                        this.StartCloud();
                        GUtility.SendOpMessage<bool>(true, "STARTCLOUD_CHECKED");
                    }
                }

                //从服务器获取增强版公共配置数据
                m_mainHelper.InitiaWisdomEncryptRegularInfo();

                //根据获取到的 加密狗ID 来确认界面显示
                this.ShowUIByShield();

                // For every authorization except trial, the offline count is set and
                // "LeaseContract" is rewritten.
                if (EncryptGUtility.SerAuth != ServAuthType.eTrial)
                {
                    m_mainHelper.SetOffLineCount();
                    string strTmp = "";
                    if (bInLine)
                    {
                        EncryptGUtility.CheckLeaseContract();
                        // Online, the value comes fresh from CheckLeaseContract.
                        strTmp = EncryptGUtility.LeaseContract.ToString();
                    }
                    else
                    {
                        // Offline, the stored value is mapped: "1" becomes "21" and "0" becomes
                        // "20", while "2", "20", "21" and "-1" are kept; any other value, empty
                        // included, leaves strTmp "" and that is what gets saved.
                        string sLeaseContract = PubDBDAL.GetDictionaryFromDB("LeaseContract");
                        switch (sLeaseContract)
                        {
                            case "1":
                                strTmp = "21";
                                break;
                            case "0":
                                strTmp = "20";
                                break;
                            case "2":
                                strTmp = "2";
                                break;
                            case "20":
                            case "21":
                            case "-1":
                                strTmp = sLeaseContract;
                                break;
                        }
                    }
                    PubDBDAL.SetDictionaryToDB("LeaseContract", strTmp);
                }

                // The inner services start only on this valid path; the invalid path goes to
                // DoPlatFormError, which hides the loading overlay itself.
                this.CallStartInnerService();
            }
            else
            {
                this.DoPlatFormError(sErrMessage);
            }

            // Posted after both the valid and the invalid path, but not after a shield-removal
            // exit; experience mode posts its own earlier.
            GUtility.SendOpMessage("UPDATE_TITLEVERSION");
        }

        /// <summary>
        /// 获取最终的SoftCode
        /// </summary>
        /// <returns></returns>
        private string GetValidSoftcode()
        {
            string softCode;

            // With PID "-2" a non-empty ShieldID wins; for example, ShieldID "A1" returns "A1"
            // without calling GetValidSoftCode.
            if (GUtility.PID == "-2")
            {
                if (!string.IsNullOrEmpty(EncryptGUtility.ShieldID))
                {
                    return GUtility.NoNullString(EncryptGUtility.ShieldID, "");
                }

                softCode = EncryptGUtility.GetValidSoftCode(false);
            }
            else
            {
                if (!string.IsNullOrEmpty(EncryptGUtility.BindShieldId))
                {
                    // Here the test is on BindShieldId but ShieldID is what is returned, so a
                    // bound id with no dongle present gives "" through NoNullString.
                    return GUtility.NoNullString(EncryptGUtility.ShieldID, "");
                }

                // Both branches fall back to GetValidSoftCode(false) when no shield id decides the
                // result.
                softCode = EncryptGUtility.GetValidSoftCode(false);
            }

            return softCode;
        }

        /// <summary>
        /// 根据获取到的加密狗信息显示界面按钮
        /// </summary>
        private void ShowUIByShield()
        {
            //界面显示绑定加密狗按钮及隐藏刷新按钮
            if (!string.IsNullOrEmpty(EncryptGUtility.BindShieldId))
            {
                //已绑定加密狗，但本机没插狗
                if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
                {
                    // The loading overlay is hidden around the modal error and then shown again,
                    // because validation carries on after the dialog closes.
                    GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
                    MainHelper.ShowMainErrorMessage(GUtility.DisText(15));//当前您绑定了加密狗，但本机无加密狗，请连接加密狗再电子认证！
                    GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
                }
                else
                {
                    // The comparison ignores case through ToLower, so "AB12" and "ab12" count as
                    // the same dongle.
                    if (EncryptGUtility.BindShieldId.ToLower() != EncryptGUtility.ShieldID.ToLower())
                    {
                        GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
                        MainHelper.ShowMainErrorMessage(GUtility.DisText(16));//当前插入的加密狗与您绑定的加密狗不一致，请插入正确加密狗后再电子认证！
                        GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
                    }
                }
            }
            else //未绑定加密狗
            {
                // The bind button is shown only when the license is not an offline shield, a
                // ShieldID is present and IsValidGenuine holds.
                if (!EncryptGUtility.IsOffLineShield && !string.IsNullOrEmpty(EncryptGUtility.ShieldID)
                    && EncryptGUtility.IsValidGenuine())
                {
                    GUtility.SendOpMessage<bool>(true, "SHOW_BINDSHIELDBUTTON");
                }
                else
                {
                    GUtility.SendOpMessage<bool>(false, "SHOW_BINDSHIELDBUTTON");
                }
            }

            // The import button follows IsOffLineShield alone, whatever the bind state.
            if (EncryptGUtility.IsOffLineShield) //显示导入离线许可按钮
            {
                GUtility.SendOpMessage<bool>(true, "SHOW_IMPORTLIC_BUTTON");
            }
            else
            {
                GUtility.SendOpMessage<bool>(false, "SHOW_IMPORTLIC_BUTTON");
            }
        }


        /// <summary>
        /// 获取平台授权状态
        /// </summary>
        /// <returns></returns>
        private string GetPlatAuth()
        {
            // Sets PlatAuth to ePirate and returns "3" every time, with no condition.
            GUtility.PlatAuth = PlatAuthType.ePirate;
            return "3";
        }


        /// <summary>
        /// 1. 调用启动服务
        /// </summary>
        private void CallStartInnerService()
        {
            AsyncDealCommonVoid startDele = new AsyncDealCommonVoid(this.StartInnerService);
            // The delegate is passed as AsyncState so that the callback can reach it to call
            // EndInvoke.
            startDele.BeginInvoke(new AsyncCallback(StartInnerServiceBackMethod), startDele);
        }

        /// <summary>
        /// 启动内部服务回调方法
        /// </summary>
        /// <param name="ar"></param>
        private void StartInnerServiceBackMethod(System.IAsyncResult ar)
        {
            try
            {
                AsyncDealCommonBool dele = (AsyncDealCommonBool)ar.AsyncState;
                // The app-list download starts both when EndInvoke returns true and when the try
                // block throws; the finally block posts SHOW_MAINLOADING false in every case.
                if (dele.EndInvoke(ar))
                {
                    this.CallDownLoadAllAppList();
                }
            }
            catch
            {
                this.CallDownLoadAllAppList();
            }
            finally
            {
                GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
            }
        }

        /// <summary>
        /// 平台验证失败
        /// </summary>
        /// <param name="errMsg"></param>
        private void DoPlatFormError(string errMsg)
        {
            // The local app list is refreshed and the loading overlay hidden before the modal
            // error dialog opens.
            GUtility.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");

            GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");

            MainHelper.ShowMainErrorMessage(GUtility.DisText(286), errMsg);

            //可能是云端PID不对或网络异常
            GUtility.WriteSerLog(GUtility.DisText(287) + errMsg);
        }

        /// <summary>
        /// 自动下载所有应用列表
        /// </summary>
        private void CallDownLoadAllAppList()
        {

            // Offline, nothing is downloaded and StartAllService is not reached along this path.
            if (!(GUtility.IsConnectInternet()))
            {
                return;
            }
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
            // The app tab is disabled and dimmed to 0.4 before the download starts.
            this.IsAppTabItemEnable = false;
            this.AppTabItemOpacity = 0.4;
            AsyncDealCommonBool downLoad = new AsyncDealCommonBool(AppGUtility.DownLoadAppList);
            // The delegate goes into AsyncState so that DownLoadListCallbackMethod can call
            // EndInvoke on it.
            System.IAsyncResult aresult = downLoad.BeginInvoke(new AsyncCallback(DownLoadListCallbackMethod), downLoad);
        }

        /// <summary>
        /// 下载所有应用列表的回调方法
        /// </summary>
        /// <param name="ar"></param>
        private void DownLoadListCallbackMethod(System.IAsyncResult ar)
        {
            try
            {
                AsyncDealCommonBool dele = (AsyncDealCommonBool)ar.AsyncState;
                bool bDownLoad = dele.EndInvoke(ar);
                // StartAllService runs when the download returns true or throws; a false result
                // skips it.
                if (bDownLoad)
                {
                    //同步所有服务开关                    

                    this.StartAllService();
                }
            }
            catch
            {
                this.StartAllService();
            }
        }

        /// <summary>
        /// Each timer is checked for null because any of them may never have been created; each one
        /// is stopped and also marked disabled.
        /// </summary>
        private void TimerStop()
        {
            if (null != autoBackupAcctTimer)
            {
                autoBackupAcctTimer.Stop();
                autoBackupAcctTimer.IsEnabled = false;
            }
            if (null != cloudAutoBackupAcctTimer)
            {
                cloudAutoBackupAcctTimer.Stop();
                cloudAutoBackupAcctTimer.IsEnabled = false;
            }
            if (null != m_AppUpdateImageTimer)
            {
                m_AppUpdateImageTimer.Stop();
                m_AppUpdateImageTimer.IsEnabled = false;
            }
            if (null != m_AppUpdateTimer)
            {
                m_AppUpdateTimer.Stop();
                m_AppUpdateTimer.IsEnabled = false;
            }
            if (null != m_SyncSearchInfoTimer)
            {
                m_SyncSearchInfoTimer.Stop();
                m_SyncSearchInfoTimer.IsEnabled = false;
            }
            if (null != m_AppAddTimer)
            {
                m_AppAddTimer.Stop();
                m_AppAddTimer.IsEnabled = false;
            }
            if (null != m_CheckCloudAutoAuthTimer)
            {
                m_CheckCloudAutoAuthTimer.Stop();
                m_CheckCloudAutoAuthTimer.IsEnabled = false;
            }
        }

        private void Closing()
        {
            // The timers stop first, so no tick fires during BeforeClosing, before the Messenger
            // registrations for three message types are removed.
            TimerStop();

            this.BeforeClosing();

            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            Messenger.Default.Unregister<NotificationMessage<object>>(this);

            // Removes MainViewModel's registration from SimpleIoc.Default as the last step.
            SimpleIoc.Default.Unregister<MainViewModel>();
        }




        /// <summary>
        /// 设置盗版
        /// </summary>
        private void SetPirate()
        {
            // The chained assignment sets all six tab-enable properties to false in turn, and the
            // two visibilities below to Collapsed.
            this.TitleVerInfor = GUtility.DisText(288);

            this.IsEncryptTabItemEnable
                = this.IsAppTabItemEnable
                = this.IsUserTabItemEnable
                = this.IsAcctTabItemEnable
                = this.IsTabItemEnable
                = this.IsWisdomTabItemEnable = false;

            this.VisiEncryptMainButton
                = this.IsRefreshEncryVis
                = Visibility.Collapsed;
        }

        /// <summary>
        /// 体验版
        /// </summary>
        private void SetExperience()
        {
            // Experience mode dims twelve opacity properties to 0.4, disables twelve enable flags
            // and collapses eight visibilities, including IsRegAcctVisi.
            this.TitleVerInfor = GUtility.DisText(289);

            //菜单项
            this.EncryptTabItemOpacity
                = this.UserTabItemOpacity
                = this.AcctTabItemOpacity
                = this.MyCloudItemOpacity
                = this.AppTabItemOpacity
                = this.ChKUpdateItemOpacity
                = this.ChKSSHItemOpacity
                = this.ClubItemOpacity
                = this.MyOrderItemOpacity
                = this.SysSettingItemOpacity
                = this.TabItemOpacity
                = this.WisdomTabItemOpacity = 0.4;

            //菜单了
            this.IsEncryptTabItemEnable
                = this.IsAppTabItemEnable
                = this.IsUserTabItemEnable
                = this.IsAcctTabItemEnable
                = this.IsTabItemEnable
                = this.IsChKSSHItemEnable
                = this.IsChKUpdateItemEnable
                = this.IsMyCloudItemEnable
                = this.IsClubItemEnable
                = this.IsMyOrderItemEnable
                = this.IsSysSettingItemEnable
                = this.IsWisdomTabItemEnable = false;

            this.IsRefreshVis
                = this.IsChangeCloudItemVis
                = this.IsChangePCItemVis
                = this.IsRefreshEncryVis
                = this.VisiEncryptMainButton
                = this.IsTrial
                = this.IsActiveItemVis
                = this.IsRegAcctVisi = Visibility.Collapsed;

            // Hides the EID and activation buttons and shows the trial button.
            GUtility.SendOpMessage<bool>(false, "SHOW_EID");
            GUtility.SendOpMessage<bool>(false, "SHOW_ACTIVEBUTTON");
            GUtility.SendOpMessage<bool>(true, "SHOW_TRIALBUTTON");

            // Uses the same DisText(275) status that CheckSSHStatus sets when KCnnService is null.
            GUtility.OnSetKCnnServiceStatus(GUtility.DisText(275));
        }
    }
}
