/*
 * Lets the user choose which organization to log in to from the global admin record's organization
 * list. LoadedCommand clears the global selected ID, sorts the shared list in place and copies it
 * into LoginOrgInfoList for binding. Selection changes write the chosen TID and secret into global
 * state. Confirming or double-clicking then fetches that organization's product list on a
 * thread-pool thread. When the fetch finishes or fails, the view is closed and DO_AFTER_CHECKLOGIN
 * is sent.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class SelectLoginOrgViewModel : ParentViewModel
    {

        public SelectLoginOrgViewModel()
        {
            BingCommand();
        }


        #region 属性

        private ObservableCollection<OrgEntity> m_LoginOrgInfoList = new ObservableCollection<OrgEntity>();
        public ObservableCollection<OrgEntity> LoginOrgInfoList
        {
            get { return m_LoginOrgInfoList; }
            set
            {
                if (m_LoginOrgInfoList == value)
                    return;
                var oldValue = m_LoginOrgInfoList;
                m_LoginOrgInfoList = value;
                RaisePropertyChanged<ObservableCollection<OrgEntity>>("LoginOrgInfoList", oldValue, value, true);
            }
        }

        #endregion

        #region 命令

        private void Loaded()
        {
            // Cleared first so a selection left from an earlier visit cannot satisfy CanComfirm.
            GUtility.SelOrgID = "";
            LoadOrgInfoList();
        }

        private void LoadOrgInfoList()
        {
            ObservableCollection<OrgEntity> tempOrgList = new ObservableCollection<OrgEntity>();

            // Both sorts change the global list in place; after the second, higher OrgStatus
            // values come first.
            GUtility.AdminOrgInfor.OrgList.Sort(delegate(OrgEntity x, OrgEntity y) { return x.OrgName.CompareTo(y.OrgName); });
            GUtility.AdminOrgInfor.OrgList.Sort(delegate(OrgEntity x, OrgEntity y) { return y.OrgStatus.CompareTo(x.OrgStatus); });
            foreach (OrgEntity org in GUtility.AdminOrgInfor.OrgList)
            {
                // The bound items are new objects carrying five fields, so changes to displayed
                // items do not reach the global list.
                tempOrgList.Add(new OrgEntity() { OrgName = org.OrgName, TID = org.TID, EID = org.EID, OrgStatus = org.OrgStatus, OrgSecret = org.OrgSecret });
            }
            // A new collection is assigned rather than the old one refilled, which raises the
            // change notification for the binding.
            LoginOrgInfoList = tempOrgList;
        }


        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }


        public RelayCommand SelectComfirmCommand
        {
            get;
            private set;
        }

        public RelayCommand<MouseButtonEventArgs> LoginOrgDoubleClickCommand
        {
            get;
            private set;
        }

        public RelayCommand<SelectionChangedEventArgs> LoginOrgSelectionChangedCommand
        {
            get;
            private set;
        }

        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        #endregion

        private void BingCommand()
        {
            LoadedCommand = new RelayCommand(() => Loaded());
            // The confirm button goes through CanComfirm; the double-click path does not.
            SelectComfirmCommand = new RelayCommand(() => CallSelectComfirm(), () => CanComfirm());
            LoginOrgDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>((arg) => LoginOrgList_MouseDoubleClick(arg));
            LoginOrgSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((arg) => LoginOrg_SelectionChanged(arg));
            ClosingCommand = new RelayCommand(() =>
            {
                BeforeClosing();
                SimpleIoc.Default.Unregister<SelectLoginOrgViewModel>();
            });
        }

        #region 选择组织，确定
        private void LoginOrg_SelectionChanged(SelectionChangedEventArgs e)
        {
            // Source is cast directly to ListBox; when the selection becomes null, the previous
            // SelOrgID and OrgSecret stay in place.
            object item = ((ListBox)e.Source).SelectedItem;
            if (item != null)
            {
                OrgEntity org = item as OrgEntity;
                GUtility.SelOrgID = org.TID;
                GUtility.OrgSecret = org.OrgSecret;
            }
        }

        private void LoginOrgList_MouseDoubleClick(MouseButtonEventArgs e)
        {
            ListBox listBox = e.Source as ListBox;
            if (null != listBox && listBox.SelectedItem != null)
            {
                GUtility.WriteServerMgLog("Server-OrgSelect");//选择组织埋点
                OrgEntity org = listBox.SelectedItem as OrgEntity;
                GUtility.SelOrgID = org.TID;
                GUtility.OrgSecret = org.OrgSecret;
                // Called directly, skipping CanComfirm; SelOrgID was just set to the
                // double-clicked item's TID.
                CallSelectComfirm();
            }
        }

        private void SelectComfirm()
        {
            GUtility.SendOpMessage("CLOSE_SELECTLOGINORG");
            // The same follow-up message that the organization-creation flow sends on success.
            GUtility.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
        }

        private bool CanComfirm()
        {
            if (string.IsNullOrEmpty(GUtility.SelOrgID))
            {
                GUtility.ShowOKMessage(GUtility.DisText(440));
                return false;
            }

            return true;
        }

        public delegate bool AsyncSelOrging();

        private void CallSelectComfirm()
        {
            AsyncSelOrging func = new AsyncSelOrging(SelOrging);
            // The delegate is passed as the async state so the callback can call EndInvoke on it.
            IAsyncResult result = func.BeginInvoke(new AsyncCallback(LoginingBackMethod), func);
        }
        /// <summary>
        /// Runs on a thread-pool thread after SelOrging completes.
        /// </summary>
        private void LoginingBackMethod(IAsyncResult ar)
        {
            try
            {
                ((AsyncSelOrging)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                // A failure is only logged, and confirmation still proceeds below.
                GUtility.WriteSerLog(GUtility.DisText(484) + ex.Message);//"获取账套产品订购列表出错："
            }
            // Outside the try block, so the view closes and the follow-up runs whether or not the
            // product list was fetched.
            SelectComfirm();
        }

        private bool SelOrging()
        {
            // Uses the global TID and secret written by the selection handlers, not values passed
            // in.
            GUtility.GetProListByTID(GUtility.SelOrgID, GUtility.OrgSecret);
            return true;
        }
        #endregion
    }
}
