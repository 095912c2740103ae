/*
 * Plain data holders for account and organisation data: an admin record with identity, token and
 * expiry fields plus a list of OrgEntity items, a product record, an employee registration record
 * and a password holder. Every member is a field exposed through a get/set property with no checks
 * or conversion, so any value, null included, can be assigned. Constructors preset most string
 * fields to the empty string, so new objects read back "" there. The two reference-typed members,
 * the admin record's org list and the employee's account, start out null. EmployeeEntity links to
 * AccountInfor through its account member.
 */
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer.KCloud
{
    /// <summary>
    /// CMC返回数据结构
    /// </summary>
    public class AdminOrgsEntity
    {
        private string m_UID;               //用户ID
        private string m_Name;              //用户名
        private string m_Sex;               //性别
        private string m_Token;             //UidToken
        private string m_ExpireTime;        //过期时间
        private string m_UidAccessToken;    //访问令牌
        private List<OrgEntity> m_OrgList;  //账套列表

        /// <summary>
        /// Sets every string field to "" but leaves m_OrgList untouched, so OrgList returns null
        /// until a caller assigns a list.
        /// </summary>
        public AdminOrgsEntity()
        {
            m_UID = "";
            m_Name = "";
            m_Sex = "";
            m_Token = "";
            m_ExpireTime = "";
            m_UidAccessToken = "";
        }

        public string UID
        {
            get { return m_UID; }
            set { m_UID = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Sex
        {
            get { return m_Sex; }
            set { m_Sex = value; }
        }

        public string Token
        {
            get { return m_Token; }
            set { m_Token = value; }
        }

        /// <summary>
        /// The expiry and both tokens are kept as raw strings; nothing here parses or compares the
        /// expiry, so any check against the current time has to happen wherever the property is
        /// read.
        /// </summary>
        public string ExpireTime
        {
            get { return m_ExpireTime; }
            set { m_ExpireTime = value; }
        }

        public string UidAccessToken
        {
            get { return m_UidAccessToken; }
            set { m_UidAccessToken = value; }
        }

        /// <summary>
        /// The setter stores the caller's list reference as is, so later Add or Remove calls made
        /// through either reference are seen through both.
        /// </summary>
        public List<OrgEntity>  OrgList
        {
            get { return m_OrgList; }
            set { m_OrgList = value; }
        }
    }

    public class ProductEntity
    {
        private string m_PID;               //产品编码
        private string m_NetID;             //产品网关编码
        private string m_ProdName;          //产品名称
        private string m_CloudProdCode;     //云平台产品编码
        private string m_CloudProId;        //云平台产品ID
        private string m_BindShieldId;      //盾牌Id
        private string m_BindShieldStatus;  //激活状态

        /// <summary>
        /// All seven string fields start as "", so a product that is never filled in further reads
        /// back empty strings, never null.
        /// </summary>
        public ProductEntity()
        {
            m_PID = "";
            m_NetID = "";
            m_ProdName = "";
            m_CloudProdCode = "";
            m_CloudProId = "";
            m_BindShieldId = "";
            m_BindShieldStatus = "";
        }

        public string PID
        {
            get { return m_PID; }
            set { m_PID = value; }
        }

        public string NetID
        {
            get { return m_NetID; }
            set { m_NetID = value; }
        }

        public string ProdName
        {
            get { return m_ProdName; }
            set { m_ProdName = value; }
        }

        public string CloudProdCode
        {
            get { return m_CloudProdCode; }
            set { m_CloudProdCode = value; }
        }

        public string CloudProId
        {
            get { return m_CloudProId; }
            set { m_CloudProId = value; }
        }

        public string BindShieldId
        {
            get { return m_BindShieldId; }
            set { m_BindShieldId = value; }
        }

        public string BindShieldStatus
        {
            get { return m_BindShieldStatus; }
            set { m_BindShieldStatus = value; }
        }
    }

    //员工信息注册数据结构
    public class EmployeeEntity
    {
        private string m_name;
        private string m_phone;
        private string m_email;
        private string m_gender;
        private string m_openId;
        private string m_msgId;
        private string m_msg;       //用来申请账套的报错信息
        private string m_regSource; //用户注册来源
        private string m_department;    //部门
        /// <summary>
        /// This public field is also the backing store of the account property, so both read and
        /// write the same reference. No constructor sets it, so it starts null.
        /// </summary>
        public AccountInfor m_account; 

        public string name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        public string phone
        {
            set { m_phone = value; }
            get { return m_phone; }

        }

        public string email
        {
            set { m_email = value; }
            get { return m_email; }
        }

        public string gender
        {
            set { m_gender = value; }
            get { return m_gender; }
        }

        public string openId
        {

            set { m_openId = value; }
            get { return m_openId; }
        }

        public string msgId
        {
            set { m_msgId = value; }
            get { return m_msgId; }
        }

        public string msg
        {
            set { m_msg = value; }
            get { return m_msg; }
        }

        public string regSource
        {
            set { m_regSource = value; }
            get { return m_regSource; }
        }

        public string department
        {
            set { m_department = value; }
            get { return m_department; }
        }

        public AccountInfor account
        {
            set { m_account = value; }
            get { return m_account; }
        }

        /// <summary>
        /// Sets the nine private string fields to "" but not m_account, so account stays null and
        /// reading account.password throws until an AccountInfor is assigned.
        /// </summary>
        public EmployeeEntity()
        {
            m_email = "";
            m_gender = "";
            m_name = "";
            m_openId = "";
            m_phone = "";
            m_regSource = "";
            m_msg = "";
            m_msgId = "";
            m_department = "";
        }
    }

    //账户登录密码
    public class AccountInfor
    {
        private string m_password;      //账户登录密码
        /// <summary>
        /// 用户登录密码
        /// </summary>
        public string password
        {
            get { return m_password; }
            set { m_password = value; }

        }

        /// <summary>
        /// The password starts as "", so it reads back as null only if a caller assigns null
        /// explicitly.
        /// </summary>
        public AccountInfor()
        {
            m_password = "";
        }
    }
}
