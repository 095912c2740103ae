/*
 * Gives SerExtend its organisation cloud-disk calls, the download of account template files, the
 * collection of app-bound users from each account database, and the admin, platform and client
 * profile settings. GetCloudDiskOrgFolder and CloudFileMove both start with GetOrgToken. Each then
 * sends a parameter dictionary carrying access_token to DRAVEZACloudPassOPT. The code reads the
 * OrgID, OrgSecret, ProName, EID and ProductId properties, which are set on the instance
 * elsewhere. Most failures are caught and returned through msg or errMsg, or written to the manage
 * log, rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.AcctManager;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 云盘目录、应用授权、系统管理平台信息
    /// </summary>
    public partial class SerExtend
    {
        #region 云盘
        /// <summary>
        /// Requests an organisation token with OrgID and OrgSecret, sending an empty string when
        /// either is null, and returns an empty or null token on failure.
        /// </summary>
        private string GetOrgToken(out string msg)
        {
            string tipMsg;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("tid", OrgID ?? string.Empty);
            param.Add("secret", OrgSecret ?? string.Empty);
            string token = DRAVEZACloudPassOPT.GetKDCloudOrgToken(param, out msg, out tipMsg);
            // When no token comes back, the service's tip message, if there is one, replaces msg,
            // so the caller shows the more specific reason.
            if (string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(tipMsg))
            {
                msg = tipMsg;
            }
            return token;
        }

        /// <summary>
        /// 组织云盘中本产品目录的文件(AccessToken, FolderID, FileNum, FileList=文件数组的JSON)；
        /// 没取到时 bClose 为true、msg 为原因
        /// </summary>
        public Dictionary<string, string> GetCloudDiskOrgFolder(out bool bClose, out string msg)
        {
            // Starts from the failure state: bClose is true and every key already holds its
            // default, so an early return still gives the caller all four keys.
            bClose = true;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["AccessToken"] = "";
            dic["FolderID"] = "";
            dic["FileNum"] = "0";
            dic["FileList"] = "";
            try
            {
                // Three calls run in sequence, and each needs the result of the one before: token,
                // then the product folder by name, then its files. If the folder lookup fails, the
                // result keeps AccessToken, FolderID stays "" and msg holds that step's reason.
                string token = GetOrgToken(out msg);
                if (string.IsNullOrEmpty(token))
                {
                    return dic;
                }
                dic["AccessToken"] = token;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("access_token", token);
                param.Add("name", ProName ?? string.Empty);
                string folderId = DRAVEZACloudPassOPT.GetKDCloudCheckDir(param, out msg);
                if (string.IsNullOrEmpty(folderId))
                {
                    return dic;
                }
                dic["FolderID"] = folderId;
                // The same dictionary is reused: access_token stays, and name is swapped for
                // folder_id.
                param.Remove("name");
                param.Add("folder_id", folderId);
                JArray files = DRAVEZACloudPassOPT.GetKDCloudDirFiles(param, out msg);
                if (files == null)
                {
                    return dic;
                }
                dic["FileNum"] = files.Count.ToString();
                dic["FileList"] = files.ToString(Newtonsoft.Json.Formatting.None);
                // Only a full pass through all three steps clears bClose and msg.
                bClose = false;
                msg = string.Empty;
            }
            catch (Exception ex)
            {
                // An exception leaves bClose true and keeps whatever keys were filled before it.
                msg = ex.Message;
            }
            return dic;
        }

        /// <summary>
        /// 把云盘根目录的备份文件移入备份目录
        /// </summary>
        public bool CloudFileMove(string folderId, out string msg)
        {
            try
            {
                string token = GetOrgToken(out msg);
                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("access_token", token);
                param.Add("folder_id", folderId);
                // Only files with the .ADF extension are named in the move request, and folderId
                // is the target; the boolean comes straight from KDriveMoveFile.
                param.Add("ext", ".ADF");
                return DRAVEZACloudPassOPT.KDriveMoveFile(param, out msg);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 账套模板文件(AcctData{版本}_Data.Dat/_Log.Dat)缺少时从云端下载到安装目录
        /// </summary>
        public void DownLoadAcctFile(string cloudUrl)
        {
            try
            {
                // The file names are built from the SQL Server version text; for version "12" the
                // two files are AcctData12_Data.Dat and AcctData12_Log.Dat.
                string version = new SqlServRunner(string.Empty).GetVersion();
                string dir = Path.Combine(GetAcctDal().GetRegInstallPath(), "AcctData");
                // CreateDirectory does nothing when the folder already exists, so repeat calls are
                // harmless.
                Directory.CreateDirectory(dir);
                foreach (string fileName in new string[] { string.Format("AcctData{0}_Data.Dat", version), string.Format("AcctData{0}_Log.Dat", version) })
                {
                    string localFile = Path.Combine(dir, fileName);
                    string errMsg;
                    // A file that already exists is never downloaded again or overwritten.
                    // Trailing slashes are trimmed from cloudUrl, so "base/" becomes
                    // "base/acctdata/AcctData12_Data.Dat". If one file fails, it is logged and the
                    // loop goes on to the other file.
                    if (!File.Exists(localFile) && !FileOperatorDAL.SaveFileFromUrl(localFile, cloudUrl.TrimEnd('/') + "/acctdata/" + fileName, out errMsg))
                    {
                        FileOperatorDAL.WriteManageLog("下载账套模板文件失败：" + errMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("下载账套模板文件失败：" + ex.Message);
            }
        }
        #endregion

        #region 应用授权
        /// <summary>
        /// 各账套中绑定了云之家的用户(列 FProductID, FOpenID, FUserID, FDBName, FPassWord, FEnable)，
        /// 供 PubDBDAL.BindUserAppAuth 保存到本地
        /// </summary>
        public DataTable GetAppBindAuthData(Dictionary<string, string> acctID2Number, out string errMsg)
        {
            errMsg = string.Empty;
            DataTable ret = new DataTable();
            foreach (string col in new string[] { "FProductID", "FOpenID", "FUserID", "FDBName", "FPassWord", "FEnable" })
            {
                ret.Columns.Add(col);
            }
            try
            {
                // Only employees of the current EID that have both an open ID and a user ID are
                // read.
                DataTable emps = BizDBDAL.QueryToDataTable("select FOpenID,FUserID,FDBName from t_ad_YZJEmployee where isnull(FOpenID,'')<>'' and isnull(FUserID,'')<>'' and FEID=@eid",
                    new SqlParameter("@eid", EID ?? string.Empty));
                foreach (DataRow emp in emps.Rows)
                {
                    string dbName = emp["FDBName"].ToString();
                    // Database names are matched against the dictionary's values, not its keys;
                    // employees whose database is not among the values are skipped.
                    if (!acctID2Number.ContainsValue(dbName))
                    {
                        continue;
                    }
                    // Opens a query on that employee's own account database; an employee with no
                    // matching t_User row adds nothing.
                    DataTable user = new SqlServRunner(dbName).QueryToDataTable("select FSID,FForbidden from t_User where FUserID=@id", new SqlParameter("@id", emp["FUserID"].ToString()));
                    if (user.Rows.Count == 0)
                    {
                        continue;
                    }
                    // FPassWord takes the user's FSID. FEnable is the inverse of FForbidden: "0"
                    // (not forbidden) gives "1", and any other value gives "0".
                    ret.Rows.Add(ProductId, emp["FOpenID"].ToString(), emp["FUserID"].ToString(), dbName, user.Rows[0]["FSID"].ToString(),
                        user.Rows[0]["FForbidden"].ToString() == "0" ? "1" : "0");
                }
            }
            catch (Exception ex)
            {
                // Rows added before the exception stay in the returned table, so a caller can get
                // a partial table together with a non-empty errMsg.
                errMsg = "获取应用授权失败：" + ex.Message;
            }
            return ret;
        }
        #endregion

        #region 系统管理平台信息
        /// <summary>
        /// 写入当前系统管理员(已编码的密码)及组织、产品实例
        /// </summary>
        public bool SetAcctCtlServerPlatInfo(string adminUserName, string encodePwd, string curOrgID, string curPID)
        {
            try
            {
                // Four separate writes run in order; if a later one throws, the earlier calls have
                // already run, and the method logs the error and returns false.
                BizDBDAL.SetProfile("Admin", "AdminName", adminUserName);
                BizDBDAL.SetProfile("Admin", "AdminPWD", encodePwd);
                BizDBDAL.SetProfile("Plat", "OrgID", curOrgID);
                BizDBDAL.SetProfile("Plat", "PID", curPID);
                return true;
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("写入系统管理平台信息失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 业务客户端登录是否校验密码
        /// </summary>
        public bool GetBizClientCKPwdParam()
        {
            try
            {
                // Only the stored text "1" means true; any other value, and a failed read, give
                // false.
                return BizDBDAL.GetProfile("Client", "CheckPwd") == "1";
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("读取客户端密码校验参数失败：" + ex.Message);
                return false;
            }
        }

        public void SetBizClientCKPwdParam(int value)
        {
            // Not wrapped in try/catch, so write errors reach the caller; the value is stored as
            // text, so only 1 makes the getter return true.
            BizDBDAL.SetProfile("Client", "CheckPwd", value.ToString());
        }

        /// <summary>
        /// 定时同步账套用户汇总(T_AcctAllUser)
        /// </summary>
        public void SyncSearchInfo()
        {
            bool isSuccess;
            // The success flag is ignored, so the caller gets no result from this method.
            AcctRightsSynch(out isSuccess);
        }
        #endregion
    }
}
