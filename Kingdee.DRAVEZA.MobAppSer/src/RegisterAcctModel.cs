/*
 * Drives an account-set registration window. The view's Loaded command starts a 100 ms
 * DispatcherTimer. On its single tick, the timer shows a loading message, fetches unregistered
 * account sets as JSON from GUtility.BizExtend and binds them to RegAcctInfoList, then hides the
 * message and stops itself. Selecting a list row copies that row's account number into AcctNum.
 * The register command validates AcctNum, AcctName and Company in a fixed order, checks the
 * database for duplicates, then serializes a new AcctManInfo and submits it; on success it reloads
 * the list and clears the inputs. The closing command marks the model closed and removes its
 * registration from SimpleIoc.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;

using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Entity;

using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
  //创建账套
    public class RegisterAcctModel : ParentViewModel
    {
        public RegisterAcctModel()
        {
            BingCommand();
        }

        private    ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();
        
        private ObservableCollection<AcctManInfo> m_RegAcctInfoList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// Bound list of unregistered account sets. ToGetAcctList replaces the whole collection
        /// instead of editing it, so this setter's change notification is what refreshes the view.
        /// It is set to null when nothing could be loaded.
        /// </summary>
        public ObservableCollection<AcctManInfo> RegAcctInfoList
        {
            get { return m_RegAcctInfoList; }
            set
            {
                if (m_RegAcctInfoList == value)
                {
                    return;
                }
                var strar = m_RegAcctInfoList;

                this.m_RegAcctInfoList = value;

                // Passing the old and new values with broadcast true also sends a
                // PropertyChangedMessage through the MVVM Light Messenger, in addition to the
                // normal PropertyChanged event.
                RaisePropertyChanged("RegAcctInfoList", strar, value, true);
            }
        }

        /// <summary>
        /// Created anew on each load and used only to defer the list load to a later dispatcher
        /// tick; it is stopped after that one tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_OparetWaitTimer;

        private string m_AcctNum = string.Empty;
        /// <summary>
        /// Filled from the list selection and cleared after a successful registration; RegAcct
        /// validates it before it is used in the database check or sent to the service.
        /// </summary>
        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (this.m_AcctNum == value)
                {
                    return;
                }
                var strar = m_AcctNum;

                this.m_AcctNum = value;

                RaisePropertyChanged("AcctNum", strar, value, true);
            }
        }

        private string m_AcctName = string.Empty;
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }
                var strar = m_AcctName;
                
                m_AcctName = value;

                RaisePropertyChanged("AcctName", strar, value, true);
            }
        }

        private string m_Desc = string.Empty;
        public string Desc
        {
            get { return m_Desc; }
            set
            {
                if (m_Desc == value)
                {
                    return;
                }
                string strar = m_Desc;

                m_Desc = value;

                RaisePropertyChanged("Desc", strar, value, true);
            }
        }

        private string m_Company = string.Empty;
        public string Company
        {
            get { return m_Company; }
            set
            {
                if (m_Company == value)
                {
                    return;
                }
                var strar = m_Company;

                m_Company = value;

                RaisePropertyChanged("Company", strar, value, true);
            }
        }

 
        #region LaodEvent

        /// <summary>
        /// 开始通过调度息来显示WaitWindow
        /// </summary>
        private void CallAutoExitDispatcher()
        {
            // A new timer is built on every call, so each load gets its own one-shot tick.
            m_OparetWaitTimer = new System.Windows.Threading.DispatcherTimer();
            //设置时间间隔为0.1秒
            m_OparetWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            //设置回调处理事件
            m_OparetWaitTimer.Tick += new EventHandler(OparetWaitTimer_Tick);
            //启动计时器
            m_OparetWaitTimer.Start();
        }

          /// <summary>
        /// 的计时器时间间隔到期时的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg">事件数据</param>
        private void OparetWaitTimer_Tick(object sender, EventArgs arg)
        {

            // The hide message and the timer stop sit in finally. If loading throws, the overlay
            // is still removed and the tick never repeats; any exception is dropped here, and
            // ToGetAcctList already logs its own.
            try
            {

                GUtility.SendOpMessage("SHOW_REGISTERACCTLOADING");

                ToGetAcctList();
            }
            catch
            {
              
            }
            finally
            {

                // Paired with the SHOW_REGISTERACCTLOADING message sent at the start of the tick.
                GUtility.SendOpMessage("HIDE_REGISTERACCTLOADING");
                
                //停止计时器
                m_OparetWaitTimer.Stop();
                m_OparetWaitTimer.IsEnabled = false;
            }

        }




        /// <summary>
        /// Runs from LoadedCommand. It calls the list load through the timer rather than directly,
        /// so the load happens on a later dispatcher tick, after the view has finished loading.
        /// </summary>
        private void Loaded()
        {
           CallAutoExitDispatcher();       
         }


        //获取未被注册的账套信息
        private void ToGetAcctList()
        {
            try
            {
                // An empty reply skips deserialization and leaves tempAcctInfoList null.
                string acctListInfo = string.Empty;
                ObservableCollection<AcctManInfo> tempAcctInfoList=null;

                // The JSON reply arrives through the out parameter; the call's return value is not
                // used.
                GUtility.BizExtend.GetUnRegisterAcct(out acctListInfo);
                if (acctListInfo!=string.Empty)
                {
                    tempAcctInfoList = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(acctListInfo);
                }
                // When nothing was loaded the bound list becomes null, which RegAcct then treats
                // as having no account set to choose from.
                if (tempAcctInfoList== null)
                {
                    RegAcctInfoList = tempAcctInfoList;

                   
                }
                else
                {

                    // Each loaded entry's account number is also appended to m_acctList, which is
                    // not cleared between loads.
                    foreach (AcctManInfo item in tempAcctInfoList)
                    {
                        
                        m_acctList.Add(new AcctManInfo()
                        {
                           AcctNumber=item.AcctNumber
                        });
                    }

                    RegAcctInfoList = tempAcctInfoList;
                }
            }
            catch (Exception ex)
            {
               // Failures from the service call or from malformed JSON are logged here, and
               // RegAcctInfoList keeps whatever it held before.
               GUtility.WriteSerLog(GUtility.DisText("未注册账套列表异常：") + ex.Message);
            }
        }

        #endregion

        #region Bind

        public GalaSoft.MvvmLight.Command.RelayCommand AcctRegCommand { get; private set; }

        public GalaSoft.MvvmLight.Command.RelayCommand LoadedCommand { get; private set; }

        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// Receives the raw WPF selection event args, so the handler can read the selected item
        /// from the source ListView.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<System.Windows.Controls.SelectionChangedEventArgs> SelectionChangedCommand { get; private set; }


  
     
        /// <summary>
        /// Called from the constructor, so every command exists before the view binds to it.
        /// </summary>
        private void BingCommand()
        {
            LoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {
                   this.Loaded();
               });

            AcctRegCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {
                   this.RegAcct();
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
                   GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<RegisterAcctModel>();
               });

        }

        #endregion

    
        private void ToAcctListSelection(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only selections raised by a ListView are handled; any other source, or a cleared
            // selection, leaves AcctNum unchanged.
            System.Windows.Controls.ListView view = e.Source as System.Windows.Controls.ListView;

            if (view == null || view.SelectedItem == null)
            {
                return;
            }

            AcctManInfo acctSelect = view.SelectedItem as AcctManInfo;

            // A null or empty account number is stored as an empty string, which RegAcct then
            // rejects.
            AcctNum = string.IsNullOrEmpty(acctSelect.AcctNumber) ? string.Empty : acctSelect.AcctNumber;
 
        }

        //注册帐套
        private void RegAcct()
        {
            // The checks run in a fixed order and stop at the first failure, showing one message
            // each. The order is: list loaded, number present, number not starting with a digit,
            // number characters, name, company, then database uniqueness.
            if (RegAcctInfoList==null)
            {

                GUtility.ShowOKMessage(GUtility.DisText("请选择未注册的账套！"));
                return;

            }
            if (string.IsNullOrEmpty(AcctNum))
            {

                GUtility.ShowOKMessage(GUtility.DisText("帐套编号不能为空。请选择未注册的账套！"));
                return;


            }

            int acctNum;
            // Only the first character is parsed. For example, "1ABC" parses to 1 and is rejected,
            // while "A123" fails to parse and moves on to the next check.
            if (int.TryParse(AcctNum.Substring(0, 1), out acctNum))//帐套编号以大写字符开头
            {
                GUtility.ShowOKMessage(GUtility.DisText("帐套编号请以字母开头！"));
                return;
            }
            // The character rules for the number come from GUtility.CheckString; a false result
            // stops registration.
            if (!GUtility.CheckString(AcctNum))
            {
                GUtility.ShowOKMessage(GUtility.DisText("帐套编号只能包含大写字母、数字、下划线！"));
                return;
            }

            // The trim is written back through the setter, so the view shows the trimmed name, and
            // leading or trailing spaces never reach the length or duplicate checks.
            AcctName = AcctName.Trim();
            if (string.IsNullOrEmpty(AcctName))
            {
                GUtility.ShowOKMessage(GUtility.DisText("帐套名称不能为空！"));
                return;
            }

            // Length limits: the name may have up to 255 characters after trimming; the company
            // may have up to 50 characters and is not trimmed.
            if (AcctName.Length > 255)
            {
                GUtility.ShowOKMessage(GUtility.DisText("账套名称超出可输入最大长度范围，请重新输入！"));
                return;
            }

            // The pattern is a character class matching any one of colon, asterisk, question mark,
            // single quote, double quote, less-than, greater-than, pipe, slash, backslash and
            // braces. One such character anywhere in the name rejects it.
            if (System.Text.RegularExpressions.Regex.IsMatch(AcctName, "[:*?'\"<>|/\\\\{}]"))
            {
                // The newline is placed through the format argument, so the list of forbidden
                // characters appears on its own line below the message.
                GUtility.ShowOKMessage(string.Format(GUtility.DisText("名称规则：不能包含以下任何字符：{0}"), "\r\n") + ":*?'\"<>|/\\{}");
                return;
            }

            // Company is not trimmed, so a value made only of spaces passes this check.
            if (string.IsNullOrEmpty(Company))
            {

                GUtility.ShowOKMessage(GUtility.DisText("公司名称不能为空！"));
                return;

            }

            if (Company.Length > 50)
            {
                GUtility.ShowOKMessage(GUtility.DisText("公司名称超出可输入最大长度范围，请重新输入！"));
                return;
            }  

            #region 先检查出当前记录不存在于数据库中
            
            // Account number uniqueness is checked across all rows, with no PID condition.
            if (GUtility.BizExtend.ExistDB("FAcctNumber='" + AcctNum + "'"))
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText("帐套编号【{0}】已经存在。请重新输入！"), AcctNum));

                return;
            }

            // The name check doubles any single quote so the value stays inside its quoted
            // literal. It also limits the match to the current GUtility.PID, so the same name may
            // already exist under another PID.
            if (GUtility.BizExtend.ExistDB("FAcctName='" + AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
            {
                GUtility.ShowOKMessage(GUtility.DisText("此账套名称已经存在。请重新输入！"));
                return;
            } 

            if (string.IsNullOrEmpty(AcctNum))
            {
                return;
            }

            #endregion


            string acctInfo = string.Empty;
            // The object is built from the backing fields, so AcctName carries the trimmed value
            // written back above; Desc is passed through without any validation.
            AcctManInfo acctinfor = new AcctManInfo()
            {

                AcctName = this.m_AcctName,
                AcctNumber = this.m_AcctNum,
                Company = this.m_Company,
                Desc = this.m_Desc,
                AcctID = "0"//注册时的账套id为0

            };
            acctInfo = JsonConvert.SerializeObject(acctinfor);
          
            string errmsg = string.Empty;

            // On success the list is reloaded before the inputs are cleared, so it shows the
            // server's state after registration. On failure the inputs are kept, and the service's
            // error text is shown under the failure title.
            if (GUtility.BizExtend.RegisterAcct(acctInfo, out errmsg))
            {
                
              
                GUtility.ShowSuccessMessage(GUtility.DisText("账套注册成功"));

                GUtility.WriteServerMgLog("Register Acct");
                
                ToGetAcctList();
                AcctNum = string.Empty;
                AcctName = string.Empty;
                Company = string.Empty;
            }
            else
            {


                GUtility.ShowErrorMessage(GUtility.DisText("账套注册失败"),errmsg);
  
            }



        }
    }
}
