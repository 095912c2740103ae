/*
 * The app-management part of MainViewModel: it exposes the bindable list of AppInfo items and the
 * commands that act on one item. BindAppManCommand must run first, because each command is null
 * until then. The command handlers call APIManagerEnter to start, stop, update, add or uninstall a
 * mini-program, or to hide it from the desktop. They report results through MainHelper dialogs and
 * usually send REFRESHMAIN_LOCALAPPINFOLIST so the list is rebuilt. StartApp and StopApp share
 * mRunStopAppPrevCheckStatus under mLockMe. Update and add requests are queued with progress keys
 * and timers. StartInnerServiceCommon and StartAllService fill the shared GUtility.IniParam and
 * start the service switch.
 */
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class MainViewModel : ParentViewModel
    {
        /// <summary>
        /// The setter compares references, so assigning the same collection raises nothing.
        /// Changing items inside the current collection never passes through this setter. Replacing
        /// the collection passes the old and new value along with the flag true. The properties
        /// below use the same pattern.
        /// </summary>
        public ObservableCollection<AppInfo> AppInfoList
        {
            get { return m_AppInfoList; }
            set
            {
                if (m_AppInfoList == value)
                {
                    return;
                }

                var oldValue = m_AppInfoList;
                m_AppInfoList = value;
                RaisePropertyChanged(@"AppInfoList", oldValue, value, true);
            }
        }

        /// <summary>
        /// Holds the SSH option state. StartAllService sets it from the persisted StartSSH entry.
        /// It uses the field m_NeedStartSSHt as its backing store.
        /// </summary>
        public bool NeedStartSSH
        {
            get { return m_NeedStartSSHt; }
            set
            {
                if (m_NeedStartSSHt == value)
                {
                    return;
                }
                var oldValue = m_NeedStartSSHt;
                m_NeedStartSSHt = value;
                RaisePropertyChanged(@"NeedStartSSH", oldValue, value, true);
            }
        }

        //应用操作按钮命令
        public RelayCommand<AppInfo> OparetorAppButtonCommand
        {
            get;
            private set;
        }

        //启动或停止按钮命令
        public RelayCommand<AppInfo> StopOrStartAppButtonCommand
        {
            get;
            private set;
        }

        //卸载App按钮命令
        public RelayCommand<AppInfo> UnInstallAppButtonCommand
        {
            get;
            private set;
        }

        //删除推送显示按钮命令
        public RelayCommand<AppInfo> DeletePushShowAppButtonCommand
        {
            get;
            private set;
        }

        //升级应用按钮命令
        public RelayCommand<AppInfo> UpdateAppButtonCommand
        {
            get;
            private set;
        }

        //添加应用按钮命令
        public RelayCommand<AppInfo> AddAppButtonCommand
        {
            get;
            private set;
        }

        //弹出应用详情按钮命令
        public RelayCommand<AppInfo> ToShowAppInforDetailCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs AppOpButtonClick, which triggers the app-specific operation button described by the
        /// item's OpButtonRouteName and OpButtonClass.
        /// </summary>
        public RelayCommand<AppInfo> AppOpButtonCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Takes RoutedEventArgs rather than an AppInfo, because DoStartSSH needs the CheckBox that
        /// raised the event. It reads that CheckBox from e.Source.
        /// </summary>
        public RelayCommand<RoutedEventArgs> chkStartSSHCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定应用管理命令
        /// </summary>
        private void BindAppManCommand()
        {
            // Each command only forwards its argument to a private handler. No canExecute delegate
            // is given, so every command always reports that it can execute. Any null-argument
            // check is left to the handler.
            OparetorAppButtonCommand = new RelayCommand<AppInfo>((arg) => { OparetorApp(arg); });
            StopOrStartAppButtonCommand = new RelayCommand<AppInfo>((arg) => { StopOrStartApp(arg); });
            UnInstallAppButtonCommand = new RelayCommand<AppInfo>((arg) => { UnInstallApp(arg); });
            DeletePushShowAppButtonCommand = new RelayCommand<AppInfo>((arg) => { DeletePushShowApp(arg); });
            UpdateAppButtonCommand = new RelayCommand<AppInfo>((arg) => { UpdateApp(arg); });
            AddAppButtonCommand = new RelayCommand<AppInfo>((arg) => { AddApp(arg); });
            ToShowAppInforDetailCommand = new RelayCommand<AppInfo>((arg) => { ToShowAppInforDetailWindow(arg); });
            AppOpButtonCommand = new RelayCommand<AppInfo>((arg) => { AppOpButtonClick(arg); });
            chkStartSSHCommand = new RelayCommand<RoutedEventArgs>((arg) => { DoStartSSH(arg); });
        }

        /// <summary>
        /// 应用管理中相关操作按钮单击事件
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void AppOpButtonClick(AppInfo curAppInfo)
        {
            // Returns quietly when the command carries no item.
            if (curAppInfo == null)
            {
                return;
            }
            try
            {
                // The operation button is handled only while that app is running; otherwise the
                // user is told to start it first and nothing is called.
                if (!APIManagerEnter.IsSingleAppStart(GUtility.KISProductID, curAppInfo.AppCode))
                {
                    MainHelper.ShowMainOKMessage(GUtility.DisText(@"请先启动该小程序！"));
                    return;
                }
                bool isRefreshParent = false;
                bool isShowMessage = false;
                string showMessage = "";
                // OpButtonClass is lowercased before it is passed. The three out values decide
                // whether the main list is refreshed and whether a message is shown afterwards.
                APIManagerEnter.DoAppOpButtonEvent(curAppInfo.AppCode, curAppInfo.OpButtonRouteName, curAppInfo.OpButtonClass.ToLower(), out isRefreshParent, out isShowMessage, out showMessage);
                if (isRefreshParent)
                {
                    GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
                }

                // A message appears only when both the flag is set and the text is non-empty.
                if (isShowMessage && !string.IsNullOrEmpty(showMessage))
                {
                    MainHelper.ShowMainOKMessage(showMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, never shown to the user. The format places a line
                // break between the prefix and ex.Message.
                GUtility.WriteSerLog(string.Format(GUtility.DisText(@"AppOpButtonClick发生异常：{0}"), "\r\n") + ex.Message);
            }
        }

        /// <summary>
        /// When the box is checked, starting SSH needs an internet connection and a passing
        /// MobileAppCanDo check. After SSH starts, the setting StartSSH=1 is persisted. When the
        /// box is unchecked, SSH stops and an empty value is persisted. StartAllService treats any
        /// non-empty stored value as a request to start SSH again.
        /// </summary>
        public void DoStartSSH(RoutedEventArgs e)
        {
            var chk = e.Source as CheckBox;
            if (chk == null)
            {
                return;
            }
            // Nullable IsChecked is read through .Value, so only true takes the start branch.
            // False takes the stop branch.
            if (chk.IsChecked.Value)
            {
                if (!GUtility.IsConnectInternet())
                {
                    // Unchecks the box again so the UI does not show SSH as on when it was never
                    // started.
                    chk.IsChecked = false;
                    MainHelper.ShowMainOKMessage(GUtility.DisText(@"连不上互联网，无法启动SSH!"));
                    return;
                }
                string errText;
                if (AppGUtility.MobileAppCanDo(out errText))
                {
                    AppGUtility.AutoStartSSH();
                    PubDBDAL.SetDictionaryToDB(@"StartSSH", "1");
                }
                else
                {
                    // This failed path also reverts the checkbox. The user sees the reason
                    // returned by MobileAppCanDo.
                    chk.IsChecked = false;
                    MainHelper.ShowMainOKMessage(errText);
                }
            }
            else
            {
                ViewModel.ViewModelHelper.StopSSH();
                PubDBDAL.SetDictionaryToDB(@"StartSSH", "");
            }
        }

        /// <summary>
        /// 启动应用服务
        /// 启动服务未处理异常，会导致当前窗体线程停止
        /// </summary>
        private void StartApp(AppInfo curAppInfo)
        {
            // mRunStopAppPrevCheckStatus is 1 after a failed start and 2 after a failed stop. The
            // next StartApp after a failed stop does nothing except clear the flag. Example:
            // StopApp fails, so status becomes 2 and IsServiceStarted becomes true again. The next
            // StartApp sees 2, sets it to 0 and returns, and the StartApp after that runs
            // normally.
            lock (mLockMe)
            {
                if (mRunStopAppPrevCheckStatus == 2)
                {
                    mRunStopAppPrevCheckStatus = 0;
                    return;
                }
                // Every call clears the flag, so the flag affects at most one call.
                mRunStopAppPrevCheckStatus = 0;
            }

            // The null check comes after the lock, so a null call still consumes a pending flag.
            if (curAppInfo == null)
            {
                return;
            }
            string errText = string.Empty;
            bool result = true;
            try
            {
                // Apps that IsAloneApp reports as separately licensed skip the platform check
                // MobileAppCanDo. All other apps must pass it before the license check.
                if (!APILicenseManager.IsAloneApp(curAppInfo.AppCode))
                {
                    result = AppGUtility.MobileAppCanDo(out errText);
                }
                if (result)
                {
                    // The assignment inside the condition stores the license result in result and
                    // overwrites errText.
                    if (result = AppGUtility.IsAppLicOk(curAppInfo.AppCode, out errText))
                    {
                        // These values are written onto the shared GUtility.IniParam, and AppCode
                        // stays set after the call. DoUpdateApp and DoAddApp also write AppCode
                        // into the same object.
                        GUtility.IniParam.SerEID = GUtility.EID;
                        GUtility.IniParam.SerEName = GUtility.OrgName;
                        GUtility.IniParam.AppCode = curAppInfo.AppCode;
                        result = APIManagerEnter.StartSingleApp(GUtility.IniParam, out errText);
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, errText keeps whatever value it already had. If that value
                // is empty, this log line is the only trace of the failure.
                GUtility.WriteSerLog(string.Format(GUtility.DisText(@"启动应用发生异常：{0}"), "\r\n") + ex.Message);
                result = false;
            }
            if (!result)
            {
                lock (mLockMe)
                {
                    // Status 1 makes the next StopApp return without stopping. IsServiceStarted is
                    // set to false so the item shows as stopped immediately.
                    mRunStopAppPrevCheckStatus = 1;
                    curAppInfo.IsServiceStarted = false;//启动应用失败时，界面立即变灰，改成停止运行状态
                }
                // With an empty errText the failure is not shown on the status bar or in a dialog.
                if (!string.IsNullOrEmpty(errText))
                {
                    GUtility.SendOpMessage<string>(errText, @"UPDATESSH_STATUSBARTEXT");
                    MainHelper.ShowMainErrorMessage(GUtility.DisText(@"启动小程序失败"), errText);
                    GUtility.WriteSerLog(string.Format(GUtility.DisText(@"【{0}】启动应用时发生异常："), curAppInfo.AppName) + errText);
                }
            }
            // The refresh is requested whether the start succeeded or failed.
            GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
        }

        /// <summary>
        /// Mirrors StartApp: a pending status 1 from a failed start makes this call return after
        /// clearing the flag. Any other value is simply reset to 0 before the stop is attempted.
        /// </summary>
        private void StopApp(AppInfo curAppInfo)
        {
            lock (mLockMe)
            {
                if (mRunStopAppPrevCheckStatus == 1)
                {
                    mRunStopAppPrevCheckStatus = 0;
                    return;
                }
                mRunStopAppPrevCheckStatus = 0;
            }
            if (curAppInfo == null)
            {
                return;
            }
            bool result = true;
            string errText = string.Empty;
            try
            {
                // The stop call is identified by org, product, app code, the configured server URL
                // and the login net ID. It does not use IniParam.
                result = APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.KISProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errText);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(string.Format(GUtility.DisText(@"停止应用发生异常：{0}"), "\r\n") + ex.Message);
                result = false;
            }
            if (!result)
            {
                lock (mLockMe)
                {
                    // Status 2 makes the next StartApp a no-op. IsServiceStarted is put back to
                    // true because the app is still running.
                    mRunStopAppPrevCheckStatus = 2;
                    curAppInfo.IsServiceStarted = true;
                }
                if (!string.IsNullOrEmpty(errText))
                {
                    GUtility.SendOpMessage<string>(errText, @"UPDATESSH_STATUSBARTEXT");
                    // Unlike StartApp, the stop failure uses the OK-style message with the error
                    // text alone.
                    MainHelper.ShowMainOKMessage(errText);
                    GUtility.WriteSerLog(string.Format(GUtility.DisText(@"【{0}】停止应用时发生异常："), curAppInfo.AppName) + errText);
                }
            }
            GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
        }

        /// <summary>
        /// 执行升级应用线程
        /// </summary>
        /// <param name="tempAppInfo"></param>
        private void DoUpdateApp(object tempAppInfo)
        {
            // The parameter is typed object and cast with as. m_IsUpdatingApp stays true for the
            // whole run and is cleared in finally.
            var curAppInfo = tempAppInfo as AppInfo;
            m_IsUpdatingApp = true;
            try
            {
                bool isAloneApp = APILicenseManager.IsAloneApp(curAppInfo.AppCode);//独立授权平台时，不验证平台授权
                string errText = string.Empty;
                // Separately licensed apps skip the platform check. For other apps a failed check
                // ends the run here, and finally still clears the progress state.
                if (!isAloneApp && !AppGUtility.MobileAppCanDo(out errText))
                {
                    GUtility.SendOpMessage<string>(errText, @"UPDATESSH_STATUSBARTEXT");
                    curAppInfo.IsShowProgressBar = false;
                    CancelProgressBar(curAppInfo.AppCode);
                    MainHelper.ShowMainErrorMessage(errText);
                    return;
                }
                GUtility.IniParam.AppCode = curAppInfo.AppCode;
                // ResetSingleApp receives a copy of IniParam made after AppCode was set. Later
                // writes to the shared object therefore do not change this call's AppCode.
                DealResult curRet = APIManagerEnter.ResetSingleApp(CreateIniParam(GUtility.IniParam), out errText);
                // Three results count as success: a completed upgrade, no upgrade needed, and no
                // local files needing update.
                if (curRet == DealResult.升级应用成功 || curRet == DealResult.应用不需要升级 || curRet == DealResult.应用无需更新本地文件)
                {
                    var appTitle = APIManagerDBDAL.GetSingleLocalAppName(curAppInfo.AppCode, GUtility.KISProductID);
                    curAppInfo.IsShowProgressBar = false;
                    CancelProgressBar(curAppInfo.AppCode);
                    // Even after a successful reset, the app is stopped again if its license check
                    // fails. The user sees the insufficient-license message.
                    if (!AppGUtility.IsAppLicOk(curAppInfo.AppCode, out errText))
                    {
                        MainHelper.ShowMainErrorMessage(string.Format(GUtility.DisText(@"当前账套授权不足，【{0}】无法正常使用!"), appTitle));
                        APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.KISProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errText);
                    }
                    else
                    {
                        // A success message appears for a completed upgrade and for the
                        // no-local-files result. It does not appear for no upgrade needed,
                        // although that case still clears the update marker below.
                        if (curRet == DealResult.升级应用成功)
                        {
                            MainHelper.ShowMainSuccessMessage(string.Format(GUtility.DisText(@"小程序【{0}】升级成功，已重新启动!"), appTitle));
                        }
                        else if (curRet == DealResult.应用无需更新本地文件)
                        {
                            MainHelper.ShowMainSuccessMessage(string.Format(GUtility.DisText(@"小程序【{0}】升级成功，已重新启动!"), appTitle));
                        }
                        // Clears the item's update flag and drops its code from
                        // AppGUtility.UpdateAppCodes. ContainsKey keeps the removal conditional.
                        curAppInfo.IsServiceUpdate = false;
                        if (AppGUtility.UpdateAppCodes.ContainsKey(curAppInfo.AppCode))
                        {
                            AppGUtility.UpdateAppCodes.Remove(curAppInfo.AppCode);
                        }
                    }
                    // Only the success branch requests a list refresh. The failure branch shows
                    // and logs errText instead.
                    GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
                }
                else
                {
                    curAppInfo.IsShowProgressBar = false;
                    CancelProgressBar(curAppInfo.AppCode);
                    MainHelper.ShowMainErrorMessage(errText);
                    GUtility.WriteOparetionLog(string.Format(GUtility.DisText(@"【{0}】更新应用发生异常："), curAppInfo.AppName) + errText);
                }
                // Returning inside try still runs finally, so every exit path clears the progress
                // bar, the progress key and m_IsUpdatingApp.
                return;
            }
            catch (Exception ex)
            {
                // The catch reports the app code rather than the app name, and includes ex.Message
                // in both the log and the dialog.
                GUtility.WriteSerLog(string.Format(GUtility.DisText(@"【{0}】更新应用发生异常："), curAppInfo.AppCode) + ex.Message);
                MainHelper.ShowMainErrorMessage(string.Format(GUtility.DisText(@"【{0}】更新应用发生异常："), curAppInfo.AppCode), ex.Message);
                return;
            }
            finally
            {
                curAppInfo.IsShowProgressBar = false;
                CancelProgressBar(curAppInfo.AppCode);
                m_IsUpdatingApp = false;
            }
        }

        /// <summary>
        /// Refuses a new update while m_AppUpdateList already holds three or more items. For
        /// example, with three queued, a fourth click only shows the wait message. Group members
        /// queued by DoGroupApp are added without this check.
        /// </summary>
        private void UpdateApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }

            if (m_AppUpdateList.Count >= 3)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(@"更新较为耗时，一次仅允许更新三个应用，请稍后再试！"));
                return;
            }
            // The clicked app is queued first, then the other apps in its group.
            UpdateAppCommon(curAppInfo);
            DoGroupApp(curAppInfo.AppCode);
        }

        /// <summary>
        /// Queues the item, turns on its progress bar, records its code in m_isProgressApp and
        /// starts the update timer. The list itself has no duplicate check.
        /// </summary>
        private void UpdateAppCommon(AppInfo curAppInfo)
        {
            m_AppUpdateList.Add(curAppInfo);
            curAppInfo.IsShowProgressBar = true;
            // The guard is needed because Dictionary.Add throws on a key that is already present.
            if (!m_isProgressApp.ContainsKey(curAppInfo.AppCode))
            {
                m_isProgressApp.Add(curAppInfo.AppCode, "");
            }
            m_AppUpdateTimer.Start();
        }

        /// <summary>
        /// 创建用户参数
        /// </summary>
        /// <returns></returns>
        private InitiaGLParam CreateIniParam(InitiaGLParam tempParam)
        {
            // Makes a new InitiaGLParam holding the 22 listed properties of the source.
            // CallBackObj and DicInfo are copied as references, so the copy shares the same
            // callback object and dictionary.
            InitiaGLParam retParam = new InitiaGLParam()
            {
                AppCode = tempParam.AppCode,
                AppName = tempParam.AppName,
                AppPath = tempParam.AppPath,
                AppServerIP = tempParam.AppServerIP,
                CallBackObj = tempParam.CallBackObj,
                IsDebug = tempParam.IsDebug,
                KCloudKey = tempParam.KCloudKey,
                NetID = tempParam.NetID,
                OrgID = tempParam.OrgID,
                PID = tempParam.PID,
                PlatAuth = tempParam.PlatAuth,
                PlatVersion = tempParam.PlatVersion,
                ProductID = tempParam.ProductID,
                SerAuth = tempParam.SerAuth,
                SerEID = tempParam.SerEID,
                SerEName = tempParam.SerEName,
                SerPort = tempParam.SerPort,
                SerProSNO = tempParam.SerProSNO,
                SerSoftCode = tempParam.SerSoftCode,
                SerVersion = tempParam.SerVersion,
                SysPath = tempParam.SysPath,
                DicInfo = tempParam.DicInfo
            };
            return retParam;
        }

        /// <summary>
        /// 执行增加应用线程
        /// </summary>
        /// <param name="tempAppInfo"></param>
        private void DoAddApp(object tempAppInfo)
        {
            // Mirrors DoUpdateApp but calls AddSingleApp. m_IsAddingApp is true for the run and
            // cleared in finally.
            var curAppInfo = tempAppInfo as AppInfo;
            m_IsAddingApp = true;
            try
            {
                string errText = string.Empty;
                if (!APILicenseManager.IsAloneApp(curAppInfo.AppCode))
                {
                    if (!AppGUtility.MobileAppCanDo(out errText))
                    {
                        GUtility.SendOpMessage<string>(errText, @"UPDATESSH_STATUSBARTEXT");
                        curAppInfo.IsShowProgressBar = false;
                        CancelProgressBar(curAppInfo.AppCode);
                        MainHelper.ShowMainErrorMessage(errText);
                        return;
                    }
                }

                GUtility.IniParam.AppCode = curAppInfo.AppCode;
                // As in DoUpdateApp, AppCode is set on the shared IniParam and a copy is passed,
                // so this call keeps its own AppCode.
                DealResult curRet = APIManagerEnter.AddSingleApp(CreateIniParam(GUtility.IniParam), out errText);

                // Three results count as success: the app was added, no add was needed, or the add
                // was ignored.
                if (curRet == DealResult.增加应用成功 || curRet == DealResult.应用不需要增加 || curRet == DealResult.应用忽略增加)
                {
                    curAppInfo.IsShowProgressBar = false;
                    CancelProgressBar(curAppInfo.AppCode);
                    // An app that was added but lacks a license is stopped at once, and the
                    // message asks the user to buy more licenses.
                    if (!AppGUtility.IsAppLicOk(curAppInfo.AppCode, out errText))
                    {
                        MainHelper.ShowMainErrorMessage(string.Format(GUtility.DisText(@"当前账套授权不足，【{0}】无法正常使用，请联系供应商购买!"), curAppInfo.AppName));
                        APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.KISProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errText);
                    }
                    else
                    {
                        // A success message appears for a completed add and for an ignored add. It
                        // does not appear for no add needed.
                        if (curRet == DealResult.增加应用成功)
                        {
                            MainHelper.ShowMainSuccessMessage(string.Format(GUtility.DisText(@"已成功增加小程序【{0}】，已自动启动!"), curAppInfo.AppName));
                        }
                        else if (curRet == DealResult.应用忽略增加)
                        {
                            MainHelper.ShowMainSuccessMessage(string.Format(GUtility.DisText(@"小程序【{0}】已增加，已自动启动!"), curAppInfo.AppName));
                        }
                    }
                }
                else
                {
                    curAppInfo.IsShowProgressBar = false;
                    CancelProgressBar(curAppInfo.AppCode);
                    MainHelper.ShowMainErrorMessage(errText);
                    GUtility.WriteOparetionLog(string.Format(GUtility.DisText(@"【{0}】增加应用发生异常："), curAppInfo.AppName) + errText);
                }
                // Unlike DoUpdateApp, the refresh is sent after both the success and the failure
                // branches.
                GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
                return;
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(string.Format(GUtility.DisText(@"【{0}】增加应用发生异常："), curAppInfo.AppCode) + ex.Message);
                // The catch dialog shows only the app code prefix, without ex.Message, which goes
                // only to the log.
                MainHelper.ShowMainErrorMessage(string.Format(GUtility.DisText(@"【{0}】增加应用发生异常："), curAppInfo.AppCode));
                return;
            }
            finally
            {
                curAppInfo.IsShowProgressBar = false;
                CancelProgressBar(curAppInfo.AppCode);
                m_IsAddingApp = false;
            }
        }

        /// <summary>
        /// 取消进度条控制
        /// </summary>
        /// <param name="appCode"></param>
        private void CancelProgressBar(string appCode)
        {
            // Removes the app's key from m_isProgressApp and does nothing when the key is absent.
            // The same dictionary is passed to InitiaAppInfoList when the list is first built.
            if (m_isProgressApp.ContainsKey(appCode))
            {
                m_isProgressApp.Remove(appCode);
            }
        }

        private void AddApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }

            // Same three-item limit as UpdateApp, counted on m_AppAddList. Group members added by
            // DoGroupApp bypass it.
            if (m_AppAddList.Count >= 3)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(@"增加较为耗时，一次仅允许增加三个应用，请稍后再试！"));
                return;
            }

            AddAppCommon(curAppInfo);

            DoGroupApp(curAppInfo.AppCode);
        }

        private void AddAppCommon(AppInfo curAppInfo)
        {
            // Queues the item on the add list, shows its progress bar, registers its progress key
            // and starts the add timer.
            m_AppAddList.Add(curAppInfo);
            curAppInfo.IsShowProgressBar = true;

            if (!m_isProgressApp.ContainsKey(curAppInfo.AppCode))
            {
                m_isProgressApp.Add(curAppInfo.AppCode, "");
            }
            m_AppAddTimer.Start();
        }

        /// <summary>
        /// 升级或增加应用分组管理
        /// </summary>
        /// <param name="appCode"></param>
        private void DoGroupApp(string appCode)
        {
            // Expands an update or add into the other apps of the same group.
            // PubDBDAL.GetAppCodesByGroup returns codes keyed in upper case. A lookup exception is
            // logged and treated like an empty group, so nothing more is queued.
            Dictionary<string, string> curAppGroups = null;
            try
            {
                curAppGroups = PubDBDAL.GetAppCodesByGroup(appCode);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(@"升级应用分组出错：") + ex);
            }
            if (curAppGroups == null || curAppGroups.Count == 0)
            {
                return;
            }

            //先升级列表里的应用
            foreach (var curAppInfo in m_AppInfoList)
            {
                // Matching is by uppercased AppCode and needs a non-null value. A key with a null
                // value is not removed here, so it reaches the final loop as a new app.
                if (curAppGroups.ContainsKey(curAppInfo.AppCode.ToUpper()) && curAppGroups[curAppInfo.AppCode.ToUpper()] != null)
                {
                    // Display-only entries are queued for adding. Other listed apps are queued for
                    // update only when ServiceProStatus is 1 or 3, and any other status is
                    // skipped.
                    if (curAppInfo.IsOnlyShow)
                    {
                        AddAppCommon(curAppInfo);
                    }
                    else
                    {
                        var tempStatus = curAppInfo.ServiceProStatus;
                        if (tempStatus == "1" || tempStatus == "3")//需要升级和需要增加
                        {
                            UpdateAppCommon(curAppInfo);
                        }
                    }
                    // Handled codes are removed, so the remaining keys are exactly the group apps
                    // absent from the list.
                    curAppGroups.Remove(curAppInfo.AppCode.ToUpper());
                }
            }
            if (curAppGroups.Count > 0)
            {
                AppInfo curAppInfo = null;
                foreach (var curAppGroup in curAppGroups)
                {
                    // Each remaining code becomes a fresh AppInfo queued for adding. For example,
                    // with group keys B and C and only B in the list, C gets a new AppInfo whose
                    // AppCode is C. That AppInfo is not inserted into m_AppInfoList.
                    curAppInfo = new AppInfo { AppCode = curAppGroup.Key, IsOnlyShow = false };
                    AddAppCommon(curAppInfo);
                }
                curAppGroups.Clear();
            }
        }

        /// <summary>
        /// 启动停止应用
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void StopOrStartApp(AppInfo curAppInfo)
        {
            // The current IsServiceStarted value decides the direction: a running app is stopped,
            // otherwise it is started.
            if (curAppInfo.IsServiceStarted)
            {
                StopApp(curAppInfo);
            }
            else
            {
                StartApp(curAppInfo);
            }
        }

        /// <summary>
        /// 操作应用服务：启动、更新
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void OparetorApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }
            // ServiceProStatus 1 or 3 leads to an update and 2 leads to a start. Any other status
            // does nothing.
            if (curAppInfo.ServiceProStatus == "1" || curAppInfo.ServiceProStatus == "3")
            {
                UpdateApp(curAppInfo);
            }

            if (curAppInfo.ServiceProStatus == "2")
            {
                StartApp(curAppInfo);
            }
        }

        /// <summary>
        /// 卸载应用
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void UnInstallApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }

            // Only a No answer cancels, so any other dialog result continues with the uninstall.
            if (MainHelper.ShowMainQuestionMessage(GUtility.DisText(@"卸载小程序会丢失数据，确定是否需要卸载该小程序？"), false) == MessageBoxResult.No)
            {
                return;
            }
            string errText = string.Empty;
            // Removal uses the same identifying arguments as StopSingleApp. Success refreshes the
            // main list.
            if (APIManagerEnter.RemoveSingleApp(GUtility.OrgID, GUtility.KISProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errText))
            {
                GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
            }
            else
            {
                // A failure with an empty errText is neither logged nor shown.
                if (!string.IsNullOrEmpty(errText))
                {
                    GUtility.WriteSerLog(string.Format(GUtility.DisText(@"卸载应用【{0}】发生异常："), curAppInfo.AppName) + errText);
                    MainHelper.ShowMainErrorMessage(errText);
                }
            }
        }

        /// <summary>
        /// 显示应用详细信息
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void ToShowAppInforDetailWindow(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }

            // Sends the item as an object with the SHOW_APPDETAIL token, and the receiver opens
            // the detail view.
            GUtility.SendOpMessage<object>(curAppInfo, @"SHOW_APPDETAIL");
        }

        /// <summary>
        /// 删除推送显示
        /// </summary>
        /// <param name="curAppInfo"></param>
        private void DeletePushShowApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
            {
                return;
            }

            // An item without an AppCode returns before the confirmation dialog is shown.
            if (string.IsNullOrEmpty(curAppInfo.AppCode))
            {
                return;
            }

            if (MainHelper.ShowMainQuestionMessage(GUtility.DisText(@"确定是否不在桌面显示该小程序？"), false) == MessageBoxResult.No)
            {
                return;
            }

            string errText = string.Empty;
            // The app is identified by its code alone. A true result refreshes the main list.
            var ret = APIManagerEnter.UpdateSpecialPushShowApp(curAppInfo.AppCode);
            if (ret)
            {
                GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
            }
            else
            {
                if (!string.IsNullOrEmpty(errText))
                {
                    GUtility.WriteSerLog(GUtility.DisText(@"删除推送显示小程序发生异常：") + errText);
                    MainHelper.ShowMainErrorMessage(errText);
                }
            }
        }

        private void StartInnerService()
        {
            // Only eNoAuth is blocked here, with a purchase message. Every other auth type goes on
            // to start the inner service.
            if (EncryptGUtility.SerAuth == ServAuthType.eNoAuth)//未购买
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(@"您尚未购买该产品，请联系供应商购买！"));
                return;
            }
            StartInnerServiceCommon();
        }

        /// <summary>
        /// Returns the org creator UID, or an empty string when offline or when the lookup returns
        /// nothing. It first gets an org token and then asks for the creator with that token, and
        /// only the second call's errText is logged.
        /// </summary>
        private string GetOrgCreator()
        {
            if (!GUtility.IsConnectInternet()) return "";
            string errText = "";
            string tempText = "";
            var curToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out errText, out tempText);
            var curOrgCreatorUID = DRAVEZACloudPassOPT.GetOrgCreatorUID(curToken, out errText);
            if (string.IsNullOrEmpty(curOrgCreatorUID))
            {
                GUtility.WriteSerLog(@"获取企业创始人失败：" + errText);
                return "";
            }
            return curOrgCreatorUID;
        }

        /// <summary>
        /// Reads LeaseContract from the local dictionary table and fills the shared
        /// GUtility.IniParam with org, port, product and callback data. It then restarts the
        /// service switch by calling Stop, Start and StartInner in that order. Exceptions are only
        /// logged.
        /// </summary>
        private void StartInnerServiceCommon()
        {
            try
            {
                var curLeaseContractValue = PubDBDAL.GetDictionaryFromDB(@"LeaseContract");
                GUtility.IniParam.KCloudKey = GUtility.OrgSecret;
                GUtility.IniParam.OrgID = GUtility.OrgID;
                GUtility.IniParam.SerEID = GUtility.EID;
                GUtility.IniParam.SerEName = GUtility.OrgName;
                GUtility.IniParam.SerPort = GUtility.ServerPort;
                GUtility.IniParam.SerSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
                // A new CallBackServer is created on each call and replaces the previous callback
                // object.
                GUtility.IniParam.CallBackObj = new CallBackServer();
                // DicInfo is replaced as a whole. Building it calls GetOrgCreator, which may make
                // network requests, and stores an empty OrgCreator when offline.
                GUtility.IniParam.DicInfo = new Dictionary<string, string>()
                {
                    { "IsOffLineShield", EncryptGUtility.IsOffLineShield.ToString() },
                    { "ShieldType", EncryptGUtility.ShieldType },
                    { "ShieldID", EncryptGUtility.ShieldID },
                    { "UID", GUtility.LoginUID },
                    { "UIDPWD", GUtility.LoginPWD },
                    { "OrgID", GUtility.OrgID },
                    { "EID", GUtility.EID },
                    { "PID", GUtility.PID },
                    { "OrgName", GUtility.OrgName },
                    { "AdminSex", GUtility.LoginSex },
                    { "AdminName", GUtility.LoginRealName },
                    { "LoginName", GUtility.LoginName },
                    { "LoginToken", GUtility.LoginToken },//租户token
                    { "LoginUIDToken", GUtility.LoginUIDToken },//租户+admin token
                    { "OrgSecret", GUtility.OrgSecret},
                    { "OrgCreator", GetOrgCreator() },//创始人ID
                    { "LeaseContract", curLeaseContractValue},//colud9租赁合同
                    { "HttpPrefix", Settings.Default.HttpPrefix },
                };
                string errText;
                GetSysSerInfoHanlder curGetSysSerInfoHanlder = GUtility.GetSysSerInfo;
                // errText from Stop and Start is overwritten and never checked. Only the
                // StartInner result decides whether an error is logged.
                AppGUtility.AllServiceSwitch.Stop(out errText);
                //初始化服务版权限
                AppGUtility.AllServiceSwitch.Start(GUtility.ServerPort, curGetSysSerInfoHanlder, out errText);
                var IsStartInnerServiceOk = AppGUtility.AllServiceSwitch.StartInner(GUtility.IniParam, out errText);
                if (!IsStartInnerServiceOk)
                {
                    GUtility.WriteSerLog(GUtility.DisText(@"启动公共小程序发生异常！") + errText);
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(@"启动公共小程序发生异常！") + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing for experience or unlicensed auth. Otherwise it downloads the alone, free
        /// and system app code lists and applies the platform check. It then restores or stops SSH,
        /// checks the APIList license, starts the user apps and records m_IsServiceStartOk. finally
        /// enables the app tab for licensed auth types even after an exception.
        /// </summary>
        private void StartAllService()
        {
            string errText;
            try
            {
                if (EncryptGUtility.SerAuth == ServAuthType.eExperience || EncryptGUtility.SerAuth == ServAuthType.eNoAuth)
                {
                    return;
                }
                APILicenseManager.DownLoadAloneAppCodes(GUtility.KISProductID);
                APILicenseManager.DownLoadFreeAppCodes(GUtility.KISProductID);
                APILicenseManager.DownLoadSysAppCodes(GUtility.KISProductID);
                // A failed platform check sets the status text to stopped, clears the persisted
                // StartSSH flag and calls BreakByPlatValid for the product.
                if (!AppGUtility.MobileAppCanDo(out errText))
                {
                    GUtility.OnSetKCnnServiceStatus(GUtility.DisText(@"停止使用"));
                    PubDBDAL.SetDictionaryToDB(@"StartSSH", "");
                    AppGUtility.AllServiceSwitch.BreakByPlatValid(GUtility.KISProductID);
                }
                else
                {
                    //判断是否要启动SSH
                    string isStartSSHStr = PubDBDAL.GetDictionaryFromDB(@"StartSSH");
                    // Any non-empty stored StartSSH value, as written by DoStartSSH, checks the
                    // SSH option and starts SSH. An empty value unchecks it and stops SSH.
                    if (!string.IsNullOrEmpty(isStartSSHStr))
                    {
                        NeedStartSSH = true;
                        AppGUtility.AutoStartSSH();
                    }
                    else
                    {
                        NeedStartSSH = false;
                        ViewModel.ViewModelHelper.StopSSH();
                        GUtility.OnSetKCnnServiceStatus(GUtility.DisText(@"停止使用"));
                    }
                }
                var serverDate = GUtility.GetServerDate();
                bool IsCanUserIn = false;
                Dictionary<string, int> AppCodesCountInApiList = null;
                //将APIList转换成用户AppCode集合，并且授权数量最小，对应关系为APIList中的小程序为APIListAppCodeList
                AppGUtility.AllServiceSwitch.CheckAPIListLicense(GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo, EncryptGUtility.BizProductInfo.SerialNo, EncryptGUtility.BizProductInfo.SoftCode, serverDate, out AppCodesCountInApiList, out IsCanUserIn);
                // The result is kept in m_IsServiceStartOk, which LoadAppInfoList later passes
                // when it builds the list.
                m_IsServiceStartOk = AppGUtility.AllServiceSwitch.StartUser(GUtility.IniParam, out errText);
                GUtility.SendOpMessage(@"REFRESHMAIN_LOCALAPPINFOLIST");
                if (!m_IsServiceStartOk)
                {
                    GUtility.WriteSerLog(GUtility.DisText(@"启动用户小程序发生异常：") + errText);
                }
                return;
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(@"启动用户小程序发生异常：") + ex.Message);
                return;
            }
            finally
            {
                // The same auth test as the early return, so the app tab is enabled only for auth
                // types that went through the startup.
                if (EncryptGUtility.SerAuth != ServAuthType.eExperience && EncryptGUtility.SerAuth != ServAuthType.eNoAuth)
                {
                    IsAppTabItemEnable = true;
                    AppTabItemOpacity = 1;
                }
            }
        }

        /// <summary>
        /// Builds AppInfoList once. After m_IsLoadedAppInfo is set, later calls do nothing. The
        /// build uses the value m_IsServiceStartOk holds at that moment and the current progress
        /// keys.
        /// </summary>
        private void LoadAppInfoList()
        {
            if (!m_IsLoadedAppInfo)
            {
                AppInfoList = m_mainHelper.InitiaAppInfoList(m_IsServiceStartOk, m_isProgressApp);
                m_IsLoadedAppInfo = true;
            }
        }

        /// <summary>
        /// 是否我的云
        /// </summary>
        public Visibility IsMyCloudVisi
        {
            // Backed by m_IsMyCloudVisi. Setting an equal Visibility raises no change.
            get { return m_IsMyCloudVisi; }
            set
            {
                if (m_IsMyCloudVisi == value)
                {
                    return;
                }

                var oldValue = m_IsMyCloudVisi;
                m_IsMyCloudVisi = value;
                RaisePropertyChanged(@"IsMyCloudVisi", oldValue, value, true);
            }
        }

        /// <summary>
        /// 是否显示注册账套类目
        /// </summary>
        public Visibility IsRegAcctVisi
        {
            // Backed by m_IsRegAcctVisi, with the same equality guard.
            get { return m_IsRegAcctVisi; }
            set
            {
                if (m_IsRegAcctVisi == value)
                {
                    return;
                }

                var oldValue = m_IsRegAcctVisi;
                m_IsRegAcctVisi = value;
                RaisePropertyChanged(@"IsRegAcctVisi", oldValue, value, true);
            }
        }

        /// <summary>
        /// 是否显示激活类目
        /// </summary>
        public Visibility IsActiveItemVis
        {
            // Backed by m_IsActiveItemVis, with the same equality guard.
            get { return m_IsActiveItemVis; }
            set
            {
                if (m_IsActiveItemVis == value)
                {
                    return;
                }

                var oldValue = m_IsActiveItemVis;
                m_IsActiveItemVis = value;
                RaisePropertyChanged(@"IsActiveItemVis", oldValue, value, true);
            }
        }

        /// <summary>
        /// The equality guard compares doubles exactly, so any different value, however small,
        /// raises a change.
        /// </summary>
        public double MainWindowOpacity
        {
            get { return m_MainWindowOpacity; }
            set
            {
                if (m_MainWindowOpacity == value)
                {
                    return;
                }

                var oldValue = m_MainWindowOpacity;
                m_MainWindowOpacity = value;
                RaisePropertyChanged(@"MainWindowOpacity", oldValue, value, true);
            }
        }

        /// <summary>
        /// Opacity for the SSH option item, with the same exact double comparison.
        /// </summary>
        public double ChKSSHItemOpacity
        {
            get { return m_ChKSSHItemOpacity; }
            set
            {
                if (m_ChKSSHItemOpacity == value)
                {
                    return;
                }

                var oldValue = m_ChKSSHItemOpacity;
                m_ChKSSHItemOpacity = value;
                RaisePropertyChanged(@"ChKSSHItemOpacity", oldValue, value, true);
            }
        }

        /// <summary>
        /// Enabled state for the SSH option item. A change is raised only when the value flips.
        /// </summary>
        public bool IsChKSSHItemEnable
        {
            get { return m_IsChKSSHItemEnable; }
            set
            {
                if (m_IsChKSSHItemEnable == value)
                {
                    return;
                }

                var oldValue = m_IsChKSSHItemEnable;
                m_IsChKSSHItemEnable = value;
                RaisePropertyChanged(@"IsChKSSHItemEnable", oldValue, value, true);
            }
        }
    }
}
