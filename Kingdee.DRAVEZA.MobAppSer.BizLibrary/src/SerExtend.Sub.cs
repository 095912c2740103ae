/*
 * Lets the dialogs upload an account backup to the cloud disk in chunks, read the latest upload
 * record, restore an account from a backup and read an industry's chart-of-accounts template.
 * SetCloudDiskAcctAplication registers an upload and returns upID, and SetCloudDiskAcctPutFile
 * then sends one chunk per call. Both upload calls and RecoverAcct hand the work to the
 * AcctManagerDBDal returned by GetAcctDal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.AcctManager;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 只由子目录(ViewModel/Views)的窗口调用的成员：云盘分片上传、恢复账套、科目模板
    /// </summary>
    public partial class SerExtend
    {
        /// <summary>
        /// 登记云盘上传(t_CDUpLoadAcctInfo)并申请分片上传；返回 AcctManagerDBDal 的结果
        /// </summary>
        public string SetCloudDiskAcctAplication(Dictionary<string, string> para, out string upID, out bool bTip, out string msg)
        {
            return GetAcctDal().SetCloudDiskAcctAplication(para, out upID, out bTip, out msg);
        }

        /// <summary>
        /// 上传一片
        /// </summary>
        public Dictionary<string, string> SetCloudDiskAcctPutFile(Dictionary<string, string> para, out bool bTip, out string msg)
        {
            // Passes the instance's OrgID and OrgSecret along, so the data layer can get cloud
            // credentials for the chunk.
            return GetAcctDal().SetCloudDiskAcctPutFile(para, OrgID, OrgSecret, out bTip, out msg);
        }

        /// <summary>
        /// 账套最近一次云盘上传的记录(t_CDUpLoadAcctInfo 各列)；没有时返回null
        /// </summary>
        public Dictionary<string, string> CheckCloudAcctUpLoadStatus(int acctID, string acctNum, out string localSavePath, out string msg)
        {
            localSavePath = string.Empty;
            msg = string.Empty;
            try
            {
                // acctNum is used as the database name; ordering by FID descending with top 1
                // picks the newest upload record.
                DataTable dt = new SqlServRunner(acctNum).QueryToDataTable("select top 1 * from t_CDUpLoadAcctInfo where FAcctID=@id order by FID desc", new SqlParameter("@id", acctID));
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (DataColumn col in dt.Columns)
                {
                    // Every column is copied as text; database nulls become empty strings through
                    // DBNull.ToString.
                    dic[col.ColumnName] = dt.Rows[0][col].ToString();
                }
                // If the table has no FLocalSavePath column, the lookup throws and the catch
                // returns null with msg set.
                localSavePath = dic["FLocalSavePath"];
                return dic;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 由 .bak 恢复账套并注册到产品实例 pid
        /// </summary>
        public bool RecoverAcct(string bakFile, string pid, string dbPath, string acctNum, string acctName, string dataFile, string logFile, out string msg)
        {
            AcctManagerDBDal dal = GetAcctDal();
            // The product instance id reaches RecoverDB through the data layer's Params, so it
            // must be set before the call.
            dal.Params["pid"] = pid;
            return dal.RecoverDB(bakFile, dbPath, acctNum, acctName, dataFile, logFile, out msg);
        }

        /// <summary>
        /// 行业的科目模板(安装目录 Account.mdb 的 Account，行的JSON列表)
        /// </summary>
        public bool GetAcct(string typeID, out string result)
        {
            try
            {
                string mdbFile = Path.Combine(GetAcctDal().GetInstallPath(), "Account.mdb");
                // typeID is parsed to an int before it goes into the SQL text; non-numeric input
                // throws, and the catch puts the message in result and returns false.
                DataTable dt = new AccessRunner(mdbFile, mdbFile).QueryToDataTable(string.Format("select * from Account where FType={0} order by FAcctID", int.Parse(typeID)));
                result = JsonConvert.SerializeObject(dt);
                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }
    }
}
