/*
 * Creates an enterprise organization for the logged-in cloud account from the name typed into
 * OrgName. CanCreateOrg gates CreateOrgCommand, and running the command starts Creating on a
 * thread-pool thread through the delegate's BeginInvoke. Creating shows the loading indicator,
 * asks for confirmation and calls the cloud service. On success it stores the reply as
 * GUtility.AdminOrgInfor, then sends the close message and the after-login message. The completion
 * callback hides the indicator and reports any exception, and ClosingCommand drops the view
 * model's container registration.
 */
#region Using directives

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

#endregion Using directives
namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class CreateUserOrgViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        #region 常量
        /// <summary>
        /// Upper bound on OrgName.Length for CheckOrgName and for the StringLength attribute. The
        /// attribute's error text spells out 80 itself, so edit both together.
        /// </summary>
        private const int ORGNAME_MAXLEN = 80;
        #endregion

        public CreateUserOrgViewModel()
        {
            BingCommand();
        }

        #region 属性
        private string m_OrgName = "";
        public string OrgName
        {
            get { return this.m_OrgName; }
            set
            {
                // Raises only on a real change. Passing true also broadcasts a
                // PropertyChangedMessage with the old and new name through the messenger.
                if (m_OrgName != value)
                {
                    var oldValue = m_OrgName;
                    m_OrgName = value;
                    this.RaisePropertyChanged("OrgName", oldValue, value, true);
                }
            }
        }

        #endregion

        #region Command
        /// <summary>
        /// 创建企业
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CreateOrgCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 关闭页面
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand
        {
            get;
            private set;
        }
        private void BingCommand()
        {
            // CanCreateOrg is also the enable check, so its message boxes can appear whenever the
            // command state is evaluated. ClosingCommand is always enabled.
            this.CreateOrgCommand = new RelayCommand(() => DoCreateOrg(), () => CanCreateOrg());
            this.ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        private Object Closing()
        {
            // After this, the locator's CreateUserOrg property needs RegisterModel for this type
            // again, and that registration yields a fresh instance.
            ViewModelLocator.UnRegisterModel(ModelType.CreateUserOrgViewModel);
            return null;
        }
        private Object DoCreateOrg()
        {
            this.CallCreating();
            return null;
        }
        #endregion

        #region 创建企业
        /// <summary>
        /// 异步调用创建组织
        /// </summary>
        public delegate void AsyncCreating();
        /// <summary>
        /// 异步方式调用创建组织
        /// </summary>
        private void CallCreating()
        {
            // BeginInvoke returns at once. The delegate is also passed as the async state so the
            // callback can call EndInvoke on the same object.
            AsyncCreating asyncCreating = new AsyncCreating(Creating);
            asyncCreating.BeginInvoke(CreatingingBackMethod, asyncCreating);
        }

        private void CreatingingBackMethod(IAsyncResult ar)
        {
            // Sent first so the indicator is hidden in every outcome: a normal finish, the early
            // return on a No answer, or an exception that EndInvoke rethrows below.
            ViewModelHelper.SendOpMessage("HIDE_LOADING");
            try
            {
                ((AsyncCreating)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                // Logs the full exception, including failures such as a missing reply key in
                // BuilderAdminEntity, and shows only its message.
                FileOperatorDAL.WriteManageLog(ex.ToString());
                GUtility.ShowOKMessage(ex.Message);
            }
        }
        private void Creating()
        {
            // The indicator goes up before the confirmation prompt, so it stays visible while the
            // user answers.
            ViewModelHelper.SendOpMessage("SHOW_LOADING");
            CreateUserOrgCommon();

        }

        /// <summary>
        /// 创建组织-返回企业信息
        /// </summary>
        private void CreateUserOrgCommon()
        {
            GUtility.WriteServerMgLog("Server-CreateOrg");
            var res = GUtility.ShowQuestionMessage("请确认录入的企业名称与企业营业执照的完全一致，确认后将不能再进行修改", false);
            // Only an explicit No cancels; any other answer continues to the service call.
            if (res == MessageBoxResult.No)
            {
                return;
            }
            // OrgName is sent as typed, untrimmed, under the CustName key, together with the login
            // UID, its access token, the login token and the product ID.
            Dictionary<string, string> paramInDic = new Dictionary<string, string>() 
            { 
                { "Uid", GUtility.LoginUID},
                { "UidAccessToken", GUtility.LoginUIDToken},
                { "CustName", OrgName},
                { "Token", GUtility.LoginToken},
                { "ProductID", GUtility.KISProductID}        //ProductID
            };
            Dictionary<string, string> returnDict = new Dictionary<string, string>();
            string errorCode = string.Empty;
            string strDetalMsg = string.Empty;
            // The boolean picks the branch: returnDict is read only on success, and errorCode and
            // strDetalMsg only on failure.
            if (DRAVEZACloudPassOPT.CreateUserOrgs(paramInDic, out returnDict, out errorCode, out strDetalMsg))
            {
                GUtility.AdminOrgInfor = BuilderAdminEntity(returnDict);
                // Pauses the worker for one second. The close message then goes out before the
                // after-login message.
                Thread.Sleep(1000);
                ViewModelHelper.SendOpMessage("CLOSE_CREATEORG");
                ViewModelHelper.SendOpMessage("", "DO_AFTER_CHECKLOGIN");
            }
            else
            {
                FileOperatorDAL.WriteManageLog(strDetalMsg);
                GUtility.ShowErrorMessage(errorCode, strDetalMsg);
            }
        }

        /// <summary>
        /// 构造云账号对象
        /// </summary>
        /// <param name="returnDic"></param>
        /// <returns></returns>
        private AdminOrgsEntity BuilderAdminEntity(Dictionary<string, string> returnDic)
        {
            // Each value is read with the indexer, so a reply lacking any of the nine keys used
            // here throws KeyNotFoundException, which surfaces in the completion callback's catch.
            ProductEntity product = new ProductEntity()
            {
                PID = returnDic["Pid"],  //云ID
                ProdName = returnDic["ProdName"],  //产品实例名称
                NetID = returnDic["Netid"]
            };
            OrgEntity org = new OrgEntity()
            {
                TID = returnDic["Tid"],  //云团队ID
                EID = returnDic["Eid"],  //企业ID
                OrgName = returnDic["OrgName"],   //企业名称
                ProductList = new List<ProductEntity>()
            };
            // These globals change here, before the entity is returned and assigned to
            // AdminOrgInfor.
            GUtility.OrgID = org.TID;
            GUtility.LoginNetID = product.NetID;
            GUtility.InstanceName = product.ProdName;
            org.ProductList.Add(product);

            // The result always nests exactly one organization, holding exactly one product, under
            // the one admin.
            AdminOrgsEntity entity = new AdminOrgsEntity()
            {
                Name = returnDic["Name"],   //用户名
                Sex = returnDic["Sex"],   //性别
                UID = returnDic["Uid"],   //账号唯一标识，即OpenID
                OrgList = new List<OrgEntity>()
            };
            entity.OrgList.Add(org);

            return entity;
        }

        /// <summary>
        /// Stops at the first failing check, and each failure shows its own message box. The order
        /// is: internet connection, then CheckOrgName, then special characters in the name.
        /// </summary>
        private bool CanCreateOrg()
        {
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接Fabrikam云服务器异常，请检查您的网络！");
                return false;
            }
            else if (!CheckOrgName())
                return false;
            else if (GUtility.IsContainSpCH(OrgName))
            { 
                GUtility.ShowOKMessage("企业名称不允许包含特殊字符\r:*?'\"<>|/\\{}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查企业名称
        /// </summary>
        private bool CheckOrgName()
        {

            // Null, empty and whitespace-only names fail. For example, three spaces have Length 3
            // but Trim().Length 0.
            if (string.IsNullOrEmpty(this.OrgName) || this.OrgName.Trim().Length == 0)
            {
                GUtility.ShowOKMessage("请输入您的企业名称！");
                return false;
            }
            else if (this.OrgName.Length > ORGNAME_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format("企业名称不能超过{0}个字符", ORGNAME_MAXLEN));
                return false;
            }
            return true;
        }

        #endregion

        #region 数据校验

        private class CreateUserOrgViewModelMetadata
        {
            [Required(ErrorMessage = "请输入您的企业名称")]
            [StringLength(ORGNAME_MAXLEN, ErrorMessage = "企业名称长度不能超过80个字符")]
            public string OrgName { get; set; }
        }

        public string Error
        {
            // The object-level error is always empty; errors are reported per property through the
            // indexer.
            get { return ""; }
        }

        public string this[string columnName]
        {
            get
            {
                // The binding calls this with a property name, and a non-empty result marks that
                // field as invalid.
                return ValidationExtension.ValidateProperty<CreateUserOrgViewModelMetadata>(this, columnName);
            }
        }

        #endregion
    }

}
