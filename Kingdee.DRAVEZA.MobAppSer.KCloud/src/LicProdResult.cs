/*
 * Data holders for license items. A trial item carries its name, period, limits, status flags and
 * a nested ProdTrialData with start time, end time and count. A genuine item carries product
 * identifiers, a cdkey, a count and a date range. All values, counts and dates included, are kept
 * as strings and passed through get/set properties unchanged, with no parsing or validation.
 * Constructors give every string field a default, so a new object yields no null from them until a
 * caller assigns one.
 */
namespace Kingdee.DRAVEZA.MobAppSer.KCloud
{
    /// <summary>
    /// CMC返回数据结构
    /// </summary>
    public class SubLicTrialItem
    {
        private string m_EncryptID;                 //授权码 / 小组(试用服务器名字)
        private string m_LicName;                   //授权名称（就是试用项目如：班级数,学生数,小组件数）
        private string m_Life;                      //试用时间段 / 临时授权情况1：0/1 - a 创建、2：0/2 - a.b 删除
        private string m_MaxUseCount;               //最大的试用数量
        private string m_TrialStatus;               //状态
        private string m_ISUpdate;                  //是否更新
        private string m_MemblockName;              //数据库文件名称
        private ProdTrialData m_TrialData;          //具体的请求信息

        /// <summary>
        /// 试用项目类型构造函数
        /// </summary>
        public SubLicTrialItem()
        {
            m_EncryptID = "";
            m_LicName = "";
            m_Life = "";
            // Flag and numeric fields get non-empty defaults: ISUpdate is "N", MaxUseCount and
            // TrialStatus are "0", while the text fields start as "".
            m_ISUpdate = "N";
            m_MaxUseCount = "0";
            m_TrialStatus = "0";
            m_MemblockName = "";
            // TrialData is created here so callers can set TrialData.StartTime and the other
            // nested values on a new item without allocating one first; assigning TrialData
            // replaces this instance.
            m_TrialData = new ProdTrialData();
        }

        public string EncryptID
        {
            set { m_EncryptID = value; }
            get { return m_EncryptID; }
        }

        public string LicName
        {
            get { return m_LicName; }
            set { m_LicName = value; }
        }

        public string Life
        {
            get { return m_Life; }
            set { m_Life = value; }
        }

        public string MaxUseCount
        {
            set { m_MaxUseCount = value; }
            get { return m_MaxUseCount; }
        }

        public string TrialStatus
        {
            set { m_TrialStatus = value; }
            get { return m_TrialStatus; }
        }

        public string ISUpdate
        {
            get { return m_ISUpdate; }
            set { m_ISUpdate = value; }
        }

        public string MemblockName
        {
            get { return m_MemblockName; }
            set { m_MemblockName = value; }
        }

        /// <summary>
        /// The setter accepts null, after which reads such as TrialData.StartTime throw a
        /// NullReferenceException.
        /// </summary>
        public ProdTrialData TrialData
        {
            set { m_TrialData = value; }
            get { return m_TrialData; }
        }
    }

    /// <summary>
    /// 试用具体数值类型
    /// </summary>
    public class ProdTrialData
    {
        private string m_StartTime;                 //开始时间
        private string m_EndTime;                   //终止时间
        private string m_TryCount;                  //可用试用数量

        public ProdTrialData()
        {
            // All three values start as "". TryCount gets no "0" default, unlike MaxUseCount and
            // Count, so a new instance's TryCount is empty rather than a number.
            m_StartTime = "";
            m_EndTime = "";
            m_TryCount = "";
        }

        public string StartTime
        {
            set { m_StartTime = value; }
            get { return m_StartTime; }
        }

        public string EndTime
        {
            set { m_EndTime = value; }
            get { return m_EndTime; }
        }

        public string TryCount
        {
            get { return m_TryCount; }
            set { m_TryCount = value; }
        }
    }

    /// <summary>
    /// 正式许可结构
    /// </summary>
    public class SubLicGenuineItem
    {
        private string m_ProdID;                    //正式授权标识 / 产品ID
        private string m_ProdName;                  //产品名称
        private string m_ProdCdkey;                 //Cdkey 计算许可的参数，产品发布的时候会生产2个码 Cdkey 是其中的一个
        private string m_ProdNo;                    //产品编码
        private string m_Count;                     //授权数量
        private string m_StartDate;                 //开始日期
        private string m_ExpireDate;                //终止日期

        public SubLicGenuineItem()
        {
            m_ProdID = "";
            m_ProdName = "";
            m_ProdCdkey = "";
            m_ProdNo = "";
            // Count is the only field here preset to "0"; both dates start empty, so a new item
            // has no date range until StartDate and ExpireDate are assigned.
            m_Count = "0";
            m_StartDate = "";
            m_ExpireDate = "";
        }

        public string ProdID
        {
            set { m_ProdID = value; }
            get { return m_ProdID; }
        }

        public string ProdName
        {
            get { return m_ProdName; }
            set { m_ProdName = value; }
        }

        public string ProdCdkey
        {
            get { return m_ProdCdkey; }
            set { m_ProdCdkey = value; }
        }

        public string ProdNo
        {
            set { m_ProdNo = value; }
            get { return m_ProdNo; }
        }

        public string Count
        {
            set { m_Count = value; }
            get { return m_Count; }
        }

        public string StartDate
        {
            get { return m_StartDate; }
            set { m_StartDate = value; }
        }

        public string ExpireDate
        {
            get { return m_ExpireDate; }
            set { m_ExpireDate = value; }
        }
    }
}
