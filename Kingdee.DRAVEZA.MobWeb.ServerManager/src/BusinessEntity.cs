/*
 * Entities and constants for the server manager's local tables: users, usage records and
 * sub-licence modules. It also holds enums for an entity's edit state and a user's status.
 * UserCollection and ModuleCollection are List<T> subclasses that add no members.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 实体的操作状态
    /// </summary>
    public enum ModuleOperate
    {
        /// <summary>
        /// Unknow is listed first, so it has value 0 and is what an unassigned ModuleOperate holds.
        /// </summary>
        Unknow,
        AddNew,
        Modify
    }

    /// <summary>
    /// 用户使用状态（t_ns_users.FUsingStatus）
    /// </summary>
    public enum UserUsingStatus
    {
        /// <summary>
        /// The explicit values match the numbers stored in FUsingStatus. Since UserInfo.UsingStatus
        /// is an int, a cast converts between them, and an out-of-range number casts without error
        /// but matches no member.
        /// </summary>
        Disabled = 0,
        Normal = 1,
        Deleted = 2
    }

    /// <summary>
    /// 本地库的表名
    /// </summary>
    internal class RecTableNames
    {
        /// <summary>
        /// Being const, these names are compiled into each use site, and internal limits them to
        /// this assembly.
        /// </summary>
        public const string Users = "t_ns_users";
        public const string UserUsingRec = "t_ns_UsingRec";
        public const string SubLicInfor = "t_ns_SubLicInfor";
    }

    /// <summary>
    /// 用户（t_ns_users，属性 X 对应列 FX）
    /// </summary>
    public class UserInfo
    {
        public string UserID { get; set; }
        public string OrgID { get; set; }
        public string UserName { get; set; }
        public string EmailOrPhone { get; set; }
        public string Password { get; set; }
        public string KDPassport { get; set; }
        public string KDPassportStatus { get; set; }
        public int UsingStatus { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// IsAdmin is an int here, unlike the bool in the account manager's UserManInfo.
        /// </summary>
        public int IsAdmin { get; set; }
        public string LoginID { get; set; }
    }

    public class UserCollection : List<UserInfo>
    {
    }

    /// <summary>
    /// 用户使用记录（t_ns_UsingRec，属性 X 对应列 FX）
    /// </summary>
    public class LogonUserInfo
    {
        public long RecID { get; set; }
        public string PID { get; set; }
        public string AcctUserName { get; set; }
        public string ModuleID { get; set; }
        public string WorkStation { get; set; }
        public string IP { get; set; }
        public int LogType { get; set; }
        public string GroupID { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>
    /// 授权模块（云产品子许可）
    /// ERItemType：2 正式；3 从未试用；4 试用中；5 试用已过期；11 需提示去试用
    /// </summary>
    public class ModuleInfo
    {
        public string ID { get; set; }
        public string ModuleName { get; set; }
        public string GroupName { get; set; }
        public string SubLicSNO { get; set; }
        public int Flags { get; set; }
        public string ServiceEndDate { get; set; }
        /// <summary>
        /// The site counts are short, so they hold values up to 32767.
        /// </summary>
        public short MaxSiteCount { get; set; }
        public short UsedSiteCount { get; set; }
        public int SortID { get; set; }
        /// <summary>
        /// The codes in the summary are stored as text, so they are compared as strings such as
        /// "4", not as numbers.
        /// </summary>
        public string ERItemType { get; set; }
    }

    public class ModuleCollection : List<ModuleInfo>
    {
    }
}
