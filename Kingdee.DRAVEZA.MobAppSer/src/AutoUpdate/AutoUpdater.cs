/*
 * Checks for and starts updates of the installed platform. It compares a local YSUpdate.xml with a
 * newly downloaded one through a COM checker, and starts the external YSUpdate.exe when an update
 * applies. RunUpdateByUser and RunUpdateBySys follow one path: read the local XML, get the new
 * XML, install the updater's own DLL and EXE if both are staged, then pass a command line to the
 * checker in UpradePlatFile and act on its result. The manual run downloads the new XML before
 * deciding and shows dialogs. The system run uses the copy already in Update\New and fetches the
 * next one on a thread. All state is kept in instance fields, and NeedStopMainProc reports whether
 * the main process should stop after a run.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.InteropServices;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer.AutoUpdate
{
    /// <summary>
    /// One instance holds the paths and product identity read at construction. Each Run method
    /// overwrites the two XML info fields when it is called.
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// WinINet call that removes one URL's entry from the local internet cache.
        /// </summary>
        [DllImport("Wininet.dll", CharSet = CharSet.Ansi)]
        private static extern long DeleteUrlCacheEntryA(string lpszUrlName);

        #region 变量

        /// <summary>
        /// Shared platform folder under Common Program Files. YSUpdate.exe is started from here,
        /// and the updater's own DLL and EXE are copied into it.
        /// </summary>
        private string mDravezaPlatformPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles)
            + "\\Kingdee\\DRAVEZA\\KISAPPPLATFORM\\";
        private string mProductID;
        private string mProductVer;
        /// <summary>
        /// Serial number and soft code stay null when GUtility.BizProductInfo is null at
        /// construction. String concatenation then writes them as empty elements in the client XML.
        /// </summary>
        private string mProductSNO;
        private string mSrvSoftCode;
        /// <summary>
        /// Application base directory. mUpdateFloder is its AutoUpdate subfolder, and the main exe
        /// path passed to YSUpdate.exe is built on it.
        /// </summary>
        private string mDravezaPlusSetPath;
        private string mUpdateFloder;
        /// <summary>
        /// This flag also picks the from value (afterlogin or beforelogin) in the client XML. It
        /// also makes a staged self-update abort instead of install.
        /// </summary>
        private bool mLoadByUser;   //是否是用户手动运行

        //升级前的Xml信息
        private UpdateXMLInfo mLocalXmlInfo;

        //新的Xml信息
        private UpdateXMLInfo mLastXmlInfo;

        /// <summary>
        /// Set when YsUpdate.exe was started for a full or part update, or when the self-update
        /// step returned false. RunUpdateBySys skips the follow-up XML download once it is set.
        /// </summary>
        private bool mStopMainProcess = false;

        #endregion

        /// <summary>
        /// Only stores identity and paths. No file is read until GetCurrentVersion or a Run method
        /// is called.
        /// </summary>
        public AutoUpdater(string productID, string productVer)
        {
            mProductID = productID;
            mProductVer = productVer;

            mDravezaPlusSetPath = AppDomain.CurrentDomain.BaseDirectory;
            mUpdateFloder = mDravezaPlusSetPath + "AutoUpdate\\";

            if (GUtility.BizProductInfo != null)
            {
                mProductSNO = GUtility.BizProductInfo.SerialNo;
                mSrvSoftCode = GUtility.BizProductInfo.SoftCode;
            }
        }

        //取得本地版本号
        public string GetCurrentVersion()
        {
            // Resets the local info first, so a missing YSUpdate.xml yields a null version instead
            // of one left by an earlier call.
            mLocalXmlInfo = new UpdateXMLInfo();
            if (WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdate.xml"))
                mLocalXmlInfo = GetUpdateInfoByXML(mUpdateFloder + "YSUpdate.xml");
            return mLocalXmlInfo.PlatVer;
        }

        /// <summary>
        /// Manual check. Unlike RunUpdateBySys, it reports missing files in a message box and
        /// downloads the new YSUpdate.xml synchronously before comparing, so the result reflects
        /// the server at the time of the click. Exceptions are shown as an error message.
        /// </summary>
        public void RunUpdateByUser()
        {
            mLoadByUser = true;
            try
            {
                WriteUpdateLog("***********************准备手动升级");
                // Update.ini supplies Url and MainExeFile, and the local YSUpdate.xml supplies the
                // versions for the client XML. Without both, no command line can be built.
                if (!WebAPICommon.IsFileExist(mUpdateFloder + "Update.ini") || !WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdate.xml"))
                {
                	GUtility.ShowOKMessage("系统文件缺失，无法升级。");
                    WriteUpdateLog("本地升级配置文件不存在");
                    return;
                }

                //取得本地XMl信息
                mLocalXmlInfo = new UpdateXMLInfo();
                if (WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdate.xml"))
                    mLocalXmlInfo = GetUpdateInfoByXML(mUpdateFloder + "YSUpdate.xml");

                string newFile = mUpdateFloder + "Update\\New\\YSUpdate.xml";
                // Downloads before the existence check. If the download fails and no earlier copy
                // exists, mLastXmlInfo keeps its prior value. On a fresh instance that value has a
                // null XmlVersion, which leads to the no-update message.
                DownloadNewYSUpdateXML();
                if (WebAPICommon.IsFileExist(newFile))
                    mLastXmlInfo = GetUpdateInfoByXML(newFile);

                //没有新的版本，返回
                if (mLastXmlInfo.XmlVersion == null)
                {
                    // Reached when the new XML is absent or has no version node. A file that has
                    // the node always gives at least "." from GetUpdateInfoByXML.
                    ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    return;
                }

                //升级自动更新程序
                if (!UpgradeAutoUpdateSelfFile())
                {
                    // A false result only happens when both updater files are staged during a
                    // manual run. The main process is then flagged to stop instead of the platform
                    // being checked.
                    mStopMainProcess = true;
                    return;
                }

                // Runs the COM check and acts on its result. Dialogs appear because mLoadByUser is
                // true.
                UpradePlatFile();
            }
            catch (System.Exception err)
            {
                GUtility.ShowErrorMessage("升级处理出错：" + err.Message);
            }
        }

        /// <summary>
        /// Silent check at startup. Message boxes are replaced by log entries, and exceptions go to
        /// the management log.
        /// </summary>
        public void RunUpdateBySys()
        {
            mLoadByUser = false;    //非用户启动
            try
            {
                WriteUpdateLog("***********************准备升级");
                if (!WebAPICommon.IsFileExist(mUpdateFloder + "Update.ini") || !WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdate.xml"))
                {
                    WriteUpdateLog("本地升级配置文件不存在");
                    return;
                }

                //取得本地XMl信息
                mLocalXmlInfo = new UpdateXMLInfo();
                if (WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdate.xml"))
                    mLocalXmlInfo = GetUpdateInfoByXML(mUpdateFloder + "YSUpdate.xml");

                string newFile = mUpdateFloder + "Update\\New\\YSUpdate.xml";
                // No download here. The decision uses the XML left in Update\New by an earlier
                // DownloadNewYSUpdateXML, and a fresh copy is fetched afterwards on a thread.
                if (WebAPICommon.IsFileExist(newFile))
                    mLastXmlInfo = GetUpdateInfoByXML(newFile);

                //没有新的版本，返回
                if (mLastXmlInfo.XmlVersion == null)
                {
                    // With no new version to compare against, it only starts fetching the new XML
                    // for a later run.
                    DownloadXMLThread();
                    return;
                }

                //升级自动更新程序
                if (!UpgradeAutoUpdateSelfFile())
                {
                    mStopMainProcess = true;
                    return;
                }

                UpradePlatFile();
                // Skipped when mStopMainProcess was set by starting YsUpdate.exe.
                if (!mStopMainProcess)
                    DownloadXMLThread();
            }
            catch (System.Exception err)
            {
                FileOperatorDAL.WriteManageLog("执行自动升级程序异常：" + err.Message);
            }
        }

        /// <summary>
        /// Starts DownloadNewYSUpdateXML on a new thread and returns at once. Nothing waits for it.
        /// Because a new Thread is a foreground thread by default, it keeps the process alive until
        /// the download ends.
        /// </summary>
        private void DownloadXMLThread()
        {
            ThreadStart RunFunc = new ThreadStart(DownloadNewYSUpdateXML);
            Thread thd = new Thread(RunFunc);
            thd.Start();
        }

        //升级平台文件
        private void UpradePlatFile()
        {
            // Both values come from the BaseSet section of Update.ini, and both are empty strings
            // if the file is missing.
            string newUpdateFileUrl = GetConfigInfo("Url");
            string exeFile = GetConfigInfo("MainExeFile");

            // The client XML is built from mLocalXmlInfo, so the local XML must be loaded before
            // this call.
            string retXML = CreateLocalXMLInfo(mDravezaPlusSetPath + "YSUpdate.xml");

            string cmdLineStr = CreateCmd(mDravezaPlatformPath +"YSUpdate.exe", mUpdateFloder, newUpdateFileUrl, mDravezaPlusSetPath + exeFile, retXML);

            // Late-bound COM call. The checker is created from its ProgID, and CheckUpdate is
            // invoked by name with the command line and the integer 1. The returned integer is
            // cast to CheckUpdateType. If the ProgID is not registered, GetTypeFromProgID returns
            // null and CreateInstance throws, which ends in the caller's catch.
            Type YSchecker = Type.GetTypeFromProgID("YSUpdateChecker.YSUpdateChecker.1");
            object obj = Activator.CreateInstance(YSchecker);
            CheckUpdateType retType = (CheckUpdateType)YSchecker.InvokeMember("CheckUpdate", System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[] { cmdLineStr, 1 });
            WriteUpdateLog("retType=" + retType.ToString());
            WriteUpdateLog(mDravezaPlatformPath + "YsUpdate.exe " + cmdLineStr);

            // Manual runs only show dialogs, except for a full update. System runs start
            // YsUpdate.exe for part updates and server checks. CUT_NOT_AUTHORIZED has no case and
            // falls to default.
            switch (retType)
            {
                case CheckUpdateType.CUT_InRun:
                    if (mLoadByUser)
                        ShowTipsNoUpdate("升级程序正在运行，请稍候再试。");
                    break;
                case CheckUpdateType.CUT_LATEST:
                    if (mLoadByUser)
                        ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    break;
                case CheckUpdateType.CUT_FULL_UPDATE:
                    obj = null;
                    //整包升级，返回此结果时，本地过期，使用更新面包升级
                    bool unRemind;
                    // A full update prompts in both modes. Confirming starts YsUpdate.exe and
                    // flags the main process to stop.
                    if (ShowTipsUpdate(mLoadByUser, out unRemind))
                    {
                        Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.RunExe(mDravezaPlatformPath + "YsUpdate.exe", cmdLineStr);
                        WriteUpdateLog("进行了整包升级");
                        mStopMainProcess = true;
                    }
                    else if (unRemind)
                    {
                        // Declining with the don't-remind box stores the new version in the
                        // registry and deletes the staged Update folder. The CUT_NEED_CHECK_SERVER
                        // case later compares against this stored value.
                        UnRemindUpdateVer = mLastXmlInfo.XmlVersion;
                        Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.DeleteDirFile(mUpdateFloder + "Update\\");
                    }
                    break;
                case CheckUpdateType.CUT_PART_UPDATE:
                    obj = null;
                    //散包升级，返回此结果时本地正确，直接更新面包升级，最后停止主程序
                    if (mLoadByUser)
                    {
                        ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    }
                    else
                    {
                        // Only system runs apply a part update, silently and without a prompt. A
                        // manual run reports it as already up to date.
                        Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.RunExe(mDravezaPlatformPath + "YsUpdate.exe", cmdLineStr);
                        WriteUpdateLog("进行了散包升级");
                        mStopMainProcess = true;
                    }
                    break;
                case CheckUpdateType.CUT_PART_UPDATE_NEXT:
                    if (mLoadByUser) ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    break;
                // System runs start YsUpdate.exe unless the new version equals the stored
                // don't-remind version. For example, stored "1.2.05" with new "1.2.05" skips,
                // while new "1.2.06" starts it. An empty new version always starts it, and
                // mStopMainProcess is not set in this case.
                case CheckUpdateType.CUT_NEED_CHECK_SERVER:
                    //需与服务器通信，当前升级无形式
                    if (mLoadByUser)
                        ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    else if(mLastXmlInfo.XmlVersion == "" || mLastXmlInfo.XmlVersion != UnRemindUpdateVer )
                            Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.RunExe(mDravezaPlatformPath + "YsUpdate.exe", cmdLineStr);
                    break;
                case CheckUpdateType.CUT_UPDATE_NEED_UPDATE:
                    if (mLoadByUser)
                        ShowTipsNoUpdate("已经是最新版本,无需升级。");
                    break;
                // Only logged, with no message even for a manual run.
                case CheckUpdateType.CUT_ERROR:
                    WriteUpdateLog("发生未知错误");
                    break;
                default:
                    break;
            }
        }

        //提示已经时最新版本
        private void ShowTipsNoUpdate(string msg)
        {
            // Modal dialog owned by the main window. It shows the installed version and the
            // history file from the AutoUpdate folder, not the staged one.
            AutoUpdateWindow dialog = new AutoUpdateWindow();
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.LocalVersion = mLocalXmlInfo.PlatVer;

            dialog.NeedUpdate = false;
            if (WebAPICommon.IsFileExist(mUpdateFloder + "YSUpdateHistory.txt"))
                dialog.HistoryList = File.ReadAllText(mUpdateFloder + "YSUpdateHistory.txt");

            dialog.ShowDialog();
        }

        private bool ShowTipsUpdate(bool runByUser, out bool unRemind)
        {
            // Centered on screen instead of owned, unlike ShowTipsNoUpdate. The history is read
            // from the staged Update folder, so the notes shown belong to the new version.
            AutoUpdateWindow dialog = new AutoUpdateWindow();
            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            dialog.NeedUpdate = true;
            dialog.RunByUser = runByUser;
            dialog.LocalVersion = mLocalXmlInfo.PlatVer;
            if (WebAPICommon.IsFileExist(mUpdateFloder + "Update\\YSUpdateHistory.txt"))
                dialog.HistoryList = File.ReadAllText(mUpdateFloder + "Update\\YSUpdateHistory.txt");

            dialog.ShowDialog();

            // Both outputs are read from the dialog after ShowDialog returns, so they reflect the
            // user's final choices.
            unRemind = dialog.UnRemind;
            
            return dialog.ConfirmUpdate;
        }

        //创建supgrade参数
        private string CreateCmd(string ysUpdateExePath, string updateFloder, string updateFileUrl, string exeFile, string clientInfoXML)
        {
            // Builds the /path, /url, /apiurl, /setpath, /run and /client switches. Each value is
            // in double quotes and each switch starts with a space.
            StringBuilder sb = new StringBuilder();

            sb.Append(" /path:\"" + updateFloder + "\"");
            int len = updateFileUrl.Length;
            if (updateFileUrl.Substring(len - 1, 1) == "/")
                updateFileUrl = updateFileUrl.Substring(0, len - 1);
            sb.Append(" /url:\"" + updateFileUrl + "\"");
            sb.Append(" /apiurl:\"http://api.updates.example/api/portal.do\"");
            sb.Append(" /setpath:\"" + mDravezaPlusSetPath + "\"");
            sb.Append(" /run:\"" + exeFile + "\"");
            sb.Append(" /client:\"" + clientInfoXML + "\"");

            return sb.ToString();
        }

        private string CreateLocalXMLInfo(string XMLPath)
        {
            // Value for the from element: afterlogin for manual runs, beforelogin for system runs.
            string from = mLoadByUser ? "afterlogin" : "beforelogin";
            StringBuilder sb = new StringBuilder();
            // ^ stands where double quotes would be, so the string holds no double quote that
            // would end the quoted /client switch in CreateCmd.
            sb.Append("<?xml version=^1.0^ encoding=^utf-8^?>");
            sb.Append("<clientInfo>");
            sb.Append("<gAppCode>" + mProductID + "</gAppCode>");
            sb.Append("<gMainVersion>2.0M</gMainVersion>");
            // Both sub-version elements carry the local XmlVersion. Null fields from a missing
            // local XML concatenate as empty text.
            sb.Append("<gSubVersion>" + mLocalXmlInfo.XmlVersion + "</gSubVersion>");
            sb.Append("<aAppCode>S1S009S005</aAppCode>");
            sb.Append("<aMainVersion>" + mLocalXmlInfo.PlatVer + "</aMainVersion>");
            sb.Append("<aSubVersion>" + mLocalXmlInfo.XmlVersion + "</aSubVersion>");
            sb.Append("<serialNumber>" + mProductSNO + "</serialNumber>");
            sb.Append("<signature>" + mSrvSoftCode + "</signature>");
            sb.Append("<from>" + from + "</from>");
            sb.Append("<os>" + GFunction.GetWindowsVersion() + "</os>");
            sb.Append("</clientInfo>");
            return sb.ToString();
        }

        //更新自身文件
        private bool UpgradeAutoUpdateSelfFile()
        {
            string[] fileNames = { "YSUpdateChecker.dll", "YSupdate.exe" };
            string[] fileSrc = new string[fileNames.Length];
            string[] fileTrg = new string[fileNames.Length];
            int i = 0;
            int iHave = 0;
            for (i = 0; i < fileNames.Length; i++)
            {
                fileSrc[i] = mUpdateFloder + "update\\" + fileNames[i];
                if (WebAPICommon.IsFileExist(fileSrc[i]))
                {
                    fileTrg[i] = mDravezaPlatformPath + fileNames[i];
                    iHave++;
                }
            }
            // All or nothing: the files are installed only when every one is staged. A partial set
            // is deleted instead of installed.
            if (iHave == fileNames.Length)
            {
                // A manual run never installs them. It reports an update in progress and returns
                // false, which makes the caller flag the main process to stop.
                if (mLoadByUser)
                {
                    ShowTipsNoUpdate("更新正在进行中。");
                    return false;
                }
                for (i = 0; i < fileNames.Length; i++)
                {
                    // Overwrites the installed copy, then removes the staged file. Both names end
                    // in .exe or .dll, so each one is also registered.
                    File.Copy(fileSrc[i], fileTrg[i], true);
                    string ext = fileTrg[i].Substring(fileTrg[i].LastIndexOf('.')).ToLower();
                    if (ext == ".exe" || ext == ".dll")
                        GFunction.RegistDllOCX(fileTrg[i]);
                    File.Delete(fileSrc[i]);
                }
            }
            else
            {
                for (i = 0; i < fileSrc.Length; i++)
                    if (WebAPICommon.IsFileExist(fileSrc[i]))
                        File.Delete(fileSrc[i]);
            }
            return true;
        }

        /// <summary>
        /// Reads one key from the BaseSet section of Update.ini with a length of 255. Returns an
        /// empty string when the ini file is missing.
        /// </summary>
        private string GetConfigInfo(string name)
        {
            string strValue = "";
            string iniFile = mUpdateFloder + "Update.ini";
            if (!WebAPICommon.IsFileExist(iniFile))
                return strValue;

            strValue = GUtility.IniReadValue(iniFile, "BaseSet", name, 255);
            return strValue;
        }

        //从XML中取帮更新、产品版本号
        public struct UpdateXMLInfo
        {
            public string XmlVersion;   //Xml中版本号1.0.00
            public string PlatVer;    //EasyV3中的版本号1.0.0.0
        }

        /// <summary>
        /// Reads the ver, minver and productver attributes from /update/version. For example,
        /// ver="1.2" and minver="05" give XmlVersion "1.2.05". Any exception is swallowed and the
        /// fields stay null, which callers treat as no version.
        /// </summary>
        private UpdateXMLInfo GetUpdateInfoByXML(string xmlPath)
        {
            UpdateXMLInfo info = new UpdateXMLInfo();
            try
            {
                XmlOperation xmlObj = new XmlOperation(xmlPath);

                XmlNode node = xmlObj.GetXmlNode("/update/version");
                if (node != null)
                {
                    info.XmlVersion = xmlObj.GetAttValXmlNode(node, "ver") + "."
                            + xmlObj.GetAttValXmlNode(node, "minver");
                    info.PlatVer = xmlObj.GetAttValXmlNode(node, "productver");
                }
            }
            catch
            {
            }
            return info;
        }

        //不再提醒的版本
        private string UnRemindUpdateVer
        {
            get
            {
                // The {0} slot receives WOW6432Node\ on 64-bit Windows and nothing otherwise. The
                // setter builds the same path.
                string key = @"SOFTWARE\{0}Kingdee\Draveza\Mobile\";
                if (System.Environment.Is64BitOperatingSystem)
                    key = string.Format(key, @"WOW6432Node\");
                else
                    key = string.Format(key, @"");
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key);
                // A missing key or value reads as an empty string.
                if (subKey != null)
                    return (string)subKey.GetValue("DonotRemindUpdate_ProductVer") ?? "";
                else
                    return "";
            }
            set
            {
                string key = @"SOFTWARE\{0}Kingdee\Draveza\Mobile\";
                if (System.Environment.Is64BitOperatingSystem)
                    key = string.Format(key, @"WOW6432Node\");
                else
                    key = string.Format(key, @"");
                // Opens the key for writing, creating it if absent, and stores the value under the
                // same name the getter reads.
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key, true);
                if (subKey == null)
                    subKey = Registry.LocalMachine.CreateSubKey(key);
                subKey.SetValue("DonotRemindUpdate_ProductVer", value);
            }
        }

        private void WriteUpdateLog(string content)
        {
            // DateTime.Today carries a midnight time, so the stamp records only the day.
            FileOperatorDAL.WriteFile(mUpdateFloder + "UpdateLog.txt", content + "\r\n时间：" + DateTime.Today.ToString() + "\r\n");
        }

        /// <summary>
        /// Mirrors the integers returned by the COM CheckUpdate call, which UpradePlatFile casts
        /// directly to this type.
        /// </summary>
        enum CheckUpdateType
        {
            CUT_InRun = -1,    //更新程序正在运行
            CUT_LATEST = 0,    //最新版本
            CUT_NOT_AUTHORIZED = 1, //未授权
            CUT_FULL_UPDATE = 2,  //需面包更新
            CUT_PART_UPDATE = 3,  //需散包更新
            CUT_PART_UPDATE_NEXT = 4, //需散包更新（下次启动更新）
            CUT_NEED_CHECK_SERVER = 5,
            CUT_UPDATE_NEED_UPDATE = 6,
            CUT_ERROR = 7
        }

        /// <summary>
        /// Meant to be read after a Run method. True when YsUpdate.exe was started for a full or
        /// part update, or when a manual run found staged updater files.
        /// </summary>
        public bool NeedStopMainProc
        {
            get { return mStopMainProcess; }
        }

        private void DownloadNewYSUpdateXML()
        {
            string url = GetConfigInfo("Url");
            if (!Directory.Exists(mUpdateFloder + "Update"))
                Directory.CreateDirectory(mUpdateFloder + "Update");
            string target = mUpdateFloder + "Update\\New\\";
            if (!Directory.Exists(target))
                Directory.CreateDirectory(target);
            target = DownloadFile(url + "YSUpdate.xml", target);
            // The outcome is only logged; nothing else reacts to a failed download.
            if (!WebAPICommon.IsFileExist(target))
                WriteUpdateLog("升级xml下载失败");
            else
                WriteUpdateLog("升级xml已下载：" + target);
        }

        /// <summary>
        /// Clears the cache entry first so GFunction.DownloadFile fetches the server copy, not a
        /// cached one. Returns the downloaded path only if that file exists, otherwise an empty
        /// string.
        /// </summary>
        private string DownloadFile(string url, string target)
        {
            DeleteUrlCacheEntryA(url);

            string path = GFunction.DownloadFile(url, target);
            if (WebAPICommon.IsFileExist(path))
                return path;
            else
                return "";
        }
    }
}
