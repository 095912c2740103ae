/*
 * Holds one record as plain read-write properties, each backed by a private field, with no
 * validation, logic or storage of its own. The constructor gives every string property empty text,
 * the numeric ones zero and IsFree true, so a new instance starts with no null strings.
 */
using System.Data.SQLite;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL
{
    public class LocalAppInfor
    {
        private int m_ID;
        /// <summary>
        /// The constructor never sets ID, so it keeps the int default of 0 until a caller assigns
        /// it.
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set { this.m_ID = value; }
        }

        private int m_OrderIndex;
        public int OrderIndex
        {
            get { return m_OrderIndex; }
            set { this.m_OrderIndex = value; }
        }

        private string m_ProductID;
        public string ProductID
        {
            get { return m_ProductID; }
            set { this.m_ProductID = value; }
        }

        private string m_AppCode;
        public string AppCode
        {
            get { return m_AppCode; }
            set { this.m_AppCode = value; }
        }

        private string m_AppCaption;
        public string AppCaption
        {
            get { return m_AppCaption; }
            set { this.m_AppCaption = value; }
        }

        private string m_LocalPackageVer;
        public string LocalPackageVer
        {
            get { return m_LocalPackageVer; }
            set { this.m_LocalPackageVer = value; }
        }

        /// <summary>
        /// Both date values are kept as plain strings, and the setters accept any text, empty
        /// included, without checking a format.
        /// </summary>
        private string m_SetupDate;
        public string SetupDate
        {
            get { return m_SetupDate; }
            set { this.m_SetupDate = value; }
        }

        private string m_CreateDate;
        public string CreateDate
        {
            get { return m_CreateDate; }
            set { this.m_CreateDate = value; }
        }

        /// <summary>
        /// Any int is accepted here; the constructor starts it at 0.
        /// </summary>
        private int m_Status;
        public int Status
        {
            get { return m_Status; }
            set { this.m_Status = value; }
        }

        private string m_Description;
        public string Description
        {
            get { return m_Description; }
            set { this.m_Description = value; }
        }

        /// <summary>
        /// Starts as true in the constructor, not false.
        /// </summary>
        private bool m_IsFree;

        public bool IsFree
        {
            get { return m_IsFree; }
            set { m_IsFree = value; }
        }


        /// <summary>
        /// The setters still accept null later.
        /// </summary>
        public LocalAppInfor()
        {
            OrderIndex = 0;
            ProductID = "";
            AppCode = "";
            AppCaption = "";
            LocalPackageVer = "";
            SetupDate = "";
            CreateDate = "";
            Status = 0;
            Description = "";
            IsFree = true;
        }
    
    }
}
