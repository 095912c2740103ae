/*
 * Backs a tip window that offers to start identity attestation in the browser. AttestationCommand
 * runs two calls in order. It exchanges the user token parameters from GUtility for a pass token
 * through DRAVEZACloudPassOPT, then sends that token with GUtility.OrgID to get a cloud one-login
 * URL. After that it closes the tip and opens the URL. CancelCommand only sends the close message,
 * and ClosingCommand removes this view model from ViewModelLocator when the page closes. Failures
 * are logged and shown to the user rather than thrown.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Collections.Generic;
namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 认证标识tip提醒窗口
    /// </summary>
    public class AttestationTipViewModel : ViewModelBase
    {
        /// <summary>
        /// Commands are created in the constructor, so they exist before any view binds to them.
        /// </summary>
        public AttestationTipViewModel()
        {
            BingCommand();
        }

        #region 命令属性
        /// <summary>
        /// 认证标识命令
        /// </summary>
        public RelayCommand AttestationCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 取消按钮命令
        /// </summary>
        public RelayCommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        #endregion

        #region 命令绑定
        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingCommand()
        {
            // Attestation is enabled only while CanAttestation finds an internet connection;
            // cancel and closing are always enabled.
            AttestationCommand = new RelayCommand(() => Attestation(), () => CanAttestation());
            CancelCommand = new RelayCommand(() => CloseAttestation(), () => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        #endregion 

        #region CanExecute命令
        /// <summary>
        /// 判断是否可以发送验证
        /// </summary>
        /// <returns></returns>
        private bool CanAttestation()
        {
            // When offline the command stays disabled, and the warning is shown from the
            // CanExecute check itself each time that check is evaluated while offline.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接星云服务器异常，请检查您的网络！");
                return false;
            }

            return true;
        }

        #endregion

        #region 界面命令逻辑
        /// <summary>
        /// The pass token must be fetched first because it is sent as AccessToken in the login-URL
        /// request. The command lambda discards whatever this method returns.
        /// </summary>
        object Attestation()
        {
            string erkey = string.Empty;
            string message = string.Empty;

            //换取accesstoken
            Dictionary<string, string> intoken = GUtility.GetUserTokenParamDic();
            string token = DRAVEZACloudPassOPT.GetKingdeePassToken(intoken, out message, out erkey);

            //获取accesstoken失败
            if (string.IsNullOrEmpty(token))
            {
                FileOperatorDAL.WriteManageLog("打开认证界面失败，获取通行证Token失败：" + message);
                GUtility.ShowErrorMessage("对不起，打开认证界面失败：云服务器没有响应，请稍候再试！", message);
            }
            else if (token == "-1")
            {           
                GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！");
                return false;
            }
            else
            {
                //获取云端登录地址参数
                Dictionary<string, string> inpara = new Dictionary<string, string>();
                // Tid carries the organisation ID, and together with AccessToken these are the
                // only parameters the login-URL request receives.
                inpara.Add("Tid", GUtility.OrgID);
                inpara.Add("AccessToken", token);
                //获取云端登录地址
                string cloudurl = DRAVEZACloudPassOPT.GetCloudOneLoginUrl(inpara, out message);
                if (string.IsNullOrEmpty(cloudurl))
                {
                    FileOperatorDAL.WriteManageLog("打开认证界面失败：" + message);
                    GUtility.ShowErrorMessage("对不起，打开认证界面失败：云服务器没有响应，请稍候再试！", message);
                }
                else
                {
                    // The tip window is closed just before the browser opens; on every earlier
                    // failure it stays open so the user can try again.
                    ViewModelHelper.SendOpMessage("CLOSE_ATTESTATIONTIP");
                    GUtility.OpenURL(cloudurl);
                }
            }

            return null;
        }

        object CloseAttestation()
        {
            // Cancel only asks the view to close; the locator entry is removed later, through
            // ClosingCommand.
            ViewModelHelper.SendOpMessage("CLOSE_ATTESTATIONTIP");
            return null;
        }

        /// <summary>
        /// 页面关闭时，解除界面和验证数据之间的绑定
        /// </summary>
        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.AttestationTipViewModel);
            return null;
        }

        #endregion
    }
}
