/*
 * Plain data holder for one attached product's ID, name, serial number, preinstalled count and
 * time range, with no change notification or validation.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 附属产品数据
    /// </summary>
    public class SlaveProdData
    {
        private string m_SlaveProdID;
        private string m_SlaveProdName;
        private string m_SlaveProdSN;
        private string m_Count;     //附属产品预装数量
        private string m_StartTime; //开始时间
        private string m_EndTime;   //结束时间

        /// <summary>
        /// Every string starts as "" rather than null, and Count starts as the text "0", so a fresh
        /// object can be shown or parsed without null checks.
        /// </summary>
        public SlaveProdData()
        {
            m_SlaveProdID = "";
            m_SlaveProdName = "";
            m_SlaveProdSN = "";
            m_Count = "0";
            m_StartTime = "";
            m_EndTime = "";
        }

        public string SlaveProdID
        {
            get { return m_SlaveProdID; }
            set { m_SlaveProdID = value; }
        }

        public string SlaveProdName
        {
            get { return m_SlaveProdName; }
            set { m_SlaveProdName = value; }
        }

        public string SlaveProdSN
        {
            get { return m_SlaveProdSN; }
            set { m_SlaveProdSN = value; }
        }

        /// <summary>
        /// Count is text; nothing here checks that it holds a number.
        /// </summary>
        public string Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }

        public string StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        public string EndTime
        {
            get { return m_EndTime; }
            set { m_EndTime = value; }
        }
    }
}
