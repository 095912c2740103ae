/*
 * Stores backup plans in a local database through PubDBDAL, with every query limited to the
 * instance's PID. Per-account local settings live in t_ns_AutoBackupSet, cloud plans in
 * t_ns_CloudAutoBackupSet, and the shared batch setting in a system profile entry. Each local
 * setting is one comma-separated key=value string, parsed by ParseBakSet and renamed by
 * BakSetRowToItem into the field names that GetAcctManList and AutoBakUpDB read. GetBakSetID finds
 * or creates an account's row, so saving a setting, a batch flag or a backup log never needs the
 * row to exist first. Only SetCloudAutoBackSetInfo inserts cloud rows; the other cloud writers
 * update or delete existing rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 备份方案：本地自动备份(单账套、批量)与云端自动备份的设置，保存在本地库
    /// t_ns_AutoBackupSet / t_ns_CloudAutoBackupSet / t_ns_SystemProfile
    /// </summary>
    public partial class SerExtend
    {
        /// <summary>
        /// Category and key of the single system profile entry that holds the batch backup setting.
        /// </summary>
        private const string BATCH_SETTING_CATEGORY = "AcctBackup";
        private const string BATCH_SETTING_KEY = "BatchAutoBackupSetting";

        #region 本地自动备份
        /// <summary>
        /// 解析备份设置串 "FAcctName=A,FDBName=001,BKDir=D:\bak,FileName=A,HappendDay=7,HappendTime=12:00:00,IsDel=0,OverDay=7,IsAutoBackUp=0"
        /// </summary>
        private static Dictionary<string, string> ParseBakSet(string bakSet)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Splits on commas, then on the first '=' only. Parts with no '=' or a leading '=' are
            // dropped, and later duplicates overwrite earlier ones. Example:
            // "BKDir=D:\bak,IsDel=0" gives BKDir=D:\bak and IsDel=0. A value containing a comma is
            // cut at that comma.
            foreach (string part in bakSet.Split(','))
            {
                int index = part.IndexOf('=');
                if (index > 0)
                {
                    dic[part.Substring(0, index)] = part.Substring(index + 1);
                }
            }
            return dic;
        }

        /// <summary>
        /// A missing key reads as an empty string, so callers compare against "" rather than null.
        /// </summary>
        private static string DicValue(Dictionary<string, string> dic, string key)
        {
            string value;
            return dic.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// 备份设置行转为 AcctManInfo 的字段
        /// </summary>
        private static Dictionary<string, object> BakSetRowToItem(DataRow row)
        {
            Dictionary<string, string> set = ParseBakSet(row["FAutoBakSet"].ToString());
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["AcctNumber"] = row["FAcctNumber"].ToString();
            // The name saved in the setting string wins; otherwise the row's FAcctName column is
            // used.
            item["AcctName"] = string.IsNullOrEmpty(DicValue(set, "FAcctName")) ? row["FAcctName"].ToString() : DicValue(set, "FAcctName");
            // Setting keys are renamed to the names consumers read: BKDir to BackPath, HappendDay
            // to HappenDay, HappendTime to HappenTime, OverDay to overday.
            item["BackPath"] = DicValue(set, "BKDir");
            item["FileName"] = DicValue(set, "FileName");
            item["HappenDay"] = DicValue(set, "HappendDay");
            item["HappenTime"] = DicValue(set, "HappendTime");
            item["IsDel"] = DicValue(set, "IsDel");
            item["overday"] = DicValue(set, "OverDay");
            item["IsAutoBackUp"] = DicValue(set, "IsAutoBackUp");
            item["AutoBackTime"] = row["FAutoBakTime"].ToString();
            item["AutoBackLog"] = row["FAutoBakLog"].ToString();
            item["SettingTime"] = row["FSettingTime"].ToString();
            // This is a real boolean in the JSON, true only when FIsBatch is "1".
            item["IsBatchAutoBackup"] = row["FIsBatch"].ToString() == "1";
            return item;
        }

        private DataTable QueryBakSet(string where, Dictionary<string, string> paras)
        {
            // Adds @FPID to the caller's dictionary, so the same dictionary cannot be passed
            // twice; a second Add would throw. The where text is pasted into the SQL.
            paras.Add("@FPID", PID);
            return PubDBDAL.GetSQLliter().QueryToDataTable_Para("select * from t_ns_AutoBackupSet where FPID=@FPID and " + where + " order by FID", paras);
        }

        /// <summary>
        /// 本地自动备份方案(AcctManInfo列表的JSON放在 msg)；acctNum 为空时取全部已设置的方案
        /// </summary>
        public bool GetAutoBackInfo(string acctNum, out string msg)
        {
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                DataTable dt;
                // With no number, only rows with a saved setting are returned. With a number, that
                // row is returned even if its setting was cleared, giving empty plan fields.
                if (string.IsNullOrEmpty(acctNum))
                {
                    dt = QueryBakSet("FAutoBakSet<>''", paras);
                }
                else
                {
                    paras.Add("@FAcctNumber", acctNum);
                    dt = QueryBakSet("FAcctNumber=@FAcctNumber", paras);
                }
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(BakSetRowToItem(row));
                }
                msg = JsonConvert.SerializeObject(list);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 取账套的备份设置行ID，没有时新建
        /// </summary>
        private string GetBakSetID(string acctNum, string acctName)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FPID", PID);
            paras.Add("@FAcctNumber", acctNum);
            paras.Add("@FAcctName", acctName);
            // Find-or-create: the select is repeated after the insert to read the generated FID.
            // acctName is stored only when the row is created.
            object id = PubDBDAL.GetSQLliter().ExecuteScalar("select FID from t_ns_AutoBackupSet where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
            if (id == null)
            {
                PubDBDAL.ExecuteWrite("insert into t_ns_AutoBackupSet(FPID,FAcctNumber,FAcctName,FAutoBakSet,FIsBatch) values(@FPID,@FAcctNumber,@FAcctName,'',0)", paras);
                id = PubDBDAL.GetSQLliter().ExecuteScalar("select FID from t_ns_AutoBackupSet where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
            }
            return id.ToString();
        }

        /// <summary>
        /// 保存账套的本地自动备份设置；info 为空串时清除
        /// </summary>
        public bool SetAutoBackInfo(string acctNum, string info, out string msg)
        {
            msg = string.Empty;
            try
            {
                // The account name comes from the FAcctName entry inside info. A null info is
                // treated as an empty string, which clears the setting.
                string acctName = DicValue(ParseBakSet(info ?? string.Empty), "FAcctName");
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FID", GetBakSetID(acctNum, acctName));
                paras.Add("@FAutoBakSet", info ?? string.Empty);
                // Clearing also blanks the setting time. The row remains, keeping its batch flag
                // and backup log.
                paras.Add("@FSettingTime", string.IsNullOrEmpty(info) ? string.Empty : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                PubDBDAL.ExecuteWrite("update t_ns_AutoBackupSet set FAutoBakSet=@FAutoBakSet,FSettingTime=@FSettingTime where FID=@FID", paras);
                // The stored name changes only when info carries one.
                if (!string.IsNullOrEmpty(acctName))
                {
                    paras.Add("@FAcctName", acctName);
                    PubDBDAL.ExecuteWrite("update t_ns_AutoBackupSet set FAcctName=@FAcctName where FID=@FID", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 其他账套在同一时间已有本地自动备份方案时返回true，msg 为这些账套名
        /// </summary>
        public bool HasSameBackupPlan(string acctNum, string happenTime, out string msg)
        {
            List<string> acctNums = new List<string>();
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FAcctNumber", acctNum);
            // Collects the other accounts that have a saved plan, then checks them for the same
            // time.
            foreach (DataRow row in QueryBakSet("FAutoBakSet<>'' and FAcctNumber<>@FAcctNumber", paras).Rows)
            {
                acctNums.Add(row["FAcctNumber"].ToString());
            }
            return HasSamePlan(acctNums, happenTime, out msg);
        }

        /// <summary>
        /// 所列账套中有在同一时间的本地自动备份方案时返回true，acctName 为这些账套名
        /// </summary>
        public bool HasSameBackupPlanForBatch(List<string> acctNumList, string happenTime, out string acctName)
        {
            return HasSamePlan(acctNumList, happenTime, out acctName);
        }

        private bool HasSamePlan(List<string> acctNums, string happenTime, out string acctNames)
        {
            acctNames = string.Empty;
            Dictionary<string, string> paras = new Dictionary<string, string>();
            foreach (DataRow row in QueryBakSet("FAutoBakSet<>''", paras).Rows)
            {
                Dictionary<string, string> set = ParseBakSet(row["FAutoBakSet"].ToString());
                // HappendTime is compared as exact text and the day is ignored, so "12:00:00" and
                // "12:00" do not match.
                if (!acctNums.Contains(row["FAcctNumber"].ToString()) || DicValue(set, "HappendTime") != happenTime)
                {
                    continue;
                }
                string name = DicValue(set, "FAcctName");
                // Joins the clashing accounts with commas, using the saved name or else the
                // number. Example: 001 named A and unnamed 002 give "A,002".
                acctNames += (acctNames.Length == 0 ? "" : ",") + (string.IsNullOrEmpty(name) ? row["FAcctNumber"].ToString() : name);
            }
            return acctNames.Length > 0;
        }

        /// <summary>
        /// 批量自动备份设置(BatchAutoBackupSet的JSON)；未设置过时为每天12:00:00
        /// </summary>
        public bool GetBatchAutoBackupSetting(out string msg)
        {
            try
            {
                msg = GetAdSystemProfile(BATCH_SETTING_CATEGORY, BATCH_SETTING_KEY, string.Empty, false);
                // The default is used when nothing has been saved. Its HappenDay and OverDay are
                // numbers and IsDel is a boolean, unlike the string values in per-account
                // settings.
                if (string.IsNullOrEmpty(msg))
                {
                    JObject setting = new JObject();
                    setting["HappenDay"] = 1;
                    setting["HappenTime"] = "12:00:00";
                    setting["IsDel"] = false;
                    setting["OverDay"] = 7;
                    setting["BakDir"] = "";
                    msg = setting.ToString(Formatting.None);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存批量自动备份设置：checkedList 中的账套加入批量备份，acctNumList 中的账套退出
        /// </summary>
        public bool SaveBatchAutoBackupSetting(List<string> checkedList, List<string> acctNumList, string settingInfo, out string msg)
        {
            msg = string.Empty;
            try
            {
                SaveAdSystemProfile(BATCH_SETTING_CATEGORY, BATCH_SETTING_KEY, settingInfo, "", true);
                // Accounts in checkedList are flagged first and those in acctNumList second, so an
                // account in both lists ends at "0".
                foreach (string acctNum in checkedList)
                {
                    SetBatchFlag(acctNum, "1");
                }
                foreach (string acctNum in acctNumList)
                {
                    SetBatchFlag(acctNum, "0");
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        private void SetBatchFlag(string acctNum, string flag)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            // A row created here gets an empty FAcctName.
            paras.Add("@FID", GetBakSetID(acctNum, string.Empty));
            paras.Add("@FIsBatch", flag);
            PubDBDAL.ExecuteWrite("update t_ns_AutoBackupSet set FIsBatch=@FIsBatch where FID=@FID", paras);
        }

        /// <summary>
        /// 加入批量自动备份的账套(AcctManInfo列表的JSON放在 msg)
        /// </summary>
        public bool GetBatchAutoBackInfo(ref string msg)
        {
            try
            {
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
                foreach (DataRow row in QueryBakSet("FIsBatch=1", new Dictionary<string, string>()).Rows)
                {
                    Dictionary<string, object> item = BakSetRowToItem(row);
                    // Falls back to the account number when neither the setting nor the row has a
                    // name.
                    if (string.IsNullOrEmpty(item["AcctName"].ToString()))
                    {
                        item["AcctName"] = item["AcctNumber"];
                    }
                    list.Add(item);
                }
                msg = JsonConvert.SerializeObject(list);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 记录账套自动备份的时间与结果
        /// </summary>
        private void UpdateAutoBakLog(string acctNum, bool bOK, string log)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FID", GetBakSetID(acctNum, string.Empty));
            paras.Add("@FAutoBakLog", log);
            // Only success updates FAutoBakTime, so after a failure it still shows the last
            // successful backup.
            if (bOK)
            {
                paras.Add("@FAutoBakTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                PubDBDAL.ExecuteWrite("update t_ns_AutoBackupSet set FAutoBakTime=@FAutoBakTime,FAutoBakLog=@FAutoBakLog where FID=@FID", paras);
            }
            else
            {
                PubDBDAL.ExecuteWrite("update t_ns_AutoBackupSet set FAutoBakLog=@FAutoBakLog where FID=@FID", paras);
            }
        }
        #endregion

        #region 云端自动备份
        private Dictionary<string, string> CloudParas(string acctNum)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FPID", PID);
            paras.Add("@FAcctNumber", acctNum);
            return paras;
        }

        /// <summary>
        /// 保存云端自动备份方案(AutoStatus, BKPath, BKSetTimeHour, BKSetTimeMin)
        /// </summary>
        public bool SetCloudAutoBackSetInfo(string acctNum, Dictionary<string, string> dicParam, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = CloudParas(acctNum);
                paras.Add("@FAutoStatus", dicParam["AutoStatus"]);
                paras.Add("@FBKPath", dicParam["BKPath"]);
                paras.Add("@FBKSetTimeHour", dicParam["BKSetTimeHour"]);
                paras.Add("@FBKSetTimeMin", dicParam["BKSetTimeMin"]);
                // Updates the account's plan if one exists, otherwise inserts it. A missing key in
                // dicParam throws and is returned as errMsg.
                object id = PubDBDAL.GetSQLliter().ExecuteScalar("select FID from t_ns_CloudAutoBackupSet where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
                if (id == null)
                {
                    PubDBDAL.ExecuteWrite("insert into t_ns_CloudAutoBackupSet(FPID,FAcctNumber,FBKPath,FBKSetTimeHour,FBKSetTimeMin,FAutoStatus) values(@FPID,@FAcctNumber,@FBKPath,@FBKSetTimeHour,@FBKSetTimeMin,@FAutoStatus)", paras);
                }
                else
                {
                    PubDBDAL.ExecuteWrite("update t_ns_CloudAutoBackupSet set FBKPath=@FBKPath,FBKSetTimeHour=@FBKSetTimeHour,FBKSetTimeMin=@FBKSetTimeMin,FAutoStatus=@FAutoStatus where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 清除账套的云端自动备份方案
        /// </summary>
        public bool ClearCloudAutoBackSetInfor(string acctNum, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                PubDBDAL.ExecuteWrite("delete from t_ns_CloudAutoBackupSet where FPID=@FPID and FAcctNumber=@FAcctNumber", CloudParas(acctNum));
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 其他账套在同一时间已有云端自动备份方案时返回true，dbName 为其账套号
        /// </summary>
        public bool HasSameCloudBackupPlan(string acctNum, string hour, string minute, out string dbName)
        {
            Dictionary<string, string> paras = CloudParas(acctNum);
            paras.Add("@FBKSetTimeHour", hour);
            paras.Add("@FBKSetTimeMin", minute);
            // Returns only the first clashing account. Plans are matched regardless of
            // FAutoStatus, and exceptions propagate.
            object o = PubDBDAL.GetSQLliter().ExecuteScalar("select FAcctNumber from t_ns_CloudAutoBackupSet where FPID=@FPID and FAcctNumber<>@FAcctNumber and FBKSetTimeHour=@FBKSetTimeHour and FBKSetTimeMin=@FBKSetTimeMin", paras);
            dbName = o == null ? string.Empty : o.ToString();
            return o != null;
        }

        /// <summary>
        /// 停用全部云端自动备份
        /// </summary>
        public bool StopAllCloudAutoBackSet(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // Only the status is zeroed; paths, times and logs are kept.
                PubDBDAL.ExecuteWrite("update t_ns_CloudAutoBackupSet set FAutoStatus=0 where FPID=@FPID", CloudParas(string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 已启用云端自动备份的账套数
        /// </summary>
        public int GetAutoStatusValidTotalCount()
        {
            object o = PubDBDAL.GetSQLliter().ExecuteScalar("select count(*) from t_ns_CloudAutoBackupSet where FPID=@FPID and FAutoStatus=1", CloudParas(string.Empty));
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 除该账套外已启用云端自动备份的账套数
        /// </summary>
        public int GetAutoStatusCountByStart(string acctNum, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // An error also returns 0, so callers must check errMsg to tell it apart from a
                // real zero.
                object o = PubDBDAL.GetSQLliter().ExecuteScalar("select count(*) from t_ns_CloudAutoBackupSet where FPID=@FPID and FAutoStatus=1 and FAcctNumber<>@FAcctNumber", CloudParas(acctNum));
                return Convert.ToInt32(o);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// Updates only; an account with no cloud plan row is left unchanged. Exceptions propagate.
        /// </summary>
        public void UpdateCloudAutoBakDate(string acctNum)
        {
            Dictionary<string, string> paras = CloudParas(acctNum);
            paras.Add("@FLastBKTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            PubDBDAL.ExecuteWrite("update t_ns_CloudAutoBackupSet set FLastBKTime=@FLastBKTime where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
        }

        public void UpdateCloudAutoBakLog(string acctNum, string log)
        {
            Dictionary<string, string> paras = CloudParas(acctNum);
            paras.Add("@FLastAutoBakLog", log);
            PubDBDAL.ExecuteWrite("update t_ns_CloudAutoBackupSet set FLastAutoBakLog=@FLastAutoBakLog where FPID=@FPID and FAcctNumber=@FAcctNumber", paras);
        }

        /// <summary>
        /// 本产品已启用云端自动备份的方案是否存在
        /// </summary>
        public bool ExistValidAutoCloudBakSet(string mainParam)
        {
            // True when at least one plan under this PID has FAutoStatus 1.
            return GetAutoStatusValidTotalCount() > 0;
        }

        /// <summary>
        /// 本产品全部云端自动备份方案，键为账套号
        /// </summary>
        private Dictionary<string, DataRow> GetCloudBakSets()
        {
            Dictionary<string, DataRow> dic = new Dictionary<string, DataRow>();
            DataTable dt = PubDBDAL.GetSQLliter().QueryToDataTable_Para("select * from t_ns_CloudAutoBackupSet where FPID=@FPID", CloudParas(string.Empty));
            foreach (DataRow row in dt.Rows)
            {
                // If the same account appears twice, the later row wins.
                dic[row["FAcctNumber"].ToString()] = row;
            }
            return dic;
        }
        #endregion
    }
}
