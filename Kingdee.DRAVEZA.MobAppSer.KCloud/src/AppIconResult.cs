/*
 * Data holders for grouped app entries: an AppGroupEntity carries group and app identifiers plus a
 * list of AppCodeEntity items, each holding an app code and a base service value, all through
 * plain get/set properties.
 */
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer.KCloud
{
    public class AppGroupEntity
    {
        private  string m_GroupID;
        private  string m_AppID;
        private  string m_AppBetaUrl;
        private  string m_GroupName;
        private List<AppCodeEntity> m_AppCodeData;

        /// <summary>
        /// GroupID and GroupName are preset to "", while AppID and AppBetaUrl stay null. The list
        /// is created here through the property, so a new group has an empty, non-null list that is
        /// ready for Add.
        /// </summary>
        public AppGroupEntity()
        {
            m_GroupID = "";
            m_GroupName = "";
            AppCodeData = new List<AppCodeEntity>();
        }

        public string GroupID
        {
            get { return m_GroupID; }
            set { m_GroupID = value; }
        }

        public string AppID
        {
            get { return m_AppID; }
            set { m_AppID = value; }
        }

        public string AppBetaUrl
        {
            get { return m_AppBetaUrl; }
            set { m_AppBetaUrl = value; }
        }

        public string GroupName
        {
            get { return m_GroupName; }
            set { m_GroupName = value; }
        }

        public List<AppCodeEntity> AppCodeData
        {
            get { return m_AppCodeData; }
            set { m_AppCodeData = value; }
        }
    }

    public class AppCodeEntity
    {
        private string m_AppCode;
        private string m_BaseServ;

        public AppCodeEntity()
        {
            // Only AppCode is preset; BaseServ stays null until it is set.
            m_AppCode = "";
        }

        public string AppCode
        {
            get { return m_AppCode; }
            set { m_AppCode = value; }
        }

        public string BaseServ
        {
            get { return m_BaseServ; }
            set { m_BaseServ = value; }
        }
    }
}
