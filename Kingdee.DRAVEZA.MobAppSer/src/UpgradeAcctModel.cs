/*
 * Runs one account-set upgrade on a BackgroundWorker and exposes its progress, tips and failure
 * text for binding. The account ID, number and version arrive through a Messenger notification
 * named LoadUpgradeAcctWindow, which has to come before the Activated command starts the worker;
 * otherwise DoWork passes empty strings. GUtility.BizExtend.UpgradeAcct receives the worker and
 * reports progress through it, which updates pgValue and Tips. On completion the model sets
 * success or failure text, clears ProStatus and sends CLOSE_UPGRADEACT, the same name its message
 * handler treats as a close request. Closing marks the model closed and unregisters it from the
 * Messenger and SimpleIoc.
 */
using System;
using System.ComponentModel;
using System.Windows;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using Kingdee.DRAVEZA.MobAppSer.Foundation;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Newtonsoft.Json.Linq;
using Kingdee.DRAVEZA.MobAppSer.KCloud;


namespace Kingdee.DRAVEZA.MobAppSer
{
    public class UpgradeAcctModel : ParentViewModel
    {

        public UpgradeAcctModel()
        {
            BingCommand();

            // The handler stays registered until Closing unregisters it, so a closed model stops
            // reacting to notifications.
            Messenger.Default.Register<NotificationMessage<Object>>(this, (obj) =>
            {
                this.OnNotificationMessage(obj);
            });

            pgValue = 0;
            pgVisible = Visibility.Collapsed;

            // Progress reporting has to be enabled here; otherwise ReportProgress calls made
            // during the upgrade throw InvalidOperationException.
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            bkWorker.ProgressChanged += new ProgressChangedEventHandler(bkWorker_ProgressChanged);
            bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkWorker_RunWorkerCompleted);
            bkWorker.DoWork += new DoWorkEventHandler(bkWorker_DoWork);

        }

        private int m_pgValue;
        /// <summary>
        /// Progress percentage taken from the worker's reports; reset to 0 just before the worker
        /// starts.
        /// </summary>
        public int pgValue
        {
            get { return m_pgValue; }
            set
            {
                if (m_pgValue == value)
                {
                    return;
                }
                int strar = m_pgValue;

                this.m_pgValue = value;

                RaisePropertyChanged("pgValue", strar, value, true);
            }
        }



        private string m_Tips = string.Empty;
        public string Tips
        {
            get { return m_Tips; }
            set
            {
                if (m_Tips == value)
                {
                    return;
                }
                var strar = m_Tips;
                m_Tips = value;

                RaisePropertyChanged("Tips", strar, value, true);
            }
        }
        private string m_FailTips = string.Empty;
        /// <summary>
        /// Set only on failure: either from an exception that escaped the worker, or from
        /// UpgradeAcct returning false.
        /// </summary>
        public string FailTips
        {
            get { return m_FailTips; }
            set
            {
                if (m_FailTips == value)
                {
                    return;
                }
                var strar = m_FailTips;
                m_FailTips = value;

                RaisePropertyChanged("FailTips", strar, value, true);
            }
        }

       
        private Visibility m_pgVisible;
        /// <summary>
        /// Starts Collapsed, becomes Visible when work begins and is hidden on failure; after
        /// success it stays visible.
        /// </summary>
        public Visibility pgVisible
        {
            get { return m_pgVisible; }
            set
            {
                if (m_pgVisible == value)
                {
                    return;
                }
                Visibility strar = m_pgVisible;

                this.m_pgVisible = value;

                RaisePropertyChanged("pgVisible", strar, value, true);
            }
        }


        private string m_ProStatus = string.Empty;
        /// <summary>
        /// Set to "1" every time the Activated command runs, and cleared when the upgrade
        /// completes.
        /// </summary>
        public string ProStatus
        {
            get { return m_ProStatus; }
            set
            {
                if (m_ProStatus == value)
                {
                    return;
                }
                var strar = m_ProStatus;

                m_ProStatus = value;

                RaisePropertyChanged("ProStatus", strar, value, true);
            }
        }

        private BackgroundWorker bkWorker = new BackgroundWorker();

