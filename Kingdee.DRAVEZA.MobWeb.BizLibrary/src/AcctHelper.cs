/*
 * Reads the account list either from a local control SQL database or from a COM account manager,
 * choosing by a version string cached from the registry. It then turns each row into a usable
 * connection string: decoded through a second COM object on the newer path, with the OLE DB
 * provider prefix stripped on both. Callers look up one account's connection string, derive master
 * or public database strings from it, or map rows into AcctItemEntity lists. A separate path
 * builds entities for other accounts from KISManagerBizDBDAL data, with connection strings fixed
 * by product ID. The version string and both COM objects are held in static fields and created on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ADODB;
using System.Data.OleDb;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    public class AcctHelper
    {
        /// <summary>
        /// Registry key under HKLM whose "Version" value GetUEVer reads.
        /// </summary>
        private const string C_UEVERKEY = @"SOFTWARE\Kingdee\KDPRODUCT\KEE";

        /// <summary>
        /// Points at the default local SQL Server instance with Windows authentication; GetLstForV3
        /// reads the account table from here.
        /// </summary>
        public const string C_ACCTCTRLDB = @"Data Source=.;Initial Catalog=AcctCtl_KEE;Integrated Security=True";

        /// <summary>
        /// Cached version string; stays empty while the registry value is missing, so each call
        /// reads the registry again until it is found.
        /// </summary>
        private static string m_UEVer = "";

        /// <summary>
        /// COM account manager, created lazily by the ACCTMGR property and reused afterwards.
        /// </summary>
        private static dynamic m_ACCTMGR;

        /// <summary>
        /// COM object used by DecodeCnnStr, created on its first call and reused afterwards.
        /// </summary>
        private static dynamic m_InterOp;

        /// <summary>
        /// 是否V3新版的UE
        /// </summary>
        public static bool IsNewV3UE
        {
            get
            {
                // Plain string comparison, so "3.1.2" counts as new and a missing version ("")
                // sorts before "3.0.0" and selects the V2 path.
                return string.Compare(AcctHelper.GetUEVer(), "3.0.0") >= 0;
            }
        }

        public static dynamic ACCTMGR
        {
            get
            {
                if (m_ACCTMGR == null)
                {
                    // Resolves the COM class from its ProgID; the instance is made once and every
                    // later access returns the same object.
                    Type acctMgrType = Type.GetTypeFromProgID("KdSvrmgr.AcctMgr");
                    m_ACCTMGR = Activator.CreateInstance(acctMgrType);
                }
                return m_ACCTMGR;
            }
        }

        /// <summary>
        /// 获取UE的版本号
        /// </summary>
        /// <returns></returns>
        public static string GetUEVer()
        {
            if (string.IsNullOrEmpty(m_UEVer))
            {
                var resKey = Registry.LocalMachine.OpenSubKey(AcctHelper.C_UEVERKEY);
                // A missing key or a missing value both leave oVer null, so nothing is cached.
                var oVer = resKey == null ? null : resKey.GetValue("Version");

                if (oVer != null)
                {
                    m_UEVer = oVer.ToString();
                }
            }

            return m_UEVer;
        }

        /// <summary>
        /// 从Ue控制台获取帐套列表数据
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static DataTable GetAcctsDataTable(out string err)
        {
            err = "";

            // Selects the source of the list: the control SQL table for version 3.0.0 and above,
            // the COM account manager otherwise.
            if (IsNewV3UE)
            {
                return GetAcctsDataTableForV3(out err);
            }
            else
            {
                return GetAcctsDataTableForV2(out err);
            }
        }

        /// <summary>
        /// 获取3.0版本的帐套列表
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static DataTable GetAcctsDataTableForV3(out string err)
        {
            err = "";

            // Turns any failure into a null result plus a message in err, so callers must handle
            // null.
            try
            {
                DataTable acctTable = GetAcctLstForV3();
                return acctTable;
            }
            catch (Exception ex)
            {
                err = "获取帐套失败:" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取V3版本的K/3帐套列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAcctLstForV3()
        {
            DataTable acctTable = new DataTable();

            try
            {
                using (SqlConnection acctCtlCnn = new SqlConnection(C_ACCTCTRLDB))
                {
                    acctCtlCnn.Open();

                    // Takes every column of the account table; later code relies on FDBName,
                    // FConnectString, FAcctID, FAcctName, FDBType, FAcctNumber and FServer.
                    string sql = "Select * From t_ad_kdAccount_gl";

                    using (SqlDataAdapter acctCtlAdpt = new SqlDataAdapter(sql, acctCtlCnn))
                    {
                        acctCtlAdpt.Fill(acctTable);
                    }

                    acctCtlCnn.Close();
                    acctCtlCnn.Dispose();
                }

                return acctTable;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// v2的专用
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static DataTable GetAcctsDataTableForV2(out string err)
        {
            err = "";

            DataTable dt = new DataTable();

            try
            {
                OleDbDataAdapter dataAdpt = new OleDbDataAdapter();
                Recordset rs = null;
                // The COM call returns an ADODB Recordset; a null result leaves the table empty
                // without an error.
                rs = ACCTMGR.GetAccountList();

                if (rs != null)
                {
                    // OleDbDataAdapter.Fill accepts an ADO Recordset object and copies its rows
                    // and columns into the DataTable.
                    dataAdpt.Fill(dt, rs);
                }
            }
            catch (Exception ex)
            {
                // On failure the empty table is still returned, unlike the V3 path, which returns
                // null.
                err = "获取帐套失败:" + ex.Message;
            }

            return dt;
        }

        /// <summary>
        /// 解密帐套连接串
        /// </summary>
        /// <param name="encodeCnnStr">加密的连接串</param>
        /// <returns></returns>
        public static string DecodeCnnStr(string encodeCnnStr)
        {
            if (m_InterOp == null)
            {
                m_InterOp = Activator.CreateInstance(Type.GetTypeFromProgID("KdSvrmgr.clsInterOP"));
            }

            // Passes the encoded string to the COM object and returns its decoded form unchanged.
            return m_InterOp.GetABCString(encodeCnnStr);
        }

        /// <summary>
        /// 获取所有帐套
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static DataTable InitiaUEAcctsTable(out string errMsg)
        {
            errMsg = "";

            //帐套数据
            DataTable dt = new DataTable();
            // Falls back to the empty table when the V3 path returns null, so the loop and every
            // caller always get a non-null table; errMsg still carries the failure text.
            dt = AcctHelper.GetAcctsDataTable(out errMsg) ?? dt;

            foreach (DataRow item in dt.Rows)
            {
                // Encoded connection strings are decoded first on the V3 path only; both branches
                // then remove the provider prefix so the result can be used with
                // SqlConnection-based code.
                if (IsNewV3UE)
                {
                    // A DBNull value is passed as "" before decoding; the Replace only removes the
                    // exact, case-sensitive "Provider=SQLOLEDB.1;" text.
                    item["FConnectString"] = AcctHelper.DecodeCnnStr(item["FConnectString"] is DBNull ? "" : item["FConnectString"].ToString()).Replace("Provider=SQLOLEDB.1;", "");
                }
                else
                {
                    item["FConnectString"] = (item["FConnectString"] is DBNull ? "" : item["FConnectString"].ToString()).Replace("Provider=SQLOLEDB.1;", "");
                }
            }

            return dt;
        }

        /// <summary>
        /// 获取指定帐套数据库名称获取账套连接串
        /// </summary>
        /// <param name="acctDBName">账套数据库名称</param>
        /// <returns></returns>
        public static string GetUEBizAcctCnnStr(string acctDBName)
        {
            // Returns "" for null or empty names without building the account table.
            if (string.IsNullOrEmpty(acctDBName))
            {
                return "";
            }

            string acctCnn = "";
            string errMsg = "";

            //帐套数据
            DataTable acctDataSource = new DataTable();
            // Any error while listing accounts is swallowed here; an unmatched or failed lookup
            // both return "".
            acctDataSource = AcctHelper.InitiaUEAcctsTable(out errMsg);

            foreach (DataRow acctRow in acctDataSource.Rows)
            {
                string acctName = acctRow["FDBName"].ToString();

                // Match ignores case under the current culture, and the first matching row wins,
                // so for "AIS2020" a row named "ais2020" is returned.
                if (acctName.Equals(acctDBName, StringComparison.CurrentCultureIgnoreCase))
                {
                    acctCnn = acctRow["FConnectString"] is DBNull ? "" : acctRow["FConnectString"].ToString();
                    break;
                }
            }

            return acctCnn;
        }

        /// <summary>
        /// 从UE中获取base库(公共库)的连接串
        /// </summary>
        /// <param name="masterCnn">master库的数据库连接串</param>
        /// <returns></returns>
        public static string GetUEPublicConnectionStr(string masterCnn)
        {
            string uePublicCnn = "";
            if (masterCnn != null)
            {
                // Keeps server and credentials from masterCnn and switches only the catalog, e.g.
                // "Data Source=srv;Initial Catalog=master" becomes "...Initial Catalog=AcctCtlUE".
                uePublicCnn = GetValidCnnStr(masterCnn, "AcctCtlUE");
            }
            return uePublicCnn;
        }

        /// <summary>
        /// UE控制台是否存在master库的连接串
        /// </summary>
        /// <returns>连接串</returns>
        public static string GetUEMasterDBConnectionStr(out bool isExistAcctCtrlUE)
        {
            isExistAcctCtrlUE = false;

            string masterCnn = "";
            string errMsg = "";

            //帐套数据
            DataTable dt = new DataTable();
            dt = AcctHelper.InitiaUEAcctsTable(out errMsg);

            // Tries each account's server in row order until one has an AcctCtlUE database.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows)
                {
                    masterCnn = item["FConnectString"] is DBNull ? "" : item["FConnectString"].ToString();
                    // Each row's connection string is redirected to master so the sysdatabases
                    // query can run there.
                    masterCnn = GetValidCnnStr(masterCnn, "master");
                    if (IsExistAcctCtlUE(masterCnn))
                    {
                        isExistAcctCtrlUE = true;
                        break;
                    }
                }
            }

            // With no match this returns the last row's master string with the flag false, and ""
            // only when the table has no rows.
            return masterCnn;
        }

        /// <summary>
        /// Treats any connection or query failure as "not present" rather than propagating it.
        /// </summary>
        private static bool IsExistAcctCtlUE(string sqlCnnStr)
        {
            try
            {
                SQLDBHelper helper = new SQLDBHelper(sqlCnnStr);
                string sql = "select 1 from master..sysdatabases where name='AcctCtlUE'";
                DataTable dt = helper.QueryToDataTable(sql);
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
        /// 指定数据库的连接串
        /// </summary>        
        /// <returns>连接串</returns>
        private static string GetValidCnnStr(string sqlCnnStr, string dbName)
        {
            // The builder throws on a malformed connection string; callers here do not catch it.
            var cnnBuilder = new SqlConnectionStringBuilder(sqlCnnStr);
            cnnBuilder.InitialCatalog = dbName;

            return cnnBuilder.ToString();
        }

        /// <summary>
        /// 获取除UE帐套之前的所有帐套列表
        /// </summary>
        /// <param name="productId">正式注册的ProductID</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public static List<AcctItemEntity> GetOtherAcctInforList(string productId, out string errMsg)
        {
            errMsg = "";
            List<AcctItemEntity> acctList = new List<AcctItemEntity>();
            DataTable acctTable = new DataTable();

            //获取所有帐套
            acctTable = KISManagerBizDBDAL.GetOtherAcctList(out errMsg);
            AcctItemEntity acctItem = null;
            foreach (DataRow row in acctTable.Rows)
            {
                //其它非UE帐套不用管帐套调度
                acctItem = AcctHelper.InitiaOtherAccountItem(productId, row);
                acctList.Add(acctItem);
            }
            return acctList;
        }

        /// <summary>
        /// 实例化其他帐套项
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="rowItem"></param>
        /// <returns></returns>
        private static AcctItemEntity InitiaOtherAccountItem(string productId, DataRow rowItem)
        {
            AcctItemEntity acctItem = new AcctItemEntity();

            // DBNull defaults to "0" for the ID and database type and to "" for text fields; user
            // and password are always left blank.
            acctItem.AcctID = rowItem["FAcctID"] is DBNull ? "0" : rowItem["FAcctID"].ToString();
            acctItem.AcctName = rowItem["FAcctName"] is DBNull ? "" : rowItem["FAcctName"].ToString();
            acctItem.AcctDBName = rowItem["FDBName"] is DBNull ? "" : rowItem["FDBName"].ToString();
            acctItem.AcctDBType = rowItem["FDBType"] is DBNull ? "0" : rowItem["FDBType"].ToString();
            acctItem.AcctNumber = rowItem["FAcctNumber"] is DBNull ? "" : rowItem["FAcctNumber"].ToString();
            acctItem.AcctSysPwd = "";
            acctItem.AcctSysUser = "";
            acctItem.AcctServer = rowItem["FServer"] is DBNull ? "" : rowItem["FServer"].ToString();
            // The connection string is built from the product ID, not read from the row.
            acctItem.AcctConnectString = AcctHelper.GetOtherBizDBCnnString(acctItem.AcctDBName, productId);

            return acctItem;
        }

        /// <summary>
        /// 获取其他企业版业务数据库的连接串
        /// </summary>
        /// <param name="bizDBName">业务库名称，兼容UE库名的新数据库名</param>
        /// <param name="productId"></param>
        /// <returns></returns>
        private static string GetOtherBizDBCnnString(string bizDBName, string productId)
        {
            // Upper-casing makes the match case-insensitive, e.g. "s1s004s001" selects the
            // per-database string; a null productId throws here.
            switch (productId.ToUpper())
            {
                case "S1S006S001": //行业-医药
                case "S1S003S002": //行业-商业智能处理版
                case "S1S003S003": //行业-商业智能旗舰版
                case "S1S003S001": //行业-商业智能进销存版
                case "S1S003S004": //行业-商业版8P
                case "S1S004S001": //行业-制造版
                case "S1S013S001": //行业-零售版
                    // These products connect to their own business database on the local server
                    // with Windows authentication.
                    return string.Format("Initial Catalog={0};Data Source=.;Integrated Security=SSPI;" +
                                          "Persist Security Info=False;", bizDBName);
                default:
                    // Every other product ID gets the same fixed control-database string
                    // regardless of bizDBName.
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
            }
        }

        /// <summary>
        /// 获取UE帐套调度的帐套列表
        /// </summary>
        /// <returns></returns>
        public static List<AcctItemEntity> GetUEAcctInforList(out string errMsg)
        {
            errMsg = "";
            List<AcctItemEntity> acctList = new List<AcctItemEntity>();
            DataTable acctTable = new DataTable();
            // Rows arrive with FConnectString already decoded and stripped by InitiaUEAcctsTable,
            // so the entities carry usable strings.
            acctTable = AcctHelper.InitiaUEAcctsTable(out errMsg);

            AcctItemEntity acctItem = null;
            foreach (DataRow row in acctTable.Rows)
            {
                acctItem = AcctHelper.InitiaUEAccountItem(row);
                acctList.Add(acctItem);
            }
            return acctList;
        }

        /// <summary>
        /// 初始化UE帐套项数据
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
            // Unlike InitiaOtherAccountItem, the connection string comes from the row itself.
            acctItem.AcctConnectString = rowItem["FConnectString"] is DBNull ? "" : rowItem["FConnectString"].ToString();

            return acctItem;
        }
    }
}
