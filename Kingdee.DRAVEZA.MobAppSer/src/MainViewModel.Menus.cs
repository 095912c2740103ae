/*
 * Holds bindable state for the main window. This covers enable flags, opacity values and
 * Visibility values for menu items, tab items and refresh buttons, plus server, version, title and
 * enterprise text. Each settable property returns early when the new value equals the stored
 * field; otherwise it stores the value and raises PropertyChanged with the old and new values and
 * broadcast set to true, which in MVVM Light also sends a PropertyChangedMessage through the
 * messenger. Enable flags and their opacity values are separate properties, and no setter changes
 * another property. TitleDes and WindowTitle are computed on each read and raise no notification.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using Kingdee.DRAVEZA.MobWeb.Entity;
using System.ServiceProcess;
using System.Windows.Threading;
using H.NotifyIcon;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class MainViewModel : ParentViewModel
    {
        /// <summary>
        /// Signature for a method that takes triggerChanged and forceRefresh flags and returns
        /// nothing; as a delegate type it supports both Invoke and BeginInvoke.
        /// </summary>
        public delegate void AsyncRefreshEncrypt(bool triggerChanged, bool forceRefresh);
        /// <summary>
        /// Being static, a lock taken on this object excludes callers across every MainViewModel
        /// instance, not just one.
        /// </summary>
        static object mLockMe = new object();
        /// <summary>
        /// Static and starting at 0, so its value is shared by all instances and survives the
        /// creation of a new MainViewModel.
        /// </summary>
        static int mRunStopAppPrevCheckStatus = 0;

        #region 菜单状态控制

        #region 菜单属性

        /// <summary>
        /// Compared with exact double equality. Setting 0.5 twice raises once, but values that
        /// differ only by rounding, such as 0.1 + 0.2 and 0.3, count as a change and raise.
        /// </summary>
        public double ChKUpdateItemOpacity
        {
            get { return m_ChKUpdateItemOpacity; }
            set
            {
                if (m_ChKUpdateItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_ChKUpdateItemOpacity;
                m_ChKUpdateItemOpacity = value;
                RaisePropertyChanged(() => ChKUpdateItemOpacity, oldValue, value, true);
            }

        }
        /// <summary>
        /// Paired by name with ChKUpdateItemOpacity, but changing one leaves the other as it was.
        /// </summary>
        public bool IsChKUpdateItemEnable
        {
            get { return m_IsChKUpdateItemEnable; }
            set
            {
                if (m_IsChKUpdateItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsChKUpdateItemEnable;
                m_IsChKUpdateItemEnable = value;
                RaisePropertyChanged(() => IsChKUpdateItemEnable, oldValue, value, true);
            }

        }

        /// <summary>
        /// The expression () =&gt; IsMyOrderItemEnable supplies the raised name, so renaming the
        /// property keeps the notification in step without a string literal to edit; the backing
        /// field here is m_MyOrderItemEnable, without the Is prefix.
        /// </summary>
        public bool IsMyOrderItemEnable
        {
            get { return m_MyOrderItemEnable; }
            set
            {
                if (m_MyOrderItemEnable == value)
                {
                    return;
                }
                var oldValue = m_MyOrderItemEnable;
                m_MyOrderItemEnable = value;
                RaisePropertyChanged(() => IsMyOrderItemEnable, oldValue, value, true);
            }

        }

        /// <summary>
        /// The setter stores any double without clamping, while WPF's Opacity treats its meaningful
        /// range as 0.0 to 1.0.
        /// </summary>
        public double MyOrderItemOpacity
        {
            get { return m_MyOrderItemOpacity; }
            set
            {
                if (m_MyOrderItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_MyOrderItemOpacity;
                m_MyOrderItemOpacity = value;
                RaisePropertyChanged(() => MyOrderItemOpacity, oldValue, value, true);
            }

        }
        /// <summary>
        /// Shares its name stem with IsChangePCItemEnable and IsChangePCItemVis; the three values
        /// are stored and raised independently.
        /// </summary>
        public double ChangePCItemOpacity
        {
            get { return m_ChangePCItemOpacity; }
            set
            {
                if (m_ChangePCItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_ChangePCItemOpacity;
                m_ChangePCItemOpacity = value;
                RaisePropertyChanged(() => ChangePCItemOpacity, oldValue, value, true);
            }
        }
        /// <summary>
        /// ChangeCloud likewise has separate opacity, enable and Visibility properties, and none of
        /// their setters touches another.
        /// </summary>
        public double ChangeCloudItemOpacity
        {
            get { return m_ChangeCloudItemOpacity; }
            set
            {
                if (m_ChangeCloudItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_ChangeCloudItemOpacity;
                m_ChangeCloudItemOpacity = value;
                RaisePropertyChanged(() => ChangeCloudItemOpacity, oldValue, value, true);
            }
        }
        /// <summary>
        /// Because the raise is broadcast, any messenger recipient registered for
        /// PropertyChangedMessage&lt;bool&gt; sees this change in addition to the binding.
        /// </summary>
        public bool IsMyCloudItemEnable
        {
            get { return m_IsMyCloudItemEnable; }
            set
            {
                if (m_IsMyCloudItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsMyCloudItemEnable;
                m_IsMyCloudItemEnable = value;
                RaisePropertyChanged(() => IsMyCloudItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// Raises only its own name; IsMyCloudItemEnable is not raised again when the opacity
        /// changes.
        /// </summary>
        public double MyCloudItemOpacity
        {
            get { return m_MyCloudItemOpacity; }
            set
            {
                if (m_MyCloudItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_MyCloudItemOpacity;
                m_MyCloudItemOpacity = value;
                RaisePropertyChanged(() => MyCloudItemOpacity, oldValue, value, true);
            }

        }
        /// <summary>
        /// Setting true when the value is already true raises nothing, so bindings see only real
        /// transitions.
        /// </summary>
        public bool IsClubItemEnable
        {
            get { return m_IsClubItemEnable; }
            set
            {
                if (m_IsClubItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsClubItemEnable;
                m_IsClubItemEnable = value;
                RaisePropertyChanged(() => IsClubItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// Holds the opacity for the Club item independently of IsClubItemEnable, and this setter
        /// never touches the flag.
        /// </summary>
        public double ClubItemOpacity
        {
            get { return m_ClubItemOpacity; }
            set
            {
                if (m_ClubItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_ClubItemOpacity;
                m_ClubItemOpacity = value;
                RaisePropertyChanged(() => ClubItemOpacity, oldValue, value, true);
            }
        }

        /// <summary>
        /// A bool flag compared by value, so repeated assignments of the same state raise nothing.
        /// </summary>
        public bool IsChangePCItemEnable
        {
            get { return m_IsChangePCItemEnable; }
            set
            {
                if (m_IsChangePCItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsChangePCItemEnable;
                m_IsChangePCItemEnable = value;
                RaisePropertyChanged(() => IsChangePCItemEnable, oldValue, value, true);
            }

        }

        /// <summary>
        /// Raised without touching IsChangeCloudItemVis, so enabling the item does not make it
        /// visible.
        /// </summary>
        public bool IsChangeCloudItemEnable
        {
            get { return m_IsChangeCloudItemEnable; }
            set
            {
                if (m_IsChangeCloudItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsChangeCloudItemEnable;
                m_IsChangeCloudItemEnable = value;
                RaisePropertyChanged(() => IsChangeCloudItemEnable, oldValue, value, true);
            }
        }
        /// <summary>
        /// Opacity for the general tab; its enable flag, IsTabItemEnable, is declared further down.
        /// </summary>
        public double TabItemOpacity
        {
            get { return m_TabItemOpacity; }
            set
            {
                if (m_TabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_TabItemOpacity;
                m_TabItemOpacity = value;
                RaisePropertyChanged(() => TabItemOpacity, oldValue, value, true);
            }
        }
        /// <summary>
        /// The App, Acct, User and Encrypt tabs each have an opacity here and an enable flag below,
        /// eight independent properties in all.
        /// </summary>
        public double AppTabItemOpacity
        {
            get { return m_AppTabItemOpacity; }
            set
            {
                if (m_AppTabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_AppTabItemOpacity;
                m_AppTabItemOpacity = value;
                RaisePropertyChanged(() => AppTabItemOpacity, oldValue, value, true);
            }
        }
        public double AcctTabItemOpacity
        {
            get { return m_AcctTabItemOpacity; }
            set
            {
                if (m_AcctTabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_AcctTabItemOpacity;
                m_AcctTabItemOpacity = value;
                RaisePropertyChanged(() => AcctTabItemOpacity, oldValue, value, true);
            }
        }
        public double UserTabItemOpacity
        {
            get { return m_UserTabItemOpacity; }
            set
            {
                if (m_UserTabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_UserTabItemOpacity;
                m_UserTabItemOpacity = value;
                RaisePropertyChanged(() => UserTabItemOpacity, oldValue, value, true);
            }
        }
        public double EncryptTabItemOpacity
        {
            get { return m_EncryptTabItemOpacity; }
            set
            {
                if (m_EncryptTabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_EncryptTabItemOpacity;
                m_EncryptTabItemOpacity = value;
                RaisePropertyChanged(() => EncryptTabItemOpacity, oldValue, value, true);
            }
        }

        /// <summary>
        /// The enable flags for those four tabs; each raises PropertyChanged only for its own name.
        /// </summary>
        public bool IsAppTabItemEnable
        {
            get { return m_IsAppTabItemEnable; }
            set
            {
                if (m_IsAppTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsAppTabItemEnable;
                m_IsAppTabItemEnable = value;
                RaisePropertyChanged(() => IsAppTabItemEnable, oldValue, value, true);
            }

        }
        public bool IsAcctTabItemEnable
        {
            get { return m_IsAcctTabItemEnable; }
            set
            {
                if (m_IsAcctTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsAcctTabItemEnable;
                m_IsAcctTabItemEnable = value;
                RaisePropertyChanged(() => IsAcctTabItemEnable, oldValue, value, true);
            }

        }
        public bool IsUserTabItemEnable
        {
            get { return m_IsUserTabItemEnable; }
            set
            {
                if (m_IsUserTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsUserTabItemEnable;
                m_IsUserTabItemEnable = value;
                RaisePropertyChanged(() => IsUserTabItemEnable, oldValue, value, true);
            }

        }
        public bool IsEncryptTabItemEnable
        {
            get { return m_IsEncryptTabItemEnable; }
            set
            {
                if (m_IsEncryptTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsEncryptTabItemEnable;
                m_IsEncryptTabItemEnable = value;
                RaisePropertyChanged(() => IsEncryptTabItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// The Wisdom tab's flag is declared after the other tab flags but follows the same
        /// pattern.
        /// </summary>
        public bool IsWisdomTabItemEnable
        {
            get { return m_IsWisdomTabItemEnable; }
            set
            {
                if (m_IsWisdomTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsWisdomTabItemEnable;
                m_IsWisdomTabItemEnable = value;
                RaisePropertyChanged(() => IsWisdomTabItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// Opacity paired by name with IsWisdomTabItemEnable; neither setter changes the other.
        /// </summary>
        public double WisdomTabItemOpacity
        {
            get { return m_WisdomTabItemOpacity; }
            set
            {
                if (m_WisdomTabItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_WisdomTabItemOpacity;
                m_WisdomTabItemOpacity = value;
                RaisePropertyChanged(() => WisdomTabItemOpacity, oldValue, value, true);
            }
        }
        /// <summary>
        /// Visibility has three values, Visible, Hidden and Collapsed. Switching between Hidden and
        /// Collapsed counts as a change and raises, even though both hide the element.
        /// </summary>
        public Visibility IsChangePCItemVis
        {
            get { return m_IsChangePCItemVis; }
            set
            {
                if (m_IsChangePCItemVis == value)
                {
                    return;
                }
                var oldValue = m_IsChangePCItemVis;
                m_IsChangePCItemVis = value;
                RaisePropertyChanged(() => IsChangePCItemVis, oldValue, value, true);
            }

        }
        /// <summary>
        /// Compared as an enum value, so the equality check is a plain value comparison.
        /// </summary>
        public Visibility IsChangeCloudItemVis
        {
            get { return m_IsChangeCloudItemVis; }
            set
            {
                if (m_IsChangeCloudItemVis == value)
                {
                    return;
                }
                var oldValue = m_IsChangeCloudItemVis;
                m_IsChangeCloudItemVis = value;
                RaisePropertyChanged(() => IsChangeCloudItemVis, oldValue, value, true);
            }

        }
        /// <summary>
        /// Settings item enable flag, stored and raised on its own.
        /// </summary>
        public bool IsSysSettingItemEnable
        {
            get { return m_IsSysSettingItemEnable; }
            set
            {
                if (m_IsSysSettingItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsSysSettingItemEnable;
                m_IsSysSettingItemEnable = value;
                RaisePropertyChanged(() => IsSysSettingItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// Opacity paired by name with IsSysSettingItemEnable, raised on its own.
        /// </summary>
        public double SysSettingItemOpacity
        {
            get { return m_SysSettingItemOpacity; }
            set
            {
                if (m_SysSettingItemOpacity == value)
                {
                    return;
                }
                var oldValue = m_SysSettingItemOpacity;
                m_SysSettingItemOpacity = value;
                RaisePropertyChanged(() => SysSettingItemOpacity, oldValue, value, true);
            }
        }
        public bool IsTabItemEnable
        {
            get { return m_IsTabItemEnable; }
            set
            {
                if (m_IsTabItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsTabItemEnable;
                m_IsTabItemEnable = value;
                RaisePropertyChanged(() => IsTabItemEnable, oldValue, value, true);
            }

        }
        /// <summary>
        /// Holds a Visibility, not a bool, so bindings assign Visible, Hidden or Collapsed.
        /// </summary>
        public Visibility VisiEncryptMainButton
        {
            get { return m_VisiEncryptMainButton; }
            set
            {
                if (m_VisiEncryptMainButton == value)
                {
                    return;
                }
                var oldValue = m_VisiEncryptMainButton;
                m_VisiEncryptMainButton = value;
                RaisePropertyChanged(() => VisiEncryptMainButton, oldValue, value, true);
            }
        }

        /// <summary>
        /// IsRefreshEncryVis and IsRefreshVis are two separate Visibility values, and setting one
        /// never changes the other.
        /// </summary>
        public Visibility IsRefreshEncryVis
        {
            get { return m_IsRefreshEncryVis; }
            set
            {
                if (m_IsRefreshEncryVis == value)
                {
                    return;
                }
                var oldValue = m_IsRefreshEncryVis;
                m_IsRefreshEncryVis = value;
                RaisePropertyChanged(() => IsRefreshEncryVis, oldValue, value, true);
            }

        }
        public Visibility IsRefreshVis
        {
            get { return m_IsRefreshVis; }
            set
            {
                if (m_IsRefreshVis == value)
                {
                    return;
                }
                var oldValue = m_IsRefreshVis;
                m_IsRefreshVis = value;
                RaisePropertyChanged(() => IsRefreshVis, oldValue, value, true);
            }

        }
        /// <summary>
        /// Pairs by name with RefreshEncryOpacity; both are raised on their own.
        /// </summary>
        public bool IsRefreshEncryItemEnable
        {
            get { return m_IsRefreshEncryItemEnable; }
            set
            {
                if (m_IsRefreshEncryItemEnable == value)
                {
                    return;
                }
                var oldValue = m_IsRefreshEncryItemEnable;
                m_IsRefreshEncryItemEnable = value;
                RaisePropertyChanged(() => IsRefreshEncryItemEnable, oldValue, value, true);
            }
        }

        /// <summary>
        /// Stores any double; no range check is made before raising.
        /// </summary>
        public double RefreshEncryOpacity
        {
            get { return m_RefreshEncryOpacity; }
            set
            {
                if (m_RefreshEncryOpacity == value)
                {
                    return;
                }
                var oldValue = m_RefreshEncryOpacity;
                m_RefreshEncryOpacity = value;
                RaisePropertyChanged(() => RefreshEncryOpacity, oldValue, value, true);
            }
        }
        /// <summary>
        /// Despite its name, this holds a Visibility, not a bool, so whatever sets it passes a
        /// Visibility value.
        /// </summary>
        public Visibility IsTrial
        {
            get { return m_IsTrial; }
            set
            {
                if (m_IsTrial == value)
                {
                    return;
                }
                var oldValue = m_IsTrial;
                m_IsTrial = value;
                RaisePropertyChanged(() => IsTrial, oldValue, value, true);
            }

        }
        #endregion
        #endregion

        #region 属性

        /// <summary>
        /// String == compares by value, so assigning an equal string from another source raises
        /// nothing, while switching between null and empty counts as a change.
        /// </summary>
        public string ServerPCName
        {
            get { return m_ServerPCName; }
            set
            {
                if (m_ServerPCName == value)
                {
                    return;
                }
                var oldValue = m_ServerPCName;
                m_ServerPCName = value;
                RaisePropertyChanged(() => ServerPCName, oldValue, value, true);
            }
        }
        /// <summary>
        /// Kept as text; the setter does no parsing or validation of the address.
        /// </summary>
        public string ServerIP
        {
            get { return m_ServerIP; }
            set
            {
                if (m_ServerIP == value)
                {
                    return;
                }
                var oldValue = m_ServerIP;
                m_ServerIP = value;
                RaisePropertyChanged(() => ServerIP, oldValue, value, true);
            }
        }
        /// <summary>
        /// Plain version text compared by value before raising.
        /// </summary>
        public string ServerVersion
        {
            get { return m_ServerVersion; }
            set
            {
                if (m_ServerVersion == value)
                {
                    return;
                }
                var oldValue = m_ServerVersion;
                m_ServerVersion = value;
                RaisePropertyChanged(() => ServerVersion, oldValue, value, true);
            }
        }
        /// <summary>
        /// Title version text, independent of ServerVersion; setting one does not update the other.
        /// </summary>
        public string TitleVerInfor
        {
            get { return m_TitleVerInfor; }
            set
            {
                if (m_TitleVerInfor == value)
                {
                    return;
                }
                var oldValue = m_TitleVerInfor;
                m_TitleVerInfor = value;
                RaisePropertyChanged(() => TitleVerInfor, oldValue, value, true);
            }
        }
        /// <summary>
        /// Held as a string, so whatever sets it formats any day count before assigning it.
        /// </summary>
        public string LeaveServieDay
        {
            get { return m_LeaveServieDay; }
            set
            {
                if (m_LeaveServieDay == value)
                {
                    return;
                }
                var oldValue = m_LeaveServieDay;
                m_LeaveServieDay = value;
                RaisePropertyChanged(() => LeaveServieDay, oldValue, value, true);
            }

        }
        /// <summary>
        /// Computed on every read from display text 0 and the product name. With no setter it never
        /// raises PropertyChanged, so the view sees a change only when it reads the property again.
        /// </summary>
        public string TitleDes
        {
            get
            {
                return string.Format(GUtility.DisText(0), EncryptGUtility.BizProductInfo.Name);
            }
        }
        /// <summary>
        /// Calls GUtility.GetMainTitle on every read and, like TitleDes, raises no change
        /// notification.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return GUtility.GetMainTitle();
            }
        }
        /// <summary>
        /// These three setters use an early return without braces but behave the same as the
        /// properties above.
        /// </summary>
        public string EnterpriseNo
        {
            get { return m_EnterpriseNo; }
            set
            {
                if (m_EnterpriseNo == value)
                    return;
                var oldValue = m_EnterpriseNo;
                m_EnterpriseNo = value;
                RaisePropertyChanged(() => EnterpriseNo, oldValue, value, true);
            }
        }

        public string EnterpriseName
        {
            get { return m_EnterpriseName; }
            set
            {
                if (m_EnterpriseName == value)
                    return;
                var oldValue = m_EnterpriseName;
                m_EnterpriseName = value;
                RaisePropertyChanged(() => EnterpriseName, oldValue, value, true);
            }
        }

        /// <summary>
        /// Stores only the path text; nothing here checks that a file exists at that path.
        /// </summary>
        public string EnterpriseLogoPath
        {
            get { return m_EnterpriseLogoPath; }
            set
            {
                if (m_EnterpriseLogoPath == value)
                    return;
                var oldValue = m_EnterpriseLogoPath;
                m_EnterpriseLogoPath = value;
                RaisePropertyChanged(() => EnterpriseLogoPath, oldValue, value, true);
            }

        }
        #endregion
    }
}