        private void OnNotificationMessage(NotificationMessage<Object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadUpgradeAcctWindow":
                    AcctManInfo acctInfo = ((GalaSoft.MvvmLight.Messaging.GenericMessage<object>)(msg)).Content as AcctManInfo;

                    // Copied into private fields rather than bound properties, because only the
                    // background upgrade reads them.
                    m_AcctID = acctInfo.AcctID;
                    m_AcctNum = acctInfo.AcctNumber;
                    m_Ver = acctInfo.AcctVer;
                    break;
                // Lets the completion handler close the model through the same Closing method that
                // the closing command uses.
                case "CLOSE_UPGRADEACT":

                    Closing();
                   
                   break;

            }



        }

        #region Bind

        public RelayCommand ActivatedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }


        private void BingCommand()
        {
            ActivatedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
              () =>
              {
                  this.Loaded();
              });



            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
               () =>
               {

                   this.Closing();

               });

        }


        #endregion
        #region ViewEvent

        /// <summary>
        /// Becomes 1 once the worker has been started, so later activations of the window do not
        /// start another upgrade.
        /// </summary>
        int iFirst;
        /// <summary>
        /// Activated can fire many times. The iFirst flag and the IsBusy check together let
        /// RunWorkerAsync run at most once per model instance.
        /// </summary>
        private void Loaded()
        {

            ProStatus = "1";

            if (iFirst == 1)
            {
                return;
            }

            pgValue = 0;

            if (bkWorker.IsBusy)
            {
                return;
            }
            bkWorker.RunWorkerAsync();
            iFirst = 1;
        }

        /// <summary>
        /// Order: mark the model closed, stop receiving notifications, then remove the type's
        /// registration from SimpleIoc.
        /// </summary>
        private void Closing()
        {
            BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<Object>>(this );

            SimpleIoc.Default.Unregister<UpgradeAcctModel>();
        }

        #endregion

        #region BGWorker
        void bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the progress bar becomes visible only once the work
            // has actually started.
            pgVisible = Visibility.Visible;
            DoWork(bkWorker);
        }
        private string m_AcctID = string.Empty;

        private string m_AcctNum = string.Empty;
        private string m_Ver = string.Empty;

        /// <summary>
        /// Results handed from the worker thread to RunWorkerCompleted, which runs after DoWork
        /// returns; bOK starts as true.
        /// </summary>
        bool bOK = true;
        string smsg = string.Empty;

        private void DoWork(BackgroundWorker bk)
        {
            try
            {
                // The worker is passed in so UpgradeAcct can report progress; a thrown exception
                // is caught here, so e.Error stays null and bOK is set to false.
                bOK = GUtility.BizExtend.UpgradeAcct(m_AcctID, m_AcctNum, m_Ver, bkWorker,out smsg);
            }

            catch (Exception ex)
            {
                // On this path Tips gets the error text here, and completion then sets FailTips
                // from smsg, so both show the message.
                pgVisible = Visibility.Hidden;
                bOK = false;
                smsg = ex.Message;
                Tips = GUtility.DisText("系统升级失败：") + ex.Message.ToString();
            }

        }

        void bkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // e.Error is set only for an exception thrown outside DoWork's try block. In that case
            // nothing is logged, pgVisible is not hidden and bOK is not consulted.
            if (e.Error != null) //返回执行过程中的异常  
            {

            
            FailTips = e.Error.ToString();
          
            }


            else
            {


                // On success the log records the version taken from the load message, and
                // pgVisible stays visible.
                if (bOK)
                {
                    Tips = GUtility.DisText("升级成功");
                    

                    GUtility.WriteServerMgLog("Upgrade Success:" + m_Ver);

                    GUtility.ShowSuccessMessage(string.Format(GUtility.DisText("系统成功升级，请{0}重新登录系统后查询详细版本说明。"), "\r\n"));

                   
                }
                else
                {
                   
                    pgVisible = Visibility.Hidden;
                    GUtility.WriteServerMgLog("Upgrade Fail:" + m_Ver+":"+smsg);
                    FailTips =  GUtility.DisText("系统升级失败：") + smsg;
                    
                }
            }

            // Reached on every outcome, so the window is asked to close each time the worker
            // finishes.
            ProStatus = "";

            GUtility.SendOpMessage("CLOSE_UPGRADEACT");//升级结束后关闭升级窗口
            
        }

        /// <summary>
        /// Runs on the thread that called RunWorkerAsync, here the UI thread through the Activated
        /// command. UserState, when present, is appended straight after the percentage; for
        /// example, 45 with "copying" gives 45%copying after the prefix. Both branches build the
        /// same text.
        /// </summary>
        void bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {


            pgValue = e.ProgressPercentage;

            if (e.ProgressPercentage == 1)
            {

                Tips = GUtility.DisText("系统正在升级：") + e.ProgressPercentage.ToString() + @"%" + e.UserState?.ToString();
            }
            else
            {
                Tips =  GUtility.DisText("系统正在升级：") + e.ProgressPercentage.ToString() + @"%" + e.UserState?.ToString();
            }





        }
        #endregion
    }
}
