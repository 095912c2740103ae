/*
 * Builds the list of licensed modules that the server reports. GetWHBSubLicInfoList asks UserDBDAL
 * for sublic registration rows and picks a source: no rows means the local sublic file, any rows
 * mean the database, and a null table is only logged and leaves the list empty. In every case
 * AddOtherTrialSubLicInfor then appends one entry per trial row when its own query succeeds.
 * CreateModuleInfo turns one comma-separated sublic record into a ModuleInfo.
 */
using System;
using System.Data.SqlClient;
using Kingdee.DRAVEZA.MobAppSer.DealShield;
using System.Data;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 授权sublic管理采用DAL
    /// </summary>
    internal partial class SubLicInfoDAL
    {
        #region 构造函数
        public SubLicInfoDAL()
        { }
        #endregion


        #region 外部方法
        /// <summary>
        /// 获取完版本产品
        /// </summary>
        /// <param name="tempLicEndDate">授权到期日</param>
        /// <returns></returns>
        internal ModuleCollection GetWHBSubLicInfoList(string tempLicEndDate)
        {
            // Starts empty, so a failed registration query still returns a list, which may then
            // hold only trial entries.
            ModuleCollection vModuleList = new ModuleCollection();
            UserDBDAL vDAL = new UserDBDAL();
            string vErrInfo = string.Empty;
            //获取云产品注册信息
            DataTable vTable = vDAL.GetSubLicRegInfor(out vErrInfo);
            if (vTable == null)
            {
                GBusiFunction.WriteLog("获取云产品授权信息失败", "LicenseDAL.GetSubLicRegInfor", vErrInfo);
            }
            else
            {
                if (vTable.Rows.Count == 0)
                {
                    //从本地sublic注册文件获取
                    GBusiFunction.WriteLog("服务端获取lic产品信息_S_1", "GetWHBSubLicInfoList", "无");
                    // Zero rows means nothing is registered in the database, so the module list is
                    // read from the sublic file instead.
                    vModuleList = this.GetModuleListFromSubLicFile(tempLicEndDate);

                }
                else
                {
                    //从数据库sublic注册表转换
                    GBusiFunction.WriteLog("服务端获取lic产品信息_S_2", "GetWHBSubLicInfoList", "无");
                    vModuleList = this.GetModuleListFromDatabase(tempLicEndDate);
                }
            }
            // Runs even after a failed lookup, so trial products are listed whatever the
            // registration source was.
            AddOtherTrialSubLicInfor(vModuleList);
            return vModuleList;

        }
        /// <summary>
        /// 获取其他版本试用信息
        /// </summary>
        /// <param name="moduleList"></param>
        private void AddOtherTrialSubLicInfor(ModuleCollection moduleList)
        {
            //获取所有lic的云产品信息
            UserDBDAL vDAL = new UserDBDAL();
            string vErrInfo = string.Empty;
            //获取云产品试用信息
            DataTable vTable = vDAL.GetSubLicTrialInfor(out vErrInfo);
            // A failed query is only logged; no trial entries are added and the caller's list is
            // left as it is.
            if (vTable == null)
            {
                GBusiFunction.WriteLog("获取试用的lic云产品信息失败", "LicenseDAL.GetSubLicTrialInfor", vErrInfo);
            }
            else
            {
                if (vTable.Rows.Count == 0)
                {
                    return;
                }
                ModuleInfo vModuleInfo = null;
                string vMaxCount = string.Empty;
                for (int i = 0; i < vTable.Rows.Count; i++)
                {
                    // The max count is stored Base64-encoded; an empty decoded value counts as 0,
                    // while a non-numeric value or one above 32767 makes short.Parse throw out of
                    // this method.
                    vMaxCount = GFunction.Base64Decrypt(vTable.Rows[i]["FMaxUseCount"].ToString());
                    vModuleInfo = new ModuleInfo
                    {
                        GroupName = vTable.Rows[i]["FLicName"].ToString().Trim(),
                        Flags = 1,
                        SubLicSNO = vTable.Rows[i]["FSubLicSNO"].ToString(),
                        ID = vTable.Rows[i]["FEncryptID"].ToString(),
                        ServiceEndDate = GFunction.Base64Decrypt(vTable.Rows[i]["FLicEndDate"].ToString()),
                        MaxSiteCount = short.Parse(vMaxCount == "" ? "0" : vMaxCount),
                        ModuleName = vTable.Rows[i]["FLicName"].ToString().Trim(),
                        UsedSiteCount = 0,
                        SortID = 15
                    };


                    // Maps trial status to ERItemType as 0 to 3, 1 to 4, 2 to 5 and 3 to 11; any
                    // other status leaves ERItemType at its default, but the entry is still added.
                    switch (vTable.Rows[i]["FTrialStatus"].ToString())
                    {
                        case "0":
                            vModuleInfo.ERItemType = "3";//基础产品云服务 从未使用过
                            break;
                        case "1":
                            vModuleInfo.ERItemType = "4";//基础产品云服务  试用中
                            break;
                        case "2":
                            vModuleInfo.ERItemType = "5";//基础产品云服务 已过期
                            break;
                        case "3":
                            vModuleInfo.ERItemType = "11";//基础产品云服务 从未试用过，有正式组织，需要提示去试用
                            break;
                        default:
                            break;
                    }

                    moduleList.Add(vModuleInfo);
                }
            }
            
        }
        /// <summary>
        /// Expects at least five comma-separated fields: serial number, max site count, end date,
        /// ID and a Base64-encoded module name; fewer fields throw IndexOutOfRangeException, and a
        /// non-numeric count throws from short.Parse.
        /// </summary>
        private ModuleInfo CreateModuleInfo(string tempSubItem)
        {
            string[] vSubInfos = tempSubItem.Split(',');

            // Only the text before the first space is kept as the end date, which drops a trailing
            // time part; with no space, or with a space at position 0, the whole field is used.
            int vIndex = vSubInfos[2].IndexOf(" ");
            string vEndDate = vIndex > 0 ? vSubInfos[2].Substring(0, vIndex) : vSubInfos[2];
            string vModuleName = GFunction.Base64DecryptDefault(vSubInfos[4]).Trim();

            // Records built here get ERItemType 2, and the display name has the serial number
            // appended, e.g. module "X" with serial "7" becomes "X(7)".
            ModuleInfo vModuleInfo = new ModuleInfo
            {
                SubLicSNO = vSubInfos[0],
                GroupName = vModuleName,
                ERItemType = "2",
                Flags = 1,
                ID = vSubInfos[3],
                ServiceEndDate = vEndDate,
                MaxSiteCount = short.Parse(vSubInfos[1]),
                ModuleName = vModuleName + "(" + vSubInfos[0] + ")",
                UsedSiteCount = 0,
                SortID = 15
            };

            return vModuleInfo;
        }
        #endregion
    }
}
