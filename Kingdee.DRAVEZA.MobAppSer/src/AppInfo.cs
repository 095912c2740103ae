/*
 * Holds one application or service entry for data binding: name, description, numeric status,
 * image file name and code, service started and update flags, progress and display flags, and the
 * text, class and route of an operation button. Most setters skip equal values and otherwise raise
 * PropertyChanged with a literal name that must match the property name exactly. OpButtonClass,
 * OpButtonRouteName and IsFree only store their values, so views bound to them are not refreshed
 * when they change. The remaining days are kept as a string, so nothing here parses them or checks
 * their range.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class AppInfo:ObservableObject
    {
        bool m_IsShowProgressBar;
        bool m_IsOnlyShow;
        string m_AppName;
        string m_Description;
        /// <summary>
        /// An int that starts at 0. Like the strings, it is compared with != and notified only on
        /// change.
        /// </summary>
        int m_Status;
        string m_AppImageFileName;
        string m_AppCode;
        bool m_IsServiceStarted;
        bool m_IsServiceUpdate;
        string m_ServiceProStatus;
        bool m_IsShowOpButton;
        string m_OpButtonText;
        string m_OpButtonClass;
        string m_OpButtonRouteName;
        string m_AppLeaveDays;
        string m_ServiceUseStatusText;
        bool m_IsFree;

        public AppInfo()
        {

        }
        public bool IsShowProgressBar
        {
            get { return m_IsShowProgressBar; }
            set
            {
                // Skipping equal values stops bound views from being refreshed by assignments that
                // change nothing.
                if (m_IsShowProgressBar != value)
                {
                    m_IsShowProgressBar = value;
                    RaisePropertyChanged("IsShowProgressBar");
                }
            }
        }
        public bool IsOnlyShow
        {
            get { return m_IsOnlyShow; }
            set
            {
                if (m_IsOnlyShow != value)
                {
                    m_IsOnlyShow = value;
                    RaisePropertyChanged("IsOnlyShow");
                }
            }
        }
        public string AppName
        {
            get { return m_AppName; }
            set
            {
                // For strings, != compares by value, so setting the same text again raises no
                // event.
                if (m_AppName != value)
                {
                    m_AppName = value;
                    RaisePropertyChanged("AppName");
                }
            }
        }
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }
        public int Status
        {
            get { return m_Status; }
            set
            {
                if (m_Status != value)
                {
                    m_Status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }
        public string AppImageFileName
        {
            get { return m_AppImageFileName; }
            set
            {
                if (m_AppImageFileName != value)
                {
                    m_AppImageFileName = value;
                    RaisePropertyChanged("AppImageFileName");
                }
            }
        }
        public string AppCode
        {
            get { return m_AppCode; }
            set
            {
                if (m_AppCode != value)
                {
                    m_AppCode = value;
                    RaisePropertyChanged("AppCode");
                }
            }
        }
        /// <summary>
        /// Service start and update flags raise a change event when they change.
        /// </summary>
        public bool IsServiceStarted
        {
            get { return m_IsServiceStarted; }
            set
            {
                if (m_IsServiceStarted != value)
                {
                    m_IsServiceStarted = value;
                    RaisePropertyChanged("IsServiceStarted");
                }
            }
        }
        /// <summary>
        /// 是否有新版本
        /// </summary>
        public bool IsServiceUpdate
        {
            get { return m_IsServiceUpdate; }
            set
            {
                // Like IsServiceStarted, this raises the event only when the flag actually flips.
                if (m_IsServiceUpdate != value)
                {
                    m_IsServiceUpdate = value;
                    RaisePropertyChanged("IsServiceUpdate");
                }
            }
        }
        public string ServiceProStatus
        {
            get { return m_ServiceProStatus; }
            set
            {
                // Kept as free text; this setter does not validate it against any fixed set of
                // values.
                if (m_ServiceProStatus != value)
                {
                    m_ServiceProStatus = value;
                    RaisePropertyChanged("ServiceProStatus");
                }
            }
        }
        public bool IsShowOpButton
        {
            get { return m_IsShowOpButton; }
            set
            {
                if (m_IsShowOpButton != value)
                {
                    m_IsShowOpButton = value;
                    RaisePropertyChanged("IsShowOpButton");
                }
            }
        }
        public string OpButtonText
        {
            get { return m_OpButtonText; }
            set
            {
                if (m_OpButtonText != value)
                {
                    m_OpButtonText = value;
                    RaisePropertyChanged("OpButtonText");
                }
            }
        }
        public string OpButtonClass
        {
            get { return m_OpButtonClass; }
            // OpButtonClass and OpButtonRouteName are stored without a change event, so set them
            // before the object is bound if views must show them.
            set { m_OpButtonClass = value; }
        }
        public string OpButtonRouteName
        {
            get { return m_OpButtonRouteName; }
            set { m_OpButtonRouteName = value; }
        }
        /// <summary>
        /// 服务免费过期剩余天数
        /// </summary>
        public string AppLeaveDays
        {
            get { return m_AppLeaveDays; }
            set
            {
                if (m_AppLeaveDays != value)
                {
                    // Stored as received, so an empty or non-numeric string is kept as is.
                    m_AppLeaveDays = value;
                    RaisePropertyChanged("AppLeaveDays");
                }
            }
        }
        /// <summary>
        /// 服务使用状态描述
        /// </summary>
        public string ServiceUseStatusText
        {
            get { return m_ServiceUseStatusText; }
            set
            {
                if (m_ServiceUseStatusText != value)
                {
                    m_ServiceUseStatusText = value;
                    RaisePropertyChanged("ServiceUseStatusText");
                }
            }
        }
        /// <summary>
        /// 是否免费
        /// </summary>
        public bool IsFree
        {
            get { return m_IsFree; }
            // Stores the value without notifying, unlike the flags above.
            set { m_IsFree = value; }
        }
    }
}
