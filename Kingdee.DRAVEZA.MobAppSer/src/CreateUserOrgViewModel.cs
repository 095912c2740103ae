/*
 * Creates a new organization for the logged-in user from a typed name. The create command first
 * runs CanCreateOrg, then starts Creating on a thread-pool thread through delegate BeginInvoke.
 * That worker shows the loading indicator, asks for confirmation and calls the cloud create
 * operation. On success it replaces the global admin record with one built from the reply, then
 * closes the window and sends DO_AFTER_CHECKLOGIN. CreatingingBackMethod hides the loading
 * indicator and reports any exception the worker threw, and ClosingCommand unregisters the view
 * model from the SimpleIoc container.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class CreateUserOrgViewModel : ParentViewModel
    {
        /// <summary>
        /// 组织名称最大长度
        /// </summary>
        const int ORGNAME_MAXLEN = 80;
        /// <summary>
        /// Commands are wired before any binding can read them, and the hint text is seeded from a
        /// localized string.
        /// </summary>
        public CreateUserOrgViewModel()
        {
            BingCommand();
            OrgNameBackTip = GUtility.DisText(587);
        }
                      
        #region 属性
        /// <summary>
        /// Bound to the name input, sent as CustName, and checked by CheckOrgName and the
        /// forbidden-character test in CanCreateOrg.
        /// </summary>
        private string m_OrgName = "";
        public string OrgName
        {
            get { return m_OrgName; }
            set
            {
                if (m_OrgName == value)
                    return;
                var oldValue = m_OrgName;
                m_OrgName = value;
                RaisePropertyChanged<string>("OrgName", oldValue, value, true);
            }
        }
        private string m_OrgNameBackTip = "";
        public string OrgNameBackTip
        {
            get { return m_OrgNameBackTip; }
            set
            {
                if (m_OrgNameBackTip == value)
                    return;
                var oldValue = m_OrgNameBackTip;
                m_OrgNameBackTip = value;
                RaisePropertyChanged<string>("OrgNameBackTip", oldValue, value, true);
            }
        }
        #endregion

        #region 命令

        public RelayCommand CreateOrgCommand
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
            // CanCreateOrg is the can-execute predicate, so each failing check shows its own
            // message box and blocks execution.
            CreateOrgCommand = new RelayCommand(() => DoCreateOrg(), () => CanCreateOrg());
            ClosingCommand = new RelayCommand(() =>
            {
                BeforeClosing();
                // Removes this type's registration and instance from the default SimpleIoc
                // container, so it must be registered again before it is next resolved.
                SimpleIoc.Default.Unregister<CreateUserOrgViewModel>();
            });
        }

        #region 获取或检查数据
        private void DoCreateOrg()
        {
            CallCreating();
        }
        private void CallCreating()
        {
            AsyncDealCommonVoid func = new AsyncDealCommonVoid(Creating);
            // The delegate itself is passed as the async state so the callback can cast it back
            // and call EndInvoke on the same instance.
            IAsyncResult result = func.BeginInvoke(new AsyncCallback(CreatingingBackMethod), func);
        }
        /// <summary>
        /// Runs on a thread-pool thread once Creating finishes, whether it returned early,
        /// succeeded or threw.
        /// </summary>
        private void CreatingingBackMethod(IAsyncResult ar)
        {
            // Sent before EndInvoke so the loading indicator is hidden even when the worker threw.
            GUtility.SendOpMessage("HIDE_LOADING");
            try
            {
                ((AsyncDealCommonVoid)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                // EndInvoke rethrows whatever Creating threw, for example a KeyNotFoundException
                // from BuilderAdminEntity when the reply lacks a key; the full text is logged and
                // only the message is shown.
                GUtility.WriteSerLog(ex.ToString());
                GUtility.ShowErrorMessage(ex.Message);
            }
        }

        private void Creating()
        {
            GUtility.SendOpMessage("SHOW_LOADING");
            CreateUserOrgCommon();
        }

        private void CreateUserOrgCommon()
        {

            GUtility.WriteServerMgLog("Server-CreateOrg");//创建组织埋点
            // Runs on the worker thread; answering No returns without sending any request, and the
            // callback still hides the loading indicator.
            if (GUtility.ShowQuestionMessage(GUtility.DisText(190), false) == MessageBoxResult.No)
                return;

            // Caller identity and tokens come from the global login state, the organization name
            // goes in as CustName, and the product ID and version are added.
            Dictionary<string, string> headDic = new Dictionary<string, string>()
            {
                {"Uid",GUtility.LoginUID},
                {"UidAccessToken",GUtility.LoginUIDToken},
                {"CustName",OrgName},
                {"Token",GUtility.LoginToken},
                {"ProductID",GUtility.KISProductID},
                {"Ver",EncryptGUtility.BizProductInfo.VersionNo}
            };
            Dictionary<string, string> returnDic = new Dictionary<string, string>();
            string errInfo = string.Empty;
            string isLogin = string.Empty;
            // On false, errInfo and isLogin carry the failure details, which are passed on to the
            // log and the error message.
            if (DRAVEZACloudPassOPT.CreateUserOrgs(headDic, out returnDic, out errInfo, out isLogin))
            {
                // Overwrites the global admin record that SelectLoginOrgViewModel reads, so
                // afterwards it holds only the new organization.
                GUtility.AdminOrgInfor = BuilderAdminEntity(returnDic);
                // Blocks the worker for one second before the close and follow-up messages are
                // sent.
                Thread.Sleep(1000);
                GUtility.SendOpMessage("CLOSE_CREATEORG");
                GUtility.SendOpMessage<string>("", "DO_AFTER_CHECKLOGIN");
            }
            else
            {
                GUtility.WriteSerLog(isLogin);
                GUtility.ShowErrorMessage(errInfo, isLogin);
            }
        }

        /// <summary>
        /// Every key is read with the indexer, so a reply missing any of the nine keys throws
        /// KeyNotFoundException after the server call has already succeeded. The global OrgID,
        /// LoginNetID and InstanceName are set along the way.
        /// </summary>
        private AdminOrgsEntity BuilderAdminEntity(Dictionary<string, string> returnDic)
        {
            OrgEntity org = new OrgEntity();
            org.TID = returnDic["Tid"];
            org.EID = returnDic["Eid"];
            org.OrgName = returnDic["OrgName"];
            org.OrgSecret = returnDic["Secret"];
            GUtility.OrgID = org.TID;

            
            GUtility.LoginNetID = returnDic["Netid"];
            GUtility.InstanceName = returnDic["ProdName"];
            AdminOrgsEntity bill = new AdminOrgsEntity();
            bill.Name = returnDic["Name"];
            bill.Sex = returnDic["Sex"];//0:男1：女
            bill.UID = returnDic["Uid"];
            bill.OrgList = new List<OrgEntity>();
            bill.OrgList.Add(org);
            return bill;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: connectivity, then emptiness and
        /// length, then forbidden characters; each failure shows exactly one message.
        /// </summary>
        private bool CanCreateOrg()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));
                return false;
            }
            if (!CheckOrgName())
                return false;

            if (GUtility.IsContainSpCH(OrgName))
            {
                // The forbidden characters are appended literally after the localized text, whose
                // placeholder receives a line break.
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(191), "\r\n") + ":*?'\"<>|/\\{}");
                return false;
            }

            return true;
        }

        private bool CheckOrgName()
        {
            // A whitespace-only name such as "   " counts as empty here.
            if (string.IsNullOrEmpty(this.OrgName) || this.OrgName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage(GUtility.DisText(192));
                return false;
            }
            // Length is measured on the untrimmed name, spaces included: 80 characters pass and 81
            // fail.
            if (this.OrgName.Length > ORGNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format(GUtility.DisText(193), ORGNAME_MAXLEN));
                return false;
            }
            return true;
        }
        #endregion
    }
}
