/*
 * Resolves SQL Server connection strings and account-set lists for several product codes, keyed by
 * a product ID string. GetPublicDBCnnString picks the public database for a product, and account
 * rows are read from its t_ad_kdAccount_gl table. For the UE product code, each stored
 * FConnectString is decoded through a late-bound COM object before use, and business-database
 * strings come from the decoded row whose FDBName matches. For the other codes, business-database
 * strings are built from fixed templates on the local server. COM objects and the registry version
 * are created on first use and cached in static fields. AcctItemEntity carries one account row to
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.DBCommon
{
    /// <summary>
    /// 数据库帮助类型
    /// </summary>
    public class DBCommonHelper
    {
        #region 配置参数
        public static string UEPublicCnnStr = "";

        /// <summary>
        /// Cache for the registry version. An empty value means it has not been read yet, so
        /// GetUEVer repeats the lookup on every call while the value stays empty.
        /// </summary>
        private static string m_UEVer = "";

        /// <summary>
        /// COM instance created on first use and then reused for the life of the process; null
        /// means not created yet.
        /// </summary>
        private static dynamic m_ACCTMGR = null;
        private static dynamic m_InterOp = null;

        /// <summary>
        /// Seconds. Only the three-argument GetBizDBCnnString overload appends this as Connect
        /// Timeout.
        /// </summary>
        private const string SQLCONNECT_TIMEOUT = "12";
        #endregion

        #region UE相关常量
        /// <summary>
        /// UE数据库连接字符串保存文件名
        /// </summary>
        private const string UE_PUBLIC_DBCNNSTRING = "UE_puldbcnnstring.txt";
        /// <summary>
        /// UE产品注册表路径
        /// </summary>
        private const string C_UEVERKEY = @"SOFTWARE\Kingdee\KDPRODUCT\KEE";
        #endregion

        /// <summary>
        /// AcctMgr
        /// </summary>
        public static dynamic ACCTMGR
        {
            // Creates the object from its ProgID on first access. GetTypeFromProgID returns null
            // for an unregistered ProgID, and CreateInstance then throws, so nothing is cached and
            // the next access tries again.
            get
            {
                if (m_ACCTMGR == null)
                {
                    Type sum;
                    sum = Type.GetTypeFromProgID("KdSvrmgr.AcctMgr");
                    m_ACCTMGR = Activator.CreateInstance(sum);
                }
                return m_ACCTMGR;
            }
        }
        /// <summary>
        /// 从注册表中获取UE的版本号信息
        /// </summary>
        /// <returns></returns>
        private static string GetUEVer()
        {
            // The registry is read only while the cache is empty, so a missing Version value leads
            // to a fresh lookup each time.
            if (string.IsNullOrEmpty(m_UEVer))
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(C_UEVERKEY, true);
                object obj = key.GetValue("Version");
                if (null != obj)
                {
                    m_UEVer = obj.ToString();
                }
            }
            return m_UEVer;
        }
        #region 账套
        /// <summary>
        /// 获取账套列表
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        private static DataTable GetAcctsDataTable(out string err, string productId, string dbName, string acctID)
        {
            // err starts empty, so callers can test it for success.
            err = string.Empty;

            try
            {
                
                // Any exception from the query becomes a null return with err set, so callers must
                // check for null rather than catch.
                return (GetAcctLstForV3(productId, dbName, acctID));
            }
            catch (Exception ex)
            {
                err = "获取帐套失败:" + ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 原V9.0/v10.0(空账套入口帐套列表) 或v3.0升级版V10.0（v3.0模式）帐套列表
        /// </summary>
        /// <returns></returns>
        private static DataTable GetAcctLstForV3(string  productId, string dbName, string acctID)
        {
            DataTable dataTable = new DataTable();
            try
            {
                // Reads from the product's public database. For the UE code that is AcctCtl_KEE on
                // the instance returned by WebAPICommon.
                using (SqlConnection connection = new SqlConnection(GetPublicDBCnnString(productId)))
                {
                    connection.Open();
                    // Filters are appended only for non-empty arguments. With dbName "X" and
                    // acctID "", the text becomes "where 1=1 and a.FDBName = @dbName". The "1=1"
                    // lets every filter start with "and".
                    string str=string.Empty ;
                    if (!string.IsNullOrEmpty(dbName))
                    {
                        str = str + " and a.FDBName = @dbName";
                    }
                    if (!string.IsNullOrEmpty(acctID))
                    {
                        str = str + " and a.FAcctID = @acctID";
                    }
                    // The left join keeps account rows whose database does not exist on the
                    // server, and only columns of a are returned. Sysdatabases names are unique,
                    // so rows are not duplicated.
                    string selectCommandText = " select a.* from t_ad_kdAccount_gl a left join master.dbo.Sysdatabases b on a.FDBName=b.name where 1=1 " + str;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(selectCommandText, connection))
                    {
                        // Parameters are added under the same conditions as the filter text, so
                        // each placeholder in the command gets exactly one value.
                        if (!string.IsNullOrEmpty(dbName))
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@dbName", dbName);
                        }
                        if (!string.IsNullOrEmpty(acctID))
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@acctID", acctID);
                        }
                        adapter.Fill(dataTable);
                    }
                    connection.Close();
                    connection.Dispose();
                }
                return dataTable;
            }
            catch (Exception error)
            {
                // Only the message survives the rethrow. GetAcctsDataTable catches it and turns it
                // into err.
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// 解密连接串
        /// </summary>
        /// <param name="encodeCnnStr"></param>
        /// <returns></returns>
        private static string DecodeCnnStr(string encodeCnnStr)
        {
            dynamic wum;
            Type sum;
            // The interop object is created once and shared by every later decode.
            if (m_InterOp == null)
            {
                try
                {
                    sum = Type.GetTypeFromProgID("KdSvrmgr.clsInterOP");
                    m_InterOp = Activator.CreateInstance(sum);
                }
                catch
                {
                    // When creation fails, this message text is returned in place of a connection
                    // string and InitiaUEAcctsTable stores it in FConnectString. m_InterOp stays
                    // null, so creation is tried again on the next call.
                    return "账套数据库连接组件创建失败" + "KdSvrmgr.clsInterOP";
                }
            }
            // Covers the case where CreateInstance returned null without throwing.
            if (m_InterOp == null)
            {
                return "";
            }
            // Late-bound call through dynamic. A non-string result makes the cast throw
            // InvalidCastException.
            wum = m_InterOp.GetABCString(encodeCnnStr);
            return (string)wum;
        }

        /// <summary>
        /// 获取账套记录集
        /// </summary>
        /// <returns></returns>
        private static DataTable InitiaUEAcctsTable(string productId, string dbName, string acctID, out string errMsg)
        {
            errMsg = "";

            DataTable acctTable = GetAcctsDataTable(out errMsg, productId, dbName, acctID);

            if (acctTable != null)
            {
                // Overwrites each row's FConnectString in place, treating DBNull as empty. It then
                // removes the exact, case-sensitive OLE DB provider prefix so SqlConnection
                // accepts the string. Example: "Provider=SQLOLEDB.1;Data Source=s;..." becomes
                // "Data Source=s;...".
                foreach (DataRow acctRow in acctTable.Rows)
                {
                    acctRow["FConnectString"] = DecodeCnnStr(acctRow["FConnectString"] is DBNull ? "" : acctRow["FConnectString"].ToString()).Replace("Provider=SQLOLEDB.1;", "");
                }
            }

            return acctTable;
        }

        /// <summary>
        /// 返回UE账套数据库连接字符串
        /// </summary>
        private static string GetUEBizAcctCnnStr(string acctDBName, string productId, string acctId = "")
        {
            // An empty database name returns "" without querying. A null name throws on Equals.
            if (acctDBName.Equals(string.Empty) || acctDBName.Equals(string.Empty))
                return "";


            string cnnStr = "";
            string errMsg = "";

            DataTable acctTable = new DataTable();
            // The rows are already filtered by the server on FDBName, and on FAcctID when acctId
            // is given. errMsg from this call is discarded, so a failed query also yields "".
            acctTable = InitiaUEAcctsTable(productId, acctDBName, acctId, out errMsg);
            if (acctTable == null)
                return cnnStr;
            foreach (DataRow acctRow in acctTable.Rows)
            {
                // Checks the name again using current-culture, case-insensitive comparison and
                // keeps the decoded string of the first match.
                if (acctRow["FDBName"].ToString().Equals(acctDBName, StringComparison.CurrentCultureIgnoreCase))
                {
                    cnnStr = acctRow["FConnectString"] is DBNull ? "" : acctRow["FConnectString"].ToString();
                    break;
                }
            }
            return cnnStr;
        }

        /// <summary>
        /// 返回UE公共数据库连接字符串
        /// </summary>
        /// <returns></returns>
        private static string GetUEPublicConnectionStr(string masterCnn)
        {
            string cnnStr = "";

            // A null input yields "". Otherwise the same server and credentials are pointed at the
            // AcctCtlUE database.
            if (masterCnn != null)
            {
                cnnStr = GetValidCnnStr(masterCnn, "AcctCtlUE");
            }

            return cnnStr;
        }

        /// <summary>
        /// 返回UE公共数据库连接字符串
        /// </summary>
        /// <returns></returns>
        private static string GetUEMasterDBConnectionStr(string productId, out bool isExistAcctCtrlUE)
        {
            isExistAcctCtrlUE = false;
            string cnnStr = "";
            string errMsg = "";

            
            DataTable acctTable = new DataTable();
            
            acctTable = InitiaUEAcctsTable(productId, "", "", out errMsg);
            // Walks every UE account row, points its decoded string at master and probes that
            // server for AcctCtlUE, stopping at the first hit. If no server has it, the master
            // string of the last row is returned with the flag false. With no rows, "" is
            // returned.
            if (acctTable != null && acctTable.Rows.Count > 0)
            {
                foreach (DataRow acctRow in acctTable.Rows)
                {
                    cnnStr = acctRow["FConnectString"] is DBNull ? "" : acctRow["FConnectString"].ToString();
                    cnnStr = GetValidCnnStr(cnnStr, "master");

                    if (IsExistAcctCtlUE(cnnStr))
                    {
                        isExistAcctCtrlUE = true;
                        break;
                    }


                }
            }
            return cnnStr;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 获取V11.0版公共库连接串
        /// </summary>
        /// <returns></returns>
        public static string GetPublicDBCnnString(string productId)
        {
            // A null productId throws here. The comparison is case-insensitive because of ToUpper.
            // Codes not listed fall to AcctCtl on the default local instance.
            switch (productId.ToUpper())
            {
                case "S1S006S001"://行政事业
                    // Whatever GetSQLDefultInstance returns is placed directly after the dot, so
                    // any separator must come from that helper.
                    return string.Format("Initial Catalog=AcctCtl;Data Source=.{0};Integrated Security=SSPI;Persist Security Info=False;", WebAPICommon.GetSQLDefultInstance());
                case "S1S003S002"://迷你商业
                case "S1S003S003"://标准商业
                case "S1S003S001"://特别标准商业
                case "S1S003S004"://特别标准商业
                    return "Initial Catalog=AcctCommerce;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                case "S1S004S001"://卖场商业
                    return "Initial Catalog=AcctRetail;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                case "S1S052S003"://专业版UE
                    return string.Format("Initial Catalog=AcctCtl_KEE;Data Source=.{0};Integrated Security=SSPI;Persist Security Info=False;",WebAPICommon.GetUESQLInstanceAndPort());
                case "S1S013S001"://行政事业OEM
                    return string.Format("Initial Catalog=AcctOEM;Data Source=.{0};Integrated Security=SSPI;Persist Security Info=False;",WebAPICommon.GetSQLDefultInstance());
                default:
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
            }
        }

        /// <summary>
        /// 获取账套对应的业务数据库名称
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="acctID"></param>
        /// <returns></returns>
        public static string GetDBName(string productId,string acctID, out string errMsg)
        {
            errMsg = "";
            
            // An empty acctID returns "" while errMsg also stays empty, so "" alone does not
            // signal an error.
            if (string.IsNullOrEmpty(acctID)) return "";
            SQLDBHelper sqlHelper = new SQLDBHelper(GetPublicDBCnnString(productId));

            try
            {
                // acctID is embedded in the SQL text with single quotes doubled, so it stays
                // inside the literal. Example: O'B becomes 'O''B'.
                string sql =string.Format(" select FDBName from t_ad_kdAccount_gl where FAcctID='{0}'",acctID.Replace("'", "''"));
                
                object acctID2 = sqlHelper.ExecuteScalar(sql);
                // A null scalar and a failed query both return "". Only errMsg tells them apart.
                if (acctID2 != null)
                {
                    return acctID2.ToString();
                }
                return "";
            }
            catch (Exception exception)
            {
                errMsg = "应用服务列表获取失败：" + exception.Message;
                return "";
            }
        }

        /// <summary>
        /// 获取V11.0版业务库的连接串
        /// </summary>
        /// <param name="bizDBName"></param>
        /// <returns></returns>
        public static string GetBizDBCnnString(string bizDBName, string productId)
        {
            // Calls with exactly two arguments bind to this overload, because C# prefers the
            // candidate that needs no default argument. That means no Connect Timeout here, and
            // the UE lookup has no FAcctID filter.
            switch (productId.ToUpper())
            {
                case "S1S006S001"://行政事业
                case "S1S003S002"://迷你商业
                case "S1S003S003"://标准商业
                case "S1S003S001"://特别标准商业
                case "S1S003S004"://特别标准商业
                case "S1S004S001"://卖场商业
                case "S1S013S001"://行政事业OEM
                    return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;Persist Security Info=False;", bizDBName, WebAPICommon.GetSQLDefultInstance());
                case "S1S052S003"://专业版UE
                    return (GetUEBizAcctCnnStr(bizDBName, productId));
                default:
                    return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;Persist Security Info=False;", bizDBName,WebAPICommon.GetSQLDefultInstance());

            }
        }

        /// <summary>
        /// 获取账套列表DBName、AcctNumber、DBServer
        /// </summary>
        /// <returns></returns>
        public static List<AcctItemEntity> GetAcctInforList(string productId, out string errMsg, string dbName="", string acctID="")
        {
            errMsg = "";

            List<AcctItemEntity> accts = new List<AcctItemEntity>();

            DataTable acctTable = new DataTable();
            AcctItemEntity acctItem = new AcctItemEntity();

            // Unlisted product codes match no case and return an empty list with errMsg still
            // empty.
            switch (productId.ToUpper())
            {
                case "S1S006S001"://行政事业
                case "S1S003S002"://迷你商业
                case "S1S003S003"://标准商业
                case "S1S003S001"://特别标准商业
                case "S1S003S004"://特别标准商业
                case "S1S004S001"://卖场商业
                case "S1S013S001"://行政事业OEM
                    // For these products the FConnectString column is ignored and each string is
                    // rebuilt from FDBName by InitiaOtherAccountItem.
                    acctTable = GetOtherAcctList(productId, out errMsg);
                    if (acctTable != null)
                    {
                        foreach (DataRow acctRow in acctTable.Rows)
                        {
                            acctItem = InitiaOtherAccountItem(productId, acctRow);
                            accts.Add(acctItem);
                        }
                    }

                    break;

                case "S1S052S003"://专业版UE
                    // For the UE code, rows come back with FConnectString already decoded, and
                    // those strings are used as they are.
                    acctTable = InitiaUEAcctsTable(productId, "", "", out errMsg);

                    if ((acctTable != null) && (acctTable.Rows.Count > 0))
                    {
                        // Logs only the first column of the first row.
                        FileOperatorDAL.WriteManageLog("获取到账套列表信息：" + acctTable.Rows[0][0].ToString());
                        foreach (DataRow acctRow in acctTable.Rows)
                        {
                            acctItem = InitiaUEAccountItem(acctRow);
                            accts.Add(acctItem);
                        }
                    }
                    else
                    {
                        // Reached both on a query failure and on zero rows. In the zero-row case
                        // errMsg is empty.
                        FileOperatorDAL.WriteManageLog("获取不到账套列表信息：" + errMsg);
                    }
                    break;
            }

            return accts;
        }

        /// <summary>
        /// 验证AcctCtlUE数据库是否存在
        /// </summary>
        /// <param name="sqlCnnStr"></param>
        /// <returns></returns>
        private static bool IsExistAcctCtlUE(string sqlCnnStr)
        {

            // Any failure, such as a malformed string or an unreachable server, reports false, the
            // same as a missing database.
            try
            {
                SQLDBHelper sqlHelper = new SQLDBHelper(sqlCnnStr);
                string sql = "select 1 from master..sysdatabases where name='AcctCtlUE'";
                DataTable dt = sqlHelper.QueryToDataTable(sql);
                if(dt!=null && dt.Rows.Count>0)
                    return true ;
                return false ;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 获取有效的连接串
        /// </summary>
        /// <param name="sqlCnnStr">连接串</param>
        /// <param name="dbName">指定接执行SQL语句时使用的数据库名</param>
        /// <returns></returns>
        private static string GetValidCnnStr(string sqlCnnStr, string dbName)
        {
            // Parses the string, replaces only Initial Catalog and re-serializes it, so key order
            // and spelling may change. Example: "Data Source=s;Initial Catalog=a" with dbName
            // "master" ends with Initial Catalog=master. A malformed string throws
            // ArgumentException.
            SqlConnectionStringBuilder cnnString = new SqlConnectionStringBuilder(sqlCnnStr);
            cnnString.InitialCatalog = dbName;
            return cnnString.ToString(); 

          }

        /// <summary>
        /// DBNull maps to "0" for ID and type and to "" for text columns. User and password are
        /// always blank. The connection string comes from the two-argument GetBizDBCnnString
        /// overload, so it carries no Connect Timeout.
        /// </summary>
        private static AcctItemEntity InitiaOtherAccountItem(string productId,DataRow rowItem)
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
            acctItem.AcctConnectString = GetBizDBCnnString(acctItem.AcctDBName, productId);
            return acctItem;
        }

        /// <summary>
        /// Same field mapping as InitiaOtherAccountItem, except the connection string is the
        /// decoded FConnectString column written earlier by InitiaUEAcctsTable.
        /// </summary>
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
            acctItem.AcctConnectString = rowItem["FConnectString"] is DBNull ? "" : rowItem["FConnectString"].ToString();
            return acctItem;
        }

        private static DataTable GetOtherAcctList(string productId,out string errMsg)
        {
            errMsg = "";
            DataTable tableOut=null;
            // The helper is built outside the try, so only failures of the query itself become
            // errMsg and a null return.
            SQLDBHelper sqlHelper = new SQLDBHelper(GetPublicDBCnnString(productId));
            
            try
            {
                // Selects exactly the columns that InitiaOtherAccountItem reads. If one of them is
                // dropped, the mapper throws.
                string sql =" select FAcctID,FAcctName,FDBName,FDBType,FAcctNumber,FServer,FConnectString from t_ad_kdAccount_gl ";

                tableOut = sqlHelper.QueryToDataTable(sql);


            }
            catch (Exception exception)
            {
                errMsg = "应用服务列表获取失败：" + exception.Message;
                return null ;
            }

            return tableOut;
        }

        /// <summary>
        /// 获取已安装的数据库
        /// </summary>
        /// <returns></returns>
        public static List<string> GetInstallDBList(string productId, string dbNames,out string errMsg,string PID="")
        {
            // The result is never null. On failure it holds any names collected before the error,
            // and errMsg is set.
            errMsg = "";
            List<string> dbList = new List<string>();

            SQLDBHelper sqlHelper = new SQLDBHelper(GetPublicDBCnnString(productId));
            try
            {
                string sql = string.Empty;
                if (string.IsNullOrEmpty(dbNames))
                {
                    sql = " select a.FDBName from t_ad_kdAccount_gl a  left join master.dbo.Sysdatabases b on a.FDBName=b.name "
                                      +" where len(b.filename)>0 ";
                }
                DataTable dbNameTable;
                // dbNames is a comma-separated list of names to exclude. An empty value means no
                // exclusion.
                List<string> excludedNames = string.IsNullOrEmpty(dbNames) ? new List<string>() : SplitDBNameList(dbNames);
                if (excludedNames.Count == 0)
                {
                    // In sysdatabases, len(b.filename)>0 is false for the null that the left join
                    // gives when no database matches. Only registered names that exist on the
                    // server are returned.
                    sql = " select a.FDBName from t_ad_kdAccount_gl a  left join master.dbo.Sysdatabases b on a.FDBName=b.name "
                                      +" where len(b.filename)>0 ";
                    dbNameTable = sqlHelper.QueryToDataTable(sql);
                }
                else
                {
                    dbNameTable = new DataTable();
                    using (SqlConnection connection = new SqlConnection(GetPublicDBCnnString(productId)))
                    using (SqlCommand command = new SqlCommand())
                    {
                        List<string> paramNames = new List<string>();
                        // One parameter per excluded name. Example: "a, 'b'" gives @dbName0=a and
                        // @dbName1=b and the clause "not in(@dbName0,@dbName1)".
                        for (int i = 0; i < excludedNames.Count; i++)
                        {
                            string paramName = "@dbName" + i;
                            paramNames.Add(paramName);
                            command.Parameters.AddWithValue(paramName, excludedNames[i]);
                        }
                        sql = string.Format(" select a.FDBName from t_ad_kdAccount_gl a  left join master.dbo.Sysdatabases b on a.FDBName=b.name \r\n                                                  where len(b.filename)>0 and a.FDBName not in({0})", string.Join(",", paramNames.ToArray()));
                        command.CommandText = sql;
                        command.Connection = connection;
                        connection.Open();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(dbNameTable);
                        }
                    }
                }

                if (dbNameTable != null)
                {
                    for (int i = 0; i < dbNameTable.Rows.Count; i++)
                    {
                        // The first column of each row is converted with ToString, so a DBNull
                        // FDBName becomes "".
                        dbList.Add(dbNameTable.Rows[i][0].ToString());
                    }
                    
                }
            }
            catch (Exception exception)
            {
                errMsg ="应用服务列表获取失败："+ exception.Message;
            }
            return dbList;
        }

        /// <summary>
        /// Splits on every comma, trims each part and removes one surrounding pair of single
        /// quotes, turning doubled quotes back into single ones. Empty parts are dropped. Example:
        /// " 'A''B' ,,C" gives A'B and C. A quoted name containing a comma is still split.
        /// </summary>
        private static List<string> SplitDBNameList(string dbNames)
        {
            List<string> result = new List<string>();
            foreach (string part in dbNames.Split(','))
            {
                string name = part.Trim();
                if (name.Length >= 2 && name.StartsWith("'") && name.EndsWith("'"))
                {
                    name = name.Substring(1, name.Length - 2).Replace("''", "'");
                }
                if (name.Length > 0)
                {
                    result.Add(name);
                }
            }
            return result;
        }
        
        /// <summary>
        /// 获取V11.0版业务库的连接串
        /// </summary>
        /// <param name="bizDBName"></param>
        /// <returns></returns>
        public static string GetBizDBCnnString(string bizDBName, string productId, string acctId = "")
        {
            // Adds Connect Timeout for the template products. For the UE code, acctId is forwarded
            // so the account query also filters on FAcctID.
            switch (productId.ToUpper())
            {
                case "S1S006S001"://行政事业
                case "S1S003S002"://迷你商业
                case "S1S003S003"://标准商业
                case "S1S003S001"://特别标准商业
                case "S1S003S004"://特别标准商业
                case "S1S004S001"://卖场商业
                case "S1S013S001"://行政事业OEM
                    return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;Persist Security Info=False;Connect Timeout={2}", bizDBName, WebAPICommon.GetSQLDefultInstance(), SQLCONNECT_TIMEOUT);
                case "S1S052S003"://专业版UE
                    return GetUEBizAcctCnnStr(bizDBName, productId , acctId);
                default:
                    return string.Format("Initial Catalog={0};Data Source=.{1};Integrated Security=SSPI;Persist Security Info=False;Connect Timeout={2}", bizDBName, WebAPICommon.GetSQLDefultInstance(), SQLCONNECT_TIMEOUT);

            }
        }
        #endregion
    }

    /// <summary>
    /// 帐套项实体类
    /// </summary>
    public class AcctItemEntity
    {
        /// <summary>
        /// Fields without an initializer start as null. Type and connection string start as "".
        /// </summary>
        private string m_AcctID;
        private string m_AcctNumber;
        private string m_AcctName;
        private string m_AcctDBName;
        private string m_AcctServer;
        private string m_AcctDBType = "";
        private string m_AcctConnectString = "";
        private string m_AcctSysUser;
        private string m_AcctSysPwd;

        public string AcctID
        {
            get { return m_AcctID; }
            set { m_AcctID = value; }
        }

        public string AcctNumber
        {
            get { return m_AcctNumber; }
            set { m_AcctNumber = value; }
        }

        public string AcctName
        {
            get { return m_AcctName; }
            set { m_AcctName = value; }
        }

        public string AcctDBName
        {
            get { return m_AcctDBName; }
            set { m_AcctDBName = value; }
        }

        public string AcctServer
        {
            get { return m_AcctServer; }
            set { m_AcctServer = value; }
        }

        public string AcctDBType
        {
            get { return m_AcctDBType; }
            set { m_AcctDBType = value; }
        }

        public string AcctConnectString
        {
            // The provider prefix is removed on every read, so the stored value may still contain
            // it. Setting null makes this getter throw NullReferenceException.
            get { return m_AcctConnectString.Replace("Provider=SQLOLEDB.1;", ""); }
            set { m_AcctConnectString = value; }
        }

        public string AcctSysUser
        {
            get { return m_AcctSysUser; }
            set { m_AcctSysUser = value; }
        }

        public string AcctSysPwd
        {
            get { return m_AcctSysPwd; }
            set { m_AcctSysPwd = value; }
        }
    }
}
