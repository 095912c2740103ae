/*
 * Holds one operation-log row for binding. Each of the four string fields is exposed through a
 * property that stores the value and raises PropertyChanged only when the new value differs from
 * the stored one. The index and the time are kept as text too, so nothing is parsed or formatted
 * here.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class OperationLogInfo : ObservableObject
    {
        private string m_LogIndex;
        private string m_UserName;
        private string m_OpDescription;
        private string m_OpTime;

        public OperationLogInfo()
        {
        }

        /// <summary>
        /// 日志序号
        /// </summary>
        public string LogIndex
        {
            get { return m_LogIndex; }
            set
            {
                // Plain string comparison: assigning the same text again raises nothing, and
                // changing null to a value does raise.
                if (m_LogIndex != value)
                {
                    m_LogIndex = value;
                    RaisePropertyChanged("LogIndex");
                }
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (m_UserName != value)
                {
                    m_UserName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// 操作描述
        /// </summary>
        public string OpDescription
        {
            get { return m_OpDescription; }
            set
            {
                if (m_OpDescription != value)
                {
                    m_OpDescription = value;
                    RaisePropertyChanged("OpDescription");
                }
            }
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string OpTime
        {
            get { return m_OpTime; }
            set
            {
                if (m_OpTime != value)
                {
                    m_OpTime = value;
                    RaisePropertyChanged("OpTime");
                }
            }
        }

    }
}
