/*
 * Runs the offline login prompt: it holds the typed admin password and exposes two commands.
 * ToLogin encodes the entry and compares it with the admin password from the database layer. On a
 * mismatch it shows an error; on a match it closes the prompt, then sends the post-login message
 * with an empty login time. Closing removes this view model from the locator.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel {
    public class OffLineLoginPwdViewModel : ViewModelBase {
        private string m_AdminPwd = string.Empty;

        public OffLineLoginPwdViewModel() {
            //业务逻辑
            BingCommand();          
        }


        #region 绑定事件
        public RelayCommand ToLoginCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        #endregion

        #region 绑定方法
        /// <summary>
        /// 绑定方法
        /// </summary>
        void BingCommand() {
            // Both commands can always execute, since their predicates return true.
            this.ToLoginCommand = new RelayCommand(()=> this.ToLogin(),() => true);
            this.ClosingCommand = new RelayCommand(() => this.Closing(), () => true);
        }
        #endregion

        /// <summary>
        /// 关闭时注销模型
        /// </summary>
        private object Closing() {
            ViewModelLocator.UnRegisterModel(ModelType.OffLineLoginPwdViewModel);
            return null;
        }

        public string AdminPwd {
            get { return m_AdminPwd; }
            set {
                if (m_AdminPwd != value) {
                    string oldValue = m_AdminPwd;
                    m_AdminPwd = value;
                    // Passing old and new values with broadcast true makes MvvmLight also send a
                    // property-changed message through its messenger.
                    RaisePropertyChanged("AdminPwd", oldValue, value, true);
                }
            }
        }
        private object ToLogin() {
            try {               
                    string sMsgError = string.Empty;
                    // The typed password is encoded first, so it is compared in the same form as
                    // the stored value.
                    if (KISManagerBizDBDAL.GetAdminPWD(ref sMsgError) != GUtility.EncodeUserPassword(AdminPwd)) {
                        GUtility.ShowErrorMessage("离线登录失败，密码输入错误。");
                        return null;
                    }
                    string loginTime = string.Empty;
                    // The close message is sent before the post-login message.
                    ViewModelHelper.SendOpMessage("CLOSE_OFFLINELOGINPWD");

                    ViewModelHelper.SendOpMessage(loginTime, "DO_AFTER_CHECKLOGIN");
            } catch (Exception ex) {
                // Any exception is only written to the log, so the user sees no message.
                FileOperatorDAL.WriteManageLog("离线登录失败：" + ex.Source + "\r\n" + ex.Message);
            }
            return null;
        }
    }
}
