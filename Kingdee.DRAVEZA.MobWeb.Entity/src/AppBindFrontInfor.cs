/*
 * Plain carriers for data exchanged with cloud services: application binding status with its
 * per-application server list, an application license record and a forum user record. They hold
 * only strings, so dates and flags keep whatever text format the sender used.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobWeb.Entity
{
    /// <summary>
    /// 上传云端的应用绑定信息
    /// </summary>
    public class AppBindFrontInfor
    {
        /// <summary>
        /// The list starts empty so ServerList can be added to at once. The setter accepts null,
        /// which replaces the list.
        /// </summary>
        private List<AppBindFrontItemInfor> _serverList = new List<AppBindFrontItemInfor>();

        public string EID { get; set; }
        public string Mode { get; set; }
        public string ProductID { get; set; }
        public string AppServer_Ver { get; set; }
        public string Product_Ver { get; set; }
        public string NetID { get; set; }

        public List<AppBindFrontItemInfor> ServerList
        {
            get { return _serverList; }
            set { _serverList = value; }
        }
    }

    public class AppBindFrontItemInfor
    {
        public string AppCode { get; set; }
        public string CreateTime { get; set; }
        public string On { get; set; }
        public string Ver { get; set; }
    }

    /// <summary>
    /// 应用许可
    /// </summary>
    public class LicenseInfo
    {
        public string AppCode { get; set; }
        public string Type { get; set; }        //0试用 1购买
        public string ActiveCode { get; set; }
        public string License { get; set; }
        public string EndDate { get; set; }
        public string Properties { get; set; }
    }

    /// <summary>
    /// 论坛用户(属性顺序和名称即提交格式)
    /// </summary>
    public class ForumUserInfo
    {
        /// <summary>
        /// Per the class note, renaming or reordering these seven properties changes the submitted
        /// format.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        public string NickName { get; set; }
        public string RealName { get; set; }
        public string EMail { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
    }
}
