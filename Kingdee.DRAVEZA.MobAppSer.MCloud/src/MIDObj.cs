/*
 * Plain holder for one account's details: id, password, company name, email, contact name and
 * phone. GetEIDDetail fills every field except Pwd from the cloud reply. UpdateMIDInfor sends all
 * six fields as query values.
 */
namespace Kingdee.DRAVEZA.MobAppSer.MCloud
{
    public class MIDObj
    {
        private string m_mID;
        /// <summary>
        /// mID
        /// </summary>
        public string MID
        {
            get { return m_mID; }
            set { m_mID = value; }
        }
        /// <summary>
        /// Only UpdateMIDInfor reads this field, and GetEIDDetail never sets it. An object fetched
        /// from the cloud therefore needs Pwd set before it is passed to an update.
        /// </summary>
        private string m_Pwd;
        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd
        {
            get { return m_Pwd; }
            set { m_Pwd = value; }
        }
        private string m_custName;

        /// <summary>
        /// 名称
        /// </summary>
        public string CustName
        {
            get { return m_custName; }
            set { m_custName = value; }
        }
        private string m_email;
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get { return m_email; }
            set { m_email = value; }
        }
        private string m_contactname;
        /// <summary>
        /// 联系人
        /// </summary>
        public string ContactName
        {
            get { return m_contactname; }
            set { m_contactname = value; }
        }
        private string m_phone;
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone
        {
            get { return m_phone; }
            set { m_phone = value; }
        }
    }
}
