/*
 * Handles account-set management requests: each public method reads its request from BizJSon.Data,
 * works through the shared AcctManagerDBDal or an Access file, and answers with a ResponseJSon
 * whose Result carries a status string. Create, delete, backup and restore turn the request into
 * database names for the DAL. Per-set failure messages are collected in a dictionary, which
 * GetMessage joins into ErrMsg. GetAccSys and GetAcct read Account.mdb under the DAL's install
 * folder, and AcctList reads the DAL's set list; all three return rows as lower-cased key tables
 * wrapped in a "list" entry. InitiaConfig fills the DAL's parameters and calls its Init. Status
 * codes used: 200 success, 201 no rows or bad condition, 203 exception, 204 no request data, 205
 * unparsable request, 206 DAL failure, 401 Access query error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Data;
using System.Collections;
using Microsoft.Win32;
using System.Net;
namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// description: 用于账套管理
    /// </summary>
    public class AcctManageControler : BaseController
    {
        public AcctManageControler()
        {
            AppOpenType = AppTypeEnum.AcctManager;
        }

        /// <summary>
        /// A single DAL instance per controller, used by every request method; InitiaConfig writes
        /// its Params and calls Init on this same object.
        /// </summary>
        private AcctManagerDBDal m_dal = new AcctManagerDBDal();

        #region 账套管理接口

        /// <summary>
        /// 获取创建账套的数据库名
        /// </summary>
        private List<string> GetDBNamesForCreate(List<CreateAcctItem> cAcctItems)
        {
            // Keeps input order, so the i-th name belongs to the i-th item; a null AcctNumber is
            // added as it is.
            List<string> dbNames = new List<string>();
            foreach (CreateAcctItem item in cAcctItems)
            {
                dbNames.Add(item.AcctNumber);
            }
            return dbNames;
        }
        /// <summary>
        /// 获取备份账套的数据库名 
        /// </summary>
        private List<string> GetDBNamesForBackup(List<BackupAcctItem> bAcctItems)
        {
            // This method and GetBackupNamesForBackup walk the same list in the same order, so
            // index i of both results refers to the same item; BackupAcct's loop relies on that
            // pairing.
            List<string> dbNames = new List<string>();
            foreach (BackupAcctItem item in bAcctItems)
            {
                dbNames.Add(item.AcctNumber);
            }
            return dbNames;
        }
        /// <summary>
        /// 获取备份账套的文件名
        /// </summary>
        private List<string> GetBackupNamesForBackup(List<BackupAcctItem> bAcctItems)
        {
            List<string> backupNames = new List<string>();
            foreach (BackupAcctItem item in bAcctItems)
            {
                backupNames.Add(item.AcctBackupName);
            }
            return backupNames;
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        private string GetMessage(Dictionary<string, string> failList)
        {
            // Keys are ignored and each value becomes one line, in the dictionary's enumeration
            // order; two failures give two lines, each ending in a newline.
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in failList)
            {
                sb.AppendLine(kvp.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建账套
        /// </summary>
        /// <returns>ResponeJSon对象</returns>
        public ResponseJSon CreateNewAcctSys()
        {
            ResponseJSon resJson = new ResponseJSon();
            try
            {
                // Missing data, or data whose text is empty, gives 204 without touching the DAL.
                if (BizJSon.Data != null && BizJSon.Data.ToString() != "")
                {
                    // A JSON literal null deserializes to null and gives 205; malformed JSON
                    // throws instead and ends in the catch with 203. An empty array passes this
                    // check and reaches CreateDB with no names.
                    List<CreateAcctItem> cAcctItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CreateAcctItem>>(BizJSon.Data.ToString());
                    if (cAcctItems == null)
                    {
                        resJson.Result = "205";
                        resJson.ErrMsg = "创建账套失败：创建账套的信息格式不正确";
                        FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", "创建账套的信息格式不正确:\r\n" + BizJSon.Data.ToString(), false);
                        return resJson;
                    }
                    List<string> dbNames = GetDBNamesForCreate(cAcctItems);
                    Dictionary<string, string> failList = null;
                    // The target folder is DefaultDBPath's registry value; on a false return the
                    // failList messages are joined into ErrMsg, and if failList is null,
                    // GetMessage throws and the catch answers 203.
                    if (m_dal.CreateDB(dbNames, DefaultDBPath(), true, out failList))
                    {
                        resJson.Result = "200";
                        resJson.ErrMsg = "创建账套成功！";
                    }
                    else
                    {
                        resJson.Result = "206";
                        resJson.ErrMsg = "创建账套失败：" + GetMessage(failList);
                    }
                }
                else
                {
                    resJson.Result = "204";
                    resJson.ErrMsg = "创建账套失败：创建账套需要传入账套信息！";
                }
            }
            catch (Exception e)
            {
                // Any exception, from parsing, the registry or the DAL, becomes 203 with its
                // message, and the same message is written to AcctManage.txt under AppPath.
                resJson.ErrMsg = "创建账套失败：" + e.Message;
                resJson.Result = "203";
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            return resJson;
        }

        /// <summary>
        /// 获取会计科目体系
        /// </summary>
        /// <returns>ResponseJson格式对象</returns>
        public ResponseJSon GetAccSys()
        {


            AccessRunner access;
            ResponseJSon js = new ResponseJSon();
            string strPath = m_dal.GetInstallPath();
            // Account.mdb lives in the DAL's install folder; the same path is passed as both
            // AccessRunner arguments.
            access = new AccessRunner(strPath + "\\Account.mdb", strPath + "\\Account.mdb");

            string strSQL = "select * from TradeType order by FType";

            DataTable dt;
            try
            {
                dt = access.QueryToDataTable(strSQL.ToString());
            }
            catch (Exception ex)
            {
                // A query failure returns 401 with the whole exception text, stack trace included,
                // in ErrMsg.
                js.ErrMsg = ex.ToString();
                js.Result = "401"; return js;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                js.ErrMsg = "没有记录";
                js.Result = "201";
                return js;
            }

            Hashtable ht;
            Hashtable ht1 = new Hashtable();//请求返回的数据格式为：{"list":[{},{},{}]}
            List<Hashtable> lt = new List<Hashtable>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row becomes a Hashtable keyed ftype and ftypename, with values as strings;
                // a DBNull cell becomes an empty string.
                ht = new Hashtable();
                ht.Add("FType".ToLower(), dt.Rows[i]["FType"].ToString());
                ht.Add("FTypeName".ToLower(), dt.Rows[i]["FTypeName"].ToString());
                lt.Add(ht);
            }
            ht1.Add("list", lt);

            js.Result = "200";
            js.ErrMsg = "";
            js.Data = ht1;

            return js;
        }

        /// <summary>
        /// 获取科目表
        /// </summary>
        /// <returns>ResponseJson格式对象</returns>
        public ResponseJSon GetAcct()
        {

            AccessRunner access;
            ResponseJSon js = new ResponseJSon();
            string strPath = m_dal.GetInstallPath();
            access = new AccessRunner(strPath + "\\Account.mdb", strPath + "\\Account.mdb");
            AcctManagerCondition accCondition;

            try
            {
                // Any failure here, such as null Data or malformed JSON, is caught by the bare
                // catch and answered with 201.
                accCondition = (AcctManagerCondition)Newtonsoft.Json.JsonConvert.DeserializeObject(BizJSon.Data.ToString(), typeof(AcctManagerCondition));

            }
            catch
            {
                js.Result = "201";
                js.ErrMsg = "获取查询条件出错";
                return js;
            }

            String accType = accCondition.Acctsys;
            if (String.IsNullOrEmpty(accType))
            {
                js.Result = "201";
                js.ErrMsg = "没有选择会计科目体系";
                return js;
            }

            int accTypeValue;
            // Only text that parses as an int after trimming goes further: " 3 " gives 3, while
            // "3a" returns 201.
            if (!int.TryParse(accType.Trim(), out accTypeValue))
            {
                js.Result = "201";
                js.ErrMsg = "获取查询条件出错";
                return js;
            }

            // The parsed int is formatted into the query, not the raw request text; rows come back
            // ordered by FAcctID.
            string strSQL = String.Format("select * from Account where FType={0} order by FAcctID", accTypeValue);
            DataTable dt;
            try
            {
                dt = access.QueryToDataTable(strSQL);
            }
            catch (Exception ex)
            {
                js.ErrMsg = ex.ToString();
                js.Result = "401"; return js;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                js.ErrMsg = "没有记录";
                js.Result = "201";
                return js;
            }

            Hashtable ht;
            Hashtable ht1 = new Hashtable();//请求返回的数据格式为：{"list":[{},{},{}]}
            List<Hashtable> lt = new List<Hashtable>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Seven columns are copied per row, each under its lower-cased column name, e.g.
                // FAcctID becomes facctid.
                ht = new Hashtable();
                ht.Add("FType".ToLower(), dt.Rows[i]["FType"].ToString());
                ht.Add("FAcctID".ToLower(), dt.Rows[i]["FAcctID"].ToString());
                ht.Add("FAcctName".ToLower(), dt.Rows[i]["FAcctName"].ToString());
                ht.Add("FGroup".ToLower(), dt.Rows[i]["FGroup"].ToString());
                ht.Add("FDC".ToLower(), dt.Rows[i]["FDC"].ToString());
                ht.Add("FIsCash".ToLower(), dt.Rows[i]["FIsCash"].ToString());
                ht.Add("FIsBank".ToLower(), dt.Rows[i]["FIsBank"].ToString());

                lt.Add(ht);
            }
            ht1.Add("list", lt);

            js.Result = "200";
            js.ErrMsg = "";
            js.Data = ht1;

            return js;
        }


        /// <summary>
        /// 删除账套
        /// </summary>
        /// <returns></returns>
        public ResponseJSon DeleteAcct()
        {
            ResponseJSon resJson = new ResponseJSon();
            try
            {
                if (BizJSon.Data != null && BizJSon.Data.ToString() != "")
                {
                    // Data must be a JSON array of database names; a null result or an empty array
                    // is treated as malformed and gives 205.
                    List<string> dbNames = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(BizJSon.Data.ToString());
                    if (dbNames == null || dbNames.Count == 0)
                    {
                        resJson.Result = "205";
                        resJson.ErrMsg = "删除账套失败：删除账套的信息格式不正确";
                        FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", "删除账套的信息格式不正确:\r\n" + BizJSon.Data.ToString(), false);
                        return resJson;
                    }
                    Dictionary<string, string> failList = null;
                    // The names go to the DAL as given; nothing here checks them against the set
                    // list.
                    if (m_dal.DeleteDB(dbNames, true, out failList))
                    {
                        resJson.Result = "200";
                        resJson.ErrMsg = "删除账套成功！";
                    }
                    else
                    {
                        resJson.Result = "206";
                        resJson.ErrMsg = "删除账套失败：" + GetMessage(failList);
                    }
                }
                else
                {
                    resJson.Result = "204";
                    resJson.ErrMsg = "删除账套失败：删除账套需要传入账套信息！";
                }
            }
            catch (Exception e)
            {
                resJson.ErrMsg = "删除账套失败：" + e.Message;
                resJson.Result = "203";
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            return resJson;
        }

        /// <summary>
        /// 备份账套
        /// </summary>
        /// <returns>ResponeJSon对象</returns>
        public ResponseJSon BackupAcct()
        {
            ResponseJSon resJson = new ResponseJSon();
            try
            {
                if (BizJSon.Data != null && BizJSon.Data.ToString() != "")
                {
                    List<BackupAcctItem> bAcctItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BackupAcctItem>>(BizJSon.Data.ToString());
                    // Unlike creation, an empty array is rejected here with 205.
                    if (bAcctItems == null || bAcctItems.Count == 0)
                    {
                        resJson.Result = "205";
                        resJson.ErrMsg = "备份账套失败：备份账套的信息格式不正确";
                        FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", "备份账套的信息格式不正确:\r\n" + BizJSon.Data.ToString(), false);
                        return resJson;
                    }
                    List<string> dbNames = GetDBNamesForBackup(bAcctItems);
                    List<string> backupNames = GetBackupNamesForBackup(bAcctItems);
                    Dictionary<string, string> failList = new Dictionary<string, string>();
                    // Each set is backed up to <default DB path>\<backup name>.ADF; failures are collected per set.
                    string smsg;
                    // The default folder is read again on every pass. A failure does not stop the
                    // loop, so later sets are still backed up: with sets A and B where only B
                    // fails, failList holds one entry and the reply is 206 with "B:" plus the
                    // DAL's message. A repeated name overwrites its earlier entry.
                    for (int i = 0; i < dbNames.Count; i++)
                    {
                        if (!m_dal.BackupDB(backupNames[i], DefaultDBPath() + "\\", dbNames[i], dbNames[i], true, out smsg))
                            failList[dbNames[i]] = dbNames[i] + ":" + smsg;
                    }
                    if (failList.Count == 0)
                    {
                        resJson.Result = "200";
                        resJson.ErrMsg = "备份账套成功！";
                    }
                    else
                    {
                        resJson.Result = "206";
                        resJson.ErrMsg = "备份账套失败：" + GetMessage(failList);
                    }
                }
                else
                {
                    resJson.Result = "204";
                    resJson.ErrMsg = "备份账套失败：备份账套需要传入账套信息！";
                }
            }
            catch (Exception e)
            {
                resJson.ErrMsg = "备份账套失败：" + e.Message;
                resJson.Result = "203";
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            return resJson;
        }

        /// <summary>
        /// 获取账套列表
        /// </summary>
        /// <returns>ResponseJson格式对象</returns>
        public ResponseJSon AcctList()
        {
            ResponseJSon js = new ResponseJSon();

            DataTable dt;
            // This method has no try block, so an exception from the DAL or from the parsing below
            // leaves the method.
            dt = m_dal.GetAcctList2();

            if (dt == null || dt.Rows.Count == 0)
            {
                js.ErrMsg = "没有记录";
                js.Result = "201";
                return js;
            }

            Hashtable ht;
            Hashtable ht1 = new Hashtable();//请求返回的数据格式为：{"list":[{},{},{}]}
            List<Hashtable> lt = new List<Hashtable>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ht = new Hashtable();
                ht.Add("FAcctID".ToLower(), dt.Rows[i]["FAcctID"].ToString());
                ht.Add("FAcctNumber".ToLower(), dt.Rows[i]["FAcctNumber"].ToString());
                ht.Add("FAcctName".ToLower(), dt.Rows[i]["FAcctName"].ToString());
                ht.Add("FDBName".ToLower(), dt.Rows[i]["FDBName"].ToString());
                ht.Add("FCreateTime".ToLower(), dt.Rows[i]["FCreateTime"].ToString());
                ht.Add("FBackupTime".ToLower(), dt.Rows[i]["FBackupTime"].ToString());
                ht.Add("FVersion".ToLower(), dt.Rows[i]["FVersion"].ToString());

                // The day and time values are cut out of FAutoBakSet from a fixed offset after the
                // HappendDay= and HappendTime= markers up to the next comma. Both markers must be
                // present with a comma after them, or the search calls throw.
                if (!String.IsNullOrEmpty(dt.Rows[i]["FAutoBakSet"].ToString()))
                {
                    int nIndex = dt.Rows[i]["FAutoBakSet"].ToString().IndexOf("HappendDay=");
                    int nIndex2 = dt.Rows[i]["FAutoBakSet"].ToString().IndexOf(",", nIndex);
                    ht.Add("FAutoBakFeq".ToLower(), dt.Rows[i]["FAutoBakSet"].ToString().Substring(nIndex + 12, nIndex2 - nIndex - 12));

                    nIndex = dt.Rows[i]["FAutoBakSet"].ToString().IndexOf("HappendTime=");
                    nIndex2 = dt.Rows[i]["FAutoBakSet"].ToString().IndexOf(",", nIndex);
                    ht.Add("FAutoBakTime".ToLower(), dt.Rows[i]["FAutoBakSet"].ToString().Substring(nIndex + 12, nIndex2 - nIndex - 12));
                }
                else
                {
                    // With no auto-backup setting, the frequency is the char '0' and the time a
                    // one-space char, so these two entries hold chars rather than strings.
                    ht.Add("FAutoBakFeq".ToLower(), '0');
                    ht.Add("FAutoBakTime".ToLower(), ' ');
                }
                ht.Add("filename".ToLower(), dt.Rows[i]["filename"].ToString());
                // The raw setting text is also returned next to the values cut from it.
                ht.Add("FAutoBakSet".ToLower(), dt.Rows[i]["FAutoBakSet"].ToString());

                lt.Add(ht);
            }
            ht1.Add("list", lt);

            js.Result = "200";
            js.ErrMsg = "";
            js.Data = ht1;

            return js;
        }

        /// <summary>
        /// 恢复账套
        /// </summary>
        /// <returns>ResponeJSon对象</returns>
        public ResponseJSon RecoverAcct()
        {
            ResponseJSon resJson = new ResponseJSon();
            try
            {
                if (BizJSon.Data != null && BizJSon.Data.ToString() != "")
                {
                    // Restore takes one JSON object, not an array.
                    BackupAcctItem bAcctItem = Newtonsoft.Json.JsonConvert.DeserializeObject<BackupAcctItem>(BizJSon.Data.ToString());
                    if (bAcctItem == null || bAcctItem.ToString() == "")
                    {
                        resJson.Result = "205";
                        resJson.ErrMsg = "恢复账套失败：恢复账套的信息格式不正确";
                        FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", "恢复账套的信息格式不正确:\r\n" + BizJSon.Data.ToString(), false);
                        return resJson;
                    }
                    Dictionary<string, string> failList = new Dictionary<string, string>();
                    // Restore handles a single item, taking both the account number and the backup
                    // file name from it: <default DB path>\<backup name>.bak, with the set name and the
                    // data/log file names read from the .dbb beside it.
                    string bakPath = DefaultDBPath() + "\\" + bAcctItem.AcctBackupName, smsg;
                    // The descriptor is read as GB2312; a missing .dbb throws and ends in the
                    // catch with 203.
                    string[] dbb = System.IO.File.ReadAllLines(bakPath + ".dbb", Encoding.GetEncoding("gb2312"));
                    bool bRet = m_dal.RecoverDB(bakPath + ".bak", DefaultDBPath(), bAcctItem.AcctNumber, dbb[0].Substring(dbb[0].IndexOf(':') + 1), dbb[2].Substring(dbb[2].IndexOf(':') + 1), dbb[3].Substring(dbb[3].IndexOf(':') + 1), out smsg);
                    if (!bRet)
                        failList[bAcctItem.AcctNumber] = smsg;
                    // failList holds at most this one entry, so a 206 message is the DAL's smsg
                    // followed by a newline.
                    if (bRet)
                    {
                        resJson.Result = "200";
                        resJson.ErrMsg = "恢复账套成功！";
                    }
                    else
                    {
                        resJson.Result = "206";
                        resJson.ErrMsg = "恢复账套失败：" + GetMessage(failList);
                    }
                }
                else
                {
                    resJson.Result = "204";
                    resJson.ErrMsg = "恢复账套失败：恢复账套需要传入账套信息！";
                }
            }
            catch (Exception e)
            {
                resJson.ErrMsg = "恢复账套失败：" + e.Message;
                resJson.Result = "203";
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            return resJson;
        }

        /// <summary>
        /// 获取账套的备份列表
        /// </summary>
        /// <returns>ResponeJSon对象</returns>
        public ResponseJSon GetBackupAcctList()
        {
            ResponseJSon resJson = new ResponseJSon();
            try
            {
                // Returns 200 with an empty ErrMsg and no Data; no backup list is built here.
                resJson.Result = "200";
                resJson.ErrMsg = "";
            }
            catch (Exception e)
            {
                resJson.ErrMsg = "恢复账套失败" + e.Message;
                resJson.Result = "203";
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            return resJson;
        }


        #endregion

        #region 重载方法

        /// <summary>
        /// 进行系统初始配置 
        /// </summary>
        /// <returns>是否成功</returns>
        public override bool InitiaConfig(String appPath)
        {
            // Initialisation ignores appPath and always reports success: a set template that
            // cannot be loaded is written to AcctManage.txt, and CreateNewAcctSys then answers 206.
            m_dal.Params["pid"] = IniParam.PID;
            // The four parameters are filled before Init is called on the same DAL.
            m_dal.Params["productid"] = ProductID;
            m_dal.Params["prover"] = IniParam.SerVersion;
            m_dal.Params["uid"] = SerEID;
            try
            {
                m_dal.Init();
            }
            catch (Exception e)
            {
                FileOperatorDAL.WriteFile(AppPath + "\\AcctManage.txt", e.Message, false);
            }
            // The result is true even when Init threw.
            return true;
        }

        /// <summary>
        /// 获取固定账套号
        /// </summary>
        public string DefaultAcctNum()
        {
            // 24-hour clock ("HH"); two calls in the same second give the same number.
            return "AIS" + DateTime.Now.ToString("yyyyMMddHHmmss"); 
        }

        public string DefaultDBPath()
        { 
            // Nothing is cached: every caller, including each pass of BackupAcct's loop, repeats
            // the host-name and registry lookup, and callers add their own backslash before file
            // names.
            string computername = Dns.GetHostName();
            string dbpath = GFunction.GetRegisterKey(Registry.LocalMachine, "Software\\kingdee\\RSPath", computername);  
            return dbpath;
        }

        public override string GetDefaultAcctDB()
        {
            return "";
        }        

        #endregion

    }
}
