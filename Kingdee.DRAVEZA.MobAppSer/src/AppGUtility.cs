/*
 * Keeps the local app catalogue, licence checks and service lifecycle in step with the cloud
 * service. DownLoadAppList is the main path. It first syncs the beta app codes and, if the cloud
 * group number is newer than the local one, the app group lists. It then downloads all app
 * information, pushes installs for updated apps, caches the free and system app codes, and
 * refreshes the main list by sending messages. GetStatus and IsAppLicOk answer per-app questions
 * from the local database and the licence manager. Most errors are logged through WriteSerLog
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Kingdee.DRAVEZA.MobWeb.Enter;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class AppGUtility
    {
        /// <summary>
        /// StopAllServices stops this switch and then sets it back to null.
        /// </summary>
        internal static ServiceSwitch AllServiceSwitch { get; set; }

        //用于做测试申请的代码;
        internal static void DownLoadBetaAndGroupAppCodes()
        {
            try
            {
                // These values identify the organisation, enterprise, account set and product to
                // the cloud, and the same dictionary is reused for the group request below.
                Dictionary<string, string> postDatas = new Dictionary<string, string>() { 
                        { "Tid", GUtility.OrgID }, //组织ID
                        { "Eid", GUtility.EID },//企业ID
                        { "NetID", GUtility.LoginNetID },//账套ID;
                        { "Pid", GUtility.PID },
                        { "ProductID", GUtility.KISProductID }};

                string logMsg = string.Empty;
                string groupNo = string.Empty;
                string betaCfgInforData = string.Empty;
                Dictionary<string, string> betaInforData = KCloud.DRAVEZACloudPassOPT.GetBetaAppCodes(postDatas, out groupNo, out betaCfgInforData, out logMsg);
                // A null result means the cloud call failed. An empty dictionary still clears the
                // local beta codes, so a list withdrawn on the cloud is also removed locally.
                if (betaInforData != null)
                {
                    // The codes are deleted and then re-added, so the table mirrors the latest
                    // cloud list instead of accumulating entries.
                    PubDBDAL.DeleteBetaAppCodes();
                    if (betaInforData.Count > 0)
                    {
                        PubDBDAL.AddBetaAppCodes(betaInforData);
                        //初始化测试账套的权限缓存;
                        APILicenseManager.InitiaBetaAppCodes();
                    }
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText("获取云测试应用列表失败,原因:") + logMsg);
                }
                if (string.IsNullOrEmpty(groupNo))//如果为空，说明接口不支持这个功能;
                {
                    return;
                }

                //把业务公有库的分组编码信息与第三方服务器同步;
                var localGroupNo = PubDBDAL.GetDictionaryFromDB("GroupNo");
                // Group numbers are compared as integers. With a local value of "7" and a cloud
                // value of "12", a refresh happens, whereas an ordinal string comparison would
                // rank "7" above "12". A non-numeric value makes long.Parse throw, which the outer
                // catch logs.
                if (string.IsNullOrEmpty(localGroupNo) || (long.Parse(localGroupNo) < long.Parse(groupNo)))
                {
                    string groupAppCodes = KCloud.DRAVEZACloudPassOPT.GetGroupAppCodes(postDatas, betaCfgInforData, out logMsg);
                    // InitiaGroupInfo returns an empty list, not null, when the data is empty or
                    // cannot be parsed.
                    var groupInfors = InitiaGroupInfo(groupAppCodes, out logMsg);
                    if (groupInfors != null)
                    {
                        PubDBDAL.DeleteGroupAppCodes();
                        if (groupInfors.Count > 0)
                        {
                            PubDBDAL.AddGroupAppCodes(groupInfors);
                            // The group number is saved only when at least one group was stored,
                            // so an empty result leaves the local number unchanged and the groups
                            // are requested again on the next sync.
                            PubDBDAL.SetDictionaryToDB("GroupNo", groupNo);
                        }
                    }
                    else
                    {
                        GUtility.WriteSerLog(GUtility.DisText("获取云应用分组审核申请失败,原因:") + logMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText("同步应用信息失败，原因:") + ex.Message);
            }
        }

        /// <summary>
        /// Parses a JSON array of groups, and any missing field becomes "". Each item's AppCodeData
        /// is itself a JSON string, which InitiaGroupAppCodes parses.
        /// </summary>
        private static List<AppGroupEntity> InitiaGroupInfo(string appGroupDatas, out string logMsg)
        {
            logMsg = string.Empty;
            List<AppGroupEntity> ret = new List<AppGroupEntity>();
            if (string.IsNullOrEmpty(appGroupDatas))
            {
                return ret;
            }
            try
            {
                JArray items = (JArray)JsonConvert.DeserializeObject(appGroupDatas);
                if (items != null)
                {
                    AppGroupEntity tempModel = null;
                    for (int i = 0; i < items.Count; i++)
                    {
                        tempModel = new AppGroupEntity();
                        tempModel.GroupID = GUtility.GetJArrayItem(items, i, "GroupID", "");
                        tempModel.GroupName = GUtility.GetJArrayItem(items, i, "GroupName", "");
                        tempModel.AppID = GUtility.GetJArrayItem(items, i, "AppID", "");
                        tempModel.AppBetaUrl = GUtility.GetJArrayItem(items, i, "AppBetaUrl", "");
                        // Each item's logMsg replaces the previous one, so only the last item's
                        // message survives unless the outer catch fires.
                        tempModel.AppCodeData = InitiaGroupAppCodes(GUtility.GetJArrayItem(items, i, "AppCodeData", ""), out logMsg);
                        ret.Add(tempModel);
                    }
                }
            }
            catch (Exception ex)
            {
                // Groups parsed before the exception stay in the returned list.
                logMsg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Parses one group's AppCode/BaseServ pairs. Empty input gives an empty list, and an error
        /// part-way through keeps the items read so far.
        /// </summary>
        private static List<AppCodeEntity> InitiaGroupAppCodes(string appCodeDatas, out string logMsg)
        {
            logMsg = string.Empty;
            List<AppCodeEntity> ret = new List<AppCodeEntity>();
            if (string.IsNullOrEmpty(appCodeDatas))
            {
                return ret;
            }
            try
            {
                JArray items = (JArray)JsonConvert.DeserializeObject(appCodeDatas);
                if (items != null)
                {
                    AppCodeEntity tempModel = null;
                    for (int i = 0; i < items.Count; i++)
                    {
                        tempModel = new AppCodeEntity();
                        tempModel.AppCode = GUtility.GetJArrayItem(items, i, "AppCode", "");
                        tempModel.BaseServ = GUtility.GetJArrayItem(items, i, "BaseServ", "");
                        ret.Add(tempModel);
                    }
                }
            }
            catch (Exception ex)
            {
                logMsg = ex.Message;
            }
            return ret;
        }


        /// <summary>
        /// Apps that are free for this product skip the licence check entirely, and any exception
        /// counts as not allowed.
        /// </summary>
        internal static bool IsAppLicOk(string appCode, out string msg)
        {
            msg = string.Empty;
            bool result = true;
            try
            {
                if (!APILicenseManager.IsProductFree(GUtility.KISProductID, appCode, out msg))
                {
                    result = AppGUtility.CheckAppLicense(appCode, out msg);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        #region UI查询Model方法
        /// <summary>
        /// Asks the licence manager for the app's usufruct type at the server date, using the bound
        /// product's version, serial and soft code. msg is replaced with the readable name of that
        /// type, and the type alone decides the result.
        /// </summary>
        internal static bool CheckAppLicense(string appCode, out string msg)
        {
            msg = "";
            try
            {
                UsufructType usufructType;
                int remainDays = 0;
                DateTime date = GUtility.GetServerDate();
                APILicenseManager.CheckAppLicense(EncryptGUtility.BizProductInfo.VersionNo, EncryptGUtility.BizProductInfo.SerialNo, EncryptGUtility.BizProductInfo.SoftCode, appCode, date, out usufructType, out remainDays, out msg);
                msg = APILicenseManager.GetUsufructTypeName(usufructType, msg);
                return APILicenseManager.IsUsufructTypeCanUse(usufructType);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps an app to a UI status in this order: a local install gives eAdded, a free store
        /// entry gives eBuyNotAdd, AddType 2 gives eOnTrial, and AddType 0 or no store record gives
        /// eUnknow. Any other AddType gives eBuyIntention. For example, a store record with AddType
        /// "3" and no local copy returns eBuyIntention.
        /// </summary>
        internal static AppStatus GetStatus(string appCode, string productId)
        {
            try
            {
                if (appCode == "")
                {
                    return AppStatus.eUnknow;
                }

                StoreAppInfor infor = APIManagerDBDAL.GetSingleStoreAppInfor(appCode, productId);
                int av = 0;
                bool IsFree = false;
                //不存在的屏蔽状态不获取。
                if (infor != null && infor.AppCode != "")
                {
                    // A null or empty AddType is treated as "0". A non-numeric value throws and
                    // ends in the catch as eUnknow.
                    if ((infor.AddType ?? "") == "")
                    {
                        infor.AddType = "0";
                    }
                    av = short.Parse(infor.AddType);
                    IsFree = infor.IsFree;
                }

                bool bIsLocalApp;
                LocalAppInfor localInfor = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, productId);
                if (localInfor != null && localInfor.AppCode != "")
                {
                    bIsLocalApp = true;
                }
                else
                {
                    bIsLocalApp = false;
                }

                // A local install takes priority over any store state.
                if (bIsLocalApp)
                {
                    return AppStatus.eAdded;
                }
                else if (IsFree)
                {
                    return AppStatus.eBuyNotAdd;
                }
                else if (av == 2)
                {
                    return AppStatus.eOnTrial;
                }
                else if (av == 0)
                {
                    return AppStatus.eUnknow;
                }
                else
                {
                    return AppStatus.eBuyIntention;
                }
            }
            catch (Exception ex)
            {
                // The {0} placeholder is filled with a line break, which separates the message
                // from the exception text.
                GUtility.WriteSerLog(string.Format(GUtility.DisText("获取应用的状态出错,原因:{0}"), "\r\n") + ex.Message);
                return AppStatus.eUnknow;
            }
        }
        #endregion
        #region App服务管理

        //停止所有服务;
        internal static void StopAllServices()
        {
            // SSH is stopped first and then the service switch. Errors are swallowed, and the
            // finally block clears the switch, so a later start finds it null.
            try
            {
                // 停止SSH服务监听;
                ViewModel.ViewModelHelper.StopSSH();

                if (AllServiceSwitch != null)
                {
                    string message;
                    AllServiceSwitch.Stop(out message);
                }
            }
            catch
            {   
            }
            finally
            {
                AllServiceSwitch = null;
            }
        }
        #endregion

        internal static bool MobileAppCanDo(out string tipMsg)
        {
            tipMsg = string.Empty;
            bool result = true;
            // Only the two expired states block mobile use; every other state returns true with an
            // empty tipMsg.
            if (EncryptGUtility.SerAuth == ServAuthType.eOverTime
                || EncryptGUtility.SerAuth == ServAuthType.eWhbOverTime)
            {
                tipMsg = GUtility.DisText("服务已过期，请及时续费");
                result = false;
            }
            return result;
        }

        internal static bool DownLoadAppList()
        {
            string message = string.Empty;
            // Without an organisation ("-1") or an enterprise ID there is nothing to sync, so the
            // method returns true without calling the cloud.
            if (GUtility.OrgID == "-1" || string.IsNullOrEmpty(GUtility.EID))
            {
                return true;
            }
            bool hr = true;
            try
            {
                List<StoreAppInfor> appList = null;
                List<StoreAppInfor> storeList = null;
                // The beta and group sync logs its own errors, so a failure there does not stop
                // the app list download.
                DownLoadBetaAndGroupAppCodes();
                hr = Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL.APIManagerEnter.DownLoadAllAppInfors(GUtility.OrgID, GUtility.PID, GUtility.KISProductID, EncryptGUtility.BizProductInfo.VersionNo, EncryptGUtility.GetRealSerAuthStatu(), out appList, out storeList, out message);
                if (hr)
                {
                    //有应用更新时，推送安装并刷新列表;
                    if (appList != null && storeList != null && appList.Count > 0)
                    {
                        // The pushes run in order: show uninstalled apps, refresh, install,
                        // refresh, then install system apps. Each step's message overwrites the
                        // previous one.
                        APIManagerEnter.PatchPushShowUnInstall(GUtility.KISProductID, appList, storeList, out message);

                        GUtility.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");

                        APIManagerEnter.PatchPushInstall(GUtility.IniParam, appList, storeList, true, out message);

                        GUtility.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");

                        APIManagerEnter.PatchPushSysAppInstall(GUtility.IniParam, appList, storeList, true, out message);
                    }
                    // The free and system app codes are cached only when the download succeeded.
                    APILicenseManager.DownLoadFreeAppCodes(GUtility.KISProductID);

                    //缓存返回系统的应用编码;
                    APILicenseManager.DownLoadSysAppCodes(GUtility.KISProductID);
                }

                #region 获取云结果中的应用状态.
                // This runs even when the download reported failure, so the update codes and the
                // list are rebuilt from whatever is stored locally.
                UpdateAppCodes = APIManagerEnter.RefreshUpdateAppCodes(GUtility.KISProductID);
                GUtility.SendOpMessage("REFRESHMAIN_LOCALAPPINFOLIST");           
                #endregion
            }
            catch
            {
                hr = false;
                GUtility.WriteSerLog(GUtility.DisText("下载列表失败，原因:") + message);
            }
            finally
            {
                // The main loading indicator is hidden whether the download succeeded, failed or
                // threw.
                GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
            }
            if (!hr)
            {
                //结果错误时要删除发布文件,防止程序判定为已处理下载结果;
                DelAppListVerFile();
                GUtility.WriteSerLog(GUtility.DisText("下载列表失败，原因:") + message);
            }
            // The method returns true on every path; the download result shows only in the log and
            // in the deleted version file.
            return true;
        }

        /// <summary>
        /// DownLoadAppList fills this; it is public and static with no locking.
        /// </summary>
        public static Dictionary<string, string> UpdateAppCodes;

        //启动SSH服务监听;
        internal static void AutoStartSSH()
        {
            // StartSSH runs on a new thread so the caller is not blocked. Its exceptions are
            // logged inside the delegate because they cannot reach the caller.
            System.Threading.ThreadStart starter = delegate
            {
                try
                {
                    ViewModel.ViewModelHelper.StartSSH();
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText("SSH服务启动失败,原因:") + ex.Message);
                }
            };
            new System.Threading.Thread(starter).Start();
        }

        internal static void DelAppListVerFile()
        {
            try
            {
                // FileInfo.Delete does nothing when the file does not exist, and any other I/O
                // error is swallowed below.
                System.IO.FileInfo fi = new System.IO.FileInfo(WebAPICommon.SYS_PATH + "VersionModify4.xml");
                fi.Delete();
            }
            catch
            { 
            }
        }
    }
}
