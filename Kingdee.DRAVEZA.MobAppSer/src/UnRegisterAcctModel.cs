/*
 * Drives a window that lists registered account sets and cancels the registration of the selected
 * one. The Loaded command fetches the list as JSON from GUtility.BizExtend and replaces
 * UnRegAcctInfoList. A selection change stores the chosen account number in a private field, not
 * in a bound property. The unregister command sends that number; on success it clears the set's
 * cloud auto-backup settings, logs the action, reloads the list and forgets the selection. The
 * closing command marks the model closed and removes its registration from SimpleIoc.
 */
using System;
using System.Collections.ObjectModel;


using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Entity;

using Newtonsoft.Json;


namespace Kingdee.DRAVEZA.MobAppSer
{
   public class UnRegisterAcctModel : ParentViewModel
    {
       /// <summary>
       /// Not exposed to the view. Empty means nothing is selected, and UnRegAcct then does
       /// nothing.
       /// </summary>
       private string m_SelectedAcctnum = string.Empty;

         public UnRegisterAcctModel()
        {
            BingCommand();
          
        }

     
    
        private  ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();

        private  ObservableCollection<AcctManInfo> m_UnRegAcctInfoList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// Holds the registered sets shown for unregistering; each load assigns a whole new
        /// collection, so the setter's notification refreshes the view.
        /// </summary>
        public ObservableCollection<AcctManInfo> UnRegAcctInfoList
        {
            get { return m_UnRegAcctInfoList; }
            set
            {
                if (m_UnRegAcctInfoList == value)
                {
                    return;
                }
                var strar = m_UnRegAcctInfoList;

                this.m_UnRegAcctInfoList = value;

                RaisePropertyChanged("UnRegAcctInfoList", strar, value, true);
            }
        }
#region LaodEvent


        /// <summary>
        /// Loads directly when the view's Loaded command fires, with no timer or loading message.
        /// </summary>
        private void Loaded()
        {
            ToGetAcctList();
          
        }
        //获取已注册的账套信息
        private void ToGetAcctList()
        {
                try
                {
                    string acctListInfo = string.Empty;
                // Starts as an empty collection, so an empty reply still takes the non-null branch
                // below and replaces the bound list with an empty one.
                ObservableCollection<AcctManInfo> tempAcctInfoList=new ObservableCollection<AcctManInfo>();
              
                    GUtility.BizExtend.GetRegisterAcct(out acctListInfo);

                    if (acctListInfo!=string.Empty)
                    {
                        tempAcctInfoList = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(acctListInfo);
                    }
                   else
                    {
                        GUtility.WriteSerLog(GUtility.DisText("查询已注册帐套列表失败:") + acctListInfo);
                    }
                    // Null comes back from deserialization, for example for the JSON text null;
                    // the bound list then keeps its previous contents.
                    if (tempAcctInfoList== null)
                    {
                        GUtility.WriteSerLog(GUtility.DisText("查询已注册帐套列表失败:"));
                    }
                    else
                    {

                        // A copy of each entry, holding only ID, name, number and company, is
                        // appended to m_acctList, which is not cleared between loads.
                        foreach (AcctManInfo item in tempAcctInfoList)
                        {

                            m_acctList.Add(new AcctManInfo()
                            {
                                AcctID=item.AcctID,
                                AcctName=item.AcctName,
                                AcctNumber =item.AcctNumber,
                                Company=item.Company
                               
                            });
                        }

                        UnRegAcctInfoList = tempAcctInfoList;

                    
                    }
                }
                catch (Exception ex)
                {
                    // Service or deserialization exceptions are logged, and the bound list is left
                    // as it was.
                    GUtility.WriteSerLog(GUtility.DisText("查询已注册帐套列表异常：") + ex.Message);
                }
        }
        
#endregion

#region Bind

        public GalaSoft.MvvmLight.Command.RelayCommand AcctUnRegCommand { get; private set; }

        public GalaSoft.MvvmLight.Command.RelayCommand LoadedCommand { get; private set; }

        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand { get; private set; }

        public GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.Controls.SelectionChangedEventArgs> SelectionChangedCommand { get; private set; }


      
     
        /// <summary>
        /// Called from the constructor, so the commands are ready before the view binds to them.
        /// </summary>
        private void BingCommand()
        {
            LoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {
                   this.Loaded();
               });

           AcctUnRegCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {
                   this.UnRegAcct();
               });

           SelectionChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>(
                (arg) =>
                {
                    this.ToAcctListSelection(arg);
                });


            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {
                   this.BeforeClosing();
                   // Removes this type's registration from the MVVM Light SimpleIoc container once
                   // the window closes.
                   GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<UnRegisterAcctModel>();
               });

        }

#endregion


        private void ToAcctListSelection(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ListView view = e.Source as System.Windows.Controls.ListView;


            AcctManInfo acctSelect = view.SelectedItem as AcctManInfo;

            // A cleared selection, or an item that is not an AcctManInfo, resets the stored
            // number, so a stale choice cannot be unregistered.
            if (acctSelect!=null)
            {
                m_SelectedAcctnum = string.IsNullOrEmpty(acctSelect.AcctNumber) ? string.Empty : acctSelect.AcctNumber;
            }
            else
            {
                m_SelectedAcctnum="";
            }
           
        }   

        //取消注册帐套
        private void UnRegAcct()
        {
            
            
            // With no selection the command returns silently, showing no message.
            if (string.IsNullOrEmpty(m_SelectedAcctnum))
            {
                return ;
            }
           string errmsg = string.Empty;
                    // errmsg is reused. On failure it holds the unregister error shown to the
                    // user; on success it is overwritten by ClearCloudAutoBackSetInfor, whose
                    // result is not checked.
                    if (GUtility.BizExtend.UnRegisterAcct(m_SelectedAcctnum, out errmsg))
                    {
                        GUtility.ShowSuccessMessage(GUtility.DisText("账套取消注册成功"));
                        // Backup cleanup runs only after a successful unregister, and it uses the
                        // account number before the number is cleared below.
                        GUtility.BizExtend.ClearCloudAutoBackSetInfor(m_SelectedAcctnum, out errmsg);
                        GUtility.WriteServerMgLog("UnRegister Acct");
                       // The list is reloaded first, then the stored number is reset, so the next
                       // unregister needs a fresh selection from the new list.
                       ToGetAcctList();
                       m_SelectedAcctnum = string.Empty;
                    }
                    else
                    {


                        GUtility.ShowErrorMessage(GUtility.DisText("账套取消注册失败"), errmsg);


                    }
           
        }
    }
}
