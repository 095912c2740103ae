/*
 * Holds one login record for data binding: module, account, log type, user, workstation, login and
 * update times, and IP address. The string setters raise PropertyChanged only on a real change,
 * while ModuleID and UserID are plain auto-properties. MachineName is computed from the IP and the
 * workstation each time it is read. It raises no event of its own, so a view bound to it does not
 * refresh when either of those values changes.
 */
using System;
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class EncryptLogonInfo : ObservableObject
    {
        string m_ModuleName;
        string m_AcctName;
        string m_LogTypeName;
        /// <summary>
        /// This field backs AcctUserName; the class has no UserName property.
        /// </summary>
        string m_UserName;
        string m_WorkStation;
        string m_LoginTime;
        string m_UpdateTime;
        string m_IP;
        public string ModuleID { get; set; }
        public string ModuleName
        {
            get { return m_ModuleName; }
            set 
            {
                if (m_ModuleName != value)
                {
                    m_ModuleName = value;
                    RaisePropertyChanged("ModuleName");
                }
            }
        }
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    m_AcctName = value;
                    RaisePropertyChanged("AcctName");
                }
            }
        }
        public string LogTypeName
        {
            get { return m_LogTypeName; }
            set
            {
                if (m_LogTypeName != value)
                {
                    m_LogTypeName = value;
                    RaisePropertyChanged("LogTypeName");
                }
            }
        }
        public string UserID { get; set; }
        /// <summary>
        /// Raises "AcctUserName", so bindings to this property are refreshed by that event.
        /// </summary>
        public string AcctUserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName != value)
                {
                    m_UserName = value;
                    RaisePropertyChanged("AcctUserName");
                }
            }
        }
        public string WorkStation
        {
            get { return m_WorkStation; }
            set
            {
                if (m_WorkStation != value)
                {
                    m_WorkStation = value;
                    RaisePropertyChanged("WorkStation");
                }
            }
        }
        public string LoginTime
        {
            get { return m_LoginTime; }
            set
            {
                if (m_LoginTime != value)
                {
                    m_LoginTime = value;
                    RaisePropertyChanged("LoginTime");
                }
            }
        }
        public string UpdateTime
        {
            get { return m_UpdateTime; }
            set
            {
                if (m_UpdateTime != value)
                {
                    m_UpdateTime = value;
                    RaisePropertyChanged("UpdateTime");
                }
            }
        }
        public string IP
        {
            get { return m_IP; }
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
        /// Builds a short label from the last two parts of the IP address joined to the workstation
        /// name. The label falls back to the raw values when the IP is empty or has fewer than four
        /// dot-separated parts.
        /// </summary>
        public string MachineName
        {
            get
            {
                try
                {
                    // A null or empty IP gives the workstation name on its own.
                    if (!string.IsNullOrEmpty(m_IP))
                    {
                        string[] ipArr = m_IP.Split('.');
                        return ipArr[2] + "." + ipArr[3] + "_" + m_WorkStation;
                    }
                    else
                    {
                        return m_WorkStation;
                    }
                }
                catch
                {
                    // An IP with fewer than four parts, such as "10.0", indexes past the end of
                    // the array and ends up here. The result is the workstation, a space, then the
                    // raw IP, for example "WS1 10.0".
                    return m_WorkStation + " " + m_IP;
                }
            }
        }
    }
}
