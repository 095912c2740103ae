/*
 * Supplies the string keys that account-management, backup, cloud-disk and SQL windows use to
 * signal one another, plus static helpers for account sets and their cloud backups. The helpers
 * load account and automatic-backup lists through GUtility.BizExtend, and count licensed automatic
 * uploads from license rows. They also talk to the cloud platform through DRAVEZACloudPassOPT. A
 * cloud operation first gets a platform token, then temporary storage keys from
 * GetCloudBakTempKeys, and only then builds a CosCloud client to upload or list files under
 * key_prefix plus PID. Uploads finish with a callback to the platform. Backup type "1" is
 * automatic and uses STANDARD_IA; type "2" is manual and uses STANDARD. No instance state exists:
 * every method is static and reads identity values such as OrgID, PID, LoginUID and LoginName from
 * GUtility.
 */
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.QCosCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;

using CommonServiceLocator;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management;


namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Static holder for message keys and account and backup helpers; all members are constants or
    /// static methods, so nothing needs to be created or set up before calling them.
    /// </summary>
    class AcctGUtility
    {
        /// <summary>
        /// Message keys for the shared waiting indicator and for general account-list
        /// notifications; receivers compare against these exact strings.
        /// </summary>
        internal const string ACCT_WAITING = "ACCT_WAITING";
        internal const string ACCT_COMMON = "ACCT_COMMON";
        /// <summary>
        /// 刷新账套用户的权限
        /// </summary>
        internal const string ACCTUSERSET_REFRESHRIGHT = "ACCTUSERSET_REFRESHRIGHT";

        /// <summary>
        /// 显示恢复账套等待窗体
        /// </summary>
        internal const string SHOW_RECOVERACCT_LOADING = "SHOW_RECOVERACCT_LOADING";
        /// <summary>
        /// 关闭恢复账套等待窗体
        /// </summary>
        internal const string HIDE_RECOVERACCT_LOADING = "HIDE_RECOVERACCT_LOADING";


        /// <summary>
        /// 显示未注册账套列表
        /// </summary>
        internal const string SHOW_UNREGACCT = "SHOW_UNREGACCT";
        /// <summary>
        /// 显示已注册账套列表
        /// </summary>
        internal const string SHOW_REGACCT = "SHOW_REGACCT";
        /// <summary>
        /// 显示账套详细信息页面
        /// </summary>
        internal const string SHOW_VIEWACCTDETAIL = "SHOW_VIEWACCTDETAIL";
        /// <summary>
        /// 显示会计期间设置
        /// </summary>
        internal const string SHOW_VIEWPERIODSET = "SHOW_VIEWPERIODSET";
        /// <summary>
        /// 关闭账套用户设置窗口
        /// </summary>
        internal const string CLOSE_ACCTUSERSETWINDOW = "CLOSE_ACCTUSERSETWINDOW";
        /// <summary>
        /// 显示创建账套窗口
        /// </summary>
        internal const string SHOW_CREATEACCT = "SHOW_CREATEACCT";
        /// <summary>
        /// 显示恢复账套窗口
        /// </summary>
        internal const string SHOW_RECOVERACCT = "SHOW_RECOVERACCT";
        /// <summary>
        /// 关闭账套恢复窗口
        /// </summary>
        internal const string CLOSE_RECOVERACCT = "CLOSE_RECOVERACCT";
        /// <summary>
        /// 显示账套用户设置窗口
        /// </summary>
        internal const string SHOW_ACCTUSERSET = "SHOW_ACCTUSERSET";
        /// <summary>
        ///  关闭创建账套窗口
        /// </summary>
        internal const string CLOSE_CREATEACCT = "CLOSE_CREATEACCT";
        /// <summary>
        /// 显示Sql语句执行窗口
        /// </summary>
        internal const string SHOW_EXECSQL = "SHOW_EXECSQL";
        /// <summary>
        ///  关闭Sql语句执行窗口
        /// </summary>
        internal const string CLOSE_EXECSQL = "CLOSE_EXECSQL";
        /// <summary>
        /// 显示系统更新窗口
        /// </summary>
        internal const string SHOW_UPGRADEACCT = "SHOW_UPGRADEACCT";
        /// <summary>
        ///  关闭系统更新窗口
        /// </summary>
        internal const string CLOSE_UPGRADEACT = "CLOSE_UPGRADEACT";

        /// <summary>
        /// 显示注册账套的等待窗口
        /// </summary>
        internal const string SHOW_REGISTERACCTLOADING = "SHOW_REGISTERACCTLOADING";


        /// <summary>
        /// 隐藏注册账套的等待窗口
        /// </summary>
        internal const string HIDE_REGISTERACCTLOADING = "HIDE_REGISTERACCTLOADING";
        /// <summary>
        /// 创建账套成功
        /// </summary>
        internal const string NEWACCT_OK = "NEWACCT_OK";
        /// <summary>
        /// 创建标准版账套成功
        /// </summary>
        internal const string NEWACCTSM_OK = "NEWACCTSM_OK";

        /// <summary>
        /// Window-loading keys; unlike the upper-case keys above, several values differ from their
        /// constant names, so match on the value, not the name.
        /// </summary>
        internal const string LOAD_CDBACKWINDOW = "LoadCDBackWindow";
        internal const string LOAD_UPGRADEACCTWINDOW = "LoadUpgradeAcctWindow";
        internal const string Load_LocalAcctBakWindow = "Load_LocalAcctBakWindow";
        internal const string Load_LocalAutoBakSetWindow = "Load_LocalAutoBakSetWindow";
        internal const string LOAD_CLOUDAUTOBACKACCTWINDOW = "LoadCloudAutoBackAcctWindow";

        /// <summary>
        /// 显示手动备份窗口
        /// </summary>
        internal const string SHOW_MANBAKACCT = "SHOW_MANBAKACCT";
        /// <summary>
        ///  关闭手动备份窗口
        /// </summary>
        internal const string CLOSE_MANBAKACCT = "CLOSE_MANBAKACCT";


        #region 备份账套
        /// <summary>
        /// Keys for showing and closing the local backup window and its loading overlays, for both
        /// local and manual backups.
        /// </summary>
        internal const string Show_LocalAcctBak = "Show_LocalAcctBak";
        internal const string Close_LocalAcctBak = "Close_LocalAcctBak";
        internal const string Show_LocalAcctBak_Loading = "Show_LocalAcctBak_Loading";
        internal const string Hide_LocalAcctBak_Loading = "Hide_LocalAcctBak_Loading";
        internal const string Show_ManBakAcct_Loading = "Show_ManBakAcct_Loading";
        internal const string Hide_ManBakAcct_Loading = "Hide_ManBakAcct_Loading";
        internal const string Show_CloudHandBak = "Show_CloudHandBak";
        /// <summary>
        /// 年度结转后，刷新账套的年度期间的显示
        /// </summary>
        internal const string REFRESH_YEARCHANGE = "REFRESH_YEARCHANGE";

        /// <summary>
        /// 显示云端备份窗口
        /// </summary>
        internal const string Show_CloudHandBakList = "Show_CloudHandBakList";
        /// <summary>
        /// 显示云端自动备份设置窗口
        /// </summary>
        internal const string Show_CloudAutoBakList = "Show_CloudAutoBakList";

        /// <summary>
        /// Key used to lock the cloud automatic-backup controls while an operation is in progress.
        /// </summary>
        internal const string Lock_GDCloudautoBak = "Lock_GDCloudautoBak";
        /// <summary>
        /// 刷新云盘存储空间
        /// </summary>
        internal const string CLOUDDISK_START = "CLOUDDISK_START";

        /// <summary>
        /// 重置云盘容量滚动条及文字信息
        /// </summary>
        internal const string CloudDisk_Reset = "CloudDisk_Reset";

        /// <summary>
        /// 关闭云盘容量滚动条及文字信息
        /// </summary>
        internal const string CloudDisk_Close = "CloudDisk_Close";
        #endregion 备份账套

        #region 账套备份
        /// <summary>
        /// Keys exchanged by the backup-list windows for deleting, refreshing, checking all rows,
        /// toggling operation buttons and loading backup information.
        /// </summary>
        internal const string Show_LocalAcctBak_Del = "Show_LocalAcctBak_Del";
        internal const string Show_LocalAcctBak_Update = "Show_LocalAcctBak_Update";
        internal const string After_DeleteCloudHand_File = "After_DeleteCloudHand_File";
        internal const string Show_CloudHandBakList_Loading = "Show_CloudHandBakList_Loading";
        internal const string Hide_CloudHandBakList_Loading = "Hide_CloudHandBakList_Loading";
        internal const string Show_LocalAutoBackAcctSet = "Show_LocalAutoBackAcctSet";
        internal const string Show_CloudAutoBackupSet = "Show_CloudAutoBackupSet";
        internal const string Close_LocalAutoBackSet = "Close_LocalAutoBackSet";
        internal const string Close_CloudAutoBackupSet = "Close_CloudAutoBackupSet";
        internal const string Show_Menu_CloudHandBakList = "Show_Menu_CloudHandBakList";
        internal const string DeleteAcct_AfterLocalBak = "DeleteAcct_AfterLocalBak";
        internal const string ToLoad_AutoCloudHand_BakInfo = "ToLoad_AutoCloudHand_BakInfo";
        internal const string ToLoad_CloudAuto_BakInfo = "ToLoad_CloudAuto_BakInfo";
        internal const string CheckAll_CloudHand_BakList = "CheckAll_CloudHand_BakList";
        internal const string CheckAll_CloudAuto_BakList = "CheckAll_CloudAuto_BakList";
        internal const string CloudAuto_SetOpBtnsVisible = "CloudAuto_SetOpBtnsVisible";
        internal const string CloudHand_SetOpBtnsVisible = "CloudHand_SetOpBtnsVisible";

        //云端备份进行上传时，传递的值
        const string CloudStore_StandardIA = "STANDARD_IA";
        /// <summary>
        /// Storage classes passed to CosCloud: STANDARD_IA for automatic backups (type "1") and
        /// STANDARD for manual ones (type "2"); GetCloudBakArray picks between them the same way
        /// when listing.
        /// </summary>
        const string CloudStore_Standard = "STANDARD";

        /// <summary>
        /// Loading-overlay and post-delete keys for the automatic cloud backup list.
        /// </summary>
        internal const string Show_CloudAutoBakList_Loading = "Show_CloudAutoBakList_Loading";
        internal const string Hide_CloudAutoBakList_Loading = "Hide_CloudAutoBakList_Loading";
        internal const string After_DeleteCloudAutoBakList_File = "After_DeleteCloudAutoBakList_File";

        //云端自动备份常量信息
        internal const string CloudAutoBak_DefaultMsg = "1、备份时间系统管理已退出或使用的是离线模式；2、本地网络断线。请检查确认。";
        /// <summary>
        /// Sent as the SMSCode value in CloudAutoBakSendSMSMsg, alongside the account name and
        /// message content.
        /// </summary>
        internal const string CloudAutoBak_SMSCode = "12385";

        #endregion 账套备份

        #region ExecSql
        /// <summary>
        /// Key that tells the SQL execution window to load.
        /// </summary>
        internal const string Load_ExecSQLWindow = "Load_ExecSQLWindow";
        #endregion ExecSql

        #region 备份账套管理类常量
        /// <summary>
        /// 特殊文件夹名称
        /// </summary>
        const string CloudAutoBakSpecialFolder = "CloudAutoBak";

        #endregion 备份账套管理类常量

        #region 批量生成备份的包
        /// <summary>
        /// Keys for the batch automatic local-backup setup window: open, check one, check all,
        /// clear all, close and reload.
        /// </summary>
        internal const string Show_LocalBatchAutoBakAcctSet = "Show_LocalBatchAutoBakAcctSet";
        internal const string CheckOne_LocalBatchAutoBakAcct = "CheckOne_LocalBatchAutoBakAcct";
        internal const string CheckAll_LocalBatchAutoBakAcct = "CheckAll_LocalBatchAutoBakAcct";
        internal const string CheckNone_LocalBatchAutoBakAcct = "CheckNone_LocalBatchAutoBakAcct";
        internal const string Close_LocalBatchAutoBakAcctSet = "Close_LocalBatchAutoBakAcctSet";
        internal const string ToLoad_BatchAutoHand_BakInfo = "ToLoad_BatchAutoHand_BakInfo";
        #endregion

        #region 账套管理类方法

        /// <summary>
        /// 账套备份的根路径
        /// </summary>
        /// <returns></returns>
        internal static string GetAcctSavePath(string acctOP)
        {
            // Reads a registry value under HKLM whose subkey ends with acctOP and whose value name
            // is this machine's host name, so each host can keep its own path.
            string accPath = Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.GetRegisterKey(Microsoft.Win32.Registry.LocalMachine, "Software\\kingdee\\" + acctOP, System.Net.Dns.GetHostName());
            // With no registry entry, falls back to a default folder: display text 556 normally,
            // or 557 when the backup path ("BKPath") is requested, resolved by GetDefaultDBPath.
            if (string.IsNullOrEmpty(accPath))
            {
                string defaultFolder = GUtility.DisText(556);
                if (acctOP == "BKPath")
                {
                    defaultFolder = GUtility.DisText(557);
                }
                accPath = GUtility.BizExtend.GetDefaultDBPath(defaultFolder);
            }
            // Strips one trailing backslash so callers can append "\\name" uniformly; for example
            // "D:\\Bak\\" becomes "D:\\Bak". Only a single trailing backslash is removed.
            if (accPath.Substring(accPath.Length - 1, 1) == "\\")
            {
                accPath = accPath.Substring(0, accPath.Length - 1);
            }
            return accPath;
        }

        /// <summary>
        /// 加载账套列表
        /// </summary>
        /// <returns></returns>
        internal static List<AcctManInfo> LoadAcctList()
        {
            // Stays null on any failure, so callers must test for null; an empty list means the
            // call succeeded but found no account sets.
            List<AcctManInfo> result = null;
            // The list parameter is "2" when the product ID equals one specific value and "0"
            // otherwise; the same switch recurs in the other list loaders below.
            string tmpMaiParam = "0";
            try
            {
                if (GUtility.KISProductID == "S1S052S004")
                {
                    tmpMaiParam = "2";
                }
                string resultJson = string.Empty;
                // On success resultJson holds the JSON array of accounts; on failure it holds the
                // error text that is then logged.
                if (GUtility.BizExtend.GetAcctManList(out resultJson, tmpMaiParam))
                {
                    result = JsonConvert.DeserializeObject<List<AcctManInfo>>(resultJson);
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(302) + resultJson);
                }
                if (result == null)
                {
                    GUtility.WriteSerLog(GUtility.DisText(302));
                    result = null;
                }
                else
                {
                    // An empty list is still returned, not null, but is logged together with the
                    // raw JSON so the cause can be traced.
                    if (result.Count == 0)
                    {
                        GUtility.WriteSerLog(GUtility.DisText(303) + resultJson);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the call or from deserialising are logged and swallowed; the
                // method then returns whatever result held, normally null.
                GUtility.WriteSerLog(GUtility.DisText(302) + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 加载云端自动备份列表
        /// </summary>
        /// <returns></returns>
        internal static List<CloudAutoAcctInfo> LoadAutoCloudBakSetList()//加载自动备份设置列表
        {
            // Never returns null: a failed query or an exception yields an empty list, or the rows
            // converted before the exception.
            List<CloudAutoAcctInfo> autoAcctList = new List<CloudAutoAcctInfo>();
            try
            {
                string resultMsg = string.Empty;
                string tmpMaiParam = "0";
                if (GUtility.KISProductID == "S1S052S004")
                {
                    tmpMaiParam = "2";
                }
                // The returned DataTable is null on failure, with the reason in resultMsg.
                DataTable dt = GUtility.BizExtend.GetAutoCloudBKAcctSetList(out resultMsg, tmpMaiParam);
                if (dt == null)
                {
                    GUtility.WriteSerLog("加载手动备份列表失败：" + resultMsg);
                }
                else
                {
                    CloudAutoAcctInfo cAcctInfo = null;   //接收备份数据表数据的账套信息
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        cAcctInfo = new CloudAutoAcctInfo
                        {
                            AcctName = dt.Rows[i]["FAcctName"].ToString(),
                            DBName = dt.Rows[i]["FDBName"].ToString(),
                            BKPath = dt.Rows[i]["FBKPath"].ToString(),
                            BKSetTimeHour = dt.Rows[i]["FBKSetTimeHour"].ToString(),
                            BKSetTimeMin = dt.Rows[i]["FBKSetTimeMin"].ToString(),
                            LastBKTime = dt.Rows[i]["FLastBKTime"].ToString(),
                            LastAutoBakLog = dt.Rows[i]["FLastAutoBakLog"].ToString(),
                        };
                        // Only the exact text "True" enables the automatic status; a boolean
                        // column converted with ToString gives "True" or "False", and empty or
                        // DBNull gives false.
                        string autoStatusStr = dt.Rows[i]["FAutoStatus"].ToString();
                        if (!string.IsNullOrEmpty(autoStatusStr) && autoStatusStr == "True")
                        {
                            cAcctInfo.AutoStatus = true;
                        }
                        else
                        {
                            cAcctInfo.AutoStatus = false;
                        }
                        // A row with no hour set counts as not configured, so its switch is
                        // disabled; otherwise the display time joins hour and minute, e.g. "2" and
                        // "30" give "2:30".
                        if (!string.IsNullOrEmpty(cAcctInfo.BKSetTimeHour))
                        {
                            cAcctInfo.BKSetTime = cAcctInfo.BKSetTimeHour + ":" + cAcctInfo.BKSetTimeMin;
                            cAcctInfo.AutoStatusEnabled = true;
                        }
                        else
                        {
                            cAcctInfo.AutoStatusEnabled = false;
                        }
                        // Alternating flag for row shading: rows 0, 2, 4 get true and rows 1, 3
                        // get false.
                        cAcctInfo.IsEvenNum = i % 2 == 0 ? true : false;
                        cAcctInfo.SpecialFolder = CloudAutoBakSpecialFolder;
                        autoAcctList.Add(cAcctInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog("加载云端备份列表失败：" + ex.Message);
            }
            return autoAcctList;
        }

        /// <summary>
        /// 获取有效的自动备份账套列表
        /// </summary>
        /// <returns></returns>
        internal static List<CloudAutoAcctInfo> GetValidAutoCloudBakSetList()
        {
            // Same conversion as LoadAutoCloudBakSetList, but only for rows the data layer reports
            // as valid, and it also records the account version and a schedule time.
            List<CloudAutoAcctInfo> autoAcctList = new List<CloudAutoAcctInfo>();
            try
            {
                string resultMsg = string.Empty;
                string tmpMaiParam = "0";
                if (GUtility.KISProductID == "S1S052S004")
                {
                    tmpMaiParam = "2";
                }
                // Returns null on failure with the message in resultMsg; that case is logged and
                // an empty list is returned.
                DataTable dt = GUtility.BizExtend.GetValidAutoCloudBakSetList(out resultMsg, tmpMaiParam);
                if (dt == null)
                {
                    GUtility.WriteSerLog("获取云端备份有效的数据列表失败：" + resultMsg);
                }
                else
                {
                    CloudAutoAcctInfo cAcctInfo = null;   //接收备份数据表数据的账套信息
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        cAcctInfo = new CloudAutoAcctInfo
                        {
                            AcctName = dt.Rows[i]["FAcctName"].ToString(),
                            DBName = dt.Rows[i]["FDBName"].ToString(),
                            BKPath = dt.Rows[i]["FBKPath"].ToString(),
                            BKSetTimeHour = dt.Rows[i]["FBKSetTimeHour"].ToString(),
                            BKSetTimeMin = dt.Rows[i]["FBKSetTimeMin"].ToString(),
                            AcctVer = dt.Rows[i]["FVersion"].ToString(),
                            SpecialFolder = CloudAutoBakSpecialFolder,
                        }; 
                        // Parsing "hour:minute" alone gives that time on today's date, so "22:5"
                        // becomes today at 22:05; a value that cannot be parsed throws, and the
                        // catch below returns the rows added so far.
                        cAcctInfo.HappenTime = DateTime.Parse(cAcctInfo.BKSetTimeHour + ":" + cAcctInfo.BKSetTimeMin);
                        autoAcctList.Add(cAcctInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog("获取云端备份有效的数据列表失败：" + ex.Message);
            }
            return autoAcctList;
        }

        /// <summary>
        /// 是否存在有效的自动备份设置
        /// </summary>
        /// <returns></returns>
        internal static bool ExistValidAutoCloudBak()
        {
            // Any exception is treated as "no valid setting", so callers never see an error from
            // this check.
            try
            {
                string tmpMaiParam = "0";
                if (GUtility.KISProductID == "S1S052S004")
                {
                    tmpMaiParam = "2";
                }
                return GUtility.BizExtend.ExistValidAutoCloudBakSet(tmpMaiParam);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 从云平台获取临时Key
        /// </summary>
        /// <param name="bkType"></param>
        /// <param name="Is_official"></param>
        /// <param name="dravezaCloudToken"></param>
        /// <param name="tipMsg"></param>
        /// <returns></returns>
        static Dictionary<string, string> GetCloudBakTempKeys(string bkType, string Is_official, string dravezaCloudToken,out string tipMsg)
        {
            // Request fields: organisation and product IDs from GUtility, the platform token, the
            // official flag ("0" when uploading, "1" when listing) and the backup type ("1"
            // automatic, "2" manual).
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { "Tid",GUtility.OrgID},
                { "Pid",GUtility.PID},
                { "Token",dravezaCloudToken},
                { "Is_official",Is_official},
                { "Bak_type",bkType}
            };
            // Pre-seeded output dictionary handed to GetCloudAutoBakTempKeys to fill; callers also
            // read "app_id" from it, so the returned dictionary is expected to carry that key as
            // well.
            Dictionary<string, string> resultDic = new Dictionary<string, string>()
            {
                { "tmpsecret_id",""},
                { "tmpsecret_key",""},
                { "token",""},
                { "region",""},
                { "bucket",""},
                { "key_prefix","" }
            };
            bool bRet = DRAVEZACloudPassOPT.GetCloudAutoBakTempKeys(paramDic, resultDic, out tipMsg);
            if (bRet)
            {
                // The call counts as usable only when it reports success and returns a secret id;
                // any other outcome returns null, with the reason left in tipMsg.
                if (!string.IsNullOrEmpty(resultDic["tmpsecret_id"]))
                {
                    return resultDic;
                }
            }
            return null;
        }

        ///今日是否已经执行过自动的对象存储备份
        internal static bool IsTodayCloudAutoBakFinished()
        {
            // Returns true, meaning no reminder is needed, at each early exit: no enabled local
            // schemes, no licensed uploads, no token, no daily count, or the daily quota already
            // used.
            if (GUtility.BizExtend.GetAutoStatusValidTotalCount() == 0)
            {
                GUtility.WriteSerLog("本地设置有效方案个数为0，无需提示。");
                return true;
            }
            // Licensed uploads per day, summed from genuine licenses or else taken from an active
            // trial.
            int authAcctNumCount = GetCloudAutoAuthAcctCount();
            if (authAcctNumCount == 0)
            {
                GUtility.WriteSerLog("授权个数为0，无需提示。");
                return true;
            }

            string tipMsg;
            string dravezaCloudToken = string.Empty;
            
            // The return value is the token; an empty result stops the check, logs tipMsg and
            // still reports "finished".
            dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out tipMsg,out dravezaCloudToken);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("获取今日已上传个数失败：" + tipMsg);
                return true;
            }
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { "Tid",GUtility.OrgID},
                { "Pid",GUtility.PID},
                { "Token",dravezaCloudToken}
            };
            string uploadCountByDay = DRAVEZACloudPassOPT.GetUploadCountByDay(paramDic, out tipMsg);
            if (string.IsNullOrEmpty(uploadCountByDay))
            {
                GUtility.WriteSerLog("获取今日已上传个数失败，返回为空-" + tipMsg);
                return true;
            }
            // Example: a daily count of "3" with 3 licensed uploads means the quota is spent, so
            // no reminder is needed; a count of 2 continues to the schedule check.
            int uploadedNum = int.Parse(uploadCountByDay);
            if (uploadedNum >= authAcctNumCount)
            {
                GUtility.WriteSerLog(string.Format("获取今日已上传个数：{0}，授权个数：{1}，本日上传次数已用完，无需提示。", uploadCountByDay, authAcctNumCount));
                return true;
            }
            bool bRet = true;
            List<CloudAutoAcctInfo> cIfos = GetValidAutoCloudBakSetList();
            // Today's date with the current time of day, truncated to whole seconds, so it
            // compares directly with each HappenTime, which also carries today's date.
            DateTime dtNowTmp = DateTime.Parse(DateTime.Now.ToString("HH:mm:ss"));
            foreach (CloudAutoAcctInfo acct in cIfos)
            {
                // Any valid scheme scheduled more than one minute after now means today's
                // automatic backup is still pending. For example, at 14:05:30 a scheme at 14:10
                // (4.5 minutes ahead) gives false, while one at 14:06 (0.5 minutes) is ignored.
                if ((acct.HappenTime - dtNowTmp).TotalMinutes > 1)
                {
                    bRet = false;
                    break;
                }
            }
 
            return bRet;
        }

        /// <summary>
        /// Genuine licenses take priority: their counts are summed over every row, and a trial is
        /// consulted only when no genuine row exists.
        /// </summary>
        static int GetCloudAutoAuthAcctCount()
        {
            int authAcctNumCount = 0;
            // 先判断核心授权的方式
            DataTable dt = BizLibrary.PubDBDAL.GetSpecialSubLicGenuineDataList(GUtility.PID, "2c9223af78119e110178131241f71d34");
            // Each genuine row adds its count only while still valid; for example, valid rows with
            // counts 3 and 2 give 5.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    authAcctNumCount += DealAcctCount(dt.Rows[i]["FLicEndDate"].ToString(), dt.Rows[i]["FMaxUseCount"].ToString());
                }
            }
            else
            {
                // 核心未授权，则判断试用的方式
                DataTable dtTemp = BizLibrary.PubDBDAL.GetSpecialSubLicTrialDataList(GUtility.PID, "2c9223af78119e110178131241f71d34");
                // For a trial only the first row is read, and it counts only when its status is
                // "1" or "2".
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    string trialStatus = dtTemp.Rows[0]["FTrialStatus"].ToString();
                    if (trialStatus == "1" || trialStatus == "2")
                    {
                        authAcctNumCount += DealAcctCount(dtTemp.Rows[0]["FLicEndDate"].ToString(), dtTemp.Rows[0]["FMaxUseCount"].ToString());
                    }
                }
            }
            return authAcctNumCount;
        }

        /// <summary>
        /// End date and count are stored Base64-encoded and are decoded before use; an empty or
        /// expired end date, or an empty count, contributes 0. Decoded text that does not parse
        /// throws to the caller.
        /// </summary>
        static int DealAcctCount(string licEndDate, string tempLicCount)
        {
            int authAcctNumCount = 0;
            if (!string.IsNullOrEmpty(licEndDate) && DateTime.Parse(GFunction.Base64Decrypt(licEndDate)) >= GUtility.CurrDateTime)
            {
                if (!string.IsNullOrEmpty(tempLicCount))
                {
                    authAcctNumCount += int.Parse(GFunction.Base64Decrypt(tempLicCount));
                }
            }
            return authAcctNumCount;
        }

        /// <summary>
        /// 获取当日已上传账套数，如果超过授权数，返回为true，否则返回为false
        /// 当调用该方法是请注意必要的过滤。 
        /// </summary>
        /// <returns></returns>
        internal static bool IsUploadCountOver(string callSrc,string dravezaCloudToken)
        {
            // Returns true when today's uploads have reached or passed the licensed count, e.g. 5
            // uploaded against 5 licensed. callSrc is used only to label the log entry.
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { "Tid",GUtility.OrgID},
                { "Pid",GUtility.PID},
                { "Token",dravezaCloudToken}
            };
            string strTmp = string.Empty;
            string uploadCountByDay = DRAVEZACloudPassOPT.GetUploadCountByDay(paramDic, out strTmp);
            if (!string.IsNullOrEmpty(uploadCountByDay))
            {
                int cloudBakAuthNum = GetCloudAutoAuthAcctCount();
                GUtility.WriteSerLog(string.Format("{0}，授权账套数次数：{1}，当日已上传数：{2}", callSrc, cloudBakAuthNum, uploadCountByDay));
                if (int.Parse(uploadCountByDay) >= cloudBakAuthNum)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // When the count cannot be read, the result is "not over", so the caller carries
                // on with the upload.
                GUtility.WriteSerLog("获取当日已上传账套数失败:" + strTmp);
                return false;
            }
        }

        /// <summary>
        /// 发送云端自动备份失败短信
        /// </summary>
        /// <param name="acctName"></param>
        /// <param name="msgContent"></param>
        internal static void CloudAutoBakSendSMSMsg(string acctName,string msgContent)
        {
            // "|" separates the account name from the message in SMSContent, so it is removed from
            // the name first; "A|B" becomes "AB", giving the content "AB|text".
            if (acctName.IndexOf("|") >= 0)
            {
                acctName = acctName.Replace("|", "");
            }
            if (string.IsNullOrEmpty(msgContent))
            {
                // A null message is replaced with an empty string, so the content is always
                // "name|".
                msgContent = "";
            }
            // The SMS goes to the logged-in user's login name, used here as the mobile number.
            Dictionary<string, string> paramDicZNSend = new Dictionary<string, string>()
            {
                { "Pid",GUtility.PID},
                { "Mobile",GUtility.LoginName},
                { "SMSCode",CloudAutoBak_SMSCode},
                { "SMSContent",acctName+"|"+msgContent},
            };
            string strTmp=string.Empty;
            string strTmp2=string.Empty;
            // A failed send is only logged; callers are not told about it.
            if (!DRAVEZACloudPassOPT.SendSMSMsg(paramDicZNSend, out strTmp, out strTmp2))
            {
                GUtility.WriteSerLog("自动云端备份失败发送短信失败:" + strTmp);
            }
        }

        /// <summary>
        /// 自动云端备份的上传操作
        /// </summary>
        /// <param name="bakAcctNum"></param>
        /// <param name="bakAcctName"></param>
        /// <param name="bakLocalFileName"></param>
        internal static void CloudAutoBakUpload(string bakAcctNum, string bakAcctName, string bakLocalFileName)
        {
            //临时Key的操作应该再此处。
            string tipMsg = string.Empty;
            string strError = string.Empty;
            // The second out parameter receives the error text logged below; the third receives
            // tipMsg.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out strError, out tipMsg);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("云端自动备份上传前，在获取KIS云平台访问Token时失败:" + strError);
                return;
            }
            // Temporary keys for an automatic backup (type "1") with the official flag "0"; on
            // failure the user is notified by SMS and the upload is abandoned.
            Dictionary<string, string> tempKeys = GetCloudBakTempKeys("1", "0", dravezaCloudToken, out tipMsg);
            if (tempKeys == null)
            {
                CloudAutoBakSendSMSMsg(bakAcctName, string.Format("备份上传前校验失败，详情请查看系统管理文件日志-{0}。", "Log_APIManager.txt"));
                GUtility.WriteSerLog("云端自动备份失败！" + tipMsg);
                return;
            }

            // Everything the worker thread needs is bundled into one object, because
            // ParameterizedThreadStart accepts a single argument.
            ThreadStartCloudAutoParam tscParam = new ThreadStartCloudAutoParam()
            {
                AcctName = bakAcctName,
                DBName = bakAcctNum,
                LocalFileName = bakLocalFileName,
                resultDic = tempKeys
            };
            // The upload runs on a new thread and this method returns immediately; the caller
            // never learns the outcome, which is reported only through the log, the SMS and the
            // callback.
            ParameterizedThreadStart pts = new ParameterizedThreadStart(delegate(object tempParam){
                ThreadStartCloudAutoParam tempCluster = tempParam as ThreadStartCloudAutoParam;
                string strTmpRegion = tempCluster.resultDic["region"];//配置表备份压缩包设的不全
                // Client for automatic backups, using the STANDARD_IA storage class and the
                // temporary credentials, region and token returned by the platform.
                CosCloud tmpCosCloud = new CosCloud(CloudStore_StandardIA, Settings.Default.HttpPrefix, tempCluster.resultDic["app_id"], tempCluster.resultDic["bucket"], tempCluster.resultDic["tmpsecret_id"], tempCluster.resultDic["tmpsecret_key"], strTmpRegion, tempCluster.resultDic["token"], 60);
                // Objects are stored under key_prefix followed by PID and a slash;
                // GetCloudBakArray lists the same folder.
                string saveToDir = (tempCluster.resultDic)["key_prefix"] + GUtility.PID + "/";
                // The MD5 is computed once and passed both to the upload and to the callback, so
                // the platform can compare them.
                string fileMD5Value = GFunction.GetFileMD5String(tempCluster.LocalFileName);
                // A null worker means no progress reporting for the background automatic upload.
                RequestRlt rlt = tmpCosCloud.MultipartUpload(tempCluster.LocalFileName, "/" + saveToDir, fileMD5Value, null);
                if (rlt.StatusCode == HttpStatusCode.OK)
                {
                    GUtility.WriteSerLog("云端自动备份上传成功！");
                    // Only a 200 status leads to the callback, which deletes the local file and
                    // records success.
                    CloudAutoBakUploadCallback(tempCluster.DBName, tempCluster.AcctName, tempCluster.LocalFileName, saveToDir, fileMD5Value);
                }
                else
                {
                    CloudAutoBakSendSMSMsg(tempCluster.AcctName, string.Format("云端自动备份上传失败，详情请查看系统管理文件日志-{0}。", "Log_APIManager.txt"));
                    GUtility.WriteSerLog("云端自动备份失败！" + rlt.LogMsg.ToString());
                }

            });
            Thread threadStart = new Thread(pts);
            threadStart.Start(tscParam);
        }

        /// <summary>
        /// 执行返回操作
        /// </summary>
        /// <param name="acctNum"></param>
        /// <param name="acctName"></param>
        /// <param name="localFileName"></param>
        /// <param name="saveToDir"></param>
        /// <returns></returns>
        private static void CloudAutoBakUploadCallback(string acctNum, string acctName, string localFileName, string saveToDir, string fileMD5Value)
        {
            // Requests a fresh token rather than reusing the one from the upload, since the upload
            // thread can run for some time.
            string tipMsg = string.Empty;
            string strError = string.Empty;
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out strError, out tipMsg);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("云端自动备份上传后，回调上传结果，获取KIS云Token失败:" + strError);
                return;
            }
            try
            {
                // The local backup file is removed once the upload has succeeded, before the
                // platform is notified, and a failure to delete is ignored.
                System.IO.File.Delete(localFileName);
                GUtility.WriteSerLog("云端自动备份上传后，删除本地文件：" + localFileName);
            }
            catch
            { }
            // The object key is saveToDir plus the local file name after its last backslash; for
            // example "C:\\Bak\\A001_1.adf" with "p/123/" gives "p/123/A001_1.adf". A path without
            // a backslash keeps the whole name.
            int sublength = localFileName.LastIndexOf(@"\");
            string fname = saveToDir + localFileName.Substring(sublength + 1, localFileName.Length - sublength - 1);
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { "Tid",GUtility.OrgID},
                { "Pid",GUtility.PID},
                { "Token",dravezaCloudToken},
                { "key",fname},
                { "file_md5",fileMD5Value},
                { "Bak_type","1"}
            };

            // A failed notification sends an SMS and records a failure message on the account; the
            // backup date is advanced only on success.
            if (!DRAVEZACloudPassOPT.CloudBakUploadCallback(paramDic, out tipMsg))
            {
                CloudAutoBakSendSMSMsg(acctName, CloudAutoBak_DefaultMsg + string.Format("详情请查看系统管理文件日志-{0}。", "Log_APIManager.txt"));
                //更新备份时间和返回日志
                GUtility.BizExtend.UpdateCloudAutoBakLog(acctNum, string.Format("云端自动备份上传失败：详情请查看系统管理文件日志-{0}。", "Log_APIManager.txt"));
                GUtility.WriteSerLog(tipMsg);
            }
            else
            {
                // Success updates the last backup date first and then the log text that
                // LoadAutoCloudBakSetList later shows as FLastAutoBakLog.
                GUtility.BizExtend.UpdateCloudAutoBakDate(acctNum);
                GUtility.BizExtend.UpdateCloudAutoBakLog(acctNum, "云端自动备份上传成功！");
                GUtility.WriteSerLog("云端自动备份上传后，回调通知成功！");
            }
        }

        /// <summary>
        /// 获取自动的云端备份列表
        /// </summary>
        /// <returns></returns>
        internal static List<CloudAutoBakFileInfo> GetCloudAutoBakList()
        {
            // Lists automatic backups (type "1"); if listing fails, an empty list is returned
            // instead of null.
            JArray fileListString = null;
            string bkType = "1";      //自动的
            if ((fileListString = GetCloudBakArray(bkType)) != null)
            {
                return AutoBKFileArrayFormat(fileListString);
            }
            else
            {
                return new List<CloudAutoBakFileInfo>();
            }
        }

        /// <summary>
        /// 文件数据转换为显示类型
        /// </summary>
        /// <param name="fileString"></param>
        /// <returns></returns>
        private static List<CloudAutoBakFileInfo> AutoBKFileArrayFormat(Newtonsoft.Json.Linq.JArray fileArray)
        {
            List<CloudAutoBakFileInfo> autoFileList = new List<CloudAutoBakFileInfo>();
            CloudAutoBakFileInfo tempFileInfo = null;
            string fileKey = string.Empty;
            string sFileName = string.Empty;
            int extendLen = -1;
            int a, i;

            // Collects account numbers as a quoted, comma-separated list, e.g. "'A001','A002'", so
            // names can be fetched in one lookup.
            StringBuilder strAcctnum = new StringBuilder();
            //对数据进行遍历，获取文件的常用信息。
            for (int x = 0; x < fileArray.Count; x++)
            {
                fileKey = fileArray[x]["Key"].ToString();
                // Only keys containing ".adf" after the first character count as backups; folder
                // entries and other files are skipped.
                extendLen = fileKey.LastIndexOf(".adf", StringComparison.OrdinalIgnoreCase);
                if(extendLen > 0)
                {
                    // The file name is the text after the last "/"; the account number is the part
                    // before its last underscore, e.g. "A001_1.adf" gives "A001".
                    a = fileKey.LastIndexOf("/");
                    tempFileInfo = new CloudAutoBakFileInfo();
                    tempFileInfo.BakSrcFileName = sFileName = fileKey.Substring(a + 1, fileKey.Length - a - 1);
                    i = sFileName.LastIndexOf("_");
                    tempFileInfo.BakFileName = sFileName.Substring(0, i);
                    if(strAcctnum.Length  == 0)
                        strAcctnum.Append("'" + tempFileInfo.BakFileName + "'");
                    else
                        strAcctnum.Append(",'" + tempFileInfo.BakFileName + "'");
                    tempFileInfo.BackupTime = fileArray[x]["LastModified"].ToString();
                    tempFileInfo.FileKey = fileKey;
                    autoFileList.Add(tempFileInfo); 
                    
                }
            }
            if (strAcctnum.Length > 0)
            {
                // Maps account numbers to names; a number with no match keeps the number as its
                // display name.
                Dictionary<string, string> conAcctNameList = GUtility.BizExtend.GetAcctNameByNum(strAcctnum.ToString());
                foreach (CloudAutoBakFileInfo cFile in autoFileList)
                {
                    if (conAcctNameList.ContainsKey(cFile.BakFileName))
                    {
                        cFile.AcctName = conAcctNameList[cFile.BakFileName];
                    }
                    else
                    {
                        cFile.AcctName = cFile.BakFileName;
                    }
                }
            }
            return autoFileList;
        }

        /// <summary>
        /// 执行对象存储备份的下载操作
        /// </summary>
        /// <param name="tempFilelist"></param>
        internal static void ToDownloadCloudObjStoreBak(List<string> tempFilelist, string bakType)
        {
            string tipMsg = string.Empty;
            string strError = string.Empty;
            // A token is fetched once and reused for every file in the list.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out strError, out tipMsg);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("获取下载的地址前，获取KIS云Token失败:" + strError);
                return;
            }
            string tmpDownLoadUrl = string.Empty;
            foreach (string tmpKey in tempFilelist)
            {
                // Each key gets its own URL request, so one failure is logged and the remaining
                // files are still tried.
                Dictionary<string, string> paramDic = new Dictionary<string, string>()
                {
                    { "Tid",GUtility.OrgID},
                    { "Pid",GUtility.PID},
                    { "Token",dravezaCloudToken},
                    { "key",tmpKey},
                    { "Bak_type",bakType}
                };
                tmpDownLoadUrl = DRAVEZACloudPassOPT.GetCloudObjStoreBakDownloadUrl(paramDic, out tipMsg);
                if (string.IsNullOrEmpty(tmpDownLoadUrl))
                {
                    GUtility.WriteSerLog(tipMsg);
                }
                else
                {
                    // Each successful URL is handed to OpenURL, one call per file.
                    GUtility.OpenURL(tmpDownLoadUrl);
                }
            }
        }

        /// <summary>
        /// 删除自动备份云端的文件
        /// </summary>
        /// <param name="tempFilelist"></param>
        /// <returns></returns>
        internal static bool ToDeleteCloudAutoBak(List<CloudAutoBakFileInfo> tempFilelist, out string logMsg)
        {
            logMsg = string.Empty;
            string errorTemp = string.Empty;
            // The second out parameter fills logMsg with the token error; the third is discarded.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out logMsg, out errorTemp);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("删除云端备份前，获取KIS云Token失败:" + logMsg);
                return false;
            }
            List<CloudObjStoreDelItem> delList = new List<CloudObjStoreDelItem>();
            foreach (CloudAutoBakFileInfo tmpItem in tempFilelist)
            {
                // acct_number receives the full file name (BakSrcFileName), not the account number
                // parsed from it.
                CloudObjStoreDelItem asItem = new CloudObjStoreDelItem() 
                {
                    acct_name = tmpItem.AcctName,
                    acct_number = tmpItem.BakSrcFileName,
                    key = tmpItem.FileKey
                };
                delList.Add(asItem);
            }
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
                    { 
                        { "Tid",GUtility.OrgID},
                        { "Pid",GUtility.PID},
                        { "Token",dravezaCloudToken},
                        { "Uid",GUtility.LoginUID},
                    };
            // The whole selection is serialized to JSON and sent in one request under "List"; the
            // result and logMsg come from that request alone.
            return DRAVEZACloudPassOPT.CloudObjStoreBakDelete(paramDic, "List", JsonConvert.SerializeObject(delList), out logMsg);
        }


        #region 处理云服务器端的上传操作
        /// <summary>
        /// 云端备份上传账套
        /// </summary>
        /// <param name="bakAcctNum"></param>
        /// <param name="bakAcctName"></param>
        /// <param name="bakLocalFileName"></param>
        /// <param name="worker"></param>
        /// <param name="tipMsg"></param>
        /// <returns></returns>
        internal static bool CloudHandBakUpload(string bakAcctNum, string bakAcctName, string bakLocalFileName, BackgroundWorker worker, out string tipMsg)
        {
            //临时Key的操作应该再此处。
            string errorTemp = string.Empty;
            // Runs synchronously on the caller's thread; worker is passed to the upload so
            // progress can be reported, and every failure comes back through tipMsg and false.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errorTemp, out tipMsg);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                tipMsg = "云盘备份上传前，在获取KIS云平台访问Token时失败:" + errorTemp;
                return false;
            }
            // Temporary keys for a manual backup (type "2") with the official flag "0".
            Dictionary<string, string> tempKeys = GetCloudBakTempKeys("2","0",dravezaCloudToken, out errorTemp);
            if (tempKeys == null)
            {
                tipMsg = "上传账套前获取临时Key失败:" + errorTemp;
                return false;
            }
            string strTmpRegion = tempKeys["region"];//配置表备份压缩包设的不全
            // Manual backups use the STANDARD storage class and the same key layout as automatic
            // ones.
            CosCloud tmpCosCloud = new CosCloud(CloudStore_Standard, Settings.Default.HttpPrefix, tempKeys["app_id"], tempKeys["bucket"], tempKeys["tmpsecret_id"], tempKeys["tmpsecret_key"], strTmpRegion, tempKeys["token"], 60);
            string saveToDir = tempKeys["key_prefix"] + GUtility.PID + "/";
            string fileMD5Value = GFunction.GetFileMD5String(bakLocalFileName);
            RequestRlt rlt = tmpCosCloud.MultipartUpload(bakLocalFileName, "/" + saveToDir, fileMD5Value, worker);
            if (rlt.StatusCode == HttpStatusCode.OK)
            {   
                // True only when both the upload and the platform callback succeed.
                return CloudHandBakUploadCallback(bakAcctNum, bakAcctName, bakLocalFileName, saveToDir, fileMD5Value, out tipMsg);
            }
            else
            {
                tipMsg = "云盘备份失败！" + rlt.LogMsg.ToString();
                return false;
            }
        }

        /// <summary>
        /// 执行返回操作
        /// </summary>
        /// <param name="acctNum"></param>
        /// <param name="acctName"></param>
        /// <param name="localFileName"></param>
        /// <param name="saveToDir"></param>
        /// <returns></returns>
        private static bool CloudHandBakUploadCallback(string acctNum, string acctName, string localFileName, string saveToDir, string fileMD5Value, out string tipMsg)
        {
            string errorTemp = string.Empty;
            tipMsg = string.Empty;
            // tipMsg receives the token call's message here; later failures overwrite it with
            // their own text.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errorTemp, out tipMsg);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                tipMsg = "云盘备份上传后，回调上传结果，获取KIS云Token失败:" + errorTemp;
                return false;
            }
            try
            {
                // The local file is deleted after a successful upload even if the callback below
                // fails, and a failed delete is ignored.
                System.IO.File.Delete(localFileName);
            }
            catch
            { }
            // Builds the object key the same way as the automatic callback: saveToDir plus the
            // file name after the last backslash.
            int sublength = localFileName.LastIndexOf(@"\");
            string fname = saveToDir + localFileName.Substring(sublength + 1, localFileName.Length - sublength - 1);
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
                    { 
                        { "Tid",GUtility.OrgID},
                        { "Pid",GUtility.PID},
                        { "Token",dravezaCloudToken},
                        { "key",fname},
                        { "file_md5",fileMD5Value},
                        { "Bak_type","2"}
                    };
            // Reports the uploaded key and MD5 as backup type "2"; a failed call returns false
            // with the platform message.
            if (!DRAVEZACloudPassOPT.CloudBakUploadCallback(paramDic, out errorTemp))
            {
                tipMsg = "云盘备份上传后，回调失败:" + errorTemp;
                return false;
            }
            return true;
        }
        #endregion 处理云服务端的上传操作



        #region 处理KD系统中的云备份
        /// <summary>
        /// 执行对象存储备份的下载操作
        /// </summary>
        /// <param name="tempFilelist"></param>
        internal static void ToDownloadKDCloudBak(List<string> fileIDlist)
        {
            string tipMsg = string.Empty;
            string strError = string.Empty;
            // Uses the organisation token rather than the user token used by the object-storage
            // methods; failure is written to the operation log.
            string dravezaCloudToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out tipMsg, out strError);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteOparetionLog("下载失败：" + tipMsg);
                return;
            }
            string tmpDownLoadUrl = string.Empty;
            foreach (string tmpKey in fileIDlist)
            {
                // Each file ID is turned into a download URL with the logged-in user's ID; an
                // empty URL is logged and the next ID is tried.
                tmpDownLoadUrl = DRAVEZACloudPassOPT.GetKDCloudHandBakDownloadUrl(GUtility.LoginUID, string.Empty, dravezaCloudToken, tmpKey);

                if (string.IsNullOrEmpty(tmpDownLoadUrl))
                {
                    GUtility.WriteSerLog(tipMsg);
                }
                else
                {
                    GUtility.OpenURL(tmpDownLoadUrl);
                }
            }
        }

        /// <summary>
        /// 处理云空间中的备份到备份路径
        /// </summary>
        /// <param name="CHFileContent"></param>
        /// <returns></returns>
        internal static List<CloudHandFileInfo> GetKDCloudHandBakList(string CHFileContent)
        {
            string resultJson = string.Empty;
            bool bClose = false;
            // Returns the cloud-disk folder data, whose "FileList" entry holds a JSON array of
            // files; resultJson carries the error text when the dictionary is null.
            Dictionary<string, string> bakInfoList = GUtility.BizExtend.GetCloudDiskOrgFolder(out bClose, out resultJson);
            List<CloudHandFileInfo> cloudHandlist = new List<CloudHandFileInfo>();
            int j = 0;
            if (bakInfoList != null)
            {
                // "" or "[]" means the folder is empty; that is logged, followed by a 500 ms
                // pause, and an empty list is returned.
                if (bakInfoList["FileList"] != "" && bakInfoList["FileList"] != "[]")
                {
                    JArray fileArray = (JArray)JsonConvert.DeserializeObject(bakInfoList["FileList"].ToString());
                    CloudHandFileInfo tempFileInfo = new CloudHandFileInfo();
                    for (j = 0; j < fileArray.Count; j++)
                    {
                        tempFileInfo = new CloudHandFileInfo();
                        tempFileInfo.SFileName = fileArray[j]["name"].ToString();
                        // Sizes are converted to whole megabytes by GetFileSizeOfM.
                        tempFileInfo.DisFileSize = GetFileSizeOfM(fileArray[j]["size"].ToString());
                        tempFileInfo.File_ID = fileArray[j]["file_id"].ToString();
                        // Source "1" marks cloud-disk files; HandBKFileArrayFormat uses "2" for
                        // object-storage files, so both can share one list.
                        tempFileInfo.FileSrc = "1";
                        tempFileInfo.UpTime = fileArray[j]["mtime"].ToString();
                        tempFileInfo.FileSrcDis = "金蝶云盘";
                        // CHFileContent holds file IDs each followed by a comma; a file is
                        // pre-checked when "ID," occurs after index 0. With ",abc,def," the ID
                        // "abc" is found at 1 and is checked, while a match at index 0 would not
                        // count.
                        if (CHFileContent.IndexOf(tempFileInfo.File_ID + ",") > 0)
                        {
                            tempFileInfo.FileChk = true;
                        }
                        else
                        {
                            tempFileInfo.FileChk = false;
                        }
                        cloudHandlist.Add(tempFileInfo);
                    }
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(382) + resultJson);
                    Thread.Sleep(500);
                }
            }
            else if (!string.IsNullOrEmpty(resultJson))
            {
                GUtility.WriteSerLog(GUtility.DisText(383) + resultJson);
            }
            return cloudHandlist;
        }

        /// <summary>
        /// 将字节数换算成M
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        static string GetFileSizeOfM(string fileSizeStr)
        {
            // Empty input shows as "0M"; text that is not a number throws from long.Parse.
            if (string.IsNullOrEmpty(fileSizeStr))
            {
                return "0M";
            }
            long fileSize = long.Parse(fileSizeStr);
            // Rounds up to whole megabytes: 1572864 bytes divides to 1 by integer division, the
            // remainder 524288 is positive, so the result is "2M"; exactly 1048576 gives "1M".
            double mFileSize = fileSize / 1048576L;
            if (fileSize - mFileSize * 1048576d > 0)
            {
                mFileSize++;
            }
            return Math.Round(mFileSize, 2).ToString() + "M";
        }
        #endregion 处理KD系统中的云备份

        #region 处理自动备份
        /// <summary>
        /// 获取手动的对象存储文件
        /// </summary>
        /// <returns></returns>
        internal static List<CloudHandFileInfo> GetCloudHandBakList(string CHFileContent)
        {
            // Lists manual backups (type "2"); if listing fails, an empty list is returned.
            JArray fileListString = null;
            string bkType = "2";      //手动的
            if ((fileListString = GetCloudBakArray(bkType)) != null)
            {
                return HandBKFileArrayFormat(fileListString, CHFileContent);
            }
            else
            {
                return new List<CloudHandFileInfo>();
            }
        }

        /// <summary>
        /// 文件数据转换为显示类型
        /// </summary>
        /// <param name="fileString"></param>
        /// <returns></returns>
        private static List<CloudHandFileInfo> HandBKFileArrayFormat(Newtonsoft.Json.Linq.JArray fileArray, string CHFileContent)
        {
            List<CloudHandFileInfo> handFileList = new List<CloudHandFileInfo>();
            CloudHandFileInfo tempFileInfo = null;
            string fileKey = string.Empty;
            string sFileName = string.Empty;
            int extendLen = -1;
            int i;

            //对数据进行遍历，获取文件的常用信息。
            for (int x = 0; x < fileArray.Count; x++)
            {
                // Same filter as the automatic list: only keys with ".adf" after the first
                // character are kept.
                fileKey = fileArray[x]["Key"].ToString();
                extendLen = fileKey.LastIndexOf(".adf", StringComparison.OrdinalIgnoreCase);
                if (extendLen > 0)
                {
                    i = fileKey.LastIndexOf("/");
                    tempFileInfo = new CloudHandFileInfo();
                    // The display name is the text after the last "/" in the key.
                    tempFileInfo.SFileName = sFileName = fileKey.Substring(i + 1, fileKey.Length - i - 1);
                    tempFileInfo.DisFileSize = GetFileSizeOfM(fileArray[x]["Size"].ToString());
                    tempFileInfo.FileKey = fileKey;
                    tempFileInfo.File_ID = fileKey;//兼容金蝶云端
                    // Upload time is stored as the seconds elapsed since the fixed reference time
                    // written here, formatted as text; the cloud-disk list stores its "mtime" in
                    // the same field.
                    tempFileInfo.UpTime = ((DateTime.Parse(fileArray[x]["LastModified"].ToString()) - DateTime.Parse("1970-01-01 08:00:01")).TotalSeconds).ToString(); 
                    // Same pre-check rule as the cloud-disk list: "key," must occur in
                    // CHFileContent after index 0.
                    if (CHFileContent.IndexOf(tempFileInfo.File_ID + ",") > 0)
                    {
                        tempFileInfo.FileChk = true;
                    }
                    else
                    {
                        tempFileInfo.FileChk = false;
                    }
                    tempFileInfo.FileSrc = "2";
                    tempFileInfo.FileSrcDis = "云存储";
                    handFileList.Add(tempFileInfo);
                }
            }
            return handFileList;
        }

        /// <summary>
        /// 云存储的账套个数
        /// </summary>
        /// <returns></returns>
        internal static int GetCloudHandBakCount()
        {
            // Counts every entry returned for manual backups, .adf or not, and gives 0 when
            // listing fails.
            JArray fileArray = GetCloudBakArray("2");
            if (fileArray == null)
            {
                return 0;
            }
            else
            {
                return fileArray.Count;
            }
        }

        /// <summary>
        /// 获取云备份数据
        /// </summary>
        /// <param name="bakType"></param>
        /// <returns></returns>
        static JArray GetCloudBakArray(string bakType)
        {
            JArray fileListString = null;
            string errorTemp = string.Empty;
            string dravezaCloudToken = string.Empty; 
            // The token is the return value; the third out argument is overwritten by it.
            dravezaCloudToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errorTemp, out dravezaCloudToken);
            if (string.IsNullOrEmpty(dravezaCloudToken))
            {
                GUtility.WriteSerLog("从对象存储获取获取云端备份列表前，获取KIS云Token失败:" + errorTemp);
                return fileListString;
            }
            
            // Listing asks for keys with the official flag "1", while uploads pass "0".
            Dictionary<string, string> tempKeys = GetCloudBakTempKeys(bakType, "1", dravezaCloudToken, out errorTemp);
            if (tempKeys == null)
            {
                GUtility.WriteSerLog("获取对象存储列表前，获取临时Key失败:" + errorTemp);
                return fileListString;
            }
            // The storage class matches the one used for uploads of the same type: STANDARD_IA for
            // "1", STANDARD otherwise.
            string cosStore = bakType == "1" ? CloudStore_StandardIA : CloudStore_Standard;
            CosCloud tmpCosCloud = new CosCloud(cosStore, Settings.Default.HttpPrefix, tempKeys["app_id"], tempKeys["bucket"], tempKeys["tmpsecret_id"], tempKeys["tmpsecret_key"], tempKeys["region"], tempKeys["token"], 60);

            // Searches the same folder uploads write to: "/" + key_prefix + PID + "/".
            string searchPrefix = @"/" + tempKeys["key_prefix"] + GUtility.PID + "/";
            RequestRlt rlt = tmpCosCloud.GetFiles(searchPrefix, out fileListString);
            // A result that serializes to "[[]]" counts as no files, so the listing is logged and
            // null is returned, just as for a failed request.
            if (rlt.StatusCode == HttpStatusCode.OK && fileListString != null && fileListString.ToString() != "[[]]")
            {
                return fileListString;
            }
            else
            {
                GUtility.WriteSerLog("从对象存储获取获取云端备份列表失败：" + rlt.LogMsg.ToString());
                return null;
            }
        }
        #endregion 处理自动备份

        #endregion
    }
}
