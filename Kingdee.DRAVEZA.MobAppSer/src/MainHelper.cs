/*
 * Wraps main-window message boxes and runs licence tasks through the shared static state of
 * GUtility and EncryptGUtility. Downloading a licence needs an organisation token first, may then
 * fetch the product lifetime, and only then downloads the licence file. Sub-product licences are
 * synchronised with the cloud: trial lists are pulled into the local database, local trial data is
 * pushed back, and genuine sub-licences are refreshed. These three tasks write failures to the
 * service log and do not return them. The offline part copies a security-lock licence to disk when
 * allowed and stores offline expiry data and remaining-use counts in the local database or on the
 * lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 主界面帮助类（主界面消息框、授权下载、离线信息）；其余部分见 ViewModel/MainHelper.cs
    /// </summary>
    public partial class MainHelper
    {
        #region 主界面消息提示
        internal static void ShowMainOKMessage(string msg)
        {
            GUtility.ShowOKMessage(msg);
        }

        internal static void ShowMainSuccessMessage(string msg)
        {
            GUtility.ShowSuccessMessage(msg);
        }

        internal static void ShowMainErrorMessage(string msg)
        {
            GUtility.ShowErrorMessage(msg);
        }

        internal static void ShowMainErrorMessage(string msg, string details)
        {
            GUtility.ShowErrorMessage(msg, details);
        }

        internal static MessageBoxResult ShowMainQuestionMessage(string msg, bool showCancel)
        {
            return GUtility.ShowQuestionMessage(msg, showCancel);
        }
        #endregion

        /// <summary>
        /// 初始化应用列表（正在更新的应用显示进度条）
        /// </summary>
        internal ObservableCollection<AppInfo> InitiaAppInfoList(bool isServiceStartOk, Dictionary<string, string> isProgessApp)
        {
            // The Hashtable constructor copies the dictionary, so later changes to isProgessApp do
            // not reach the list being built.
            return InitiaAppInfoList(isServiceStartOk, null, new Hashtable(isProgessApp));
        }

        #region 下载License
        /// <summary>
        /// 获取产品生命周期的参数
        /// </summary>
        private Dictionary<string, string> GetLifeUrlParam(string orgToken)
        {
            return EncryptGUtility.GetKISCloudUrlParam(EncryptGUtility.GetValidSoftCode(), EncryptGUtility.BizProductInfo.CDKey, EncryptGUtility.BizProductInfo.SerialNo, orgToken);
        }

        /// <summary>
        /// 联网时下载当前产品的License文件（没有CDKey或序列号时不下载）
        /// </summary>
        internal bool DownloadLicenseInfor(out string errMsg)
        {
            errMsg = string.Empty;
            // Returns false with an empty errMsg when offline or when the CD key or serial number
            // is missing, so a skipped download cannot be told apart from a failure by errMsg
            // alone.
            if (!GUtility.IsConnectInternet() || string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.CDKey) || string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SerialNo))
            {
                return false;
            }
            return AutoDownloadLicenseInfor(EncryptGUtility.BizProductInfo.CDKey, EncryptGUtility.BizProductInfo.SerialNo, out errMsg);
        }

        /// <summary>
        /// 在线重新下载License文件：取企业Token，更新产品生命周期，再下载
        /// </summary>
        internal bool AutoDownloadLicenseInfor(string cdKeys, string sno, out string errMsg)
        {
            errMsg = string.Empty;
            string orgToken = string.Empty;
            // The lifetime query and the download both need the token, so nothing else runs
            // without it.
            if (!IsDownTokenOk(out orgToken))
            {
                errMsg = "获取企业Token失败！";
                return false;
            }

            //更新产品的生命周期
            if (string.IsNullOrEmpty(EncryptGUtility.DownLicExpireTime))
            {
                // The lifetime is fetched only while DownLicExpireTime is empty, so a value
                // already held is kept; any errMsg from this call is overwritten by the download
                // below.
                EncryptGUtility.DownLicExpireTime = DRAVEZACloudPassOPT.GetLicenseLife(GetLifeUrlParam(orgToken), out errMsg);
            }

            return EncryptGUtility.DownloadLicense(cdKeys, sno, EncryptGUtility.BizProductInfo.LicenseFilePath, orgToken, out errMsg);
        }
        #endregion

        /// <summary>
        /// 验证平台是否合法（盗版授权不合法）
        /// </summary>
        internal bool IsPlatformValid(out string errMsg)
        {
            errMsg = string.Empty;
            // Only the pirate authorisation type fails; every other type, trial included, counts
            // as valid.
            if (EncryptGUtility.SerAuth == ServAuthType.ePirate)
            {
                errMsg = EncryptGUtility.LicShowMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 切换云平台：退出云端产品并注销当前企业
        /// </summary>
        internal bool DoChangeCloudMod(out string logMsg, out string tipMsg)
        {
            // Cloud products are exited before the organisation logout, and both output messages
            // come from the logout.
            GUtility.Exitprod();
            return DRAVEZACloudOrgLogout(out logMsg, out tipMsg);
        }

        #region 子产品许可
        /// <summary>
        /// 子产品许可接口的公共参数
        /// </summary>
        private Dictionary<string, string> GetSubLicUrlParam()
        {
            // These five identifiers are sent with every sub-product licence call in this class.
            return new Dictionary<string, string>()
            {
                {"Tid", GUtility.OrgID},
                {"Pid", GUtility.PID},
                {"ProductID", GUtility.KISProductID},
                {"ProductSN", EncryptGUtility.BizProductInfo.SerialNo},
                {"Uid", GUtility.LoginUID}
            };
        }

        /// <summary>
        /// 初始化本地子产品试用数据：从云端取子产品试用列表写入本地试用记录（失败只记日志）
        /// </summary>
        internal void InitiaLocalSubLicTrialData()
        {
            string errMsg = string.Empty;
            List<SubLicTrialItem> trialItems = DRAVEZACloudPassOPT.GetSubLicTrialList(GetSubLicUrlParam(), out errMsg);
            // A null list means the fetch failed and ends the method; an empty list is still
            // passed on to the local initialisation.
            if (trialItems == null)
            {
                GUtility.WriteSerLog("获取云产品试用列表失败：" + errMsg);
                return;
            }
            if (!PubDBDAL.InitiaSubLicTrialData(GUtility.PID, trialItems, out errMsg))
            {
                GUtility.WriteSerLog(errMsg);
            }
        }

        /// <summary>
        /// 发送或更新子产品许可数据：把本地子产品试用情况（状态、起止日期、尚可使用人数）提交给云端
        /// </summary>
        internal void DoSendOrUpdateSubLicData()
        {
            try
            {
                List<SubLicTrialItem> trialItems = PubDBDAL.GetSubLicTrialItemList(GUtility.PID);
                if (trialItems.Count == 0)
                {
                    return;
                }
                string errMsg = string.Empty;
                // The whole list is sent as one JSON string under the data name ProdTrialData.
                if (!DRAVEZACloudPassOPT.CommitSubLicDataList(GetSubLicUrlParam(), "ProdTrialData", Newtonsoft.Json.JsonConvert.SerializeObject(trialItems), out errMsg))
                {
                    GUtility.WriteSerLog("提交云产品试用信息失败：" + errMsg);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the list out of the database, is only
                // logged, so the caller never sees a failure.
                GUtility.WriteSerLog("提交云产品试用信息异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 从服务器获取增强版公共配置数据：用服务端License(增强版)中的子许可更新本地正式子许可记录
        /// </summary>
        internal void InitiaWisdomEncryptRegularInfo()
        {
            string errMsg = string.Empty;
            // A false result with an empty errMsg counts as nothing to report and is not logged.
            if (!GUtility.BizExtend.UpdateSubLicGenuineInfor(out errMsg) && !string.IsNullOrEmpty(errMsg))
            {
                GUtility.WriteSerLog("更新云产品授权信息失败：" + errMsg);
            }
        }
        #endregion

        #region 离线信息
        /// <summary>
        /// 尝试使用锁内许可认证（安全锁与绑定的一致时，把锁内License写到本地）
        /// </summary>
        internal void ReadShieldLicToLocal()
        {
            if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
            {
                return;
            }

            // The IDs are compared without regard to case by lower-casing both; a lock that is
            // unbound or different is ignored.
            if (!string.IsNullOrEmpty(EncryptGUtility.BindShieldId) && EncryptGUtility.BindShieldId.ToLower() == EncryptGUtility.ShieldID.ToLower())
            {
                DateTime createDate = EncryptGUtility.BizProductInfo.CreateDate;//License创建时间
                DateTime lastCreateDate = EncryptGUtility.GetDateTimeDictionaryFromShield(EncryptGUtility.DB_CREATEADATE_KEY, true);//上次锁内创建时间
                // The lock licence is read only when all three of these hold: the local licence
                // has no creation date or one not earlier than the lock's recorded date, a licence
                // path is set, and the product is not a trial. Example: a local creation date
                // earlier than the lock's date skips the read.
                if (!((createDate != DateTime.MinValue && createDate < lastCreateDate)//当前License创建时间小于锁内创建时间，不执行读锁操作
                    || string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.LicenseFilePath)//License文件路径为空
                    || EncryptGUtility.SerAuth == ServAuthType.eTrial))//试用版不做执行读锁操作
                {
                    string readMsg = string.Empty;
                    string shieldLicContent = GUtility.BizExtend.ReadShieldLicValue(EncryptGUtility.ShieldType, out readMsg);//获取锁内License
                    // An empty read leaves the local licence untouched, and readMsg is not logged.
                    if (!string.IsNullOrEmpty(shieldLicContent))
                    {
                        EncryptGUtility.WriteLocalLicFile(EncryptGUtility.BizProductInfo.LicenseFilePath, shieldLicContent);
                        // The hash is taken after the file is written, so it matches the new file,
                        // and the licence is reloaded before SaveOfflineInfor runs.
                        PubDBDAL.SetDictionaryToDB("MyLResult", GUtility.MD5FileString(EncryptGUtility.BizProductInfo.LicenseFilePath));
                        EncryptGUtility.LoadSerLicenseUnTip();
                        SaveOfflineInfor(false);
                        GUtility.WriteSerLog("使用锁内许可成功！");
                    }
                }
            }
        }

        /// <summary>
        /// 记录离线模式下剩余的登录次数，插入的是授权安全锁时通知前端
        /// </summary>
        internal void SetOffLineCount()
        {
            // A licence that is not genuine skips both the count logging and the lock
            // notification.
            if (!EncryptGUtility.IsGenuine())
            {
                return;
            }

            if (GUtility.LoginInterType == InternetType.OffLine)
            {
                if (EncryptGUtility.IsOffLineShield)
                {
                    GUtility.WriteSerLog("安全锁离线模式离线登录剩余次数：" + EncryptGUtility.GetIntegerDictionaryFromShield(EncryptGUtility.DB_OFFLINECOUNT_KEY));
                }
                // The database count is logged on every offline login, with the lock count logged
                // first when an offline lock is in use.
                GUtility.WriteSerLog("无安全锁离线模式离线登录剩余次数：" + GUtility.GetIntegerDictionaryFromDB(EncryptGUtility.DB_OFFLINECOUNT_KEY));
            }

            // The lock icon message is sent whenever the lock ID equals the product's soft code,
            // online or offline.
            if (EncryptGUtility.ShieldID == EncryptGUtility.BizProductInfo.SoftCode)
            {
                GUtility.SendOpMessage<bool>(true, EncryptGUtility.SHOW_SHIELDPNG);
            }
        }

        /// <summary>
        /// 离线可用次数：离线校验每天扣3次，可用到授权到期
        /// </summary>
        private static int GetOfflineCount(DateTime expireDate, DateTime serverDate)
        {
            // TimeSpan.Days drops partial days, so less than a full day left, or an expiry in the
            // past, gives 0. Example: 2 days 23 hours left counts as 2 days, giving 6 uses.
            int days = (expireDate - serverDate).Days;
            return days > 0 ? days * 3 : 0;
        }

        /// <summary>
        /// 保存离线信息到本地库（无安全锁离线校验读取）
        /// </summary>
        private void SetOfflineInfoNoShield(DateTime expireDate, DateTime serverDate, DateTime createDate)
        {
            // All four values go to the local database; dates use GUtility.LONGDATE_FORMAT, and
            // the count is recomputed from the same expiry and server dates.
            PubDBDAL.SetDictionaryToDB(EncryptGUtility.DB_EXPIREDATE_KEY, expireDate.ToString(GUtility.LONGDATE_FORMAT));
            PubDBDAL.SetDictionaryToDB(EncryptGUtility.DB_INITIADATE_KEY, serverDate.ToString(GUtility.LONGDATE_FORMAT));
            PubDBDAL.SetDictionaryToDB(EncryptGUtility.DB_CREATEADATE_KEY, createDate.ToString(GUtility.LONGDATE_FORMAT));
            PubDBDAL.SetDictionaryToDB(EncryptGUtility.DB_OFFLINECOUNT_KEY, GetOfflineCount(expireDate, serverDate).ToString());
        }

        /// <summary>
        /// 保存离线信息到安全锁（安全锁离线校验读取）
        /// </summary>
        private void SetOfflineInfoByShield(DateTime expireDate, DateTime serverDate, DateTime createDate)
        {
            // Writes the same four keys and values as SetOfflineInfoNoShield but to the security
            // lock, so the two stores match when both are called with equal dates.
            EncryptGUtility.SetDictionaryFromShield(EncryptGUtility.DB_EXPIREDATE_KEY, expireDate.ToString(GUtility.LONGDATE_FORMAT));
            EncryptGUtility.SetDictionaryFromShield(EncryptGUtility.DB_INITIADATE_KEY, serverDate.ToString(GUtility.LONGDATE_FORMAT));
            EncryptGUtility.SetDictionaryFromShield(EncryptGUtility.DB_CREATEADATE_KEY, createDate.ToString(GUtility.LONGDATE_FORMAT));
            EncryptGUtility.SetDictionaryFromShield(EncryptGUtility.DB_OFFLINECOUNT_KEY, GetOfflineCount(expireDate, serverDate).ToString());
        }
        #endregion
    }
}
