/*
 * Builds SQL Server connection strings and account lists for a set of product IDs, each tied to a
 * public database that lists accounts and to per-account business databases. Most IDs get fixed
 * strings on the local server, with the instance suffix from SqlInstanceDAL. The "S1S011S001" ID
 * takes the UE path instead, which reads its account table either from AcctCtl_KEE (registry
 * version 3.0.0 or later) or from the COM object KdSvrmgr.AcctMgr, and passes stored strings
 * through KdSvrmgr.clsInterOP on the newer path. The UE version, both COM objects and the UE
 * public connection string are cached in static fields after first use, and that string is also
 * kept in a text file under WebAPICommon.SYS_PATH.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using ADODB;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.DBCommon;
using Kingdee.DRAVEZA.MobWeb.Entity;



namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    /// <summary>
    /// 通用数据操作类
    /// </summary>
    public class DBCommonHelper
    {
        /// <summary>
        /// File name under WebAPICommon.SYS_PATH that holds the resolved UE public connection
        /// string, so later processes can skip probing servers.
        /// </summary>
        private const string UE_PUBLIC_DBCNNSTRING = "UE_puldbcnnstring.txt";
        /// <summary>
        /// Empty means not yet resolved, so GetUEPublicDBCnnString tries again on each call until
        /// it holds a non-empty value; being public and writable, setting it first overrides the
        /// whole lookup.
        /// </summary>
        public static string UEPublicCnnStr = "";
       
        /// <summary>
        /// HKLM key whose "Version" value GetUEVer reads.
        /// </summary>
        private const string C_UEVERKEY = @"SOFTWARE\Kingdee\KDPRODUCT\KEE";

        /// <summary>
        /// 帐套控制台数据库连接字符串；
        /// </summary>
        public const string C_ACCTCTRLDB = "Data Source=.;Initial Catalog=AcctCtl_KEE;Integrated Security=True";

        /// <summary>
        /// Empty until a version is found, so the registry is read again on every call while the
        /// key or value is missing.
        /// </summary>
        private static string m_UEVer = "";
        public static bool IsNewV3UE
        {
            get
            {
                // A string comparison, not a numeric one: "3.1.2" gives true and "2.5" gives
                // false; an empty version (nothing in the registry) sorts before "3.0.0", so it
                // selects the V2 path.
                return String.Compare(GetUEVer(), "3.0.0") >= 0;
            }
        }
        private static dynamic m_ACCTMGR;
        public static dynamic ACCTMGR
        {
            get
            {
                // Created on first use and reused for the life of the process. If the ProgID is
                // not registered, GetTypeFromProgID returns null and CreateInstance throws, which
                // the V2 caller catches and turns into an error message.
                if (m_ACCTMGR == null)
                {
                    Type kdsvrmgrType = Type.GetTypeFromProgID("KdSvrmgr.AcctMgr");
                    m_ACCTMGR = Activator.CreateInstance(kdsvrmgrType);
                }
                return m_ACCTMGR;
            }
        }
        /// <summary>
        /// COM object created on first use by DecodeCnnStr and reused afterwards.
        /// </summary>
        private static dynamic m_InterOp;
        /// <summary>
        /// 获取K/3 UE的版本号
        /// </summary>
        /// <returns></returns>
        private static string GetUEVer()
        {
            if (String.IsNullOrEmpty(m_UEVer))
            {
                // The key is opened read-only; a missing key gives a null here and no version.
                var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DBCommonHelper.C_UEVERKEY);
                var ver = reg == null ? null : reg.GetValue("Version");
                if (ver != null)
                {
                    m_UEVer = ver.ToString();
                }
            }
            return m_UEVer;
        }
        /// <summary>
        /// 获取帐套表的内容；
        /// </summary>
        /// <returns>包含帐套信息的表</returns>
        private static DataTable GetAcctsDataTable(out string err)
        {
            err = "";
            // The two paths fail differently: V3 returns null with err set, while V2 returns an
            // empty table with err set.
            if (DBCommonHelper.IsNewV3UE)
            {
                return GetAcctsDataTableForV3(out err);
            }
            else
            {
                return GetAcctsDataTableForV2(out err);
            }
        }
        /// <summary>
        /// Turns any exception from GetAcctLstForV3 into a prefixed message in err and a null
        /// table.
        /// </summary>
        private static DataTable GetAcctsDataTableForV3(out string err)
        {
            err = "";
            try
            {
                var acctDT = GetAcctLstForV3();
                return acctDT;
            }
            catch (Exception ex)
            {
                err = "获取帐套失败:" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads every column of t_ad_kdAccount_gl from AcctCtl_KEE on the local server with
        /// Windows authentication. Exceptions are rethrown carrying only the original message,
        /// which is all the caller keeps.
        /// </summary>
        private static DataTable GetAcctLstForV3()
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection conn = new SqlConnection(C_ACCTCTRLDB))
                {
                    conn.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter("Select * From t_ad_kdAccount_gl", conn))
                    {
                        sda.Fill(dt);
                    }
                    conn.Close();
                    conn.Dispose();
                }
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Asks AcctMgr for its account list as an ADODB Recordset and copies it into a DataTable;
        /// on any failure err is set and the (empty) table is still returned.
        /// </summary>
        private static DataTable GetAcctsDataTableForV2(out string err)
        {
            err = "";
            var dt = new DataTable();
            try
            {
                OleDbDataAdapter ada = new OleDbDataAdapter();
                dynamic ret;
                ADODB.Recordset rs = null;
                ret = ACCTMGR.GetAccountList();
                // Assigning the dynamic result to a Recordset is checked at run time, so a result
                // of another type throws here and is caught below; a null result skips the fill.
                rs = ret;
                if (rs != null)
                {
                    // This OleDbDataAdapter.Fill overload accepts an ADO Recordset object and
                    // copies its rows and columns into dt.
                    ada.Fill(dt, rs);
                }
            }
            catch (Exception ex)
            {
                err = "获取帐套失败:" + ex.Message;
            }
            return dt;
        }
        /// <summary>
        /// 解密连接字符串；
        /// </summary>
        /// <param name="encodeCnnStr"></param>
        /// <returns></returns>
        private static string DecodeCnnStr(string encodeCnnStr)
        {
            // Created on first call and reused by every later decode.
            if (m_InterOp == null)
            {
                Type kdsvrmgrType = Type.GetTypeFromProgID("KdSvrmgr.clsInterOP");
                m_InterOp = Activator.CreateInstance(kdsvrmgrType);
            }
            // The stored value is passed to the COM method GetABCString, and its result is taken
            // as the usable connection string.
            return m_InterOp.GetABCString(encodeCnnStr);
        }
        /// <summary>
        /// 初始化UE帐套数据表
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static DataTable InitiaUEAcctsTable(out string errMsg)
        {
            errMsg = "";
            DataTable dt = new DataTable();
            // The V3 path returns null when it fails, which is replaced by an empty table with the
            // reason left in errMsg; the V2 path gives an empty table itself.
            dt = GetAcctsDataTable(out errMsg) ?? new DataTable();
            // Rewrites FConnectString in place so every caller gets strings that SqlClient and
            // SqlConnectionStringBuilder accept; both reject a "Provider" keyword. Example:
            // "Provider=SQLOLEDB.1;Data Source=srv;..." becomes "Data Source=srv;...". The match
            // is exact and case-sensitive.
            foreach (DataRow row in dt.Rows)
            {
                // The version is cached after the first read, so all rows take the same branch.
                if (DBCommonHelper.IsNewV3UE)
                {
                    var s = DecodeCnnStr(row["FConnectString"] is DBNull ? "" : row["FConnectString"].ToString());
                    row["FConnectString"] = s.Replace("Provider=SQLOLEDB.1;", ""); 
                }
                else
                {
                    row["FConnectString"] = row["FConnectString"] is DBNull ? "" : (row["FConnectString"].ToString().Replace("Provider=SQLOLEDB.1;", ""));
                }
            }
            return dt;
        }
        /// <summary>
        /// 获取UE制定账套数据库的连接字符串
        /// </summary>
        /// <param name="acctDBName"></param>
        private static string GetUEBizAcctCnnStr(string acctDBName)
        {
            // A null or empty name returns "" without loading the account table.
            if (string.IsNullOrEmpty(acctDBName))
            {
                return "";
            }
            string cnnStr = "";
            string errMsg = "";
            DataTable dt = new DataTable();
            // Loads and decodes the full account table again on every call.
            dt = InitiaUEAcctsTable(out errMsg);
            foreach (DataRow row in dt.Rows)
            {
                // FDBName is matched ignoring case and the first match wins; with no match, or
                // when loading failed, the result is "".
                if (row["FDBName"].ToString().Equals(acctDBName, StringComparison.CurrentCultureIgnoreCase))
                {
                    cnnStr = row["FConnectString"] is DBNull ? "" : row["FConnectString"].ToString();
                    break;
                }
            }
            return cnnStr;
        }
        /// <summary>
        /// 获取UE帐套控制台数据库的连接字符串
        /// </summary>
        /// <param name="masterCnn"></param>
        private static string GetUEPublicConnectionStr(string masterCnn)
        {
            string cnnStr = "";
            // The master string is re-pointed at AcctCtlUE on the same server, e.g. "...Initial
            // Catalog=master..." becomes "...Initial Catalog=AcctCtlUE...". A null input gives "".
            if (masterCnn != null)
            {
                cnnStr = GetValidCnnStr(masterCnn, "AcctCtlUE");
            }
            return cnnStr;
        }
        /// <summary>
        /// 获取UE的master连接字符串，取的是第一个帐套的连接字符串；
        /// </summary>
        /// <param name="isExistAcctCtrlUE">链接字符串是否存在AcctCtlUE数据库　</param>
        /// <returns></returns>
        private static string GetUEMasterDBConnectionStr(out bool isExistAcctCtrlUE)
        {
            isExistAcctCtrlUE = false;
            string masterCnnStr = "";
            string errMsg = "";
            DataTable dt = new DataTable();
            dt = InitiaUEAcctsTable(out errMsg);
            if (dt != null && dt.Rows.Count > 0)
            { 
                // Tries each account's server in turn, pointed at master, and stops at the first
                // one whose sysdatabases lists AcctCtlUE. If none does, the last row's master
                // string is returned with the flag false; with no rows the result is "".
                foreach (DataRow row in dt.Rows)
                {
                    masterCnnStr = row["FConnectString"] is DBNull ? "" : row["FConnectString"].ToString();
                    masterCnnStr = GetValidCnnStr(masterCnnStr, "master");
                    if (IsExistAcctCtlUE(masterCnnStr))
                    {
                        isExistAcctCtrlUE = true;
                        break;
                    }
                }
            }
            return masterCnnStr;
        }
        /// <summary>
        /// 根据产品类型获取对应产品的公共数据库字符串
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static string GetPublicDBCnnString(string productId)
        {
            // A null productId throws here. Each known ID maps to a fixed catalog on the local
            // server ".", followed by the instance suffix: suffix "\SQLEXPRESS" gives "Data
            // Source=.\SQLEXPRESS", and the default instance gives "Data Source=.".
            switch (productId.ToUpper())
            {
                case "S1S006S001":
                    return string.Format("Initial Catalog=AcctCtl;Data Source=.{0};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", SqlInstanceDAL.GetSQLDefultInstance());
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S001":
                case "S1S003S004":
                    return string.Format("Initial Catalog=AcctCommerce;Data Source=.{0};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", SqlInstanceDAL.GetSQLDefultInstance());
                case "S1S004S001":
                    return string.Format("Initial Catalog=AcctRetail;Data Source=.{0};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", SqlInstanceDAL.GetSQLDefultInstance());
                case "S1S011S001":
                    return GetUEPublicDBCnnString();
                case "S1S013S001":
                    return string.Format("Initial Catalog=AcctOEM;Data Source=.{0};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", SqlInstanceDAL.GetSQLDefultInstance());
                default:
                    break;
            }

            // Unknown IDs get AcctCtl on "." with no instance suffix appended.
            return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
        }
        /// <summary>
        /// 根据产品类型获取对应产品的业务数据库字符串
        /// </summary>
        /// <param name="bizDBName">业务数据库名称</param>
        /// <param name="productId">产品类型</param>
        /// <returns></returns>
        public static string GetBizDBCnnString(string bizDBName, string productId)
        {
            // Known non-UE IDs and unknown IDs build the same string from bizDBName; only the UE
            // ID looks up the stored string by database name.
            switch (productId.ToUpper())
            {
                case "S1S006S001":
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S001":
                case "S1S003S004":
                case "S1S004S001":
                case "S1S013S001":
                    return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", bizDBName, SqlInstanceDAL.GetSQLDefultInstance());
                case "S1S011S001":
                    return GetUEBizAcctCnnStr(bizDBName);
                default:
                    break;
            }

            return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;"
                        + "Persist Security Info=False;", bizDBName, SqlInstanceDAL.GetSQLDefultInstance());
        }
        /// <summary>
        /// 获取账套列表信息
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static List<AcctItemEntity> GetAcctInforList(string productId, out string errMsg)
        {
            errMsg = "";
            List<AcctItemEntity> acctItemList = new List<AcctItemEntity>();
            DataTable dt = new DataTable();
            AcctItemEntity item = new AcctItemEntity();
            // An unrecognised ID returns an empty list with errMsg left "".
            switch (productId.ToUpper())
            {
                case "S1S006S001":
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S001":
                case "S1S003S004":
                case "S1S004S001":
                case "S1S013S001":
                    {
                        // If the query fails this gets an empty table, with the reason in errMsg.
                        dt = GetOtherAcctList(productId, out errMsg) ?? new DataTable();
                        foreach (DataRow row in dt.Rows)
                        {
                            item = InitiaOtherAccountItem(productId, row);
                            acctItemList.Add(item);
                        }
                    }
                    break;
                case "S1S011S001":
                    {
                        // UE rows keep their stored, provider-stripped connection string, whereas
                        // the branch above rebuilds each string from FDBName.
                        dt = InitiaUEAcctsTable(out errMsg);
                        foreach (DataRow row in dt.Rows)
                        {
                            item = InitiaUEAccountItem(row);
                            acctItemList.Add(item);
                        }
                    }
                    break;
                default:
                    return acctItemList;
            }
            return acctItemList;
        }
        /// <summary>
        /// 是否存在AcctCtlUE数据库
        /// </summary>
        /// <param name="sqlCnnStr"></param>
        /// <returns></returns>
        private static bool IsExistAcctCtlUE(string sqlCnnStr)
        {
            // Any failure, such as an unreachable server or a malformed string, counts as the
            // database being absent.
            try
            {
                Kingdee.DRAVEZA.MobWeb.Utility.SQLDBHelper dbHelper = new SQLDBHelper(sqlCnnStr);
                string queryStr = "select 1 from master..sysdatabases where name='AcctCtlUE'";
                DataTable dt = dbHelper.QueryToDataTable(queryStr);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Keeps server and credentials but replaces the catalog. The builder rewrites keywords in
        /// its own canonical form, e.g. "server=srv;database=x;Integrated Security=True" with
        /// "master" becomes "Data Source=srv;Initial Catalog=master;Integrated Security=True".
        /// </summary>
        private static string GetValidCnnStr(string sqlCnnStr, string dbName)
        {
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(sqlCnnStr);
            sqlBuilder.InitialCatalog = dbName;
            return sqlBuilder.ToString();
        }
        /// <summary>
        /// 格式化账号信息
        /// </summary>
        /// <param name="productId">产品ID</param>
        /// <param name="rowItem">账号信息行</param>
        /// <returns></returns>
        private static AcctItemEntity InitiaOtherAccountItem(string productId, DataRow rowItem)
        {
            AcctItemEntity acctItem = new AcctItemEntity();
            // Null columns default to "0" for ID and database type and to "" for the rest; the
            // system user and password are always left blank.
            acctItem.AcctID = rowItem["FAcctID"] is DBNull ? "0" : rowItem["FAcctID"].ToString();
            acctItem.AcctName = rowItem["FAcctName"] is DBNull ? "" : rowItem["FAcctName"].ToString();
            acctItem.AcctDBName = rowItem["FDBName"] is DBNull ? "" : rowItem["FDBName"].ToString();
            acctItem.AcctDBType = rowItem["FDBType"] is DBNull ? "0" : rowItem["FDBType"].ToString();
            acctItem.AcctNumber = rowItem["FAcctNumber"] is DBNull ? "" : rowItem["FAcctNumber"].ToString();
            acctItem.AcctSysPwd = "";
            acctItem.AcctSysUser = "";
            acctItem.AcctServer = rowItem["FServer"] is DBNull ? "" : rowItem["FServer"].ToString();
            // The connection string is rebuilt from the database name; the FConnectString column
            // is not used here.
            acctItem.AcctConnectString = GetBizDBCnnString(acctItem.AcctDBName, productId);
            return acctItem;
        }
        /// <summary>
        /// 格式化账号信息
        /// </summary>
        /// <param name="rowItem"></param>
        /// <returns></returns>
        private static AcctItemEntity InitiaUEAccountItem(DataRow rowItem)
        {
            AcctItemEntity acctItem = new AcctItemEntity();
            acctItem.AcctID = rowItem["FAcctID"] is DBNull ? "0" : rowItem["FAcctID"].ToString();
            acctItem.AcctName = rowItem["FAcctName"] is DBNull ? "" : rowItem["FAcctName"].ToString();
            acctItem.AcctDBName = rowItem["FDBName"] is DBNull ? "" : rowItem["FDBName"].ToString();
            acctItem.AcctDBType = rowItem["FDBType"] is DBNull ? "0" : rowItem["FDBType"].ToString();
            acctItem.AcctNumber = rowItem["FAcctNumber"] is DBNull ? "" : rowItem["FAcctNumber"].ToString();
            acctItem.AcctSysPwd = "";
            acctItem.AcctSysUser = "";
            acctItem.AcctServer = rowItem["FServer"] is DBNull ? "" : rowItem["FServer"].ToString();
            // This column was already provider-stripped, and decoded on V3, by InitiaUEAcctsTable.
            acctItem.AcctConnectString = rowItem["FConnectString"] is DBNull ? "" : rowItem["FConnectString"].ToString();
            return acctItem;
        }
        /// <summary>
        /// 获取其他产品下帐套列表
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static DataTable GetOtherAcctList(string productId, out string errMsg)
        {
            errMsg = "";
            DataTable dt = null;
            // Points at the product's public database; for the UE ID this goes through the full UE
            // lookup.
            SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString(productId));
            try
            {
                // These named columns are the ones InitiaOtherAccountItem reads; dropping one
                // makes that method throw.
                string queryStr = " select FAcctID,FAcctName,FDBName,FDBType,FAcctNumber,FServer,FConnectString from t_ad_kdAccount_gl ";
                dt = sqlDBHelper.QueryToDataTable(queryStr);
            }
            catch (Exception ex)
            {
                errMsg = "应用服务列表获取失败：" + ex.Message;
                return null;
            }
            return dt;
        }


        /// <summary>
        /// Resolution order: the in-memory value, then the AcctCtl_KEE constant for V3, then the
        /// cache file, then probing account servers for AcctCtlUE.
        /// </summary>
        private static string GetUEPublicDBCnnString()
        {
            if (!string.IsNullOrEmpty(UEPublicCnnStr))
            {
                return UEPublicCnnStr;
            }
            if (DBCommonHelper.IsNewV3UE)
            {
                UEPublicCnnStr = DBCommonHelper.C_ACCTCTRLDB;
                return UEPublicCnnStr;
            }
            if (WebAPICommon.IsFileExist(WebAPICommon.SYS_PATH + "\\" + UE_PUBLIC_DBCNNSTRING))
            {
                // The file's contents are used as they are; if they are empty, the next call
                // repeats the lookup.
                UEPublicCnnStr = FileOperatorDAL.ReadTxtFile(WebAPICommon.SYS_PATH + "\\" + UE_PUBLIC_DBCNNSTRING);
            }
            else
            {
                bool isExistAcctCtrlUE = false;
                // Probing loads the whole account table and queries each server until one holds
                // AcctCtlUE.
                string mastCnn=GetUEMasterDBConnectionStr(out isExistAcctCtrlUE);
                UEPublicCnnStr = GetUEPublicConnectionStr(mastCnn);
                // The file is written only when a server holding AcctCtlUE was found.
                if (isExistAcctCtrlUE && !string.IsNullOrEmpty(UEPublicCnnStr))
                {
                    FileOperatorDAL.WriteFile(WebAPICommon.SYS_PATH + "\\" + UE_PUBLIC_DBCNNSTRING, UEPublicCnnStr);
                }
            }
            return UEPublicCnnStr;
        }
    }
}
