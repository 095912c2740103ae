/*
 * Checks for and applies platform updates, either at startup or on user request, by comparing a
 * local update descriptor XML with a newer one fetched from the Url in Update.ini. Both entry
 * points parse the two descriptors into mLocalXmlInfo and mLastXmlInfo. They then replace the
 * updater's own two files and build a command line and client-info XML for a COM checker, whose
 * result decides whether to prompt, launch the external updater exe or do nothing. Several
 * outcomes set mStopMainProcess, which callers read through NeedStopMainProc after the run. The
 * startup path compares against a descriptor downloaded on an earlier run and starts a background
 * download for the next one, while the user path downloads first and then compares.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 平台在线自动更新
    /// </summary>
    class AutoUpdater
    {
        private string mProductID;
        private string mProductVer;
        private string mProductSNO;
        private string mSrvSoftCode;
        /// <summary>
        /// Application base directory; every install path below is built by appending to it
        /// directly.
        /// </summary>
        private string mKisPlusSetPath;
        /// <summary>
        /// Working folder holding Update.ini, the installed YSUpdate.xml and the Update\ subfolder,
        /// where downloaded descriptors and files land.
        /// </summary>
        private string mUpdateFloder;
        /// <summary>
        /// Chosen by the entry point: true shows dialogs and sends "afterlogin" in the client XML,
        /// false runs silently and sends "beforelogin".
        /// </summary>
        private bool mLoadByUser;
        /// <summary>
        /// Descriptor of the installed platform; a default struct has null fields, so a missing or
        /// unreadable file leaves PlatVer and XmlVersion null.
        /// </summary>
        private UpdateXMLInfo mLocalXmlInfo;
        /// <summary>
        /// Descriptor of the newest downloaded platform; a null XmlVersion is the signal that no
        /// usable new descriptor exists.
        /// </summary>
        private UpdateXMLInfo mLastXmlInfo;
        /// <summary>
        /// Set when an update was launched or cannot proceed; exposed through NeedStopMainProc.
        /// </summary>
        private bool mStopMainProcess;
        /// <summary>
        /// Shared program files folder where the external updater exe and the checker dll live;
        /// UpgradeAutoUpdateSelfFile copies new copies of both here.
        /// </summary>
        private string mKisPlatformPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\Kingdee\\KIS\\KISAPPPLATFORM\\";

        /// <summary>
        /// WinINet call that removes any locally cached copy of a URL, so the next download goes to
        /// the server.
        /// </summary>
        [DllImport("Wininet.dll", EntryPoint = "DeleteUrlCacheEntryA")]
        private static extern long DeleteUrlCacheEntry(string lpszUrlName);

        public AutoUpdater(string productID, string productVer)
        {
            mProductID = productID;
            mProductVer = productVer;
            mKisPlusSetPath = AppDomain.CurrentDomain.BaseDirectory;
            mUpdateFloder = mKisPlusSetPath + "AutoUpdate\\";
            // With no product info, serial number and soft code stay null, and the client XML then
            // carries empty elements for them.
            if (EncryptGUtility.BizProductInfo != null)
            {
                mProductSNO = EncryptGUtility.BizProductInfo.SerialNo;
                mSrvSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
            }
        }

        /// <summary>
        /// 是否需要停止主程序
        /// </summary>
        public bool NeedStopMainProc
        {
            get { return mStopMainProcess; }
        }

        /// <summary>
        /// 获得本地平台版本
        /// </summary>
        /// <returns></returns>
        public string GetCurrentVersion()
        {
            // Reset first so that a missing file yields a null version instead of one left over
            // from an earlier call.
            mLocalXmlInfo = new UpdateXMLInfo();
            string localXml = mUpdateFloder + "YSUpdate.xml";
            if (WebAPICommon.IsFileExist(localXml))
            {
                mLocalXmlInfo = GetUpdateInfoByXML(localXml);
            }
            return mLocalXmlInfo.PlatVer;
        }

        /// <summary>
        /// 用户手动检查更新
        /// </summary>
        public void RunUpdateByUser()
        {
            mLoadByUser = true;
            try
            {
                GUtility.WriteSerLog(GUtility.DisText(529));
                string localXml = mUpdateFloder + "YSUpdate.xml";
                // Both the config file and the installed descriptor are required; without them a
                // message is shown and logged and nothing else runs.
                if (!WebAPICommon.IsFileExist(mUpdateFloder + "Update.ini") || !WebAPICommon.IsFileExist(localXml))
                {
                    GUtility.ShowOKMessage(GUtility.DisText(530));
                    GUtility.WriteSerLog(GUtility.DisText(530));
                    return;
                }

                mLocalXmlInfo = new UpdateXMLInfo();
                if (WebAPICommon.IsFileExist(localXml))
                {
                    mLocalXmlInfo = GetUpdateInfoByXML(localXml);
                }

                string newXml = mUpdateFloder + "Update\\New\\YSUpdate.xml";
                // Downloaded synchronously so the comparison uses the server's current descriptor;
                // if the download fails, a file left in New by an earlier download is still read.
                DownloadNewYSUpdateXML();
                if (WebAPICommon.IsFileExist(newXml))
                {
                    mLastXmlInfo = GetUpdateInfoByXML(newXml);
                }

                // A null XmlVersion means no new descriptor was found or it had no version node.
                if (mLastXmlInfo.XmlVersion == null)
                {
                    ShowTipsNoUpdate(GUtility.DisText(531));
                    return;
                }

                // Runs before UpradePlatFile because that step uses the checker dll and updater
                // exe in mKisPlatformPath, which this step may overwrite; false stops the update
                // and flags the main process to stop.
                if (!UpgradeAutoUpdateSelfFile())
                {
                    mStopMainProcess = true;
                    return;
                }
                UpradePlatFile();
            }
            catch (Exception ex)
            {
                GUtility.ShowErrorMessage(GUtility.DisText(532) + ex.Message);
            }
        }

        /// <summary>
        /// 系统启动时自动检查更新
        /// </summary>
        public void RunUpdateBySys()
        {
            mLoadByUser = false;
            try
            {
                GUtility.WriteSerLog(GUtility.DisText(533));
                string localXml = mUpdateFloder + "YSUpdate.xml";
                if (!WebAPICommon.IsFileExist(mUpdateFloder + "Update.ini") || !WebAPICommon.IsFileExist(localXml))
                {
                    GUtility.WriteSerLog(GUtility.DisText(530));
                    return;
                }

                mLocalXmlInfo = new UpdateXMLInfo();
                if (WebAPICommon.IsFileExist(localXml))
                {
                    mLocalXmlInfo = GetUpdateInfoByXML(localXml);
                }

                string newXml = mUpdateFloder + "Update\\New\\YSUpdate.xml";
                // The startup path does not download here; it reads whatever descriptor a previous
                // background download left behind.
                if (WebAPICommon.IsFileExist(newXml))
                {
                    mLastXmlInfo = GetUpdateInfoByXML(newXml);
                }

                // Nothing downloaded yet: fetch a descriptor in the background so the next startup
                // has one to compare, and skip the check now.
                if (mLastXmlInfo.XmlVersion == null)
                {
                    DownloadXMLThread();
                    return;
                }

                if (!UpgradeAutoUpdateSelfFile())
                {
                    mStopMainProcess = true;
                    return;
                }
                UpradePlatFile();
                // The descriptor is refreshed only when the application keeps running.
                if (!mStopMainProcess)
                {
                    DownloadXMLThread();
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(534) + ex.Message);
            }
        }

        /// <summary>
        /// 后台线程下载最新更新描述文件
        /// </summary>
        private void DownloadXMLThread()
        {
            // A new Thread is a foreground thread by default, so the download can keep the process
            // alive until it finishes.
            ThreadStart downloadThreadStart = new ThreadStart(DownloadNewYSUpdateXML);
            Thread downloadThread = new Thread(downloadThreadStart);
            downloadThread.Start();
        }

        /// <summary>
        /// 检查并执行平台文件更新
        /// </summary>
        private void UpradePlatFile()
        {
            string url = GetConfigInfo("Url");
            string mainExeFile = GetConfigInfo("MainExeFile");
            // The client XML is built from mLocalXmlInfo, the product fields and mLoadByUser.
            string clientInfo = CreateLocalXMLInfo(mKisPlusSetPath + "YSUpdate.xml");
            string cmd = CreateCmd(mKisPlatformPath + "YSUpdate.exe", mUpdateFloder, url, mKisPlusSetPath + mainExeFile, clientInfo);

            // The checker is a registered COM class created by ProgID; if it is not registered,
            // GetTypeFromProgID returns null and CreateInstance throws, which the caller's catch
            // handles.
            Type checkerType = Type.GetTypeFromProgID("YSUpdateChecker.YSUpdateChecker.1");
            object checker = Activator.CreateInstance(checkerType);
            object[] args = new object[] { cmd, 1 };
            // Late-bound call with the command line and 1; the integer result is cast to
            // CheckUpdateType.
            CheckUpdateType checkResult = (CheckUpdateType)checkerType.InvokeMember("CheckUpdate", BindingFlags.InvokeMethod, null, checker, args);

            if (Properties.Settings.Default.IsDebug)
            {
                GUtility.WriteSerLog(mKisPlatformPath + "YsUpdate.exe " + cmd);
            }

            switch (checkResult)
            {
                // Each branch shows a dialog only in user mode; most branches stay silent in
                // startup mode.
                case CheckUpdateType.CUT_InRun:
                    if (mLoadByUser)
                    {
                        ShowTipsNoUpdate(GUtility.DisText(535));
                    }
                    break;
                case CheckUpdateType.CUT_LATEST:
                case CheckUpdateType.CUT_PART_UPDATE_NEXT:
                case CheckUpdateType.CUT_UPDATE_NEED_UPDATE:
                    if (mLoadByUser)
                    {
                        ShowTipsNoUpdate(GUtility.DisText(531));
                    }
                    break;
                case CheckUpdateType.CUT_FULL_UPDATE:
                    {
                        // Per-product, per-version opt-out flag: any non-empty value other than
                        // "0" means the user declined reminders for this PlatVer, so no prompt is
                        // shown.
                        string unTip = GFunction.GetRegisterKey(Registry.LocalMachine, "Software\\kingdee\\appser\\" + mProductID, "appserUploadUntip_" + mLastXmlInfo.PlatVer);
                        if (!string.IsNullOrEmpty(unTip) && unTip != "0")
                        {
                            break;
                        }
                        bool unRemind = false;
                        // Confirming launches the updater and stops the main program; declining
                        // with "do not remind" records the opt-out in two places and deletes the
                        // downloaded update files.
                        if (ShowTipsUpdate(mLoadByUser, out unRemind))
                        {
                            GFunction.RunExe(mKisPlatformPath + "YsUpdate.exe", cmd);
                            GUtility.WriteSerLog(GUtility.DisText(536));
                            mStopMainProcess = true;
                        }
                        else if (unRemind)
                        {
                            // Stored so the startup check under CUT_NEED_CHECK_SERVER does not
                            // relaunch the updater for this same version.
                            UnRemindUpdateVer = mLastXmlInfo.XmlVersion;
                            GFunction.DeleteDirFile(mUpdateFloder + "Update\\");
                            GFunction.WriteRegisterKey(Registry.LocalMachine, "Software\\kingdee\\appser\\" + mProductID, "appserUploadUntip_" + mLastXmlInfo.PlatVer, "1");
                        }
                    }
                    break;
                case CheckUpdateType.CUT_PART_UPDATE:
                    // A partial update is never applied from the user path; at startup it runs the
                    // updater without asking and stops the main program.
                    if (mLoadByUser)
                    {
                        ShowTipsNoUpdate(GUtility.DisText(531));
                    }
                    else
                    {
                        GFunction.RunExe(mKisPlatformPath + "YsUpdate.exe", cmd);
                        GUtility.WriteSerLog(GUtility.DisText(537));
                        mStopMainProcess = true;
                    }
                    break;
                case CheckUpdateType.CUT_NEED_CHECK_SERVER:
                    if (mLoadByUser)
                    {
                        ShowTipsNoUpdate(GUtility.DisText(531));
                    }
                    else if (mLastXmlInfo.XmlVersion == "" || mLastXmlInfo.XmlVersion != UnRemindUpdateVer)
                    {
                        GFunction.RunExe(mKisPlatformPath + "YsUpdate.exe", cmd);
                    }
                    break;
                // Errors are only logged, even in user mode.
                case CheckUpdateType.CUT_ERROR:
                    GUtility.WriteSerLog(GUtility.DisText(538));
                    break;
                // CUT_NOT_AUTHORIZED and any value not listed end here and do nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// 显示无需更新提示
        /// </summary>
        /// <param name="msg"></param>
        private void ShowTipsNoUpdate(string msg)
        {
            // Owned by the application's main window and reads the history file of the installed
            // version in the AutoUpdate folder.
            AutoUpdateWindow updateWindow = new AutoUpdateWindow();
            updateWindow.Owner = System.Windows.Application.Current.MainWindow;
            updateWindow.LocalVersion = mLocalXmlInfo.PlatVer;
            updateWindow.NeedUpdate = false;
            string historyFile = mUpdateFloder + "YSUpdateHistory.txt";
            if (WebAPICommon.IsFileExist(historyFile))
            {
                updateWindow.HistoryList = File.ReadAllText(historyFile);
            }
            updateWindow.ShowDialog();
        }

        /// <summary>
        /// 显示更新确认窗体
        /// </summary>
        /// <param name="runByUser"></param>
        /// <param name="unRemind">是否不再提醒</param>
        /// <returns>是否确认更新</returns>
        private bool ShowTipsUpdate(bool runByUser, out bool unRemind)
        {
            AutoUpdateWindow updateWindow = new AutoUpdateWindow();
            // Centered on screen without an owner; reads the history shipped with the downloaded
            // update under Update\.
            updateWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            updateWindow.NeedUpdate = true;
            updateWindow.RunByUser = runByUser;
            updateWindow.LocalVersion = mLocalXmlInfo.PlatVer;
            string historyFile = mUpdateFloder + "Update\\YSUpdateHistory.txt";
            if (WebAPICommon.IsFileExist(historyFile))
            {
                updateWindow.HistoryList = File.ReadAllText(historyFile);
            }
            updateWindow.ShowDialog();
            // Both results come from the window state after ShowDialog returns.
            unRemind = updateWindow.UnRemind;
            return updateWindow.ConfirmUpdate;
        }

        /// <summary>
        /// 生成更新程序的命令行参数
        /// </summary>
        private string CreateCmd(string ysUpdateExePath, string updateFloder, string updateFileUrl, string exeFile, string clientInfoXML)
        {
            // Builds quoted /key:"value" switches in a fixed order: path, url, apiurl, setpath,
            // run, client.
            StringBuilder sbCmd = new StringBuilder();
            sbCmd.Append(" /path:\"" + updateFloder + "\"");
            int urlLength = updateFileUrl.Length;
            // A trailing slash is dropped, e.g. a Url of "x/upd/" is passed as "x/upd".
            if (updateFileUrl.Substring(urlLength - 1, 1) == "/")
            {
                updateFileUrl = updateFileUrl.Substring(0, urlLength - 1);
            }
            sbCmd.Append(" /url:\"" + updateFileUrl + "\"");
            // The API endpoint prefix comes from the HttpPrefix setting.
            string apiUrl = string.Format("{0}api.update-portal.example/api/portal.do", Properties.Settings.Default.HttpPrefix);
            sbCmd.Append(" /apiurl:\"" + apiUrl + "\"");
            sbCmd.Append(" /setpath:\"" + mKisPlusSetPath + "\"");
            sbCmd.Append(" /run:\"" + exeFile + "\"");
            sbCmd.Append(" /client:\"" + clientInfoXML + "\"");
            return sbCmd.ToString();
        }

        /// <summary>
        /// 生成客户端信息
        /// </summary>
        private string CreateLocalXMLInfo(string p)
        {
            // The caller mode is reported to the server in the from element.
            string from = mLoadByUser ? "afterlogin" : "beforelogin";
            StringBuilder sbXml = new StringBuilder();
            // The declaration uses ^ in place of double quotes, so the string holds no quote that
            // would end the /client:"..." argument CreateCmd wraps it in.
            sbXml.Append("<?xml version=^1.0^ encoding=^utf-8^?>");
            sbXml.Append("<clientInfo>");
            sbXml.Append("<gAppCode>" + mProductID + "</gAppCode>");
            // The main version comes from GetAutoVersion, while both sub-version elements carry
            // the installed XmlVersion.
            sbXml.Append("<gMainVersion>" + GUtility.GetAutoVersion() + "</gMainVersion>");
            sbXml.Append("<gSubVersion>" + mLocalXmlInfo.XmlVersion + "</gSubVersion>");
            sbXml.Append("<aAppCode>S1S009S005</aAppCode>");
            sbXml.Append("<aMainVersion>" + mLocalXmlInfo.PlatVer + "</aMainVersion>");
            sbXml.Append("<aSubVersion>" + mLocalXmlInfo.XmlVersion + "</aSubVersion>");
            sbXml.Append("<serialNumber>" + mProductSNO + "</serialNumber>");
            sbXml.Append("<signature>" + mSrvSoftCode + "</signature>");
            sbXml.Append("<from>" + from + "</from>");
            sbXml.Append("<os>" + GFunction.GetWindowsVersion() + "</os>");
            sbXml.Append("</clientInfo>");
            return sbXml.ToString();
        }

        /// <summary>
        /// 更新自动更新程序自身文件
        /// </summary>
        /// <returns>false表示需要停止主程序</returns>
        private bool UpgradeAutoUpdateSelfFile()
        {
            string[] selfFiles = new string[] { "YSUpdateChecker.dll", "YSupdate.exe" };
            string[] sourceFiles = new string[selfFiles.Length];
            string[] targetFiles = new string[selfFiles.Length];
            int existCount = 0;

            for (int i = 0; i < selfFiles.Length; i++)
            {
                sourceFiles[i] = mUpdateFloder + "update\\" + selfFiles[i];
                if (WebAPICommon.IsFileExist(sourceFiles[i]))
                {
                    // A target path is filled only for a source that exists; in the copy branch
                    // every entry is filled.
                    targetFiles[i] = mKisPlatformPath + selfFiles[i];
                    existCount++;
                }
            }

            // Replacement is all-or-nothing: both files must be present before anything is copied.
            if (existCount == selfFiles.Length)
            {
                // In user mode the files are not replaced; a message is shown and false tells the
                // caller to stop the main program.
                if (mLoadByUser)
                {
                    ShowTipsNoUpdate(GUtility.DisText(539));
                    return false;
                }
                for (int i = 0; i < selfFiles.Length; i++)
                {
                    // Overwrites the installed copy; both names end in .exe or .dll, so each
                    // copied file is also registered.
                    File.Copy(sourceFiles[i], targetFiles[i], true);
                    string extName = targetFiles[i].Substring(targetFiles[i].LastIndexOf('.')).ToLower();
                    if (extName == ".exe" || extName == ".dll")
                    {
                        GFunction.RegistDllOCX(targetFiles[i]);
                    }
                    // The source is deleted after copying so the next run does not repeat the
                    // replacement.
                    File.Delete(sourceFiles[i]);
                }
            }
            else
            {
                // A partial set (one file only) is discarded rather than applied.
                for (int i = 0; i < sourceFiles.Length; i++)
                {
                    if (WebAPICommon.IsFileExist(sourceFiles[i]))
                    {
                        File.Delete(sourceFiles[i]);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 读取更新配置信息
        /// </summary>
        private string GetConfigInfo(string name)
        {
            // Returns "" when Update.ini is missing; otherwise reads the key from section BaseSet
            // with a 255-character buffer.
            string iniFile = mUpdateFloder + "Update.ini";
            if (!WebAPICommon.IsFileExist(iniFile))
            {
                return "";
            }
            return GUtility.IniReadValue(iniFile, "BaseSet", name, 255);
        }

        /// <summary>
        /// 读取更新描述文件中的版本信息
        /// </summary>
        private UpdateXMLInfo GetUpdateInfoByXML(string xmlPath)
        {
            // Any parse error is swallowed and the default struct is returned, leaving both fields
            // null.
            UpdateXMLInfo info = new UpdateXMLInfo();
            try
            {
                XmlOperation xmlOpt = new XmlOperation(xmlPath);
                XmlNode versionNode = xmlOpt.GetXmlNode("/update/version");
                if (versionNode != null)
                {
                    // Joins two attributes, e.g. ver="3" and minver="7" give XmlVersion "3.7".
                    info.XmlVersion = xmlOpt.GetAttValXmlNode(versionNode, "ver") + "." + xmlOpt.GetAttValXmlNode(versionNode, "minver");
                    info.PlatVer = xmlOpt.GetAttValXmlNode(versionNode, "productver");
                }
            }
            catch
            {
            }
            return info;
        }

        /// <summary>
        /// 不再提醒更新的版本
        /// </summary>
        private string UnRemindUpdateVer
        {
            get
            {
                // On a 64-bit OS the key is placed under WOW6432Node, e.g.
                // SOFTWARE\WOW6432Node\...\Mobile\.
                string keyPath = "SOFTWARE\\{0}Kingdee\\Kis\\Mobile\\";
                if (Environment.Is64BitOperatingSystem)
                {
                    keyPath = string.Format(keyPath, "WOW6432Node\\");
                }
                else
                {
                    keyPath = string.Format(keyPath, "");
                }
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath);
                if (regKey != null)
                {
                    // A missing key or missing value both read as "".
                    return (string)regKey.GetValue("DonotRemindUpdate_ProductVer") ?? "";
                }
                return "";
            }
            set
            {
                string keyPath = "SOFTWARE\\{0}Kingdee\\Kis\\Mobile\\";
                if (Environment.Is64BitOperatingSystem)
                {
                    keyPath = string.Format(keyPath, "WOW6432Node\\");
                }
                else
                {
                    keyPath = string.Format(keyPath, "");
                }
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                if (regKey == null)
                {
                    // The key is created when absent so the first "do not remind" can be saved.
                    regKey = Registry.LocalMachine.CreateSubKey(keyPath);
                }
                regKey.SetValue("DonotRemindUpdate_ProductVer", value);
            }
        }

        /// <summary>
        /// 下载最新的更新描述文件
        /// </summary>
        private void DownloadNewYSUpdateXML()
        {
            string url = GetConfigInfo("Url");
            if (!Directory.Exists(mUpdateFloder + "Update"))
            {
                // Creates Update\ and Update\New\ so the download has a target folder.
                Directory.CreateDirectory(mUpdateFloder + "Update");
            }
            string newFolder = mUpdateFloder + "Update\\New\\";
            if (!Directory.Exists(newFolder))
            {
                Directory.CreateDirectory(newFolder);
            }
            // The configured Url is joined directly to the file name here, so it must end with a
            // separator for this path, while CreateCmd strips that separator for the updater.
            string downloadedFile = DownloadFile(url + "YSUpdate.xml", newFolder);
            if (!WebAPICommon.IsFileExist(downloadedFile))
            {
                GUtility.WriteSerLog(GUtility.DisText(540));
                return;
            }
            if (Properties.Settings.Default.IsDebug)
            {
                GUtility.WriteSerLog(GUtility.DisText(541) + downloadedFile);
            }
        }

        /// <summary>
        /// 下载文件（先清除缓存）
        /// </summary>
        private string DownloadFile(string url, string target)
        {
            // Clears the cached copy first so a stale descriptor is not returned; the result is
            // the downloaded path, or "" when no file was written.
            DeleteUrlCacheEntry(url);
            string fileName = GFunction.DownloadFile(url, target);
            if (WebAPICommon.IsFileExist(fileName))
            {
                return fileName;
            }
            return "";
        }

        /// <summary>
        /// 更新检查结果
        /// </summary>
        private enum CheckUpdateType : int
        {
            /// <summary>
            /// Values match the integers returned by the COM checker's CheckUpdate.
            /// </summary>
            CUT_InRun = -1,
            CUT_LATEST = 0,
            CUT_NOT_AUTHORIZED = 1,
            CUT_FULL_UPDATE = 2,
            CUT_PART_UPDATE = 3,
            CUT_PART_UPDATE_NEXT = 4,
            CUT_NEED_CHECK_SERVER = 5,
            CUT_UPDATE_NEED_UPDATE = 6,
            CUT_ERROR = 7,
        }

        /// <summary>
        /// 更新描述文件版本信息
        /// </summary>
        public struct UpdateXMLInfo
        {
            /// <summary>
            /// Formed as "ver.minver" by GetUpdateInfoByXML.
            /// </summary>
            public string XmlVersion;
            /// <summary>
            /// Taken from the productver attribute and shown as the local version in the update
            /// windows.
            /// </summary>
            public string PlatVer;
        }
    }
}
