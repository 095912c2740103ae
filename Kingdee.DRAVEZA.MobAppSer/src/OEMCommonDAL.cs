/*
 * Supplies one edition's values and actions to the system-management screens. It opens the
 * account-creation dialog and returns fixed text for the update page, main title, help file and
 * cloud root folder. It builds the compressor path from a registry value and builds backup file
 * names and messages from a folder and a base name. The methods share no state, so they can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Microsoft.Win32;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 系统管理的特定公共处理类（OEM版）
    /// </summary>
    internal class OEMCommonDAL : IBizCommonDALBase
    {

        /// <summary>
        /// 显示建账窗口
        /// </summary>
        /// <param name="tempWindow">父窗口</param>
        public void ShowCreateAcct(System.Windows.Window tempWindow)
        {
            // Owner is set before ShowDialog so the calling window owns this dialog while it is
            // shown modally. ShowDialog returns only after the dialog closes.
            NewAcctOEM freshAcctOEM = new NewAcctOEM();
            freshAcctOEM.Owner = tempWindow;
            freshAcctOEM.ShowDialog();
        }

        /// <summary>
        /// 获取有关升级的描述字符串数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetUpdateInfo()
        {
            Dictionary<string, string> dir = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key, so each of the three keys can be added only
            // once per call. Every call builds a new dictionary, so a caller can change it freely.
            dir.Add("labelDesStr", "您的云雀KIS账务平台系统管理已是最新版本，无需升级！");
            dir.Add("lalLastVerStr", "您的云雀KIS账务平台系统管理不是最新版本，请");
            dir.Add("lblHistoryStr", "云雀KIS账务平台系统管理更新历程");
            return dir;
        }

        /// <summary>
        /// 获取压缩器的路径
        /// </summary>
        /// <returns></returns>
        public string GetCompressFilePath()
        {
            // The install folder is the "Path" value read under a fixed key in HKEY_LOCAL_MACHINE.
            // The compressor's relative path is appended to it, and the result is not checked for
            // existence.
            return GFunction.GetRegisterKey(Registry.LocalMachine, string.Format(@"Software\kingdee\{0}", "KISOEM"), "Path")
                + @"\Common\KIS_Compress.KD";
        }

        /// <summary>
        /// 是否显示使用向导
        /// </summary>
        /// <returns></returns>
        public bool IsShowGuide()
        {
            // Always true, so this edition offers the usage guide.
            return true;
        }

        /// <summary>
        /// 获取产品主标题
        /// </summary>
        /// <returns></returns>
        public string GetMainTitle()
        {
            return "云雀KIS账务平台-系统管理";
        }

        /// <summary>
        /// 自动下载账套
        /// </summary>
        public void AutoDownLoadAcctFile()
        {
           
        }

        /// <summary>
        /// 云上的账套根目录名称
        /// </summary>
        /// <returns></returns>
        public string GetCloudRootFileName()
        {
            return "KIS账务平台";
        }
        /// <summary>
        /// GetDupOkMsg
        /// </summary>
        /// <param name="acctPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetDupOkMsg(string acctPath,string fileName)
        {
            string strReturn = string.Empty;
            // LastIndexOf equals Length - 1 only when the path already ends with a backslash, so a
            // separator is added only when one is missing. Example: "D:\Bak" with "A01" gives
            // "D:\Bak\A01.bak" and "D:\Bak\A01.dbb". An empty path also matches (-1 == -1) and
            // yields bare file names. A null path throws NullReferenceException.
            if (acctPath.LastIndexOf(@"\") == acctPath.Length - 1)
            {
                strReturn = string.Format("备份成功,生成了两个文件:\r\n" + "数据库文件:" + acctPath + fileName + ".bak\r\n说明性文件:"
                                            + acctPath + fileName + ".dbb");
            }
            else
            {
                strReturn = string.Format("备份成功,生成了两个文件:\r\n" + "数据库文件:" + acctPath + "\\" + fileName + ".bak\r\n说明性文件:"
                                            + acctPath + "\\" + fileName + ".dbb");
            }
            return strReturn;
        }

        /// <summary>
        /// 处理导入有重复时账套名称的变化
        /// </summary>
        /// <param name="acctPath"></param>
        /// <param name="fileName"></param>
        /// <param name="fullFileName"></param>
        /// <param name="bkName"></param>
        public void DealDupAcctNames(string acctPath,string fileName,out string fullFileName,out string bkName)
        {
            // Uses the same trailing-backslash rule as GetDupOkMsg. fullFileName receives the .dbb
            // description file and bkName receives the .bak database file, both in acctPath.
            if (acctPath.LastIndexOf(@"\") == acctPath.Length - 1)
            {
                fullFileName = acctPath + fileName + ".dbb";
                bkName = acctPath + fileName + ".bak";
            }
            else
            {
                fullFileName = acctPath + "\\" + fileName + ".dbb";
                bkName = acctPath + "\\" + fileName + ".bak";
            }
        }

        /// <summary>
        /// 获取移动应用授权绑定列表
        /// </summary>        
        public DataTable GetAppAuthBindInfo(out string errMsg)
        {
            // This edition has no mobile binding list: errMsg is empty and the result is null, not
            // an empty table.
            errMsg = string.Empty;
            return null;
        }

        /// <summary>
        /// 获取帮助文件
        /// </summary>
        /// <returns></returns>
        public string GetSysHelpFile()
        {
            return "KISV12.chm";
        }

        /// <summary>
        /// 根据选中的导航条名称的键（Tip）
        /// </summary>
        /// <param name="tabNameValue"></param>
        /// <returns></returns>
        public string GetTabTipKey(string tabNameValue)
        {
            string key = string.Empty;
            // A tab name that matches no case falls to default and returns an empty key.
            switch (tabNameValue)
            {
                case "userMan":
                    key = "用户管理";
                    break;
                case "encryptMan":
                    key = "加密管理";
                    break;
                case "appMan":
                    key = "移动应用";
                    break;
                case "acctMan":
                    key = "账套管理";
                    break;
                default: break;
            }
            return key;
        }
    }
}
