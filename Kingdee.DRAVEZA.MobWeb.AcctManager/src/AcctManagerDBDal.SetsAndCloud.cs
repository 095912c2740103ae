/*
 * Part of the account-set manager working against SQL Server and a remote file service. CreateDB
 * writes the template data and log bytes to disk, attaches them as a database, and registers the
 * account in master and in the shared AcctCommerce registry. Its failure dictionary uses an empty
 * value to mean not yet done. The remote upload first requests a chunk count and upload address,
 * then sends one file slice per call. The upgrade part follows a chain of sections in a patch list
 * file and runs the newest version's last scripts, reporting progress to a BackgroundWorker.
 */
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// 账套管理：新建账套、账套列表、云盘上传、升级与公用方法
    /// </summary>
    public partial class AcctManagerDBDal : IAcctManagerDBDal
    {
        /// <summary>
        /// 公共库(账套注册表t_ad_kdAccount_gl所在库)
        /// </summary>
        private const string Acct_PUBDBNAME = "AcctCommerce";

        private Dictionary<string, string> k;

        #region 账套管理
        /// <summary>
        /// 新建账套：用账套模板文件附加数据库并注册账套
        /// </summary>
        /// <param name="dbNameList">账套号(数据库名)列表</param>
        /// <param name="dbPath">数据文件目录</param>
        /// <param name="bForceCreate">已存在时是否删除重建</param>
        public bool CreateDB(List<string> dbNameList, string dbPath, bool bForceCreate, out Dictionary<string, string> failList)
        {
            // This runner has an empty database name and is used for server-level commands; the
            // AcctCommerce runner is fetched separately below.
            IDBRunner runner = GetDBRunner("");
            // Every non-empty name starts as a failure with an empty reason and is removed only
            // when fully created. The final Count therefore tells whether all succeeded.
            failList = InitFailList(dbNameList);
            try
            {
                // When the data template is missing, every pending name gets the template message
                // and nothing is created.
                if (GAcctManagerCommon.NewAcctDataByte == null)
                {
                    failList = InitFailList(failList, "账套模板文件不存在或文件读取错误。");
                    return false;
                }
                string dbName = string.Empty;
                string smsg = "";
                for (int i = 0; i < dbNameList.Count; i++)
                {
                    dbName = dbNameList[i];
                    // Empty names are skipped; InitFailList never listed them, so they do not
                    // count as failures.
                    if (string.IsNullOrEmpty(dbName))
                        continue;

                    // An existing database is dropped only when bForceCreate is set; otherwise it
                    // is reported and left alone.
                    if (runner.ExistsDataBase(dbName))
                    {
                        if (!bForceCreate)
                        {
                            failList[dbName] = "数据库已存在";
                            continue;
                        }
                        if (!runner.RemoveDataBase(dbName, out smsg))
                        {
                            failList[dbName] = "数据库删除失败:" + smsg;
                            continue;
                        }
                    }

                    // File names come from the account number. For example, dbPath D:\Data and
                    // name A01 give D:\Data\A01_Data.mdf and D:\Data\A01_Log.ldf. Existing files
                    // with those names are overwritten.
                    string dataFile = Path.Combine(dbPath, dbName + "_Data.mdf");
                    string logFile = Path.Combine(dbPath, dbName + "_Log.ldf");
                    File.WriteAllBytes(dataFile, GAcctManagerCommon.NewAcctDataByte);
                    File.WriteAllBytes(logFile, GAcctManagerCommon.NewAcctLogByte);
                    //CREATE DATABASE 的文件名只接受常量
                    if (!runner.ExecuteSQL("create database " + SqlName(dbName) + " on (filename='" + SqlText(dataFile) + "'),(filename='" + SqlText(logFile) + "') for attach", false))
                    {
                        failList[dbName] = "数据库创建失败";
                        continue;
                    }

                    // The date is stored as yyyy-MM-dd text and shared by both registration rows.
                    string createDate = DateTime.Now.ToString("yyyy-MM-dd");
                    runner.ExecuteSQL("insert into [master].[dbo].[t_kdaccount_gl] (CAcc_Name,CDbName,DBuildDate,cdbversion) values(@name,@name,@date,'3.0')", false,
                        new SqlParameter("@name", dbName), new SqlParameter("@date", createDate));
                    // The registry row takes the current pid, the host name, AppType as edition,
                    // and the ServicePack read from the newly attached database, so it depends on
                    // the attach above.
                    runner.ExecuteSQL(@"insert into AcctCommerce.dbo.t_ad_kdAccount_gl (FPID,FAcctNumber,FAcctName,FConnectString,FNodeID,FDBType,FServer,FSysUser,FSysPwd,FDBName,FVersion,FLevel,FCreator,FCreateTime,FCompanyName,FDescription,FEdition,FIndustryType) 
                                        values(@pid,@name,@name,'',0,1,@server,'KISAdminNew','',@name,@ver,1,'',@date,'','',@edition,0)", false,
                        new SqlParameter("@pid", Params["pid"]), new SqlParameter("@name", dbName), new SqlParameter("@server", Dns.GetHostName()),
                        new SqlParameter("@ver", GetSystemProfile(dbName, "Base", "ServicePack")), new SqlParameter("@date", createDate), new SqlParameter("@edition", AppType));

                    //插入登陆账号
                    GetDBRunner(Acct_PUBDBNAME).ExecuteSQL("exec Pro_BuildAcctAllUser", false);

                    // The name is removed only after attach and registration, which is what marks
                    // it as a success. The user-rebuild procedure runs once per created database.
                    failList.Remove(dbName);
                }
            }
            catch (Exception e)
            {
                // Every name still listed gets the exception text, including names not yet
                // attempted. Names already removed stay successful.
                failList = InitFailList(failList, e.Message);
                return false;
            }
            return failList.Count == 0;
        }

        /// <summary>
        /// 账套列表(当前产品实例的账套及其数据文件)
        /// </summary>
        public DataTable GetAcctList2()
        {
            IDBRunner runner = GetDBRunner(Acct_PUBDBNAME);
            // The inner join to sysdatabases leaves out registered accounts whose database is no
            // longer on the server. Only FDBType 1 rows for the current pid are returned, ordered
            // by id.
            return runner.QueryToDataTable(@"select a.FAcctID,a.FAcctNumber,a.FAcctName,a.FDBName,a.FCreateTime,a.FBackupTime,a.FVersion,a.FAutoBakSet,b.filename 
                    from AcctCommerce.dbo.t_ad_kdAccount_gl a inner join master..sysdatabases b on a.FDBName=b.name 
                    where a.FDBType=1 and a.FPID=@pid order by a.FAcctID", new SqlParameter("@pid", Params["pid"]));
        }

        /// <summary>
        /// 失败列表：每个账套先记为未完成
        /// </summary>
        private Dictionary<string, string> InitFailList(List<string> dbNameList)
        {
            Dictionary<string, string> failList = new Dictionary<string, string>();
            foreach (string dbName in dbNameList)
            {
                // Null or empty names and repeated names are left out, so each name appears at
                // most once.
                if (!string.IsNullOrEmpty(dbName) && !failList.ContainsKey(dbName))
                {
                    failList.Add(dbName, "");
                }
            }
            return failList;
        }

        /// <summary>
        /// 失败列表：未记原因的账套记为msg
        /// </summary>
        private Dictionary<string, string> InitFailList(Dictionary<string, string> failList, string msg)
        {
            Dictionary<string, string> retList = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> item in failList)
            {
                // A reason already recorded is kept; otherwise the name is prefixed to msg.
                // Example: A01 with an empty value and msg X becomes "A01:X", while A02 keeps its
                // existing reason.
                retList.Add(item.Key, string.IsNullOrEmpty(item.Value) ? item.Key + ":" + msg : item.Value);
            }
            return retList;
        }

        private void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// 账套大小(MB)
        /// </summary>
        private string GetAcctSize(IDBRunner runner)
        {
            // sysfiles sizes are counted in 8 KB pages, so sum*8/1024 gives MB; for example, 1280
            // pages give 10.00. It measures whatever database the runner is bound to.
            DataTable dt = runner.QueryToDataTable("select cast(sum(size)*8/1024.0 as decimal(18,2)) as FSize from sysfiles");
            return dt.Rows.Count > 0 ? dt.Rows[0]["FSize"].ToString() : "0";
        }

        /// <summary>
        /// 读账套信息文件(.dbb)
        /// </summary>
        private bool ReadDbb(string dbbFile, out string sVer, out string sServicePack, out string sSubVer, out string sIndustryVer, out string smsg)
        {
            // All outputs start empty, so callers get strings even when the file is missing.
            sVer = sServicePack = sSubVer = sIndustryVer = smsg = "";
            if (!File.Exists(dbbFile))
            {
                smsg = "账套信息文件不存在！";
                return false;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The file is read as GB2312 text, with one key:value pair per line.
            foreach (string line in File.ReadAllLines(dbbFile, Encoding.GetEncoding("gb2312")))
            {
                int index = line.IndexOf(':');
                // Lines without a colon, or starting with one, are ignored, and the first
                // occurrence of a key wins. Example: "a:1:2" gives key "a" and value "1:2".
                if (index > 0 && !values.ContainsKey(line.Substring(0, index)))
                {
                    values.Add(line.Substring(0, index), line.Substring(index + 1).Trim());
                }
            }
            values.TryGetValue("SqlServer版本", out sVer);
            values.TryGetValue("账套版本", out sServicePack);
            values.TryGetValue("软件子版本", out sSubVer);
            values.TryGetValue("行业类型版本", out sIndustryVer);
            // TryGetValue leaves null for missing keys, so true does not mean all four values were
            // present; nulls become empty strings here.
            sVer = sVer ?? "";
            sServicePack = sServicePack ?? "";
            sSubVer = sSubVer ?? "";
            sIndustryVer = sIndustryVer ?? "";
            return true;
        }

        private void WriteAcctLog(string msg)
        {
            GFunction.WriteAcctLog(msg);
        }

        private void WriteKisLog(string msg)
        {
            FileOperatorDAL.WriteManageLog(msg);
        }
        #endregion

        #region 云盘
        private Dictionary<string, string> InitiaOrgParam(string strTid, string secret)
        {
            // Only tid and secret are sent when requesting the token.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("tid", strTid);
            param.Add("secret", secret);
            return param;
        }

        private string GetKDCloudOrgToken(Dictionary<string, string> param, out string logMsg, out string tipMsg)
        {
            return DRAVEZACloudPassOPT.GetKDCloudOrgToken(param, out logMsg, out tipMsg);
        }

        /// <summary>
        /// 申请分片上传：返回分片数(number)和上传地址(upload_url)，失败时number为空
        /// </summary>
        private Dictionary<string, string> GetKDCloudchunkNumber(Dictionary<string, string> param, out string smsg)
        {
            // Both keys exist from the start, so callers can read them without checking; an empty
            // number marks failure.
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            retValue.Add("number", "");
            retValue.Add("upload_url", "");
            smsg = "";
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in param)
            {
                // Parameters are form-encoded in dictionary order, with null values sent as empty.
                // For example, a key a with value "x y" becomes a=x%20y.
                sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(item.Key)).Append("=").Append(Uri.EscapeDataString(item.Value ?? ""));
            }
            string result;
            if (!Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.PostData(Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.KDCloudUrl.TrimEnd('/') + "/kdrive/file/upload", sb.ToString(), Encoding.UTF8, out result))
            {
                // On a transport failure, result carries the error text, which is passed back in
                // smsg.
                smsg = result;
                return retValue;
            }
            try
            {
                JObject reply = JObject.Parse(result);
                // Only a JSON code of 200 counts as success; any other reply is returned whole in
                // smsg.
                if (reply.Value<int>("code") != 200)
                {
                    smsg = result;
                    return retValue;
                }
                retValue["number"] = reply["data"].Value<string>("number") ?? "";
                retValue["upload_url"] = reply["data"].Value<string>("upload_url") ?? "";
            }
            catch (Exception ex)
            {
                // A parse error keeps any values already filled and reports the raw reply
                // alongside the exception text.
                smsg = ex.Message + " " + result;
            }
            return retValue;
        }

        /// <summary>
        /// 上传文件的第number片(从1起，每片chunkSize字节)
        /// </summary>
        private bool KDrivePutPartFile(string uploadUrl, Dictionary<string, string> param, int chunkSize, int fileLen, out string smsg)
        {
            smsg = "";
            try
            {
                int number = int.Parse(param["number"]);
                // Chunks are numbered from 1, so chunk 3 with a chunkSize of 1048576 starts at
                // offset 2097152. The long cast keeps the offset of large files from overflowing
                // int.
                long offset = (long)(number - 1) * chunkSize;
                // The last chunk is shorter. Example: fileLen 2500000 with 1 MB chunks gives chunk
                // 3 a buffer of 402848 bytes.
                byte[] buffer = new byte[(int)Math.Min(chunkSize, fileLen - offset)];
                using (FileStream fs = new FileStream(param["newfile"], FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    int read = 0;
                    // Reading loops because FileStream.Read may return fewer bytes than asked. If
                    // the file ends early, the rest of the buffer stays zero and is still sent.
                    while (read < buffer.Length)
                    {
                        int n = fs.Read(buffer, read, buffer.Length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                }
                // number and status are appended as query values, with & when the upload URL
                // already has a query.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUrl + (uploadUrl.Contains("?") ? "&" : "?") + "number=" + number + "&status=" + param["status"]);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.ContentLength = buffer.Length;
                using (Stream rs = request.GetRequestStream())
                {
                    rs.Write(buffer, 0, buffer.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string result = sr.ReadToEnd();
                    // The reply must be JSON with code 200. Any other reply returns false, and a
                    // non-JSON reply throws into the catch below.
                    if (JObject.Parse(result).Value<int>("code") != 200)
                    {
                        smsg = result;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from file, network or parsing, becomes false with its
                // message.
                smsg = ex.Message;
                return false;
            }
        }
        #endregion

        #region 升级
        /// <summary>
        /// 读账套系统参数
        /// </summary>
        private string GetSystemProfile(string sdbnum, string category, string key)
        {
            // The query runs in the account database named by sdbnum; a missing key returns an
            // empty string.
            DataTable dt = GetDBRunner(sdbnum).QueryToDataTable("select FValue from t_SystemProfile where FCategory=@cat and FKey=@key",
                new SqlParameter("@cat", category), new SqlParameter("@key", key));
            return dt.Rows.Count > 0 ? dt.Rows[0]["FValue"].ToString() : "";
        }

        /// <summary>
        /// 写账套系统参数
        /// </summary>
        private bool SetSystemProfile(string sdbnum, string category, string key, string value, out string smsg)
        {
            smsg = "";
            if (!GetDBRunner(sdbnum).ExecuteSQL("update t_SystemProfile set FValue=@value where FCategory=@cat and FKey=@key", false,
                new SqlParameter("@value", value), new SqlParameter("@cat", category), new SqlParameter("@key", key)))
            {
                // The same message is returned for every failure; the runner's own error text is
                // not passed on.
                smsg = "更新账套版本信息失败";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 账套类型(补丁列表中ServicePack_{类型}节名)：补丁列表中账套当前版本节的AcctType
        /// </summary>
        private string GetAcctType(string servicePack, string sdbnum, string lstFile)
        {
            if (string.IsNullOrEmpty(servicePack))
            {
                // An empty servicePack is filled from the database's stored value. That value
                // names the list-file section holding AcctType.
                servicePack = GetSystemProfile(sdbnum, "base", "ServicePack");
            }
            return GFunction.ReadValue(servicePack, "AcctType", lstFile);
        }

        /// <summary>
        /// 执行补丁脚本：最新版本类型节中 Sql1..SqlN 的最后 sqlCount 个(脚本在补丁列表所在目录)
        /// </summary>
        private bool UpgradeDB(string sdbnum, string lstFile, int sqlCount, BackgroundWorker bkWorker, out string smsg)
        {
            smsg = "";
            string paSPNm = GetAcctType("", sdbnum, lstFile);
            string srvMaxver = GFunction.ReadValue("ServicePack_" + paSPNm, "Version", lstFile);
            string paAcctType = GFunction.ReadValue(srvMaxver, "Type1", lstFile);
            // The list file is read as a chain: the current section gives AcctType,
            // ServicePack_{type} gives the newest Version, and that version's Type1 names the
            // section holding SqlCount and Sql1..SqlN. Example: SqlCount 10 with sqlCount 3 runs
            // Sql8, Sql9 and Sql10.
            int allCount = int.Parse(GFunction.ReadValue(paAcctType, "SqlCount", lstFile));
            // Script names are resolved relative to the folder of the list file.
            string sqlDir = Path.GetDirectoryName(lstFile);
            for (int i = allCount - sqlCount + 1; i <= allCount; i++)
            {
                string sfile = Path.Combine(sqlDir, GFunction.ReadValue(paAcctType, "Sql" + i, lstFile));
                // Execution stops at the first failing script, and earlier scripts stay applied.
                if (!ExecSQL(sfile, sdbnum, out smsg))
                {
                    WriteAcctLog("升级脚本执行失败：" + sfile + "\r\n" + smsg);
                    return false;
                }
                if (!bkWorker.CancellationPending)
                {
                    // Progress runs up to 99: with sqlCount 3 the reports are 33, 66 and 99. After
                    // cancellation is requested, reports stop but the scripts still run to the
                    // end.
                    bkWorker.ReportProgress(1 + 98 * (i - allCount + sqlCount) / sqlCount);
                }
            }
            return true;
        }

        /// <summary>
        /// 升级后的数据差异处理：执行 SQLSRV\UpdateDataDiffer.sql(没有该脚本时不处理)
        /// </summary>
        private bool UpdateDataDiffer(string sdbnum, bool bNewAcct, bool bTip, string newVer, string oldVer, int iBegin, int iEnd, BackgroundWorker bkWorker, out string smsg)
        {
            smsg = "";
            string sfile = GetInstallPath(COM_INSTALL_DIR.CID_PRIVATE) + @"\SQLSRV\UpdateDataDiffer.sql";
            if (!File.Exists(sfile))
            {
                return true;
            }
            // The whole script runs once against sdbnum, and any error text comes from ExecSQL.
            return ExecSQL(sfile, sdbnum, out smsg);
        }
        #endregion
    }
}
