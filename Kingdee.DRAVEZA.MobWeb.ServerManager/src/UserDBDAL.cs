/*
 * Reads and writes sub-licence records, device-binding records, user accounts and usage (logon)
 * records in a SQLite database, sending every statement through one SQLliteRunner created with the
 * instance. Most queries are scoped to the current product through CommonDefinition.PID, or to the
 * current organisation through CommonDefinition.OrgID, and both values are read each time a method
 * runs. The licence and binding methods catch exceptions and report them through an out errMsg
 * with a null or false result. Many user and usage methods instead tag the exception's Source with
 * the method name and rethrow it. Rows become objects through GBusiFunction.CreateModuleInstance,
 * and user inserts and updates use SQL and parameters generated by GBusiFunction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SQLite;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 负责用户和用户使用记录数据库访问
    /// 【privilege.db中，使用记录】
    /// </summary>
    class UserDBDAL
    {
        /// <summary>
        /// The only database access path for the class; each UserDBDAL instance owns its own
        /// runner, created in the constructor.
        /// </summary>
        private SQLliteRunner mDBRunner;

        public UserDBDAL()
        {
            mDBRunner = new SQLliteRunner();
        }

        /// <summary>
        /// Returns FLicName and FEncryptID of the current product's t_ns_SubLicInfor rows whose
        /// FLicType is '3'; on success errMsg stays empty, and on any exception the result is null
        /// and errMsg carries the message.
        /// </summary>
        public DataTable GetSubLicTrialTemplateInfor(out string errMsg)
        {
            DataTable dataTable = new DataTable();
            errMsg = string.Empty;
            try
            {
                // The PID is written into the text as a quoted literal, so the statement text
                // differs for each product value.
                string cmdText = string.Format(" select FLicName,FEncryptID from t_ns_SubLicInfor where FPID = '{0}' and FLicType = '3' ", CommonDefinition.PID);
                dataTable = mDBRunner.QueryToDataTable(cmdText);

                return dataTable;
            }
            catch (Exception e)
            {
                errMsg = "获取云产品试用模板列表异常： " + e.Message;
                return null;
            }
        }



        /// <summary>
        /// 获取云产品正式授权（注册）信息
        /// </summary>
        public DataTable GetSubLicRegInfor(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // The parameter key is written without the @ that appears in the SQL text; every
                // QueryToDataTable_Para call in this class follows that convention, so a new
                // parameter must use it too.
                Dictionary<string, object> paramList = new Dictionary<string, object>();
                paramList["FPID"] = CommonDefinition.PID;
                // Same table and PID filter as the trial queries, but this one selects rows with
                // FLicType '1' and returns every column.
                return mDBRunner.QueryToDataTable_Para(" select * from t_ns_SubLicInfor where FPID = @FPID and FLicType = '1' ", paramList);
            }
            catch (Exception e)
            {
                errMsg = "获取云产品授权信息异常： " + e.Message;
                return null;
            }
        }

        public DataTable GetSubLicTrialInfor(out string errMsg)
        {
            DataTable dataTable = new DataTable();
            errMsg = string.Empty;
            try
            {
                // Same shape as the '3' query above but with FLicType '2' and all columns; both
                // methods use the same error text, so errMsg alone does not show which one failed.
                string cmdText = string.Format(" select * from t_ns_SubLicInfor where FPID = '{0}' and FLicType = '2'", CommonDefinition.PID);
                dataTable = mDBRunner.QueryToDataTable(cmdText);
                return dataTable;
            }
            catch (Exception e)
            {
                errMsg = "获取云产品试用模板列表异常： " + e.Message;
                return null;
            }
        }

        public bool DeleteEquipmentInvalidBindInforBySNOs(string licSNOs, out string errMsg)
        {
            errMsg = string.Empty;
            // The {0} slot is placed straight after "not in", so licSNOs must already be a
            // complete parenthesised list; for example, "('A','B')" yields "FSubLicSNO not in
            // ('A','B')", which removes every type '1' binding of this product except those two
            // serial numbers.
            string cmdText = " delete from t_ns_SubLicEqBindInfor where FSubLicSNO not in {0} and FEncryptType= '1' and FPID='{1}'";
            cmdText = string.Format(cmdText, licSNOs, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除云许可绑定信息中已失效部分异常： " + e.Message;
                return false;
            }
        }
        public bool DeleteEquipmentTrialBindInforByIDs(string encryptIDs, out string errMsg)
        {
            errMsg = string.Empty;
            // encryptIDs is inserted verbatim as a parenthesised list, just as in the method
            // above, but here the listed IDs are the ones deleted, and only among type '2'
            // bindings.
            string cmdText = " delete from t_ns_SubLicEqBindInfor where FEncryptID in {0} and FEncryptType= '2' and FPID='{1}'";
            cmdText = string.Format(cmdText, encryptIDs, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除云许可绑定信息中试用部分异常： " + e.Message;
                return false;
            }
        }

        public bool DeleteEquipmentBindInfor(out string errMsg)
        {
            errMsg = string.Empty;
            // The broad counterpart of the serial-number delete: every binding of this product
            // with FEncryptType '1' is removed, whatever its FSubLicSNO.
            string cmdText = " delete from t_ns_SubLicEqBindInfor where FEncryptType= '1' and FPID='{0}'";
            cmdText = string.Format(cmdText, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除云许可绑定信息中所有正式信息异常： " + e.Message;
                return false;
            }
        }

        public bool DeleteSubLicAllInfor(out string errMsg)
        {
            errMsg = string.Empty;
            // This statement has no FPID condition, so rows whose FIsAll is '0' are removed for
            // every product; the text has no placeholder, so the Format call below leaves it
            // unchanged.
            string cmdText = " delete from t_ns_SubLicInfor where FIsAll = '0'";
            cmdText = string.Format(cmdText, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除保存授权表中所有信息异常： " + e.Message;
                return false;
            }
        }


        public bool DeleteSubLicTrialInforByIDsByWHB(string encryptIDs, out string errMsg)
        {
            errMsg = string.Empty;
            // Deletes only FLicType '2' rows for the listed IDs, whereas
            // DeleteSubLicTrialInforByIDs also removes '3' rows with the same IDs.
            string cmdText = " delete from t_ns_SubLicInfor where FEncryptID in {0} and (FLicType= '2') and FPID='{1}'";
            cmdText = string.Format(cmdText, encryptIDs, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除云许可试用部分异常： " + e.Message;
                return false;
            }
        }

        public bool DeleteSubLicTrialInforByIDs(string encryptIDs, out string errMsg)
        {
            errMsg = string.Empty;
            // encryptIDs must be a parenthesised list such as "('X','Y')"; matching rows of type
            // '2' or '3' for this product are removed in one statement.
            string cmdText = " delete from t_ns_SubLicInfor where FEncryptID in {0} and (FLicType= '2' or FLicType= '3') and FPID='{1}'";
            cmdText = string.Format(cmdText, encryptIDs, CommonDefinition.PID);
            try
            {
                mDBRunner.ExecuteSQL(cmdText);
                return true;
            }
            catch (Exception e)
            {
                errMsg = "删除云许可试用部分异常： " + e.Message;
                return false;
            }
        }


        /// <summary>
        /// 增加证书信息
        /// </summary>
        /// <param name="modules"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool AddSubLicInfor(ModuleCollection modules, out string errMsg)
        {
            // Insert and error reporting both come entirely from the runner; errMsg and the return
            // value are whatever AddRecords produces.
            return mDBRunner.AddRecords(modules, out errMsg);

        }

        /// <summary>
        /// 增加用户使用记录
        /// </summary>
        /// <param name="logonUserInfo"></param>
        /// <returns></returns>
        public bool AddModuleRecord(LogonUserInfo logonUserInfo)
        {
            // One usage record is written by the runner from the LogonUserInfo; the result is the
            // runner's.
            return mDBRunner.AddRecord(logonUserInfo);
        }

        /// <summary>
        /// 【检查用户名或者电子邮箱是否已经存在】
        /// 【exceptUserID：将该用户自身的记录排除】
        /// </summary>
        /// <returns></returns>
        public bool CheckUserExists(string nameOrEmailOrPhone, string exceptUserID = "")
        {

            // Single quotes are stripped before the value is bound, so "o'neil" is searched as
            // "oneil"; lookups elsewhere in this class that keep the quote will not match the same
            // account.
            string nameOrEmail = nameOrEmailOrPhone.Replace("'", "");
            // Accounts count as existing when FOrgID is -1 or equals the current organisation. The
            // COLLATE NOCASE attaches only to the email-or-phone comparison, so that match ignores
            // case while the user-name comparison uses the column's own collation.
            string sqlText = "select 1 from t_ns_users where FOrgID in (-1,'" + CommonDefinition.OrgID + "') and (FUserName=@FNameOrEmail or FEmailOrPhone=@FNameOrEmail COLLATE NOCASE )";
            List<SQLiteParameter> sqlParams = new List<SQLiteParameter>();
            sqlParams.Add(new SQLiteParameter("@FNameOrEmail", nameOrEmail));
            // Passing the user's own ID lets an edit keep an unchanged name or email without it
            // counting as a clash with itself.
            if (!String.IsNullOrEmpty(exceptUserID))
            {
                sqlText = sqlText + " and FUserID <> @FExceptUserID";
                sqlParams.Add(new SQLiteParameter("@FExceptUserID", exceptUserID.Replace("'", "")));
            }
            // With limit 1 the scalar is either 1 or no row at all.
            sqlText = sqlText + " limit 1";

            object o = mDBRunner.ExecuteScalar(sqlText, sqlParams.ToArray());
            // With no row ExecuteScalar gives null, Convert.ToString turns that into an empty
            // string, and the result is false; only a found row yields "1" and true.
            return (Convert.ToString(o) == "1");

        }

        /// <summary>
        /// 【将集团账号的登录名保存起来】
        /// </summary>
        public bool SetKDPassport(string userID, string kdPassport, string kdPassportStatus)
        {
            try
            {
                // The update is keyed only on FUserID, with no organisation filter; if no row
                // matches, nothing changes and the method still returns true.
                string sqlText = "Update t_ns_users set FKDPassport=@FKDPassport,FKDPassportStatus=@FKDPassportStatus";
                sqlText = sqlText + " Where FUserID=@FUserID";

                SQLiteParameter[] sqlParams = new SQLiteParameter[3] {
                    new SQLiteParameter("@FKDPassport", kdPassport),
                    new SQLiteParameter("@FKDPassportStatus", kdPassportStatus),
                    new SQLiteParameter("@FUserID", userID) };
                mDBRunner.ExecuteNonQuery(sqlText, sqlParams, CommandType.Text);
                return true;
            }
            catch (Exception ex)
            {
                // The method name is appended to Source so the rethrown exception shows where it
                // passed through.
                ex.Source += "/SetKDPassport";
                throw ex;
            }
        }


        /// <summary>
        /// Default userID=null
        /// </summary>
        public bool DeleteUser(string userID)
        {
            try
            {
                string sqlText = string.Empty;
                SQLiteParameter[] sqlParams = null;
                // A null or empty userID removes every user row of the current organisation
                // outright. A real ID marks only that user as deleted and keeps the row.
                if (string.IsNullOrEmpty(userID))
                {
                    sqlText = "delete from t_ns_users Where FOrgID='" + CommonDefinition.OrgID + "'";
                }
                else
                {
                    // ToString("d") writes the enum as its decimal integer value, so FUsingStatus
                    // receives a number literal.
                    sqlText = "Update t_ns_users set FUsingStatus=" + UserUsingStatus.Deleted.ToString("d") + " Where FUserID=@FUserID";
                    sqlParams = new SQLiteParameter[] { new SQLiteParameter("@FUserID", userID) };
                }
                // The organisation-wide delete has no parameters, so it goes through ExecuteSQL;
                // the per-user update needs the parameterised call.
                if (sqlParams == null)
                    mDBRunner.ExecuteSQL(sqlText);
                else
                    mDBRunner.ExecuteNonQuery(sqlText, sqlParams, CommandType.Text);
                return true;
            }
            catch (Exception ex)
            {
                ex.Source += "/DeleteUser";
                throw ex;
            }
        }

        /// <summary>
        /// 获取登录用户清单
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="moduleID">业务对象ID</param>
        /// <returns></returns>
        public List<LogonUserInfo> GetLogonUserList(string userName = "", string moduleID = "")
        {
            // Empty userName or moduleID means that filter is left out, so with no arguments every
            // usage record of the current product is returned, in FRecID order.
            string sqlText = "select * from t_ns_UsingRec Where FPID ='" + CommonDefinition.PID + "' ";
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(userName))
            {
                sqlText = sqlText + " and FAcctUserName=@FAcctUserName";
                paramList["FAcctUserName"] = userName;
            }
            if (!string.IsNullOrEmpty(moduleID))
            {
                sqlText = sqlText + " and FModuleID=@FModuleID";
                paramList["FModuleID"] = moduleID;
            }
            sqlText = sqlText + " order by FRecID";

            using (DataTable dt = mDBRunner.QueryToDataTable_Para(sqlText, paramList))
            {
                // No rows gives null rather than an empty list, so callers must check for null.
                if (dt == null || dt.Rows.Count == 0)
                    return null;

                List<LogonUserInfo> logonUserList = new List<LogonUserInfo>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row is mapped through CreateModuleInstance with ModuleOperate.Unknow;
                    // the DataTable is disposed once the using block ends, after all rows are
                    // copied.
                    LogonUserInfo logonUserInfo = GBusiFunction.CreateModuleInstance<LogonUserInfo>(dr, ModuleOperate.Unknow);
                    logonUserList.Add(logonUserInfo);
                }
                return logonUserList;
            }
        }

        /// <summary>
        /// 【检查用户是否已经登录了对应的业务对象】
        /// 【防止同一用户重复多次对同一业务对象并发使用】
        /// 【参数：业务对象ID、机器名、IP地址】
        /// </summary>
        /// <returns></returns>
        public bool CheckUsingRecord(string moduleID, string workStation, string ip)
        {
            try
            {
                // Matches on module, workstation and IP across all products, because there is no
                // FPID filter; with no limit clause the scalar is the first column of the first
                // match, which is still 1 whenever any record exists.
                string sqlText = @"select 1 from t_ns_UsingRec where FModuleID=@FSubID and
                FWorkStation = @FWorkStation and FIP = @FIP";
                SQLiteParameter[] sqlParams = new SQLiteParameter[] {
                    new SQLiteParameter("@FSubID", moduleID),
                    new SQLiteParameter("@FWorkStation", workStation),
                    new SQLiteParameter("@FIP", ip) };

                object o = mDBRunner.ExecuteScalar(sqlText, sqlParams);
                return (Convert.ToString(o) == "1");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        private string GetGroupIDs(Dictionary<string, string> curGroupIDDic)
        {
            StringBuilder sbGroupIDs = new StringBuilder();
            if (curGroupIDDic.Count > 0)
            {
                int index = 0;
                foreach (KeyValuePair<string, string> pair in curGroupIDDic)
                {
                    if (sbGroupIDs.Length == 0)
                    {
                        sbGroupIDs.Append("@FGroupID" + index);
                    }
                    else
                    {
                        sbGroupIDs.Append(",@FGroupID" + index);
                    }
                    index++;
                }
            }

            return sbGroupIDs.ToString();
        }


        internal Dictionary<string, short> GetAllSiteUsingInfo()
        {
            try
            {
                string sqlText = @"Select FModuleID,count(distinct(FWorkStation || FIP)) from t_ns_UsingRec "
                                 + " Where FLogType=1 and FPID ='" + CommonDefinition.PID + "' Group by FModuleID";

                DataTable dt = mDBRunner.QueryToDataTable(sqlText);
                if (dt == null)
                    return null;

                Dictionary<string, short> usingSiteCountDic = new Dictionary<string, short>();
                foreach (DataRow dr in dt.Rows)
                {
                    // A DBNull count becomes 0; Convert.ToInt16 throws for counts above 32767, and
                    // that exception is rethrown below with the method tag.
                    usingSiteCountDic[dr[0].ToString()] = Convert.ToInt16(dr[1] == DBNull.Value ? 0 : dr[1]);
                }
                return usingSiteCountDic;
            }
            catch (Exception ex)
            {
                ex.Source += "/GetAllSiteUsingInfo";
                throw ex;
            }
        }



        /// <summary>
        /// Counts distinct sites per group for the groups keyed in curGroupIDDic and returns their
        /// sum in totalGroupCount; an empty dictionary skips the query and yields an empty
        /// dictionary and 0.
        /// </summary>
        public Dictionary<string, short> GetGroupSiteUsingInfo(Dictionary<string, string> curGroupIDDic, out short totalGroupCount)
        {
            totalGroupCount = 0;
            Dictionary<string, short> groupCountDic = new Dictionary<string, short>();
            try
            {
                string groupIDs = GetGroupIDs(curGroupIDDic);
                if (groupIDs.Length > 0)
                {
                    // The placeholder list from GetGroupIDs goes inside the IN clause, so only
                    // groups named by the dictionary keys are counted.
                    string sqlText = @"Select FGroupID, count(distinct(FWorkStation || FIP)) from t_ns_UsingRec " +
                                      " Where FLogType=1 and FPID ='" + CommonDefinition.PID + "' and FGroupID in (" + groupIDs + ") group by FGroupID ";
                    Dictionary<string, object> paramList = new Dictionary<string, object>();
                    int index = 0;
                    // Keys are bound in the same enumeration order GetGroupIDs used, so @FGroupIDn
                    // receives the nth key; the dictionary is not changed between the two passes.
                    foreach (KeyValuePair<string, string> pair in curGroupIDDic)
                    {
                        paramList["FGroupID" + index] = pair.Key;
                        index++;
                    }
                    DataTable dt = mDBRunner.QueryToDataTable_Para(sqlText, paramList);
                    if (dt != null)
                    {
                        short siteCount = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            siteCount = Convert.ToInt16(dr[1] == DBNull.Value ? 0 : dr[1]);
                            // The total is a sum of per-group distinct counts, so a workstation
                            // and IP used under two groups adds 1 for each group.
                            totalGroupCount += siteCount;
                            // Add would throw on a repeated key, but GROUP BY returns each group
                            // once.
                            groupCountDic.Add(dr[0].ToString(), siteCount);
                        }
                    }
                }

                return groupCountDic;
            }
            catch (Exception ex)
            {
                ex.Source += "/GetGroupSiteUsingInfo";
                throw ex;
            }

        }


        public Dictionary<string, short> GetSubLicSiteTrialUsingCount()
        {
            try
            {
                // For each FEncryptID, counts distinct FYZJUser values among this product's type
                // '2' bindings whose FForbidden is '0'.
                string sqlText = @"Select FEncryptID,count(distinct(FYZJUser)) from t_ns_SubLicEqBindInfor "
                                 + " Where FForbidden='0' and FEncryptType='2' and FPID ='" + CommonDefinition.PID + "'  Group by FEncryptID";

                DataTable dt = mDBRunner.QueryToDataTable(sqlText);
                if (dt == null)
                    return null;

                Dictionary<string, short> usingTrialSiteCountDic = new Dictionary<string, short>();
                foreach (DataRow dr in dt.Rows)
                {
                    usingTrialSiteCountDic[dr[0].ToString()] = Convert.ToInt16(dr[1] == DBNull.Value ? 0 : dr[1]);
                }
                return usingTrialSiteCountDic;
            }
            catch (Exception ex)
            {
                ex.Source += "/GetSubLIcSiteUsingCount";
                throw ex;
            }
        }

        /// <summary>
        ///  根据机器名和Ip 来确定某台机器是否是微会计的授权账套
        /// </summary>
        /// <param name="workStation"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public int GetWHBLogonUserCount(string workStation, string ip)
        {
            // Counts rows in the usage-record table that match both workstation and IP, with no
            // product filter; the runner builds the count from the table name and the condition.
            return mDBRunner.RecCountWhere(RecTableNames.UserUsingRec,
                 "FWorkStation=@FWorkStation and FIP=@FIP", new SQLiteParameter("@FWorkStation", workStation), new SQLiteParameter("@FIP", ip));
        }

        /// <summary>
        /// 【清除数据访问客户端中超时的登录用户】
        /// </summary>
        /// <returns></returns>
        public bool ClearTimeOutUser()
        {
            string errInfo = string.Empty;
            //（julian day(dt1)-julian day(dt2)）*1440
            string cmdText = @"delete from t_ns_UsingRec where (julianday(datetime('now', 'localtime')) -julianday(FUpdateTime)) * 1440 > " + 30;
            try
            {
                // An exception from the delete is absorbed into errInfo, so the caller gets true
                // whether or not rows were removed.
                mDBRunner.ExecuteSQL(cmdText);
            }
            catch (Exception ex)
            {
                errInfo = ex.Message;
            }

            return true;
        }

        /// <summary>
        /// 【清除指定产品的使用记录】
        /// </summary>
        /// <returns></returns>
        public bool ClearAllProductLogonUser()
        {
            // Removes every usage record of the current product; unlike ClearTimeOutUser, an
            // exception here reaches the caller.
            string cmdText = @"delete from t_ns_UsingRec where FPID=@FPID";
            mDBRunner.ExecuteNonQuery(cmdText, new SQLiteParameter("@FPID", CommonDefinition.PID));
            return true;
        }

        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <returns></returns>
        public UserCollection GetUserList(ModuleOperate operate = ModuleOperate.Unknow)
        {
            try
            {
                UserCollection userList = null;
                // The CASE maps status 1 to -1, so status-1 users sort first, then the others by
                // rising status, and within a status the newest are first; for example, statuses
                // 0, 1 and 2 come out as 1, 0, 2.
                string sqlText = "select * from t_ns_users where FOrgID ='" + CommonDefinition.OrgID + "' order by (case FUsingStatus when 1 then -1 else FUsingStatus end) asc,FCreateTime Desc ";
                using (DataTable dt = mDBRunner.QueryToDataTable(sqlText))
                {
                    // An organisation with no users yields null, not an empty collection.
                    if (dt == null || dt.Rows.Count == 0)
                        return null;

                    userList = new UserCollection();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The caller's operate value is passed to every mapped user, so the
                        // collection reflects the operation the caller asked for.
                        UserInfo ui = GBusiFunction.CreateModuleInstance<UserInfo>(dr, operate);
                        userList.Add(ui);
                    }
                }
                return userList;

            }
            catch (Exception ex)
            {
                // Source is replaced rather than appended here, unlike the methods above that add
                // "/name".
                ex.Source = "UserDBDAL.GetUserList";
                throw ex;
            }
        }

        /// <summary>
        /// 【根据用户ID获取用户信息】
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public UserInfo GetUserInfo(string userID)
        {
            try
            {
                // Looks up by FUserID alone with no organisation filter, and maps only the first
                // row.
                string sqlText = "select * from t_ns_users Where FUserID = @FUserID";
                Dictionary<string, object> paramList = new Dictionary<string, object>();
                paramList["FUserID"] = userID;
                using (DataTable dt = mDBRunner.QueryToDataTable_Para(sqlText, paramList))
                {
                    if (dt == null || dt.Rows.Count == 0)
                        return null;

                    DataRow dr = dt.Rows[0];
                    UserInfo ret = GBusiFunction.CreateModuleInstance<UserInfo>(dr, ModuleOperate.Unknow);

                    return ret;
                }
            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.GetUserInfo";
                throw ex;
            }
        }

        /// <summary>
        /// 【根据登录名或者电子邮箱或者手机号获取用户信息】
        /// </summary>
        /// <param name="nameOrEmailOrPhone">登录名或者电子邮箱或者手机号</param>
        /// <param name="IsEmailOrPhone">为true表示使用邮箱模式注册或者手机注册单据</param>
        /// <returns></returns>
        public UserInfo GetUserInfo(string nameOrEmailOrPhone, bool IsEmailOrPhone)
        {
            try
            {
                // Matches email-or-phone or user name within the current organisation; here NOCASE
                // applies to the user-name comparison, the reverse of CheckUserExists. If several
                // rows match, the first one returned is used.
                string sqlText = "select * from t_ns_users Where (FEmailOrPhone = @FNameOrEmailOrPhone or FUserName=@FNameOrEmailOrPhone COLLATE NOCASE ) and FOrgID ='" + CommonDefinition.OrgID + "'  ";
                Dictionary<string, object> paramList = new Dictionary<string, object>();
                paramList["FNameOrEmailOrPhone"] = nameOrEmailOrPhone;
                using (DataTable dt = mDBRunner.QueryToDataTable_Para(sqlText, paramList))
                {
                    if (dt == null || dt.Rows.Count == 0)
                        return null;

                    DataRow dr = dt.Rows[0];
                    UserInfo ret = GBusiFunction.CreateModuleInstance<UserInfo>(dr, ModuleOperate.Unknow);

                    return ret;
                }
            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.GetUserInfo";
                throw ex;
            }
        }


        /// <summary>
        /// 【根据登录随机码获取用户信息】
        /// </summary>
        /// <returns></returns>
        public UserInfo GetUserInfo(Guid guid)
        {
            try
            {
                // Finds the user by the FLoginID value bound from the Guid; the first matching row
                // is mapped.
                string sqlText = "select * from t_ns_users  Where FLoginID = @FLoginID";
                Dictionary<string, object> paramList = new Dictionary<string, object>();
                paramList["FLoginID"] = guid;
                using (DataTable dt = mDBRunner.QueryToDataTable_Para(sqlText, paramList))
                {
                    if (dt == null || dt.Rows.Count == 0)
                        return null;

                    DataRow dr = dt.Rows[0];
                    UserInfo ret = GBusiFunction.CreateModuleInstance<UserInfo>(dr, ModuleOperate.Unknow);

                    return ret;
                }

            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.GetUserInfo";
                throw ex;
            }
        }

        /// <summary>
        /// 【根据是管理员用户类型获取用户信息】
        /// </summary>
        /// <returns></returns>
        public UserInfo GetAdminUserInfo()
        {
            try
            {
                // "limit 0,1" means offset 0 and count 1; with no ORDER BY, which admin comes back
                // when there are several is not fixed.
                string sqlText = "select * from t_ns_users Where FIsAdmin =1 and FOrgID='" + CommonDefinition.OrgID + "'  limit 0,1 ";
                using (DataTable dt = mDBRunner.QueryToDataTable(sqlText))
                {
                    if (dt == null || dt.Rows.Count == 0)
                        return null;

                    DataRow dr = dt.Rows[0];
                    UserInfo ret = GBusiFunction.CreateModuleInstance<UserInfo>(dr, ModuleOperate.Unknow);
                    return ret;

                }
            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.GetAdminUserInfo";
                throw ex;
            }
        }

        /// <summary>
        /// 【添加用户信息】
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public string AddUser(UserInfo userInfo)
        {
            // A fresh GUID is put into the caller's object before the insert, so the passed
            // UserInfo carries the new ID even if the insert then throws.
            userInfo.UserID = Guid.NewGuid().ToString();

            try
            {
                userInfo.CreateTime = DateTime.Now;

                // The insert text and its parameters are both generated from the same object, with
                // AddNew, so the columns and the parameters correspond.
                string inserCommandSql = GBusiFunction.GetInserCommandSql(userInfo);
                SQLiteParameter[] sqlParameters = GBusiFunction.CreateParameters(userInfo, ModuleOperate.AddNew);
                mDBRunner.ExecuteNonQuery(inserCommandSql, sqlParameters, CommandType.Text);

            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.AddUser";
                throw ex;
            }

            return userInfo.UserID;
        }

        /// <summary>
        /// 【保存用户信息】
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public bool SaveUser(UserInfo userInfo)
        {
            try
            {
                // The update text and the Modify parameters come from the same object; an update
                // that matches no row still returns true.
                string sqlText = GBusiFunction.GetUpdateCommandSql(userInfo, null);
                SQLiteParameter[] sqlParameters = GBusiFunction.CreateParameters(userInfo, ModuleOperate.Modify);
                mDBRunner.ExecuteNonQuery(sqlText, sqlParameters, CommandType.Text);

            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.SaveUser";
                throw ex;
            }

            return true;
        }


        /// <summary>
        /// 【修改所有账套中该用户账户密码】
        /// </summary>
        /// <returns></returns>
        public bool ChangeUserPwdAllOrg(string emailOrPhone, string pwd)
        {
            try
            {

                // No organisation filter: every user row with this email or phone, in every
                // organisation, gets the new password exactly as passed in.
                string sqlText = "Update t_ns_Users set FPassword = @FPassword where FEmailOrPhone = @EmailOrPhone";
                // Parameters are bound by name, so their order in the array does not have to
                // follow their order in the SQL.
                SQLiteParameter[] sqlParameters = new SQLiteParameter[] 
                {
                    new SQLiteParameter ("@EmailOrPhone",emailOrPhone),                     
                    new SQLiteParameter ("@FPassword",pwd),
                };

                mDBRunner.ExecuteNonQuery(sqlText, sqlParameters, CommandType.Text);

            }
            catch (Exception ex)
            {
                ex.Source = "UserDBDAL.ChangeUserPwdAllOrg";
                throw ex;
            }

            return true;
        }


    }
}
