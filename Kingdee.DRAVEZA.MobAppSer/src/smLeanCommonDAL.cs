/*
 * Distribution client implementation of IBizCommonDALBase, returned by BizCommonDAL.CreateInstance
 * for its product code. Most members return fixed display texts, file names or ids for this
 * client. Account files are single .ADF files with no backup, so the backup name is always empty,
 * and no automatic account download runs. The tab tip lookup also covers a wisdomMan tab.
 */
using System;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.IO;
using System.Windows;
using System.Data;
using System.Windows.Threading;
using System.Windows.Forms;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 分销云客户端
    /// </summary>
    class SMLeanCommonDAL : IBizCommonDALBase
    {
        /// <summary>
        /// 显示新建账套窗体
        /// </summary>
        /// <param name="tempWindow"></param>
        public void ShowCreateAcct(System.Windows.Window tempWindow)
        {
            NewAcctSMWindow newAcctWindow = new NewAcctSMWindow();
            newAcctWindow.Owner = tempWindow;
            newAcctWindow.ShowDialog();
        }

        /// <summary>
        /// 获得产品更新信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetUpdateInfo()
        {
            Dictionary<string, string> dicRes = new Dictionary<string, string>();
            dicRes.Add("labelDesStr", GUtility.DisText(516));
            dicRes.Add("lalLastVerStr", GUtility.DisText(517));
            dicRes.Add("lblHistoryStr", GUtility.DisText(518));
            return dicRes;
        }

        /// <summary>
        /// 获得安装目录下数据压缩工具包的文件路径
        /// </summary>
        /// <returns></returns>
        public string GetCompressFilePath()
        {
            string rootPath=string.Empty;
            // On a 64-bit OS the 32-bit Program Files folder is used, so the path resolves to
            // where the 32-bit install is placed.
            if (Environment.Is64BitOperatingSystem)
            {
                rootPath =  Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                rootPath =  Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            return Path.Combine(rootPath, "Kingdee\\KIS\\Commerce\\Common\\KIC_Compress.KD");
        }

        /// <summary>
        /// 获得主界面的标题栏标题信息
        /// </summary>
        /// <returns></returns>
        public string GetMainTitle()
        {
            return GUtility.DisText(515);
        }

        /// <summary>
        /// 自动下载账套文件
        /// </summary>
        public void AutoDownLoadAcctFile()
        {
            // 分销暂时不需要自动下载账套信息
        }

        /// <summary>
        /// 获得在线更新时的目录或文件名称 
        /// </summary>
        /// <returns></returns>
        public string GetCloudRootFileName()
        {
            return GUtility.DisText(510);
        }

        /// <summary>
        /// 检查已存在账套处理
        /// </summary>
        /// <param name="acctPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetDupOkMsg(string acctPath, string fileName)
        {
            // Adds a separator only when acctPath does not already end in one; an empty path is
            // treated as already ending in one.
            if (acctPath.LastIndexOf("\\") == acctPath.Length - 1)
            {
                // Example: acctPath "D:\Acct" and fileName "A" give "D:\Acct\A.ADF".
                return GUtility.DisText(509) + acctPath + fileName + ".ADF";
            }
            return GUtility.DisText(509) + acctPath + "\\" + fileName + ".ADF";
        }

        /// <summary>
        /// 重名处理
        /// </summary>
        /// <param name="acctPath"></param>
        /// <param name="fileName"></param>
        /// <param name="fullFileName"></param>
        /// <param name="bkName"></param>
        public void DealDupAcctNames(string acctPath, string fileName, out string fullFileName, out string bkName)
        {
            // This client has no backup file, so bkName is always empty.
            bkName = "";
            if (acctPath.LastIndexOf("\\") == acctPath.Length - 1)
            {
                fullFileName = acctPath + fileName + ".ADF";
            }
            else
            {
                fullFileName = acctPath + "\\" + fileName + ".ADF";
            }
        }

        /// <summary>
        /// 获得绑定授权管理界面绑定账套信息
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public System.Data.DataTable GetAppAuthBindInfo(out string errMsg)
        {
            errMsg = string.Empty;
            DataTable dtBind = new DataTable();
            string sLsAccounts;

            // 获取账套列表
            List<AcctManInfo> lstAcct = null;
            // Returns an empty table when the account list call fails or its JSON deserializes to
            // null.
            if (GUtility.BizExtend.GetAcctManList(out sLsAccounts, "0"))
            {
                lstAcct = JsonConvert.DeserializeObject<List<AcctManInfo>>(sLsAccounts);
            }
            else
            {
                return dtBind;
            }

            if (lstAcct == null)
            {
                return dtBind;
            }

            // 获取终端已绑定应用账套表
            Dictionary<string, string> dicAcctID2Number = new Dictionary<string, string>();
            foreach (AcctManInfo acct in lstAcct)
            {
                // Dictionary.Add throws ArgumentException if two accounts share an AcctID.
                dicAcctID2Number.Add(acct.AcctID, acct.AcctNumber);
            }
            // errMsg is set by GetAppBindAuthData.
            return GUtility.BizExtend.GetAppBindAuthData(dicAcctID2Number, out errMsg);
        }

        /// <summary>
        /// 获得系统帮助文件名称
        /// </summary>
        /// <returns></returns>
        public string GetSysHelpFile()
        {
            return "KISCommerce.chm";
        }

        /// <summary>
        /// 通过描述标识tab页key获得tab页的提示信息
        /// </summary>
        /// <param name="tabNameValue">使用tabName属性获得</param>
        /// <returns></returns>
        public string GetTabTipKey(string tabNameValue)
        {
            string tabKey = string.Empty;
            // Unknown tab names return an empty string; this client adds a wisdomMan tab.
            switch (tabNameValue)
            {
                case "userMan":
                    tabKey = GUtility.DisText(508);
                    break;
                case "encryptMan":
                    tabKey = GUtility.DisText(494);
                    break;
                case "appMan":
                    tabKey = GUtility.DisText(493);
                    break;
                case "acctMan":
                    tabKey = GUtility.DisText(492);
                    break;
                case "wisdomMan": // 智慧财务助手
                    tabKey = GUtility.DisText(576);
                    break;
            }
            return tabKey;
        }

        /// <summary>
        /// 获取云社区在帮助文档中的菜单节点ID   
        /// </summary>
        /// <returns></returns>
        public string GetClubFID() 
        {
            return "108";
        }

    }
}
