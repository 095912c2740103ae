/*
 * Manages SQL Server account databases: backup, cloud-disk upload, restore and deletion. A backup
 * writes a .bak and a .dbb info file, then zips both into an .ADF archive, either for local use
 * (BackupDB) or for cloud-disk upload (UpgradeCloudDiskAcct). For an upload,
 * SetCloudDiskAcctAplication first records a row in t_CDUpLoadAcctInfo, then
 * SetCloudDiskAcctPutFile is called once per chunk to send that piece and advance the row's FNum
 * and FStatus. RecoverDB restores a .bak using its sibling .dbb and registers the database in the
 * master and AcctCommerce account tables, and DeleteDB drops databases and removes those
 * registrations. Database work goes through GetDBRunner, and install paths come from a registry
 * key chosen by OS bitness and cached in m_regPathValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
	public partial class AcctManagerDBDal : IAcctManagerDBDal
	{
		/// <summary>
		/// Each call builds a new runner. An empty account number gives a server-level runner, used
		/// for existence checks, backup, restore and deletes. A database name gives a runner whose
		/// unqualified queries run inside that database.
		/// </summary>
		internal IDBRunner GetDBRunner(string acctnum)
		{
			return new SqlServRunner(acctnum);
		}

		/// <summary>
		/// 金蝶云盘备份账套
		/// </summary>
		/// <param name="totalPath">备份总目录</param>
		/// <param name="backFileName">备份文件名称</param>
		/// <param name="dateTimeDir">备份日期目录</param>
		/// <param name="sourceDB">账套代码</param>
		/// <param name="sourceDBName">账套名称</param>
		/// <param name="bTip">操作提示 成功或失败</param>
		/// <param name="smsg">备份返回信息</param>
		/// <returns></returns>
		public string UpgradeCloudDiskAcct(string totalPath, string backFileName, string dateTimeDir,
			string sourceDB, string sourceDBName, out bool bTip, out string smsg)
		{
			// Every failure path, including any exception, sets bTip false, fills smsg and returns
			// an empty string; only complete success returns the .ADF path.
			try
			{
				GFunction.WriteAcctLog("准备压缩");

				// Server-level runner, since the source database's existence and backup are
				// handled from outside it.
				IDBRunner SqlServRunner = GetDBRunner("");

				bool bRet = SqlServRunner.ExistsDataBase(sourceDB);
				if (!bRet)
				{
					smsg = "当前账套不存在或格式有误，无法备份上传。";
					bTip = false;
					return "";
				}
				GFunction.WriteAcctLog("开始备份");
				//备份总目录
				string sBakTotalPath = totalPath + "\\BackUpCloudDiskAcct\\" + dateTimeDir;
				// The first three characters are taken as the drive root and compared with
				// DriveInfo.Name, e.g. "D:\Data\..." gives "D:\". If no drive matches, free space
				// stays 0 and the size check below stops the backup; a path shorter than three
				// characters throws and lands in the catch.
				string sDisk = sBakTotalPath.Substring(0, 3);
				if (!Directory.Exists(sBakTotalPath))
				{
					GFunction.CreateDirectory(sBakTotalPath);
				}

				//取得备份目录所在磁盘的剩余空间
				DriveInfo[] allDrives = DriveInfo.GetDrives();
				long sizeTotal = 0;
				foreach (DriveInfo d in allDrives)
				{
					if (d.Name == sDisk)
					{
						sizeTotal = d.TotalFreeSpace;
					}
				}
				// Free bytes are turned into whole MiB by integer division, e.g. 400 MiB free
				// gives 400 < 500, so the method returns before any file is written.
				if ((sizeTotal / (1024 * 1024)) < 500)
				{
					GFunction.WriteAcctLog(sDisk + "剩余磁盘空间不足" + sizeTotal + ",请清理空间后再进行备份！");
					smsg = sDisk + "剩余磁盘空间不足,请清理空间后再进行备份！";
					bTip = false;
					return "";
				}

				//以下代码为了解决权限问题，在C盘中创建账套备份文件夹时会弹出白色窗口，闪退
				DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(sBakTotalPath));
				DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
				//为Everyone User添加Full权
				dirSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
				//为Users添加Full权限
				dirSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));
				dirInfo.SetAccessControl(dirSecurity);

				//临时文件
				string backupPath = sBakTotalPath + backFileName + ".bak";
				//账套信息文件
				string bakInfoPath = sBakTotalPath + backFileName + ".dbb";
				//账套压缩文件路径
				string zipPath = sBakTotalPath + backFileName + ".ADF";

				// The three output names are built by appending straight to sBakTotalPath with no
				// separator, so the files land inside the dated folder only when dateTimeDir ends
				// with a separator. On backup failure all three possible outputs are removed, and
				// the runner's message is appended to the user text.
				bRet = SqlServRunner.BackupDataBase(sourceDB, backupPath, out smsg);
				if (!bRet)
				{
					DeleteFile(backupPath);
					DeleteFile(bakInfoPath);
					DeleteFile(zipPath);
					smsg = "备份账套失败，无法备份上传。请检查金蝶KIS云·商贸版的安装目录是否有Everyone用户、Users用户的完全控制权限，如没有，请授权后重试！ " + smsg;
					bTip = false;
					return "";
				}

				// Timestamp taken after the .bak exists; it goes into the .dbb and marks when this
				// backup finished.
				string backupDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

				// The runner is re-created bound to sourceDB so that sysfiles is read from the
				// source database. Row 0 by fileid goes to sLogname and row 1 to sdataname; a null
				// table or fewer than two rows leaves both empty in the .dbb.
				string sSql = "select name from sysfiles  order by fileid";
				SqlServRunner = null;
				SqlServRunner = GetDBRunner(sourceDB);
				DataTable dataTable = SqlServRunner.QueryToDataTable(sSql.ToString());

				string sdataname = "";
				string sLogname = "";
				if (!(dataTable == null || dataTable.Rows.Count < 2))
				{
					sLogname = dataTable.Rows[0]["name"].ToString();
					sdataname = dataTable.Rows[1]["name"].ToString();
				}
				string servicepack = "";
				// ServicePack is read from the source database's t_SystemProfile and stays empty
				// when the key is absent.
				sSql = "Select FValue from t_SystemProfile where FCategory='base' and fkey='ServicePack'";
				dataTable = null;
				dataTable = SqlServRunner.QueryToDataTable(sSql);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					servicepack = dataTable.Rows[0]["FValue"].ToString();
				}

				// The size and info file are written before zipping, because ZipBakFile packs the
				// .dbb alongside the .bak. On failure only .bak and .dbb exist, so only those are
				// removed.
				string dbSize = GetAcctSize(SqlServRunner);
				bRet = WriteDBBFile(bakInfoPath, sourceDBName, sourceDB, sLogname, sdataname, servicepack, backupDate, dbSize, out smsg);
				if (!bRet)
				{
					if (File.Exists(backupPath))
					{
						DeleteFile(backupPath);
					}
					if (File.Exists(bakInfoPath))
					{
						DeleteFile(bakInfoPath);
					}
					smsg = "账套信息文件写入出错，备份账套失败，无法备份上传。";
					bTip = false;
					return "";
				}

				//压缩备份文件
				bRet = GFunction.ZipBakFile(bakInfoPath, backupPath, zipPath, out smsg);
				if (bRet)
				{
					DeleteFile(backupPath);
					DeleteFile(bakInfoPath);
					smsg = "";
					bTip = true;
					return zipPath;
				}
				else
				{
					if (File.Exists(backupPath))
					{
						DeleteFile(backupPath);
					}
					if (File.Exists(bakInfoPath))
					{
						DeleteFile(bakInfoPath);
					}
					smsg = "账套备份文件压缩过程失败，无法备份上传。";
					bTip = false;
					return "";
				}
			}
			catch (Exception e)
			{
				smsg = "压缩备份失败：" + e.Message;
				bTip = false;
				return "";
			}
		}

		/// <summary>
		/// 设置账套云盘备份文件的申请记录表
		/// </summary>
		/// <param name="para"></param>
		/// <param name="iUpID">上传记录ID</param>
		/// <param name="bTip">操作提示 成功或失败</param>
		/// <param name="smsg">备份返回信息</param>
		/// <returns></returns>
		public string SetCloudDiskAcctAplication(Dictionary<string, string> para, out string iUpID, out bool bTip, out string smsg)
		{
			// Defaults mean any early exit reports failure with upload id "0" unless the insert
			// below runs.
			bTip = false;
			iUpID = "0";
			smsg = "";
			try
			{
				string allnum = para["allnum"];

				IDictionary<string, string> applySliceParams = new Dictionary<string, string>();
				applySliceParams.Add("md5", para["md5"]);
				//这里传入刚刚获取的access_token
				applySliceParams.Add("access_token", para["token"]);
				applySliceParams.Add("size", para["size"]);
				applySliceParams.Add("chunk_size", para["chunksize"]);
				applySliceParams.Add("name", para["filename"] + ".ADF");
				applySliceParams.Add("folder", para["folder"]);

				StringBuilder sb = new StringBuilder();
				// The next FID is the current maximum plus one, with an empty table counting as 1.
				// For example, an empty table gives 2, and a highest FID of 7 gives 8.
				sb.Append("select isnull(MAX(FID),1)+1 as FMaxID from t_CDUpLoadAcctInfo ");
				IDBRunner dbr = GetDBRunner(para["acctnum"]);
				DataTable dt = dbr.QueryToDataTable(sb.ToString());
				if (dt.Rows.Count > 0)
				{
					iUpID = dt.Rows[0]["FMaxID"].ToString();
					sb = new StringBuilder();
					sb.Append("insert into t_CDUpLoadAcctInfo(FID,FAcctID,FAcctName,FFileLength,FFileMd5,FFileName,FLocalPath,FLocalSavePath,FfolderID,FChunkSize,FTransID,FNum,FAllNum,FStatus) ");
					// A new row starts with FNum 0, blank FTransID and FStatus 1, and FAllNum
					// holds the total chunk count. SetCloudDiskAcctPutFile later updates this row
					// by FID, so the iUpID returned here must be passed back as "fid".
					sb.Append("values(" + iUpID + ",'" + SqlText(para["acctid"]) + "','" + SqlText(para["acctnum"]) + "','" + SqlText(para["size"]) + "','" + SqlText(para["md5"]) + "','" + SqlText(para["filename"]) + "','" + SqlText(para["path"]) + "','" + SqlText(para["savepath"]) + "','" + SqlText(para["folder"]) + "','" + SqlText(para["chunksize"]) + "','',0,'" + SqlText(allnum) + "',1) ");
					dbr.ExecuteSQL(sb.ToString(), false);
					bTip = true;
				}
				else
				{
					smsg = "云盘访问异常，云盘备份失败，请稍后再试！";
				}
			}
			catch (Exception ex)
			{
				smsg = ex.Message;
			}
			// Always returns an empty string; the outcome is carried only by bTip, iUpID and smsg.
			return "";
		}
		/// <summary>
		/// 进行账套文件的备份
		/// </summary>
		/// <param name="para">索引ID,access_token,文件位置,client_ip,folder_id</param>
		/// <param name="strTid"></param>
		/// <param name="secret"></param>
		/// <param name="bTip">操作提示 成功或失败</param>
		/// <param name="smsg">备份返回信息</param>
		/// <returns></returns>
		public Dictionary<string, string> SetCloudDiskAcctPutFile(Dictionary<string, string> para
			, string strTid, string secret, out bool bTip, out string smsg)
		{
			// bTip starts true; each failure path sets it false and returns null instead of a
			// dictionary.
			smsg = "";
			bTip = true;
			try
			{
				// int.Parse throws on a missing, non-numeric or out-of-int-range value, for
				// example a size above 2147483647. The catch then reports the generic cloud error
				// and returns null.
				int index = int.Parse(para["fid"]);   //本地生成的索引ID
				string access_token = para["access_token"];
				int chunk_size = int.Parse(para["chunksize"]);
				int fileLen = int.Parse(para["size"]);
				int allnum = int.Parse(para["allnum"]);
				int chunknum = int.Parse(para["num"]);
				string fAccName = para["acctnum"];

				string uploadUrl = para["upload_url"];
				string strmsg = string.Empty;
				string strMsg2 = string.Empty;
				// With no token supplied, one is fetched through InitiaOrgParam and
				// GetKDCloudOrgToken. Passing back the token returned in InitiaDic on later chunks
				// skips this fetch.
				if (string.IsNullOrEmpty(access_token))
				{
					#region 获取Token
					Dictionary<string, string> Param = InitiaOrgParam(strTid, secret);
					#region  获取token
					access_token = GetKDCloudOrgToken(Param, out strmsg, out strMsg2);
					if (string.IsNullOrEmpty(access_token))
					{
						bTip = false;
						smsg = "云盘访问异常，云盘备份失败，请稍后再试！";
						WriteKisLog(smsg + strmsg);
						return null;
					}
					#endregion
					#endregion
				}

				// strmsg is cleared so that a log entry written later holds only the upload step's
				// message, not the token step's.
				strmsg = string.Empty;
				//上传URL
				#region 上传URL
				Dictionary<string, string> applySliceParams1 = new Dictionary<string, string>();
				// The upload URL is requested only when the caller has none. An empty "number" in
				// the reply counts as failure, and the returned upload_url is reused for every
				// later chunk.
				if (string.IsNullOrEmpty(uploadUrl))
				{
					#region 获取uploadUrl

					applySliceParams1.Add("access_token", access_token);
					applySliceParams1.Add("uid", para["uid"]);
					applySliceParams1.Add("client_ip", para["client_ip"]);
					applySliceParams1.Add("folder_id", para["folder_id"]);
					applySliceParams1.Add("size", para["size"]);
					applySliceParams1.Add("md5", para["md5"]);
					applySliceParams1.Add("name", para["name"]);

					Dictionary<string, string> retValue = GetKDCloudchunkNumber(applySliceParams1, out strmsg);
					if (retValue["number"] == "")
					{
						bTip = false;
						smsg = "账套上传云盘过程中出现错误，无法备份上传。";
						WriteKisLog(smsg + strmsg);
						return null;
					}
					uploadUrl = retValue["upload_url"];
					#endregion
				}
				#endregion

				applySliceParams1 = new Dictionary<string, string>();
				applySliceParams1.Add("number", chunknum.ToString());
				// Status "2" marks the final chunk (num equals allnum) and "1" any other. For
				// example, with allnum 5, chunks 1–4 send "1" and chunk 5 sends "2".
				applySliceParams1.Add("status", chunknum == allnum ? "2" : "1");
				applySliceParams1.Add("newfile", para["path"]);

				// After a successful piece, FNum is set to this chunk's number. On the last chunk
				// the {0} placeholder also adds FStatus = 2; otherwise it is replaced with
				// nothing.
				if (KDrivePutPartFile(uploadUrl, applySliceParams1, chunk_size, fileLen, out strmsg))
				{
					string maySql = "update t_CDUpLoadAcctInfo set FNum = " + chunknum + "{0} where FID = " + index;
					if (chunknum == allnum)
					{
						maySql = string.Format(maySql, ",FStatus = 2 ");
					}
					else
					{
						maySql = string.Format(maySql, "");
					}
					IDBRunner dbr = GetDBRunner(fAccName);
					dbr.ExecuteSQL(maySql, false);
					return InitiaDic(access_token, uploadUrl);
				}
				else
				{
					// A failed piece sets the row's FStatus to 4 and does not change FNum.
					string maySql = "update t_CDUpLoadAcctInfo set  FStatus = 4  where FID = " + index;
					IDBRunner dbr = GetDBRunner(fAccName);
					dbr.ExecuteSQL(maySql, false);
					bTip = false;
					smsg = "账套上传云盘过程中出现错误，无法备份上传。";
					WriteKisLog(smsg + strmsg);
					return null;
				}

			}
			catch (Exception ex)
			{
				smsg = "云盘访问异常，云盘备份失败，请稍后再试！";
				bTip = false;
				WriteKisLog(smsg + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Returns keys "token" and "upload_url", while the inbound dictionary is read as
		/// "access_token" and "upload_url", so the caller maps "token" back to "access_token" for
		/// the next chunk.
		/// </summary>
		private Dictionary<string, string> InitiaDic(string token, string uploadUrl)
		{
			Dictionary<string, string> disc = new Dictionary<string, string>();
			disc.Add("token", token);
			disc.Add("upload_url", uploadUrl);
			return disc;
		}


		/// <summary>
		/// 更新账套最近一次备份到云盘的时间
		/// </summary>
		/// <param name="acctNum">账套代码</param>
		public void UpdateKDCloudDiskBakDate(string acctNum)
		{
			try
			{
				// Records the current time as FBackupTime in Acctctl.dbo.t_ad_kdAccount_gl. Every
				// exception is swallowed, so a failed update is silent to the caller.
				string backupDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				string strSqlBack = string.Format("update Acctctl.dbo.t_ad_kdAccount_gl set FBackupTime = '{0}' Where FAcctNumber = '{1}'", backupDate, SqlText(acctNum));
				IDBRunner sqlRunner = GetDBRunner(acctNum);
				sqlRunner.ExecuteSQL(strSqlBack, true);
			}
			catch
			{
			}
		}


		/// <summary>
		/// RecoverDB reads Params["pid"], so that key must be set before a restore. Without it, the
		/// lookup's exception is caught and returned as smsg.
		/// </summary>
		public Dictionary<string, string> Params
		{
			get
			{
				return k;
			}
			set
			{
				k = value;
			}
		}

		/// <summary>
		/// Filled on the first GetRegPath call and reused afterwards.
		/// </summary>
		private string m_regPathValue = string.Empty;
		/// <summary>
		/// Written as FEdition when RecoverDB registers a restored account.
		/// </summary>
		private int AppType = 4;

		public AcctManagerDBDal()
		{
			Params = new Dictionary<string, string>();
		}

		#region 数据库操作
		/// <summary>
		/// 数据库初始化,返回失败原因
		/// </summary>
		internal void Init()
		{
			// Loads the new-account template data and log files whose names embed the server
			// version string returned by GetVersion. The files are read from the registry install
			// path plus \AcctData\.
			string smsg = "";
			try
			{
				IDBRunner runner = GetDBRunner("");
				string fileDir = GetRegInstallPath() + "\\AcctData\\";
				string version = runner.GetVersion();
				GAcctManagerCommon.NewAcctDataByte = File.ReadAllBytes(fileDir + string.Format("AcctData{0}_Data.Dat", version));
				GAcctManagerCommon.NewAcctLogByte = File.ReadAllBytes(fileDir + string.Format("AcctData{0}_Log.Dat", version));
			}
			catch (Exception e)
			{
				// Any read failure nulls the data bytes, so the check below throws with the caught
				// message even when only the log file failed.
				GAcctManagerCommon.NewAcctDataByte = null;
				smsg = e.Message;
			}
			if (GAcctManagerCommon.NewAcctDataByte == null)
				throw new Exception("账套模板文件不存在或文件读取错误。" + smsg);
		}
		#endregion


		/// <summary>
		/// The registry path gains a WOW6432Node segment on a 64-bit OS and none otherwise, and is
		/// built only once per instance.
		/// </summary>
		private string GetRegPath()
		{
			if (string.IsNullOrEmpty(m_regPathValue))
			{
				string regPath = @"SOFTWARE\{0}Kingdee\COMMERCE\Lean\";
				m_regPathValue = Environment.Is64BitOperatingSystem ?
					string.Format(regPath, @"WOW6432Node\") : string.Format(regPath, "");
			}
			return m_regPathValue;
		}
		/// <summary>
		/// CID_PRIVATE, the default, returns the registry "Path" value, or "" when the key is
		/// missing. The two public options build folders under Program Files, using the x86 folder
		/// on a 64-bit OS for CID_CMPUBLIC. Any other value returns an empty string.
		/// </summary>
		public string GetInstallPath(COM_INSTALL_DIR installType = COM_INSTALL_DIR.CID_PRIVATE)
		{
			string ret = string.Empty;
			switch (installType)
			{
				case COM_INSTALL_DIR.CID_KDPUBLIC:
					ret = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Kingdee\\");
					break;
				case COM_INSTALL_DIR.CID_CMPUBLIC:
					if (Environment.Is64BitOperatingSystem)
						ret = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Kingdee\KIS\Commerce\Common\");
					else
						ret = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Kingdee\KIS\Commerce\Common\");
					break;
				case COM_INSTALL_DIR.CID_PRIVATE:
					string strRegPath = GetRegPath();
					string subKey = @strRegPath;
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, false);
					if (rk == null)
						return "";
					return Convert.ToString(rk.GetValue("Path"));
			}
			return ret;
		}

		/// <summary>
		/// Same lookup as the CID_PRIVATE branch of GetInstallPath; Init uses it to locate the
		/// template files.
		/// </summary>
		public string GetRegInstallPath()
		{
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GetRegPath(), false);
			if (rk == null)
				return "";
			return Convert.ToString(rk.GetValue("Path"));
		}

		/// <summary>
		/// 账套前缀
		/// </summary>
		/// <returns></returns>
		public string AppPrefix()
		{
			return "KILRpt_Sample";
		}

		#region 账套管理
		/// <summary>
		/// 删除账套
		/// </summary>
		public bool DeleteDB(List<string> dbNameList, bool bForceDel, out Dictionary<string, string> failList)
		{
			// failList is seeded from the requested names, and each name is removed only after all
			// its steps succeed. Names still present therefore carry the reason they were not
			// deleted.
			IDBRunner runner = GetDBRunner("");
			failList = InitFailList(dbNameList);
			try
			{
				string dbName = string.Empty;
				for (int i = 0; i < dbNameList.Count; i++)
				{
					dbName = dbNameList[i];
					if (string.IsNullOrEmpty(dbName))
						continue;

					// An existing database is deleted only when bForceDel is true. A missing
					// database still has its AcctCommerce registration row removed, then is
					// reported.
					if (runner.ExistsDataBase(dbName))
					{
						if (!bForceDel)
						{
							failList[dbName] = "数据库已存在";
							continue;
						}
					}
					else
					{
						failList[dbName] = "模板账套不存在或格式有误";
						runner.ExecuteSQL(string.Format("Delete From AcctCommerce.dbo.t_ad_kdAccount_gl Where FAcctNumber ='{0}'", SqlText(dbName)), false);
						continue;
					}

					//删除数据库　迁移账套信息
					string smsg = "";
					// Steps run in order: drop the database, remove its master registration, then
					// remove its AcctCommerce registration. The first failing step stops work on
					// that name, and the registration failures reuse the message from
					// RemoveDataBase.
					if (!runner.RemoveDataBase(dbName, out smsg))
					{
						failList[dbName] = "数据库删除失败:" + smsg;
						continue;
					}
					if (
						!runner.ExecuteSQL("delete from master.dbo.t_kdAccount_gl where CDbName='" + SqlText(dbName) + "'", false))
					{
						failList[dbName] = "数据库删除失败:" + smsg;
						continue;
					}

					if (
						!runner.ExecuteSQL("Delete From AcctCommerce.dbo.t_ad_kdAccount_gl Where FAcctNumber ='" + SqlText(dbName) + "'", false))
					{
						failList[dbName] = "数据库删除失败:" + smsg;
						continue;
					}

					//如果删除公共库中相关账套，就需要更新系统用户

					runner = null;
					// After a successful delete, the Pro_BuildAcctAllUser procedure is run through
					// a runner bound to Acct_PUBDBNAME.
					runner = GetDBRunner(Acct_PUBDBNAME);
					runner.ExecuteSQL("exec Pro_BuildAcctAllUser", false);

					failList.Remove(dbNameList[i]);
				}
			}
			catch (Exception e)
			{
				// An exception rebuilds failList through InitFailList with the exception message,
				// and the method reports false.
				failList = InitFailList(failList, e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 新备份数据库2013-06-10
		/// </summary>
		/// <param name="sBackFileName"></param>
		/// <param name="sPath"></param>
		/// <param name="sSourceDB"></param>
		/// <param name="sSourceDBName"></param>
		/// <param name="bZipFile"></param>
		/// <param name="smsg"></param>
		/// <returns></returns>
		public bool BackupDB(string sBackFileName, string sPath, string sSourceDB, string sSourceDBName, bool bZipFile, out string smsg)
		{
			try
			{
				// sPath and sBackFileName are concatenated directly, so sPath must end with a
				// separator. The .bak, .dbb and .ADF share this stem.
				string path = sPath + sBackFileName;
				IDBRunner SqlServRunner = GetDBRunner("");
				if (!SqlServRunner.ExistsDataBase(sSourceDB))
				{
					smsg = "模板账套不存在或格式有误";
					return false;
				}

				if (!SqlServRunner.BackupDataBase(sSourceDB, path + ".bak", out smsg))
				{
					return false;
				}

				string backupDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

				string strSql = string.Format("select name from sysfiles  order by fileid");
				SqlServRunner = null;
				SqlServRunner = GetDBRunner(sSourceDB);
				DataTable dataTable = SqlServRunner.QueryToDataTable(strSql.ToString());

				string sdataname = "";
				string sLogname = "";
				// As in the cloud backup, row 0 by fileid becomes the log name and row 1 the data
				// name; fewer than two rows leaves both empty.
				if (dataTable.Rows.Count >= 2)
				{
					sLogname = dataTable.Rows[0]["name"].ToString();
					sdataname = dataTable.Rows[1]["name"].ToString();
				}
				string servicepack = "";
				strSql = string.Format("Select FValue from t_SystemProfile where FCategory='base' and fkey='ServicePack'");
				dataTable = null;
				dataTable = SqlServRunner.QueryToDataTable(strSql.ToString());
				if (dataTable.Rows.Count > 0)
				{
					servicepack = dataTable.Rows[0]["FValue"].ToString();
				}
				dataTable = null;
				string bakInfoPath = path + ".dbb";
				string bakPath = path + ".bak";
				string zipPath = path + ".ADF";
				string dbSize = GetAcctSize(SqlServRunner);
				if (!WriteDBBFile(bakInfoPath, sSourceDBName, sSourceDB, sLogname, sdataname, servicepack, backupDate, dbSize, out smsg))
				{
					smsg = "写入账套信息文件出错，备份账套失败";
					return false;
				}

				string s = string.Empty;
				if (!GFunction.ZipBakFile(bakInfoPath, bakPath, zipPath, out s))
				{
					string strErr = "压缩文件失败(sFile:" + bakInfoPath + "," + bakPath + ", strFileZip:" + zipPath + ")";
					WriteAcctLog(strErr);
					smsg = "压缩账套文件出错，备份账套失败";
					return false;
				}

				FileInfo fi = new FileInfo(zipPath);
				// An archive under 1 MiB (1048576 bytes) is treated as a failed compression. The
				// method returns before the deletes below, so the .bak and .dbb remain on disk.
				if (fi.Length < (1024 * 1024))
				{
					smsg = "压缩账套文件出错，备份账套失败";
					return false;
				}

				//删除源文件
				if (File.Exists(bakInfoPath))
					File.Delete(bakInfoPath);
				if (File.Exists(bakPath))
					File.Delete(bakPath);

				// Fully qualified table names let the runner bound to the source database update
				// the shared tables. master stores only the date, and AcctCommerce stores the
				// timestamp taken after the backup.
				strSql = string.Format("update master.dbo.t_KDAccount_gl set DDuplicateDate='" + DateTime.Now.ToString("yyyy-MM-dd") + "'  where CDbName='" + SqlText(sSourceDB) + "'");
				SqlServRunner.ExecuteSQL(strSql.ToString(), false);

				strSql = string.Format("update AcctCommerce.dbo.t_ad_kdAccount_gl set FBackupTime = '" + backupDate + "' Where FAcctNumber = '" + SqlText(sSourceDB) + "'");
				SqlServRunner.ExecuteSQL(strSql.ToString(), false);
				SqlServRunner = null;
				smsg = "";
				return true;
			}
			catch (Exception e)
			{
				smsg = e.Message;
				return false;
			}
		}

		/// <summary>
		/// 恢复账套
		/// </summary>
		/// <param name="backname"></param>
		/// <param name="objPath">数据库路径</param>
		/// <param name="objdb">数据文件名</param>
		/// <param name="objdbname">账套名称</param>
		/// <param name="sdataname">数据文件名</param>
		/// <param name="slogname">日志文件名</param>
		/// <param name="smsg"></param>
		/// <returns></returns>
		public bool RecoverDB(string backname, string objPath, string objdb, string objdbname,
			string sdataname, string slogname, out string smsg)
		{
			// The backup file must exist on disk; its .dbb must sit beside it with the same stem.
			if (!File.Exists(backname))
			{
				smsg = "用于恢复的数据库文件不存在！";
				return false;
			}

			// The .dbb path replaces the last three characters, e.g. "x.bak" becomes "x.dbb".
			string strFiletmp = backname.Substring(0, backname.Length - 3) + "dbb";
			string strVer, strServicepack, strSoutceDBName, strSoutceSubName;
			if (!ReadDbb(strFiletmp, out strVer, out strServicepack, out strSoutceSubName, out strSoutceDBName, out smsg))
				return false;

			// An empty value defaults to "2", which the check below then rejects. Only "4"
			// together with "0" in the other field passes.
			if (string.IsNullOrEmpty(strSoutceSubName))
			{
				strSoutceSubName = "2"; //兼容以前的备份文件
			}

			if (!(strSoutceSubName == "4" && strSoutceDBName == "0"))
			{
				smsg = "当前账套不是金蝶KIS商贸版或商贸高级版账套，不能恢复！\r\n请使用系统工具里面的【金蝶KIS云·商贸版迁移工具】进行迁移升级！";
				return false;
			}

			//backname  D:\XXX\XXX\XXXX\UFDATA_046_2008_20081104083108.bak
			string backfilename = backname.Substring(backname.LastIndexOf("\\"), backname.Length - backname.LastIndexOf("\\") - 4);

			// The restore runs WITH REPLACE and moves the logical files named by sdataname and
			// slogname to objPath\objdb_Data.mdf and objPath\objdb_log.ldf. SqlName brackets the
			// database name and SqlText doubles quotes inside the literals.
			string sql = string.Format(@"Restore Database {1} from disk='{0}' with recovery,
                                   move '{2}' to '{4}\{5}_Data.mdf',
                                    move '{3}' to'{4}\{5}_log.ldf'  , replace
                ", SqlText(backname), SqlName(objdb), SqlText(sdataname), SqlText(slogname), SqlText(objPath), SqlText(objdb));

			IDBRunner SqlServRunner = GetDBRunner("");
			string sVersion = "";
			try
			{
				// The restore runs without a timeout. A false result skips all registration and
				// returns false with an empty smsg.
				bool bl = SqlServRunner.ExecuteSQLWithoutTimeOut(sql, false);
				if (bl)
				{
					// The restored database's ServicePack becomes FVersion in the AcctCommerce
					// row, or stays empty when the key is absent.
					sql = "select FValue from  " + SqlName(objdb) + ".dbo.t_systemprofile   where FCategory='Base' and FKey='ServicePack' ";
					DataTable dataTable = SqlServRunner.QueryToDataTable(sql);
					if (dataTable.Rows.Count > 0)
					{
						sVersion = dataTable.Rows[0]["FValue"].ToString();
					}


					// master registration stores the build date only and a fixed cdbversion of
					// '3.0'.
					sql = @"insert into [master].[dbo].[t_kdaccount_gl] (CAcc_Name,CDbName,DBuildDate,cdbversion) 
                                        values('" + SqlText(objdbname) + "','" + SqlText(objdb) + "','" +
						  System.DateTime.Now.ToString("yyyy-MM-dd") + "','3.0')";
					SqlServRunner.ExecuteSQL(sql, false);

					string hostname = System.Net.Dns.GetHostName();

					string sCompanyName = "";
					sql = "select FValue from  " + SqlName(objdb) +
						  ".dbo.t_systemprofile   where FCategory='General' and FKey='CompanyName' ";
					dataTable = null;
					dataTable = SqlServRunner.QueryToDataTable(sql);
					if (dataTable.Rows.Count > 0)
					{
						sCompanyName = dataTable.Rows[0]["FValue"].ToString();
					}

					sql = "select FValue from  " + SqlName(objdb) +
						  ".dbo.t_systemprofile   where FCategory='General' and FKey='Description' ";
					string Description = "";
					dataTable = null;
					dataTable = SqlServRunner.QueryToDataTable(sql);
					if (dataTable.Rows.Count > 0)
					{
						Description = dataTable.Rows[0]["FValue"].ToString();
					}

					// Company name is cut to its first 50 characters before the insert.
					if (sCompanyName.Length > 50)
						sCompanyName = sCompanyName.Substring(0, 50);

					//历史账套，存储过程里面执行appaccttoplevel时对t_dataline只能修改不能插入，而明细线从不更新修改不插入，
					//先插一列数据，明细线会更新的，以免插不进来，
					sql = string.Format(
						@"insert into AcctCommerce.dbo.t_ad_kdAccount_gl (FPID,FAcctNumber,FAcctName,FConnectString,FNodeID,FDBType,FServer,FSysUser,FSysPwd,FDBName,FVersion,FLevel,FCreator, FCreateTime,FCompanyName,FDescription,FEdition,FIndustryType) 
                                                            values('{0}','{1}','{2}','',0,1,'{3}','KISAdminNew','','{1}','{4}',1,'','{5}','{6}','{7}',{8},{9})", SqlText(Params["pid"]),
						SqlText(objdb), SqlText(objdbname), SqlText(hostname), SqlText(sVersion), DateTime.Now.ToString("yyyy-MM-dd"), SqlText(sCompanyName), SqlText(Description), AppType, 0);
					// The AcctCommerce row takes FPID from Params["pid"] and FServer from this
					// machine's host name. It also sets FDBName equal to FAcctNumber, FEdition
					// from AppType and FIndustryType to 0.
					SqlServRunner.ExecuteSQL(sql, false);

					//插入登陆账号
					sql = "exec Pro_BuildAcctAllUser";
					// Pro_BuildAcctAllUser runs in the public database after the new account row
					// exists, as in DeleteDB.
					SqlServRunner = null;
					SqlServRunner = GetDBRunner(Acct_PUBDBNAME);
					SqlServRunner.ExecuteSQL(sql, false);
				}
				smsg = "";
				return bl;
			}
			catch (Exception ex)
			{
				smsg = ex.Message;
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Doubles single quotes so the value fits inside a '…' SQL literal, e.g. O'Neil becomes
		/// O''Neil; null is returned unchanged.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Wraps a name in brackets and doubles any closing bracket, e.g. a]b becomes [a]]b]; null
		/// is returned unchanged.
		/// </summary>
		private static string SqlName(string value)
		{
			return value == null ? null : "[" + value.Replace("]", "]]") + "]";
		}
	}
}
