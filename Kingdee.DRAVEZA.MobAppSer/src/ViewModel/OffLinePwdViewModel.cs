/*
 * Backs the dialog that sets the offline administrator password. SavePwd, bound through
 * SavePwdCommand, reads the stored encoded admin password and verifies the entered old password
 * against it. It then runs CheckUserPassWord on the new pair and writes the encoded new password
 * back. ClosingCommand removes the view model from ViewModelLocator, and the indexer supplies
 * IDataErrorInfo errors from attributes on a private metadata class.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
	public class OffLinePwdViewModel : ViewModelBase, IDataErrorInfo
	{
        private const int PASSWORD_MAXLEN = 18;
        string m_OldPassword = string.Empty;

        public OffLinePwdViewModel()
        {
            BingCommand();
        }

        /// <summary>
        /// 设置离线密码命令
        /// </summary>
        public RelayCommand SavePwdCommand { get; private set; }

        #region 关闭命令
        public RelayCommand ClosingCommand { get; private set; }
        private void BingCommand()
        {
            // No CanExecute is given, so the save command is always enabled, and the bool that
            // SavePwd returns is discarded.
            this.SavePwdCommand = new RelayCommand(() => this.SavePwd());
            this.ClosingCommand = new RelayCommand(() => this.Closing(), () => true);
        }

        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.OffLinePwdViewModel);
            return null;
        }
        #endregion

        #region 属性
        
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword
        {
            get
            {
                return m_OldPassword;
            }
            set
            {
                if (m_OldPassword != value)
                {
                    string oldValue = m_OldPassword;
                    m_OldPassword = value;
                    // The final true asks MvvmLight to broadcast a PropertyChangedMessage carrying
                    // the old and new values, as well as raising the normal PropertyChanged event.
                    this.RaisePropertyChanged(() => this.OldPassword, oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// 新密码
        /// </summary>
        public string NewPassword { get; set; }
        /// <summary>
        /// 重复读新密码
        /// </summary>
        public string NewPassword1 { get; set; }
        #endregion

        #region 保存离线密码设置
        /// <summary>
        /// 保存离线密码设置
        /// </summary>
        /// <returns></returns>
        private bool SavePwd()
        {
            try
            {

                string sMsgError = string.Empty;
                string sAdminPwd = KISManagerBizDBDAL.GetAdminPWD(ref sMsgError);

                // The old password is checked unless both the stored password and the trimmed
                // entry are empty. For example, an empty store with an entry of three spaces skips
                // the check. The comparison below uses the untrimmed entry.
                if (!(string.IsNullOrEmpty(sAdminPwd) && string.IsNullOrEmpty(OldPassword.Trim())))
                {
                    if (sAdminPwd != GUtility.EncodeUserPassword(OldPassword))
                    {
                        FileOperatorDAL.WriteManageLog("离线密码设置失败:" + sMsgError);
                        GUtility.ShowErrorMessage("离线密码设置失败，旧密码输入错误。");
                        return false;
                    }
                }

                // The new-password rules run only after the old password is accepted, so a wrong
                // old password is reported first.
                if (!CheckUserPassWord())
                    return false;

                // The new password is stored with the same encoding used for the old-password
                // comparison, so it is accepted as the old password next time.
                if (KISManagerBizDBDAL.UpdateAdminPWD(GUtility.EncodeUserPassword(this.NewPassword), ref sMsgError))
                {
                    GUtility.WriteOparetionLog("离线密码设置成功！");
                    GUtility.ShowOKMessage("离线密码设置成功！");
                    ViewModelHelper.SendOpMessage("CLOSE_OFFLINEPWD");
                }
                else
                {
                    GUtility.ShowErrorMessage("离线密码设置失败！", sMsgError);
                    FileOperatorDAL.WriteManageLog($"离线密码设置失败：{sMsgError}");
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends here and is both logged and shown, including one from a null
                // password reaching Trim.
                FileOperatorDAL.WriteManageLog($"离线密码设置失败：{ex.Source}\r\n{ex.Message}");
                GUtility.ShowErrorMessage("离线密码设置失败！", $"{ex.Source}\r\n{ex.Message}");
                return false;
            }
        }

        private bool CheckUserPassWord()
        {
            // The checks run in order and stop at the first failure, each showing its own message.
            // Comparisons use the raw strings, so "abc " differs from "abc".
            if (this.NewPassword == this.OldPassword)
            {
                GUtility.ShowOKMessage(string.Format("新密码不能与旧密码一样！"));
                return false;
            }
            if (GUtility.IsContainCN(this.NewPassword))
            {
                GUtility.ShowOKMessage("密码中不允许包含中文！");
                return false;
            }
            // Length is measured after trimming, so 18 characters plus trailing spaces pass, while
            // 19 visible characters fail.
            if (this.NewPassword.Trim().Length > PASSWORD_MAXLEN)
            {
                GUtility.ShowOKMessage(string.Format("密码长度不能超过{0}个字符", PASSWORD_MAXLEN));
                return false;
            }
            if (this.NewPassword != this.NewPassword1)
            {
                GUtility.ShowOKMessage(string.Format("两次输入的密码不一样！"));
                return false;
            }
            return true;
        }


        #endregion

        #region IDataErrorInfo 成员

        /// <summary>
        /// Carries only StringLength attributes for the two new-password fields. The indexer passes
        /// it to ValidateProperty by type, and its property names mirror those of the view model.
        /// </summary>
        private class OffLinePwdViewModelMetadata
        {
            [StringLength(PASSWORD_MAXLEN, ErrorMessage = "密码长度不能超过18个字符")]
            public string NewPassword { get; set; }

            [StringLength(PASSWORD_MAXLEN, ErrorMessage = "密码长度不能超过18个字符")]
            public string NewPassword1 { get; set; }
        }


        public string Error
        {
            get { return ""; }
        }

        /// <summary>
        /// Called by WPF binding for each bound property name, and returns whatever
        /// ValidateProperty reports for that column against the metadata class.
        /// </summary>
        public string this[string columnName]
        {
            get { return this.ValidateProperty<OffLinePwdViewModelMetadata>(columnName); }
        }

        #endregion
    }
}
