/*
 * Backs a window that sets which accounts each user may use. Loading fills UserManInfoList from a
 * JSON list of user names and makes the first name the current user. It then fetches that user's
 * accounts as JSON into UserSetAcctInfoList. The shared username field decides whose accounts are
 * shown, and it changes on load, on a list selection and on an "ACCTUSERSET_REFRESHRIGHT" message
 * whose content is a user name. Saving sends one account-ID string per checked user and then
 * reloads both lists. Closing unregisters the message handlers and the SimpleIoc registration.
 */
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using System;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 账套和用户设置
    /// </summary>
    public class AcctUserSetModel : ParentViewModel
    {
        #region 成员变量

        /// <summary>
        /// 存储账套信息
        /// </summary>
        private ObservableCollection<AcctManInfo> m_acctList = new ObservableCollection<AcctManInfo>();

        /// <summary>
        /// 当前用户名
        /// </summary>
        private string username = string.Empty;
        #endregion

        #region 构造函数，初始化

        public AcctUserSetModel()
        {
            //绑定窗体和命令事件
            BingAcctUserSetCommand();

            //接收clean通知
            Messenger.Default.Register<CleanupNotification>(this, msg => Cleanup());

            // String notifications are routed to OnNotificationMessage and stay registered until
            // Cleanup or Closing unregisters them.
            Messenger.Default.Register<NotificationMessage<string>>(this, OnNotificationMessage);

        }
        #endregion

        #region 属性

        private ObservableCollection<AcctManInfo> m_UserSetAcctInfoList = new ObservableCollection<AcctManInfo>();

        /// <summary>
        /// 账套列表
        /// </summary>
        public ObservableCollection<AcctManInfo> UserSetAcctInfoList
        {
            get
            {
                return m_UserSetAcctInfoList;
            }
            set
            {
                if (m_UserSetAcctInfoList == value)
                {
                    return;
                }
                var oldValue = m_UserSetAcctInfoList;
                m_UserSetAcctInfoList = value;

                // Assigning a new collection replaces the bound list as a whole. The true argument
                // also broadcasts the change through the messenger.
                this.RaisePropertyChanged("UserSetAcctInfoList", oldValue, value, true);
            }
        }

        /// <summary>
        /// 用户列表
        /// </summary>
        private ObservableCollection<UserManInfo> m_UserManInfoList = new ObservableCollection<UserManInfo>();

        /// <summary>
        /// 用户列表
        /// </summary>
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
                m_UserManInfoList = value;
                this.RaisePropertyChanged("UserManInfoList", oldValue, value, true);
            }
        }

        private void OnNotificationMessage(NotificationMessage<string> msg)
        {
            switch (msg.Notification)
            {
                // The content is taken as the user name and reloads only that user's accounts; the
                // user list is left as it is. Other notification texts are ignored.
                case "ACCTUSERSET_REFRESHRIGHT":
                    username = msg.Content;
                    ToGetAcctList();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region clean
        public override void Cleanup()
        {
            // Only string notifications are unregistered here, before the base cleanup runs.
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            base.Cleanup();
        }
        #endregion

        #region 私有事件

        /// <summary>
        /// 加载
        /// </summary>
        private void Loaded()
        {
            //获取用户列表
            ToGetUserList();
            //绑定账套列表
            ToGetAcctList();
        }

        /// <summary>
        /// 判断字符串是否只包含阿拉伯数字
        /// </summary>
        /// <param name="strValue">需要判断的字符串</param>
        /// <returns>True：只包含阿拉伯数字   False：含有非阿拉伯数字</returns>
        private bool IsNumberic(string strValue)
        {
            // Null or empty input gives false. Otherwise the result is true only if char.IsDigit
            // accepts every character, and that includes non-ASCII decimal digits. For example
            // "0123" gives true and "12a" gives false.
            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }

            foreach (var chr in strValue)
            {
                if (!char.IsDigit(chr))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 给用户分配权限
        /// </summary>
        private void AcctUserSet()
        {
            try
            {
                string acctIDStr = string.Empty;
                string error = string.Empty;
                string userName = string.Empty;
                bool blSetOk = false;
                // Every checked user gets an account string built afresh from the same current
                // account list, so all of them receive identical IDs.
                foreach (var item in UserManInfoList)
                {
                    error = "";
                    userName = "";
                    acctIDStr = "";
                    if (item.UserChecked)
                    {
                        blSetOk = true;
                        userName = item.UserName;
                        acctIDStr = "";
                        foreach (var info in UserSetAcctInfoList)
                        {
                            // Only accounts whose AcctChecked is false and whose AcctID is
                            // non-empty are collected.
                            if (!info.AcctChecked)
                            {
                                if (!string.IsNullOrEmpty(info.AcctID))
                                {
                                    acctIDStr += info.AcctID + ",";
                                }
                            }
                        }
                        if (acctIDStr.Length > 0)
                        {
                            // Example: IDs 3 and 7 give "3,7,", then "3,7", then "(3,7)". With no
                            // collected IDs the string stays empty and is still sent to
                            // SaveAcctUserList.
                            acctIDStr = acctIDStr.Substring(0, acctIDStr.Length - 1);
                            acctIDStr = "(" + acctIDStr + ")";
                        }
                        // The first failed save shows its error and returns. Users saved earlier
                        // in the loop stay saved, and the reload below is skipped.
                        if (!GUtility.BizExtend.SaveAcctUserList(userName, acctIDStr, out error))
                        {
                            GUtility.ShowErrorMessage(GUtility.DisText(142), error);
                            return;
                        }
                    }
                }
                // blSetOk becomes true once any user is checked. With none checked, a prompt is
                // shown and nothing is saved or reloaded.
                if (blSetOk)
                {
                    GUtility.ShowSuccessMessage(GUtility.DisText(143));
                }
                else
                {
                    GUtility.ShowOKMessage(GUtility.DisText(146));//请选择要设置的用户
                    return;
                }
                // Reloads the users, all unchecked again with the first one current, and then that
                // user's accounts. The order matters because ToGetAcctList reads the username that
                // ToGetUserList has just set.
                Loaded();
            }
            catch (Exception ex)
            {
                // Any exception shows an error and then asks for the window to close.
                GUtility.ShowErrorMessage(GUtility.DisText(142), ex.Message.ToString());
                GUtility.SendOpMessage("CLOSE_ACCTUSERSETWINDOW");
            }
        }

        /// <summary>
        /// 用户选择发生变化
        /// </summary>
        /// <param name="e"></param>
        private void ToUserListSelection(SelectionChangedEventArgs e)
        {
            // Only a ListView source with a selected item goes on. The item is cast with as, so a
            // selected item that is not a UserManInfo leaves info null.
            ListView lt = e.Source as ListView;
            if (lt == null)
            {
                return;
            }
            var selectItem = lt.SelectedItem;
            if (selectItem == null)
            {
                return;
            }
            UserManInfo info = selectItem as UserManInfo;
            // An empty user name leaves the current user and the account list untouched.
            if (!string.IsNullOrEmpty(info.UserName))
            {
                username = info.UserName;
                ToGetAcctList();
            }
        }

        /// <summary>
        /// 绑定账套列表和用户列表
        /// </summary>
        private void ToGetAcctList()
        {
            try
            {
                // Without a current user nothing is fetched: the text is logged and the bound list
                // keeps its previous contents.
                if (string.IsNullOrEmpty(username))
                {
                    GUtility.WriteSerLog(GUtility.DisText(147));
                    return;
                }

                string error = string.Empty;
                // The out parameter carries this user's accounts as a JSON array, and the call's
                // return value is not used. A non-empty string is deserialized. An empty one
                // leaves an empty list, which still replaces the bound list below.
                GUtility.BizExtend.GetAcctlistForUser(username, out error);
                ObservableCollection<AcctManInfo> list = new ObservableCollection<AcctManInfo>();
                if (!string.IsNullOrEmpty(error))
                {
                    // JsonConvert returns null for the JSON text null; that case reaches the else
                    // branch below and is logged.
                    list = JsonConvert.DeserializeObject<ObservableCollection<AcctManInfo>>(error);
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(147) + error);
                }
                if (list != null)
                {
                    int index = 0;
                    foreach (var info in list)
                    {
                        m_acctList.Add(new AcctManInfo
                        {

                            AcctID = info.AcctID,
                            AcctName = info.AcctName,
                            AcctNumber = info.AcctNumber,
                            Company = info.Company,
                            AcctChecked = info.AcctChecked
                        });

                        // Row parity drives alternating styles: index 0 gets true, index 1 false,
                        // and so on. The flag is set on the deserialized items, which are the ones
                        // that end up bound.
                        info.IsEvenNum = (index % 2) == 0 ? true : false;
                        index += 1;

                    }

                    UserSetAcctInfoList = list;
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(147));
                }

            }
            catch (Exception ex)
            {
                // Call or parse failures are only logged; the bound list keeps its previous value.
                GUtility.WriteSerLog(GUtility.DisText(147) + ex.Message);
            }
        }

        /// <summary>
        /// 显示账套和用户信息
        /// </summary>
        private void ToGetUserList()
        {
            string errorInfo = string.Empty;
            try
            {
                string allUserInfo = "";
                // allUserInfo starts empty, so the left test always passes and GetAcctAllUser is
                // always called. A false return leaves the user list as it was, with nothing
                // logged.
                if (string.IsNullOrEmpty(allUserInfo) && !GUtility.BizExtend.GetAcctAllUser(out allUserInfo))
                {
                    return;
                }

                List<string> list = JsonConvert.DeserializeObject<List<string>>(allUserInfo);
                if (list != null)
                {
                    ObservableCollection<UserManInfo> userList = new ObservableCollection<UserManInfo>();
                    int index = 0;
                    int i = 0;
                    foreach (string user in list)
                    {
                        // i drives row parity: users at positions 0, 2 and 4 get IsEvenNum true.
                        userList.Add(new UserManInfo()
                        {
                            UserChecked = false,
                            UserName = user,
                            IsEvenNum = (i % 2) == 0 ? true : false
                        });
                        // index only lets the first pass through, so the first name in the list
                        // becomes the current user. An empty list leaves username unchanged.
                        if (index == 0)
                        {
                            username = user;
                            index += 1;
                        }
                        i++;
                    }

                    UserManInfoList = userList;
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(148) + errorInfo);
                    // A null deserialization result clears the bound list. errorInfo is still
                    // empty at this point, so the log line carries only the text.
                    UserManInfoList = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are gathered into errorInfo and logged once below instead of being
                // rethrown.
                errorInfo = ex.Message + "\r\n" + ex.Source;
            }
            if (errorInfo != "")
            {
                GUtility.WriteSerLog(GUtility.DisText(148) + errorInfo);
            }
        }
        #endregion

        #region 事件绑定

        /// <summary>
        /// 账套用户设置
        /// </summary>
        public RelayCommand AcctUserSetCommand { get; private set; }

        /// <summary>
        /// 加载窗体
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 用户列表选择改变命令
        /// </summary>
        public RelayCommand<
            System.Windows.Controls.SelectionChangedEventArgs> UserListSelectionChangedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingAcctUserSetCommand()
        {
            //窗体加载完毕
            LoadedCommand = new RelayCommand(() =>
            {
                this.Loaded();
            });

            //账套用户设置命令
            AcctUserSetCommand = new RelayCommand((System.Action)(() =>
            {
                AcctUserSet();
            }));

            //绑定用户选择改变命令
            UserListSelectionChangedCommand = new RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>((arg) => ToUserListSelection(arg));

            //窗体关闭操作
            ClosingCommand = new RelayCommand(() => { Closing(); });

        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void Closing()
        {
            // BeforeClosing runs first. After that the message handlers are dropped and the type
            // is removed from the default container.
            BeforeClosing();
            //注销通知事件
            Messenger.Default.Unregister<NotificationMessage>(this);
            Messenger.Default.Unregister<NotificationMessage<string>>(this);
            SimpleIoc.Default.Unregister<AcctUserSetModel>();
        }
        #endregion
    }
}
