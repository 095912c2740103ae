/*
 * Backs the window where the signed-in administrator picks which organisation to log into. When
 * the window loads, the shared list in GUtility.AdminOrgInfor is sorted and copied into
 * LoginOrgInfoList for binding. Choosing an item, by selection change or by double-click, writes
 * its TID into the shared GUtility.SelOrgID. The confirm command is enabled only once SelOrgID is
 * non-empty, and it then sends messages that close this window and continue the login. Closing
 * unregisters the model from ViewModelLocator.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class SelectLoginOrgViewModel : ViewModelBase
    {
        #region 属性
        /// <summary>
        /// Starts as an empty collection so bindings have a non-null source before Loaded fills it;
        /// LoadOrgInfoList replaces the whole collection rather than adding to it.
        /// </summary>
        private ObservableCollection<OrgEntity> m_LoginOrgInfoList = new ObservableCollection<OrgEntity>();

        public ObservableCollection<OrgEntity> LoginOrgInfoList
        {
            get { return this.m_LoginOrgInfoList; }
            set
            {
                if (this.m_LoginOrgInfoList != value)
                {
                    ObservableCollection<OrgEntity> origin_LoginOrgInfoList = this.m_LoginOrgInfoList;
                    this.m_LoginOrgInfoList = value;
                    // The final true asks MVVM Light to broadcast a message with the old and new
                    // collections through the messenger, in addition to the normal PropertyChanged
                    // notification.
                    base.RaisePropertyChanged("LoginOrgInfoList", origin_LoginOrgInfoList, value, true);
                }
            }
        }
        #endregion


        public SelectLoginOrgViewModel()
        {
            // Commands are created here, before the view binds to them, because their setters are
            // private and the view can only read them.
            BingCommand();
        }



        #region 命令
        private RelayCommand m_LoadedCommand;

        /// <summary>
        /// 梆定Window事件命令
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get { return this.m_LoadedCommand; }
            private set { this.m_LoadedCommand = value; }
        }

        private RelayCommand m_SelectComfirmCommand;

        public RelayCommand SelectComfirmCommand
        {
            get { return this.m_SelectComfirmCommand; }
            private set { this.m_SelectComfirmCommand = value; }
        }

        private RelayCommand<MouseButtonEventArgs> m_LoginOrgDoubleClickCommand;

        public RelayCommand<MouseButtonEventArgs> LoginOrgDoubleClickCommand
        {
            get { return this.m_LoginOrgDoubleClickCommand; }
            private set { this.m_LoginOrgDoubleClickCommand = value; }
        }
        private RelayCommand<SelectionChangedEventArgs> m_LoginOrgSelectionChangedCommand;

        public RelayCommand<SelectionChangedEventArgs> LoginOrgSelectionChangedCommand
        {
            get { return this.m_LoginOrgSelectionChangedCommand; }
            private set { this.m_LoginOrgSelectionChangedCommand = value; }
        }

        private RelayCommand m_ClosingCommand;

        public RelayCommand ClosingCommand
        {
            get { return this.m_ClosingCommand; }
            private set { this.m_ClosingCommand = value; }
        }


        /// <summary>
        /// 梆定命令
        /// </summary>
        void BingCommand()
        {
            this.LoadedCommand = new RelayCommand(() => this.Loaded());
            // CanComfirm is the CanExecute check, so whether the confirm button is enabled follows
            // whether an organisation ID has been chosen.
            this.SelectComfirmCommand = new RelayCommand(() => this.SelectComfirm(), () => this.CanComfirm());
            this.LoginOrgDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>(arg => this.LoginOrgList_MouseDoubleClick(arg));
            this.LoginOrgSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(arg => this.LoginOrg_SelectionChanged(arg));
            this.ClosingCommand = new RelayCommand(() => this.Closing());
        }

        #endregion

        #region  方法


        object Closing()
        {
            // Removes this model's registration with ViewModelLocator when the window closes.
            ViewModelLocator.UnRegisterModel(ModelType.SelectLoginOrgViewModel);
            return null;
        }

        object LoginOrg_SelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // e.Source is cast directly to ListBox, and the selected item is read as an OrgEntity;
            // only its TID is kept.
            object item = ((ListBox)e.Source).SelectedItem;
            if (item != null)
            {
                var p = item as OrgEntity;
                GUtility.SelOrgID = p.TID;
            }
            return null;
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the LoginOrgList control.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void LoginOrgList_MouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            ListBox listBox = e.Source as ListBox;
            if ((listBox != null) && (listBox.SelectedItem != null))
            {
                // Unlike a plain selection change, a double-click also writes a fixed server log
                // entry before it stores the TID.
                GUtility.WriteServerMgLog("Server-OrgSelect");
                var p = listBox.SelectedItem as OrgEntity;
                GUtility.SelOrgID = p.TID;
            }
        }


        object SelectComfirm()
        {
            // The order matters: the selection window is closed first, and then
            // DO_AFTER_CHECKLOGIN lets the login continue with the ID already held in
            // GUtility.SelOrgID.
            ViewModelHelper.SendOpMessage("CLOSE_SELECTLOGINORG");
            ViewModelHelper.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
            return null;
        }


        bool CanComfirm()
        {
            // SelOrgID is set by the selection and double-click handlers and cleared by Loaded, so
            // this returns false, with a prompt, until the user picks an organisation in this
            // window.
            if (string.IsNullOrEmpty(GUtility.SelOrgID))
            {
                GUtility.ShowOKMessage("请选择一个需要登录的企业！");
                return false;
            }

            return true;
        }
        #endregion

        object Loaded()
        {
            // Clearing the ID first means a selection left over from an earlier visit cannot
            // enable confirm.
            GUtility.SelOrgID = "";
            LoadOrgInfoList();
            return null;
        }

        void LoadOrgInfoList()
        {
            ObservableCollection<OrgEntity> temporg = new ObservableCollection<OrgEntity>();
            // Both sorts act on GUtility.AdminOrgInfor.OrgList itself. The second sort compares y
            // to x, so it orders by OrgStatus descending and sets the final order.
            GUtility.AdminOrgInfor.OrgList.Sort(delegate(OrgEntity x, OrgEntity y)
            {
                return x.OrgName.CompareTo(y.OrgName);
            });
            GUtility.AdminOrgInfor.OrgList.Sort(delegate(OrgEntity x, OrgEntity y)
            {
                return y.OrgStatus.CompareTo(x.OrgStatus);
            });
            foreach (OrgEntity item in GUtility.AdminOrgInfor.OrgList)
            {
                // Each organisation is copied into a new OrgEntity, so the bound collection does
                // not hold the shared list's objects; OrgStatusDes is filled from OrgStatus.
                temporg.Add(new OrgEntity
                {
                    OrgName = item.OrgName,
                    TID = item.TID,
                    EID = item.EID,
                    OrgStatus = item.OrgStatus,
                    OrgStatusDes = item.OrgStatus
                });
            }
            // Assigning through the property raises one change notification for the whole new
            // list.
            LoginOrgInfoList = temporg;
        }

    }
}
