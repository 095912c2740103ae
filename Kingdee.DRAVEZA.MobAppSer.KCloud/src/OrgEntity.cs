/*
 * Holds one organisation (account set) record as plain get/set properties over private fields,
 * with no validation or behaviour of its own. The constructor sets every string field to an empty
 * string, so those properties return null only if a caller assigns null.
 */
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer.KCloud
{
    /// <summary>
    /// 账套（企业）信息
    /// </summary>
    public class OrgEntity
    {
        private string m_TID;               //云团队ID
        private string m_EID;               //企业ID
        private string m_OrgName;           //企业名称
        private string m_OrgStatus;         //企业状态
        private string m_OrgSecret;         //企业密钥
        private string m_OrgCreator;        //企业创建者
        private List<ProductEntity> m_ProductList;  //产品实例列表

        public OrgEntity()
        {
            m_TID = "";
            m_EID = "";
            m_OrgName = "";
            m_OrgStatus = "";
            m_OrgSecret = "";
            m_OrgCreator = "";
        }

        public string TID
        {
            get { return m_TID; }
            set { m_TID = value; }
        }

        public string EID
        {
            get { return m_EID; }
            set { m_EID = value; }
        }

        public string OrgName
        {
            get { return m_OrgName; }
            set { m_OrgName = value; }
        }

        public string OrgStatus
        {
            get { return m_OrgStatus; }
            set { m_OrgStatus = value; }
        }

        public string OrgSecret
        {
            get { return m_OrgSecret; }
            set { m_OrgSecret = value; }
        }

        public string OrgCreator
        {
            get { return m_OrgCreator; }
            set { m_OrgCreator = value; }
        }

        /// <summary>
        /// The constructor does not create this list, so ProductList returns null until a caller
        /// assigns one; check for null before adding to it or enumerating it.
        /// </summary>
        public List<ProductEntity> ProductList
        {
            get { return m_ProductList; }
            set { m_ProductList = value; }
        }
    }
}
