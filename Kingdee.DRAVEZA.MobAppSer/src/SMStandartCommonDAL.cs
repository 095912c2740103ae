/*
 * Supplies the same set of edition-specific members as OEMCommonDAL, with different values and
 * behaviour. The compressor path comes from the Program Files folder rather than the registry.
 * Backups consist of a single .ADF file, and the usage guide is turned off. The mobile-app binding
 * list is built by fetching the account list as JSON and passing an ID-to-number table to a second
 * query. Apart from that query pair, the methods are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 系统管理的特定公共处理类（标准版）
    /// </summary>
    internal class SMStandartCommonDAL : IBizCommonDALBase
    {
        /// <summary>
        /// 显示建账窗口
        /// </summary>
        /// <param name="tempWindow"></param>
        public void ShowCreateAcct(System.Windows.Window tempWindow)
        {
            // ShowDialog blocks until the window closes, and Owner is set first so the calling
            // window owns it.
            NewAcctSM freshNewAcctW = new NewAcctSM();
            freshNewAcctW.Owner = tempWindow;
            freshNewAcctW.ShowDialog();
        }

        /// <summary>
        /// 获取有关升级的描述字符串数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetUpdateInfo()
        {
            Dictionary<string, string> dir = new Dictionary<string, string>();
            dir.Add("labelDesStr", "您的云雀KIS商贸标准版系统管理已是最新版本，无需升级！");
            dir.Add("lalLastVerStr", "您的云雀KIS商贸标准版系统管理不是最新版本，请");
            dir.Add("lblHistoryStr", "云雀KIS商贸标准版系统管理更新历程");
            return dir;
        }

        /// <summary>
        /// 获取压缩器的路径
        /// </summary>
        /// <returns></returns>
        public string GetCompressFilePath()
        {
            //压缩器的路径
            var commonPath = string.Empty;
            // On a 64-bit OS the 32-bit Program Files folder is used, otherwise the normal one.
            // The fixed relative path is joined with Path.Combine and is not checked for
            // existence.
            if (Environment.Is64BitOperatingSystem)
                commonPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            else
                commonPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return System.IO.Path.Combine(commonPath, @"Kingdee\KIS\Commerce\Common\KIC_Compress.KD");
        }

        /// <summary>
        /// 是否显示使用向导
        /// </summary>
        /// <returns></returns>
        public bool IsShowGuide()
        {
            // Always false, so this edition does not offer the usage guide.
            return false;
        }

        /// <summary>
        /// 获取产品主标题
        /// </summary>
        /// <returns></returns>
        public string GetMainTitle()
        {
            return "云雀KIS商贸标准版-系统管理";
        }

        /// <summary>
        /// 自动下载账套
        /// </summary>
        public void AutoDownLoadAcctFile()
        {
           
        }

        /// <summary>
        /// GetCloudRootFileName
        /// </summary>
        /// <returns></returns>
        public string GetCloudRootFileName()
        {
            return "KIS商贸版";
        }
        /// <summary>
        /// GetDupOkMsg
        /// </summary>
        /// <param name="acctPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetDupOkMsg(string acctPath, string fileName)
        {
            string strReturn = string.Empty;
            // A separator is added only when the path does not already end with a backslash.
            // Example: "D:\Bak" with "A01" gives "D:\Bak\A01.ADF", and "D:\Bak\" gives the same
            // result.
            if (acctPath.LastIndexOf(@"\") == acctPath.Length - 1)
            {
                strReturn = string.Format("备份成功,生成了一个文件:" + acctPath + fileName + ".ADF");
            }
            else
            {
                strReturn = string.Format("备份成功,生成了一个文件:" + acctPath + "\\" + fileName + ".ADF");
            }
            return strReturn;
        }

        /// <summary>
        /// Follows the same trailing-backslash rule as GetDupOkMsg. This edition produces one .ADF
        /// file, so bkName is always empty and only fullFileName carries a path.
        /// </summary>
        public void DealDupAcctNames(string acctPath, string fileName, out string fullFileName, out string bkName)
        {
            bkName = "";
            if (acctPath.LastIndexOf(@"\") == acctPath.Length - 1)
            {
                fullFileName = acctPath + fileName + ".ADF";
            }
            else
            {
                fullFileName = acctPath + "\\" + fileName + ".ADF";
            }
        }

        /// <summary>
        /// 获取移动应用授权绑定列表
        /// </summary>        
        public DataTable GetAppAuthBindInfo(out string errMsg)
        {
            errMsg = "";
            // This table has no columns. It is returned when the list call fails or deserializes
            // to null, and errMsg stays empty in both cases.
            DataTable dt = new DataTable();
            List<AcctManInfo> lstAcctInfo = null;
            string apiResult;
            // GetAcctManList signals success through its return value and places the JSON text in
            // apiResult.
            if (GUtility.BizExtend.GetAcctManList(out apiResult))
            {
                // The JSON literal null deserializes to a null list, which the next line turns
                // into the empty table.
                lstAcctInfo = JsonConvert.DeserializeObject<List<AcctManInfo>>(apiResult);
                if (lstAcctInfo == null) return dt;
                // The table maps each account ID to its account number. Hashtable.Add throws
                // ArgumentException when two entries share an ID, and that exception is not caught
                // here.
                System.Collections.Hashtable ht = new System.Collections.Hashtable();
                foreach (var item in lstAcctInfo)
                {
                    ht.Add(item.AcctID, item.AcctNumber);
                }
                // errMsg is passed by ref so the binding query can set its own error text.
                return GUtility.BizExtend.GetAppBindAuthData(ht, ref errMsg);
            }
            else
                return dt;
        }

        /// <summary>
        /// 获取帮助文件
        /// </summary>
        /// <returns></returns>
        public string GetSysHelpFile()
        {
            return "KISCommerce.chm";
        }

        /// <summary>
        /// 根据选中的导航条名称的键（Tip）
        /// </summary>
        /// <param name="tabNameValue"></param>
        /// <returns></returns>
        public string GetTabTipKey(string tabNameValue)
        {
            string key = string.Empty;
            // A tab name that matches no case returns an empty key. The user tab maps to a
            // different key here than in OEMCommonDAL.
            switch (tabNameValue)
            {
                case "userMan":
                    key = "更换管理员介绍";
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
                default:
                    break;
            }
            return key;
        }
    }
}
