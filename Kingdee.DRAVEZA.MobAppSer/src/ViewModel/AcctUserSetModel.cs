/*
 * Drives a window that assigns account sets to users. On load it builds the user list, either from
 * all users returned by the platform service or from the User property, and then fetches the
 * account list for the name held in username. Picking a user in the list, or receiving the
 * ACCTUSERSET_REFRESHRIGHT message, replaces that name and reloads the accounts. Saving walks the
 * checked users and stores, for each one, a parenthesised comma list of the IDs of the unchecked
 * accounts. Closing unregisters the messenger handlers and removes the model from the locator.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json; 
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class AcctUserSetModel : ViewModelBase
    {
        public AcctUserSetModel()
        {
            BingAcctUserSetCommand();
            //注册收集到的关闭程序所有资源的消息
            Messenger.Default.Register<CleanupNotification>(this, msg => Cleanup());
            // Only string-payload notifications reach OnNotificationMessage, and it ignores every
            // notification text except ACCTUSERSET_REFRESHRIGHT.
            Messenger.Default.Register<NotificationMessage<string>>(this,msg=>OnNotificationMessage(msg));
        }
        #region 属性
        public const string UserManInfoListPropertyName = "UserManInfoList";

        private ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();
        private ObservableCollection<AcctManInfo> m_AcctManInfoList = new ObservableCollection<AcctManInfo>();
        /// <summary>
        /// 获取或设置如何账套列表列表属性
        /// </summary>
        /// <remarks>更改此属性的值将引发属性更改的通知</remarks>
        public ObservableCollection<AcctManInfo> AcctManInfoList
        {
            get
            {
                return m_AcctManInfoList;
            }

            set
            {
                if (m_AcctManInfoList == value)
                {
                    return;
                }

                // The old value is captured so the change can be raised with both values; the
                // final true also broadcasts a PropertyChangedMessage through the default
                // messenger.
                var oldValue = m_AcctManInfoList;
                m_AcctManInfoList = value;

                // 如果需要更新复杂属性，可使用 ViewModelBase.Set 或扩展为 ObservableObject。 
                RaisePropertyChanged("AcctManInfoList", oldValue, value, true);
            }
        }



        /// <summary>
        /// ToGetUserList fills this collection and then assigns it to UserManInfoList, so after the
        /// first load both fields refer to the same instance. A later load appends to it, and the
        /// setter's reference check then raises no notification.
        /// </summary>
        private ObservableCollection<UserManInfo> m_userList = new ObservableCollection<UserManInfo>();
        private ObservableCollection<UserManInfo> m_UserManInfoList = new ObservableCollection<UserManInfo>();
        public ObservableCollection<UserManInfo> UserManInfoList
        {
            get
            {
                return m_UserManInfoList;
            }

            set
            {
                if (m_UserManInfoList == value)
                {
                    return;
                }

                var oldValue = m_UserManInfoList;
                m_UserManInfoList= value;
                RaisePropertyChanged(UserManInfoListPropertyName, oldValue,value, true);
            }
        }
        /// <summary>
        /// Holds the name whose account sets are shown. It is set to the first user on load, to the
        /// selected user, or from a refresh message, and ToGetAcctList reads it.
        /// </summary>
        private string username = string.Empty;
        /// <summary>
        /// When non-empty, the user list is parsed from this value as a JSON string array, and
        /// saving closes the window after the first checked user. AddUserToLocal also receives it.
        /// </summary>
        private string m_User = string.Empty;
        /// <summary>
        /// 获取或设置如何用户属性
        /// </summary>
        /// <remarks>更改此属性的值将引发属性更改的通知</remarks>
        public string User
        {
            get
            {
                return m_User;
            }

            set
            {
                if (m_User == value)
                {
                    return;
                }

                var oldValue = m_User;
                m_User = value;
                RaisePropertyChanged("User", oldValue, value, true);
            }
        }
        #endregion

        #region 消息响应
        private object OnNotificationMessage(NotificationMessage<string> msg)
        {
            if (msg.Notification == "ACCTUSERSET_REFRESHRIGHT")
            {
                username = msg.Content;
                ToGetAcctList();
            }
            return null;
        }

        public override void Cleanup()
        {
            // Only the string-payload registration is removed here; the CleanupNotification
            // registration stays in place.
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            base.Cleanup();
        }
        #endregion

        #region 事件响应处理
        /// <summary>
        /// Order matters here: ToGetUserList sets username to the first user, so the following
        /// ToGetAcctList has a name to query. Without a name it only writes a log line.
        /// </summary>
        private object Loaded()
        {
            ToGetUserList();
            ToGetAcctList();
            return null;
        }
        private object UnloadForm()
        {
            ViewModelHelper.SendOpMessage("CLOSE_ACCTUSERSETWINDOW");
            return null;
        }
        /// <summary>
        /// Returns true only for a non-empty string whose every character passes char.IsDigit. For
        /// example, "123" gives true, while "12a" and "" give false.
        /// </summary>
        private bool IsNumberic(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return false;
            foreach (char c in strValue)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Example: user A is checked, account 1 is checked and accounts 2 and 3 are unchecked. The
        /// loop builds "2,3,", trims it to "2,3" and wraps it as "(2,3)". If every account is
        /// checked, an empty string is saved for A.
        /// </summary>
        private object AcctUserSet()
        {
            try
            {
                
                string strAcctList = string.Empty;
                string sRet = string.Empty;
                string errorMsg = string.Empty;
                bool isChecked = false; //是否有选中的用户
                foreach (var item in UserManInfoList)
                {
                    // These values are reset for each user so that one user's service reply or
                    // list does not carry over to the next.
                    sRet = "";
                    errorMsg = "";
                    strAcctList = "";
                    if (item.UserChecked)
                    {
                        isChecked = true;
                        // errorMsg holds the user name passed as the second argument of
                        // SaveAcctUserList, not an error text.
                        errorMsg = item.UserName;
                        strAcctList = "";
                        foreach (AcctManInfo aitem in AcctManInfoList)
                        {
                            // Only unchecked accounts with a non-empty ID are collected, and
                            // AddUserToLocal runs for each one when User is set.
                            if (!aitem.AcctChecked)
                            {
                                if (aitem.AcctID != string.Empty)
                                {
                                    strAcctList = strAcctList + aitem.AcctID + ",";
                                    if (!string.IsNullOrEmpty(this.User))
                                        GUtility.PlatBizExtend.AddUserToLocal(this.User, aitem.AcctNumber, ref sRet);
                                }
                            }
                        }
                        if (strAcctList.Length > 0)
                        {
                            strAcctList = strAcctList.Substring(0, strAcctList.Length - 1);
                            strAcctList = "("+strAcctList+")";
                        }
                        // A failed save shows sRet and returns without processing later users;
                        // users saved earlier in the loop stay saved.
                        if (!GUtility.PlatBizExtend.SaveAcctUserList(GUtility.PID, errorMsg, strAcctList, ref sRet))
                        {
                            GUtility.ShowErrorMessage("保存失败", sRet);
                            return null;
                        }
                        // With a fixed User, the window closes right after the first checked user
                        // is saved, and no success message is shown.
                        if (!string.IsNullOrEmpty(m_User))
                        {
                            ViewModelHelper.SendOpMessage("CLOSE_ACCTUSERSETWINDOW");
                            return null;
                        }
                    }
                }
                // isChecked stays false only when no user was ticked, in which case nothing was
                // saved.
                if (isChecked)
                {
                    GUtility.ShowOKMessage("保存成功");
                    ViewModelHelper.SendOpMessage("CLOSE_ACCTUSERSETWINDOW");
                }
                else
                {
                    GUtility.ShowOKMessage("请先选择用户，再保存");
                }            
            }
            catch (System.Exception ex)
            {
                // Any exception shows its message and also closes the window.
                GUtility.ShowErrorMessage("保存失败", ex.Message.ToString());
                ViewModelHelper.SendOpMessage("CLOSE_ACCTUSERSETWINDOW");
                return null;
            }
            return null;
        }
        /// <summary>
        /// Acts only when the event source is a ListView whose selected item is a UserManInfo with
        /// a non-empty name. Any other selection leaves the shown accounts unchanged.
        /// </summary>
        private object ToUserListSelection(SelectionChangedEventArgs e)
        {
            ListView sView = e.Source as ListView;
            if (sView == null)
                return null;
            UserManInfo UserMan = sView.SelectedItem as UserManInfo;
            if (UserMan != null && !string.IsNullOrEmpty(UserMan.UserName))
            {
                username = UserMan.UserName;
                ToGetAcctList();
            }
            return null;
        }
        /// <summary>
        /// Asks the service for the accounts of username as JSON and replaces AcctManInfoList with
        /// a new collection. An empty username only logs and keeps the current list.
        /// </summary>
        private void ToGetAcctList()
        {
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败！");
                    return;
                }
                string strResult = string.Empty;
                ObservableCollection<AcctManInfo> targetObj = new ObservableCollection<AcctManInfo>();
                GUtility.PlatBizExtend.GetAcctlistForUser(GUtility.PID, username, ref strResult);
                // On an empty reply, targetObj stays the empty collection created above, so after
                // the log entry the shown list becomes empty. A reply of JSON null deserializes to
                // null and only logs.
                if (!string.IsNullOrEmpty(strResult))
                    targetObj = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(strResult);
                else
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败：" + strResult);
                if (targetObj != null)
                {                  
                    foreach (AcctManInfo item in targetObj)
                    {
                        // Each fetched account is copied into m_acctList as well; AcctManInfoList
                        // receives the deserialized instance itself.
                        m_acctList.Add(new AcctManInfo()
                       {
                           AcctID = item.AcctID,
                           AcctName = item.AcctName,
                           AcctNumber = item.AcctNumber,
                           Company = item.Company,
                           AcctChecked = item.AcctChecked
                       });
                    }
                    AcctManInfoList = targetObj;
                }
                else
                    FileOperatorDAL.WriteManageLog("获取账套列表信息失败！");
            }
            catch (System.Exception ex)
            {
                FileOperatorDAL.WriteManageLog("获取账套列表失败！" + ex.Message);
            }
        }
        /// <summary>
        /// The list comes from a JSON string array: all users from the service when User is empty,
        /// otherwise User itself. If the service call returns false, the method returns with
        /// nothing changed and no log written.
        /// </summary>
        private object ToGetUserList()
        {
            string strResult = string.Empty;
            try
            {
               
                int i = 0;
                string userList = "";
                if (string.IsNullOrEmpty(User))
                {
                    if (!GUtility.PlatBizExtend.GetAcctAllUser(ref userList))//获取所有用户
                        return null;
                }
                else
                    userList = User;

                #region 接口获取用户信息
                
                System.Collections.Generic.List<string> objRet = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(userList);
                if (objRet != null)
                {
                    foreach (var item in objRet)
                    {                           
                        m_userList.Add(new UserManInfo()
                        {
                            UserChecked = false,
                            UserName = item                      
                        });
                        // i marks only the first element; for example, ["a","b"] sets username to
                        // "a".
                        if (i == 0)
                        {
                            username = item;
                            i = i + 1;
                        }           
                    }
                    UserManInfoList = m_userList;
                }
                else
                    FileOperatorDAL.WriteManageLog("获取用户列表信息失败：" + strResult);
                #endregion
            }
            catch (System.Exception ex)
            {
                strResult = ex.Message + "\r\n" + ex.Source;
            }
            // strResult is assigned only in the catch block, so this log line is written only
            // after an exception.
            if (strResult != "")
                FileOperatorDAL.WriteManageLog("获取加密状态信息失败：" + strResult);
            return null;
        }
        #endregion

        #region 命令绑定
        //保存修改
        public RelayCommand AcctUserSetCommand
        {
            get;
            private set;
        }
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }
        public RelayCommand<SelectionChangedEventArgs> UserListSelectionChangedCommand
        {
            get;
            private set;
        }
        private void BingAcctUserSetCommand()
        {
            // Every command's can-execute function returns true, so the buttons are never disabled
            // by the view model.
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            AcctUserSetCommand = new RelayCommand(() => AcctUserSet(), () => true);

            UserListSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(
                arg => ToUserListSelection(arg),
                arg => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }
        /// <summary>
        /// Unregisters both notification types and removes this model from the locator; the
        /// CleanupNotification registration is left in place.
        /// </summary>
        private object Closing()
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.AcctUserSetModel);
            return null;
        }
        #endregion
    }
}
