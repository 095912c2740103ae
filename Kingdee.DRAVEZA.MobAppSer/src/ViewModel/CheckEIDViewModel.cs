/*
 * Lets the user switch the organisation to another enterprise number (EID) by entering the number
 * and its password. The confirm command first runs CanCheckEID, then DoChangeEID starts Checking
 * on a background thread through the AsyncChecking delegate. Checking sends a show-loading message
 * and calls the cloud ChangeOrgEID with the current token, organisation and entered values. When
 * it finishes, CheckEIDBackMethod hides the loading view and reports any exception. Results and
 * view actions travel as ViewModelHelper messages such as CHECKEID_OK and CHECKEID_CANCEL, and
 * Closing removes the model from the ViewModelLocator.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class CheckEIDViewModel :ViewModelBase
    {
              #region 字段
        string m_EIDValue = string.Empty;
        string m_EIDPassWord = string.Empty;
        #endregion

        #region 构造函数

        public CheckEIDViewModel()
        {
            BingCommand();
        }
        #endregion

        #region 属性
        /// <summary>
        /// Calling BeginInvoke and EndInvoke on this delegate runs Checking on a thread-pool
        /// thread.
        /// </summary>
        public delegate bool AsyncChecking();
        /// <summary>
        /// 企业号
        /// </summary>
        public string EIDValue
        {
            get { return m_EIDValue; }
            set
            {
                if (m_EIDValue == value) return;
                var oldValue = m_EIDValue;
                m_EIDValue = value;
                // The final argument true asks MvvmLight to also broadcast a
                // PropertyChangedMessage through the Messenger, in addition to the normal
                // PropertyChanged event.
                RaisePropertyChanged<string>("EIDValue", oldValue, value, true);
            }
        }
        /// <summary>
        /// 密码
        /// </summary>
        public string EIDPassWord
        {
            get { return m_EIDPassWord; }
            set
            {
                if (m_EIDPassWord == value) return;
                var oldValue = m_EIDPassWord;
                m_EIDPassWord = value;
                RaisePropertyChanged<string>("EIDPassWord", oldValue, value, true);
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// 确认
        /// </summary>
        public RelayCommand ToConfirmChangeEIDCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand ToCancelChangeEIDCommand { get; private set; }

        public RelayCommand ClosingCommand { get; private set; }


        /// <summary>
        /// 获取密码
        /// </summary>
        public RelayCommand ToFindPassCommand { get; private set; }  
        #endregion

        #region 定义命令

        private void BingCommand()
        {
            // Only the confirm command has a can-execute check; when CanCheckEID returns false, it
            // has already shown a message box for the first failing condition.
            this.ToConfirmChangeEIDCommand = new RelayCommand(() => DoChangeEID(), () => this.CanCheckEID());
            this.ToCancelChangeEIDCommand = new RelayCommand(() => this.Cancel());
            this.ClosingCommand = new RelayCommand(() => this.Closing());
            this.ToFindPassCommand = new RelayCommand(() => this.FindPass());
        }
        #endregion

        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.CheckEIDViewModel);
            return null;
        }

        private object Cancel()
        {
            ViewModelHelper.SendOpMessage("CHECKEID_CANCEL");
            return null;
        }

        /// <summary>
        /// 更换EID
        /// </summary>
        /// <returns></returns>
        private object DoChangeEID()
        {
            this.CallAsyncCheckving();
            return null;
        }
        private bool CallAsyncCheckving()
        {
            // BeginInvoke returns at once, so this method reports true without waiting for the
            // cloud call to finish.
            AsyncChecking work = Checking;
            // The delegate is passed as state so the callback can call EndInvoke and report any
            // exception from Checking.
            work.BeginInvoke(CheckEIDBackMethod, work);
            return true;
        }
        /// <summary>
        /// Runs on a worker thread after Checking ends. The hide message is sent before EndInvoke
        /// so the loading view is cleared even when Checking threw; EndInvoke then rethrows that
        /// exception, which is shown as an error.
        /// </summary>
        private void CheckEIDBackMethod(IAsyncResult ar)
        {
            //完成后的回调

            ViewModelHelper.SendOpMessage("HIDE_CHECKEID_LOADING");
            try
            {
                ((AsyncChecking)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                GUtility.ShowErrorMessage(ex.Message);
            }
        }
        private bool Checking()
        {
            ViewModelHelper.SendOpMessage("SHOW_CHECKEID_LOADING");
            // This runs on the worker thread, so the cloud call does not block the UI thread.
            this.ToChangeEIDCommon();
            return true;
        }
        private object ToChangeEIDCommon()
        {
            string sert = string.Empty;
            string sMsg = string.Empty;

            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("AccessToken", GUtility.LoginUIDToken);
            paras.Add("OrgName", GUtility.OrgName);
            paras.Add("TID", GUtility.OrgID);
            paras.Add("EID", this.m_EIDValue);
            paras.Add("Password", this.m_EIDPassWord);
            // The call returns a result code and fills sMsg and sert as out values: 0 is treated
            // as success, 1 shows sMsg, and 2 shows sMsg with sert. Any other code matches no case
            // and produces no message.
            int iRes = KCloud.DRAVEZACloudPassOPT.ChangeOrgEID(paras, out sMsg, out sert);

            switch (iRes)
            {
                case 0:
                    {
                        GUtility.ShowOKMessage(string.Format("恭喜你更换企业号（{0}）成功，确认后系统管理会重新登录！", this.m_EIDValue));

                        // Logs GUtility.EID followed by the entered number, for example
                        // 1001->2002, before CHECKEID_OK tells the view the change succeeded.
                        GUtility.WriteOparetionLog(string.Format("{0}->{1} 企业号更换成功", GUtility.EID, m_EIDValue));
                        ViewModelHelper.SendOpMessage("CHECKEID_OK");
                        break;
                    }
                case 1:
                    {
                        GUtility.ShowErrorMessage(sMsg);
                        break;
                    }
                case 2:
                    {
                        GUtility.ShowErrorMessage(sMsg, sert);
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// 校验是否允许变更企业
        /// </summary>
        /// <returns></returns>
        private bool CanCheckEID()
        {
            // The checks run in the order network, password, EID, and only the first failure is
            // reported.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接星辰云服务器异常，请检查您的网络！");
                return false;
            }
            // Trim catches whitespace-only input: "   " is not empty, but it trims to length 0 and
            // is rejected.
            if (string.IsNullOrEmpty(this.m_EIDPassWord) || this.m_EIDPassWord.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入有效密码！");
                return false;
            }
            if (string.IsNullOrEmpty(this.m_EIDValue) || this.m_EIDValue.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入正确的企业号！");
                return false;
            }
            return true;
        }
        private object FindPass() {
            GUtility.OpenURL("http://cloud.example/pages/cust/cust_password_getback.jsp");
            return null;
        }

    }
}
