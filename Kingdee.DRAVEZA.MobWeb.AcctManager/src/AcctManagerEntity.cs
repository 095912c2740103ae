/*
 * Declares the contract for account-set database management and the small data shapes around it.
 * Implementations create, delete, back up, restore, shrink, script and upgrade databases, list
 * account sets, manage which account sets a user sees, and handle cloud-disk backup steps. Most
 * operations return a bool together with an out string, or, for batch create and delete, a
 * dictionary of failures. GAcctManagerCommon keeps template file bytes in static fields that any
 * code in the process can read or replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// 账套管理数据访问接口
    /// </summary>
    public interface IAcctManagerDBDal
    {
        Dictionary<string, string> Params { get; set; }
        /// <summary>
        /// An interface default is bound at the call site from the static type. A call made through
        /// IAcctManagerDBDal without an argument therefore always passes CID_PRIVATE, whatever
        /// default an implementing class declares.
        /// </summary>
        string GetInstallPath(COM_INSTALL_DIR installType = COM_INSTALL_DIR.CID_PRIVATE);
        string GetRegInstallPath();
        string AppPrefix();
        /// <summary>
        /// Because failList is an out parameter here and in DeleteDB, every implementation must
        /// assign it before returning, even when every database succeeds.
        /// </summary>
        bool CreateDB(List<string> dbNameList, string dbPath, bool bForceCreate, out Dictionary<string, string> failList);
        bool DeleteDB(List<string> dbNameList, bool bForceDel, out Dictionary<string, string> failList);
        bool BackupDB(string sBackFileName, string sPath, string sSourceDB, string sSourceDBName, bool bZipFile, out string smsg);
        bool RecoverDB(string backname, string objPath, string objdb, string objdbname, string sdataname, string slogname, out string smsg);
        DataTable GetAcctList2();
        string UpgradeCloudDiskAcct(string totalPath, string backFileName, string dateTimeDir, string sourceDB, string sourceDBName, out bool bTip, out string smsg);
        string SetCloudDiskAcctAplication(Dictionary<string, string> para, out string iUpID, out bool bTip, out string smsg);
        Dictionary<string, string> SetCloudDiskAcctPutFile(Dictionary<string, string> para, string strTid, string secret, out bool bTip, out string smsg);
        void UpdateKDCloudDiskBakDate(string acctNum);
        bool AcctlistForUser(string username, out string retData);
        bool SaveAcctUserList(string username, string acctlist, out string retdata);
        bool AddUserToLocal(string userinfo, string sdbnum, out string smsg);
        bool ShrinkDB(string sdbnum, out string smsg);
        bool ExecSQL(string sfile, string sdbnum, out string smsg);
        bool BeforeUpgradeDB(string sdbid, string sdbnum, string sdbver, out string smsg);
        bool UpgradeAcct(string sdbid, string sdbnum, string sdbver, BackgroundWorker bkWorker, out string smsg);
    }

    /// <summary>
    /// 安装目录类型
    /// </summary>
    public enum COM_INSTALL_DIR
    {
        /// <summary>
        /// The members take the implicit values 0, 1 and 2, so CID_PRIVATE is also
        /// default(COM_INSTALL_DIR).
        /// </summary>
        CID_PRIVATE,
        CID_KDPUBLIC,
        CID_CMPUBLIC
    }

    /// <summary>
    /// 新建账套模板(数据文件、日志文件)
    /// </summary>
    public static class GAcctManagerCommon
    {
        /// <summary>
        /// These public static fields start as null and are shared by every caller in the
        /// application domain. Assigning one replaces the array for all of them.
        /// </summary>
        public static byte[] NewAcctDataByte;
        public static byte[] NewAcctLogByte;
    }

    /// <summary>
    /// 用户可见账套项
    /// </summary>
    public class AcctListItem
    {
        public bool AcctChecked { get; set; }
        public string AcctName { get; set; }
        public int AcctID { get; set; }
        public string AcctNumber { get; set; }
        public string Company { get; set; }
    }

    /// <summary>
    /// 账套用户
    /// </summary>
    public class UserManInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }
    }

    /// <summary>
    /// 创建账套项
    /// </summary>
    public class CreateAcctItem
    {
        public string AcctNumber { get; set; }
    }

    /// <summary>
    /// 备份/恢复账套项
    /// </summary>
    public class BackupAcctItem
    {
        public string AcctNumber { get; set; }
        public string AcctBackupName { get; set; }
    }

    /// <summary>
    /// 科目查询条件
    /// </summary>
    public class AcctManagerCondition
    {
        public string Acctsys { get; set; }
    }
}
