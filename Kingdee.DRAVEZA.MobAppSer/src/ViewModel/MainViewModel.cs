/*
 * Drives the main management window through WPF data binding: bindable properties that raise
 * change notifications, relay commands that send button clicks to private handlers, and MVVM Light
 * messenger notifications that go out to views and come back from them. When the window loads,
 * Loaded fills the initial data and then runs platform validation on a thread-pool thread. That
 * validation chains asynchronously into starting the inner service, downloading the app list and
 * then StartAllService. Four tabs share this state: account sets, users, encryption logons and
 * local app services. App add and update requests are queued and drained one at a time by
 * DispatcherTimers that hand each item to a worker thread. Most cross-cutting state lives in the
 * static GUtility class, whose SerAuth value picks which Set* method enables, dims or hides menus
 * and tabs. Closing stops every timer and unregisters from the messenger.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.Common;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.LocalData;
using Kingdee.DRAVEZA.MobWeb.Entity;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobAppSer.AutoUpdate;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Enter;
using System.Threading;
using H.NotifyIcon;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// View model for the main window. The constructor registers three messenger handlers and
    /// creates four timers. Closing must run to unregister those handlers and stop the timers,
    /// otherwise they keep this instance reachable and ticking.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region 应用列表相关属性

        /// <summary>
        /// FIFO queue of apps waiting to be added. AddApp appends to it and refuses a new request
        /// once three are pending. AddDispatcherTimer_Tick removes the head and runs DoAddApp for
        /// it on a new thread.
        /// </summary>
        private List<AppInfo> m_AppAddList;

        /// <summary>
        /// FIFO queue of apps waiting for an update. UpdateApp appends to it with the same limit of
        /// three pending entries, and UpdateDispatcherTimer_Tick drains it one app at a time
        /// through DoUpdateApp.
        /// </summary>
        private List<AppInfo> m_AppUpdateList;

        /// <summary>
        /// The single app detail window currently open. ToShowAppInforDetailWindow closes it before
        /// opening another, so at most one detail window exists at a time.
        /// </summary>
        private Kingdee.DRAVEZA.MobAppSer.Views.AppDetailWindow m_FrmDetail;

        /// <summary>
        /// Visibility of the trial panel on the encryption tab. It starts visible while the regular
        /// panel starts collapsed, and RefreshEncryptInfoList always switches the two as a pair.
        /// </summary>
        private Visibility m_ShowTrial = Visibility.Visible;
        /// <summary>
        /// Property names passed to RaisePropertyChanged for the three encryption lists. Keeping
        /// them as constants means the setters and any listener of the broadcast
        /// PropertyChangedMessage use the same strings.
        /// </summary>
        public const string EncryptTrialInfoListPropertyName = "EncryptTrialInfoList";
        public const string EncryptRegularInfoListPropertyName = "EncryptRegularInfoList";
        public const string EncryptLoginInfoListPropertyName = "EncryptLoginInfoList";
        public Visibility ShowTrial
        {
            get { return m_ShowTrial; }
            // An equal value returns early, so a no-op assignment raises neither the
            // PropertyChanged event nor a broadcast message. Every setter in this class follows
            // the same pattern.
            set
            {
                if (m_ShowTrial == value)
                {
                    return;
                }


                var oldValue = m_ShowTrial;
                m_ShowTrial = value;
                // Passing true as the last argument makes MVVM Light also broadcast a
                // PropertyChangedMessage carrying the old and new values through the default
                // messenger, in addition to the normal PropertyChanged event.
                RaisePropertyChanged("ShowTrial", oldValue, value, true);
            }
        }

        private Visibility m_ShowRegular = Visibility.Collapsed;

        /// <summary>
        /// The notification string must match this property name exactly, including its spelling,
        /// or bindings to it will not update.
        /// </summary>
        public Visibility ShowmRegular
        {
            get { return m_ShowRegular; }
            set
            {
                if (m_ShowRegular == value)
                {
                    return;
                }


                var oldValue = m_ShowRegular;
                m_ShowRegular = value;
                RaisePropertyChanged("ShowmRegular", oldValue, value, true);
            }
        }

        /// <summary>
        /// Trial status rows. GetEncryptTrialInfoList replaces the whole collection rather than
        /// changing its items, so the view updates through the setter's notification.
        /// </summary>
        private ObservableCollection<EncryptTrialInfo> m_EncryptTrialInfoList = new ObservableCollection<EncryptTrialInfo>();

        public ObservableCollection<EncryptTrialInfo> EncryptTrialInfoList
        {
            get { return m_EncryptTrialInfoList; }
            set
            {
                if (m_EncryptTrialInfoList == value)
                {
                    return;
                }


                var oldValue = m_EncryptTrialInfoList;
                m_EncryptTrialInfoList = value;
                RaisePropertyChanged(EncryptTrialInfoListPropertyName, oldValue, value, true);
            }
        }

        /// <summary>
        /// Module and site rows deserialized from the platform's JSON. They are loaded only when
        /// the product has a serial number.
        /// </summary>
        private ObservableCollection<EncryptRegularInfo> m_EncryptRegularInfoList = new ObservableCollection<EncryptRegularInfo>();

        public ObservableCollection<EncryptRegularInfo> EncryptRegularInfoList
        {
            get { return m_EncryptRegularInfoList; }
            set
            {
                if (m_EncryptRegularInfoList == value)
                {
                    return;
                }


                var oldValue = m_EncryptRegularInfoList;
                m_EncryptRegularInfoList = value;
                RaisePropertyChanged(EncryptRegularInfoListPropertyName, oldValue, value, true);
            }
        }

        /// <summary>
        /// Users currently logged on to the encryption service. The list is reloaded from
        /// GetLogonUserList on each refresh.
        /// </summary>
        private ObservableCollection<EncryptLogonInfo> m_EncryptLoginInfoList = new ObservableCollection<EncryptLogonInfo>();
        /// <summary>
        /// Row last selected in the logon ListView. EncryptForceCancel reads it and refuses to act
        /// while it is null. A refresh that replaces the list does not reset this field.
        /// </summary>
        private EncryptLogonInfo m_SelLogonInfo = null;


        public ObservableCollection<EncryptLogonInfo> EncryptLoginInfoList
        {
            get { return m_EncryptLoginInfoList; }
            set
            {
                if (m_EncryptLoginInfoList == value)
                {
                    return;
                }


                var oldValue = m_EncryptLoginInfoList;
                m_EncryptLoginInfoList = value;
                RaisePropertyChanged(EncryptLoginInfoListPropertyName, oldValue, value, true);
            }
        }
        #endregion



        #region 命令属性

        /// <summary>
        /// F5 variant of the refresh. Its handler only acts while the encryption tab is current,
        /// whereas EncryptRefreshCommand refreshes on every call.
        /// </summary>
        public RelayCommand F5RefreshEncryptCommand
        {
            get;
            private set;
        }

        public RelayCommand EncryptRefreshCommand
        {
            get;
            private set;
        }

        public RelayCommand EncryptForceCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand ImportTempLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand ToImportLicenseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the raw SelectionChangedEventArgs so the handler can read the source ListView's
        /// SelectedItem itself.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> LogonListSelectionChangedCommand
        {
            get;
            private set;
        }

        public RelayCommand ToBindShieldCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates the encryption-tab commands. It is called from BindCommand in the constructor,
        /// so the command properties are set before any view binds to them. The three license and
        /// shield commands use real CanExecute checks; the others always allow execution.
        /// </summary>
        private void BindEncryptManCommand()
        {
            this.F5RefreshEncryptCommand = new RelayCommand(() => F5RefreshEncryptInfoList(), () =>
            {
                return true;
            });

            this.EncryptRefreshCommand = new RelayCommand(() => RefreshEncryptInfoList(), () =>
            {
                return true;
            });

            this.EncryptForceCancelCommand = new RelayCommand(() => EncryptForceCancel(), () =>
            {
                return true;
            });

            this.LogonListSelectionChangedCommand = new RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>((arg) => LogonListSelectionChanged(arg),
                                (arg) =>
                                {
                                    return true;
                                });

            // Importing a temporary license is only possible on the encryption tab and under trial
            // authorization (see CanImportTemp).
            ImportTempLicenseCommand = new RelayCommand(() => ImportTempLicenseFile(),
                                                        () => CanImportTemp());

            ToImportLicenseCommand = new RelayCommand(() => ImportLicenseFile(),
                                                        () => CanImport());

            // Whenever CanBindShield returns false it also shows a message box with the reason, so
            // an evaluation of this command's CanExecute can open a dialog.
            ToBindShieldCommand = new RelayCommand(() => BindShield(),
                                                        () => CanBindShield());
        }

        /// <summary>
        /// 是否可导入许可
        /// </summary>
        /// <returns></returns>
        private bool CanImport()
        {
            // Import is allowed only while the offline shield mode flag is set; the tab and
            // authorization type are not considered.
            return GUtility.IsOffLineShield;
        }

        /// <summary>
        /// 检测当前插入的安全锁
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentShield()
        {
            // Asks the platform for the key that is currently plugged in. Only a non-empty ID is
            // copied into GUtility; on failure the previous global ShieldID and ShieldType stay as
            // they were.
            string shieldId = string.Empty;
            string shieldType = string.Empty;
            GUtility.PlatBizExtend.CheckKeyShield(out shieldId, out shieldType);
            // An empty ID means no usable key was recognised; the returned type is then ignored.
            if (string.IsNullOrEmpty(shieldId))
            {
                GUtility.ShowErrorMessage("未识别到有效的安全锁！");
                return false;
            }

            GUtility.ShieldID = shieldId;
            GUtility.ShieldType = shieldType;
            return true;
        }

        /// <summary>
        /// 导入License许可
        /// </summary>
        private object ImportLicenseFile()
        {
            // The key is checked synchronously on the calling thread before the import moves to a
            // worker. This sets the global ShieldID before ImportLicense and DoAfterImportLicense
            // read it.
            if (CheckCurrentShield() == false)
            {
                return null;
            }

            // The return value is ignored here. The outcome is handled later by ImportBackMethod
            // on the pool thread.
            CallImportLicense();
            return null;
        }

        /// <summary>
        /// 调用导入许可(加入线程)
        /// </summary>
        /// <returns></returns>
        private bool CallImportLicense()
        {
            // Delegate BeginInvoke runs ImportLicense on a thread-pool thread. The delegate itself
            // is passed as the state object so the callback can retrieve it and call EndInvoke.
            AsyncImportLicense asyncCall = new AsyncImportLicense(ImportLicense);
            asyncCall.BeginInvoke(new AsyncCallback(ImportBackMethod), asyncCall);
            return true;
        }

        /// <summary>
        /// 导入回调函数
        /// </summary>
        /// <param name="ar"></param>
        private void ImportBackMethod(IAsyncResult ar)
        {
            try
            {
                AsyncImportLicense asyncCall = (AsyncImportLicense)ar.AsyncState;
                // EndInvoke returns ImportLicense's result or rethrows an exception raised inside
                // it. A true result or any exception leads to a refresh of the encryption lists; a
                // false result leaves them untouched.
                if (asyncCall.EndInvoke(ar))
                {
                    RefreshEncryptInfoList();
                }
            }
            catch
            {
                RefreshEncryptInfoList();
            }
        }

        /// <summary>
        /// Signatures used with BeginInvoke and EndInvoke to run the matching private methods off
        /// the UI thread. Each callback casts AsyncState back to one of these types.
        /// </summary>
        public delegate bool AsyncImportLicense();

        public delegate bool AsyncStartInnerService();

        public delegate bool AsyncDownLoadAllAppList();

        public delegate void AsyncValidatePlatform();

        /// <summary>
        /// 导入许可文件
        /// </summary>
        /// <returns></returns>
        private bool ImportLicense()
        {
            // Default text for the error box, kept if the platform import fails without writing
            // its own message into the ref parameter.
            string strErrMsg = "未知错误";
            try
            {

                Microsoft.Win32.OpenFileDialog OpenFileDlg = null;
                // This method can run on a worker thread, so the dialog is created and shown
                // through the UI dispatcher. Invoke blocks until the dialog closes and returns its
                // result; called from the UI thread it runs inline.
                bool? dlgResult = Application.Current.Dispatcher.Invoke(new Func<bool?>(() =>
                {
                    OpenFileDlg = new Microsoft.Win32.OpenFileDialog();
                    OpenFileDlg.Title = "请选择需要引入的文件";
                    OpenFileDlg.DefaultExt = ".dat";
                    OpenFileDlg.Filter = "dat file|*.dat";
                    return OpenFileDlg.ShowDialog(Application.Current.MainWindow);
                }));
                // A false or null result means the user cancelled. The method then skips to the
                // end and returns false without any message, so ImportBackMethod does not refresh.
                if (dlgResult == true && !string.IsNullOrEmpty(OpenFileDlg.FileName))
                {
                    //提示正在导入许可
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_MAINLOADING);

                    // On success the rest of the flow, including hiding the loading overlay and
                    // the final message, is left to DoAfterImportLicense.
                    if (GUtility.PlatBizExtend.ImportLicense(OpenFileDlg.FileName, ref strErrMsg) == true)
                    {
                        DoAfterImportLicense();
                        return true;
                    }
                    else
                    {
                        // On failure the title is refreshed, the local license file is deleted and
                        // the loading overlay is hidden before the error box is shown.
                        ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);

                        GUtility.DeleteLocalLicense();
                        ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                        GUtility.ShowErrorMessage("引入失败!", strErrMsg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is only logged, and the method then returns false.
                FileOperatorDAL.WriteManageLog("ImportLicense-引入License异常：" + ex.Message);
            }

            return false;
        }


        /// <summary>
        /// Writes the local clock and the four license dates as one log entry, one value per line,
        /// each formatted as yyyy-MM-dd HH:mm:ss and followed by a label.
        /// </summary>
        private void WriteImportDateLog(DateTime createDate, DateTime expireDate, DateTime lastCreateDate, DateTime lastExpireDate)
        {
            FileOperatorDAL.WriteManageLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "(本机时间)" + "\r\n"
                                            + createDate.ToString("yyyy-MM-dd HH:mm:ss") + "(当前license创建时间)" + "\r\n"
                                            + lastCreateDate.ToString("yyyy-MM-dd HH:mm:ss") + "(锁内license创建时间)" + "\r\n"
                                            + expireDate.ToString("yyyy-MM-dd HH:mm:ss") + "(当前License过期时间)" + "\r\n"
                                            + lastExpireDate.ToString("yyyy-MM-dd HH:mm:ss") + "(锁内License过期时间)" + "\r\n"
                            );

        }

        /// <summary>
        /// 导入许可文件完成后，进行对应处理流程
        /// </summary>
        private void DoAfterImportLicense()
        {
            // The soft code is set to the key ID before the license is reloaded. This makes
            // BizProductInfo reflect the newly imported file when its dates are read below.
            GUtility.PlatBizExtend.SoftCode = GUtility.ShieldID;
            GUtility.RefreshSerLicense();

            DateTime expireDate = GUtility.BizProductInfo.ExpireDate; //License过期时间
            DateTime createDate = GUtility.BizProductInfo.CreateDate; //License创建时间
            // Dates previously stored on the key. They are used to reject a file that is older
            // than, or expires earlier than, the one last written to the key.
            DateTime lastCreateDate = GUtility.GetDateTimeDictionaryFromShield("LicCreateDate", true); //上次锁内创建时间
            DateTime lastExpireDate = GUtility.GetDateTimeDictionaryFromShield("TryExpireDate", true); //上次锁内过期时间

            WriteImportDateLog(createDate, expireDate, lastCreateDate, lastExpireDate);

            // License过期时间小于本机时间 or License创建时间大于本机时间 or License创建时间小于锁内创建时间 or License过期时间小于锁内License过期时间
            if (DateTime.Now > expireDate || DateTime.Now < createDate || createDate < lastCreateDate || expireDate < lastExpireDate)
            {
                // Example: the local time is 10:00 on the fifth and the file expired on the
                // fourth, so the first test is true. The imported license is deleted, the license
                // is reloaded without it, and the import is reported as failed.
                GUtility.DeleteLocalLicense();
                GUtility.RefreshSerLicense();
                ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);

                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                GUtility.ShowOKMessage("引入失败：许可文件不在有效日期内！");
                return;
            }
            else
            {
                //License创建时间与锁内创建时间相差60分钟以内
                if ((createDate - lastCreateDate).TotalMinutes <= 1 * 60)
                {
                    // Older files were rejected above, so the difference here is never negative.
                    // Example: a file created 30 minutes after the date stored on the key gives
                    // 30, which is at most 60, so the key is left alone and only a re-login is
                    // forced.
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                    GUtility.ShowOKMessage("引入成功，请重新登录！");
                    OpenReLogin();
                }
                //非试用、云服务License
                else if (GUtility.SerAuth == ServAuthType.eGenuine || GUtility.SerAuth == ServAuthType.eWhb)
                {
                    // A genuinely newer file under genuine or maintenance authorization binds the
                    // product to the current key. Its license text is also written into the key,
                    // which ReadShieldLicToLocal can later copy back to disk.
                    GUtility.BindShieldId = GUtility.ShieldID;
                    m_mainHelper.SaveOfflineInfor(true);

                    string licContent = FileOperatorDAL.ReadTxtFile(GUtility.BizProductInfo.LicenseFilePath); //获取当前License字符串
                    string errInfo = string.Empty;
                    // A failed write to the key is only logged. The import is still reported as
                    // successful and the re-login still happens.
                    if (!GUtility.PlatBizExtend.WriteShieldLicValue(GUtility.ShieldType, licContent, out errInfo))
                    {
                        FileOperatorDAL.WriteManageLog("License写入安全锁失败：" + errInfo);
                    }

                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                    GUtility.ShowOKMessage("引入成功，请重新登录！");
                    OpenReLogin();
                }
                else
                {
                    // Any other authorization type with a newer file is reported as invalid.
                    // Unlike the date-check branch, the local license file is not deleted here.
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);

                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                    GUtility.ShowOKMessage("引入失败：许可文件无效！");
                    return;
                }
            }
        }

        /// <summary>
        /// 检测是否可以绑定安全锁
        /// </summary>
        /// <returns></returns>
        private bool CanBindShield()
        {
            // The checks run in order and stop at the first failure: the product is already bound,
            // there is no internet, or the authorization is neither genuine nor maintenance. Each
            // failure shows its own message before returning false.
            if (string.IsNullOrEmpty(GUtility.BindShieldId) == false)
            {
                GUtility.ShowOKMessage("当前产品已经绑定过安全锁！");
                return false;
            }

            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接蓝石云服务器异常，请检查您的网络！");
                return false;
            }

            if (GUtility.SerAuth != ServAuthType.eGenuine && GUtility.SerAuth != ServAuthType.eWhb)
            {
                GUtility.ShowOKMessage("非正式注册产品，无法进行绑定！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 绑定安全锁
        /// </summary>
        private object BindShield()
        {
            // The question box is called with false as its second argument; only an explicit Yes
            // continues.
            if (GUtility.ShowQuestionMessage("绑定后，使用时必须插入安全锁，是否绑定？", false) != MessageBoxResult.Yes)
            {
                return null;
            }

            // The key is read again so the bind request carries the ID of the key that is plugged
            // in now.
            if (CheckCurrentShield() == false)
            {
                return null;
            }

            string errMsg = string.Empty;
            string errInfo = "绑定失败！";
            // errInfo starts with a generic failure text and may be replaced by the token call.
            // Both texts are shown together if no token is returned.
            string accessToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errMsg, out errInfo);
            if (string.IsNullOrEmpty(accessToken))
            {
                GUtility.ShowErrorMessage(errInfo, errMsg);
                FileOperatorDAL.WriteManageLog("绑定失败，获取企业Token失败：" + errMsg);
                return null;
            }

            // The token call returns -1 to signal that the current login user has changed. The
            // user is asked to log in again and nothing is bound.
            if (accessToken == "-1")
            {
                GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！");
                return false;
            }

            // Parameters for the cloud bind call. All values come from GUtility globals set at
            // login and from CheckCurrentShield above.
            Dictionary<String, String> bindShieldParam = new Dictionary<string, string>()
                                                { { "Uid", GUtility.LoginUID },
                                                  { "Token", accessToken },
                                                  { "Tid", GUtility.OrgID },
                                                  { "Pid", GUtility.PID },
                                                  { "BindShieldID",GUtility.ShieldID },
                                                  { "ProductSN",GUtility.BizProductInfo.SerialNo },
                                                  { "ProductID",GUtility.DRAVEZAProductID }
                                                };

            // On success all services are stopped, then the views are asked to open the re-login
            // window and to close the main window, in that order.
            if (DRAVEZACloudPassOPT.ProInstanceBindShield(bindShieldParam, out errInfo, out errMsg))
            {
                FileOperatorDAL.WriteManageLog("绑定安全锁成功！");
                GUtility.ShowOKMessage("绑定安全锁成功，请重新登录！");
                GUtility.StopAllServices();
                ViewModelHelper.SendOpMessage(ViewModelMesAL.OPEN_RELOGIN);
                ViewModelHelper.SendOpMessage(ViewModelMesAL.CLOSE_MAIN);
            }
            else
            {
                FileOperatorDAL.WriteManageLog("绑定安全锁失败：" + errMsg);
                GUtility.ShowErrorMessage(errInfo, errMsg);
            }
            return null;
        }

        /// <summary>
        /// 检测是否可以导入临时许可
        /// </summary>
        /// <returns></returns>
        private bool CanImportTemp()
        {
            // True only while the encryption tab is current and the authorization is trial.
            // m_curTabItemName is kept up to date by MainTab_SelectionChanged.
            return m_curTabItemName == "encryptMan" && (GUtility.SerAuth == ServAuthType.eTrial);
        }

        /// <summary>
        /// 导入临时许可
        /// </summary>
        private object ImportTempLicenseFile()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_IMPORTTEMPLIC);
            RefreshEncryptInfoList();
            return null;
        }

        /// <summary>
        /// 选取的许可日志记录
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private object LogonListSelectionChanged(SelectionChangedEventArgs e)
        {
            // Events from any source other than a ListView are ignored.
            if (!(e.Source is ListView))
                return null;

            // The as cast yields null when the selection is cleared, which EncryptForceCancel
            // treats as nothing selected.
            this.m_SelLogonInfo = ((ListView)e.Source).SelectedItem as EncryptLogonInfo;

            return null;
        }

        /// <summary>
        /// 加载加密服务信息
        /// </summary>
        private void LoadEncryptInfoList()
        {
            // Unlike the user tab, the encryption data is reloaded on every switch to this tab;
            // there is no load-once flag.
            RefreshEncryptInfoList();
        }

        /// <summary>
        /// 刷新加密服务信息(F5按钮)
        /// </summary>
        private object F5RefreshEncryptInfoList()
        {
            // Ignores the request unless the encryption tab is current, so pressing F5 on other
            // tabs does not query the platform.
            if (m_curTabItemName != "encryptMan")
            {
                return null;
            }
            return RefreshEncryptInfoList();
        }

        /// <summary>
        /// 刷新加密服务信息
        /// </summary>
        private object RefreshEncryptInfoList()
        {
            // An empty serial number selects the trial view and a non-empty one the regular view.
            // The inactive panel is set to Hidden rather than Collapsed, so it keeps its layout
            // space.
            if (string.IsNullOrEmpty(GUtility.BizProductInfo.SerialNo))
            {
                GetEncryptTrialInfoList();
                ShowmRegular = Visibility.Hidden;
                ShowTrial = Visibility.Visible;
            }
            else
            {
                GetEncryptRegularInfoList();
                ShowmRegular = Visibility.Visible;
                ShowTrial = Visibility.Hidden;
            }

            // The logged-on users are reloaded in both cases.
            GetEncryptLoginInfoList();

            return null;
        }

        /// <summary>
        /// 加密服务中用户强制退出
        /// </summary>
        private object EncryptForceCancel()
        {
            string errMsg = string.Empty;
            try
            {
                // A row must have been selected through LogonListSelectionChanged.
                if (this.m_SelLogonInfo == null)
                {
                    GUtility.ShowOKMessage("请选择需要注销的项！");
                    return null;
                }

                // errMsg holds the confirmation text for now. If the user declines, the method
                // returns before the error check at the end.
                errMsg = string.Format("是否确定要清除用户【{0}】所使用的模块【{1}】？", m_SelLogonInfo.AcctUserName, m_SelLogonInfo.ModuleName);
                if (GUtility.ShowQuestionMessage(errMsg, false) != MessageBoxResult.Yes)
                {
                    return null;
                }

                // The session is identified by the workstation, IP and module ID of the selected
                // row. On success the lists are refreshed and no message is shown.
                if (GUtility.PlatBizExtend.Logout(m_SelLogonInfo.WorkStation, m_SelLogonInfo.IP, m_SelLogonInfo.ModuleID, ref errMsg))
                {
                    RefreshEncryptInfoList();
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.Source;
            }

            // Reached when Logout returns false or an exception occurs; an empty errMsg shows no
            // error box.
            if (errMsg != "")
                GUtility.ShowErrorMessage("注销用户失败", errMsg);

            return null;
        }

        /// <summary>
        /// 获取正式发布的加密状态信息
        /// </summary>
        private void GetEncryptRegularInfoList()
        {
            try
            {
                string errMsg = string.Empty;
                // The errMsg out of the platform call is not shown. A bad result is handled by the
                // null check below or by the catch block.
                string loginListStr = GUtility.PlatBizExtend.GetModuleSiteList(ref errMsg);
                // A JSON null deserializes to a null collection, which is replaced by an empty
                // one. Malformed text throws, is only logged, and leaves the previous list bound.
                ObservableCollection<EncryptRegularInfo> encryptRegularInfoList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<EncryptRegularInfo>>(loginListStr);
                if (encryptRegularInfoList != null)
                {
                    EncryptRegularInfoList = encryptRegularInfoList;
                }
                else
                {
                    EncryptRegularInfoList = new ObservableCollection<EncryptRegularInfo>();
                }
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("获取加密状态信息失败：" + ex.Message + "\r\n" + ex.Source);
            }
        }

        /// <summary>
        /// 获取试用发布的加密状态信息
        /// </summary>
        private void GetEncryptTrialInfoList()
        {
            try
            {
                // Builds a single-row collection locally; the trial view makes no platform call.
                ObservableCollection<EncryptTrialInfo> encryptTrialInfoList = new ObservableCollection<EncryptTrialInfo>();
                EncryptTrialInfo trialInfo = new EncryptTrialInfo();
                // Experience authorization gets the experience label; every other authorization
                // gets the trial label.
                trialInfo.DogStatus = GUtility.SerAuth == ServAuthType.eExperience ? "体验版" : "试用版";
                trialInfo.DogErrorNo = "";
                trialInfo.DogErrorInfor = "";
                encryptTrialInfoList.Add(trialInfo);

                EncryptTrialInfoList = encryptTrialInfoList;
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("GetEncrptTrialInfoList-获取加密状态信息异常：" + ex.Message + "\r\n" + ex.Source);
            }
        }

        /// <summary>
        /// 获取登录到加密服务的用户信息
        /// </summary>
        private void GetEncryptLoginInfoList()
        {
            try
            {
                string errMsg = "";
                // Same handling as the regular list: a JSON null yields an empty list, and
                // malformed text keeps the old list and is only logged.
                string loginListStr = GUtility.PlatBizExtend.GetLogonUserList(ref errMsg);
                ObservableCollection<EncryptLogonInfo> encryptLoginInfoList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<EncryptLogonInfo>>(loginListStr);
                if (encryptLoginInfoList != null)
                {


                    EncryptLoginInfoList = encryptLoginInfoList;
                }
                else
                {

                    EncryptLoginInfoList = new ObservableCollection<EncryptLogonInfo>();
                }
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("GetEncryptLoginInfoList-获取加密使信息异常：" + ex.Message + "\r\n" + ex.Source);
            }

        }
        #endregion

        #region 用户管理相关属性
        public const string UserManInfoListPropertyName = "UserManInfoList";

        private ObservableCollection<UserManInfo> m_UserManInfoList = new ObservableCollection<UserManInfo>();
        /// <summary>
        /// Set after the first load so later switches to the user tab do not reload.
        /// REFRESH_USERLIST messages still refresh through RefreshUserManInfoList directly.
        /// </summary>
        private bool m_IsLoadedUserMan = false;

        public ObservableCollection<UserManInfo> UserManInfoList
        {
            get { return m_UserManInfoList; }
            set
            {
                if (m_UserManInfoList == value)
                {
                    return;
                }


                var oldValue = m_UserManInfoList;
                m_UserManInfoList = value;
                RaisePropertyChanged(UserManInfoListPropertyName, oldValue, value, true);
            }
        }
        #endregion

        #region 用户管理相关命令
        public RelayCommand ToChangeAdminCommand
        {
            get;
            private set;
        }


        private void BindUserManCommand()
        {
            ToChangeAdminCommand = new RelayCommand(() => ToChangeAdmin(), () =>
            {
                return true;
            });
        }

        /// <summary>
        /// 跳转到更改管理员界面
        /// </summary>
        /// <returns></returns>
        private object ToChangeAdmin()
        {
            // Does nothing when the list is empty. Only the first row is sent to the detail view,
            // so the order returned by GetUserList decides which user is edited.
            if (UserManInfoList == null || UserManInfoList.Count == 0)
                return null;

            // The usage log entry is written before the connectivity check, so it is recorded even
            // when the machine is offline.
            GUtility.WriteServerMgLog("Server-ModifyAdmin");
            if (GUtility.IsConnectInternet())
            {
                ViewModelHelper.SendOpMessage<object>(UserManInfoList[0], ViewModelMesAL.SHOW_USERDETAILD);
            }
            else
            {
                GUtility.ShowOKMessage("连接蓝石云服务器异常，请检查您的网络！");
            }
            return null;
        }

        /// <summary>
        /// 加载用户管理信息(仅加载一次)
        /// </summary>
        private void LoadUserManInfoList()
        {
            // The flag is set even if the refresh failed, so a failed first load is not retried by
            // later tab switches.
            if (!m_IsLoadedUserMan)
            {
                RefreshUserManInfoList();
                m_IsLoadedUserMan = true;
            }
        }

        /// <summary>
        /// 刷新用户管理信息
        /// </summary>
        private object RefreshUserManInfoList()
        {
            string errMsg = string.Empty;
            try
            {
                string userListStr = GUtility.PlatBizExtend.GetUserList(ref errMsg);
                ObservableCollection<UserManInfo> userList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<UserManInfo>>(userListStr);
                // A null result leaves the current list in place and is logged together with the
                // platform message.
                if (userList == null)
                {
                    FileOperatorDAL.WriteManageLog("获取用户列表信息失败：" + errMsg);
                }
                else
                {
                    UserManInfoList = userList;
                }
            }
            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.Source;
            }

            // errMsg may have been filled by GetUserList or by the catch block. Any non-empty text
            // is logged, even when the list itself loaded.
            if (errMsg != "")
            {
                FileOperatorDAL.WriteManageLog("获取用户列表失败：" + errMsg);
            }
            return null;
        }
        #endregion

        #region 应用管理定时器

        /// <summary>
        /// 刷新应用管理界面ICON图片路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateImageDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Runs once, ten seconds after a list rebuild starts the timer, and then stops the
            // timer itself. Each app's image path is replaced by its newest logo file, which also
            // deletes the older ones.
            foreach (AppInfo appInfo in AppInfoList)
            {
                appInfo.AppImageFileName = GetNewImageFileName(appInfo.AppCode);
            }
            m_UpdateImageDispatcherTimer.Stop();
        }

        /// <summary>
        /// 获取应用最新的图标文件，并删除旧的图标文件
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private string GetNewImageFileName(string appCode)
        {
            // Keeps the logo*.png file with the latest creation time and tries to delete every
            // other match. Example: logo1 created at 09:00, logo2 at 10:00 and logo3 at 08:00
            // leaves logo2, and logo1 and logo3 are deleted. Returns empty when nothing matches or
            // the folder cannot be read.
            string newFileName = "";
            try
            {
                // A missing app folder makes GetFiles throw, and the outer catch turns that into
                // an empty result.
                string appPath = WebAPICommon.SYS_PATH + "\\AppService\\" + appCode;
                string[] files = Directory.GetFiles(appPath, "logo*.png", SearchOption.TopDirectoryOnly);
                if (files.Length > 0)
                {
                    FileInfo newestFile = new FileInfo(files[0]);
                    for (int i = 1; i < files.Length; i++)
                    {
                        FileInfo curFile = new FileInfo(files[i]);
                        // When two files have equal creation times, the one found first is kept
                        // and the later one is deleted.
                        if (DateTime.Compare(newestFile.CreationTime, curFile.CreationTime) < 0)
                        {
                            try
                            {
                                // Delete failures, such as a file in use, are swallowed. Such a
                                // file stays on disk but is no longer the chosen one.
                                newestFile.Delete();
                            }
                            catch
                            {
                            }
                            newestFile = curFile;
                        }
                        else
                        {
                            try
                            {
                                curFile.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                    newFileName = newestFile.FullName;
                }
            }
            catch
            {
                newFileName = "";
            }
            return newFileName;
        }

        /// <summary>
        /// 依次处理待添加的应用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 500 ms on the UI thread. While a worker is still adding an app the tick
            // does nothing, so apps are added one at a time in queue order.
            if (m_IsAddingApp)
                return;

            // An empty queue stops the timer; AddApp starts it again when something new is queued.
            if (m_AppAddList == null || m_AppAddList.Count == 0)
            {
                m_AddDispatcherTimer.Stop();
                return;
            }

            try
            {
                // Removes the head of the queue and starts DoAddApp on a new thread with the
                // AppInfo as its argument. Any exception here is swallowed.
                AppInfo curAppInfo = m_AppAddList[0];
                m_AppAddList.RemoveAt(0);
                Thread addThread = new Thread(new ParameterizedThreadStart(DoAddApp));
                addThread.Start(curAppInfo);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 依次处理待更新的应用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Same scheme as the add queue: skip the tick while an update runs, stop the timer on
            // an empty queue, otherwise start one DoUpdateApp worker.
            if (m_IsUpdatingApp)
                return;

            if (m_AppUpdateList == null || m_AppUpdateList.Count == 0)
            {
                m_UpdateDispatcherTimer.Stop();
                return;
            }

            try
            {
                AppInfo curAppInfo = m_AppUpdateList[0];
                m_AppUpdateList.RemoveAt(0);
                Thread updateThread = new Thread(new ParameterizedThreadStart(DoUpdateApp));
                updateThread.Start(curAppInfo);
            }
            catch
            {
            }
        }

        #endregion

        #region 应用管理相关属性

        /// <summary>
        /// Rows of the app management tab. The list is replaced as a whole on each
        /// REFRESHMAIN_LOCALAPPINFOLIST message.
        /// </summary>
        private ObservableCollection<AppInfo> m_AppInfoList = new ObservableCollection<AppInfo>();
        /// <summary>
        /// Backing field for the checkbox that controls auto-starting the connection service.
        /// StartAllService sets it from the StartSSH value in the database.
        /// </summary>
        private bool m_NeedStartSSHt = false;
        /// <summary>
        /// 服务（应用）列表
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
                RaisePropertyChanged("AppInfoList", oldValue, value, true);
            }
        }

        /// <summary>
        /// 是否自动启动云之家连接服务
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
                RaisePropertyChanged("NeedStartSSH", oldValue, value, true);
            }
        }

        /// <summary>
        /// Guards LoadAppInfoList so the app list is built only on the first visit to the app tab.
        /// Later rebuilds come from the refresh message instead.
        /// </summary>
        private bool m_IsLoadedAppInfo = false;
        /// <summary>
        /// Created first in the constructor, because several CanExecute delegates call its
        /// CanConnectInternet.
        /// </summary>
        private MainHelper m_mainHelper = null;
        private System.Windows.Threading.DispatcherTimer m_AddDispatcherTimer = null;
        private System.Windows.Threading.DispatcherTimer m_UpdateDispatcherTimer = null;
        private System.Windows.Threading.DispatcherTimer m_UpdateImageDispatcherTimer = null;
        /// <summary>
        /// Set by the worker threads for the duration of one add or one update. The timer ticks
        /// read these flags so that at most one operation of each kind runs at a time.
        /// </summary>
        private bool m_IsAddingApp = false;
        private bool m_IsUpdatingApp = false;
        /// <summary>
        /// App codes whose progress bar is showing. It is passed to InitiaAppInfoList so rebuilt
        /// rows keep that state; AddApp and UpdateApp add keys and the workers remove them.
        /// </summary>
        private Hashtable m_isProgessApp = new Hashtable();
        /// <summary>
        /// Result of StartUser in StartAllService. It starts as true and is passed into every
        /// rebuild of the app list.
        /// </summary>
        private bool m_IsServiceStartOk = true;
        /// <summary>
        /// Filled through a ref argument by CheckAPIListLicense in StartAllService, and null until
        /// that has run. Every rebuild of the app list uses it.
        /// </summary>
        private Hashtable m_appLeaveDays = null;
        /// <summary>
        /// Name of the selected main tab; it starts as acctMan. It gates F5, temporary-license
        /// import and the help key.
        /// </summary>
        private string m_curTabItemName = "acctMan";

        #endregion

        #region 应用管理相关命令

        public RelayCommand<AppInfo> OparetorAppButtonCommand//操作按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> StopOrStartAppButtonCommand//启停按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> UnInstallAppButtonCommand//卸载按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> DeletePushShowAppButtonCommand//删除推送按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> UpdateAppButtonCommand//升级按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> AddAppButtonCommand//添加按钮
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> ToBuyAppButtonCommand//购买
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> ToActiveAppButtonCommand//激活
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> ToShowAppInforDetailCommand//显示应用详细信息
        {
            get;
            private set;
        }

        public RelayCommand<AppInfo> AppOpButtonCommand//应用扩展按钮
        {
            get;
            private set;
        }

        public RelayCommand ToActYZJServiceCommand//云之家激活
        {
            get;
            private set;
        }

        public RelayCommand<RoutedEventArgs> chkStartSSHCommand //启动云之家连接状态
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定应用管理相关按钮
        /// </summary>
        private void BindAppManCommand()
        {
            OparetorAppButtonCommand = new RelayCommand<AppInfo>((arg) => OparetorApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            StopOrStartAppButtonCommand = new RelayCommand<AppInfo>((arg) => StopOrStartApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });



            UnInstallAppButtonCommand = new RelayCommand<AppInfo>((arg) => UnInstallApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            DeletePushShowAppButtonCommand = new RelayCommand<AppInfo>((arg) => DeletePushShowApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.UpdateAppButtonCommand = new RelayCommand<AppInfo>((arg) => UpdateApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.AddAppButtonCommand = new RelayCommand<AppInfo>((arg) => AddApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.ToBuyAppButtonCommand = new RelayCommand<AppInfo>((arg) => ToBuyApp(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.ToActiveAppButtonCommand = new RelayCommand<AppInfo>((arg) => ToCallActiveAppWindow(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });
            this.ToShowAppInforDetailCommand = new RelayCommand<AppInfo>((arg) => ToShowAppInforDetailWindow(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.AppOpButtonCommand = new RelayCommand<AppInfo>((arg) => AppOpButtonClick(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            this.chkStartSSHCommand = new RelayCommand<System.Windows.RoutedEventArgs>((arg) => DoStartSSH(arg),
                                                                   (arg) =>
                                                                   {
                                                                       return true;
                                                                   });

            // Only the activation of the connection service depends on connectivity here. The
            // other app commands always allow execution and check state inside their handlers.
            this.ToActYZJServiceCommand = new RelayCommand(() => ToActYZJService(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });
        }

        /// <summary>
        /// 激活云之家服务
        /// </summary>
        /// <returns></returns>
        private object ToActYZJService()
        {
            // The message uses \r as its line break. The activation message and the service date
            // tip follow only an explicit Yes.
            string tipMsg = "您当前使用的企业名称：{0}\r企业号：{1}\r请确认是否激活？";
            tipMsg = string.Format(tipMsg, GUtility.OrgName, GUtility.EID);
            if (GUtility.ShowQuestionMessage(tipMsg) == MessageBoxResult.Yes)
            {
                ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_YZJSERVICEACTIVE);
                GUtility.ShowYZJServiceDateTip();
            }
            return null;
        }

        /// <summary>
        /// 平台应用服务按钮扩展按钮事件处理
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object AppOpButtonClick(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            try
            {
                // The extension button works only while the service runs; the check goes by
                // product ID and app code.
                if (!APIManagerEnter.IsSingleAppStart(GUtility.DRAVEZAProductID, curAppInfo.AppCode))
                {//检测应用服务是否已经启动
                    GUtility.ShowOKMessage("请先启动此服务！");
                    return null;
                }

                bool isUpdateStatus = false;
                bool isTip = false;
                string tipMsg = "";
                // The platform handler reports through two out flags whether to rebuild the app
                // list and whether to show tipMsg. The two flags are acted on independently.
                APIManagerEnter.DoAppOpButtonEvent(curAppInfo.AppCode, curAppInfo.OpButtonRouteName, curAppInfo.OpButtonClass, out isUpdateStatus, out isTip, out tipMsg);
                if (isUpdateStatus)
                {//是否刷新服务状态（运行、启动、异常等等）
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
                }
                if (isTip && !string.IsNullOrEmpty(tipMsg))
                {
                    GUtility.ShowOKMessage(tipMsg);
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("平台服务按钮扩展按钮事件处理失败：" + "\r\n" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 是否启动云之家连接服务
        /// </summary>
        /// <returns></returns>
        public object DoStartSSH(System.Windows.RoutedEventArgs e)
        {
            // Only a CheckBox source is handled. Checking it requires connectivity and mobile
            // authorization, and any failure unchecks the box again so it matches the real state.
            // The StartSSH value in the database is what StartAllService reads at the next start.
            CheckBox curCheckBox = e.Source as CheckBox;

            if (curCheckBox != null)
            {
                if (curCheckBox.IsChecked.Value)
                {   //启动云之家连接服务
                    if (!GUtility.IsConnectInternet())
                    {
                        curCheckBox.IsChecked = false;
                        GUtility.ShowOKMessage("连接蓝石云服务器异常，请检查您的网络！");
                        return null;
                    }
                    string authMessage;
                    if (GUtility.MobileAppCanDo(out authMessage))
                    {
                        // The connection starts on its own thread, and the database flag is
                        // written at once without waiting for that start to finish.
                        AutoStartSSH();
                        DRAVEZAManagerPubDBDAL.SetDictionaryToDB("StartSSH", "1");
                    }
                    else
                    {
                        curCheckBox.IsChecked = false;

                        GUtility.ShowOKMessage(authMessage);
                    }
                }
                else
                {   //关闭云之家连接服务
                    ViewModelHelper.StopSSH();
                    // An empty value clears the flag, and StartAllService treats an empty value as
                    // off.
                    DRAVEZAManagerPubDBDAL.SetDictionaryToDB("StartSSH", "");
                }
            }
            return null;
        }
        /// <summary>
        /// 购买
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object ToBuyApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            try
            {
                // An empty URL means there is no purchase link; only a non-empty URL is opened
                // through Explorer.exe. Exceptions are swallowed.
                string ToBuyUrl = this.m_mainHelper.GetAppBuyUrl(curAppInfo.AppCode);
                if (ToBuyUrl == "")
                {
                    FileOperatorDAL.WriteManageLog("没有获取到应用服务的够买地址");
                    GUtility.ShowOKMessage("对不起！该应用无法暂时无法购买。");
                    return null;
                }
                GFunction.RunExe("Explorer.exe", ToBuyUrl);
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Static lock shared by every instance. It guards mRunStopAppPrevCheckStatus and the
        /// started-flag reverts below.
        /// </summary>
        private static object mLockMe = new object();
        /// <summary>
        /// Holds a one-shot skip. After a failed start, StartApp sets 1 and flips IsServiceStarted
        /// back to false, so the next StopApp call sees 1, resets it to 0 and returns without
        /// stopping. A failed stop sets 2 for the next StartApp in the same way.
        /// </summary>
        private static int mRunStopAppPrevCheckStatus = 0;//0-no check 1-stop check 2-start check
        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object StartApp(AppInfo curAppInfo)
        {
            lock (mLockMe)
            {
                // Consumes the skip left by a failed stop; any other value is simply reset to 0.
                if (mRunStopAppPrevCheckStatus == 2)
                {
                    mRunStopAppPrevCheckStatus = 0;
                    return null;
                }
                mRunStopAppPrevCheckStatus = 0;
            }

            if (curAppInfo == null)
                return null;

            string strAuthMessage = string.Empty;
            bool isSuccess = true;
            try
            {
                // Apps not flagged as standalone need the mobile platform authorization;
                // standalone apps skip this check.
                if (!APILicenseManager.IsAloneApp(curAppInfo.AppCode))
                {
                    if (!GUtility.MobileAppCanDo(out strAuthMessage)) isSuccess = false;
                }
                // Apps that are not free are checked against their own license, and that result
                // becomes isSuccess.
                if (!APILicenseManager.IsProductFree(GUtility.DRAVEZAProductID, curAppInfo.AppCode, out strAuthMessage))
                {
                    isSuccess = AppActiveWindow.CheckAppLicense(curAppInfo.AppCode, out strAuthMessage, true);
                }

                if (isSuccess)
                {
                    // The shared GUtility.IniParam is changed in place before the start, so it
                    // keeps this app's code afterwards.
                    GUtility.IniParam.SerEID = GUtility.EID;
                    GUtility.IniParam.SerEName = GUtility.OrgName;
                    GUtility.IniParam.AppCode = curAppInfo.AppCode;
                    isSuccess = APIManagerEnter.StartSingleApp(GUtility.IniParam, out strAuthMessage);
                }
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("启动服务异常：" + "\r\n" + ex.Message);
            }

            // A failed start reverts the row's started flag under the lock and arms the skip for
            // the next StopApp. An authorization message is also shown, logged and put into the
            // status bar.
            if (!isSuccess)
            {
                int index = AppInfoList.IndexOf(curAppInfo);
                if (index >= 0)
                {
                    lock (mLockMe)
                    {
                        mRunStopAppPrevCheckStatus = 1;
                        AppInfoList[index].IsServiceStarted = false;
                    }
                }

                if (!string.IsNullOrEmpty(strAuthMessage))
                {
                    ViewModelHelper.SendOpMessage(strAuthMessage, ViewModelMesAL.UPDATESSH_STATUSBARTEXT);
                    GUtility.ShowErrorMessage("服务启动失败", strAuthMessage);
                    FileOperatorDAL.WriteManageLog("启动服务【" + curAppInfo.AppName + "】失败：" + strAuthMessage);
                }
            }

            // A rebuild of the app list is requested after success and failure alike.
            ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);

            return null;
        }

        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object StopApp(AppInfo curAppInfo)
        {
            lock (mLockMe)
            {
                // Consumes the skip armed by a failed start.
                if (mRunStopAppPrevCheckStatus == 1)
                {
                    mRunStopAppPrevCheckStatus = 0;
                    return null;
                }
                mRunStopAppPrevCheckStatus = 0;
            }

            if (curAppInfo == null)
                return null;

            bool isSuccess = true;
            string strAuthMessage = string.Empty;

            try
            {
                // Stops the service through the platform using the organisation, product, app
                // code, server URL and network ID.
                isSuccess = APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.DRAVEZAProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out strAuthMessage);
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("停止服务异常：" + "\r\n" + ex.Message);
            }

            if (!isSuccess)
            {
                int index = AppInfoList.IndexOf(curAppInfo);
                if (index >= 0)
                {
                    lock (mLockMe)
                    {
                        // A failed stop sets the row back to started and arms the skip for the
                        // next StartApp.
                        mRunStopAppPrevCheckStatus = 2;
                        AppInfoList[index].IsServiceStarted = true;
                    }
                }

                if (!string.IsNullOrEmpty(strAuthMessage))
                {
                    ViewModelHelper.SendOpMessage(strAuthMessage, ViewModelMesAL.UPDATESSH_STATUSBARTEXT);
                    GUtility.ShowOKMessage(strAuthMessage);
                    FileOperatorDAL.WriteManageLog("停止服务【" + curAppInfo.AppName + "】失败：" + strAuthMessage);
                }
            }
            ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
            return null;
        }

        /// <summary>
        /// 异步更新应用服务
        /// </summary>
        private void DoUpdateApp(Object tempAppInfo)
        {
            // Runs on a worker thread started by UpdateDispatcherTimer_Tick. m_IsUpdatingApp stays
            // true until the finally block, so no second update starts meanwhile. Row properties
            // and message boxes are changed from this thread.
            AppInfo curAppInfo = tempAppInfo as AppInfo;
            m_IsUpdatingApp = true;
            try
            {
                string errMsg = string.Empty;
                string strAuthMessage = string.Empty;

                // Apps that are not standalone need mobile authorization. Without it the update
                // ends before touching the app; the finally block still clears the progress and
                // busy flags.
                if (!APILicenseManager.IsAloneApp(curAppInfo.AppCode) && !GUtility.MobileAppCanDo(out strAuthMessage))
                {
                    ViewModelHelper.SendOpMessage(strAuthMessage, ViewModelMesAL.UPDATESSH_STATUSBARTEXT);

                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    GUtility.ShowErrorMessage(strAuthMessage);
                    return;
                }

                // The app code goes into the shared IniParam, and then a copy made by
                // CreateIniParam is passed on. The reset call therefore gets a snapshot that later
                // edits to the global do not change.
                GUtility.IniParam.AppCode = curAppInfo.AppCode;

                DealResult dealState = APIManagerEnter.ResetSingleApp(CreateIniParam(GUtility.IniParam), out strAuthMessage);
                //服务成功
                if (dealState == DealResult.Success || dealState == DealResult.MaintSuccess
                    || dealState == DealResult.ReloadSuccess)
                {
                    // Three result codes count as success. The app's license is checked after the
                    // update; an exception in that check is swallowed and the app is treated as
                    // valid.
                    bool isValid = true;
                    try
                    {
                        if (!APILicenseManager.IsProductFree(GUtility.DRAVEZAProductID, curAppInfo.AppCode, out strAuthMessage)) isValid = AppActiveWindow.CheckAppLicense(curAppInfo.AppCode, out strAuthMessage, false);
                    }
                    catch
                    {
                    }

                    LocalAppInfor appInfor = APIManagerDBDAL.GetSingleLocalAppInfor(curAppInfo.AppCode, GUtility.DRAVEZAProductID);
                    // errMsg is reused as the display name: the stored caption if the app record
                    // exists, otherwise the app code.
                    errMsg = appInfor == null ? curAppInfo.AppCode : appInfor.AppCaption;

                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    if (!isValid)
                    {
                        GUtility.ShowErrorMessage("服务【" + errMsg + "】已过试用期，请购买使用。");
                        // An app whose license is no longer valid is stopped right after the
                        // update.
                        APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.DRAVEZAProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out strAuthMessage);
                    }
                    else
                    {
                        // ReloadSuccess shows no message; only Success and MaintSuccess do.
                        if (dealState == DealResult.Success)
                        {
                            GUtility.ShowOKMessage("服务【" + errMsg + "】更新成功，请手动启动服务。");
                        }
                        else if (dealState == DealResult.MaintSuccess)
                        {
                            GUtility.ShowOKMessage("服务【" + errMsg + "】更新成功，请重新启动本程序体验新的服务。");
                        }

                        // The update marker is cleared only for a valid license, both on the row
                        // and in the global list of app codes with updates.
                        curAppInfo.IsServiceUpdate = false;
                        GUtility.UpdateAppCodes.Remove(curAppInfo.AppCode);
                    }
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
                }
                else
                {
                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    GUtility.ShowErrorMessage(strAuthMessage);
                    GUtility.WriteOparetionLog("更新服务【" + curAppInfo.AppName + "】失败：" + strAuthMessage);
                }

            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("更新服务【" + curAppInfo.AppCode + "】时发生错误：" + ex.Message);
                GUtility.ShowErrorMessage("更新服务【" + curAppInfo.AppCode + "】失败！", ex.Message);
            }
            finally
            {
                // The progress state and the busy flag are reset on every exit, including the
                // early return and the exception path.
                curAppInfo.IsShowProgressBar = false;
                m_isProgessApp.Remove(curAppInfo.AppCode);
                m_IsUpdatingApp = false;
            }

        }

        /// <summary>
        /// 升级本地服务
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object UpdateApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            // Refuses a new request when three are already queued. The update currently running
            // has left the queue and does not count; example: one running and three queued gives a
            // count of 3, so a fourth request is refused.
            if (m_AppUpdateList.Count >= 3)
            {
                GUtility.ShowOKMessage("正在更新中的应用过多，请稍后...");
                return null;
            }

            m_AppUpdateList.Add(curAppInfo);
            curAppInfo.IsShowProgressBar = true;
            // Hashtable.Add throws on a duplicate key, so the code is added only if it is absent,
            // for example when the same app is queued twice.
            if (!m_isProgessApp.ContainsKey(curAppInfo.AppCode))
            {
                m_isProgessApp.Add(curAppInfo.AppCode, "");
            }

            m_UpdateDispatcherTimer.Start();

            return null;
        }

        /// <summary>
        /// Field-by-field copy of InitiaGLParam. A field added to that type must also be added
        /// here, or the worker receives its default value. CallBackObj and DicInfo are references,
        /// so the copy shares them with the original.
        /// </summary>
        private InitiaGLParam CreateIniParam(InitiaGLParam tempParam)
        {
            InitiaGLParam iniParam = new InitiaGLParam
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

            return iniParam;
        }

        /// <summary>
        /// 异步添加本地服务 
        /// </summary>
        private void DoAddApp(Object tempAppInfo)
        {
            // Add counterpart of DoUpdateApp. It runs on a worker thread started by
            // AddDispatcherTimer_Tick, and m_IsAddingApp blocks the next queued app until the
            // finally block.
            AppInfo curAppInfo = tempAppInfo as AppInfo;
            m_IsAddingApp = true;

            try
            {
                string strAuthMessage = string.Empty;

                // Without mobile authorization for an app that is not standalone, the add ends
                // early and the reason goes to the status bar and an error box.
                if (!APILicenseManager.IsAloneApp(curAppInfo.AppCode) && !GUtility.MobileAppCanDo(out strAuthMessage))
                {
                    ViewModelHelper.SendOpMessage(strAuthMessage, ViewModelMesAL.UPDATESSH_STATUSBARTEXT);

                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    GUtility.ShowErrorMessage(strAuthMessage);
                    return;
                }

                GUtility.IniParam.AppCode = curAppInfo.AppCode;

                // Passes a snapshot of the shared parameters, taken after the app code was set,
                // just as the update path does.
                DealResult dealState = APIManagerEnter.AddSingleApp(CreateIniParam(GUtility.IniParam), out strAuthMessage);
                //服务成功
                if (dealState == DealResult.Success || dealState == DealResult.MaintSuccess
                    || dealState == DealResult.ReloadSuccess)
                {
                    bool isValid = true;
                    try
                    {
                        if (!APILicenseManager.IsProductFree(GUtility.DRAVEZAProductID, curAppInfo.AppCode, out strAuthMessage)) isValid = AppActiveWindow.CheckAppLicense(curAppInfo.AppCode, out strAuthMessage, false);
                    }
                    catch
                    {
                    }

                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    // An app whose license is no longer valid is reported and stopped at once;
                    // otherwise Success and MaintSuccess each show their own message.
                    if (!isValid)
                    {
                        GUtility.ShowErrorMessage("服务【" + curAppInfo.AppName + "】已过试用期，请购买使用！");
                        APIManagerEnter.StopSingleApp(GUtility.OrgID, GUtility.DRAVEZAProductID, curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out strAuthMessage);
                    }
                    else
                    {
                        if (dealState == DealResult.Success)
                        {
                            GUtility.ShowOKMessage("服务【" + curAppInfo.AppName + "】添加成功，请手动启动服务！");
                        }
                        else if (dealState == DealResult.MaintSuccess)
                        {
                            GUtility.ShowOKMessage("服务【" + curAppInfo.AppName + "】添加成功，请重新启动本程序体验新的服务！");
                        }
                    }
                }
                else
                {
                    curAppInfo.IsShowProgressBar = false;
                    m_isProgessApp.Remove(curAppInfo.AppCode);

                    GUtility.ShowErrorMessage(strAuthMessage);
                    GUtility.WriteOparetionLog("添加服务【" + curAppInfo.AppName + "】失败：" + strAuthMessage);
                }

                // Unlike DoUpdateApp, a rebuild of the app list is requested after both success
                // and failure.
                ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("添加服务【" + curAppInfo.AppCode + "】时发生错误：" + ex.Message);
                GUtility.ShowErrorMessage("添加服务【" + curAppInfo.AppCode + "】失败！");
            }
            finally
            {
                curAppInfo.IsShowProgressBar = false;
                m_isProgessApp.Remove(curAppInfo.AppCode);
                m_IsAddingApp = false;
            }

        }

        /// <summary>
        /// 添加本地服务
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object AddApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            // Same limit as UpdateApp: at most three adds may wait in the queue.
            if (m_AppAddList.Count >= 3)
            {
                GUtility.ShowOKMessage("正在添加中的应用过多，请稍后...");
                return null;
            }

            m_AppAddList.Add(curAppInfo);
            curAppInfo.IsShowProgressBar = true;
            if (!m_isProgessApp.ContainsKey(curAppInfo.AppCode))
            {
                m_isProgessApp.Add(curAppInfo.AppCode, "");
            }

            m_AddDispatcherTimer.Start();

            return null;
        }

        private object StopOrStartApp(AppInfo curAppInfo)
        {
            // Chooses by the row's current started flag: true stops the service, false starts it.
            if (curAppInfo.IsServiceStarted)
                StopApp(curAppInfo);
            else
                StartApp(curAppInfo);
            return null;
        }

        /// <summary>
        /// 处理应用操作按钮的操作 
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object OparetorApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            // The status values are compared as strings. 1, 3, 5 and 7 queue an update; 2 and 6
            // start the service; any other value does nothing.
            if (curAppInfo.ServiceProStatus == "1" ||
                curAppInfo.ServiceProStatus == "3" ||
                curAppInfo.ServiceProStatus == "5" ||
                curAppInfo.ServiceProStatus == "7")
            {
                UpdateApp(curAppInfo);
            }

            if (curAppInfo.ServiceProStatus == "2" || curAppInfo.ServiceProStatus == "6")
            {
                StartApp(curAppInfo);
            }

            return null;
        }

        /// <summary>
        /// 卸载
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object UnInstallApp(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            // Only a No answer cancels; any other result goes on to remove the app.
            if (GUtility.ShowQuestionMessage("您确定要删除本地服务?") == MessageBoxResult.No)
            {
                return null;
            }

            string errInfo = string.Empty;
            // A failure with an empty errInfo is neither shown nor logged.
            if (APIManagerEnter.RemoveSingleApp(GUtility.OrgID, GUtility.DRAVEZAProductID,
                  curAppInfo.AppCode, Settings.Default.AppServerUrl, GUtility.LoginNetID, out errInfo))
            {
                ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
            }
            else if (!string.IsNullOrEmpty(errInfo))
            {
                FileOperatorDAL.WriteManageLog("删除服务【" + curAppInfo.AppName + "】失败：" + errInfo);
                GUtility.ShowErrorMessage(errInfo);
            }

            return null;
        }

        private object ToCallActiveAppWindow(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            try
            {
                // Reads the app's current usufruct type using the server date, lets the activation
                // window change it, and logs the readable name. Only a result of Temp changes the
                // row's text.
                int iStatus = 0;
                string strDes = "";
                UsufructType usufructType;

                DateTime serverNowDate = GUtility.GetServerDate(false);
                APILicenseManager.CheckAppLicense(GUtility.BizProductInfo.VersionNo, GUtility.BizProductInfo.SerialNo, GUtility.BizProductInfo.SoftCode, curAppInfo.AppCode, serverNowDate, out usufructType, out iStatus, out strDes);
                usufructType = AppActiveWindow.ShowActiveWindow(curAppInfo.AppCode, serverNowDate, usufructType);
                strDes = APILicenseManager.GetUsufructTypeName(usufructType, strDes);
                if (usufructType == UsufructType.Temp)
                {
                    lock (mLockMe)
                    {
                        // The row is looked up under mLockMe. A row no longer in the list, for
                        // example after a rebuild, is left alone.
                        int index = AppInfoList.IndexOf(curAppInfo);
                        if (index >= 0)
                            AppInfoList[index].AppLeaveDays = "已激活";
                    }
                }

                FileOperatorDAL.WriteManageLog("服务状态：" + strDes);
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("购买服务【" + curAppInfo.AppName + "】时发生错误：" + ex.Message);
                GUtility.ShowErrorMessage("【" + curAppInfo.AppName + "】购买失败！", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 从列表查看应用详情
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object ToShowAppInforDetailWindow(AppInfo curAppInfo)
        {
            if (curAppInfo == null)
                return null;

            try
            {
                // The status is formatted with "d", so the URL carries its numeric value rather
                // than its name.
                AppStatus appStatus = GUtility.GetStatus(curAppInfo.AppCode, GUtility.DRAVEZAProductID);

                // The query carries the product ID, version, app code and the numeric status; the
                // text parameter is an inline object literal built as a plain string.
                string url = "http://appcenter.example/store/appList.do?text={productId:'"
                                    + GUtility.DRAVEZAProductID + "',productVer:'" + GUtility.BizProductInfo.VersionNo + "',productRegNo:'',"
                                    + "serverAdditionalInfo:'',additionalInfo:'',accountCode:'',accountUser:'draveza'}"
                                    + "&action=detail&serviceCode=" + curAppInfo.AppCode + "&appCode="
                                    + GUtility.DRAVEZAProductID + "&appVersion=" + GUtility.BizProductInfo.VersionNo + "&OperateURL=OperateApp&LoginURL=LoginIn&State=" + appStatus.ToString("d");

                // Only one detail window exists at a time, so the previous one is closed and
                // dropped before a new one is created.
                if (this.m_FrmDetail != null)
                {
                    this.m_FrmDetail.Close();
                    this.m_FrmDetail = null;
                }
                this.m_FrmDetail = new Kingdee.DRAVEZA.MobAppSer.Views.AppDetailWindow();
                this.m_FrmDetail.Keyword = "detail";
                this.m_FrmDetail.AppCode = curAppInfo.AppCode;
                this.m_FrmDetail.Url = url;
                // In WPF an owned window stays above its owner and closes together with it.
                this.m_FrmDetail.Owner = Application.Current.MainWindow;
                this.m_FrmDetail.Show();
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("从列表查看服务【" + curAppInfo.AppName + "】详情时发生错误：" + ex.Message);
                GUtility.ShowErrorMessage("查看服务【" + curAppInfo.AppName + "】详情失败！", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 删除推送
        /// </summary>
        /// <param name="curAppInfo"></param>
        /// <returns></returns>
        private object DeletePushShowApp(AppInfo curAppInfo)
        {
            // Requires a non-empty app code. Only a No answer cancels; success requests a rebuild
            // of the app list.
            if (curAppInfo != null && !string.IsNullOrEmpty(curAppInfo.AppCode))
            {
                if (GUtility.ShowQuestionMessage("您确定要删除推送?") == MessageBoxResult.No)
                {
                    return null;
                }

                string errInfo = string.Empty;
                if (APIManagerEnter.UpdateSpecialPushShowApp(curAppInfo.AppCode))
                {
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
                }
                else if (!string.IsNullOrEmpty(errInfo))
                {
                    FileOperatorDAL.WriteManageLog("删除推送失败：" + errInfo);
                    GUtility.ShowErrorMessage(errInfo);
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on a thread-pool thread through CallStartInnerService. Pirate authorization only
        /// shows an error. The method returns true in every case, so the callback always goes on to
        /// the app list download.
        /// </summary>
        private bool StartInnerService()
        {
            if (GUtility.SerAuth == ServAuthType.ePirate)
            {
                GUtility.ShowErrorMessage("对不起，请先进行产品正版验证，系统管理无法使用！");
            }
            else
            {
                StartInnerServiceCommon();
            }

            return true;
        }

        private void StartInnerServiceCommon()
        {
            //初始化服务，申请token等操作
            try
            {
                // Copies login and organisation globals into the shared IniParam before the inner
                // service starts. StartAllService later writes some of the same fields again.
                GUtility.IniParam.KCloudKey = GUtility.OrgSecret;
                GUtility.IniParam.OrgID = GUtility.OrgID;
                GUtility.IniParam.SerEID = GUtility.EID;
                GUtility.IniParam.SerEName = GUtility.OrgName;
                GUtility.IniParam.SerPort = GUtility.ServerPort;
                GUtility.IniParam.SerSoftCode = GUtility.BizProductInfo.SoftCode;
                // A new callback object is created on each start and handed to the service with
                // the parameters.
                GUtility.IniParam.CallBackObj = new CallBackServer();
                //使用DicInfo获取消息
                GUtility.IniParam.DicInfo = new Dictionary<String, String>
                                         {
                                            { "IsOffLineShield",GUtility.IsOffLineShield.ToString()},
                                            { "ShieldType",GUtility.ShieldType},
                                            { "ShieldID",GUtility.ShieldID},
                                            { "UID",GUtility.LoginUID},
                                            { "UIDPWD",GUtility.LoginPWD},
                                            { "OrgID",GUtility.OrgID},
                                            { "EID",GUtility.EID},
                                            { "PID",GUtility.PID},
                                            { "OrgName",GUtility.OrgName},
                                            { "AdminSex",GUtility.LoginSex},
                                            { "AdminName",GUtility.LoginRealName},
                                            { "LoginName",GUtility.LoginName},
                                            { "LoginToken",GUtility.LoginToken},
                                            { "LoginUIDToken",GUtility.LoginUIDToken},
                                            { "OrgSecret",GUtility.OrgSecret}
                                        };

                string strErrorMessage;
                // The result of Start is not checked; only a failed StartInner is logged.
                GUtility.AllServiceSwitch.Start(GUtility.ServerPort, out strErrorMessage);
                if (!GUtility.AllServiceSwitch.StartInner(GUtility.IniParam, out strErrorMessage))
                {
                    FileOperatorDAL.WriteManageLog("加密服务启动失败：" + strErrorMessage);
                }
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("加密服务启动失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Runs after the app list download. Experience and pirate authorization return at once,
        /// and the finally block leaves the app tab disabled for them.
        /// </summary>
        private bool StartAllService()
        {
            string authMessage;

            try
            {
                if (GUtility.SerAuth == ServAuthType.eExperience || GUtility.SerAuth == ServAuthType.ePirate)
                {
                    return true;
                }

                // Downloads the standalone, free and system app code lists kept by
                // APILicenseManager before any license decision below is made.
                APILicenseManager.DownLoadAloneAppCodes(GUtility.DRAVEZAProductID);
                APILicenseManager.DownLoadFreeAppCodes(GUtility.DRAVEZAProductID);
                APILicenseManager.DownLoadSysAppCodes(GUtility.DRAVEZAProductID);

                //服务平台检测
                if (!GUtility.MobileAppCanDo(out authMessage))
                {
                    // Without mobile authorization, the connection service is shown as not
                    // started, its database flag is cleared, and the platform is told to break the
                    // services for this product.
                    GUtility.OnSetKCnnServiceStatus("未启动|201");
                    DRAVEZAManagerPubDBDAL.SetDictionaryToDB("StartSSH", "");
                    GUtility.AllServiceSwitch.BreakByPlatValid(GUtility.DRAVEZAProductID);
                }
                else
                {
                    // Any non-empty StartSSH value counts as on; DoStartSSH writes either 1 or an
                    // empty string.
                    string strStatus = DRAVEZAManagerPubDBDAL.GetDictionaryFromDB("StartSSH");
                    if (!string.IsNullOrEmpty(strStatus))
                    {
                        NeedStartSSH = true;
                        AutoStartSSH();
                    }
                    else
                    {
                        NeedStartSSH = false;
                        ViewModelHelper.StopSSH();
                        GUtility.OnSetKCnnServiceStatus("未启动|201");
                    }
                }
                bool boolIsLocalTime = false;
                DateTime serverNowDate = GUtility.GetServerDate(false);
                // Fills m_appLeaveDays through the ref argument; every rebuild of the app list
                // reads it afterwards.
                GUtility.AllServiceSwitch.CheckAPIListLicense(GUtility.DRAVEZAProductID, GUtility.BizProductInfo.VersionNo, GUtility.BizProductInfo.SerialNo, GUtility.BizProductInfo.SoftCode, serverNowDate, ref this.m_appLeaveDays, ref boolIsLocalTime);

                GUtility.IniParam.SerPort = GUtility.ServerPort;
                GUtility.IniParam.OrgID = GUtility.OrgID;
                GUtility.IniParam.KCloudKey = GUtility.OrgSecret;
                GUtility.IniParam.SerEName = GUtility.OrgName;
                GUtility.IniParam.SerEID = GUtility.EID;
                // The result is kept in m_IsServiceStartOk so that later list rebuilds can reflect
                // a failed start.
                m_IsServiceStartOk = GUtility.AllServiceSwitch.StartUser(GUtility.IniParam, out authMessage);

                ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);

                if (!m_IsServiceStartOk)
                {
                    FileOperatorDAL.WriteManageLog("移动应用服务启动时出错：" + authMessage);
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("移动应用服务启动时出错：" + ex.Message);
            }
            finally
            {
                // Because this sits in finally, the app tab is enabled for every other
                // authorization even after an exception.
                if (GUtility.SerAuth != ServAuthType.eExperience && GUtility.SerAuth != ServAuthType.ePirate)
                {
                    IsAppTabItemEnable = true;
                    AppTabItemOpacity = 1;
                }
            }

            return true;
        }

        private void LoadAppInfoList()
        {
            // Builds the list on the first visit only. Later changes arrive through
            // REFRESHMAIN_LOCALAPPINFOLIST, which rebuilds the list regardless of this flag.
            if (!m_IsLoadedAppInfo)
            {
                AppInfoList = m_mainHelper.InitiaAppInfoList(m_IsServiceStartOk, m_appLeaveDays, m_isProgessApp);
                m_IsLoadedAppInfo = true;
            }
        }

        /// <summary>
        /// 自动启动云之家服务
        /// </summary>
        private void AutoStartSSH()
        {
            // Starts the connection on a dedicated thread so the caller does not wait. Exceptions
            // are caught on that thread and logged, because an unhandled exception on a thread
            // ends the process.
            ThreadStart ts = delegate()
            {
                try
                {
                    ViewModelHelper.StartSSH();
                }
                catch (System.Exception ex)
                {
                    FileOperatorDAL.WriteManageLog("启SSH异常：" + ex.Message);
                }
            };
            new Thread(ts).Start();
        }

        #endregion
        #region 主界面相关属性

        /// <summary>
        /// 主界面相关属性
        /// </summary>
        private Visibility m_IsRegAcctVisi = Visibility.Visible;
        /// <summary>
        /// Visible only on the account tab and never under experience authorization. The other tabs
        /// and SetExperience collapse it.
        /// </summary>
        public Visibility IsRegAcctVisi
        {
            get { return m_IsRegAcctVisi; }
            set
            {
                if (m_IsRegAcctVisi == value)
                {
                    return;
                }


                var oldValue = m_IsRegAcctVisi;
                m_IsRegAcctVisi = value;
                RaisePropertyChanged("IsRegAcctVisi", oldValue, value, true);
            }
        }

        private Visibility m_IsActiveItemVis = Visibility.Visible;
        public Visibility IsActiveItemVis
        {
            get { return m_IsActiveItemVis; }
            set
            {
                if (m_IsActiveItemVis == value)
                {
                    return;
                }


                var oldValue = m_IsActiveItemVis;
                m_IsActiveItemVis = value;
                RaisePropertyChanged("IsActiveItemVis", oldValue, value, true);
            }
        }

        /// <summary>
        /// State of menu items and tabs bound by the view. The Set* methods change enable flags and
        /// opacities in pairs, with 0.4 as the dimmed value and 1 as normal.
        /// </summary>
        private double m_MainWindowOpacity = 1;
        private double m_ChKSSHItemOpacity = 1;
        private bool m_IsChKSSHItemEnable = true;
        private double m_ChKUpdateItemOpacity = 1;
        private bool m_IsChKUpdateItemEnable = true;
        private double m_ChangePCItemOpacity = 1;
        private bool m_IsMyCloudItemEnable = true;
        private double m_MyCloudItemOpacity = 1;
        private bool m_IsClubItemEnable = true;
        private double m_ClubItemOpacity = 1;
        private bool m_IsChangePCItemEnable = true;
        private double m_TabItemOpacity = 1;
        /// <summary>
        /// Tabs start disabled at 0.4 until the Set* method for the current authorization enables
        /// them.
        /// </summary>
        private double m_AppTabItemOpacity = 0.4;
        private double m_AcctTabItemOpacity = 0.4;
        private double m_UserTabItemOpacity = 0.4;
        private double m_EncryptTabItemOpacity = 0.4;
        private bool m_IsAppTabItemEnable = false;
        private bool m_IsAcctTabItemEnable = false;
        private bool m_IsUserTabItemEnable = false;
        private bool m_IsEncryptTabItemEnable = false;
        private Visibility m_IsChangePCItemVis = Visibility.Visible;
        private bool m_IsSysSettingItemEnable = true;
        private double m_SysSettingItemOpacity = 1;
        private bool m_IsTabItemEnable = true;

        /// <summary>
        /// Encryption-tab visibilities that SetServAuthType switches per authorization; the trial
        /// encryption panel starts collapsed.
        /// </summary>
        private Visibility m_VisiEncryptTrial = Visibility.Collapsed;
        private Visibility m_IsRefreshEncryVis = Visibility.Collapsed;
        private Visibility m_IsRefreshVis = Visibility.Visible;
        private bool m_IsRefreshEncryItemEnable = true;
        private double m_RefreshEncryOpacity = 1;
        private Visibility m_IsTrial = Visibility.Collapsed;

        /// <summary>
        /// Placeholder texts shown until InitiaStatusBarInfor and ShowSysVersion replace them.
        /// </summary>
        private string m_ServerPCName = "加载中...";
        private int m_LicEndDateWidth = 0;
        private string m_ServerIP = "IP:127.0.0.1";
        private string m_ServerVersion = "V4.0.0.0";
        private string m_TitleVerInfor = ""; //(正式版),(试用版),(体验版),(识别失败),(正式版-已过期)
        private string m_LeaveServieDay = "";
        private bool m_IsChangeEIDItemEnable = true;
        private double m_ChangeEIDItemOpacity = 1;


        private string m_EnterpriseNo = "加载中...";
        private string m_EnterpriseName = "企业信息加载中...";
        /// <summary>
        /// Default logo path. ValidatePlatform replaces it with the saved logo or the edition's own
        /// image.
        /// </summary>
        private string m_EnterpriseLogoPath = WebAPICommon.SYS_PATH + "Images\\EnterpriseLogo.png";

        /// <summary>
        /// Snapshot of ID, name and number taken on each refresh. Edits in the bound list are
        /// detected by comparing names at the same index with this snapshot.
        /// </summary>
        private ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// Four-hour timer that syncs search information. It is the only timer started in the
        /// constructor.
        /// </summary>
        private DispatcherTimer m_SyncSearchInfoDispatcherTimer = null;
        #endregion
        #region 账套管理模块属性

        /// <summary>
        /// Account number of the selected row, or empty when nothing is selected.
        /// </summary>
        private string m_SelAcctNumber = string.Empty;
        private ObservableCollection<AcctManInfo> m_AcctManInfoList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// Accounts that have an automatic backup schedule. It is null when none are configured or
        /// loading failed, and the tick handler then does nothing.
        /// </summary>
        private ObservableCollection<AcctManInfo> m_AcctAutoList = new ObservableCollection<AcctManInfo>();
        private System.Windows.Threading.DispatcherTimer autoBackupAcctTimer;
        /// <summary>
        /// Time of the previous backup tick. Each tick runs the backups scheduled after it, so this
        /// is reset whenever the timer is enabled, and times that passed while the timer was off
        /// are not replayed.
        /// </summary>
        private DateTime m_LastAutoBackupTick = System.DateTime.Now;
        public ObservableCollection<AcctManInfo> AcctManInfoList
        {
            get { return m_AcctManInfoList; }
            set
            {
                if (m_AcctManInfoList == value)
                {
                    return;
                }


                var oldValue = m_AcctManInfoList;
                m_AcctManInfoList = value;
                RaisePropertyChanged("AcctManInfoList", oldValue, value, true);
            }
        }
        #endregion

        #region 账套管理模块命令

        public RelayCommand ToCreateAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand ToRecoverAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand ToViewAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand ToRegisterAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand ToUnRegisterAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToDeleteAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToBackupAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToAutoBackupAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToCDBackupAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToShrinkAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToUpdateAcctCommand
        {
            get;
            private set;
        }

        public RelayCommand<AcctManInfo> ToExcSqlCommand
        {
            get;
            private set;
        }

        public RelayCommand<SelectionChangedEventArgs> AcctSelectionChangedCommand
        {
            get;
            private set;
        }

        public RelayCommand<MouseButtonEventArgs> ShowAcctNameEditCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveNameEditCommand
        {
            get;
            private set;
        }

        public RelayCommand MyCloudCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 绑定账套管理相关命令
        /// </summary>
        private void BingAcctManCommand()
        {
            // Only the CD backup and cloud commands depend on connectivity; the other account
            // commands always allow execution.
            ToCreateAcctCommand = new RelayCommand(() => ToCreateAcct(),
                    () =>
                    {
                        return true;
                    });

            ToRecoverAcctCommand = new RelayCommand(() => ToRecoverAcct(),
                    () =>
                    {
                        return true;
                    });

            ToViewAcctCommand = new RelayCommand(() => ToViewAcct(),
                    () =>
                    {
                        return true;
                    });

            ToRegisterAcctCommand = new RelayCommand(() => ToRegisterAcct(),
                    () =>
                    {
                        return true;
                    });

            ToUnRegisterAcctCommand = new RelayCommand(() => ToUnRegisterAcct(),
                    () =>
                    {
                        return true;
                    });

            ToDeleteAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToDeleteAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            ToBackupAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToBackupAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            ToAutoBackupAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToAutoBackupAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            ToCDBackupAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToCDBackupAcct(arg),
                    (arg) =>
                    {
                        return m_mainHelper.CanConnectInternet();
                    });

            ToShrinkAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToShrinkAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            ToUpdateAcctCommand = new RelayCommand<AcctManInfo>((arg) => ToUpdateAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            ToExcSqlCommand = new RelayCommand<AcctManInfo>((arg) => ToExcSqlAcct(arg),
                    (arg) =>
                    {
                        return true;
                    });

            MyCloudCommand = new RelayCommand(() => ToShowMyCloud(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            this.AcctSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) => AcctListView_SelectionChanged(arg),
                                (arg) =>
                                {
                                    return true;
                                });
            this.SaveNameEditCommand = new RelayCommand(() => ToUpdateAcctName(), () =>
            {
                return true;
            });
            this.ShowAcctNameEditCommand = new RelayCommand<MouseButtonEventArgs>((arg) => ShowAcctNameEdit(arg),
                                (arg) =>
                                {
                                    return true;
                                });
        }


        /// <summary>
        /// 业务搜索信息表定时备份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SyncSearchInfoDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Runs every four hours from construction. A failure is logged and the next tick tries
            // again.
            try
            {
                GUtility.PlatBizExtend.SyncSearchInfo();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("同步业务搜索信息表失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 恢复默认显示内容
        /// </summary>
        /// <param name="acctInfoList"></param>
        private void ResumeDefaultDis(ObservableCollection<AcctManInfo> acctInfoList)
        {
            // Puts every row back into display mode by showing the text block and collapsing the
            // edit box. Rows already in display mode are skipped.
            foreach (AcctManInfo face in acctInfoList)
            {
                if (face.acctNameBlockVisi != Visibility.Visible)
                {
                    face.acctNameBlockVisi = Visibility.Visible;
                    face.acctNameTextVisi = Visibility.Collapsed;
                }

            }
        }
        /// <summary>
        /// 账套名是否可更新
        /// </summary>
        /// <returns></returns>
        private bool CanUpdateName()
        {
            // Finds the first row whose bound name differs from the snapshot in m_acctList and
            // rejects it if it contains special characters. With no change, newAcctName stays
            // empty and the check passes. The comparison pairs rows by index, so both lists must
            // have the same order and length, as RefreshAcctManInfoList leaves them.
            string newAcctName = string.Empty;
            for (int i = 0; i < m_AcctManInfoList.Count; i++)
            {
                if (m_acctList[i].AcctName != m_AcctManInfoList[i].AcctName)
                {

                    newAcctName = m_AcctManInfoList[i].AcctName;
                    break;
                }
            }


            // The rejected characters are those listed in the message text.
            if (GUtility.IsContainSpCH(newAcctName))
            {
                GUtility.ShowOKMessage("名称不允许包含特殊字符\r:*?'\"<>|/\\{}");
                return false;
            }

            return true;
        }

        private void ShowAcctNameEdit(MouseButtonEventArgs arg)
        {
            // Puts the selected row into edit mode by swapping its two visibilities. A click on an
            // empty area, with no selection, changes nothing.
            ListView curListView = arg.Source as ListView;
            if (curListView != null && curListView.SelectedItem != null)
            {

                AcctManInfo curList = curListView.SelectedItem as AcctManInfo;
                curList.acctNameTextVisi = Visibility.Visible;
                curList.acctNameBlockVisi = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// 跳转到注册账套界面
        /// </summary>
        private object ToRegisterAcct()
        {
            // The other To* account actions follow the same pattern: a message asks the view to
            // open its dialog, and then the account list is reloaded.
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_REGACCT);
            RefreshAcctManInfoList();
            return null;
        }

        /// <summary>
        /// 跳转到取消注册账套界面
        /// </summary>
        private object ToUnRegisterAcct()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_UNREGACCT);
            RefreshAcctManInfoList();
            return null;
        }

        /// <summary>
        /// 加载账套管理基础数据
        /// </summary>
        private void LoadAcctManInfoList()
        {
            // Unlike users, the account list is reloaded on every switch to the account tab.
            RefreshAcctManInfoList();
        }

        /// <summary>
        /// 自动备份定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoBackupAcctTimer_Tick(object sender, EventArgs e)
        {
            // Runs every second on the UI thread. The backup calls are synchronous, so a long
            // backup delays the next tick; the window check below still catches each scheduled
            // time once.
            string strParam, strErr = default(string);
            try
            {
                if (m_AcctAutoList == null) return;
                DateTime now = System.DateTime.Now;
                DateTime lastTick = m_LastAutoBackupTick;
                m_LastAutoBackupTick = now;
                TimeSpan happenTime;
                foreach (AcctManInfo info in m_AcctAutoList)
                {
                    // Backups fire when the scheduled HH:mm:ss falls after the previous tick and
                    // no later than this one, so a delayed tick still runs that day's backup once.
                    if (TimeSpan.TryParseExact(info.HappenTime, @"hh\:mm\:ss", null, out happenTime))
                    {
                        // Example: the previous tick was at 01:59:59.6, this tick is at 02:00:00.5
                        // and the schedule is 02:00:00. That gives today at 02:00:00, which is
                        // after the previous tick, so the backup runs once; the next tick starts
                        // from 02:00:00.5 and skips it.
                        DateTime scheduled = now.Date + happenTime;
                        // A time later than now is moved back one day. Example: now is 00:00:00.4,
                        // the previous tick was 23:59:59.5 yesterday, and a 23:59:59 schedule
                        // becomes yesterday 23:59:59, which is before the previous tick, so
                        // nothing runs twice.
                        if (scheduled > now) scheduled = scheduled.AddDays(-1);
                        if (scheduled > lastTick)
                        {
                            // Each account's record is serialized to JSON and handed to the
                            // platform backup, one account after another.
                            strParam = Newtonsoft.Json.JsonConvert.SerializeObject(info);
                            GUtility.PlatBizExtend.AutoBakUpDB(strParam, ref strErr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("自动备份失败：" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// 获取自动备份列表
        /// </summary>
        void LoadAutoBackInfo()
        {
            //获取自动备份信息表
            m_AcctAutoList = null;
            // The out parameter carries the JSON on success and the error text on failure.
            string strErrorMsg;
            if (GUtility.PlatBizExtend.GetAutoBackInfo("", GUtility.PID, out strErrorMsg))
            {
                m_AcctAutoList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(strErrorMsg);
            }
            else
            {
                Kingdee.DRAVEZA.MobWeb.Utility.FileOperatorDAL.WriteManageLog("获取自动备份信息失败：" + strErrorMsg);
            }

            // A non-empty schedule creates and starts the timer on first use, or re-enables a
            // stopped one. An empty or failed load stops it. Enabling resets m_LastAutoBackupTick
            // so that times passed while the timer was off are not caught up.
            if (m_AcctAutoList != null && m_AcctAutoList.Count > 0)
            {
                if (autoBackupAcctTimer == null)
                {
                    autoBackupAcctTimer = new System.Windows.Threading.DispatcherTimer();
                    autoBackupAcctTimer.Interval = TimeSpan.FromSeconds(1);
                    autoBackupAcctTimer.Tick += new EventHandler(AutoBackupAcctTimer_Tick);
                    m_LastAutoBackupTick = System.DateTime.Now;
                    autoBackupAcctTimer.IsEnabled = true;
                    autoBackupAcctTimer.Start();
                }
                else
                {
                    if (!autoBackupAcctTimer.IsEnabled)
                    {
                        m_LastAutoBackupTick = System.DateTime.Now;
                        autoBackupAcctTimer.IsEnabled = true;
                    }
                }
            }
            else
            {
                if (autoBackupAcctTimer != null)
                {
                    autoBackupAcctTimer.Stop();
                    autoBackupAcctTimer.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 刷新账套管理信息
        /// </summary>
        private void RefreshAcctManInfoList()
        {
            try
            {
                // On success the snapshot m_acctList is rebuilt from copies of ID, name and number
                // before the bound list is replaced, so later name comparisons start from the
                // freshly loaded data.
                ObservableCollection<AcctManInfo> acctManInfoList = null;
                string strErrorMsg;
                if (GUtility.PlatBizExtend.GetAcctManList(out strErrorMsg))
                {
                    acctManInfoList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(strErrorMsg);
                }
                else
                {
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败：" + strErrorMsg);
                }

                // A failed load keeps both the bound list and the snapshot unchanged.
                if (acctManInfoList != null)
                {
                    m_acctList.Clear();
                    foreach (var info in acctManInfoList)
                    {
                        m_acctList.Add(new AcctManInfo() { AcctID = info.AcctID, AcctName = info.AcctName, AcctNumber = info.AcctNumber });
                    }

                    AcctManInfoList = acctManInfoList;
                }
                else
                {
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败！");
                }
            }
            catch (System.Exception errMsg)
            {
                FileOperatorDAL.WriteManageLog("获取登录到加密服务的用户信息失败！" + errMsg.Message);
            }
        }
        /// <summary>
        /// 获取账套名称是否发生改变
        /// </summary>
        /// <returns></returns>
        private bool isAcctNameChanged(out string acctName, out string acctID)
        {
            // Returns the first changed row by index. Rows scanned before it are put back into
            // display mode, and rows after it are not reached. With nothing changed it returns
            // false and both outputs are empty.
            acctName = string.Empty;
            acctID = string.Empty;
            if (m_acctList != null)
            {
                for (int i = 0; i < m_AcctManInfoList.Count; i++)
                {
                    if (m_acctList[i].AcctName != m_AcctManInfoList[i].AcctName)
                    {
                        acctName = m_AcctManInfoList[i].AcctName;
                        acctID = m_AcctManInfoList[i].AcctID;
                        return true;
                    }
                    // An unchanged row still in edit mode is returned to display mode while
                    // scanning.
                    if (m_AcctManInfoList[i].acctNameBlockVisi != Visibility.Visible)
                    {
                        m_AcctManInfoList[i].acctNameBlockVisi = Visibility.Visible;
                        m_AcctManInfoList[i].acctNameTextVisi = Visibility.Collapsed;
                    }
                }
            }

            return false;

        }

        private object AcctListView_SelectionChanged(SelectionChangedEventArgs e)
        {
            if (!(e.Source is ListView))
                return null;

            // A cleared selection yields an empty account number.
            AcctManInfo curAcctManInfo = ((ListView)e.Source).SelectedItem as AcctManInfo;
            m_SelAcctNumber = curAcctManInfo == null ? string.Empty : curAcctManInfo.AcctNumber;
            // Any selection change closes every open name edit, which discards unsaved text only
            // visually until the next refresh.
            ResumeDefaultDis(m_AcctManInfoList);
            return null;

        }

        private void ToUpdateAcctName()
        {
            // A name with special characters is reverted by reloading from the platform.
            if (!CanUpdateName())
            {
                RefreshAcctManInfoList();
                return;
            }

            string acctName;
            string acctId;
            if (isAcctNameChanged(out acctName, out acctId))
            {

                // Names are trimmed before the duplicate check and the rename, so leading and
                // trailing spaces are never stored.
                if (string.IsNullOrEmpty(acctName.Trim()) || acctName.Trim().Length == 0)
                {
                    GUtility.ShowOKMessage("账套名称不允许为空，请重新修改！");
                }

                else
                {
                    string errMsg;
                    // The duplicate check excludes the account's own ID, which is passed with the
                    // name.
                    if (IsDBNameExist(acctId, acctName.Trim(), out errMsg) == false)
                    {
                        if (UpdateAcctName(acctId, acctName.Trim(), out errMsg) == false)
                        {

                            FileOperatorDAL.WriteManageLog("账套名称修改失败：" + errMsg);
                            GUtility.ShowErrorMessage("账套名称修改失败！", errMsg);
                        }
                        else
                        {
                            GUtility.WriteOparetionLog("修改账套名称！");
                        }
                    }
                    else
                    {

                        GUtility.ShowOKMessage("账套名称【" + acctName + "】已存在，请重新修改！");
                    }
                }

                RefreshAcctManInfoList();
            }

        }

        private bool IsDBNameExist(string acctID, string acctName, out string errMsg)
        {
            return GUtility.PlatBizExtend.IsDBNameExist(acctID, acctName, out errMsg);
        }

        private bool UpdateAcctName(string acctID, string acctName, out string errMsg)
        {
            return GUtility.PlatBizExtend.UpdateDBName(acctID, acctName, out errMsg);
        }

        private object ToShowMyCloud()
        {
            // The cloud view is opened through the messenger and the visit is recorded in the
            // server log.
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_MENU_MYCLOUD);
            GUtility.WriteServerMgLog("MyEnCloudStore");
            return null;
        }

        /// <summary>
        /// 跳转到创建账套界面
        /// </summary>
        /// <returns></returns>
        private object ToCreateAcct()
        {

            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_CREATEACCT);
            RefreshAcctManInfoList();
            return null;
        }

        /// <summary>
        /// 执行删除账套处理流程
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToDeleteAcct(AcctManInfo arg)
        {
            // Two prompts are shown. Yes to the backup question sends the account to the backup
            // view, and the deletion then waits for a DELETEACCT_AFTERDUP message handled by the
            // object notification handler. No deletes at once; Cancel stops.
            if (arg == null)
            {
                GUtility.ShowOKMessage("请选择需要删除的账套！");
                return null;
            }

            if (GUtility.ShowQuestionMessage("确定要删除账套" + arg.AcctName + "吗？") != MessageBoxResult.Yes)
            {
                return null;
            }

            // Passing true lets the question box offer Cancel as a third answer.
            switch (GUtility.ShowQuestionMessage("删除前是否备份该账套？", true))
            {
                case MessageBoxResult.Yes://备份，调用备份账套界面,删除账套回调中删除
                    ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_DUPACCT_DEL);
                    break;
                case MessageBoxResult.No://不备份,调用删除账套
                    DoDeleteAcctAction(arg);
                    break;
                case MessageBoxResult.Cancel:
                    return null;
            }

            return null;
        }

        private void DoDeleteAcctAction(object arg)
        {
            // Takes an object because it is also called with the content of a messenger
            // notification. Deletion is refused while any user has the account open, and the
            // platform returns those users in the message.
            AcctManInfo curInfo = arg as AcctManInfo;
            string strErrorMessage = default(string);
            //判定有无正在使用的情况
            if (curInfo.AcctID != null && GUtility.PlatBizExtend.IsAcctUsed(curInfo.AcctID.ToString(), out strErrorMessage))
            {
                GUtility.ShowOKMessage("以下用户正在使用本账套，删除中止：\r\n" + strErrorMessage);
                return;
            }
            else
            {
                // Success logs the operation and reloads the list; a failure shows the platform
                // error and keeps the list.
                if (GUtility.PlatBizExtend.DeleteAcct(curInfo.AcctNumber, true, ref strErrorMessage))
                {
                    GUtility.WriteOparetionLog("删除账套" + curInfo.AcctName + "！");
                    RefreshAcctManInfoList();
                }
                else
                {
                    GUtility.ShowErrorMessage("删除失败", strErrorMessage);
                }
            }

        }

        /// <summary>
        /// 跳转到备份账套界面
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToBackupAcct(AcctManInfo arg)
        {

            ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_DUPACCT);
            RefreshAcctManInfoList();
            return null;
        }

        private object ToAutoBackupAcct(AcctManInfo arg)
        {
            // Reloads the backup schedule after the dialog, so the timer picks up added or removed
            // schedules.
            ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_AUTOBACKACCT);
            LoadAutoBackInfo();
            RefreshAcctManInfoList();
            return null;
        }

        private object ToCDBackupAcct(AcctManInfo arg)
        {
            // The CD backup view receives the selected account; its command is only enabled while
            // connected.
            ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_CDBACKACCT);
            RefreshAcctManInfoList();
            return null;
        }

        /// <summary>
        /// 跳转到恢复账套界面
        /// </summary>
        /// <returns></returns>
        private object ToRecoverAcct()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_RECOVERACCT);
            RefreshAcctManInfoList();
            return null;
        }

        /// <summary>
        /// 查看该账套下用户
        /// </summary>
        /// <returns></returns>
        private object ToViewAcct()
        {
            // The account-user view is opened without the selected account.
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_ACCTUSERSET);
            return null;
        }

        /// <summary>
        /// 收缩账套
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToShrinkAcct(AcctManInfo arg)
        {
            string errorMessage = default(string);
            if (arg == null)
            {
                GUtility.ShowOKMessage("请选择需要收缩的账套！");
                return null;
            }

            // Both the success and the failure result are shown with the same OK box, the failure
            // including the platform text.
            if (GUtility.PlatBizExtend.ShrinkDB(arg.AcctNumber, ref errorMessage))
            {
                GUtility.ShowOKMessage("收缩账套成功！");
            }
            else
            {
                GUtility.ShowOKMessage("收缩账套出错！" + errorMessage);
            }

            return null;
        }

        /// <summary>
        /// 升级账套
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToUpdateAcct(AcctManInfo arg)
        {
            if (arg == null)
            {
                GUtility.ShowOKMessage("请选择需要升级的账套！");
                return null;
            }

            string errMsg = string.Empty;
            // The platform pre-check can veto the upgrade with a message.
            if (!GUtility.PlatBizExtend.BeforeUpgradeDB(arg.AcctID, arg.AcctNumber, arg.AcctVer, ref errMsg))
            {
                GUtility.ShowOKMessage(errMsg);
                return null;
            }

            // Yes opens the backup view and No skips it; after either one the upgrade view opens.
            // Cancel stops everything.
            switch (GUtility.ShowQuestionMessage("账套升级过程中将修改账套数据，为了防止升级时出现意外，建议您在升级前备份该账套，您是否希望备份？", true))
            {
                case MessageBoxResult.Yes://备份，调用备份账套界面
                    ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_DUPACCT);
                    break;
                case MessageBoxResult.Cancel:
                    return null;
            }

            // The upgrade view receives the same account object as the backup view.
            ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_UPGRADEACCT);

            RefreshAcctManInfoList();

            return null;
        }

        /// <summary>
        /// 执行账套SQL
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private object ToExcSqlAcct(AcctManInfo arg)
        {
            ViewModelHelper.SendOpMessage<Object>(arg, ViewModelMesAL.SHOW_EXECSQL);
            return null;
        }
        #endregion

        #region 主界面相关命令

        public RelayCommand SysSettinCommand
        {
            get;
            private set;
        }

        public RelayCommand RefreshCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenAppShopCommand
        {
            get;
            private set;
        }

        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        public RelayCommand ToExpToLoginCommand
        {
            get;
            private set;
        }

        public RelayCommand ToRegisterTrialCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenReLoginCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenCheckUpdateCommand
        {
            get;
            private set;
        }

        public RelayCommand CheckSSHStatusCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenAboutMeCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenUserClubCommand
        {
            get;
            private set;
        }

        public RelayCommand OperationLogCommand
        {
            get;
            private set;
        }

        public RelayCommand ToActiveCommand
        {
            get;
            private set;
        }

        public RelayCommand ToAttestationCommand
        {
            get;
            private set;
        }

        public RelayCommand ToRefreshLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand HelpCommand
        {
            get;
            private set;
        }

        public RelayCommand ExitCommand
        {
            get;
            private set;
        }

        public RelayCommand ChangePCCommand
        {
            get;
            private set;
        }

        public RelayCommand ChangeEIDCommand
        {
            get;
            private set;
        }

        public RelayCommand ToChangeLogoCommand
        {
            get;
            private set;
        }

        public RelayCommand SetOffLinePWDCommand
        {
            get;
            private set;
        }

        public RelayCommand<SelectionChangedEventArgs> MainTabSelectionChangedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The order matters here: the helper is created before BindCommand because CanExecute
        /// delegates use it, and the queues exist before any AddApp or UpdateApp can run. Only the
        /// search-sync timer starts now; the others start on demand.
        /// </summary>
        public MainViewModel()
        {
            m_mainHelper = new MainHelper();
            BindCommand();

            // Registers for plain, string and object notifications. Closing unregisters each of
            // the three types.
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage<String>>(this, (msg) => OnNotificationMessage(msg));
            Messenger.Default.Register<NotificationMessage<Object>>(this, (msg) => OnNotificationMessage(msg));

            //添加应用定时器
            m_AppAddList = new List<AppInfo>();
            // 500 ms between queue checks, and each check starts at most one worker.
            m_AddDispatcherTimer = new DispatcherTimer();
            m_AddDispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
            m_AddDispatcherTimer.Tick += new EventHandler(AddDispatcherTimer_Tick);

            //更新应用定时器
            m_AppUpdateList = new List<AppInfo>();
            m_UpdateDispatcherTimer = new DispatcherTimer();
            m_UpdateDispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
            m_UpdateDispatcherTimer.Tick += new EventHandler(UpdateDispatcherTimer_Tick);

            //刷新应用图标定时器
            m_UpdateImageDispatcherTimer = new DispatcherTimer();
            // Ten-second delay before logo paths are refreshed after a list rebuild. The tick
            // stops the timer, so it fires once per start.
            m_UpdateImageDispatcherTimer.Interval = TimeSpan.FromSeconds(10);
            m_UpdateImageDispatcherTimer.Tick += new EventHandler(UpdateImageDispatcherTimer_Tick);

            //业务搜索信息同步定时器
            m_SyncSearchInfoDispatcherTimer = new DispatcherTimer();
            // Starts at once, so the first sync happens four hours after the view model is
            // created.
            m_SyncSearchInfoDispatcherTimer.Interval = TimeSpan.FromHours(4);
            m_SyncSearchInfoDispatcherTimer.Tick += new EventHandler(SyncSearchInfoDispatcherTimer_Tick);
            m_SyncSearchInfoDispatcherTimer.Start();
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BindCommand()
        {
            // The command groups are independent of one another; their order only decides creation
            // order.
            BindMain();
            BindUserManCommand();
            BingAcctManCommand();
            BindAppManCommand();
            BindEncryptManCommand();
        }

        private void BindMain()
        {
            // Commands whose work needs the cloud use CanConnectInternet as CanExecute; the local
            // ones always allow execution.
            SysSettinCommand = new RelayCommand(() => OpenSysSetting(), () =>
            {
                return true;
            });

            RefreshCommand = new RelayCommand(() => RefreshSystemInfor(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            OpenAppShopCommand = new RelayCommand(() => OpenAppShop(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            LoadedCommand = new RelayCommand(() => Loaded(), () =>
            {
                return true;
            });

            ClosingCommand = new RelayCommand(() => Closing(), () =>
            {
                return true;
            });

            ToRegisterTrialCommand = new RelayCommand(() => ToRegisterTrial(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            OpenReLoginCommand = new RelayCommand(() => OpenReLogin(), () =>
            {
                return true;
            });

            OpenCheckUpdateCommand = new RelayCommand(() => OpenCheckUpdate(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            CheckSSHStatusCommand = new RelayCommand(() => CheckSSHStatus(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            OpenAboutMeCommand = new RelayCommand(() => OpenAboutMe(), () =>
            {
                return true;
            });

            ToActiveCommand = new RelayCommand(() => ToActiveServer(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            ToAttestationCommand = new RelayCommand(() => ToAttestation(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            ToRefreshLicenseCommand = new RelayCommand(() => ToRefreshLicense(), () =>
            {
                return true;
            });

            ExitCommand = new RelayCommand(() => ExitServer(), () =>
            {
                return true;
            });

            ChangePCCommand = new RelayCommand(() => ChangePC(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            OpenUserClubCommand = new RelayCommand(() => OpenUserClub(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });

            OperationLogCommand = new RelayCommand(() => OperationLog(), () =>
            {
                return true;
            });

            this.MainTabSelectionChangedCommand = new RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>((arg) => MainTab_SelectionChanged(arg),
                                (arg) =>
                                {
                                    return true;
                                });
            // The expired-to-login command shares OpenReLogin with OpenReLoginCommand.
            this.ToExpToLoginCommand = new RelayCommand(() => OpenReLogin(), () =>
            {
                return true;
            });

            ToChangeLogoCommand = new RelayCommand(() => ToChangeLogo(), () =>
            {
                return true;
            });

            HelpCommand = new RelayCommand(() => OpenHelp(), () =>
            {
                return true;
            });

            SetOffLinePWDCommand = new RelayCommand(() => SetOffLinePWD(), () =>
            {
                return true;
            });
            ChangeEIDCommand = new RelayCommand(() => ChangeEID(), () =>
            {
                return m_mainHelper.CanConnectInternet();
            });
        }

        /// <summary>
        /// 初始化界面数据
        /// </summary>
        private void InitData()
        {
            // Called from Loaded on the UI thread before validation starts. It fills the header
            // and status bar, tidies app records, corrects account PIDs, downloads account files,
            // loads accounts and the backup schedule, and finally synchronises.
            EnterpriseNo = GUtility.EID;
            EnterpriseName = GUtility.OrgName;
            InitiaStatusBarInfor();
            this.m_mainHelper.DeleteInValidAppInfor();

            UpdateSamplePID();
            UpdateOfflineAcctPID();

            // The account file download runs before the account list is read.
            BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).AutoDownLoadAcctFile();
            RefreshAcctManInfoList();

            LoadAutoBackInfo();

            // The same synchronisation also runs when the system information is refreshed.
            GUtility.AutoSynchYZJ();
        }

        /// <summary>
        /// 刷新企业信息
        /// </summary>
        /// <returns></returns>
        private object RefreshSystemInfor()
        {
            try
            {
                string errMsg = string.Empty;

                // Synchronises first, then asks the cloud to refresh the organisation list for the
                // logged-in user ID.
                Dictionary<string, string> reqParam = new Dictionary<string, string>
                    {
                        { "Uid",GUtility.LoginUID }
                    };
                GUtility.AutoSynchYZJ();
                if (DRAVEZACloudPassOPT.RefOrgList(reqParam, out errMsg))
                    GUtility.ShowOKMessage("刷新成功！");
                else
                    GUtility.ShowErrorMessage("刷新失败！", errMsg);
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("RefreshSystemInfor-刷新异常：" + ex.Message);
            }

            return null;
        }

        private object OpenSysSetting()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_SYSSETTING);
            return null;
        }

        private object OpenHelp()
        {
            // The help key is chosen by the current tab name.
            string helpFile = BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).GetTabTipKey(m_curTabItemName);
            GUtility.ShowHelp(helpFile);
            return null;
        }

        private object SetOffLinePWD()
        {
            GUtility.WriteServerMgLog("Server-SetLocalPWD");
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_OFFLINEPWD);
            return null;
        }

        private object ToChangeLogo()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.CHANGELOGO_FILEDIALOG);
            return null;
        }
        /// <summary>
        /// 修改示例账套对应PID
        /// </summary>
        private void UpdateSamplePID()
        {
            // Skipped when PID is empty.
            if (!string.IsNullOrEmpty(GUtility.PID)) GUtility.PlatBizExtend.UpdateSamplePID();
        }
        /// <summary>
        /// 修改离线账套对应PID
        /// </summary>
        private void UpdateOfflineAcctPID()
        {
            // Skipped when PID is empty or already -2; otherwise the offline accounts are given
            // -2.
            if (!string.IsNullOrEmpty(GUtility.PID) && GUtility.PID != "-2") GUtility.PlatBizExtend.UpdateOfflineAcctPID("-2");
        }

        /// <summary>
        /// MainTabControl切换时，根据选择装入数据
        /// </summary>
        /// <returns></returns>
        private object MainTab_SelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so events from selectors inside the
            // tabs also arrive here. Only events whose source is the TabControl itself are
            // handled.
            if (!(e.Source is TabControl))
                return null;

            // The cast assumes that the items are TabItems. Their names select the case below and
            // are kept for F5, help and the temporary-license check.
            m_curTabItemName = ((TabItem)((TabControl)e.Source).SelectedItem).Name;
            switch (m_curTabItemName)
            {
                // Each case toggles the internet info area, loads that tab's data and sets the
                // register-account visibility.
                case "userMan":
                    {
                        ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_INTERNETINFO);
                        LoadUserManInfoList();
                        IsRegAcctVisi = Visibility.Collapsed;
                        break;
                    }
                case "encryptMan":
                    {
                        ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_INTERNETINFO);
                        LoadEncryptInfoList();
                        IsRegAcctVisi = Visibility.Collapsed;
                        break;
                    }
                case "appMan":
                    {
                        ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_INTERNETINFO);
                        LoadAppInfoList();
                        IsRegAcctVisi = Visibility.Collapsed;
                        break;
                    }
                case "acctMan":
                    {
                        ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_INTERNETINFO);
                        LoadAcctManInfoList();
                        // Only the account tab can show the register item, and never under
                        // experience authorization.
                        if (GUtility.SerAuth != ServAuthType.eExperience) IsRegAcctVisi = Visibility.Visible;
                        break;
                    }
                default:
                    break;

            }

            return null;
        }
        /// <summary>
        /// 显示服务器名称及IP
        /// </summary>
        private void InitiaStatusBarInfor()
        {
            // The IP is also stored in GUtility for other code besides the status bar.
            ServerPCName = "电脑名：" + GFunction.GetLocalHostName();
            GUtility.ServerIP = GFunction.GetIPAddress();
            ServerIP = "IP：" + GUtility.ServerIP;
        }

        /// <summary>
        /// 换机
        /// </summary>
        /// <returns></returns>
        private object ChangePC()
        {
            // After a successful cloud logout the local initialisation keys are removed, first
            // login is set and the server config is deleted before the application shuts down. A
            // failed logout changes nothing locally.
            if (GUtility.ShowQuestionMessage("是否确定更换？") != MessageBoxResult.Yes)
            {
                return null;
            }

            GUtility.WriteServerMgLog("Server-ChangePC");

            string errorMessage;
            string errorInfo;
            // The first out value is logged and shown as detail; the second is the error box
            // title.
            if (m_mainHelper.DRAVEZACloudOrgLogout(out errorMessage, out errorInfo))
            {
                DRAVEZAManagerPubDBDAL.RemoveDictionaryFromDB("OrgInitia");
                DRAVEZAManagerPubDBDAL.RemoveDictionaryFromDB("CPUID");
                App.SetFirstLogin();
                GUtility.DeleteServerCfg();
                FileOperatorDAL.WriteManageLog("更换服务器成功！");
                GUtility.WriteOparetionLog("更换服务器！");
                GUtility.ShowOKMessage("更换服务器成功，您可以在其它机器登录了！");
                GUtility.ShutDown(Application.Current, 7);
            }
            else
            {
                FileOperatorDAL.WriteManageLog(errorMessage);
                GUtility.ShowErrorMessage(errorInfo, errorMessage);
            }

            return null;
        }

        /// <summary>
        /// 更换企业号
        /// </summary>
        /// <returns></returns>
        private object ChangeEID()
        {
            // Changing the enterprise ID is refused while the connection service is valid for it.
            if (GUtility.IsYZJSerValid)
            {
                GUtility.ShowOKMessage("当前企业号已激活云之家服务，不允许更换！");
            }
            else
            {
                ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_CHANGEEID);
            }
            return null;
        }

        /// <summary>
        /// 跳转到正式注册界面
        /// </summary>

        private object ToRegisterTrial()
        {
            // The usage log entry is written before the registration view is requested.
            GUtility.WriteServerMgLog("Server-CommitTrial");
            ViewModelHelper.SendOpMessage(ViewModelMesAL.REGISTER_KCLOUDPASS);
            return null;
        }

        /// <summary>
        /// 处理视图发布的消息
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            // The MVVM Light Messenger delivers synchronously on the sender's thread, so these
            // cases can run on worker threads such as DoAddApp or ValidatePlatform.
            switch (msg.Notification)
            {
                case ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST:
                    // A rebuild replaces the whole collection and restarts the one-shot logo
                    // timer.
                    AppInfoList = m_mainHelper.InitiaAppInfoList(m_IsServiceStartOk, m_appLeaveDays, m_isProgessApp);
                    m_UpdateImageDispatcherTimer.Start();//刷新应用管理界面ICON图片路径
                    break;

                case ViewModelMesAL.UPDATE_TITLEVERSION://刷新标题授权类型
                    SetServAuthType();
                    break;

                case ViewModelMesAL.REFRESH_USERLIST://添加用户后，刷新用户列表
                    RefreshUserManInfoList();//刷新用户管理列表
                    break;
                case ViewModelMesAL.REFRESH_LOGINUSERLIST://重登录后，刷新登录到加密服务的用户列表信息
                    RefreshEncryptInfoList();
                    break;
                case ViewModelMesAL.REFRESH_SHIELD://监测到安全锁拔出后的操作
                    RefreshShield();
                    break;
            }
            return null;
        }

        /// <summary>
        /// 安全锁拨出后的刷新操作
        /// </summary>
        private void RefreshShield()
        {
            // Acts only when a key was recognised at login. If the platform reports that key as
            // removed, the application exits.
            if (!string.IsNullOrEmpty(GUtility.ShieldID))
            {
                if (GUtility.DoDeviceRemoved("客户端调用时校验"))
                    GUtility.ExitAppOnRemoveShield();
            }
        }

        /// <summary>
        /// 根据授权类型设置界面
        /// </summary>
        private void SetServAuthType()
        {
            // Connectivity is checked once and passed to the setter for the current authorization.
            // An authorization value not listed here changes nothing.
            bool isInternetOk = GUtility.IsConnectInternet();

            switch (GUtility.SerAuth)
            {
                case ServAuthType.ePirate:
                    SetPirate();
                    break;
                case ServAuthType.eGenuine:
                    SetGenuine(isInternetOk);
                    break;
                case ServAuthType.eTrial:
                    SetTrial(isInternetOk);
                    break;
                case ServAuthType.eExperience:
                    SetExperience();
                    break;
                case ServAuthType.eOverTime:
                    SetOverDate(isInternetOk);
                    break;
                case ServAuthType.eWhb:
                    SetWhbGenuine(isInternetOk);
                    break;
                case ServAuthType.eWhbOverTime:
                    SetWhbOverDate(isInternetOk);
                    break;
            }

        }

        /// <summary>
        /// 处理视图发布的消息
        /// </summary>
        /// <param name="msgObj"></param>
        private object OnNotificationMessage(NotificationMessage<Object> msgObj)
        {
            // The object content is the account that the backup view received when deletion was
            // chosen with a backup.
            switch (msgObj.Notification)
            {
                case ViewModelMesAL.DELETEACCT_AFTERDUP://备份账套成功后，删除账套
                    DoDeleteAcctAction(msgObj.Content);
                    break;
            }
            return null;
        }

        /// <summary>
        /// 处理视图发布的消息
        /// </summary>
        /// <param name="msg"></param>
        private object OnNotificationMessage(NotificationMessage<String> msg)
        {
            switch (msg.Notification)
            {
                // The chosen logo path is also saved in the database, so ValidatePlatform can
                // restore it at the next start.
                case ViewModelMesAL.CHANGELOGO_SETFILENAME:
                    EnterpriseLogoPath = msg.Content;
                    DRAVEZAManagerPubDBDAL.SetDictionaryToDB("LogoFileName", msg.Content);
                    break;
            }
            return null;
        }

        /// <summary>
        /// 引入许可
        /// </summary>
        /// <returns></returns>
        private object ToActiveServer()
        {
            // Calls ImportLicense directly on the UI thread, unlike ImportLicenseFile, and without
            // checking the key first. Its dispatcher Invoke then runs inline.
            ImportLicense();
            return null;
        }

        /// <summary>
        /// 加密管理刷新
        /// </summary>
        /// <returns></returns>
        private object ToRefreshLicense()
        {
            // Reloads the license and forces a re-login after a confirmed question; it is refused
            // while offline.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接蓝石云服务器异常，请检查您的网络！");
                return null;
            }

            if (GUtility.ShowQuestionMessage("加密管理刷新需要重新登录系统管理，是否继续？") == MessageBoxResult.Yes)
            {
                GUtility.RefreshSerLicense();
                OpenReLogin();
            }

            return null;
        }

        /// <summary>
        /// 认证
        /// </summary>
        /// <returns></returns>
        private object ToAttestation()
        {
            string errMsg, translateMsg;
            // Uses the same -1 signal as BindShield for a login user that has changed since login.
            string accessToken = DRAVEZACloudPassOPT.GetKingdeePassToken(GUtility.GetUserTokenParamDic(), out errMsg, out translateMsg);
            if (string.IsNullOrEmpty(accessToken))
            {
                FileOperatorDAL.WriteManageLog("打开认证界面失败，获取通行证Token失败：" + errMsg);
                GUtility.ShowErrorMessage("对不起，打开认证界面失败！", errMsg);
                return null;
            }

            if (accessToken == "-1")
            {
                // Returns false instead of null; the command wrapper ignores the value.
                GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！");
                return false;
            }

            // Single sign-on parameters. The returned URL is opened with GUtility.OpenURL, and an
            // empty URL is reported as a failure.
            Dictionary<String, String> CouldOneLoginParam = new Dictionary<string, string>()
                                                { { "Tid", GUtility.OrgID },
                                                  { "AccessToken", accessToken }                                                 
                                                };

            string cloudOneLoginUrl = DRAVEZACloudPassOPT.GetCloudOneLoginUrl(CouldOneLoginParam, out errMsg);
            if (string.IsNullOrEmpty(cloudOneLoginUrl))
            {
                FileOperatorDAL.WriteManageLog("打开认证界面失败：" + errMsg);
                GUtility.ShowErrorMessage("对不起，打开认证界面失败！", errMsg);
            }
            else
            {
                GUtility.OpenURL(cloudOneLoginUrl);
            }
            return null;
        }

        /// <summary>
        /// 操作日志
        /// </summary>
        /// <returns></returns>
        private object OperationLog()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.SHOW_OPERATIONLOG);
            return null;
        }

        /// <summary>
        /// 检测SSH状态
        /// </summary>
        /// <returns></returns>
        private object CheckSSHStatus()
        {
            GUtility.WriteServerMgLog("Server-CheckSSH");
            // A null KCnnService means the connection service was never started. The status is
            // then set to not started, and the user may start it through TOCHECK_STARTSSH.
            if (ViewModelHelper.KCnnService != null)
            {
                string status;
                // The first argument is passed to the status query as given.
                ViewModelHelper.KCnnService.GetIsSSHCnnOKStatus("1", out status);
                GUtility.OnSetKCnnServiceStatus(status);

                //开发模式的网络通道测试中返回的状态中带有的消息太长，提示格式需要处理一下
                string[] strTemp = status.Split('|');
                // Statuses have the form text|code; only the text is shown. Example: "text|200"
                // shows "text", and a value without | is shown whole. Text longer than 200
                // characters is shown as an error report.
                status = strTemp.GetLength(0) > 1 ? strTemp[0] : status;
                if (status.Length > 200)
                    GUtility.ShowErrorMessage("网络通道状态：网络通道检测出现异常", status);
                else
                    GUtility.ShowOKMessage("网络通道状态：" + status);
            }
            else
            {
                GUtility.OnSetKCnnServiceStatus("未启动|201");

                if (GUtility.ShowQuestionMessage("移动应用网络未启动，是否现在启动？") == MessageBoxResult.Yes)
                {
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.TOCHECK_STARTSSH);
                }
            }

            return null;
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        /// <returns></returns>
        private object ExitServer()
        {
            try
            {
                // NeedShutdown is cleared and NeedClose set before the main window closes.
                // ShutDown in finally runs whether or not a main window exists and even if Close
                // throws.
                GUtility.WriteServerMgLog("Server-Exit");

                if (Application.Current.MainWindow != null)
                {
                    GUtility.NeedShutdown = false;
                    GUtility.NeedClose = true;
                    Application.Current.MainWindow.Close();
                }
            }
            finally
            {
                GUtility.ShutDown(Application.Current, 8);
            }

            return null;
        }

        /// <summary>
        /// 检查升级
        /// </summary>
        /// <returns></returns>
        private object OpenCheckUpdate()
        {
            try
            {
                // The updater works on the current product ID and version number.
                AutoUpdater autoUpdater = new AutoUpdater(GUtility.DRAVEZAProductID, GUtility.BizProductInfo.VersionNo);
                autoUpdater.RunUpdateByUser();
                if (autoUpdater.NeedStopMainProc)
                {
                    FileOperatorDAL.WriteManageLog("退出：OpenCheckUpdate");
                    // Environment.Exit ends the process at once, so window closing events and the
                    // Closing cleanup do not run.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("OpenCheckUpdate-手动打开升级异常：" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 退出正在运行的服务,提示用户重新登录。1.强制退出应用服务 2.停止加密服务 
        /// </summary>
        /// <returns></returns>
        private object OpenReLogin()
        {
            // Stops the services and the product before the views are asked to show login and
            // close the main window. Several license flows finish here.
            GUtility.StopAllServices();
            GUtility.Exitprod();
            GUtility.WriteServerMgLog("Server-Exp-ToTrial");
            ViewModelHelper.SendOpMessage(ViewModelMesAL.OPEN_RELOGIN);
            ViewModelHelper.SendOpMessage(ViewModelMesAL.CLOSE_MAIN);
            return null;
        }

        /// <summary>
        /// 跳转到用户论坛
        /// </summary>
        private object OpenUserClub()
        {
            try
            {
                // The URL is built from the configured server address plus the product ID.
                GUtility.OpenURL(string.Format(Settings.Default.AppServerUrl + "/kisplus/jumptokdweibo.html?cmd=club&pid={0}", GUtility.DRAVEZAProductID));
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("OpenUserClub打开论坛异常：" + ex.Message);
            }
            return null;
        }

        /// <summary>
        ///应用商城
        /// </summary>
        private object OpenAppShop()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.OPEN_APPSHOP);
            return null;
        }

        /// <summary>
        ///关于我们
        /// </summary>
        private object OpenAboutMe()
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.OPEN_ABOUTME);
            return null;
        }

        /// <summary>
        /// 主界面Loaded
        /// </summary>
        /// <returns></returns>
        private object Loaded()
        {
            try
            {
                // With auto-login, the main window is hidden when the remembered-password setting
                // is empty or 1, and the auto-login flag is cleared so this happens only once.
                if (GUtility.SerAuth != ServAuthType.eExperience && GUtility.IsAutoLogin)
                {
                    string rememberLoginPwd = DRAVEZAManagerPubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
                    if (string.IsNullOrEmpty(rememberLoginPwd) || rememberLoginPwd == "1")
                        ViewModelHelper.SendOpMessage(ViewModelMesAL.HIDE_MAIN); //避免登录窗口和主窗口闪动
                    GUtility.IsAutoLogin = false;
                }

                // The platform's load hook runs before InitData reads any platform data.
                GUtility.PlatBizExtend.OnMainLoad();

                //初始化界面数据
                InitData();

                // Created lazily here because StartInnerServiceCommon and StartAllService use it
                // once validation has finished.
                if (GUtility.AllServiceSwitch == null) GUtility.AllServiceSwitch = new ServiceSwitch();

                if (GUtility.IsNotifyToShow) //启动时提示
                {
                    GUtility.IsNotifyToShow = false;

                    // An empty soft code means the product was not recognised, so the status bar
                    // asks for a restart instead of showing the connection status.
                    if (!string.IsNullOrEmpty(GUtility.BizProductInfo.SoftCode))
                        GUtility.OnSetKCnnServiceStatus(GUtility.SSHStatuMsg);
                    else
                        GUtility.OnSetMainStatusBarStatus("请关闭程序，重新打开程序！");
                }

                //加载（连接认证） 
                CallValidatePlatform();

                // Runs on the UI thread while validation continues on the pool thread.
                ShowSysVersion();
            }

            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("Loaded-主界面加载异常：" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 显示当前版本号
        /// </summary>
        private void ShowSysVersion()
        {
            string strCurVersion = string.Empty;
            try
            {
                AutoUpdater autoUpdater = new AutoUpdater(GUtility.DRAVEZAProductID, GUtility.BizProductInfo.VersionNo);
                strCurVersion = autoUpdater.GetCurrentVersion();
                strCurVersion = string.IsNullOrEmpty(strCurVersion) ? "版本：1.0.0.0" : string.Format("版本：{0}", strCurVersion);
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("ShowSysVersion-异常：" + ex.Message);
            }
            finally
            {
                ServerVersion = strCurVersion;
            }
        }

        /// <summary>
        /// 调用执行云平台授权验证(检测License，判断是否离线)
        /// </summary>
        private void CallValidatePlatform()
        {
            // Runs ValidatePlatform on a thread-pool thread, so Loaded returns at once.
            AsyncValidatePlatform asyncCall = new AsyncValidatePlatform(ValidatePlatform);
            asyncCall.BeginInvoke(new AsyncCallback(ValidatePlatformBackMethod), asyncCall);
        }

        /// <summary>
        /// 验证回调函数
        /// </summary>
        /// <param name="ar"></param>
        private void ValidatePlatformBackMethod(IAsyncResult ar)
        {

        }

        /// <summary>
        /// 执行产品授权验证(检测License，判断是否离线)
        /// </summary>
        private void ValidatePlatform()
        {
            // Runs on a worker thread. Experience mode only starts the inner service and sets its
            // logo. Otherwise it shows the loading state, picks the logo, reports connectivity,
            // loads license info and validates the platform; success leads to key checks and the
            // inner service start, which chains into the app download and StartAllService.
            bool isInternetOk = GUtility.IsConnectInternet();

            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_INTERNETINFO);
            // Experience mode skips license and platform validation altogether.
            if (GUtility.SerAuth == ServAuthType.eExperience)
            {
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_MAINLOADING);

                CallStartInnerService();
                EnterpriseLogoPath = WebAPICommon.SYS_PATH + "Images\\" + "EnterpriseLogo_Exp.png";
                ViewModelHelper.SendOpMessage("体验状态|200", ViewModelMesAL.UPDATESSH_INTERNETINFO);
                ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);
            }
            else
            {
                // The title shows a pending state until UPDATE_TITLEVERSION is sent at the end.
                SetLoading();
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_MAINLOADING);

                //根据设置
                string fileName = DRAVEZAManagerPubDBDAL.GetDictionaryFromDB("LogoFileName");
                // The saved logo is used if present, otherwise the common edition image.
                EnterpriseLogoPath = GUtility.NoNullString(fileName, WebAPICommon.SYS_PATH + "Images\\" + "EnterpriseLogo_Comm.png");

                if (isInternetOk)
                    ViewModelHelper.SendOpMessage("网络正常|200", ViewModelMesAL.UPDATESSH_INTERNETINFO);
                else
                {
                    ViewModelHelper.SendOpMessage("离线状态|201", ViewModelMesAL.UPDATESSH_INTERNETINFO);
                    ViewModelHelper.SendOpMessage("离线状态|201", ViewModelMesAL.UPDATESSH_STATUSBARTEXT);
                }

                string errMsg;
                // Tells whether license info was refreshed. It decides both the fallback to the
                // key's license and whether offline info is saved.
                bool refreshInfor = this.m_mainHelper.InitiaLicenseInfor(out errMsg);
                string strError = string.Empty;
                // A failed validation skips everything below and reports the error instead of
                // starting services.
                if (GUtility.IsPlatformValid(out strError))
                {
                    //线上进入主界面后，判断License中的安全锁是否被拨出
                    if (!string.IsNullOrEmpty(GUtility.ShieldID))
                    {
                        // A removed key ends the application at once and skips the rest of
                        // start-up.
                        if (GUtility.DoDeviceRemoved("进入主界面后"))
                        {
                            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                            GUtility.ExitAppOnRemoveShield();
                            return;
                        }
                    }

                    //产品正版验证成功之后，如果安全锁离线模式开启状态并且本地License为当前产品的Trial，将锁内发布的License写到本地。（激活当前产品后，无锁也可认证）
                    if (refreshInfor == false && GUtility.IsOffLineShield == true)
                    {
                        // The license stored on the key is tried only when no refresh happened and
                        // offline shield mode is on.
                        ReadShieldLicToLocal();
                    }

                    // Authorization values are written into the shared IniParam before
                    // CallStartInnerService, so the inner service receives them.
                    GUtility.IniParam.SerAuth = GUtility.GetRealSerAuthStatu();
                    GUtility.IniParam.PlatAuth = GetPlatAuth();

                    // Offline info is saved only after a license refresh.
                    if (refreshInfor) m_mainHelper.SaveOfflineInfor(true);

                    //处理安全锁情况
                    ControlShield(isInternetOk);

                    GUtility.ShowYZJServiceDateTip();
                    CallStartInnerService();//加密模块启动
                }
                else
                {
                    DoPlatFormError(strError);
                }
                ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);
            }

            // The activity log is sent only while connected, for every authorization type.
            if (isInternetOk)
                BehaviorLog.SendActiveLog(GUtility.DRAVEZAProductID, GUtility.BizProductInfo.VersionNo, GUtility.BizProductInfo.SerialNo, GUtility.BizProductInfo.SoftCode, GUtility.Version, GUtility.OrgID, GUtility.OrgName, (int)GUtility.SerAuth);
        }

        /// <summary>
        /// 处理安全锁情况
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void ControlShield(bool isInternetOk)
        {
            // Exceptions from either step are logged and do not stop start-up.
            try
            {
                //如果产品已激活，绑定过安全锁
                ShowUIByShield();

                //设置离线模式下的登录次数
                SetOffLineCount();
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("ControlShield-处理安全锁离线模式异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 显示安全锁相关界面
        /// </summary>
        private static void ShowUIByShield()
        {
            // Three cases: a bound product needs a present key with a matching ID, compared
            // ignoring case. An unbound genuine or maintenance product with a key present and
            // offline mode off is offered binding. Otherwise the bind button is hidden; the import
            // button follows offline mode alone.
            if (!string.IsNullOrEmpty(GUtility.BindShieldId))//如果产品已激活，绑定过安全锁
            {
                if (string.IsNullOrEmpty(GUtility.ShieldID))//安全锁ID为空
                {
                    // The loading overlay is hidden while the error box is up and shown again
                    // afterwards, because start-up continues.
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                    GUtility.ShowErrorMessage("对不起，产品未能识别到有效的安全锁！");
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_MAINLOADING);
                }
                else if (GUtility.BindShieldId.ToLower() != GUtility.ShieldID.ToLower())
                {
                    //绑定的安全锁ID与当前安全锁ID不匹配提示
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
                    GUtility.ShowErrorMessage("对不起，安全锁与当前产品不匹配！");
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_MAINLOADING);
                }
            }
            else if (!GUtility.IsOffLineShield && !string.IsNullOrEmpty(GUtility.ShieldID) && (GUtility.SerAuth == ServAuthType.eGenuine || GUtility.SerAuth == ServAuthType.eWhb))
            {
                // Shown only for an unbound product with a recognised key and without offline
                // mode.
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_BINDSHIELDBUTTON);
            }
            else
            {
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_BINDSHIELDBUTTON);
            }

            // The import button depends only on offline shield mode.
            if (GUtility.IsOffLineShield)
            {
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_IMPORTLIC_BUTTON);
            }
            else
            {
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_IMPORTLIC_BUTTON);
            }
        }

        /// <summary>
        /// 设置离线模式下的登录次数
        /// </summary>
        private void SetOffLineCount()
        {
            // Applies only to genuine and maintenance authorization and their expired states.
            if ((GUtility.SerAuth == ServAuthType.eGenuine ||
                GUtility.SerAuth == ServAuthType.eOverTime ||
                GUtility.SerAuth == ServAuthType.eWhbOverTime ||
                GUtility.SerAuth == ServAuthType.eWhb)
                )
            {
                // The remaining offline login counts are read and logged only when the login was
                // offline.
                if (GUtility.LoginInterType == InternetType.OffLine)
                {
                    int offLineCount;
                    if (GUtility.IsOffLineShield)
                    {
                        offLineCount = GUtility.GetOfflineLoginCountByShield();
                        FileOperatorDAL.WriteManageLog("安全锁离线模式离线登录剩余次数：" + offLineCount);
                    }

                    offLineCount = GUtility.GetOfflineLoginCountNoShield();
                    FileOperatorDAL.WriteManageLog("无安全锁离线模式离线登录剩余次数：" + offLineCount);
                }

                // A key whose ID equals the soft code shows the key icon.
                if (GUtility.ShieldID == GUtility.BizProductInfo.SoftCode)
                {
                    ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_SHIELDPNG);
                }
            }
        }

        /// <summary>
        /// 尝试使用锁内许可认证
        /// </summary>
        private void ReadShieldLicToLocal()
        {
            // Copies the license stored on the key to the local file, but only when the present
            // key matches the bound ID. On success the file hash is saved, the license reloaded
            // and offline info saved.
            if (string.IsNullOrEmpty(GUtility.ShieldID))
            {
                return;
            }

            // The IDs are compared ignoring case, and an unbound product never reads the key.
            if (!string.IsNullOrEmpty(GUtility.BindShieldId) && GUtility.BindShieldId.ToLower() == GUtility.ShieldID.ToLower())//安全锁ID与绑定的一致，离线才开去使用锁内许可验证
            {
                DateTime createDate = GUtility.BizProductInfo.CreateDate;//License创建时间
                DateTime lastCreateDate = GUtility.GetDateTimeDictionaryFromShield("LicCreateDate", true);//上次锁内创建时间
                // Reading is skipped for a local file older than the key's stored creation date,
                // for an empty path whose file is missing, and under trial. Example: local file
                // created on the third, key date on the fifth gives 3 < 5, so nothing is read; a
                // MinValue creation date never blocks the read.
                if (!((createDate != DateTime.MinValue && createDate < lastCreateDate)//当前License创建时间小于锁内创建时间，不执行读锁操作
                    || (string.IsNullOrEmpty(GUtility.BizProductInfo.LicenseFilePath) && !File.Exists(GUtility.BizProductInfo.LicenseFilePath))//License文件为空或不存在
                    || GUtility.SerAuth == ServAuthType.eTrial))//试用版不做执行读锁操作
                {
                    string oldLicFilePath = string.Empty;//记录当前License文件路径
                    // The ref argument receives the current license file path from the platform.
                    string shieldLicContent = GUtility.PlatBizExtend.ReadShieldLicValue(GUtility.ShieldType, ref oldLicFilePath);//获取锁内License
                    if (!string.IsNullOrEmpty(shieldLicContent))
                    {
                        GUtility.WriteLocalLicFile(GUtility.BizProductInfo.LicenseFilePath, shieldLicContent);
                        // The MD5 of the written file is stored under MyLResult right after
                        // writing, before the license is reloaded.
                        DRAVEZAManagerPubDBDAL.SetDictionaryToDB("MyLResult", GUtility.MD5FileString(GUtility.BizProductInfo.LicenseFilePath));
                        GUtility.RefreshSerLicense();
                        m_mainHelper.SaveOfflineInfor(false);
                        FileOperatorDAL.WriteManageLog("使用锁内许可成功！");
                    }
                }
            }
        }

        /// <summary>
        /// 安全锁离线模式下的授权
        /// </summary>
        /// <param name="offLineCount"></param>
        private void DoOfflineByShield(int offLineCount)
        {
            // At zero or fewer remaining offline logins the license is reloaded, the user is told
            // to reconnect or import, import is offered instead of binding, and the title is
            // refreshed.
            if (offLineCount <= 0)
            {
                GUtility.RefreshSerLicense();
                GUtility.ShowErrorMessage("离线登录次数已达上限，请连网重新登录或重新引入许可！");

                //隐藏绑定锁按钮并显示引入许可按钮
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_BINDSHIELDBUTTON);
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_IMPORTLIC_BUTTON);

                //刷新产品的授权类型 
                ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);
            }
        }

        /// <summary>
        /// 无安全锁离线模式下的授权
        /// </summary>
        /// <param name="offLineCount"></param>
        private void DoOfflineNoShield(int offLineCount)
        {
            // Same as the shield variant, except that both the bind and import buttons are hidden.
            if (offLineCount <= 0)
            {
                GUtility.RefreshSerLicense();
                GUtility.ShowErrorMessage("离线登录次数已达上限，请连网重新登录！");

                //隐藏绑定锁按钮及引入许可按钮
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_BINDSHIELDBUTTON);
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_IMPORTLIC_BUTTON);

                //刷新产品的授权类型 
                ViewModelHelper.SendOpMessage(ViewModelMesAL.UPDATE_TITLEVERSION);
            }
        }

        /// <summary>
        /// Returns a code string for IniParam.PlatAuth and sets GUtility.PlatAuth as a side effect.
        /// Example: Warn gives "4", OverTime and Break both give "5", and Normal gives "3".
        /// </summary>
        private string GetPlatAuth()
        {
            string platAuth = "3";

            // Only genuine and maintenance authorization query the mobile server authorization,
            // using the server date.
            if (GUtility.SerAuth == ServAuthType.eGenuine || GUtility.SerAuth == ServAuthType.eWhb)
            {
                PlatAuthType serviceAuthorize = GUtility.PlatBizExtend.CheckMobileServerAuth(GUtility.GetServerDate(true));
                GUtility.PlatAuth = serviceAuthorize;
                switch (serviceAuthorize)
                {
                    case PlatAuthType.OverTime:
                        platAuth = "5";
                        break;
                    case PlatAuthType.Warn:
                        platAuth = "4";
                        break;
                    case PlatAuthType.Normal:
                        platAuth = "3";
                        break;
                    case PlatAuthType.Break:
                        platAuth = "5";
                        break;
                }
            }
            else
            {
                // All other authorizations are treated as Normal and keep the default "3".
                GUtility.PlatAuth = PlatAuthType.Normal;
            }
            return platAuth;
        }

        /// <summary>
        /// Runs StartInnerService on a thread-pool thread; its callback continues the start-up
        /// chain.
        /// </summary>
        private bool CallStartInnerService()
        {
            AsyncStartInnerService asyncCall = new AsyncStartInnerService(StartInnerService);
            asyncCall.BeginInvoke(new AsyncCallback(StartInnerServiceBackMethod), asyncCall);
            return true;
        }

        private void StartInnerServiceBackMethod(IAsyncResult ar)
        {
            // A true result or an exception continues with the app download. The finally block
            // hides the loading overlay in every case, even though the download runs on.
            try
            {
                AsyncStartInnerService asyncCall = (AsyncStartInnerService)ar.AsyncState;
                if (asyncCall.EndInvoke(ar))
                {
                    CallDownLoadAllAppList();
                }
            }
            catch
            {
                CallDownLoadAllAppList();
            }
            finally
            {
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
            }
        }

        /// <summary>
        /// Rebuilds the app list and hides the overlay before the blocking error box, then logs the
        /// error.
        /// </summary>
        private void DoPlatFormError(string errMsg)
        {
            ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_MAINLOADING);
            GUtility.ShowErrorMessage("对不起，请先进行产品正版验证，系统管理无法使用！", errMsg);
            FileOperatorDAL.WriteManageLog("系统管理产品识别版权异常..." + errMsg);

        }

        private bool CallDownLoadAllAppList()
        {
            // While offline the download is never started, so StartAllService is not reached and
            // the app tab is not enabled by it.
            if (!GUtility.IsConnectInternet())
            {
                return true;
            }

            AsyncDownLoadAllAppList asyncCall = new AsyncDownLoadAllAppList(DownLoadAppList);
            asyncCall.BeginInvoke(new AsyncCallback(DownLoadListCallbackMethod), asyncCall);

            return true;
        }

        private bool DownLoadAppList()
        {
            // The app tab is disabled during the download and enabled again by StartAllService
            // afterwards.
            IsAppTabItemEnable = false;
            AppTabItemOpacity = 0.4;

            string errorMessage = string.Empty;
            bool isSuccess = true;

            try
            {
                List<StoreAppInfor> storeList;
                List<StoreAppInfor> serList;

                // Pushes are applied only after a successful call returning two non-null lists
                // with a non-empty store list: uninstall first, then install, then system apps.
                // The app list is rebuilt after the first two.
                if ((isSuccess = APIManagerEnter.DownLoadAllAppInfors(GUtility.OrgID, GUtility.DRAVEZAProductID, GUtility.BizProductInfo.VersionNo, GUtility.GetRealSerAuthStatu(), out storeList, out serList, out errorMessage)) && storeList != null && serList != null && storeList.Count > 0)
                {
                    APIManagerEnter.PatchPushShowUnInstall(GUtility.DRAVEZAProductID, storeList, serList, out errorMessage);
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);

                    APIManagerEnter.PatchPushInstall(GUtility.IniParam, storeList, serList, false, out errorMessage);
                    ViewModelHelper.SendOpMessage(ViewModelMesAL.REFRESHMAIN_LOCALAPPINFOLIST);

                    //初始化系统支撑应用（KIS特有的系统功能）
                    APIManagerEnter.PatchPushSysAppInstall(GUtility.IniParam, storeList, serList, false, out errorMessage);
                }

                // The update codes are refreshed regardless of the download result.
                GUtility.UpdateAppCodes = APIManagerEnter.RefreshUpdateAppCodes(GUtility.DRAVEZAProductID);
            }
            catch
            {
                isSuccess = false;
                FileOperatorDAL.WriteManageLog("DownLoadAppList-应用列表下载异常：" + errorMessage);
            }

            if (!isSuccess)
            {
                FileOperatorDAL.WriteManageLog("下载应用列表失败:" + errorMessage);
            }

            // Always returns true, so the callback always goes on to StartAllService.
            return true;
        }

        private void DownLoadListCallbackMethod(IAsyncResult ar)
        {
            try
            {
                // A true result or an exception both lead to StartAllService, which then runs on
                // the pool thread.
                AsyncDownLoadAllAppList asyncCall = (AsyncDownLoadAllAppList)ar.AsyncState;
                if (asyncCall.EndInvoke(ar))
                {
                    StartAllService();
                }
            }
            catch
            {
                StartAllService();
            }
        }

        /// <summary>
        /// 关闭定时器
        /// </summary>
        void TimerStop()
        {
            // Stops every timer that has been created; the app add and update queues are not
            // cleared.
            if (autoBackupAcctTimer != null)
            {
                autoBackupAcctTimer.Stop();
                autoBackupAcctTimer.IsEnabled = false;
            }
            if (m_UpdateImageDispatcherTimer != null)
            {
                m_UpdateImageDispatcherTimer.Stop();
                m_UpdateImageDispatcherTimer.IsEnabled = false;
            }
            if (m_UpdateDispatcherTimer != null)
            {
                m_UpdateDispatcherTimer.Stop();
                m_UpdateDispatcherTimer.IsEnabled = false;
            }
            if (m_SyncSearchInfoDispatcherTimer != null)
            {
                m_SyncSearchInfoDispatcherTimer.Stop();
                m_SyncSearchInfoDispatcherTimer.IsEnabled = false;
            }
            if (m_AddDispatcherTimer != null)
            {
                m_AddDispatcherTimer.Stop();
                m_AddDispatcherTimer.IsEnabled = false;
            }
        }
        /// <summary>
        /// 主界面关闭
        /// </summary>
        /// <returns></returns>
        private object Closing()
        {
            // Timers stop first so no tick runs against a closing view. Then the platform close
            // hook runs, the messenger is unregistered, and the locator drops this view model.
            TimerStop();
            GUtility.PlatBizExtend.OnMainClosed();

            // Each registration type from the constructor is removed separately.
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<String>>(this);
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.MainViewModel);

            return null;
        }

        #endregion

        #region 通过服务器授权状态设置界面属性
        /// <summary>
        /// 设置盗版产品的UI属性
        /// </summary>
        private void SetPirate()
        {
            // Disables every tab and hides the refresh and trial encryption panels. Menu items and
            // opacities are left as they were.
            TitleVerInfor = "(识别失败)";
            IsRefreshEncryVis = Visibility.Collapsed;
            VisiEncryptTrial = Visibility.Collapsed;
            IsUserTabItemEnable = false;
            IsEncryptTabItemEnable = false;
            IsAppTabItemEnable = false;
            IsAcctTabItemEnable = false;
            IsTabItemEnable = false;
        }

        /// <summary>
        /// 设置体验产品UI属性的设置
        /// </summary>
        private void SetExperience()
        {
            // The most restrictive setup: refresh, change-PC, activation and register items are
            // hidden, menus and tabs disabled and dimmed, the trial button shown, and the
            // connection status set to not started.
            TitleVerInfor = "(体验版)";
            IsRefreshVis = Visibility.Collapsed;
            IsChangePCItemVis = Visibility.Collapsed;
            IsRefreshEncryVis = Visibility.Collapsed;
            IsTrial = Visibility.Collapsed;
            IsActiveItemVis = Visibility.Collapsed;
            IsRegAcctVisi = Visibility.Collapsed;

            VisiEncryptTrial = Visibility.Visible;

            IsChangeEIDItemEnable = false;
            IsSysSettingItemEnable = false;
            IsClubItemEnable = false;
            IsMyCloudItemEnable = false;
            IsChKUpdateItemEnable = false;
            IsChKSSHItemEnable = false;
            IsUserTabItemEnable = false;
            IsEncryptTabItemEnable = false;
            IsAppTabItemEnable = false;
            IsAcctTabItemEnable = false;
            IsTabItemEnable = false;

            ChangeEIDItemOpacity = 0.4;
            SysSettingItemOpacity = 0.4;
            MyCloudItemOpacity = 0.4;
            ClubItemOpacity = 0.4;
            ChKUpdateItemOpacity = 0.4;
            ChKSSHItemOpacity = 0.4;
            AppTabItemOpacity = 0.4;
            EncryptTabItemOpacity = 0.4;
            AcctTabItemOpacity = 0.4;
            UserTabItemOpacity = 0.4;
            TabItemOpacity = 0.4;


            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_EID);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_ACTIVEBUTTON);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_TRIALBUTTON);
            // Guide type 0 belongs to experience, 1 to trial and 2 to genuine.
            if (BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).IsShowGuide())
                ShowGuide("0");
            GUtility.OnSetKCnnServiceStatus("未启动|201");
        }

        /// <summary>
        /// 设置试用产品的UI属性
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void SetTrial(bool isInternetOk)
        {
            // Encryption and account tabs are always enabled under trial. The cloud-dependent
            // items and the user and app tabs follow connectivity.
            TitleVerInfor = "(试用版)";
            VisiEncryptTrial = Visibility.Collapsed;
            IsRefreshEncryVis = Visibility.Collapsed;
            IsTrial = Visibility.Visible;
            IsChangePCItemVis = Visibility.Visible;

            IsEncryptTabItemEnable = true;
            IsAcctTabItemEnable = true;
            IsTabItemEnable = true;

            EncryptTabItemOpacity = 1;
            AcctTabItemOpacity = 1;

            // Online enables and offline disables the same group of items. Only the offline branch
            // changes opacities, so online items keep whatever opacity they already had.
            if (isInternetOk)
            {
                IsChangeEIDItemEnable = true;
                IsMyCloudItemEnable = true;
                IsClubItemEnable = true;
                IsChangePCItemEnable = true;
                IsChKUpdateItemEnable = true;
                IsChKSSHItemEnable = true;
                IsAppTabItemEnable = true;
                IsUserTabItemEnable = true;

                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;
            }
            else
            {
                IsChangeEIDItemEnable = false;
                IsMyCloudItemEnable = false;
                IsClubItemEnable = false;
                IsChangePCItemEnable = false;
                IsChKUpdateItemEnable = false;
                IsChKSSHItemEnable = false;
                IsAppTabItemEnable = false;
                IsUserTabItemEnable = false;

                ChangeEIDItemOpacity = 0.4;
                MyCloudItemOpacity = 0.4;
                ChKSSHItemOpacity = 0.4;
                ChKUpdateItemOpacity = 0.4;
                ChangePCItemOpacity = 0.4;
                UserTabItemOpacity = 0.4;
                AppTabItemOpacity = 0.4;
                ClubItemOpacity = 0.4;
            }

            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_EID);
            // The activation item and button are shown only while offline shield mode is off.
            if (!GUtility.IsOffLineShield)
            {
                IsActiveItemVis = Visibility.Visible;
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_ACTIVEBUTTON);
            }
            else
            {
                IsActiveItemVis = Visibility.Collapsed;
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_ACTIVEBUTTON);
            }

            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_TRIALBUTTON);

            // A specific cloud product ID, compared case-insensitively, shows the partner button.
            if (GUtility.CloudProId.ToUpper() == "S1S007S001")
                ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_PARTNERBUTTON);

            // Attestation status is queried only while connected, and without the date tip.
            if (isInternetOk) ShowAttestation(isInternetOk, false);
            if (BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).IsShowGuide())
                ShowGuide("1");
        }

        /// <summary>
        /// 设置正式产品的UI属性
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void SetGenuine(bool isInternetOk)
        {
            // Genuine adds guide type 2 and the service date tip. SetWhbGenuine shares the common
            // part but shows the partner button and no guide.
            SetGenuineCommon(isInternetOk, "(正式版)");

            if (BizCommonDAL.CreateIntance(GUtility.DRAVEZAProductID).IsShowGuide())
                ShowGuide("2");
            GUtility.ShowServiceDateTip();
        }

        /// <summary>
        /// 设置正式产品的UI属性(维护版)
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void SetWhbGenuine(bool isInternetOk)
        {
            // Maintenance edition: same UI as genuine plus the partner button, and no guide.
            SetGenuineCommon(isInternetOk, "(维护版)");
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_PARTNERBUTTON);
            GUtility.ShowServiceDateTip();
        }

        /// <summary>
        /// Shared by genuine and maintenance authorization; only the title text differs.
        /// </summary>
        private void SetGenuineCommon(bool isInternetOk, string titleVer)
        {
            TitleVerInfor = titleVer;
            // Collapses the license end date column to width 0; the expired states set it to 150.
            LicEndDateWidth = 0;
            IsRefreshEncryVis = Visibility.Visible;
            VisiEncryptTrial = Visibility.Visible;
            IsChangePCItemVis = Visibility.Visible;

            IsEncryptTabItemEnable = true;
            IsAcctTabItemEnable = true;
            IsTabItemEnable = true;

            EncryptTabItemOpacity = 1;
            AcctTabItemOpacity = 1;

            IsActiveItemVis = Visibility.Collapsed;
            IsTrial = Visibility.Collapsed;

            // Change-PC stays disabled for a product bound to a key even while online, and is
            // always disabled offline.
            if (isInternetOk)
            {
                IsChangeEIDItemEnable = true;
                IsMyCloudItemEnable = true;
                IsRefreshEncryItemEnable = true;
                IsClubItemEnable = true;
                IsChKUpdateItemEnable = true;
                IsChKSSHItemEnable = true;
                IsAppTabItemEnable = true;
                IsUserTabItemEnable = true;

                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;

                if (string.IsNullOrEmpty(GUtility.BindShieldId))
                {
                    IsChangePCItemEnable = true;
                }
                else
                {
                    IsChangePCItemEnable = false;
                    ChangePCItemOpacity = 0.4;
                }
            }
            else
            {
                IsChangeEIDItemEnable = false;
                IsMyCloudItemEnable = false;
                IsRefreshEncryItemEnable = false;
                IsClubItemEnable = false;
                IsChangePCItemEnable = false;
                IsChKUpdateItemEnable = false;
                IsChKSSHItemEnable = false;
                IsAppTabItemEnable = false;
                IsUserTabItemEnable = false;

                ChangeEIDItemOpacity = 0.4;
                MyCloudItemOpacity = 0.4;
                RefreshEncryOpacity = 0.4;
                ClubItemOpacity = 0.4;
                ChangePCItemOpacity = 0.4;
                ChKUpdateItemOpacity = 0.4;
                ChKSSHItemOpacity = 0.4;
                UserTabItemOpacity = 0.4;
                AppTabItemOpacity = 0.4;
            }

            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_EID);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_ACTIVEBUTTON);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_TRIALBUTTON);
            // Genuine states pass true so the attestation date tip can appear.
            if (isInternetOk) ShowAttestation(isInternetOk, true);
        }

        /// <summary>
        /// 设置正式产品License过期的UI属性
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void SetOverDate(bool isInternetOk)
        {
            // Expired genuine: the shared expired layout plus the service date tip.
            SetOverDateCommon(isInternetOk, "(正式版-已过期)");
            GUtility.ShowServiceDateTip();
        }

        /// <summary>
        /// 设置正式产品License过期的UI属性(维护版)
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void SetWhbOverDate(bool isInternetOk)
        {
            SetOverDateCommon(isInternetOk, "(维护版-已过期)");
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_PARTNERBUTTON);
            GUtility.ShowServiceDateTip();
        }

        /// <summary>
        /// Shared by the two expired states. It shows the license end date and the trial item and
        /// hides activation.
        /// </summary>
        private void SetOverDateCommon(bool isInternetOk, string titleVer)
        {
            TitleVerInfor = titleVer;
            // Width 150 makes room for the license end date in the layout.
            LicEndDateWidth = 150;
            VisiEncryptTrial = Visibility.Visible;
            IsTrial = Visibility.Visible;
            IsChangePCItemVis = Visibility.Visible;
            IsRefreshEncryVis = Visibility.Visible;
            IsActiveItemVis = Visibility.Collapsed;

            IsEncryptTabItemEnable = true;
            IsAcctTabItemEnable = true;
            IsTabItemEnable = true;

            EncryptTabItemOpacity = 1;
            AcctTabItemOpacity = 1;

            // Follows the same online and offline split as SetGenuineCommon, including the
            // key-bound rule for change-PC.
            if (isInternetOk)
            {
                IsChangeEIDItemEnable = true;
                IsMyCloudItemEnable = true; ;
                IsClubItemEnable = true; ;
                IsChKUpdateItemEnable = true;
                IsChKSSHItemEnable = true;
                IsAppTabItemEnable = true;
                IsUserTabItemEnable = true;

                UserTabItemOpacity = 1;
                AppTabItemOpacity = 1;

                if (string.IsNullOrEmpty(GUtility.BindShieldId))
                {
                    IsChangePCItemEnable = true;
                }
                else
                {
                    IsChangePCItemEnable = false;
                    ChangePCItemOpacity = 0.4;
                }
            }
            else
            {
                IsChangeEIDItemEnable = false;
                IsMyCloudItemEnable = false;
                IsClubItemEnable = false;
                IsChangePCItemEnable = false;
                IsChKUpdateItemEnable = false;
                IsChKSSHItemEnable = false;
                IsAppTabItemEnable = false;
                IsUserTabItemEnable = false;

                ChangeEIDItemOpacity = 0.4;
                MyCloudItemOpacity = 0.4;
                ChKSSHItemOpacity = 0.4;
                ChKUpdateItemOpacity = 0.4;
                ChangePCItemOpacity = 0.4;
                UserTabItemOpacity = 0.4;
                AppTabItemOpacity = 0.4;
                ClubItemOpacity = 0.4;
            }

            ViewModelHelper.SendOpMessage("", ViewModelMesAL.SHOW_EID);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_ACTIVEBUTTON);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_TRIALBUTTON);
            // Passes false, so no attestation date tip is shown for expired products.
            if (isInternetOk) ShowAttestation(isInternetOk, false);
        }

        /// <summary>
        /// 显示说明文件
        /// </summary>
        /// <param name="curGuideType"></param>
        private void ShowGuide(string curGuideType)
        {
            // Shows the guide when the stored guide type is empty or differs from the current one.
            // Example: stored 1 and current 2 shows it; stored 2 again does not. The type is not
            // written back here.
            string lastGuideType = DRAVEZAManagerPubDBDAL.GetDictionaryFromDB("GuideType");
            if (string.IsNullOrEmpty(lastGuideType) || lastGuideType != curGuideType)
                ViewModelHelper.SendOpMessage<object>("", ViewModelMesAL.SHOW_GUIDE);
        }

        #region 分拆部分
        /// <summary>
        /// 显示认证状态及失效信息
        /// </summary>
        /// <param name="isInternetOk"></param>
        private void ShowAttestation(bool isInternetOk, bool showTipMsg)
        {
            string orgName;
            // Stores the status globally and sends it to the view as text.
            int attStatus = GUtility.AttStatus = m_mainHelper.GetAttestationStatus(isInternetOk, out orgName);
            ViewModelHelper.SendOpMessage(attStatus.ToString(), ViewModelMesAL.SHOW_ATTESTATION);
            // Status 2 with a non-empty name replaces the enterprise name both globally and in the
            // header.
            if (attStatus == 2 && !string.IsNullOrEmpty(orgName))
            {
                EnterpriseName = GUtility.OrgName = orgName;
            }

            // The tip is only considered when the caller asks for it and the status is 0.
            if (showTipMsg && attStatus == 0)
            {
                DateTime activeDate;

                string lastActiveDateTime = DRAVEZAManagerPubDBDAL.GetDictionaryFromDB("ActiveDate");
                // The stored active date must parse and must not be in the past. The tip then
                // shows that date plus three months; example: a date ten days from now gives a tip
                // date three months and ten days from now.
                if (DateTime.TryParse(lastActiveDateTime, out activeDate) && activeDate >= DateTime.Now)
                {
                    lastActiveDateTime = activeDate.AddMonths(3).ToString("yyyy-MM-dd");
                    ViewModelHelper.SendOpMessage<object>(lastActiveDateTime, ViewModelMesAL.SHOW_ATTESTATIONTIP);
                }
            }
        }

        /// <summary>
        /// 设置装载时的UI属性
        /// </summary>
        private void SetLoading()
        {
            // Pending title and hidden trial and activation buttons until SetServAuthType applies
            // the real authorization.
            TitleVerInfor = "(确认中...)";
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_TRIALBUTTON);
            ViewModelHelper.SendOpMessage("", ViewModelMesAL.HIDE_ACTIVEBUTTON);
        }

        #endregion
        #endregion

        #region 主界面Tip提示相关

        /// <summary>
        /// The properties from here on are bound by the main window. Each setter ignores equal
        /// values and broadcasts the change through the messenger.
        /// </summary>
        public double MainWindowOpacity
        {
            get
            {
                return m_MainWindowOpacity;
            }
            set
            {
                if (m_MainWindowOpacity == value)
                {
                    return;
                }


                var oldValue = m_MainWindowOpacity;
                m_MainWindowOpacity = value;
                RaisePropertyChanged("MainWindowOpacity", oldValue, value, true);
            }
        }

        public double ChKSSHItemOpacity
        {
            get
            {
                return m_ChKSSHItemOpacity;
            }
            set
            {
                if (m_ChKSSHItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_ChKSSHItemOpacity;
                m_ChKSSHItemOpacity = value;
                RaisePropertyChanged("ChKSSHItemOpacity", oldValue, value, true);
            }
        }

        public bool IsChKSSHItemEnable
        {
            get
            {
                return m_IsChKSSHItemEnable;
            }
            set
            {
                if (m_IsChKSSHItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsChKSSHItemEnable;
                m_IsChKSSHItemEnable = value;
                RaisePropertyChanged("IsChKSSHItemEnable", oldValue, value, true);
            }
        }

        public double ChKUpdateItemOpacity
        {
            get
            {
                return m_ChKUpdateItemOpacity;
            }
            set
            {
                if (m_ChKUpdateItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_ChKUpdateItemOpacity;
                m_ChKUpdateItemOpacity = value;
                RaisePropertyChanged("ChKUpdateItemOpacity", oldValue, value, true);
            }
        }

        public bool IsChKUpdateItemEnable
        {
            get
            {
                return m_IsChKUpdateItemEnable;
            }
            set
            {
                if (m_IsChKUpdateItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsChKUpdateItemEnable;
                m_IsChKUpdateItemEnable = value;
                RaisePropertyChanged("IsChKUpdateItemEnable", oldValue, value, true);
            }
        }

        public double ChangePCItemOpacity
        {
            get
            {
                return m_ChangePCItemOpacity;
            }
            set
            {
                if (m_ChangePCItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_ChangePCItemOpacity;
                m_ChangePCItemOpacity = value;
                RaisePropertyChanged("ChangePCItemOpacity", oldValue, value, true);
            }
        }

        public bool IsMyCloudItemEnable
        {
            get
            {
                return m_IsMyCloudItemEnable;
            }
            set
            {
                if (m_IsMyCloudItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsMyCloudItemEnable;
                m_IsMyCloudItemEnable = value;
                RaisePropertyChanged("IsMyCloudItemEnable", oldValue, value, true);
            }
        }

        public double MyCloudItemOpacity
        {
            get
            {
                return m_MyCloudItemOpacity;
            }
            set
            {
                if (m_MyCloudItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_MyCloudItemOpacity;
                m_MyCloudItemOpacity = value;
                RaisePropertyChanged("MyCloudItemOpacity", oldValue, value, true);
            }
        }

        public bool IsClubItemEnable
        {
            get
            {
                return m_IsClubItemEnable;
            }
            set
            {
                if (m_IsClubItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsClubItemEnable;
                m_IsClubItemEnable = value;
                RaisePropertyChanged("IsClubItemEnable", oldValue, value, true);
            }
        }

        public double ClubItemOpacity
        {
            get
            {
                return m_ClubItemOpacity;
            }
            set
            {
                if (m_ClubItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_ClubItemOpacity;
                m_ClubItemOpacity = value;
                RaisePropertyChanged("ClubItemOpacity", oldValue, value, true);
            }
        }

        public bool IsChangePCItemEnable
        {
            get
            {
                return m_IsChangePCItemEnable;
            }
            set
            {
                if (m_IsChangePCItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsChangePCItemEnable;
                m_IsChangePCItemEnable = value;
                RaisePropertyChanged("IsChangePCItemEnable", oldValue, value, true);
            }
        }

        public double TabItemOpacity
        {
            get
            {
                return m_TabItemOpacity;
            }
            set
            {
                if (m_TabItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_TabItemOpacity;
                m_TabItemOpacity = value;
                RaisePropertyChanged("TabItemOpacity", oldValue, value, true);
            }
        }

        /// <summary>
        /// Starts dimmed at 0.4. DownLoadAppList dims it again during downloads, and
        /// StartAllService restores 1.
        /// </summary>
        public double AppTabItemOpacity
        {
            get
            {
                return m_AppTabItemOpacity;
            }
            set
            {
                if (m_AppTabItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_AppTabItemOpacity;
                m_AppTabItemOpacity = value;
                RaisePropertyChanged("AppTabItemOpacity", oldValue, value, true);
            }
        }

        public double AcctTabItemOpacity
        {
            get
            {
                return m_AcctTabItemOpacity;
            }
            set
            {
                if (m_AcctTabItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_AcctTabItemOpacity;
                m_AcctTabItemOpacity = value;
                RaisePropertyChanged("AcctTabItemOpacity", oldValue, value, true);
            }
        }

        public double UserTabItemOpacity
        {
            get
            {
                return m_UserTabItemOpacity;
            }
            set
            {
                if (m_UserTabItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_UserTabItemOpacity;
                m_UserTabItemOpacity = value;
                RaisePropertyChanged("UserTabItemOpacity", oldValue, value, true);
            }
        }

        public double EncryptTabItemOpacity
        {
            get
            {
                return m_EncryptTabItemOpacity;
            }
            set
            {
                if (m_EncryptTabItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_EncryptTabItemOpacity;
                m_EncryptTabItemOpacity = value;
                RaisePropertyChanged("EncryptTabItemOpacity", oldValue, value, true);
            }
        }

        /// <summary>
        /// Starts false. It is disabled during the app download and enabled by StartAllService or
        /// by the Set* methods when online.
        /// </summary>
        public bool IsAppTabItemEnable
        {
            get
            {
                return m_IsAppTabItemEnable;
            }
            set
            {
                if (m_IsAppTabItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsAppTabItemEnable;
                m_IsAppTabItemEnable = value;
                RaisePropertyChanged("IsAppTabItemEnable", oldValue, value, true);
            }
        }

        public bool IsAcctTabItemEnable
        {
            get
            {
                return m_IsAcctTabItemEnable;
            }
            set
            {
                if (m_IsAcctTabItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsAcctTabItemEnable;
                m_IsAcctTabItemEnable = value;
                RaisePropertyChanged("IsAcctTabItemEnable", oldValue, value, true);
            }
        }

        public bool IsUserTabItemEnable
        {
            get
            {
                return m_IsUserTabItemEnable;
            }
            set
            {
                if (m_IsUserTabItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsUserTabItemEnable;
                m_IsUserTabItemEnable = value;
                RaisePropertyChanged("IsUserTabItemEnable", oldValue, value, true);
            }
        }

        public bool IsEncryptTabItemEnable
        {
            get
            {
                return m_IsEncryptTabItemEnable;
            }
            set
            {
                if (m_IsEncryptTabItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsEncryptTabItemEnable;
                m_IsEncryptTabItemEnable = value;
                RaisePropertyChanged("IsEncryptTabItemEnable", oldValue, value, true);
            }
        }

        public Visibility IsChangePCItemVis
        {
            get
            {
                return m_IsChangePCItemVis;
            }
            set
            {
                if (m_IsChangePCItemVis == value)
                {
                    return;
                }


                var oldValue = m_IsChangePCItemVis;
                m_IsChangePCItemVis = value;
                RaisePropertyChanged("IsChangePCItemVis", oldValue, value, true);
            }
        }

        public bool IsSysSettingItemEnable
        {
            get
            {
                return m_IsSysSettingItemEnable;
            }
            set
            {
                if (m_IsSysSettingItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsSysSettingItemEnable;
                m_IsSysSettingItemEnable = value;
                RaisePropertyChanged("IsSysSettingItemEnable", oldValue, value, true);
            }
        }

        public double SysSettingItemOpacity
        {
            get
            {
                return m_SysSettingItemOpacity;
            }
            set
            {
                if (m_SysSettingItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_SysSettingItemOpacity;
                m_SysSettingItemOpacity = value;
                RaisePropertyChanged("SysSettingItemOpacity", oldValue, value, true);
            }
        }

        public bool IsTabItemEnable
        {
            get
            {
                return m_IsTabItemEnable;
            }
            set
            {
                if (m_IsTabItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsTabItemEnable;
                m_IsTabItemEnable = value;
                RaisePropertyChanged("IsTabItemEnable", oldValue, value, true);
            }
        }

        /// <summary>
        /// Collapsed at first. It is made visible for experience, genuine and expired states, and
        /// collapsed for trial and pirate.
        /// </summary>
        public Visibility VisiEncryptTrial
        {
            get
            {
                return m_VisiEncryptTrial;
            }
            set
            {
                if (m_VisiEncryptTrial == value)
                {
                    return;
                }


                var oldValue = m_VisiEncryptTrial;
                m_VisiEncryptTrial = value;
                RaisePropertyChanged("VisiEncryptTrial", oldValue, value, true);
            }
        }

        public Visibility IsRefreshEncryVis
        {
            get
            {
                return m_IsRefreshEncryVis;
            }
            set
            {
                if (m_IsRefreshEncryVis == value)
                {
                    return;
                }


                var oldValue = m_IsRefreshEncryVis;
                m_IsRefreshEncryVis = value;
                RaisePropertyChanged("IsRefreshEncryVis", oldValue, value, true);
            }
        }

        public Visibility IsRefreshVis
        {
            get
            {
                return m_IsRefreshVis;
            }
            set
            {
                if (m_IsRefreshVis == value)
                {
                    return;
                }


                var oldValue = m_IsRefreshVis;
                m_IsRefreshVis = value;
                RaisePropertyChanged("IsRefreshVis", oldValue, value, true);
            }
        }

        public bool IsRefreshEncryItemEnable
        {
            get
            {
                return m_IsRefreshEncryItemEnable;
            }
            set
            {
                if (m_IsRefreshEncryItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsRefreshEncryItemEnable;
                m_IsRefreshEncryItemEnable = value;
                RaisePropertyChanged("IsRefreshEncryItemEnable", oldValue, value, true);
            }
        }

        public double RefreshEncryOpacity
        {
            get
            {
                return m_RefreshEncryOpacity;
            }
            set
            {
                if (m_RefreshEncryOpacity == value)
                {
                    return;
                }


                var oldValue = m_RefreshEncryOpacity;
                m_RefreshEncryOpacity = value;
                RaisePropertyChanged("RefreshEncryOpacity", oldValue, value, true);
            }
        }

        public Visibility IsTrial
        {
            get
            {
                return m_IsTrial;
            }
            set
            {
                if (m_IsTrial == value)
                {
                    return;
                }


                var oldValue = m_IsTrial;
                m_IsTrial = value;
                RaisePropertyChanged("IsTrial", oldValue, value, true);
            }
        }

        public string ServerPCName
        {
            get
            {
                return m_ServerPCName;
            }
            set
            {
                if (m_ServerPCName == value)
                {
                    return;
                }


                var oldValue = m_ServerPCName;
                m_ServerPCName = value;
                RaisePropertyChanged("ServerPCName", oldValue, value, true);
            }
        }

        /// <summary>
        /// 0 hides the license end date column; the expired states set 150.
        /// </summary>
        public int LicEndDateWidth
        {
            get
            {
                return m_LicEndDateWidth;
            }
            set
            {
                if (m_LicEndDateWidth == value)
                {
                    return;
                }


                var oldValue = m_LicEndDateWidth;
                m_LicEndDateWidth = value;
                RaisePropertyChanged("LicEndDateWidth", oldValue, value, true);
            }
        }

        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                if (m_ServerIP == value)
                {
                    return;
                }


                var oldValue = m_ServerIP;
                m_ServerIP = value;
                RaisePropertyChanged("ServerIP", oldValue, value, true);
            }
        }

        public string ServerVersion
        {
            get
            {
                return m_ServerVersion;
            }
            set
            {
                if (m_ServerVersion == value)
                {
                    return;
                }


                var oldValue = m_ServerVersion;
                m_ServerVersion = value;
                RaisePropertyChanged("ServerVersion", oldValue, value, true);
            }
        }

        /// <summary>
        /// Title suffix chosen by SetServAuthType, or the pending text from SetLoading.
        /// </summary>
        public string TitleVerInfor
        {
            get
            {
                return m_TitleVerInfor;
            }
            set
            {
                if (m_TitleVerInfor == value)
                {
                    return;
                }


                var oldValue = m_TitleVerInfor;
                m_TitleVerInfor = value;
                RaisePropertyChanged("TitleVerInfor", oldValue, value, true);
            }
        }

        public string LeaveServieDay
        {
            get
            {
                return m_LeaveServieDay;
            }
            set
            {
                if (m_LeaveServieDay == value)
                {
                    return;
                }


                var oldValue = m_LeaveServieDay;
                m_LeaveServieDay = value;
                RaisePropertyChanged("LeaveServieDay", oldValue, value, true);
            }
        }

        public bool IsChangeEIDItemEnable
        {
            get
            {
                return m_IsChangeEIDItemEnable;
            }
            set
            {
                if (m_IsChangeEIDItemEnable == value)
                {
                    return;
                }


                var oldValue = m_IsChangeEIDItemEnable;
                m_IsChangeEIDItemEnable = value;
                RaisePropertyChanged("IsChangeEIDItemEnable", oldValue, value, true);
            }
        }

        public double ChangeEIDItemOpacity
        {
            get
            {
                return m_ChangeEIDItemOpacity;
            }
            set
            {
                if (m_ChangeEIDItemOpacity == value)
                {
                    return;
                }


                var oldValue = m_ChangeEIDItemOpacity;
                m_ChangeEIDItemOpacity = value;
                RaisePropertyChanged("ChangeEIDItemOpacity", oldValue, value, true);
            }
        }

        /// <summary>
        /// 醒目标题
        /// </summary>
        public string TitleDes
        {
            // Computed on every read without change notification, so it shows BizProductInfo.Name
            // as it was when the binding first read it.
            get
            {
                return GUtility.BizProductInfo.Name + "-系统管理";
            }
        }

        public string WindowTitle
        {
            get
            {
                // Also computed on read without notification.
                return App.GetMainTitle();
            }
        }

        /// <summary>
        /// 企业号
        /// </summary>
        public string EnterpriseNo
        {
            // Set from the enterprise ID in InitData.
            get
            {
                return m_EnterpriseNo;
            }
            set
            {
                if (m_EnterpriseNo == value)
                {
                    return;
                }


                var oldValue = m_EnterpriseNo;
                m_EnterpriseNo = value;
                RaisePropertyChanged("EnterpriseNo", oldValue, value, true);
            }
        }

        /// <summary>
        /// 企业名称
        /// </summary>
        public string EnterpriseName
        {
            get
            {
                return m_EnterpriseName;
            }
            set
            {
                if (m_EnterpriseName == value)
                {
                    return;
                }


                var oldValue = m_EnterpriseName;
                m_EnterpriseName = value;
                RaisePropertyChanged("EnterpriseName", oldValue, value, true);
            }
        }

        /// <summary>
        /// Written from the worker thread in ValidatePlatform as well as from the logo
        /// notification. The setter raises the change either way.
        /// </summary>
        public string EnterpriseLogoPath
        {
            get
            {
                return m_EnterpriseLogoPath;
            }
            set
            {
                if (m_EnterpriseLogoPath == value)
                {
                    return;
                }


                var oldValue = m_EnterpriseLogoPath;
                m_EnterpriseLogoPath = value;
                RaisePropertyChanged("EnterpriseLogoPath", oldValue, value, true);
            }
        }
        #endregion


    }
}
