/*
 * Holds the license-management part of the main view model: visibility flags and lists bound by
 * the view, the RelayCommands created in BindEncryptManCommand, and the handlers for a clicked
 * license group and for forbidding or enabling a bound device. The backing fields are static, so
 * every MainViewModel instance reads and writes the same lists and flags. A group click stores the
 * selected license's max site count, which ToMainEqEnable later checks against the number of
 * enabled devices. Device updates go to PubDBDAL and, on success, reload both the binding list and
 * the license info list.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Newtonsoft.Json.Linq;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 系统管理主窗体ViewModel--第三次改版--授权管理
    /// </summary>
    public partial class MainViewModel : ParentViewModel
    {
        #region 绑定属性

        /// <summary>
        /// Static backing fields: a value set through one instance is what every other instance
        /// returns, but the change event is raised only by the instance that set it.
        /// </summary>
        private static Visibility m_ShowTrial = Visibility.Collapsed;
        private static Visibility m_ShowRegular = Visibility.Visible;

        //增加允许展示不同的授权列表
        public Visibility ShowTrial
        {
            get { return m_ShowTrial; }
            set
            {
                if (m_ShowTrial == value)
                {
                    return;
                }

                var oldValue = m_ShowTrial;
                m_ShowTrial = value;

                // The last argument true makes MVVM Light also broadcast a PropertyChangedMessage
                // with the old and new values through its Messenger.
                RaisePropertyChanged("ShowTrial", oldValue, value, true);
            }
        }

        //增加允许展示不同的授权列表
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

                // The raised name must stay "ShowmRegular" to match the property, or bindings to
                // it won't refresh.
                RaisePropertyChanged("ShowmRegular", oldValue, value, true);
            }
        }

        /// <summary>
        /// These static lists start empty and are shared by all instances; each setter swaps the
        /// whole collection and raises the change under the name constant the bindings use.
        /// </summary>
        private static ObservableCollection<EncryptTrialInfo> m_EncryptTrialInfoList = new ObservableCollection<EncryptTrialInfo>();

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

        private static ObservableCollection<EncryptRegularInfo> m_EncryptRegularInfoList = new ObservableCollection<EncryptRegularInfo>();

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

        private static ObservableCollection<EncryptLogonInfo> m_EncryptLoginInfoList = new ObservableCollection<EncryptLogonInfo>();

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

        /// <summary>
        /// Filled for a single-item license group and set to null for a group with several items.
        /// </summary>
        private static ObservableCollection<EncryptBindUserEqInfo> m_LicEqBindInforList = new ObservableCollection<EncryptBindUserEqInfo>();

        public ObservableCollection<EncryptBindUserEqInfo> LicEqBindInforList
        {
            get { return m_LicEqBindInforList; }
            set
            {
                if (m_LicEqBindInforList == value)
                {
                    return;
                }

                var oldValue = m_LicEqBindInforList;
                m_LicEqBindInforList = value;

                RaisePropertyChanged(LicEqBindInforListPropertyName, oldValue, value, true);
            }
        }

        #endregion

        #region 命令绑定

        /// <summary>
        /// Command properties stay null until BindEncryptManCommand assigns them; the private
        /// setters keep the view from replacing them.
        /// </summary>
        public RelayCommand F5RefreshEncryptCommand { get; private set; }

        public RelayCommand EncryptRefreshCommand { get; private set; }

        //用户强制注销
        public RelayCommand<EncryptLogonInfo> EncryptForceCancelCommand { get; private set; }

        public RelayCommand ImportTempLicenseCommand { get; private set; }

        public RelayCommand ToImportLicenseCommand { get; private set; }

        public RelayCommand ToBindShieldCommand { get; private set; }

        public RelayCommand ToMainRenewServiceCommand { get; private set; }

        public RelayCommand ToMainRenewRentCommand { get; private set; }

        public RelayCommand ToMainBtnMainNewBuyCommand { get; private set; }


        public RelayCommand ToMainAddStationCommand { get; private set; }

        public RelayCommand ToMainAddUserCommand { get; private set; }

        public RelayCommand<EncryptRegularInfo> ToSubRenewCommand { get; private set; }

        public RelayCommand<EncryptRegularInfo> ToSubAddCommand { get; private set; }

        public RelayCommand<EncryptRegularInfo> ToSubTryoutCommand { get; private set; }

        public RelayCommand<EncryptRegularInfo> ToSubBuyEncryptCommand { get; private set; }

        public RelayCommand<SelectionChangedEventArgs> RegularSelectionChangedCommand { get; private set; }

        public RelayCommand<EncryptBindUserEqInfo> ToEqForbiddenCommand { get; private set; }

        public RelayCommand<EncryptBindUserEqInfo> ToMainEqEnableCommand { get; private set; }

        public RelayCommand<EncryptBindUserEqInfo> ToMainEqDeleteCommand { get; private set; }

        public RelayCommand<CollectionViewGroup> ToClickGroupItemCommand { get; private set; }

        public RelayCommand MyOrderCommand { get; private set; }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BindEncryptManCommand()
        {
            // Commands without a CanExecute delegate are always enabled. The import and bind
            // commands ask CanImportTemp, CanImport and CanBindShield, and the buy, renew and add
            // commands ask IsInternetOk.
            F5RefreshEncryptCommand = new RelayCommand(() =>
            {
                F5RefreshEncryptInfoList();
            });

            EncryptRefreshCommand = new RelayCommand(() =>
            {
                BtnRefreshEncryptInfoList();
            });

            EncryptForceCancelCommand = new RelayCommand<EncryptLogonInfo>((arg) =>
            {
                EncryptForceCancel(arg);
            });

            ImportTempLicenseCommand = new RelayCommand(() =>
            {
                ImportTempLicenseFile();
            }, () => CanImportTemp());

            ToImportLicenseCommand = new RelayCommand(() =>
            {
                ImportLicenseFile();
            }, () => CanImport());

            ToBindShieldCommand = new RelayCommand(() =>
            {
                BindShield();
            }, () => CanBindShield());

            ToMainBtnMainNewBuyCommand = new RelayCommand(() =>
            {
                MainNewBuy();
            }, () => IsInternetOk());

            // Renew service and renew rent run the same MainRenewServiceOrRent, just as add
            // station and add user both run MainAddStationOrUser.
            ToMainRenewServiceCommand = new RelayCommand(() =>
            {
                MainRenewServiceOrRent();
            }, () => IsInternetOk());

            ToMainRenewRentCommand = new RelayCommand(() =>
            {
                MainRenewServiceOrRent();
            }, () => IsInternetOk());

            ToMainAddStationCommand = new RelayCommand(() =>
            {
                MainAddStationOrUser();
            }, () => IsInternetOk());

            ToMainAddUserCommand = new RelayCommand(() =>
            {
                MainAddStationOrUser();
            }, () => IsInternetOk());

            ToSubRenewCommand = new RelayCommand<EncryptRegularInfo>((arg) =>
            {
                SubRenew(arg);
            }, (arg) => IsInternetOk());

            ToSubAddCommand = new RelayCommand<EncryptRegularInfo>((arg) =>
            {
                SubAdd(arg);
            }, (arg) => IsInternetOk());

            ToSubTryoutCommand = new RelayCommand<EncryptRegularInfo>((arg) =>
            {
                SubTryout(arg);
            }, (arg) => IsInternetOk());

            ToSubBuyEncryptCommand = new RelayCommand<EncryptRegularInfo>((arg) =>
            {
                SubBuyEncrypt(arg);
            }, (arg) => IsInternetOk());

            RegularSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) =>
           {
               RegularSelectionChanged(arg);
           });

            ToEqForbiddenCommand = new RelayCommand<EncryptBindUserEqInfo>((arg) =>
            {
                ToEqForbidden(arg);
            });

            ToMainEqEnableCommand = new RelayCommand<EncryptBindUserEqInfo>((arg) =>
           {
               ToMainEqEnable(arg);
           });

            ToMainEqDeleteCommand = new RelayCommand<EncryptBindUserEqInfo>((arg) =>
            {
                ToMainEqDelete(arg);
            });

            ToClickGroupItemCommand = new RelayCommand<CollectionViewGroup>((arg) =>
            {
                ToClickGroupItem(arg);
            });

            MyOrderCommand = new RelayCommand(() =>
            {
                // My orders uses m_mainHelper.CanConnectInternet rather than IsInternetOk.
                ToShowMyOrder();
            }, () => m_mainHelper.CanConnectInternet());
        }

        /// <summary>
        /// The CanExecute check of the buy, renew and add commands, run when their button is
        /// clicked; with no connection it shows the message box and returns false.
        /// </summary>
        private bool IsInternetOk()
        {
            if (!GUtility.IsConnectInternet())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(491));
                return false;
            }
            return true;
        }

        private void ToShowMyOrder()
        {
            DealBuyCommon("2000", "2", "", "", "");
        }

        private void ToClickGroupItem(CollectionViewGroup arg)
        {
            if (arg == null)
            {
                return;
            }
            //检索绑定设备信息列表
            if (arg.Items.Count == 0)
            {
                return;
            }
            // The group's first item decides the branch: types "1", "7" and "8" send
            // SHOW_LSTENCRYPTLOGININFOR, and any other type goes to the device-binding path.
            EncryptRegularInfo ERInfo = arg.Items[0] as EncryptRegularInfo;
            if (ERInfo.ERItemType != "1" && ERInfo.ERItemType != "7" && ERInfo.ERItemType != "8")
            {
                // Only a group holding exactly one license shows its device bindings; a group with
                // several clears LicEqBindInforList instead. The ID, max site count and sub
                // license number are stored before the refresh.
                if (arg.Items.Count == 1)
                {
                    m_SeletedEncryptID = ERInfo.ID;
                    if (!string.IsNullOrEmpty(ERInfo.MaxSiteCount))
                    {
                        // An empty MaxSiteCount keeps the previous m_SeletedMaxCount; a
                        // non-numeric one makes int.Parse throw.
                        m_SeletedMaxCount = int.Parse(ERInfo.MaxSiteCount);
                    }
                    m_SeletedSubLicSNO = ERInfo.SubLicSNO;
                    RefreshLicEqBindInforList();
                    GUtility.SendOpMessage<string>("", "SHOW_LSTLICEQBINDINFOR");
                }
                else { LicEqBindInforList = null; }
            }
            else
            {
                GUtility.SendOpMessage<string>("", "SHOW_LSTENCRYPTLOGININFOR");
            }
            //取消选中事件
            GUtility.SendOpMessage<string>("", "CLEAR_SELECTED");

            // The ID and sub license number are cleared after use, but m_SeletedMaxCount is kept
            // because ToMainEqEnable checks it later.
            m_SeletedEncryptID = "";
            m_SeletedSubLicSNO = "";
        }

        /// <summary>
        /// 禁用
        /// </summary>
        /// <param name="arg"></param>
        private void ToEqForbidden(EncryptBindUserEqInfo arg)
        {
            string errMsg = string.Empty;
            // The flag "1" marks the binding forbidden; on success the binding list and the
            // license info list are reloaded, otherwise the error text is shown.
            if (PubDBDAL.UpdateEquipmentBindForbiddenByID(arg.BindID, "1", out errMsg))
            {
                RefreshLicEqBindInforList();
                RefreshEncryptInfoList(false, true, "4");
            }
            else
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(343), errMsg);
            }
        }

        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="arg"></param>
        private void ToMainEqEnable(EncryptBindUserEqInfo arg)
        {
            // Counts bindings whose EqForbidden is "0" and refuses once the count reaches the max
            // from the last group click. Example: a max of 3 with 3 enabled shows the message;
            // with 2 enabled the update to "0" goes ahead.
            int enableCount = 0;
            foreach (EncryptBindUserEqInfo item in m_LicEqBindInforList)
            {
                if (item.EqForbidden == "0")
                {
                    enableCount++;
                }
            }
            if (m_SeletedMaxCount <= enableCount)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(344));
                return;
            }
            string errMsg = string.Empty;
            if (PubDBDAL.UpdateEquipmentBindForbiddenByID(arg.BindID, "0", out errMsg))
            {
                RefreshLicEqBindInforList();
                RefreshEncryptInfoList(false, true, "3");
            }
            else
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(345), errMsg);
            }
        }
        #endregion
    }
}
