/*
 * Installs, removes, starts and stops app service packages under a system path, and reads the
 * remote app list and logos. An install downloads an archive into the temp folder and unpacks it,
 * then copies its files into AppService\<appCode> and registers components. It then replaces the
 * app's entry in WebAPIConfig.xml, runs per-account SQL and rights, and can load routes and DLLs
 * at once. Copied paths are kept in AppFilesConfig.xml; files that could not be overwritten are
 * renamed aside and listed in AppFailFilesConfig.xml, and while any of them survive, installs and
 * starts of that app are refused. Removal unloads the app before deleting its config entry, and
 * runs uninstall SQL before deleting files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;
using System.IO;
using Ionic.Zip;
using System.Diagnostics;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.Entity;
using System.Xml.Linq;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// All members are static. The state they share is on disk (the system WebAPIConfig.xml, each
    /// app folder's AppFilesConfig.xml and AppFailFilesConfig.xml, and one temp folder that several
    /// methods empty) and in the route and app-domain state reached through WebAPIStart and
    /// ReomoteLoader. Calls that overlap on the same app or on the temp folder therefore work on
    /// the same files.
    /// </summary>
    public class APIManagerDataDAL
    {

        /// <summary>
        /// Returns the DealResult of the first stage that fails. On success it returns
        /// AddSuccessful when the base server is not running and AllSuccessful when it is, and
        /// either becomes RestartToSuccessful when any existing file had to be renamed aside.
        /// errMsg holds the last message written, so after success it may still carry text from a
        /// step whose failure was only logged. Any exception is caught and reported as
        /// DealException.
        /// </summary>
        public static DealResult InstallSingleApp(InstallType insType,InitiaGLParam iniParam,string downLoadURL, bool needStart, out string errMsg)
        {
            #region //---安装一个应用增量包的步骤---//
            /*
             * 1、先判断是否需要重启服务物理机的服务器,如果需要就不能再升级、安装或启动服务
             * 2、下载安装包
             * 3、如果配置文件中已经有此应用,先执行移除操作
             * 4、解压压缩文件
             * 5、创建Appcfg
             * 6、移动安装包文件到相应的应用目录
             * 7、还原组件注册信息
             * 8、执行wenapiConfig文件修改
             * 9、执行初始数据库操作
             * 10、初始化所有的账套配置信息
             * 11、修改本地应用，如果已经启动，就需要重新启动
             */
            #endregion

            string appPath = iniParam.SysPath + "\\AppService\\" + iniParam.AppCode;

            DealResult Result = DealResult.Default;
            errMsg = "";

            try
            {
                //1--判断服务是否需要重新启动
                if (IsNeedRestartServer(appPath))
                {
                    // Files listed in this app's AppFailFilesConfig.xml from an earlier install
                    // are still on disk, because RemoveFailFilesCommon has not managed to delete
                    // them. The install stops here, before anything is unloaded, downloaded or
                    // copied.
                    errMsg = "文件被其它程序占用，请关掉与KIS移动应用平台有关的程序！";
                    return DealResult.DealException;
                }

                // Stored on iniParam, which is later handed to ReomoteLoader.LoadAppDll through
                // InitiaConfig.
                iniParam.AppPath = appPath;

                string appCodeNum = WebAPICommon.GetAppCodeNum(iniParam.AppCode);
                // An app code for which WebAPICommon.GetAppCodeNum yields an empty string is
                // rejected before any removal or download. OnAppBeginAdd computes the same value
                // again later.
                if (appCodeNum == "")
                {
                    errMsg = "应用服务AppCode不合法！" + iniParam.AppCode;
                    return DealResult.DealException;
                }

                //2--如果应用已经安装，则先执行移除操作
                if (IsExistAppCode(iniParam.SysPath, iniParam.AppCode, out errMsg))
                {
                    //执行移除操作
                    UnLoadCfg(iniParam.SysPath, appPath, iniParam.AppCode, true, out errMsg);
                }

                // Before this point, an installed copy with the same code has had its routes,
                // DLLs, domain and component registrations dropped by UnLoadCfg, and later steps
                // overwrite its errMsg. The temp folder is the system path plus TEMP_DIRECTORY
                // with no separator, and it is created when missing but not emptied first.
                string tempPath = iniParam.SysPath + APIManagerDataDAL.TEMP_DIRECTORY;
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                //3--下载安装包
                string saveFileName = GetFileNameFromPath(downLoadURL, '/');
                // Example: a download path ending in "pkg/app.zip" gives saveFileName "app.zip",
                // saved as <temp>\app.zip. The extension in that name later decides between zip
                // and rar extraction.
                string saveFileAllName = tempPath + "\\" + saveFileName;
                if (!DownLoadAppFile(saveFileAllName, downLoadURL, out errMsg))
                {
                    return DealResult.DownLoadFail;
                }

                //4--解压文件包
                string compressDirectory = tempPath + "\\" + iniParam.AppCode;//压缩文件解压的目录
                // The archive is extracted into <temp>\<appCode>. A name with no .zip or .rar in
                // it fails here with DecompressFail.
                if (!DecompressFile(compressDirectory, saveFileName, saveFileAllName, out errMsg))
                {
                    return DealResult.DecompressFail;
                }

                // Finds the folder inside the extraction that holds the package root, because an
                // archive may wrap everything in one top-level folder.
                string compressRealtiveDirectory = GetCompressFileName(compressDirectory, iniParam.AppCode);

                //5--从解压的文件夹下的WebAPIConfig.xml创建应用的信息
                AppCfgInfor moAppInfor = CreateAppInforByAppCode(compressRealtiveDirectory, iniParam.AppCode, iniParam.AppName, out errMsg);
                // CreateAppInforByAppCode also rewrites the extracted WebAPIConfig.xml with the
                // caller's code and name before MoveFiles copies it, so the copy in the app folder
                // carries them. A package with no readable config or no detail list returns
                // NoUpdate after the temp folder is cleared, and any earlier install of this code
                // has already been unloaded by then.
                if (moAppInfor == null || moAppInfor.AppDetailInforList == null)
                {
                    //=============删除临时文件夹=============//
                    DeleteFilesAndDirectorys(tempPath);
                    errMsg = "应用包不合法--" + errMsg;
                    return DealResult.NoUpdate;
                }

                //6--移动应用包文件到指定应用目录下(源路径，目标路径)
                List<string> moveFiles = new List<string>();
                List<string> moveFailFiles = new List<string>();
                // The recursive copy fills both lists: moveFiles gets every destination path
                // written, and moveFailFiles gets every locked target that was renamed to *_old.
                // The two config files saved next are built from these lists.
                if (!MoveFiles(compressRealtiveDirectory, appPath, out errMsg, moveFiles, moveFailFiles))
                {
                    return DealResult.CopyFileFail;
                }


                //7--还原组件注册信息
                RegisterFiles(appPath, moAppInfor);

                //保存应用配置文件
                if (!SaveAppFilesCfg(insType, appPath, moveFiles, out errMsg))
                {
                    // A failure to write AppFilesConfig.xml is only logged. The install goes on,
                    // but RemoveAppFiles will later read whatever list is on disk, if there is
                    // one.
                    FileOperatorDAL.WriteManageLog("保存app下载路径：" + errMsg);
                }

                //保存安装失败文件列表信息
                if (!SaveAppFailFilesCfg(insType, appPath, moveFailFiles, out errMsg))
                {
                    // This failure is also only logged. Without AppFailFilesConfig.xml, the
                    // renamed *_old files are neither reported by IsNeedRestartServer nor deleted
                    // by RemoveFailFilesCommon.
                    FileOperatorDAL.WriteManageLog("保存app覆盖失败的文件：" + errMsg);
                }
              
                //8--删除下载的临时文件夹
                DeleteFilesAndDirectorys(tempPath);

                //9--修改WebAPIConfig.xml文件
                if (!WebAPIConfigModifyItem(iniParam.SysPath, iniParam.AppCode, moAppInfor, out errMsg))
                {
                    // The system WebAPIConfig.xml entry is replaced only after the files are in
                    // place. If this step fails, the copied files and registrations stay while the
                    // config does not list the new entry.
                    return DealResult.ConfigFail;
                }

                //10--执行权限的添加或修改
                if (!OnAppBeginAdd(moAppInfor, iniParam.ProductID, appPath, out errMsg))
                {
                    // Runs InstallSql.sql and sets up rights for each account that
                    // APIManagerDBDAL.GetInstallDBList returns for this product and code.
                    return DealResult.DealException;
                }

                //11--修改本地的应用，如果已经启用，需要立即启用
                if (needStart)
                {
                    // Only detail entries flagged NeedRoute "1" in the package config are routed
                    // and loaded. A load failure returns DealException even though files, config
                    // and database are already updated.
                    if (!InitiaConfig(moAppInfor, iniParam, out errMsg))
                    {
                        return DealResult.DealException;
                    }
                }
                // The result is chosen by server state: a stopped base server gives AddSuccessful
                // (installed but not running), and a running one gives AllSuccessful. The check
                // below replaces either one when any file had to be renamed aside.
                if (!WebAPIStart.IsBaseServerStart())
                {
                    Result = DealResult.AddSuccessful;
                }
                else
                {
                    Result = DealResult.AllSuccessful;  
                }

                if (moveFailFiles != null && moveFailFiles.Count > 0)
                {
                    Result = DealResult.RestartToSuccessful;
                }

                OnAppEndAdd();
            }
            catch (Exception ex)
            {
                // Steps that finished before the exception are not undone, so files, registrations
                // and config entries written so far stay as they are.
                errMsg = "Error:\r\n" + ex.Message;
                return DealResult.DealException;
            }

            return Result;
        }

        private static bool OnAppEndAdd()
        {
            return true;
        }

        /// <summary>
        /// The account list is fetched once and passed to both steps, with the install SQL first
        /// and the rights second. A failed SQL step returns false before any rights are written.
        /// Rights errors are not reported, so the method returns true once the SQL step succeeds.
        /// </summary>
        private static bool OnAppBeginAdd(AppCfgInfor appInfor, string prodcutId, string appPath, out string errMsg)
        {
            //##2--查询应用账套列表
            List<string> acctDBList = APIManagerDBDAL.GetInstallDBList(prodcutId, appInfor.AppCode, out errMsg);

            //##3--执行指定应用在安装时需要执行的sql语句
            if (!DealInstallSql(appPath, prodcutId, appInfor.AppCode, acctDBList, out errMsg))
            {
                return false;
            }

            //##4--给账套添加应用权限
            string appCodeNum = WebAPICommon.GetAppCodeNum(appInfor.AppCode);
            //--添加权限
            AddAppRight(appInfor, prodcutId, acctDBList, appCodeNum);

            return true;
        }

        /// <summary>
        /// Bindings for appCode are always cleared first and are re-added only for a non-empty
        /// account list, so a null or empty list leaves the app bound to no accounts. With accounts
        /// present, InstallSql.sql from the app folder, when it exists, goes to all of them in one
        /// call, and then each account gets InitiaRigthBaseInfor. Only an exception that escapes
        /// returns false; otherwise each DB call overwrites errMsg.
        /// </summary>
        public static bool DealInstallSql(string appPath, string productId, string appCode, List<string> acctDBList, out string errMsg)
        {
            errMsg = "";

            try
            {
                //清除应用的绑定账套
                APIManagerDBDAL.DeleteAppBindingAcct(appCode, out errMsg);
                if (acctDBList != null && acctDBList.Count > 0)
                {
                    string installPath = appPath + "\\InstallSql.sql";
                    if (WebAPICommon.IsFileExist(installPath))
                    {
                        string buzSql = FileOperatorDAL.ReadTxtFile(installPath);

                        KISManagerBizDBDAL.ExecuseAppBuzSql(productId, buzSql, acctDBList, out errMsg);

                    }

                    foreach (string acctDBItem in acctDBList)
                    {
                        // Each account is wrapped on its own, so an exception for one account does
                        // not stop right setup for the others.
                        try
                        {
                            KISManagerBizDBDAL.InitiaRigthBaseInfor(productId, acctDBItem, out errMsg);
                        }
                        catch
                        { }
                    }

                    //增加应用的绑定账套
                    APIManagerDBDAL.AddAppBindingAcct(appCode, acctDBList, out errMsg);
                }
            }
            catch (Exception ex)
            {
                errMsg = "执行指定应用在安装时需要执行的sql语句异常：" + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each account, the app's right record is deleted and then added again, and every
        /// right item from the package is added. Items with RightCode "1", "8" or "9" are also
        /// added to group "90001", and every item is added to "90002". Example: items coded "1" and
        /// "3" give "1" in both groups and "3" only in "90002". Nothing happens without a right
        /// list or without accounts, and the outcomes of the DB calls are not checked.
        /// </summary>
        private static void AddAppRight(AppCfgInfor appInfor, string productId, List<string> acctDBList, string appCodeNum)
        {
            string errMsg = "";
            if (appInfor.AppRightInforList != null && acctDBList != null && acctDBList.Count > 0)
            {
                foreach (string acctDBItem in acctDBList)
                {
                    if (appInfor.AppRightInforList != null)
                    {
                        KISManagerBizDBDAL.DeleteAppRigth(productId, acctDBItem, appCodeNum, out errMsg);

                        KISManagerBizDBDAL.AddAppRigth(productId, acctDBItem, appCodeNum, appInfor.AppName, out errMsg);

                        foreach (AppCfgRightInfor AppCfgRightInforItem in appInfor.AppRightInforList)
                        {

                            KISManagerBizDBDAL.AddAppRigthItem(productId, acctDBItem, appCodeNum, AppCfgRightInforItem.RightCode
                                , AppCfgRightInforItem.RightMask, AppCfgRightInforItem.Name, AppCfgRightInforItem.Description
                                , out errMsg);

                            switch (AppCfgRightInforItem.RightCode)
                            {
                                case "1":
                                case "8":
                                case "9":
                                    KISManagerBizDBDAL.AddRightGroup(productId,"90001", acctDBItem, appCodeNum, AppCfgRightInforItem.RightCode, out errMsg);
                                    break;
                            }

                            KISManagerBizDBDAL.AddRightGroup(productId, "90002", acctDBItem, appCodeNum, AppCfgRightInforItem.RightCode, out errMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 保存应用的配置文件
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="moveFiles"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool SaveAppFilesCfg(InstallType insType, string appPath, List<string> moveFiles, out string errMsg)
        {
            errMsg = "";
            try
            {
                // For a Reset install, files listed in the previous AppFilesConfig.xml but not
                // written this time (compared ignoring case) are kept in the new list, so a later
                // RemoveAppFiles still deletes them. Example: old list {a.dll, b.dll} and new
                // copies {A.DLL, c.dll} give delFiles {b.dll} and a saved list {A.DLL, c.dll,
                // b.dll}. Other install types save only the new copies.
                List<string> delFiles = new List<string>();
                if (insType == InstallType.Reset)
                {
                    if (Directory.Exists(appPath))
                    {

                        AppFilesCfg oldAppFilesCfg = AppFilesConfigDAL.LoadAppFilesCfg(appPath, "AppFilesConfig.xml", out errMsg);

                        if (oldAppFilesCfg != null && oldAppFilesCfg.AppFileList != null)
                        {
                            bool isExist = false;
                            foreach (string oldFile in oldAppFilesCfg.AppFileList)
                            {
                                isExist = false;
                                foreach (string newFile in moveFiles)
                                {
                                    if (oldFile.ToLower() == newFile.ToLower())
                                    {
                                        isExist = true;
                                        break;
                                    }
                                }

                                if (!isExist)
                                {
                                    delFiles.Add(oldFile);
                                }
 
                            }
                        }
                    }
                }

                // This appends to the caller's own moveFiles list, so the caller sees the
                // carried-over entries too.
                moveFiles.AddRange(delFiles);

                // When nothing was copied and nothing carried over, no file is written and any
                // earlier AppFilesConfig.xml stays as it was.
                if (moveFiles.Count > 0)
                {
                    AppFilesCfg newAppFilesCfg = new AppFilesCfg();
                    newAppFilesCfg.AppFileList = moveFiles;
                    AppFilesConfigDAL.SaveAppFilesCfg(newAppFilesCfg, appPath, "AppFilesConfig.xml", out errMsg);
                }

                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
                return false;
            }
        }

            /// <summary>
        /// 保存安装失败文件配置文件
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="moveFailFiles"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool SaveAppFailFilesCfg(InstallType insType,string appPath, List<string> moveFailFiles, out string errMsg)
        {
            errMsg = "";
     
            try
            {
                // The file is written only when some file had to be renamed aside. An install with
                // no locked files leaves any earlier AppFailFilesConfig.xml in place, and insType
                // plays no part.
                if (moveFailFiles != null && moveFailFiles.Count > 0)
                {
                    AppFilesCfg newAppFilesCfg = new AppFilesCfg();
                    newAppFilesCfg.AppFileList = moveFailFiles;
                    AppFilesConfigDAL.SaveAppFilesCfg(newAppFilesCfg, appPath, "AppFailFilesConfig.xml", out errMsg);
                }

                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// The step order matters. UnLoadCfg reads the app's entry from WebAPIConfig.xml to find
        /// routes and component files, so it runs before WebAPIConfigDeleteItem removes that entry.
        /// The uninstall SQL is read from the app folder, so OnAppRemove runs before RemoveAppFiles
        /// deletes the files. Returns AllSuccessful when every step passes.
        /// </summary>
        public static DealResult RemoveSingleApp(string productId, string sysPath, string appCode, out string errMsg)
        {
            DealResult Result = DealResult.Default;
            string appPath = sysPath + "\\AppService\\" + appCode;
            errMsg = "";
            try
            {
                // 0--判断是否允许删除应用
                if (!IsAllowDel(sysPath, appCode, out errMsg))
                {
                    // Removal is refused when the app's AllowDel is something other than "1". An
                    // app missing from the config passes this check.
                    return DealResult.DealException;
                }

                 //1--执行卸载
                UnLoadCfg(sysPath, appPath, appCode, true, out errMsg);

                //1--修改WebAPIConfig.xml文件
                if (!WebAPIConfigDeleteItem(sysPath, appCode, out errMsg))
                {
                    // A config that cannot be loaded or saved stops removal here, after the app
                    // has already been unloaded and its components unregistered.
                    return DealResult.ConfigFail;
                }

                //3--执行指定应用在安装时需要执行的sql语句
                if (!OnAppRemove(productId, appPath, appCode, out errMsg))
                {
                    return DealResult.DealException;
                }

                //4--执行文件移除
                RemoveAppFiles(appPath, appCode);

                //5--执行文件移除
                RemoveFailFilesCommon(appPath);

                // RemoveAppFiles deletes only the paths listed in AppFilesConfig.xml, and
                // RemoveFailFilesCommon deletes only the renamed *_old files. Folders and unlisted
                // files under the app folder remain, and individual delete errors in both are
                // swallowed.
                Result = DealResult.AllSuccessful;
            }
            catch (Exception ex)
            {
                errMsg = "删除应用失败--" + ex.Message;
                return DealResult.DealException;
            }

            return Result;
        }

        /// <summary>
        /// Uses the accounts that APIManagerDBDAL.GetUnInstallDBList reports for the code. Rights
        /// are deleted before the uninstall SQL runs, and the bindings are cleared at the end.
        /// Returns true in every path, so an SQL error shows only in errMsg.
        /// </summary>
        private static bool OnAppRemove(string productId, string appPath, string appCode, out string errMsg)
        {
            errMsg = "";

            //##1--得到指定应用存在的账套
            List<string> acctDBList = APIManagerDBDAL.GetUnInstallDBList(appCode, out errMsg);

            //##2--删除账套对应的应用权限
            string appCodeNum = WebAPICommon.GetAppCodeNum(appCode);
            DeleteAppRight(acctDBList, productId, appCodeNum);

            //##3--执行指定应用在卸载时需要执行的sql语句
            DealUnInstallSql(acctDBList, productId, appPath, appCode, out errMsg);

            return true;
        }

        /// <summary>
        /// Removes the app's right record in every listed account. A null or empty list does
        /// nothing, and the outcomes of the DB calls are not checked.
        /// </summary>
        private static void DeleteAppRight(List<string> acctDBList, string productId, string appCodeNum)
        {
            string errMsg = "";
            if (acctDBList != null && acctDBList.Count > 0)
            {
                foreach (string acctDBItem in acctDBList)
                {
                    KISManagerBizDBDAL.DeleteAppRigth(productId, acctDBItem, appCodeNum, out errMsg);
                }
            }
        }

        /// <summary>
        /// UnInstallSql.sql runs only when there are accounts and the file still exists in the app
        /// folder. The bindings for appCode are cleared in either case. Returns false only when an
        /// exception escapes.
        /// </summary>
        private static bool DealUnInstallSql(List<string> acctDBList, string productId, string appPath, string appCode, out string errMsg)
        {
            errMsg = "";

            try
            {
                if (acctDBList != null && acctDBList.Count > 0)
                {
                    string unInstallPath = appPath + "\\UnInstallSql.sql";
                    if (WebAPICommon.IsFileExist(unInstallPath))
                    {
                        string buzSql = FileOperatorDAL.ReadTxtFile(unInstallPath);

                        KISManagerBizDBDAL.ExecuseAppBuzSql(productId, buzSql, acctDBList, out errMsg);

                    }
                }


                //清空应用的绑定账套
                APIManagerDBDAL.DeleteAppBindingAcct(appCode, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = "执行指定应用在移除时需要执行的sql语句异常：" + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each entry in AppFilesConfig.xml is a full target path recorded by MoveFiles and is
        /// passed to DeleteFilesAndDirectorys, which deletes a file path directly. Nothing happens
        /// when the app folder is gone or the list cannot be read, and exceptions are caught and
        /// discarded.
        /// </summary>
        private static void RemoveAppFiles(string appPath, string appCode)
        {
            string errMsg = "";
            try
            {
                //根据应用程序下面的配置文件移除文件
                if (Directory.Exists(appPath))
                {
                    AppFilesCfg appFilesCfg = AppFilesConfigDAL.LoadAppFilesCfg(appPath, "AppFilesConfig.xml", out errMsg);
                    if (appFilesCfg != null && appFilesCfg.AppFileList != null)
                    {
                        foreach (string filePath in appFilesCfg.AppFileList)
                        {
                            DeleteFilesAndDirectorys(filePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
        }

        #region 打开或关闭单个应用

        /// <summary>
        /// Start is refused when an app domain for the code already exists, when renamed files
        /// still block the folder, or when the base server is not running. Otherwise every detail
        /// is marked NeedRoute "1" and the config is saved before any DLL loads. Each detail then
        /// gets its route and DLL; a detail whose DLL fails is rolled back, reset to "0" and
        /// reported, and the loop goes on with the rest. Any failure saves the config again and
        /// returns false with the collected messages.
        /// </summary>
        public static bool StartSingleApp(InitiaGLParam iniParam, out string errMsg)
        {
            errMsg = "";

            #region //---启动一个应用的步骤---//
            /*
             * 1、判断服务是否启动或是否需要重启物理机启动
             * 2、开始应用的进程和启动配置
             * 3、反射加载应用的服务端DLL文件
             * 4、修改状态为启用状态
             */
            #endregion

            if (ReomoteLoader.IsExistAppDomain(iniParam.AppCode))
            {
                errMsg = "服务已经启动！";
                return false;
            }

            // The app folder is built from WebAPICommon.SYS_PATH, while the config below is loaded
            // from iniParam.SysPath.
            string appPath = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.SYS_PATH + "\\AppService\\" + iniParam.AppCode;

            //1--判断服务是否需要重新启动
            if (IsNeedRestartServer(appPath))
            {
                errMsg = "请先重启KIS+服务器！";
                return false;
            }

            iniParam.AppPath = appPath;

            //2--判断服务是否启动
            if (!WebAPIStart.IsBaseServerStart())
            {
                errMsg = "服务应用的基础服务没有启动！";
                return false;
            }

            //3--获取服务应用的配置信息
            WebAPICfg apiCfg = WebAPIConfigDAL.LoadWebAPICfg(iniParam.SysPath, out errMsg);
            if (apiCfg == null)
            {
                return false;
            }

            //4--根据应用标识筛选应用
            AppCfgInfor appInfor = apiCfg.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == iniParam.AppCode.ToLower()).FirstOrDefault();
            // AppCode is matched ignoring case. An entry without a detail list cannot be started.
            if (appInfor == null || appInfor.AppDetailInforList == null)
            {
                errMsg = "没有找到对应的服务应用！";
                return false;
            }

            //5--创建应用的应用域
            ReomoteLoader.LoadAppDomain(iniParam.SysPath, iniParam.AppCode);

            //6--修改配置信息为启用状态
            AppCfgDetailInfor appDetailInfor;
            // Because the enabled state is saved before loading, the stored config shows the app
            // as routed even if loading stops partway. The failure branch below resets only the
            // details that failed.
            foreach(AppCfgDetailInfor appDetailInforItem in appInfor.AppDetailInforList)
            {
                appDetailInfor = appDetailInforItem;
                appDetailInfor.NeedRoute = "1";
            }

            //保存WebAPI配置文件
            if (!WebAPIConfigDAL.SaveWebAPICfg(apiCfg, iniParam.SysPath, out errMsg))
            {
                return false;
            }

            //7--启动应用
            bool loading = true;

            StringBuilder Sb = new StringBuilder();
            foreach (AppCfgDetailInfor appDetailInforItem in appInfor.AppDetailInforList)
            {
                appDetailInfor = appDetailInforItem;

                //执行路由
                WebAPIStart.AddRoute(appInfor.AppCode, appDetailInfor.RouteName, appDetailInfor.RouteName, out errMsg);

                // On a failed load, the DLL, the whole app domain and this route are removed. The
                // detail is flagged "0" so the second save records it as off.
                if (!ReomoteLoader.LoadAppDll(iniParam, appInfor, appDetailInfor.RouteName, appDetailInfor.DllName, appDetailInfor.IsEncrypt, out errMsg))
                {
                    Sb.AppendLine(errMsg);
                    // 异常，无法加载DLL,删除应用
                    ReomoteLoader.UnLoadAppDLL(appInfor.AppCode, appDetailInfor.RouteName);
                    ReomoteLoader.UnLoadAppDomain(appInfor.AppCode);
                    WebAPIStart.RemoveRoute(appInfor.AppCode, appDetailInfor.RouteName);

                    appDetailInfor.NeedRoute = "0";
                    loading = false;
                }
            }

            // The config is saved again only when some detail failed. errMsg then holds every load
            // message, one per line, in place of the save result.
            if (!loading)
            {
                if (!WebAPIConfigDAL.SaveWebAPICfg(apiCfg, iniParam.SysPath, out errMsg))
                {
                    return false;
                }

                errMsg = Sb.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The app must exist in the config and its AllowStop must be "1". Routes, DLLs and the
        /// domain are unloaded with unReg false, so component registrations stay while the files
        /// remain. Every detail is then marked NeedRoute "0" and saved, so the stored state shows
        /// the app as stopped.
        /// </summary>
        public static bool StopSingleApp(string sysPath, string appCode, out string errMsg)
        {
            #region //---关闭一个应用的步骤---//
            /*
             * 1、获取配置文件
             * 2、判断是否需要应用存在,并且可以停止应用
             * 3、获取web的配置文件
             * 4、关闭应用
             * 5、修改标识为禁用状态
             */
            #endregion

            //1--判断应用是否存在

            if (!IsExistAppCode(sysPath, appCode, out errMsg))
            {

                return false;
            }

            if (!IsAllowStop(sysPath, appCode, out errMsg))
            {
                return false;
            }

            string appPath = sysPath + "\\AppService\\" + appCode;

            //3--关闭应用
            UnLoadCfg(sysPath, appPath, appCode, false, out errMsg);

            WebAPICfg apiCfg = WebAPIConfigDAL.LoadWebAPICfg(sysPath, out errMsg);

            //4--根据应用标识筛选应用
            AppCfgInfor appInfor = apiCfg.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == appCode.ToLower()).FirstOrDefault();
            if (appInfor == null || appInfor.AppDetailInforList == null)
            {
                errMsg = "没有找到对应的服务应用！";
                return false;
            }

            foreach (AppCfgDetailInfor appDetailInfor in appInfor.AppDetailInforList)
            {
                appDetailInfor.NeedRoute = "0";
            }

            //保存WebAPI配置文件
            if (!WebAPIConfigDAL.SaveWebAPICfg(apiCfg, sysPath, out errMsg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否允许删除应用
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="appCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool IsAllowDel(string sysPath, string appCode, out string errMsg)
        {
            // Deletion is allowed when the entry is missing, when AllowDel is null, or when its
            // text is "1". Example: AllowDel "0" returns false with the refusal message.
            errMsg = "";
            AppCfgInfor appInfor = GetAppInforByAppCode(sysPath, appCode, out errMsg);

            if (appInfor == null || appInfor.AllowDel == null || appInfor.AllowDel.ToString() == "1")
            {
                return true;
            }

            errMsg = "对不起，此应用服务不允许删除！";
            return false;
        }

        /// <summary>
        /// 是否允许停止应用
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="appCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool IsAllowStop(string sysPath, string appCode, out string errMsg)
        {
            // AllowStop's text is compared with "1". An app missing from the config is allowed.
            errMsg = "";

            AppCfgInfor appInfor = GetAppInforByAppCode(sysPath, appCode, out errMsg);

            if (appInfor == null || appInfor.AllowStop.ToString() == "1")
            {
                return true;
            }

            errMsg = "对不起，此应用服务不允许停止！";
            return false;
        }

        /// <summary>
        /// Reads the app's entry from WebAPIConfig.xml at sysPath, so it must run while that entry
        /// still exists; with no entry or no details it does nothing. Each detail's route is
        /// removed and its DLL unloaded, and then the app domain is unloaded once for the whole
        /// app. With unReg true it also runs Regsvr32 /u on the listed components; install and
        /// remove pass true, and stop passes false.
        /// </summary>
        private static void UnLoadCfg(string sysPath, string appPath, string appCode, bool unReg, out string errMsg)
        {
            #region //---删除一个应用端的步骤---//
            /*
             * 1、删除应用（必要的话先关闭）
             * 2、还原应用组件注册信息
             * 
             */
            #endregion

            AppCfgInfor appInfo = GetAppInforByAppCode(sysPath, appCode, out errMsg);
            if (appInfo == null || appInfo.AppDetailInforList == null)
            {
                return;
            }

            foreach (Kingdee.DRAVEZA.MobWeb.Entity.AppCfgDetailInfor appDetailInfor in appInfo.AppDetailInforList)
            {
                WebAPIStart.RemoveRoute(appInfo.AppCode, appDetailInfor.RouteName);
                ReomoteLoader.UnLoadAppDLL(appInfo.AppCode, appDetailInfor.RouteName);
            }
            ReomoteLoader.UnLoadAppDomain(appInfo.AppCode);

            //还原应用组件注册信息
            if (unReg)
            {
                UnRegisterFiles(appPath, appInfo);
            }
        }

        #endregion 打开或关闭单个应用

        #region  获取在应用平台上的App

        /// <summary>
        /// The version file is first downloaded into an emptied temp folder. When isCheckModify is
        /// true and its lastModifyTime matches the stored copy, an empty list is returned with
        /// errMsg empty. Otherwise the app list named by the version file's xmlUrl is downloaded
        /// and parsed, and the temp folder is cleared. Any earlier failure returns an empty list
        /// with errMsg set, and a parse that keeps no entries returns null.
        /// </summary>
        public static List<StoreAppInfor> GetAllAPIInfors(string productId, string sysPath, string downLoadUrl,bool isCheckModify ,string productVer, out string errMsg)
        {
            List<StoreAppInfor> GetAppInfors = new List<StoreAppInfor>();
            errMsg = "";
            try
            {

                //---1:检查和创建临时目录---//
                if (!DownLoadAppReleaseConfig(sysPath, downLoadUrl, out errMsg))
                {
                    return GetAppInfors;
                }

                //---2:检查应用平台是否有发生改变---//
                if (isCheckModify && !IsExistModify(sysPath, out errMsg))
                {
                    return GetAppInfors;
                }

                //---3:应用平台已经改变，从应用平台下载包含应用信息xml-----//
                //返回Xml文件
                if (!DownLoadAllAppInforList(sysPath, out errMsg))
                {
                    return GetAppInfors;
                }

                //---5:解析xml文档-----//
                string appListFileName = sysPath + "temp\\AppInforList.xml";
                GetAppInfors = GetMoAppInfors(productId, appListFileName, productVer);


                //---6:清除下载的临时文件-----//
                DeleteFilesAndDirectorys(sysPath + TEMP_DIRECTORY);

            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }

            return GetAppInfors;
        }

        /// <summary>
        /// Empties the temp folder and saves the file at appStoreURL as temp\VersionModify4.xml.
        /// IsExistModify and DownLoadAllAppInforList read that file next, so this method must run
        /// before them.
        /// </summary>
        private static bool DownLoadAppReleaseConfig(string sysPath, string appStoreURL, out string errMsg)
        {
            errMsg = "";

            #region//---检查temp目录是否存在,不存在则创建-----//
            string tempPath = sysPath + TEMP_DIRECTORY;
            if (Directory.Exists(tempPath))
            {
                // DeleteFilesAndDirectorys empties the folder but keeps strPath itself, so the
                // CreateDirectory call below only creates anything when temp did not exist.
                DeleteFilesAndDirectorys(tempPath);
            }

            Directory.CreateDirectory(tempPath);
            #endregion

            #region//---下载版本号Xml-----//
            string localFilleAllName = tempPath + "\\VersionModify4.xml";
            bool suc = FileOperatorDAL.SaveFileFromUrl(6000, localFilleAllName, appStoreURL, out errMsg);

            if (!suc)
            {
                errMsg = "下载VersionModify.xml版本控制文件失败--" + errMsg;
                return false;
            }
            #endregion

            return true;
           
        }

        /// <summary>
        /// 版本判断
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool IsExistModify(string sysPath, out string errMsg)
        {
            // Returns true only when the freshly downloaded version file has a non-empty
            // lastModifyTime that differs, ignoring case, from the one in the stored copy at
            // sysPath. Both times are read before the copy, and the download then replaces the
            // stored file whatever the outcome, so the next call compares against this download.
            // Example: stored "A" and downloaded "B" returns true and stores "B"; a repeat call
            // with "B" returns false. A failed copy is ignored.
            errMsg = "";
            string tempFilePath = sysPath + "temp\\VersionModify4.xml";
            string filePath = sysPath + "VersionModify4.xml";

            //判断版本控制文件最后一次的修改日期是否发生了变化
            string tempTime = GetFileLastModifyTime(tempFilePath);
            string time = GetFileLastModifyTime(filePath);

            try
            {
                File.Copy(tempFilePath, filePath, true);
            }
            catch
            { }

            if (tempTime == null || tempTime.Length == 0
                || tempTime.ToLower() == time.ToLower())
            {
                errMsg = "";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取版本的最后修改时间
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static string GetFileLastModifyTime(string filePath)
        {

            // Returns "" when the file is missing and null when the response element has no
            // lastModifyTime child. Load or parse exceptions from XDocument reach the caller.
            if (!WebAPICommon.IsFileExist(filePath))
            {
                return "";
            }

            XDocument doc = XDocument.Load(filePath);
            string time = doc.Element("response").Elements()
                .Where(el => el.Name == "lastModifyTime")
                .Select(el => el.Value).FirstOrDefault();

            return time;
        }

        /// <summary>
        /// 获取xml文件//获取网上的应用程序列表
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool DownLoadAllAppInforList(string sysPath, out string errMsg)
        {
            // The list URL is not passed in; it is read from the xmlUrl element of the version
            // file downloaded earlier, so DownLoadAppReleaseConfig must have run first. A missing
            // or empty xmlUrl fails without any download.
            errMsg = "";
            string filePath = sysPath + "temp\\VersionModify4.xml";
            string localFilleAllName = sysPath + "temp\\AppInforList.xml";
            XDocument versionDoc = XDocument.Load(filePath);

            string mortgageUrl = versionDoc.Element("response").Elements()
                .Where(el => el.Name == "xmlUrl")
                .Select(el => el.Value).FirstOrDefault();

            if (mortgageUrl == null || mortgageUrl.Length == 0)
            {
                errMsg = "下载应用列表的xml文件失败,没有URL";
                return false;
            }

            bool suc = FileOperatorDAL.SaveFileFromUrl(6000, localFilleAllName, mortgageUrl.ToString(), out errMsg);

            if (!suc)
            {
                errMsg = "下载应用列表的xml文件失败--" + errMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取应用列表的XML文件
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private static bool DownLoadSingleAppInforList(string sysPath, string downLoadUrl, out string errMsg)
        {
            // Saves downLoadUrl straight to temp\AppInforList.xml, the path GetMoAppInfors reads,
            // without any version file.
            errMsg = "";

           
            string localFilleAllName = sysPath + "temp\\AppInforList.xml";
            bool suc = FileOperatorDAL.SaveFileFromUrl(6000, localFilleAllName, downLoadUrl.ToString(), out errMsg);

            if (!suc)
            {
                errMsg = "下载应用信息xml文件失败--" + errMsg;
                return false;
            }
     
            return true;
        }

        /// <summary>
        /// 获取应用标识下载列表
        /// </summary>
        /// <param name="appListFileName"></param>
        /// <returns></returns>
        private static List<StoreAppInfor> GetMoAppInfors(string productId, string appListFileName, string productVer)
        {
            #region//---解析从应用平台请求到的应用列表--//
            //<response>
            //    <state value="13"/>
            //    <apps>
            //    <mainservice>
            //        <appName>应用名称</appName>
            //        <appCode>应用标识</appCode>
            //        <appType></appType>
            //        <summary>描述信息</summary>
            //        <orderUrl></orderUrl>
            //        <buyUrl></buyUrl>
            //        <logoSmallUrl></logoSmallUrl>
            //        <logoMiddlesUrl></logoMiddlesUrl>
            //        <logoLargenUrl></logoLargenUrl>
            //        <version>应用的版本号</version>
            //        <date>2013-11-25 10:24:51</date>
            //        <price>0</price>
            //        <vendor>版本提供方</vendor>
            //        <price>xx</price>
            //        <newVersionDate></newVersionDate>
            //        <billPluginApp>
            //            <url>${applicationURL}/page/bill_detail.htm?appCode=400001&amp;type=KIS.MOBILE.MOBILEMAIN# / Bill / Detail</url>
            //            <template>/application/400001#/Bill/Detail/{0}/{1}/{2}</template>
            //            <exeFile>KIS.MOBILE.MOBILEMAIN.exe</exeFile>
            //        </billPluginApp>
            //        <param1></param1>
            //        <param2></param2>
            //        <param3></param3>
            //    </mainservice>
            //    <mainservice>
            #endregion

            string tempFileName = appListFileName;
            // Returns null rather than an empty list in three cases: the file is missing,
            // response/apps has no mainservice entries, or IsSupportPro rejects every entry.
            if (!WebAPICommon.IsFileExist(tempFileName))
            {
                return null;
            }

            //---解析应用列表文件与显示界面控件绑定---//
            XDocument doc = XDocument.Load(tempFileName);
            List<XElement> appInforList = doc.Element("response").Element("apps").Elements("mainservice").Select(service => service).ToList();
            if (appInforList == null || appInforList.Count == 0)
            {
                return null;
            }

            List<StoreAppInfor> GetAppInfors = new List<StoreAppInfor>();
            StoreAppInfor storeAppInfor = null;
            foreach (XElement tempEle in appInforList)
            {
                // Each mainservice element becomes one StoreAppInfor. An absent child element
                // leaves the matching property at its default, except DetailURL and MainFileName,
                // which are always set (to empty when there is no value).
                storeAppInfor = new StoreAppInfor();
                storeAppInfor.ProductID = productId;

                if (tempEle.Element("appCode") != null)
                {
                    storeAppInfor.AppCode = tempEle.Element("appCode").Value;
                }
                if (tempEle.Element("appName") != null)
                {
                    storeAppInfor.AppCaption = tempEle.Element("appName").Value;
                }
                if (tempEle.Element("version") != null)
                {
                    storeAppInfor.PackageVersion = tempEle.Element("version").Value;
                }
                if (tempEle.Element("price") != null)
                {
                    storeAppInfor.Price = tempEle.Element("price").Value;
                }
                if (tempEle.Element("vendor") != null)
                {
                    storeAppInfor.Provider = tempEle.Element("vendor").Value;
                }
                if (tempEle.Element("summary") != null)
                {
                    storeAppInfor.Description = tempEle.Element("summary").Value;
                }
                if (tempEle.Element("billPluginApp") != null)
                {
                    if (tempEle.Element("billPluginApp").Element("url") != null)
                    {
                        storeAppInfor.ReleDownloadURL = tempEle.Element("billPluginApp").Element("url").Value;
                    }
                }

                //更新URL
                storeAppInfor.DetailURL = "";
                if (tempEle.Element("orderUrl") != null)
                {
                    storeAppInfor.OrderURL = tempEle.Element("orderUrl").Value;
                }
                if (tempEle.Element("buyUrl") != null)
                {
                    storeAppInfor.BuyURL = tempEle.Element("buyUrl").Value;
                }
                if (tempEle.Element("newVersionDate") != null)
                {
                    storeAppInfor.Date = tempEle.Element("newVersionDate").Value;
                }

                if (tempEle.Element("appLogo") != null && tempEle.Element("appLogo").Element("appproperty") != null
                    && tempEle.Element("appLogo").Element("appproperty").Element("value") != null)
                {
                    // ImageURL is read from appLogo/appproperty/value. DownLoadImagesByOnline
                    // skips apps without it when local data exists.
                    storeAppInfor.ImageURL = tempEle.Element("appLogo").Element("appproperty").Element("value").Value;
                }
                if (tempEle.Element("isFree") != null)
                {
                    // bool.Parse accepts only "true" or "false", ignoring case. Any other isFree
                    // text throws and ends the whole parse, and the exception goes to the caller's
                    // catch.
                    storeAppInfor.IsFree = bool.Parse(tempEle.Element("isFree").Value);
                }

                if (tempEle.Element("appType") != null)
                {
                    storeAppInfor.AppType = tempEle.Element("appType").Value;
                }
                if (tempEle.Element("billPluginApp") != null && tempEle.Element("billPluginApp").Element("exeFile") != null)
                {
                    storeAppInfor.MainFileName = tempEle.Element("billPluginApp").Element("exeFile").Value;
                }
                else
                {
                    storeAppInfor.MainFileName = "";
                }

                if (tempEle.Element("funcControl") != null)
                {
                    storeAppInfor.FuncControl = tempEle.Element("funcControl").Value;
                }
                if (tempEle.Element("groupName") != null)
                {
                    storeAppInfor.GroupName = tempEle.Element("groupName").Value;
                }
                if (tempEle.Element("sortIndex")!=null)
                {
                    storeAppInfor.SortIndex = tempEle.Element("sortIndex").Value;
                }
                if (tempEle.Element("addType") != null)
                {
                    storeAppInfor.AddType = tempEle.Element("addType").Value;
                }

                // The optional appVersion element decides whether this app is offered for
                // productVer.
                if (IsSupportPro(productVer, tempEle.Element("appVersion")))
                {
                    GetAppInfors.Add(storeAppInfor);
                }
               
            }

            if (GetAppInfors != null && GetAppInfors.Count > 0)
            {
                return GetAppInfors;
            }

            return null;
        }

        /// <summary>
        /// No appVersion element means supported, and an element with empty text means not
        /// supported. Otherwise the text must equal "all" ignoring case, contain productVer
        /// anywhere, or contain "M" after its first character. Example: productVer "V5" with text
        /// "V4,V5" matches at index 3, while text "V4" gives false. An empty productVer matches any
        /// non-empty text, because IndexOf of an empty string returns 0.
        /// </summary>
        private static bool IsSupportPro(string productVer, XElement tempEle)
        {
            bool isSupport = false;
            if (tempEle != null)
            {//版本控制节点
                string appVersions = tempEle.Value;
                if (!string.IsNullOrEmpty(appVersions))
                {
                    if (appVersions.ToLower() == "all" || appVersions.IndexOf(productVer) >=0 || appVersions.IndexOf("M")>0)
                    {
                        isSupport = true;
                    }
                }
            }
            else
            {
                isSupport = true;
            }
            return isSupport;
        }

        #endregion 获取在应用平台上的App
        
        #region  获取单个应用的信息

        /// <summary>
        /// Unlike GetAllAPIInfors, this skips the version check and returns null, not an empty
        /// list, after a failed download or an exception. It does not create or empty the temp
        /// folder first; DeleteFilesAndDirectorys clears it afterwards.
        /// </summary>
        public static List<StoreAppInfor> GetSingleAPIInfors(string productId, string sysPath, string downLoadUrl, string productVer, out string errMsg)
        {
            List<StoreAppInfor> GetAppInfors = new List<StoreAppInfor>();
            errMsg = "";
            try
            {
                //---2:下载包含应用信息xml-----//
                //返回Xml文件
                if (!DownLoadSingleAppInforList(sysPath,downLoadUrl, out errMsg))
                {
                    return null;
                }

                //---3:解析xml文档-----//
                string appListFileName = sysPath + "temp\\AppInforList.xml";
                GetAppInfors = GetMoAppInfors(productId, appListFileName, productVer);


                //---4:清除下载的临时文件-----//
                DeleteFilesAndDirectorys(sysPath + TEMP_DIRECTORY);

            }
            catch (Exception ex)
            {
                GetAppInfors = null;
                errMsg = ex.Message;
            }

            return GetAppInfors;
        }
        #endregion

        #region//---下载静态数据 图片-----//

        /// <summary>
        /// With no local data, logos for every store app are queued. Otherwise a store app is
        /// queued only when all of these hold: a local entry has the same AppCode (case-sensitive),
        /// the store app has an ImageURL, and either its date is more than 60 seconds later than
        /// the local one or the local logo.png is missing or empty. In that branch, store apps with
        /// no local counterpart are not queued. Always returns true, and the downloads themselves
        /// are left to ImageBatchDownload.
        /// </summary>
        public static bool DownLoadImagesByOnline(List<StoreAppInfor> allStoreAppInfors,  List<StoreAppInfor> allLocalStoreAppInfors, out string errMsg)
        {
            errMsg = "";

            List<StoreAppInfor> wMoAppInforItem_List_Modify = new List<StoreAppInfor>();

            if (allLocalStoreAppInfors == null || allLocalStoreAppInfors.Count == 0)
            {
                ImageBatchDownload download = new ImageBatchDownload(allStoreAppInfors);
                download.StartDownLoad();
            }
            else
            {
                foreach (StoreAppInfor item in allStoreAppInfors)
                {
                    foreach (StoreAppInfor item2 in allLocalStoreAppInfors)
                    {  // AppCode 相等，且日期改变或本地图片为空，需下载图片
                        if (item.AppCode == item2.AppCode && !string.IsNullOrEmpty(item.ImageURL)
                            && (IsDateChanged(item2.Date, item.Date) || IsImageNull(item.AppCode)))
                        {
                            wMoAppInforItem_List_Modify.Add(item);
                            // The loop stops at the first matching local entry, so each store app
                            // is queued at most once.
                            break;
                        }
                    }
                }
                ImageBatchDownload download = new ImageBatchDownload(wMoAppInforItem_List_Modify);
                download.StartDownLoad();
            }
            return true;
        }

        /// <summary>
        /// 本地应用是否需要升级（应用商店的版本比本地新）
        /// </summary>
        /// <param name="serverVersion">应用商店的版本（测试应用取测试版本）</param>
        /// <param name="appMainPath">该版本应用包的下载地址</param>
        public static bool IsAppNeedUpdate(LocalAppInfor localApp, StoreAppInfor storeApp, out string serverVersion, out string appMainPath)
        {
            // The beta version and beta URL are used when the lower-cased code is listed in
            // APILicenseManager.hashBetaAppCodes and a beta URL exists. The version and URL chosen
            // are returned through the out parameters either way.
            serverVersion = storeApp.PackageVersion;
            appMainPath = storeApp.ReleDownloadURL;
            if (APILicenseManager.hashBetaAppCodes != null && APILicenseManager.hashBetaAppCodes[storeApp.AppCode.ToLower()] != null
                && !string.IsNullOrEmpty(storeApp.BetaDownloadURL))
            {
                serverVersion = storeApp.BetaVersion;
                appMainPath = storeApp.BetaDownloadURL;
            }

            Version sVer, lVer;
            // When both strings parse as Version, the comparison is numeric, so "1.2.10" beats
            // "1.2.9" and an older store version returns false. If either fails to parse, for
            // example "1.0-beta", any textual difference counts as an update, with null treated as
            // empty.
            if (Version.TryParse(serverVersion, out sVer) && Version.TryParse(localApp.LocalPackageVer, out lVer))
            {
                return sVer > lVer;
            }
            return (serverVersion ?? "") != (localApp.LocalPackageVer ?? "");
        }

        //判断日期是否改变
        public static bool IsDateChanged(string lDate, string sDate)
        {
            // Returns true only when sDate is more than 60 seconds after lDate. Example: 90
            // seconds later gives true, while 30 seconds later or any earlier time gives false. An
            // unparsable or null date reaches the catch and gives false.
            try
            {
                //--时间大于1分钟，代表改变
                if ((DateTime.Parse(sDate) - DateTime.Parse(lDate)).TotalSeconds > 60)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        //判断是否图片文件为空
        static bool IsImageNull(string appCode)
        {
            // Returns true when AppService\<appCode> under WebAPICommon.SYS_PATH is missing, or
            // when its logo.png is missing or zero bytes. MoveFiles never copies logo.png, so an
            // install does not put it there.
            string filePath = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.SYS_PATH + "\\AppService\\" + appCode;
            if (!Directory.Exists(filePath))
            {
                return true;
            }
            FileInfo fileInfo = new FileInfo(filePath + "\\logo.png");
            if ((fileInfo.Exists == true && fileInfo.Length == 0) || fileInfo.Exists == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues every local entry for StartReDownLoad without any date or file checks. Null or
        /// empty input does nothing, and the method always returns true.
        /// </summary>
        public static bool DownLoadImagesByUnline(List<StoreAppInfor> allLocalStoreAppInfors, out string errMsg)
        {
            errMsg = "";

            if (allLocalStoreAppInfors != null && allLocalStoreAppInfors.Count > 0)
            {
                ImageBatchDownload download = new ImageBatchDownload(allLocalStoreAppInfors);
                download.StartReDownLoad();
            }

            return true;
        }

        #endregion//---下载静态数据 图片-----//

        #region 处理应用的安装失败文件

        /// <summary>
        /// With no configured apps, every folder under AppService loses its AppFailFilesConfig.xml
        /// without the listed files being deleted, which also clears the block in
        /// IsNeedRestartServer. With configured apps, each app folder goes through
        /// RemoveFailFilesCommon instead, which keeps the config while any listed file survives. A
        /// null config returns after the scan; an empty list runs the scan and then an empty loop.
        /// </summary>
        public static void RemoveFailFiles(WebAPICfg apiCfg)
        {
            string errMsg = "";
            if (apiCfg == null || apiCfg.AppInforList == null || apiCfg.AppInforList.Count == 0)
            {
                DirectoryInfo appDir = new DirectoryInfo(WebAPICommon.SYS_PATH + "\\AppService");
                if (appDir.Exists)
                {
                    DirectoryInfo[] tempApps = appDir.GetDirectories();
                    foreach (DirectoryInfo tempApp in tempApps)
                    {
                        try
                        {
                            if (WebAPICommon.IsFileExist(tempApp.FullName + "\\AppFailFilesConfig.xml"))
                            {
                                File.Delete(tempApp.FullName + "\\AppFailFilesConfig.xml");
                            }
                        }
                        catch
                        { }
                    }
                }
            }

            if (apiCfg == null || apiCfg.AppInforList == null)
            {
                return;
            }
     
            string appPath = "";
            foreach (Kingdee.DRAVEZA.MobWeb.Entity.AppCfgInfor appInfor in apiCfg.AppInforList)
            {
                appPath = WebAPICommon.SYS_PATH + "\\AppService\\" + appInfor.AppCode;
                RemoveFailFilesCommon(appPath);
            }
        }

        /// <summary>
        /// Tries to delete each renamed file listed in AppFailFilesConfig.xml. DeleteFiles swallows
        /// errors, so success is checked by looking for each file afterwards. The config is deleted
        /// only when none of the files remain, so IsNeedRestartServer stays true until a later call
        /// removes the rest.
        /// </summary>
        public static void RemoveFailFilesCommon(string appPath)
        {
            string errMsg="";
            AppFilesCfg oldAppFilesCfg = AppFilesConfigDAL.LoadAppFilesCfg(appPath, "AppFailFilesConfig.xml", out errMsg);

            if (oldAppFilesCfg != null && oldAppFilesCfg.AppFileList != null)
            {
                bool isAdd = true;
                foreach (string item in oldAppFilesCfg.AppFileList)
                {
                    DeleteFiles(item);
                    if (WebAPICommon.IsFileExist(item))
                    {//文件没有删除
                        isAdd = false;
                    }
                }

                try
                {
                    if (isAdd)
                    {
                        File.Delete(appPath + "\\AppFailFilesConfig.xml");
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns true when any path listed in the app folder's AppFailFilesConfig.xml still
        /// exists, that is, a *_old file renamed aside by MoveFiles has not yet been deleted. A
        /// missing config or list gives false.
        /// </summary>
        private static bool IsNeedRestartServer(string appPath)
        {
            bool isRestart = false;
             string errMsg="";
            AppFilesCfg oldAppFilesCfg = AppFilesConfigDAL.LoadAppFilesCfg(appPath, "AppFailFilesConfig.xml", out errMsg);

            if (oldAppFilesCfg != null && oldAppFilesCfg.AppFileList != null)
            {
                foreach (string item in oldAppFilesCfg.AppFileList)
                {
                    if (WebAPICommon.IsFileExist(item))
                    {//文件还在原来的地方
                        isRestart = true;
                    }
                }
            }

            return isRestart;
        }
        #endregion 处理安装失败文件

              
        #region 推送绑定信息

        /// <summary>
        /// Sends Mode "1" with one item per local app from APIManagerDBDAL.GetLocalAppInfos, each
        /// carrying code, create time, status text and version. A DB exception returns false with
        /// its message. With no local apps, PostBindFrontInfor returns true without sending
        /// anything.
        /// </summary>
        public static bool PostAllBindFrontInfor(string EID, string productId, string appServerVer, string productVer, string appServerIP, string netID, out string errMsg)
        {
            errMsg = "";

            AppBindFrontInfor BindInfor = new AppBindFrontInfor()
            {
                EID = EID,
                Mode = "1",
                ProductID = productId,
                AppServer_Ver = appServerVer,
                Product_Ver = productVer,
                NetID = netID
            };

            AppBindFrontItemInfor frontItemInfor;
            try
            {
                frontItemInfor = null;
                List<LocalAppInfor> LocalAppInfoList = APIManagerDBDAL.GetLocalAppInfos(productId);
                foreach (LocalAppInfor LocalAppInfoItem in LocalAppInfoList)
                {
                    frontItemInfor = new AppBindFrontItemInfor();
                    frontItemInfor.AppCode = LocalAppInfoItem.AppCode;
                    frontItemInfor.CreateTime = LocalAppInfoItem.CreateDate;
                    frontItemInfor.On = LocalAppInfoItem.Status.ToString();
                    frontItemInfor.Ver = LocalAppInfoItem.LocalPackageVer;
                    BindInfor.ServerList.Add(frontItemInfor);
                }
            }
            catch (Exception ex)
            {
                errMsg = "推送云端失败：" + ex.Message;
                return false;
            }

            return PostBindFrontInfor(BindInfor, appServerIP, out errMsg);
        }

        /// <summary>
        /// Sends Mode "0" with at most one item. appStatu "-1" sends the code with empty time and
        /// version. "1" and "0" look the app up and send nothing when it is not found locally, and
        /// any other value adds no item. With no item, PostBindFrontInfor returns true without a
        /// request, so true does not show that anything was posted.
        /// </summary>
        public static bool PostSingleBindFrontInfor(string EID, string productId, string appCode, string appStatu
            , string appServerVer, string productVer, string appServerIP, string netID, out string errMsg)
        {
            errMsg = "";
            bool isSuc = false;

            try
            {
                AppBindFrontInfor BindInfor = new AppBindFrontInfor()
                {
                    EID = EID,
                    Mode = "0",
                    ProductID = productId,
                    AppServer_Ver = appServerVer,
                    Product_Ver = productVer,
                    NetID = netID
                };

                AppBindFrontItemInfor frontItemInfor = new AppBindFrontItemInfor()
                {
                    AppCode = appCode
                };
                LocalAppInfor LocalAppInfoItem;
                switch (appStatu)
                {
                    case "-1": //删除
                        frontItemInfor.CreateTime = "";
                        frontItemInfor.On = appStatu;
                        frontItemInfor.Ver = "";
                        BindInfor.ServerList.Add(frontItemInfor);
                        break;
                    case "1": //更新或安装
                    case "0": //停用启用
                        LocalAppInfoItem = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, productId);
                        if (LocalAppInfoItem != null)
                        {
                            frontItemInfor.CreateTime = LocalAppInfoItem.CreateDate;
                            frontItemInfor.On = appStatu;
                            frontItemInfor.Ver = LocalAppInfoItem.LocalPackageVer;
                            BindInfor.ServerList.Add(frontItemInfor);
                        }
                        break;
                }

                isSuc = PostBindFrontInfor(BindInfor, appServerIP, out errMsg);
            }
            catch (Exception ex)
            {
                isSuc = false;
                errMsg = ex.Message;
            }
            return isSuc;
        }

        /// <summary>
        /// Builds a form body of URL-encoded fields, with NetID sent under the fInstance_ID key and
        /// ServerList serialized to JSON by Newtonsoft.Json before encoding. The body is posted as
        /// UTF-8 to a fixed path under appServerIP. A null bindInfor or an empty ServerList returns
        /// true at once. resultStr receives FileOperatorDAL.PostData's out value, or the URL and
        /// message after an exception.
        /// </summary>
        private static bool PostBindFrontInfor(AppBindFrontInfor bindInfor, string appServerIP, out string resultStr)
        {
            resultStr = "";
            bool isSuc = false;
            string url = "";
            try
            {
                StringBuilder temp = new StringBuilder();
                if (bindInfor != null && bindInfor.ServerList.Count > 0)
                {
                    temp.Append("EID=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.EID));
                    temp.Append("&ProductID=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.ProductID));
                    temp.Append("&Mode=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.Mode));
                    temp.Append("&AppServer_Ver=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.AppServer_Ver));
                    temp.Append("&Product_Ver=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.Product_Ver));
                    temp.Append("&fInstance_ID=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(bindInfor.NetID));
                    temp.Append("&ServiceList=");
                    temp.Append(System.Web.HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(bindInfor.ServerList)));

                    url = appServerIP + "/kisplus/openapi/KISPlusUploadService";

                    isSuc = FileOperatorDAL.PostData(url, temp.ToString(), System.Text.Encoding.UTF8, out resultStr);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                resultStr = "Url:" + url + "\r\nMessage" + ex.Message;
                isSuc = false;
            }

            return isSuc;
        }

        #endregion 推送绑定信息

        #region 应用不同的移动操作

        /// <summary>
        /// 压缩包中的文件相对安装目录
        /// </summary>
        /// <param name="compressDirectory"></param>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private static string GetCompressFileName(string compressDirectory, string appCode)
        {
            // Picks the package root inside the extraction folder. With no subfolders, the root is
            // the folder itself, without a trailing separator. With exactly one subfolder and no
            // files, it is that subfolder: temp\APP1 holding only APP1 gives temp\APP1\APP1\.
            // Anything else gives the folder with a trailing separator, and a missing folder gives
            // "".
            string compressRealtiveDirectory = "";

            if (Directory.Exists(compressDirectory))
            {
                DirectoryInfo compressDirInfo = new DirectoryInfo(compressDirectory);

                //情况1：可能是第一层一个所有的文件，包括WebAPIConfig.xml、应用的组件文件和各个自定义程序包等、app应用服务的所有文件都在。  （data  +  logo.png  + WebAPIConfig.xml）
                if (compressDirInfo.GetDirectories().Length == 0)
                {
                    compressRealtiveDirectory = compressDirectory;
                }

                //情况2：也可能第一层是一个跟应用标识相同的文件夹目录，文件夹目录下包含WebAPIConfig.xml、应用的组件文件和各个自定义程序包等。 （appCode  +  data  +  logo.png  + WebAPIConfig.xml）
                else if (compressDirInfo.GetDirectories().Length == 1 && compressDirInfo.GetFiles().Length == 0)
                {
                    compressRealtiveDirectory = compressDirectory + "\\" + compressDirInfo.GetDirectories()[0].Name + "\\";
                }

                else
                {
                    //情况3：两种情况都不是，则执行这种情况
                    compressRealtiveDirectory = compressDirectory + "\\";
                }
            }

            return compressRealtiveDirectory;
        }

        /// <summary>
        /// Calls the SaveFileFromUrl overload without the numeric first argument that the XML
        /// downloads pass, and prefixes any error message.
        /// </summary>
        private static bool DownLoadAppFile(string saveFileAllName, string downLoadURL, out string errMsg)
        {
            bool isSuc = FileOperatorDAL.SaveFileFromUrl(saveFileAllName, downLoadURL, out errMsg);
            if (!isSuc)
            {
                errMsg = "下载应用压缩文件失败--" + errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 从 XXX/XXX/XX/ObjectName 获取ObjectName
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="lastChar"></param>
        /// <returns></returns>
        private static string GetFileNameFromPath(string filePath, char lastChar)
        {
            // Returns the text after the last lastChar. Example: "a/b/app.zip" has its last '/' at
            // index 3, so Substring(4, 7) gives "app.zip". With no separator, or with one only at
            // index 0, the result is "", which DecompressFile then rejects as an unknown format.
            string fileName = "";
            int lastIndex = filePath.LastIndexOf(lastChar);
            if (lastIndex > 0)
            {
                fileName = filePath.Substring(lastIndex + 1, filePath.Length - lastIndex - 1);
            }

            return fileName;
        }

        /// <summary>
        /// 判断压缩文件的后缀
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static CompressType GetFileExtension(string fileName)
        {
            // Matches by substring, not by ending, and checks .rar first: "app.zip" is Zip and
            // "app.rar.zip" is Rar. The check is case-sensitive, so "APP.ZIP" is Undefine.
            if (fileName.Contains(".rar"))
            {
                return CompressType.Rar;
            }
            else if (fileName.Contains(".zip"))
            {
                return CompressType.Zip;
            }

            return CompressType.Undefine;
        }

        /// <summary>
        /// 解压下载的压缩文件.
        /// </summary>
        private static bool DecompressFile(string compressDirectory, string saveFileName, string saveFileAllName, out string errMsg)
        {
            // Dispatches on the downloaded file name. Undefine fails with a message, so only rar
            // and zip packages install.
            errMsg = "";
            //##判断解压文件的格式
            switch (GetFileExtension(saveFileName))
            {
                case CompressType.Rar:
                    if (!DecompressRarFile(saveFileAllName, compressDirectory, out errMsg))
                    {
                        return false;
                    }
                    break;
                case CompressType.Zip:
                    if (!DecompressZipFile(saveFileAllName, compressDirectory, out errMsg))
                    {
                        return false;
                    }
                    break;
                case CompressType.Undefine:
                    errMsg = "未能识别的压缩文件格式 ";
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 解压压缩后的rar包
        /// </summary>
        /// <param name="rarFileName">下载下来的rar包地址</param>
        /// <param name="decompressPath">rar解压后存放的目录地址</param>
        private static bool DecompressRarFile(string rarFileName, string decompressPath, out string errMsg)
        {
            // The archive must exist and be non-empty, and YSCompressEx.KD must be present in a
            // fixed folder under Common Program Files. The tool runs hidden with the archive and
            // target folder as arguments, the method waits for it to exit, and then deletes the
            // archive. The tool's exit code is not read, so later steps judge whether extraction
            // produced a package.
            errMsg = "";
            try
            {
                //---创建解压的路径---//
                if (!Directory.Exists(decompressPath))
                {
                    Directory.CreateDirectory(decompressPath);
                }

                if (!WebAPICommon.IsFileExist(rarFileName))
                {
                    errMsg = "压缩文件不存在！";
                    return false;
                }

                FileInfo fileInfo = new FileInfo(rarFileName);
                if (fileInfo.Length == 0)
                {
                    errMsg = "压缩文件异常，无法解压缩！";
                    return false;
                }

                string appPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) 
                    + "\\Kingdee\\YSCompressEx.KD";

                if (!WebAPICommon.IsFileExist(appPath))
                {
                    errMsg = "rar解压缩需要的YSCompressEx.KD文件！";
                    return false;
                } 
                
                //--开始解压文件（使用Process.Start方式）---//
                string arg = " x -o+ -inul \"" + rarFileName + "\" \"" + decompressPath + "\"  ";

                ProcessStartInfo processInfo = new ProcessStartInfo(appPath, arg);
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process process = Process.Start(processInfo);
                process.WaitForInputIdle();
                process.WaitForExit();

                if (process == null)
                {
                    errMsg = "解压缩过程出现异常，解压缩失败！";
                    return false;
                }

                process.Close();
                process.Dispose();
            
                fileInfo.Delete();
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "Rar压缩文件解压失败--" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解压压缩后的zip包
        /// </summary>
        /// <param name="zipFileName">下载下来的zip包地址</param>
        /// <param name="decompressPath">zip解压后存放的目录地址</param>
        private static bool DecompressZipFile(string zipFileName, string decompressPath, out string ErrMsg)
        {
            // Ionic.Zip extracts every entry into decompressPath and overwrites existing files
            // without prompting. Unlike the rar path, the archive is left in temp, and the later
            // temp cleanup removes it.
            ErrMsg = "";
            try
            {
                using (ZipFile zipper1 = new ZipFile(zipFileName))
                {
                    zipper1.ExtractAll(decompressPath, ExtractExistingFileAction.OverwriteSilently);
                }

            }
            catch (Exception ex)
            {
                ErrMsg = "解压Zip文件失败--" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断应用标识是否存在
        /// </summary>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private static bool IsExistAppCode(string appPath, string appCode, out string errMsg)
        {
            // Looks up appCode, ignoring case, in the WebAPIConfig loaded from the given path;
            // callers pass the system path. A config that cannot be loaded counts as not
            // installed, with errMsg from the loader.
            errMsg = "";
            WebAPICfg apiCfg = WebAPIConfigDAL.LoadWebAPICfg(appPath, out errMsg);
            if (apiCfg == null)
            {
                return false;
            }

            AppCfgInfor appInfor = apiCfg.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == appCode.ToLower()).FirstOrDefault();

            if (appInfor != null)
            {
                return true;
            }

            return false;
        }

        private static AppCfgInfor CreateAppInforByAppCode(string filePath, string appCode, string appName, out string errMsg)
        {
            // Only the first app entry in the package's WebAPIConfig.xml is used. Its AppCode and
            // AppName are replaced by the caller's values and written back to the extracted file
            // before it is returned. Example: a package entry coded X, installed as code Y, is
            // saved and registered as Y.
            WebAPICfg apiCfg = WebAPIConfigDAL.LoadWebAPICfg(filePath, out errMsg);
            if (apiCfg == null)
            {
                return null;
            }

            if (apiCfg.AppInforList == null || apiCfg.AppInforList.Count == 0)
            {
                return null;
            }

            apiCfg.AppInforList[0].AppCode = appCode;
            apiCfg.AppInforList[0].AppName = appName;
            WebAPIConfigDAL.SaveWebAPICfg(apiCfg, filePath, out errMsg);
            return apiCfg.AppInforList[0];
        }

        /// <summary>
        /// 通过应用标识获取应用的信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private static AppCfgInfor GetAppInforByAppCode(string filePath, string appCode, out string errMsg)
        {
            // Returns null when the config cannot be loaded or no entry matches the code, ignoring
            // case. Callers treat null as an absent app.
            errMsg = "";
            WebAPICfg webApiCfg = WebAPIConfigDAL.LoadWebAPICfg(filePath, out errMsg);
            if (webApiCfg == null)
            {
                return null;
            }

            AppCfgInfor appInfor = webApiCfg.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == appCode.ToLower()).FirstOrDefault();

            return appInfor;
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        private static bool MoveFiles(string fromPath, string toPath, out string errMsg, List<string> moveFiles, List<string> moveFailFiles)
        {
            // Copies fromPath into toPath recursively, creating folders as needed and skipping
            // logo.png and the two file-list configs by name. Each target path written goes into
            // moveFiles. When a copy over an existing target fails, the target is renamed to
            // <name>_old<ext> (replacing any earlier one) and recorded in moveFailFiles, and the
            // copy is repeated. Example: a held lib.dll becomes lib_old.dll and the new lib.dll is
            // written beside it. When no target exists, a failed copy records nothing.
            errMsg = "";

            try
            {
                // A trailing separator is added so file and folder names can be appended directly.
                // An empty toPath throws here and the method returns false.
                if (toPath[toPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    toPath += Path.DirectorySeparatorChar;
                }

                if (!Directory.Exists(toPath))
                {
                    Directory.CreateDirectory(toPath);
                }

                string[] fileList = Directory.GetFileSystemEntries(fromPath);
                foreach (string file in fileList)
                {
                    //是文件夹
                    if (Directory.Exists(file))
                    {
                        MoveFiles(file, toPath + Path.GetFileName(file), out errMsg,moveFiles,moveFailFiles);
                    }
                    else if (IsSpecailFile(Path.GetFileName(file)))
                    {//不拷贝特殊文件
                        continue;
                    }
                    else
                    {
                        string newPath = toPath + Path.GetFileName(file);
                        try
                        {
                            File.Copy(file, newPath, true);
                            //保存下覆盖成功的文件，以备卸载时删除
                            moveFiles.Add(newPath);
                        }
                        catch
                        {//覆盖失败
                            if (WebAPICommon.IsFileExist(newPath))
                            {
                                string oldfile = toPath + Path.GetFileNameWithoutExtension(file) + "_old" + Path.GetExtension(file);
                                if (WebAPICommon.IsFileExist(oldfile))
                                {
                                    File.Delete(oldfile);
                                }

                                //采用先重命名，在进行拷贝，在不重启服务器的情况下，覆盖dll文件
                                File.Move(newPath, oldfile);

                                moveFailFiles.Add(oldfile);

                                //在对文件进行拷贝
                                File.Copy(file, newPath, true);

                                //保存下覆盖成功的文件，以备卸载时删除
                                moveFiles.Add(newPath);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, including one from the rename or the repeated copy, ends the whole
                // walk. Files already copied stay where they are.
                errMsg = ex.Message;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Matches logo.png, AppFailFilesConfig.xml and AppFilesConfig.xml ignoring case, so a
        /// package cannot overwrite the app's logo or its install records.
        /// </summary>
        private static bool IsSpecailFile(string fileName)
        {
            if (fileName.ToLower() == "logo.png".ToLower()
                || fileName.ToLower() == "AppFailFilesConfig.xml".ToLower()
                || fileName.ToLower() == "AppFilesConfig.xml".ToLower())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 还原应用组件注册信息
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="appInfor"></param>
        private static void RegisterFiles(string appPath, AppCfgInfor appInfor)
        {
            // Starts Regsvr32 silently in the app folder for each non-empty FileName in every
            // detail's register list. The processes are not awaited, so the install continues
            // while registration may still be running.
            if (appInfor.AppDetailInforList == null)
            {
                return;
            }

            foreach (AppCfgDetailInfor appDetailInfor in appInfor.AppDetailInforList)
            {
                if (appDetailInfor.AppRegisterInforList != null)
                {
                    foreach (AppCfgRegisterInfor register in appDetailInfor.AppRegisterInforList)
                    {
                        if (register.FileName != null && register.FileName.Length > 0)
                        {
                            //执行注册文件
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "Regsvr32.exe",
                                WorkingDirectory = appPath,
                                Arguments = "/s " + register.FileName,
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 还原应用组件反注册信息
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="appInfor"></param>
        private static void UnRegisterFiles(string appPath, AppCfgInfor appInfor)
        {
            // Works like RegisterFiles but with /u, and is also not awaited. It runs from the app
            // folder, so UnLoadCfg calls it before any files are deleted.
            if (appInfor.AppDetailInforList == null)
            {
                return;
            }

            foreach (AppCfgDetailInfor appDetailInfor in appInfor.AppDetailInforList)
            {
                if (appDetailInfor.AppRegisterInforList != null)
                {
                    foreach (AppCfgRegisterInfor register in appDetailInfor.AppRegisterInforList)
                    {
                        if (register.FileName != null && register.FileName.Length > 0)
                        {
                            //执行反注册文件
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "Regsvr32.exe",
                                WorkingDirectory = appPath,
                                Arguments = "/u /s " + register.FileName,
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        private static void DeleteFilesAndDirectorys(string strPath)
        {
            //删除文件夹里的所有文件
            if (Directory.Exists(strPath))
            {
                // For a folder, deletes every file at any depth and then its subfolders through
                // DeleteDirectorys, keeping strPath itself. For a file path, deletes the file. The
                // helpers swallow individual delete errors.
                string[] files = Directory.GetFiles(strPath, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    DeleteFiles(file);
                }
                //再删除文件夹
                DeleteDirectorys(strPath);
            }

            if (WebAPICommon.IsFileExist(strPath))
            {
                DeleteFiles(strPath);
            }
        }

        /// <summary>
        /// If the delete fails, the method clears a ReadOnly attribute and tries once more. A
        /// second failure is silent, so callers that need to know check whether the file still
        /// exists, as RemoveFailFilesCommon does.
        /// </summary>
        public static void DeleteFiles(string strFilePath)
        {
            try
            {
                File.Delete(strFilePath);
            }
            catch
            {
                try
                {
                    FileInfo fi = new FileInfo(strFilePath);
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                    {
                        fi.Attributes = FileAttributes.Normal;
                    }
                    File.Delete(strFilePath);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        private static void DeleteDirectorys(string strPath)
        {
            //上一级文件夹
            string[] directories = Directory.GetDirectories(strPath);
            // Deletes subfolders of strPath but not strPath itself. A subfolder that has
            // subfolders of its own is recursed into rather than deleted, and a failed delete is
            // retried once after clearing ReadOnly.
            try
            {
                foreach (string dir in directories)
                {
                    DirectoryInfo theDir = new DirectoryInfo(dir);
                    if (theDir.GetDirectories().Length > 0)
                    {
                        DeleteDirectorys(dir);
                    }
                    else
                    {
                        try
                        {
                            Directory.Delete(dir);
                        }
                        catch
                        {
                            try
                            {
                                if (theDir.Attributes.ToString().IndexOf("ReadOnly") != -1)
                                {
                                    theDir.Attributes = FileAttributes.Normal;
                                }
                                Directory.Delete(dir);
                            }
                            catch
                            { }
                        }
                    }

                }
            }
            catch
            {
            }
        }

        #endregion 应用不同的移动操作

        /// <summary>
        /// 初始化应用的路由配置
        /// </summary>
        /// <param name="appInfor"></param>
        /// <returns></returns>
        private static bool InitiaConfig(AppCfgInfor appInfor,InitiaGLParam iniParm, out string errMsg)
        {
            // Acts only on details already flagged NeedRoute "1". With none flagged, or no
            // details, it returns true without creating a domain. The domain is created once, and
            // then each detail gets a route and a DLL. The first failure removes that route, that
            // DLL and the whole domain, and returns false without trying the later details.
            errMsg = "";
            if (appInfor == null || appInfor.AppDetailInforList == null)
            {
                return true;
            }

            List<AppCfgDetailInfor> AppDetailInforList = appInfor.AppDetailInforList.Where(appDetailInforItem => appDetailInforItem.NeedRoute == "1").ToList();
            if (AppDetailInforList == null || AppDetailInforList.Count == 0)
            {
                return true;
            }

            ReomoteLoader.LoadAppDomain(iniParm.SysPath, appInfor.AppCode);
            foreach (AppCfgDetailInfor appDetailInfor in AppDetailInforList)
            {
                WebAPIStart.AddRoute(appInfor.AppCode, appDetailInfor.RouteName, appDetailInfor.RouteName, out errMsg);

                if (!ReomoteLoader.LoadAppDll(iniParm, appInfor, appDetailInfor.RouteName, appDetailInfor.DllName, appDetailInfor.IsEncrypt, out errMsg))
                {
                    ReomoteLoader.UnLoadAppDLL(appInfor.AppCode, appDetailInfor.RouteName);
                    ReomoteLoader.UnLoadAppDomain(appInfor.AppCode);
                    WebAPIStart.RemoveRoute(appInfor.AppCode, appDetailInfor.RouteName);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 修改XML配置文件
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="appCode"></param>
        /// <param name="newAppInfor"></param>
        /// <returns></returns>
        private static bool WebAPIConfigModifyItem(string sysPath, string appCode, AppCfgInfor newAppInfor, out string errMsg)
        {
            // Replaces the entry for appCode (matched ignoring case) with newAppInfor, which is
            // appended at the end of the list. With no old entry, List.Remove(null) returns false
            // and the new entry is still added. A null newAppInfor only removes the entry.
            errMsg = "";
            try
            {
                WebAPICfg webAPIConfig = WebAPIConfigDAL.LoadWebAPICfg(sysPath, out errMsg);

                if (webAPIConfig == null)
                {
                    return false;
                }

                //--Step1:移除旧的应用信息
                AppCfgInfor oldAppInfor = webAPIConfig.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == appCode.ToLower()).FirstOrDefault();
                webAPIConfig.AppInforList.Remove(oldAppInfor);

                //--Step2:添加新的应用信息
                if (newAppInfor != null)
                {
                    webAPIConfig.AppInforList.Add(newAppInfor);
                }

                //--Step3:修改XMl文档，保存新的应用信息
                if (!WebAPIConfigDAL.SaveWebAPICfg(webAPIConfig, sysPath, out errMsg))
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                errMsg = " 修改本地配置文件WebAPIConfig异常--" + ex.Message;

                return false;
            }

            return true;
        }

             /// <summary>
        /// 修改XML配置文件
        /// </summary>
        /// <param name="sysPath"></param>
        /// <param name="appCode"></param>
        /// <returns></returns>
        private static bool WebAPIConfigDeleteItem(string sysPath, string appCode, out string errMsg)
        {
            // A code that is not present returns true without rewriting the file. Otherwise the
            // entry is removed and the config saved.
            errMsg = "";
            try
            {
                WebAPICfg webAPIConfig = WebAPIConfigDAL.LoadWebAPICfg(sysPath, out errMsg);

                if (webAPIConfig == null)
                {
                    return false;
                }

                //--Step1:移除旧的应用信息
                AppCfgInfor oldAppInfor = webAPIConfig.AppInforList.Where(appInforItem => appInforItem.AppCode.ToLower() == appCode.ToLower()).FirstOrDefault();
                if (oldAppInfor == null)
                {
                    return true;
                }
                webAPIConfig.AppInforList.Remove(oldAppInfor);

      
                //--Step3:修改XMl文档，保存新的应用信息
                if (!WebAPIConfigDAL.SaveWebAPICfg(webAPIConfig, sysPath, out errMsg))
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                errMsg = " 修改本地配置文件WebAPIConfig异常--" + ex.Message;

                return false;
            }

            return true;
        }


        /// <summary>
        /// Appended to the system path with no separator. sysPath + TEMP_DIRECTORY and the sysPath
        /// + "temp\..." literals used elsewhere name the same folder only when the system path ends
        /// with a separator.
        /// </summary>
        public const string TEMP_DIRECTORY = "temp";
    }
}
