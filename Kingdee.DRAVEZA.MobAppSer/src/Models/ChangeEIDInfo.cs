/*
 * Holds an enterprise name and identifier for an EID switching view; only EName raises
 * PropertyChanged, so bindings refresh when the name changes but not when EID is reassigned.
 */
using Kingdee.DRAVEZA.MobWeb.Enter;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// EID切换界面对象
    /// </summary>
    public class ChangeEIDInfo : GalaSoft.MvvmLight.ObservableObject
    {
        string m_EName;
        /// <summary>
        /// 企业名称
        /// </summary>
        public string EName
        {
            get { return m_EName; }
            set 
            { 
                // Setting the same name again raises no notification.
                if (m_EName != value)
                { 
                    m_EName = value;
                    RaisePropertyChanged("EName");
                }
            }
        }
        /// <summary>
        /// EID starts as an empty string rather than null.
        /// </summary>
        string m_EID = "";
        /// <summary>
        /// 企业识别号
        /// </summary>
        public string EID 
        {
            get { return m_EID; }
            set { m_EID = value; }
        }      

    }
}
