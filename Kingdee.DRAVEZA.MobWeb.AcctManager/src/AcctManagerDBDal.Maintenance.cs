using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    ///账套管理,本地连接数据库，操作账套，遍历用户
    /// </summary>
    public partial class AcctManagerDBDal : IAcctManagerDBDal
    {
        #region 接口

        #region Add

        /// <summary>
        /// 同步数据库中的用户名和密码
        /// </summary>
        /// <param name="sdbnum">帐套号码</param>
        /// <param name="sname">用户名</param>
        /// <param name="spwd">密码</param>
        /// <param name="bAdd">增、删</param>
        /// <param name="smsg">异常返回信息</param>
        /// <returns></returns>
        private bool SynAdmin(string sdbnum, string sname, string spwd, bool bAdd, out string smsg)
        {
            // smsg starts empty, so a successful run reports no text unless CreateAcctProcedure
            // later writes one.
            smsg = "";

            try
            {
                IDBRunner dbrunner = this.GetDBRunner(sdbnum);
                string sql;
                // An empty user name counts as nothing to sync: the method returns true at once
                // and also skips the user-count rebuild below.
                if (string.IsNullOrEmpty(sname))
                {
                    return true;
                }
                // With bAdd false no row is added; the user with the fixed FUserID 16394 is
                // renamed and its FSID set to the given password. Single quotes in the password
                // are doubled by a direct Replace call, so spwd must not be null.
                if (!bAdd)
                {
                    sql = "update t_user set fName='" + EscapeSqlLiteral(sname) + "',FSID='" + spwd.Replace("'", "''") + "' where FUserID=16394";
                    dbrunner.ExecuteSQL(sql, false);
                }
                else//增加用户
                {
                    // The add script does nothing when a t_User row with this name already exists.
                    // Otherwise the new FUserID is the highest ID already in 16395–32767 plus one;
                    // when that range is empty MAX returns NULL and IsNull falls back to 16395,
                    // while existing IDs 16395 and 16400 give 16401. The user joins groups 0 and
                    // 1, its per-name count in T_AcctAllUser is raised or started at 1, the menu
                    // rows of FUserID 0 are copied to it, and it takes the next MaxAccessUUID
                    // value, which is written back.
                    sql = @"if not exists(select 1 from t_User where FName='" + EscapeSqlLiteral(sname) + @"')
                                                begin
                                                    Declare @NewUserId int,@BegUserId int,@LastUserId int
                                                    Declare @GroupId int,@BaseGoupId int
                                                    Set @GroupId=0
                                                    Set @BegUserId=16395
                                                    Set @LastUserId=32767
                                                    if exists(select Max(FUserID) from t_User Where FUserID between  @BegUserId and @LastUserId )
                                                        select @NewUserId=Max(FUserID)+1  from t_User Where FUserID between  @BegUserId and @LastUserId
                                                    else   
                                                        Select @NewUserId=@BegUserID-1  

                                                    Select @NewUserId =IsNull(@NewUserId,@BegUserID)
                                                    INSERT INTO t_User (FAuthRight,FDescription,FEmpID,FForbidden,FHRUser,FName,FPrimaryGroup,FPwValidDay,FSafeMode,FSSOUsername,FUInValidDate,FUserID,FPwCreateDate,FSID)
                                                    VALUES(20,'',0,0,0,'" + EscapeSqlLiteral(sname) + "',0 ,0,0,'',1900-01-01,@NewUserId,Getdate(),'" + spwd.Replace("'", "''") + @"')
                                                    Insert into t_Group (FUserID, FGroupID) Values(@NewUserId,0)
                                                    Insert into t_Group (FUserID, FGroupID) Values(@NewUserId,1) 

                                                    if object_id('AcctCommerce..T_AcctAllUser') is not null 
                                                    Begin 
                                                        if exists(select FUserName from AcctCommerce..T_AcctAllUser where FUserName='" + EscapeSqlLiteral(sname) + @"')
                                                         update AcctCommerce..T_AcctAllUser set FUserAllCount=FUserAllCount+1 where FUserName='" + EscapeSqlLiteral(sname) + @"'
                                                        Else 
                                                        insert AcctCommerce..T_AcctAllUser(FUserName,FUserAllCount) select '" + EscapeSqlLiteral(sname) + @"',1
                                                    END

                                                    insert t_UserMenuStore( FUserID, FAppType, FKISSubID, FKISIndex, FShowCaption, ForderIndex, FDetailFuncType, FDoFuncMnuParam, FClickCount)  
                                                    select @NewUserId, FAppType, FKISSubID, FKISIndex, FShowCaption, ForderIndex, FDetailFuncType, FDoFuncMnuParam, '0' from t_UserMenuStore where FUserID=0

                                                    declare @accessid varchar(10)
                                                    Select @accessid=isnull(FValue,'1') from t_SystemProfile where FCategory='BOS' and FKey='MaxAccessUUID' 

                                                    Update t_User Set FAccessUUID=cast(@accessid as int)+1 where FUserID=@NewUserId
                                                    Update t_SystemProfile Set FValue=cast(@accessid as int)+1 where FCategory='BOS' and FKey='MaxAccessUUID'


                                                     Update t_User Set FUserTypeID=0 where FUserID=@NewUserId
                                                end ";
                    // Only the add path checks ExecuteSQL's result; a false result stops before
                    // the count rebuild.
                    if (!dbrunner.ExecuteSQL(sql, false))
                    {
                        smsg = "同步管理员出错";
                        return false;
                    }

                }
                // The stored procedure must exist before it is executed; smsg takes whatever
                // CreateAcctProcedure reports and keeps it even when this method then returns
                // true.
                CreateAcctProcedure(out smsg);
                sql = "exec Pro_BuildAcctAllUser";
                dbrunner = null;
                // The procedure lives in the public database, so a runner for Acct_PUBDBNAME
                // replaces the account one before it runs; it recounts every account's users from
                // scratch.
                dbrunner = this.GetDBRunner(Acct_PUBDBNAME);
                dbrunner.ExecuteSQL(sql, false);
                return true;
            }
            catch (Exception er)
            {
                // Any exception, including one thrown while opening a runner, ends up as the
                // message with a false result.
                smsg = er.Message;
                return false;
            }

        }

        /// <summary>
        /// 创建账套存储过程
        /// </summary>
        /// <param name="smsg">请求失败时报的错误消息</param>
        /// <returns>是否做完成</returns>
        private bool CreateAcctProcedure(out string smsg)
        {
            smsg = "";
            try
            {
                // Existence is checked by name in sysobjects with type 'p'; when found the method
                // returns at once, so an existing procedure is never replaced and edits to the
                // script below only reach databases that lack it.
                IDBRunner dbrunner = this.GetDBRunner(Acct_PUBDBNAME);
                string sql = @"select name from sysobjects where name ='Pro_BuildAcctAllUser' and xtype = 'p'";
                DataTable dt = dbrunner.QueryToDataTable(sql);
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
                // The procedure creates or truncates T_AcctAllUser, creates t_UserNotView if
                // missing, then lists the IDs of type-1 accounts whose database is present in
                // master..sysdatabases. It walks them in batches of 50 over count/50+1 passes, so
                // 120 accounts take 3 passes; pass i takes the top i*50 IDs, uses their maximum as
                // the upper bound and the previous maximum as the lower one, and unions FName from
                // each of those databases' t_user rows with FUserID of at least 16394.
                sql = @" CREATE  Procedure [dbo].[Pro_BuildAcctAllUser]
                                    AS
                                    SET NOCOUNT ON

                                    declare @MaxAcctID int
                                    declare @AcctCount int
                                    declare @AllActSql varchar(8000)
                                    declare @maxSql varchar(8000)
                                    declare @countSum int
                                    declare @i int 
                                    declare @lastmax int 
                                    if object_id('tempdb..##tmp_Acct') is not null drop table ##tmp_Acct
                                    if object_id('tempdb..#tmp_MaxAcct') is not null drop table #tmp_MaxAcct
                                    if object_id('tempdb..#tmp_MaxAcct1') is not null drop table #tmp_MaxAcct1
                                    if object_id('AcctCommerce..T_AcctAllUser') is null 
                                        Create Table AcctCommerce..T_AcctAllUser(FUserName varchar(30) primary key,FUserAllCount int)
                                    else
                                        truncate table  AcctCommerce..T_AcctAllUser
                                    if object_id('AcctCommerce..T_UserNotView') is null Create table AcctCommerce..t_UserNotView(FUserName varchar(30) primary key,FPwd varchar(32),FAcctIDStr varchar(600) not null)
                                    select  a.FAcctID into #tmp_MaxAcct from AcctCommerce..T_AD_KDACCOUNT_GL a inner join master..Sysdatabases b on a.FDBName =b.name  where a.FDBType =1 order by FAcctID
                                    select @AcctCount =count(FAcctID) from #tmp_MaxAcct
                                    select FAcctID into #tmp_MaxAcct1 from #tmp_MaxAcct where 1=0  --创建表结构
                                    Create Table ##tmp_Acct(FName varchar(100))
                                    set @countSum=@AcctCount/50+1 
                                    set @MaxAcctID=0 
                                    set @lastmax=0
                                    set @i=1
                                    if @AcctCount=0   --没有帐套，啥事也不做                                 
	                                    return 
                                    else
	                                    begin
		                                    while @i <=@countSum
		                                    begin
			                                    SET  @maxSql= 'insert into #tmp_MaxAcct1 select TOP '+ cast(@i*50 as varchar(20)) + ' FAcctID  from #tmp_MaxAcct order by FAcctID '
			                                    exec(@maxSql)
			                                    select @MaxAcctID= max(FAcctID) from #tmp_MaxAcct1
			                                    set @i=@i+1
			                                    delete from  #tmp_MaxAcct1
			                                    set @AllActSql=''
			                                    select  @AllActSql=@AllActSql+'select FName from '+b.name+'..t_user where FUserID>=16394' + ' union all ' from AcctCommerce..T_AD_KDACCOUNT_GL a inner join master..Sysdatabases b on a.FDBName =b.name  where a.FDBType =1 and a.FAcctID<=@MaxAcctID and a.FAcctID > @lastmax
			                                    if @AllActSql<>'' 
				                                    begin  
				                                    select @AllActSql = left(@AllActSql,len(@AllActSql)-10)
				                                    if @AllActSql<>''
					                                    begin
					                                    exec ('insert ##tmp_Acct(FName) '+@AllActSql)
					                                    end
				                                    end 
			                                    set @lastmax=@MaxAcctID
		                                    END 
	                                    END 
                                    insert into AcctCommerce..T_AcctAllUser(FUserName,FUserAllCount) select FName,count(FName) from ##tmp_Acct group by FName 
                                    Drop Table ##tmp_Acct
                                    Drop Table #tmp_MaxAcct
                                    SET NOCOUNT OFF ";
                // In the script run here LEN ignores the trailing space of each ' union all '
                // separator, so cutting 10 characters removes the whole 11-character separator
                // left after the last database. The final GROUP BY stores, for each user name, how
                // many account databases contain it; with no accounts the procedure returns right
                // after the truncation, leaving T_AcctAllUser empty.
                dbrunner.ExecuteSQL(sql, false);
                return true;
            }
            catch (Exception er)
            {
                // Failures come back as the exception message; SynAdmin carries on after them.
                smsg = er.Message;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 生成用户所拥有的账套列表
        /// </summary>
        /// <param name="username">用户名</param>
        /// <returns>用户拥有的账套列表</returns>
        public bool AcctlistForUser(string username, out string retData)
        {
            try
            {
                // T_UserNotView holds, per user name, the account IDs that user is not to see; it
                // is read from the public database.
                string sql = "select FAcctIDStr from T_UserNotView where FUserName ='" + EscapeSqlLiteral(username) + "'";
                IDBRunner dbrunner = GetDBRunner(Acct_PUBDBNAME);
                DataTable dt = dbrunner.QueryToDataTable(sql);
                // With no row for the user every account of the current product instance,
                // Params["pid"], is marked 1, that is checked.
                if (dt.Rows.Count == 0)
                {
                    sql = "select 1 勾选,a.FAcctName 账套名称,a.FCompanyName 公司名称,a.FDescription 说明,a.FAcctID,a.FDBName,a.FAcctNumber from T_AD_KDACCOUNT_GL a inner join master..Sysdatabases b on a.FDBName =b.name   where a.FDBType =1 and a.FPID='" + Params["pid"] + "' order by FAcctID";
                }
                else
                {
                    // Otherwise the stored ID string goes through BuildAcctIdList, and accounts
                    // found in it get 0 through the left join while all others get 1; a stored
                    // value such as '(3,7)' leaves accounts 3 and 7 unchecked.
                    sql = @"select case when c.FAcctID is null then 1 else 0 end 勾选,a.FAcctName 账套名称,a.FCompanyName 公司名称,a.FDescription 说明,a.FAcctID,a.FDBName,a.FAcctNumber
                  from T_AD_KDACCOUNT_GL a inner join master..Sysdatabases b on a.FDBName =b.name 
                  left join (select FAcctID  from AcctCommerce..T_AD_KDACCOUNT_GL where FAcctID in " + BuildAcctIdList(dt.Rows[0]["FAcctIDStr"].ToString()) + @") c on a.FAcctID=c.FAcctID  where a.FDBType =1 and a.FPID='" + Params["pid"] + @"' order by a.FAcctID";
                }
                dt = dbrunner.QueryToDataTable(sql);
                List<AcctListItem> lstAccounts = new List<AcctListItem>();
                AcctListItem acctItem = null;
                // Each row becomes an AcctListItem; only the '勾选' text '1' counts as checked, and
                // FAcctID must parse as an int or the whole call fails with the exception message
                // in retData.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    acctItem = new AcctListItem();
                    if (dt.Rows[i]["勾选"].ToString() == "1")
                    {
                        acctItem.AcctChecked = true;
                    }
                    else
                    {
                        acctItem.AcctChecked = false;
                    }
                    acctItem.AcctName = dt.Rows[i]["账套名称"].ToString();
                    acctItem.AcctID = int.Parse(dt.Rows[i]["FAcctID"].ToString());
                    acctItem.AcctNumber = dt.Rows[i]["FAcctNumber"].ToString();
                    acctItem.Company = dt.Rows[i]["公司名称"].ToString();
                    lstAccounts.Add(acctItem);
                }
                // The list is returned as a JSON array; with no matching accounts that is an empty
                // array and the result is still true.
                retData = Newtonsoft.Json.JsonConvert.SerializeObject(lstAccounts);
                return true;
            }
            catch (Exception er)
            {
                // On failure retData carries the error text rather than JSON, so callers must
                // check the return value before parsing it.
                retData = er.Message;
                return false;
            }


        }

        /// <summary>
        /// 保存用户选择的账套信息
        /// </summary>
        /// <param name="username">用户名称</param>
        /// <param name="acctlist">账套信息</param>
        /// <returns>失败原因</returns>
        public bool SaveAcctUserList(string username, string acctlist, out string retdata)
        {
            try
            {
                string sql;
                // An empty list deletes the user's row, which AcctlistForUser then reads as every
                // account checked.
                if (acctlist == string.Empty)
                {
                    sql = @"Delete from t_UserNotView where FUserName='" + EscapeSqlLiteral(username) + "'";
                }
                else
                {
                    // Delete and insert go in one batch so the user keeps a single row; the list
                    // is stored as given and later parsed by BuildAcctIdList, so it must be
                    // comma-separated integers, optionally in parentheses or single quotes.
                    sql = @"Delete from t_UserNotView where FUserName='" + EscapeSqlLiteral(username) + @"'
                            insert into t_UserNotView(FUserName,FAcctIDStr) Values('" + EscapeSqlLiteral(username) + @"','" + EscapeSqlLiteral(acctlist) + @"')";
                }
                IDBRunner dbrunner = GetDBRunner(Acct_PUBDBNAME);
                // The result of ExecuteSQL is not checked; only an exception makes this method
                // return false.
                dbrunner.ExecuteSQL(sql, false);
                retdata = "";
                return true;
            }
            catch (Exception er)
            {
                retdata = er.Message;
                return false;
            }
        }
        /// <summary>
        /// 添加字段
        /// </summary>
        private bool AddFieldToAcctCommerce(out string smsg)
        {
            try
            {
                // Each statement first looks the column up in syscolumns and adds it only when
                // missing, so the method can run repeatedly on the same public database.
                string sql = @"if not exists(select 1 from syscolumns where name='FPID' and id=object_id('t_ad_KdAccount_gl'))
                                    alter table t_ad_KdAccount_gl add FPID varchar(50)  null ";
                IDBRunner dbrunner = GetDBRunner(Acct_PUBDBNAME);
                dbrunner.ExecuteSQL(sql, false);
                // FAutoBakSet and FAutoBakLog are added as non-null with an empty default, which
                // lets the ALTER succeed on a table that already has rows.
                sql = @"if not exists(Select * From syscolumns C inner Join sysobjects T On T.ID=C.ID And T.Name='t_ad_kdAccount_gl' And T.xtype='u' And C.Name='FAutoBakSet')
                                        alter table t_ad_kdAccount_gl add  FAutoBakSet Varchar(400) not null default('')";
                dbrunner.ExecuteSQL(sql, true);
                sql = @"if not exists(Select * From syscolumns C inner Join sysobjects T On T.ID=C.ID And T.Name='t_ad_kdAccount_gl' And T.xtype='u' And C.Name='FAutoBakLog')
                                        alter table t_ad_kdAccount_gl add  FAutoBakLog Varchar(400) not null default('')";
                dbrunner.ExecuteSQL(sql, true);
                sql = @"if not exists(Select * From syscolumns C inner Join sysobjects T On T.ID=C.ID And T.Name='t_ad_kdAccount_gl' And T.xtype='u' And C.Name='FAutoBakTime')
                                         alter table t_ad_kdAccount_gl add  FAutoBakTime smalldatetime  null default('')";
                dbrunner.ExecuteSQL(sql, true);
                smsg = "";
                return true;
            }
            catch
            {
                // Errors are swallowed: smsg stays empty and only the false result shows the
                // failure.
                smsg = "";
                return false;
            }

        }

        /// <summary>
        /// 增加账套用户
        /// </summary>
        /// <param name="userinfo">用户信息</param>
        /// <param name="sdbnum">账套编号</param>
        /// <param name="smsg">异常信息</param>
        /// <returns>是否成功</returns>
        public bool AddUserToLocal(string userinfo, string sdbnum, out string smsg)
        {
            smsg = "";
            try
            {
                // userinfo is a JSON array of UserManInfo; a JSON null yields no list, and the
                // method then returns true without touching the database.
                ObservableCollection<UserManInfo> objlist = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<UserManInfo>>(userinfo);
                //增加用户
                if (objlist != null)
                {
                    IDBRunner dbrunner = GetDBRunner(sdbnum);
                    UserManInfo obj = new UserManInfo();
                    string sql = string.Empty;
                    for (int i = 0; i < objlist.Count; i++)
                    {
                        obj = objlist[i];
                        // Entries with an empty user name are skipped.
                        if (!string.IsNullOrEmpty(obj.UserName))
                        {
                            // Admins go through SynAdmin, which also joins group 1 and rebuilds
                            // T_AcctAllUser; the first failing admin stops the loop and leaves
                            // users added before it in place.
                            if (obj.IsAdmin)
                            {
                                if (!SynAdmin(sdbnum, obj.UserName, obj.Password, true, out smsg))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Regular users get the same insert script as SynAdmin's add path,
                                // with FSID in a different column position, but join only group 0
                                // and raise their T_AcctAllUser count directly, without a rebuild.
                                sql = @"if not exists(select 1 from t_User where FName='" + EscapeSqlLiteral(obj.UserName) + @"')
                                                            begin
                                                                Declare @NewUserId int,@BegUserId int,@LastUserId int
                                                                Declare @GroupId int,@BaseGoupId int
                                                                Set @GroupId=0
                                                                Set @BegUserId=16395
                                                                Set @LastUserId=32767
                                                                if exists(select Max(FUserID) from t_User Where FUserID between  @BegUserId and @LastUserId )
                                                                    select @NewUserId=Max(FUserID)+1  from t_User Where FUserID between  @BegUserId and @LastUserId
                                                                else   
                                                                    Select @NewUserId=@BegUserID-1  

                                                                Select @NewUserId =IsNull(@NewUserId,@BegUserID)
                                                                INSERT INTO t_User (FAuthRight,FDescription,FEmpID,FForbidden,FHRUser,FName,FPrimaryGroup,FPwValidDay,FSafeMode,FSID,FSSOUsername,FUInValidDate,FUserID,FPwCreateDate)
                                                                VALUES(20,'',0,0,0,'" + EscapeSqlLiteral(obj.UserName) + "',0 ,0,0,'" + obj.Password.Replace("'", "''") + @"','',1900-01-01,@NewUserId,Getdate())
                                                                Insert into t_Group (FUserID, FGroupID) Values(@NewUserId,0)
                                                     
                                                                if object_id('AcctCommerce..T_AcctAllUser') is not null 
                                                                Begin 
                                                                    if exists(select FUserName from AcctCommerce..T_AcctAllUser where FUserName='" + EscapeSqlLiteral(obj.UserName) + @"')
                                                                     update AcctCommerce..T_AcctAllUser set FUserAllCount=FUserAllCount+1 where FUserName='" + EscapeSqlLiteral(obj.UserName) + @"'
                                                                    Else 
                                                                    insert AcctCommerce..T_AcctAllUser(FUserName,FUserAllCount) select '" + EscapeSqlLiteral(obj.UserName) + @"',1
                                                                END

                                                                insert t_UserMenuStore( FUserID, FAppType, FKISSubID, FKISIndex, FShowCaption, ForderIndex, FDetailFuncType, FDoFuncMnuParam, FClickCount)  
                                                                select @NewUserId, FAppType, FKISSubID, FKISIndex, FShowCaption, ForderIndex, FDetailFuncType, FDoFuncMnuParam, '0' from t_UserMenuStore where FUserID=0

                                                                declare @accessid varchar(10)
                                                                Select @accessid=isnull(FValue,'1') from t_SystemProfile where FCategory='BOS' and FKey='MaxAccessUUID' 

                                                                Update t_User Set FAccessUUID=cast(@accessid as int)+1 where FUserID=@NewUserId
                                                                Update t_SystemProfile Set FValue=cast(@accessid as int)+1 where FCategory='BOS' and FKey='MaxAccessUUID'


                                                                 Update t_User Set FUserTypeID=0 where FUserID=@NewUserId
                                                            end
                                                            ";
                                // The result is not checked; an existing name makes the script do
                                // nothing.
                                dbrunner.ExecuteSQL(sql, false);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception er)
            {
                smsg = er.Message;
                return false;
            }

        }
        /// <summary>
        /// 压缩账套(带日志)
        /// </summary>
        /// <param name="sdbnum">账套编号</param>
        /// <param name="smsg">输出信息</param>
        /// <returns>是否成功</returns>
        public bool ShrinkDB(string sdbnum, out string smsg)
        {
            try
            {
                // The runner is opened on the account's own database; the USE statements below
                // switch databases inside the batch.
                IDBRunner dbrunner = GetDBRunner(sdbnum);
                //获取SQL版本
                string sqlver = string.Format("Select @@version as ver");
                DataTable dtDBVer = dbrunner.QueryToDataTable(sqlver);
                int sindex = 0;
                int eindex = 0;
                string sendstr = null;
                bool IsSqlserver2008 = false;
                for (int i = 0; i < dtDBVer.Rows.Count; i++)
                {
                    // The major version is the text of @@version between the first '-' and the
                    // first '.', with spaces removed: a line like 'SQL Server ... - 10.50.1600.1
                    // ...' yields '10'. Versions of 10 or higher take the recovery-model path.
                    sindex = dtDBVer.Rows[i]["ver"].ToString().IndexOf("-") + 1;
                    eindex = dtDBVer.Rows[i]["ver"].ToString().IndexOf(".");
                    sendstr = dtDBVer.Rows[i]["ver"].ToString().Substring(sindex, eindex - sindex).Replace(" ", "");
                    if (int.Parse(sendstr) >= 10)
                    {
                        IsSqlserver2008 = true;
                    }
                }
                string sql = string.Empty;
                // The recovery model is set to simple, DBCC SHRINKFILE shrinks the log file with
                // the logical name KIC10_log toward 5 MB, and full recovery is then set again; {0}
                // is the bracket-quoted account number, used both in ALTER DATABASE and in USE.
                string sqlrightStr = @"use master 
                                    alter database {0} set RECOVERY simple
                                    use {0} 
                                    DBCC SHRINKFILE (KIC10_log, 5)
                                    use master 
                                    alter database {0} set RECOVERY full";
                if (IsSqlserver2008)
                {
                    sql = string.Format(sqlrightStr, QuoteSqlName(sdbnum));
                }
                else
                {
                    // Below major version 10 the log is truncated with BACKUP LOG ... WITH NO_LOG
                    // instead.
                    sql = "backup log " + QuoteSqlName(sdbnum) + " with no_log";
                }
                dbrunner.ExecuteSQLWithoutTimeOut(sql, false);
                smsg = "";
                return true;
            }
            catch (Exception er)
            {
                smsg = er.Message;
                return false;
            }
        }


        /// <summary>
        /// 读取脚本文件，并执行
        /// </summary>
        /// <param name="sfile">sql脚本路径</param>
        /// <param name="sdbnum">账套编号</param>
        /// <param name="smsg">异常消息</param>
        /// <returns>是否成功</returns>
        public bool ExecSQL(string sfile, string sdbnum, out string smsg)
        {
            smsg = "";
            try
            {
                // The script is read as GB2312 text, line by line, and split into batches on lines
                // that read GO after trimming, in any letter case.
                StreamReader sr = new StreamReader(sfile, Encoding.GetEncoding("gb2312"));
                string sStr = string.Empty;
                string sql = string.Empty;
                IDBRunner dbrunner = GetDBRunner(sdbnum);
                while (!sr.EndOfStream)
                {
                    sStr = sr.ReadLine();
                    // A GO line is never sent itself; it sends the lines gathered so far as one
                    // batch and starts a new one.
                    if (sStr.ToUpper().Trim() == "GO")
                    {
                        sStr = string.Format("");
                        // A failing batch stops the run and replaces the accumulated log with a
                        // fixed error text; batches already executed stay applied.
                        if (!dbrunner.ExecuteSQL(sql, true))
                        {
                            smsg = "执行脚本出错";
                            return false;
                        }
                        else
                        {
                            // On success the batch text and a success note are appended to smsg,
                            // so smsg grows into a log of every batch run.
                            sStr = smsg + sql + "\r\n语句成功执行\r\n                                ";
                            smsg = sStr;
                        }
                        sql = "";
                        continue;
                    }
                    else
                    {
                        sql = sql + "\r\n" + sStr;
                    }
                }
                sr.Close();
                // Text after the last GO, or a whole script without any GO, runs as a final batch
                // when it is not blank.
                if (sql.Trim() != "")
                {
                    if (!dbrunner.ExecuteSQL(sql, true))
                    {
                        smsg = "执行脚本出错";
                        return false;
                    }
                    smsg = smsg + sql + "\r\n语句成功执行\r\n                                ";
                }
                return true;
            }
            catch (Exception er)
            {
                // On an exception the message is appended to the log of batches already run, so
                // smsg shows how far the script got.
                smsg = smsg + er.Message;
                return false;
            }
        }
        /// <summary>
        /// 升级数据库之前执行
        /// </summary>
        /// <param name="sdbnum">帐套号码</param>
        /// <param name="sdbver">新帐套版本</param>
        /// <param name="smsg">提示信息</param>
        /// <returns>是否成功</returns>
        public bool BeforeUpgradeDB(string sdbid, string sdbnum, string sdbver, out string smsg)
        {
            try
            {
                smsg = string.Empty;
                string sip = Dns.GetHostName();
                // Any leftover <account number>.dat file in the private install folder is deleted
                // before the checks.
                string spath = GetInstallPath(COM_INSTALL_DIR.CID_PRIVATE);
                string sfile = spath + @"\" + sdbnum + @".dat";
                if (File.Exists(sfile))
                {
                    File.Delete(sfile);
                }
                // Version and service pack come from the account's system profile; the
                // service-pack name from GetAcctType picks the 'ServicePack_<name>' section of
                // SQLSRV\PitchUpt.lst, whose Version key is the highest version available.
                string paChkver = GetSystemProfile(sdbnum, "base", "version");
                string paChkspk = GetSystemProfile(sdbnum, "base", "ServicePack");
                string sLstFn = spath + @"\SQLSRV\PitchUpt.lst";
                string paSPNm = GetAcctType(paChkspk, sdbnum, sLstFn);
                string srvMaxver = GFunction.ReadValue("ServicePack_" + paSPNm, "Version", sLstFn);
                // sdbver is compared with that version as text by string.Compare; when it is equal
                // or higher the method returns false with a no-upgrade-needed message, so false
                // here does not mean an error.
                if (string.Compare(sdbver, srvMaxver) >= 0)
                {
                    smsg = "该账套已经为最新版本，不需要升级。";
                    return false;
                }
                // An empty CompanyType becomes -100; only 1 and -100 pass, other numbers are
                // rejected as administrative-institution accounts, and a non-numeric value throws
                // and returns its message.
                string iType = GetSystemProfile(sdbnum, "General", "CompanyType");
                if (string.IsNullOrEmpty(iType))
                {
                    iType = "-100";
                }
                if (int.Parse(iType) != 1 && iType != "-100")
                {
                    smsg = "该账套为行政事业账套，当前版本产品不支持，不能升级";
                    return false;
                }
                return true;
            }
            catch (Exception er)
            {
                smsg = er.Message;
                return false;
            }
        }

        /// <summary>
        /// 升级帐套数据库
        /// </summary>
        /// <param name="sdbid">帐套ID</param>
        /// <param name="sdbnum">帐套编号</param>
        /// <param name="sdbver">帐套版本</param>
        /// <param name="bkWorker">进度报告</param>
        /// <returns></returns>
        public bool UpgradeAcct(string sdbid, string sdbnum, string sdbver, BackgroundWorker bkWorker, out string smsg)
        {
            try
            {
                smsg = string.Empty;
                int piSqlCnt = 0;
                // Reads the same profile values and PitchUpt.lst as BeforeUpgradeDB, plus the base
                // version from the pfDBVersion section.
                string paChkver = GetSystemProfile(sdbnum, "base", "Version");
                string paChkspk = GetSystemProfile(sdbnum, "base", "ServicePack");
                string sLstFn = GetInstallPath(COM_INSTALL_DIR.CID_PRIVATE) + @"\SQLSRV\PitchUpt.lst";
                string paSPNm = GetAcctType(paChkspk, sdbnum, sLstFn);

                string sip = Dns.GetHostName();

                string srvBasever = GFunction.ReadValue("pfDBVersion", "Version", sLstFn);
                string srvMaxver = GFunction.ReadValue("ServicePack_" + paSPNm, "Version", sLstFn);
                // The Type1 key maps a version to a section whose SqlCount says how many upgrade
                // scripts that type includes; it is looked up for both the target version and the
                // account's current service pack.
                string paAcctType = GFunction.ReadValue(srvMaxver, "Type1", sLstFn);
                string paChkType = GFunction.ReadValue(paChkspk, "Type1", sLstFn);

                // Scripts are only counted when the account's version is at least '1.0' and its
                // service pack is below the target, both compared as text. The count to run is the
                // target SqlCount minus the current SqlCount, an empty current count meaning 0: 12
                // and 8 give 4.
                if (string.Compare(paChkver, "1.0") >= 0 && string.Compare(paChkspk, srvMaxver) < 0)
                {
                    paChkType = GFunction.ReadValue(paChkspk, "Type1", sLstFn);
                    string iDefCnt = GFunction.ReadValue(paChkType, "SqlCount", sLstFn);
                    piSqlCnt = string.IsNullOrEmpty(iDefCnt) ? 0 : int.Parse(iDefCnt);
                    piSqlCnt = int.Parse(GFunction.ReadValue(paAcctType, "SqlCount", sLstFn)) - piSqlCnt;
                }

                // Nothing to run: when sdbver already equals the target only a message is set,
                // otherwise the registered FVersion in T_AD_KDACCOUNT_GL is raised to the target.
                // Both cases return false, and smsg tells them apart.
                if (piSqlCnt <= 0)
                {
                    if (string.Compare(sdbver, srvMaxver) == 0)
                    {
                        smsg = "该账套已经为最新版本，不需要再升级";
                    }
                    else
                    {
                        string sql = @"UPDATE T_AD_KDACCOUNT_GL Set FVersion ='" + srvMaxver + "' Where FAcctNumber = '" + EscapeSqlLiteral(sdbnum) + "'";
                        IDBRunner dbaserun = GetDBRunner(Acct_PUBDBNAME);
                        dbaserun.ExecuteSQL(sql, true);
                        smsg = "该账套已经为最新版本，但注册版本信息较低，已经更新。";
                    }
                    return false;
                }

                // Progress is reported only while no cancellation is pending; 1 marks the start
                // and 100 the end.
                if (!bkWorker.CancellationPending)
                {
                    bkWorker.ReportProgress(1);
                }
                // UpgradeDB runs piSqlCnt scripts from the list file; only on success do the
                // data-difference step, the ServicePack profile update, the registered version
                // update and the log entry follow, in that order, and the first two can stop the
                // upgrade with their message.
                if (UpgradeDB(sdbnum, sLstFn, piSqlCnt, bkWorker, out smsg))
                {
                    if (!UpdateDataDiffer(sdbnum, false, false, srvMaxver, sdbver, 0, 0, bkWorker, out smsg))
                    {
                        return false;
                    }
                    if (!SetSystemProfile(sdbnum, "Base", "ServicePack", srvMaxver, out smsg))
                    {
                        return false;
                    }
                    string sql1 = @"UPDATE T_AD_KDACCOUNT_GL Set FVersion ='" + srvMaxver + "' Where FAcctNumber = '" + EscapeSqlLiteral(sdbnum) + "'";
                    IDBRunner dbaserun1 = GetDBRunner(Acct_PUBDBNAME);
                    dbaserun1.ExecuteSQL(sql1, true);
                    // The log row records the upgrade as operation type 3 with the local time
                    // formatted as yyyy-MM-dd HH:mm:ss.
                    sql1 = string.Format(@"
                        insert into t_ad_kdAccount_Log(FAcctNumber,FVersion,FOperateTime,FOperateTypeID,FOperateTypeName) 
                        values ('{0}','{1}','{2}',3,'升级')", EscapeSqlLiteral(sdbnum), srvMaxver, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dbaserun1.ExecuteSQL(sql1, true);
                    if (!bkWorker.CancellationPending)
                    {
                        bkWorker.ReportProgress(100);
                    }
                    return true;
                }

                // UpgradeDB returned false; smsg holds its message.
                return false;
            }
            catch (Exception er)
            {
                smsg = er.Message;
                return false;
            }
        }
        #endregion

        #region 备份账套
        /// <summary>
        /// Appends a GB2312 block of 'label:value' lines describing an account backup to the given
        /// file, which FileMode.Append creates when missing; repeated calls stack blocks, each
        /// ended by an empty line. Values are written as given, product fields come from Params and
        /// the server version from GetSqlServerVersion.
        /// </summary>
        private bool WriteDBBFile(string dbbFullnmae, string acctName, string acctNum, string dbMainFile, string dbLogFile, string acctVer, string backTime, string acctSize, out string smsg)
        {
            try
            {
                using (FileStream oFileStream = new FileStream(dbbFullnmae, FileMode.Append))
                {
                    // Closing the writer flushes its buffer; disposing only the FileStream through
                    // the using block would drop lines still held in the writer.
                    StreamWriter streamWriter = new StreamWriter(oFileStream, Encoding.GetEncoding("gb2312"));
                    streamWriter.WriteLine("账套名称:" + acctName);
                    streamWriter.WriteLine("数据库实体:" + acctNum);
                    streamWriter.WriteLine("数据库文件名:" + dbMainFile);
                    streamWriter.WriteLine("数据库日志文件名:" + dbLogFile);
                    streamWriter.WriteLine("域名:");
                    streamWriter.WriteLine("备份时间:" + backTime);
                    streamWriter.WriteLine("账套版本:" + acctVer);
                    streamWriter.WriteLine("完全备份");
                    streamWriter.WriteLine("数据库类型:Microsoft SQL Ser");
                    streamWriter.WriteLine("软件子版本:" + AppType);
                    streamWriter.WriteLine("行业类型版本:0");
                    // GetSqlServerVersion queries the server here, so a connection failure is also
                    // caught below and returned in smsg.
                    streamWriter.WriteLine("SqlServer版本:" + GetSqlServerVersion());
                    streamWriter.WriteLine("产品版本号:" + Params["prover"]);
                    streamWriter.WriteLine("产品ID:" + Params["productid"]);
                    streamWriter.WriteLine("产品实例ID:" + Params["pid"]);
                    streamWriter.WriteLine("用户ID:" + Params["uid"]);
                    streamWriter.WriteLine("账套大小(MB):" + acctSize);
                    streamWriter.WriteLine("");
                    streamWriter.Close();
                    oFileStream.Close();
                }
                smsg = "";
                return true;
            }
            catch (Exception er)
            {
                smsg = er.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads SERVERPROPERTY('productversion'), a dotted major.minor.build.revision text,
        /// through a runner opened with an empty database name; returns an empty string when no row
        /// comes back and lets exceptions reach the caller.
        /// </summary>
        private string GetSqlServerVersion()
        {
            IDBRunner dbrunner = GetDBRunner("");
            string sql = @"select serverproperty('productversion') as sqlVersion";
            DataTable dt = dbrunner.QueryToDataTable(sql);
            string sver = string.Empty;
            if (dt.Rows.Count > 0)
            {
                sver = dt.Rows[0]["sqlVersion"].ToString();
            }
            return sver;
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: it's becomes
        /// it''s. Null becomes an empty string; callers still add the surrounding quotes.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket, so a]b becomes [a]]b];
        /// null gives [].
        /// </summary>
        private static string QuoteSqlName(string value)
        {
            return "[" + (value ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Turns a stored account ID list into an IN list of integers. Outer parentheses and spaces
        /// are trimmed, empty items dropped, and each item loses spaces and single quotes before
        /// int.Parse: "(3, '7',12)" becomes (3,7,12). An item that is not an integer throws, so the
        /// returned text holds only digits, minus signs, commas and the two parentheses.
        /// </summary>
        private static string BuildAcctIdList(string value)
        {
            List<int> ids = new List<int>();
            string[] items = (value ?? "").Trim().Trim('(', ')').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in items)
            {
                ids.Add(int.Parse(item.Trim().Trim('\'')));
            }
            return "(" + string.Join(",", ids) + ")";
        }
    }
}
