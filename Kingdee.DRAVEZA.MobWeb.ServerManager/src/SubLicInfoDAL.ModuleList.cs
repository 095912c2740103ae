/*
 * Builds the lists of formally licensed modules, either from the SubLicInfo entry of the local
 * license file or from the sub-license rows of the local database. Both paths fill a fresh
 * ModuleCollection, one ModuleInfo per entry or row, and use the caller's tempLicEndDate for any
 * module whose own end date is empty. The file path leaves each item's parsing to
 * CreateModuleInfo. The database path decodes the stored values itself and fixes the remaining
 * fields.
 */
using System;
using System.Data;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    internal partial class SubLicInfoDAL
    {
        /// <summary>
        /// 从本地 License 文件（微会计版）的 SubLicInfo 项取正式授权模块。
        /// 各模块以 ";" 分隔，每项为 "子许可号,最大站点数,到期日,加密ID,Base64模块名"；
        /// 没有到期日的取 License 到期日 tempLicEndDate。
        /// </summary>
        internal ModuleCollection GetModuleListFromSubLicFile(string tempLicEndDate)
        {
            ModuleCollection vModuleList = new ModuleCollection();
            // The whole entry is read as one string from the section named by
            // microdogNew.SOFTWARE_NAME_WHB in the license file that microdogNew.GetLicFilePath
            // points to.
            string vSubLicInfo = new INIFile(microdogNew.GetLicFilePath()).ReadString(microdogNew.SOFTWARE_NAME_WHB, "SubLicInfo");
            // RemoveEmptyEntries skips doubled or trailing separators, so "a;;b;" yields two items
            // and an empty entry yields an empty collection.
            foreach (string vSubItem in vSubLicInfo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ModuleInfo vModuleInfo = this.CreateModuleInfo(vSubItem);
                // Both null and "" count as missing, so either one takes the license end date.
                if (string.IsNullOrEmpty(vModuleInfo.ServiceEndDate))
                {
                    vModuleInfo.ServiceEndDate = tempLicEndDate;
                }
                vModuleList.Add(vModuleInfo);
            }
            return vModuleList;
        }

        /// <summary>
        /// 从本地库 t_ns_SubLicInfor 的正式授权记录转换；没有到期日的取 License 到期日 tempLicEndDate
        /// </summary>
        private ModuleCollection GetModuleListFromDatabase(string tempLicEndDate)
        {
            ModuleCollection vModuleList = new ModuleCollection();
            UserDBDAL vDAL = new UserDBDAL();
            string vErrInfo = string.Empty;
            DataTable vTable = vDAL.GetSubLicRegInfor(out vErrInfo);
            // A null table is the DAL's failure signal; the error text is logged and an empty
            // collection is returned, so callers see no modules rather than an exception.
            if (vTable == null)
            {
                GBusiFunction.WriteLog("获取云产品授权信息失败", "SubLicInfoDAL.GetModuleListFromDatabase", vErrInfo);
                return vModuleList;
            }
            foreach (DataRow vRow in vTable.Rows)
            {
                // Count and end date are stored Base64-encoded. An empty decoded count becomes "0"
                // before short.Parse, because short.Parse rejects an empty string.
                string vMaxCount = GFunction.Base64Decrypt(vRow["FMaxUseCount"].ToString());
                string vEndDate = GFunction.Base64Decrypt(vRow["FLicEndDate"].ToString());
                string vModuleName = vRow["FLicName"].ToString().Trim();
                // Database rows get fixed values: item type "2", Flags 1, SortID 15 and no used
                // sites. ModuleName appends the sub-license number, so name "X" with number "7"
                // gives "X(7)" and modules with the same name stay distinguishable.
                vModuleList.Add(new ModuleInfo
                {
                    SubLicSNO = vRow["FSubLicSNO"].ToString(),
                    GroupName = vModuleName,
                    ERItemType = "2",
                    Flags = 1,
                    ID = vRow["FEncryptID"].ToString(),
                    ServiceEndDate = vEndDate == "" ? tempLicEndDate : vEndDate,
                    MaxSiteCount = short.Parse(vMaxCount == "" ? "0" : vMaxCount),
                    ModuleName = vModuleName + "(" + vRow["FSubLicSNO"].ToString() + ")",
                    UsedSiteCount = 0,
                    SortID = 15
                });
            }
            return vModuleList;
        }
    }
}
