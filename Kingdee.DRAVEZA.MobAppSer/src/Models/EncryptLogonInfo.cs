/*
 * Holds one logon record (product, account set, logon type, user, workstation, logon and update
 * times, IP) as strings for WPF data binding. Every setter except those of ModuleID and UserID
 * compares the new value with the stored one and raises PropertyChanged only when it differs, so
 * repeated assignments of the same text cause no refresh. MachineName is computed from IP and
 * WorkStation on each read and is never announced by its own notification.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// ModuleName           字符串          产品名称
    /// AcctName             字符串          账套名称
    /// LogTypeName          字符串          登录类型
    /// UserName             字符串          用户名称
    /// WorkStation          字符串          机器名称
    /// LoginTime            字符串          登录时间
    /// UpdateTime           字符串          更新时间
    /// IP                   字符串          IP
    /// </summary>
    public class EncryptLogonInfo : ObservableObject
    {
        #region 成员变量

        private string m_ModuleName;
        private string m_AcctName;
        private string m_LogTypeName;
        /// <summary>
        /// Backs the AcctUserName property, whose change notification carries the name
        /// "AcctUserName" rather than a name built from this field.
        /// </summary>
        private string m_UserName;
        private string m_WorkStation;
        private string m_LoginTime;
        private string m_UpdateTime;
        private string m_IP;

        /// <summary>
        /// ModuleID and UserID are stored without change notification, so a view bound to them
        /// shows only the value present when the binding was read.
        /// </summary>
        private string m_ModuleID;
        private string m_UserID;

        #endregion

        #region 属性定义
        /// <summary>
        /// 模块ID
        /// </summary>
        public string ModuleID
        {
            get
            {
                return m_ModuleID;
            }
            set
            {
                m_ModuleID = value;
            }
        }
        /// <summary>
        /// ModuleName
        /// </summary>
        public string ModuleName
        {
            get
            {
                return m_ModuleName;
            }
            set
            {
                // String != compares by value, so assigning equal text from a different instance
                // does not raise PropertyChanged.
                if (m_ModuleName != value)
                {
                    m_ModuleName = value;
                    RaisePropertyChanged("ModuleName");
                }
            }
        }

        /// <summary>
        /// AcctName
        /// </summary>
        public string AcctName
        {
            get
            {
                return m_AcctName;
            }
            set
            {
                if (m_AcctName != value)
                {
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName");
                }
            }
        }

        /// <summary>
        /// LogTypeName
        /// </summary>
        public string LogTypeName
        {
            get
            {
                return m_LogTypeName;
            }
            set
            {
                if (m_LogTypeName != value)
                {
                    m_LogTypeName = value;
                    RaisePropertyChanged("LogTypeName");
                }
            }
        }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
            }
        }
        /// <summary>
        /// AcctUserName
        /// </summary>
        public string AcctUserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                if (m_UserName != value)
                {
                    m_UserName = value;
                    RaisePropertyChanged("AcctUserName");
                }
            }
        }

        /// <summary>
        /// WorkStation
        /// </summary>
        public string WorkStation
        {
            get
            {
                return m_WorkStation;
            }
            set
            {
                if (m_WorkStation != value)
                {
                    m_WorkStation = value;
                    RaisePropertyChanged("WorkStation");
                }
            }
        }

        /// <summary>
        /// LoginTime
        /// </summary>
        public string LoginTime
        {
            get
            {
                return m_LoginTime;
            }
            set
            {
                if (m_LoginTime != value)
                {
                    m_LoginTime = value;
                    RaisePropertyChanged("LoginTime");
                }
            }
        }

        /// <summary>
        /// UpdateTime
        /// </summary>
        public string UpdateTime
        {
            get
            {
                return m_UpdateTime;
            }
            set
            {
                if (m_UpdateTime != value)
                {
                    m_UpdateTime = value;
                    RaisePropertyChanged("UpdateTime");
                }
            }
        }

        /// <summary>
        /// IP
        /// </summary>
        public string IP
        {
            get
            {
                return m_IP;
            }
            set
            {
                if (m_IP != value)
                {
                    m_IP = value;
                    RaisePropertyChanged("IP");
                }
            }
        }

        /// <summary>
        /// Read-only label built from IP and WorkStation; no notification is raised for it, so
        /// bindings do not refresh when IP or WorkStation change.
        /// </summary>
        public string MachineName
        {
            get
            {
                try
                {
                    // With no IP the label is just the workstation name, which may itself be null.
                    if (string.IsNullOrEmpty(m_IP))
                        return this.m_WorkStation;

                    // Split on '.' has no length check; the two lookups below need at least four
                    // parts.
                    var machineArr = this.m_IP.Split('.');

                    return machineArr[2] + "." + machineArr[3] + "_" + this.m_WorkStation;
                }
                catch
                {
                    // An IP with fewer than four dot-separated parts, such as "localhost", makes
                    // the indexing throw and ends here, giving "PC01 localhost".
                    return this.m_WorkStation + " " + this.m_IP;
                }
            }
        }

        #endregion

    }
}
