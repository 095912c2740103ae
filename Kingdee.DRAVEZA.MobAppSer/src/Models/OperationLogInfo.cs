/*
 * Holds one operation-log entry as four string properties for data binding. Each setter stores the
 * value and raises PropertyChanged with the property's name only when the new value differs from
 * the stored one, so assigning an equal string again sends no notification.
 */
#region N namespace
using GalaSoft.MvvmLight;

#endregion

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 操作日志model类
    /// </summary>
    public class OperationLogInfo:ObservableObject
    {
        private string m_LogIndex;

        public string LogIndex
        {
            get { return m_LogIndex; }
            set 
            {
                if (m_LogIndex != value)
                {
                    m_LogIndex = value;
                    // The name passed must match the property name exactly, because bindings match
                    // the notification by this string; renaming the property without changing the
                    // string stops the view from updating.
                    this.RaisePropertyChanged("LogIndex");
                }
            }
        }
        private string m_UserName;

        public string UserName
        {
            get { return m_UserName; }
            set 
            {
                if (m_UserName != value)
                {
                    m_UserName = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
        private string m_OpDescription;

        public string OpDescription
        {
            get { return m_OpDescription; }
            set
            {
                if (m_OpDescription != value)
                {
                    m_OpDescription = value;
                    this.RaisePropertyChanged("OpDescription");
                }
            }
        }
        /// <summary>
        /// The time is kept as text, so any formatting or parsing happens outside this class, and
        /// the change check is plain string equality.
        /// </summary>
        private string m_OpTime;

        public string OpTime
        {
            get { return m_OpTime; }
            set
            {
                if (m_OpTime != value)
                {
                    m_OpTime = value;
                    this.RaisePropertyChanged("OpTime");
                }
            }
        }
    }
}
