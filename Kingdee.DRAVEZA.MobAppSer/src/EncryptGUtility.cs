/*
 * Keeps the service's process-wide licensing state in static members: the current authorization
 * state, the loaded product info, and the connected and bound hardware security key IDs.
 * ReLoadProductInfo fills BizProductInfo and SerAuth from GUtility.BizExtend. Most other helpers
 * read BizProductInfo without a null check, so it must have been loaded before they run. License
 * downloads go through DRAVEZACloudPassOPT. The result is written to the local license file, its
 * MD5 is stored under a local dictionary key, and the content is mirrored onto the key when the
 * connected key is the bound one. The cloud-posting helpers build parameter dictionaries from
 * GUtility identity values, and two of them send on their own thread, reporting failures only to
 * the service log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Pairs a short message with longer detail text.
    /// </summary>
    internal struct ErrMessage
    {
        internal string Message { get; set; }

        internal string DetailInfor { get; set; }
    }

    internal class EncryptGUtility
    {
        /// <summary>
        /// Set by CheckLeaseContract: 2 for product S1S052S004 without any cloud call, otherwise
        /// whatever the cloud returns, where -1 is treated as a failure and logged.
        /// </summary>
        internal static int LeaseContract { get; set; }

        internal static bool IsLicOvertime = false;

        internal static bool IsOffLineShield = false;

        #region 写本地数据库的Key
        /// <summary>
        /// Keys into the local database dictionary accessed through PubDBDAL. The MD5 key is set
        /// after a successful download and reset to "" when the local license is deleted; the CPUID
        /// key caches the CPU serial.
        /// </summary>
        internal const string DB_LICENSEFILEMD5_KEY = "MyLResult";
        internal const string DB_CDKEY_KEY = "CDKey";
        internal const string DB_PROSNO_KEY = "PROSNO";

        internal const string DB_CPUID_KEY = "CPUID";
        #endregion

        #region 窗口消息
        /// <summary>
        /// Window message ID that ExitAppOnRemoveShield sends to the main window, with wParam 101
        /// and an "exit" payload.
        /// </summary>
        internal const int WM_REMOVESHIELD_APPEXIT = 106;                         //移除硬件安全加密锁后（通知服务模拟web端关闭窗口）

        /// <summary>
        /// Operation-message names for the front end; ShowExpireDateTip sends
        /// SHOW_EXPIREOVERDATETIP with the expiry date as its payload.
        /// </summary>
        internal const string SHOW_IMPORTTEMPLIC = "SHOW_IMPORTTEMPLIC";          //显示--导入临时许可证文件（离线）
        internal const string CLOSE_IMPORTTEMPLIC = "CLOSE_IMPORTLIC";            //关闭--导入临时许可证文件（离线）

        internal const string SHOW_IMPORTLIC_BUTTON = "SHOW_IMPORTLIC_BUTTON";    //显示 导入许可证按钮(在线/离线导入)
        internal const string SHOW_ACTIVEBUTTON = "SHOW_ACTIVEBUTTON";            //显示 激活按钮

        internal const string REFRESH_SHIELD = "REFRESH_SHIELD";                  //刷新移除硬件锁的标识
        internal const string SHOW_SHIELDPNG = "SHOW_SHIELDPNG";                  //通知前端插入安全锁

        internal const string SHOW_BINDSHIELDBUTTON = "SHOW_BINDSHIELDBUTTON";    //绑定硬件锁按钮
        internal const string SHOW_PARTNERBUTTON = "SHOW_PARTNERBUTTON";           //展示合作伙伴

        internal const string SHOW_EXPIREOVERDATETIP = "SHOW_EXPIREOVERDATETIP";

        internal const string SHOW_LSTENCRYPTLOGININFOR = "SHOW_LSTENCRYPTLOGININFOR";
        internal const string SHOW_LSTLICEQBINDINFOR = "SHOW_LSTLICEQBINDINFOR";

        internal const string PRODUCT_ACTIVE_BEGIN = "PRODUCT_ACTIVE_BEGIN";
        internal const string PRODUCT_ACTIVE_FINISH = "PRODUCT_ACTIVE_FINISH";
        #endregion

        #region 硬件安全加密锁保存字典
        /// <summary>
        /// Key names for values stored on the hardware key, used with SetDictionaryFromShield and
        /// the Get...DictionaryFromShield readers.
        /// </summary>
        internal const string DB_EXPIREDATE_KEY = "TryExpireDate";
        internal const string DB_INITIADATE_KEY = "InitiaDate";
        internal const string DB_CREATEADATE_KEY = "LicCreateDate";
        internal const string DB_OFFLINECOUNT_KEY = "OffLineCount";
        internal const string DB_OFFLINE_LASTCOUNT_KEY = "OffLineLastCount";
        internal const string DB_CHECKSHIELD_KEY = "CheckShield";
        internal const string DB_EXPERIENCE_KEY = "IsExperience";
        internal const string DB_ATTESTATION_KEY = "AttestationStatus";
        internal const string DB_ACTIVEDATE_KEY = "ActiveDate";
        internal const string DB_LEASECONTRACT_KEY = "LeaseContract";
        #endregion

        internal const string SHIELD_DIR = "ShieldFiles";

        private const string LICENSE_PIRATE = "-1";
        private const string LICENSE_OVERTIME = "-2";

        internal const string ICRMCode_ProMobileApp = "402848125bed1c9b015bf067a5b53a0c";               //手机助手产品CRMCode
        internal const string ICRMCode_KIS_FaPiao = "402848205c72ec97015c81e5b854671e";                 //发票助手产品CRMCode
        internal const string ICRMCode_KIS_JinXiaoCun = "402848125bed1c9b015bf04864bd2f3b";              //进销存小助手产品CRMCode
        internal const string ICRMCode_CloudAutoBak = "2c9223af78119e110178131241f71d34";
        #region 授权码状态

        //序列号不存在
        internal const string ERITEMTYPE_FIR = "1";

        //序列号已被使用
        internal const string ERITEMTYPE_SEC = "2";

        //加密锁SoftCode不存在
        internal const string ERITEMTYPE_THI = "3";

        //输入的加密锁锁码，与已绑定不一致
        internal const string ERITEMTYPE_FOR = "4";

        //序列号输入不正确
        internal const string ERITEMTYPE_FIF = "5";

        //与绑定的硬件安全锁不兼容
        internal const string ERITEMTYPE_SIX = "6";

        //机器数已达到最大授权数，无法创建新硬件安全锁
        internal const string ERITEMTYPE_SEV = "7";

        //机器数已达到最大授权数，无法绑定新硬件安全锁
        internal const string ERITEMTYPE_EIG = "8";

        //机器数已达到最大授权数，无法崇绑硬件安全锁
        internal const string ERITEMTYPE_NIN = "9";

        //机器数已达到最大授权数，已使用过的激活码，无法绑定新硬件安全锁
        internal const string ERITEMTYPE_TEN = "10";
        internal const string ERITEMTYPE_ELE = "11";
        #endregion

        #region SubscribeNo常量

        /// <summary>
        /// Null until ReLoadProductInfo runs, after which it is replaced on every reload rather
        /// than updated in place.
        /// </summary>
        internal static BizLibrary.ProductInfo BizProductInfo { get; set; }
        internal static string TryExpireTime { get; set; }
        /// <summary>
        /// Sent to the cloud as LicenseExpireTime in GetKISCloudUrlParam and as ExpireDate in
        /// GetDownloadUrlParam.
        /// </summary>
        internal static string DownLicExpireTime { get; set; }

        /// <summary>
        /// Stays eExperience until ReLoadProductInfo parses a non-empty LicStatus.
        /// </summary>
        private static ServAuthType m_SerAuth = ServAuthType.eExperience;
        internal static ServAuthType SerAuth
        {
            get { return m_SerAuth; }
            set { m_SerAuth = value; }
        }

        /// <summary>
        /// Only decides whether LoadSerLicenseWithTip also writes the status text to the service
        /// log.
        /// </summary>
        internal static bool IsCloudGenuine = false;
        /// <summary>
        /// Set by LoadSerLicenseWithTip to the text the user should see after a license reload.
        /// </summary>
        internal static string LicShowMsg = string.Empty;

        //产品开通在线主机的默认附属号，非启用主产品使用附属号[附属号主要是用来生成账套的时使用的]
        internal const string DEFAULT_SUBSNO = "0000000000";
        //翻出进销存时，进销存小助手的附属号
        internal const string PROAPP_UPDATE_SUBSNO = "9999999999";
        //翻出手机助手时，进销存小助手的附属号
        internal const string KISJXC_UPDATE_SUBSNO = "8888888888";
        //购买产品，跳转到已购买主页面时参数
        internal const string TO_SHOWMYORDER_KEY = "2000";
        //离线模式限制机器指纹变更的最大次数
        internal const int MAX_OFFLINE_COUNT = 1100;
        #endregion

        #region 硬件安全加密锁

        /// <summary>
        /// ID of the key the license is bound to. GetValidSoftCode prefers it, and DownloadLicense
        /// writes to the key only when this equals ShieldID.
        /// </summary>
        internal static string BindShieldId { get; set; }
        //实际连接的加密锁
        internal static string ShieldID { get; set; }
        /// <summary>
        /// Passed to every key read and write. DoDeviceRemoved updates it together with ShieldID,
        /// so both always describe the same device.
        /// </summary>
        internal static string ShieldType { get; set; }

        #endregion

        #region 公共方法

        /// <summary>
        /// Maps the three known product IDs to display text; any other product ID gets an empty
        /// string.
        /// </summary>
        internal static string GetGroupName()
        {
            switch (GUtility.KISProductID)
            {
                case "S1S052S002": return GUtility.DisText(376);
                case "S1S052S001": return GUtility.DisText(550);
                case "S1S052S004": return GUtility.DisText(549);

                default: return "";
            }
        }

        /// <summary>
        /// With IsBindShield true and a bound key present, the bound key ID wins. Otherwise the
        /// machine's fixed soft code is fetched from BizExtend once and cached; if that call
        /// returns empty, it is fetched again on the next call.
        /// </summary>
        internal static string GetValidSoftCode(bool IsBindShield = true)
        {
            if (IsBindShield && !string.IsNullOrEmpty(BindShieldId))
            {
                return BindShieldId;
            }
            else
            {
                if (string.IsNullOrEmpty(m_FixedSoftCode))
                {
                    // The assignment expression both fills the cache and supplies the return
                    // value.
                    return m_FixedSoftCode = GUtility.BizExtend.GetFixedSoftCode();
                }
                else
                {
                    return m_FixedSoftCode;
                }
            }
        }

        /// <summary>
        /// Empty means the fixed soft code has not been fetched yet.
        /// </summary>
        private static string m_FixedSoftCode = string.Empty;

        /// <summary>
        /// Collapses every genuine-like state, including the overtime ones, to "1". For example,
        /// eOverTime yields "1", while any other state yields its numeric enum value as text.
        /// </summary>
        internal static string GetRealSerAuthStatu()
        {
            if (IsGenuine())
            {
                return "1";
            }
            else
            {
                return ((int)SerAuth).ToString();
            }
        }

        /// <summary>
        /// Narrower than IsGenuine: the overtime states count as genuine there but not here.
        /// </summary>
        internal static bool IsValidGenuine()
        {
            return SerAuth == ServAuthType.eGenuine || SerAuth == ServAuthType.eWhb;
        }
        internal static bool IsGenuine()
        {
            return SerAuth == ServAuthType.eGenuine ||
                SerAuth == ServAuthType.eOverTime ||
                SerAuth == ServAuthType.eWhb ||
                SerAuth == ServAuthType.eWhbOverTime;
        }

        #endregion

        #region 从加密锁里获取数据

        /// <summary>
        /// Does nothing when no key is connected. A failed write is only logged, so callers cannot
        /// tell whether the value reached the key.
        /// </summary>
        internal static void SetDictionaryFromShield(string shieldKey, string shieldValue)
        {
            if (string.IsNullOrEmpty(ShieldID))
            {
                return;
            }

            string errInfor = string.Empty;
            if (!GUtility.BizExtend.WriteShieldValue(ShieldType, shieldKey, shieldValue, out errInfor))
            {
                GUtility.WriteSerLog(GUtility.DisText(462) + errInfor);
            }
        }

        /// <summary>
        /// Unlike SetDictionaryFromShield, it reads even when ShieldID is empty. It returns 0 both
        /// on a failed read (logged) and on text that is not an integer (not logged), because
        /// int.TryParse sets the result to 0 on failure.
        /// </summary>
        internal static int GetIntegerDictionaryFromShield(string shieldKey)
        {
            string errInfor = string.Empty;
            int Integer = 0;
            string Shield = GUtility.BizExtend.ReadShieldValue(ShieldType, shieldKey, out errInfor);
            if (!string.IsNullOrEmpty(Shield))
            {
                int.TryParse(Shield, out Integer);
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(462) + errInfor);
            }

            return Integer;
        }

        /// <summary>
        /// The Today or MinValue default applies only when the read returns nothing. If text is
        /// returned but does not parse, DateTime.TryParse overwrites the default with
        /// DateTime.MinValue, even when defaultToday is true.
        /// </summary>
        internal static DateTime GetDateTimeDictionaryFromShield(string shieldKey, bool defaultToday = true)
        {
            string errInfor = string.Empty;
            DateTime dateTime = defaultToday ? DateTime.Today : DateTime.MinValue;

            string Shield = GUtility
                                .BizExtend
                                .ReadShieldValue(ShieldType, shieldKey, out errInfor);

            if (!string.IsNullOrEmpty(Shield))
            {
                DateTime.TryParse(Shield, out dateTime);
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(462) + errInfor);
            }

            return dateTime;
        }

        #endregion

        #region 许可证文件处理

        /// <summary>
        /// 把之前非启用的附属号的有效期数据发送给cloud
        /// </summary>
        internal static void CommitSubLicDataList()
        {
            // The work runs on a newly started thread, so the caller returns at once and any
            // outcome appears only in the log.
            System.Threading.ThreadStart asyThreadStart = delegate
            {
                // Experience and not-activated installs have no sub-license data worth reporting.
                if (SerAuth == ServAuthType.eExperience || SerAuth == ServAuthType.eNotActivated)
                {
                    return;
                }

                //取本不同编号的附属号列表相关集合
                DataTable dt_CommitData = PubDBDAL.GetSubLicGenuineDataList(GUtility.PID);
                if (dt_CommitData == null || dt_CommitData.Rows.Count == 0)
                {
                    return;
                }

                //取附属号列表[SubLicGenuine表里]
                DataTable dt_EncryptIDList = PubDBDAL.GetSubLicGenuineEncryptIDList(GUtility.PID);
                List<SubLicGenuineItem> lstCommitData = new List<SubLicGenuineItem>();
                SubLicGenuineItem item = null;
                int countTotal = 0;
                string onelicenseEndDate, onlicenseLicUseCount, subLicSNOs;
                DateTime maxLicenseEndDate;
                // For each encrypt ID, this scans every data row with the same FEncryptID. The
                // maximum end date is taken over all dated rows, including expired ones. Use
                // counts are summed and FSubLicSNO values comma-joined only from rows that have
                // not yet expired.
                for (int i = 0; i < dt_EncryptIDList.Rows.Count; i++)
                {
                    item = new SubLicGenuineItem();
                    item.ProdID = dt_EncryptIDList.Rows[i]["FEncryptID"].ToString();
                    item.ProdName = dt_EncryptIDList.Rows[i]["FLicName"].ToString();
                    countTotal = 0;
                    onelicenseEndDate = "";
                    onlicenseLicUseCount = "";
                    subLicSNOs = "";
                    maxLicenseEndDate = DateTime.MinValue;
                    for (int j = 0; j < dt_CommitData.Rows.Count; j++)
                    {
                        if (item.ProdID != dt_CommitData.Rows[j]["FEncryptID"].ToString())
                        {
                            continue;
                        }
                        onelicenseEndDate = dt_CommitData.Rows[j]["FLicEndDate"].ToString();
                        if (string.IsNullOrEmpty(onelicenseEndDate))
                        {
                            continue;
                        }
                        // End dates and use counts are stored Base64-encoded and decoded here
                        // before parsing.
                        onelicenseEndDate = GFunction.Base64Decrypt(onelicenseEndDate);
                        if (DateTime.Parse(onelicenseEndDate) > maxLicenseEndDate)
                        {
                            maxLicenseEndDate = DateTime.Parse(onelicenseEndDate);
                        }
                        // TimeSpan.Days truncates toward zero. An end date 23 hours in the past
                        // gives Days 0 and still counts as unexpired; only a row at least a full
                        // day past is skipped.
                        if ((DateTime.Parse(onelicenseEndDate) - GUtility.CurrDateTime).Days < 0)
                        {
                            continue;
                        }

                        onlicenseLicUseCount = dt_CommitData.Rows[j]["FMaxUseCount"].ToString();
                        if (!string.IsNullOrEmpty(onlicenseLicUseCount))
                        {
                            countTotal += int.Parse(GFunction.Base64Decrypt(onlicenseLicUseCount));
                        }
                        if (string.IsNullOrEmpty(subLicSNOs))
                        {
                            subLicSNOs = dt_CommitData.Rows[j]["FSubLicSNO"].ToString();
                        }
                        else
                        {
                            subLicSNOs += "," + dt_CommitData.Rows[j]["FSubLicSNO"].ToString();
                        }
                    }
                    //先只考虑有效期数据，即未过期的
                    if (countTotal > 0 && maxLicenseEndDate != DateTime.MinValue)
                    {
                        item.ExpireDate = maxLicenseEndDate.ToString("yyyy-MM-dd HH:mm:ss");
                        item.Count = countTotal.ToString();
                        item.ProdNo = subLicSNOs;
                        lstCommitData.Add(item);
                    }
                }

                if (lstCommitData.Count == 0)
                {
                    return;

                }
                string errorMsg = string.Empty;

                // Reads BizProductInfo.SerialNo, so product info must already be loaded.
                Dictionary<string, string> paramDic = new Dictionary<string, string>()
                {
                    {"Tid", GUtility.OrgID},
                    {"Pid", GUtility.PID},
                    {"ProductID", GUtility.KISProductID},
                    {"ProductSN", BizProductInfo.SerialNo},
                    {"Uid", GUtility.LoginUID}
                };
                // The collected items travel as one JSON array under the "ProdActData" name.
                if (!DRAVEZACloudPassOPT.CommitSubLicDataList(paramDic, "ProdActData", Newtonsoft.Json.JsonConvert.SerializeObject(lstCommitData), out errorMsg))
                {
                    GUtility.WriteSerLog(GUtility.DisText(490) + errorMsg);
                }
            };
            new System.Threading.Thread(asyThreadStart).Start();
        }

        /// <summary>
        /// 取附属号版本消息
        /// </summary>
        internal static string GetSlaveProdListData(string encryptId)
        {
            //取本不同编号的附属号列表相关集合
            DataTable dt_SlaveProdListData = PubDBDAL.GetSpecialSubLicGenuineDataList(GUtility.PID, encryptId);
            // Builds one entry per data row with count and end time decoded. It returns "" rather
            // than an empty JSON array when there are no rows.
            List<SlaveProdData> lstSlaveProdData = new List<SlaveProdData>();
            SlaveProdData item = null;
            for (int i = 0; i < dt_SlaveProdListData.Rows.Count; i++)
            {
                item = new SlaveProdData();
                item.SlaveProdID = dt_SlaveProdListData.Rows[i]["FEncryptID"].ToString();
                item.SlaveProdName = dt_SlaveProdListData.Rows[i]["FLicName"].ToString();
                item.SlaveProdSN = dt_SlaveProdListData.Rows[i]["FSubLicSNO"].ToString();
                item.Count = GFunction.Base64Decrypt(dt_SlaveProdListData.Rows[i]["FMaxUseCount"].ToString());
                item.EndTime = GFunction.Base64Decrypt(dt_SlaveProdListData.Rows[i]["FLicEndDate"].ToString());
                lstSlaveProdData.Add(item);
            }
            if (lstSlaveProdData.Count == 0)
            {
                return "";
            }
            return JsonConvert.SerializeObject(lstSlaveProdData);
        }

        internal static Dictionary<string, string> GetKISCloudUrlParam(string softCode,
            string cdKeys, string productSN, string token)
        {
            // The CPU serial is read from hardware only once and then stored, so later calls send
            // the stored value even if the hardware changes.
            string cpuId = PubDBDAL.GetDictionaryFromDB(DB_CPUID_KEY);
            if (string.IsNullOrEmpty(cpuId))
            {
                cpuId = GFunction.GetCPUSerialNumber();
                PubDBDAL.SetDictionaryToDB(DB_CPUID_KEY, cpuId);
            }
            // Combines the login identity, token and product fields with machine-fingerprint
            // values (host name, IP, BIOS, MAC, CPU) that the cloud receives with the download
            // request.
            var paramDic = new Dictionary<string, string>()
            {
                {"Uid", GUtility.LoginUID},
                {"Pid", GUtility.PID},
                {"Token", token},
                {"Tid", GUtility.OrgID},
                {"ProductCDKey", cdKeys},
                {"ProductSN", productSN},
                {"SoftCode", softCode},
                {"Ver", BizProductInfo.VersionNo},
                {"LicenseID", BizProductInfo.LicenseID},
                {"ProductID", GUtility.KISProductID},
                {"LicenseExpireTime", DownLicExpireTime},
                {"ComputerName", GFunction.GetLocalHostName()},
                {"LocalIP", GFunction.GetIPAddress()},
                {"GUID", BizProductInfo.PGUID},
                {"BIOSID", GFunction.GetBIOSSerialNumber()},
                {"MACID", GFunction.GetNetCardMACAddress()},
                {DB_CPUID_KEY,cpuId},
            };
            return paramDic;
        }

        /// <summary>
        /// Uses GetValidSoftCode with its default, so a bound key ID takes precedence over the
        /// machine soft code.
        /// </summary>
        private static Dictionary<string, string> GetDownloadUrlParam(string cdkeys, string productSN)
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                {DB_CDKEY_KEY, cdkeys},
                {"SNO", productSN},
                {"SoftCode", GetValidSoftCode()},
                {"ExpireDate", DownLicExpireTime},
                {"Time", GUtility.GetServerDate().ToString()},
                {"ProductInstanceID", GUtility.PID}
            };
        }

        internal static bool DownloadLicense(string cdKeys, string productSN, string licFilePath, string token, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                string resultDownload = string.Empty;
                // An empty licFilePath short-circuits before any cloud call and drops into the
                // failure branch, which logs and returns false with errMsg still empty.
                if (!string.IsNullOrEmpty(licFilePath) &&
                    DRAVEZACloudPassOPT.DowndloadLicense(GetDownloadUrlParam(cdKeys, productSN),
                           GetKISCloudUrlParam(GetValidSoftCode(), cdKeys, productSN, token),
                           out errMsg, out resultDownload))
                {
                    // Writes to BizProductInfo.LicenseFilePath, while the MD5 below is taken from
                    // licFilePath, so callers pass the same path for the stored hash to describe
                    // the file just written.
                    if (!WriteLocalLicFileWithReturn(BizProductInfo.LicenseFilePath, resultDownload, out errMsg))
                    {
                        return false;
                    }

                    PubDBDAL.SetDictionaryToDB(DB_LICENSEFILEMD5_KEY, GUtility.MD5FileString(licFilePath));

                    // Mirrors the license onto the key only when a key is connected and it is the
                    // one the license is bound to. A failure there is logged inside
                    // WriteShieldLicFile and does not fail the download.
                    if (!string.IsNullOrEmpty(ShieldID) && BindShieldId == ShieldID)
                    {
                        WriteShieldLicFile(resultDownload);
                    }

                    GUtility.WriteSerLog(GUtility.DisText(467));
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(468) + errMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(468) + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always replaces BizProductInfo. Enum.Parse accepts either a state name or its number as
        /// text, and throws on anything else. When LicStatus is empty, SerAuth keeps its previous
        /// value.
        /// </summary>
        internal static void ReLoadProductInfo(bool forceRefresh, out string tipMsg)
        {
            tipMsg = string.Empty;
            BizProductInfo = GUtility.BizExtend.GetProductInfo(true, forceRefresh);

            if (!string.IsNullOrEmpty(BizProductInfo.LicStatus))
            {
                SerAuth = (ServAuthType)Enum.Parse(typeof(ServAuthType), BizProductInfo.LicStatus);

                tipMsg = BizProductInfo.LicStatusDesc;
            }
            // The chained assignment copies the serial number into both the service settings and
            // BizExtend.
            GUtility.IniParam.SerProSNO = GUtility.BizExtend.SerialNo = BizProductInfo.SerialNo;
        }

        /// <summary>
        /// Forces a refresh from the source. When a status text comes back, LicShowMsg becomes that
        /// text, optionally prefixed by downloadTip and a separator built from resource 466 with a
        /// line break. When no status text comes back, LicShowMsg keeps its old value.
        /// </summary>
        internal static void LoadSerLicenseWithTip(string downloadTip = "")
        {
            string downloadMessage = string.Empty;
            ReLoadProductInfo(true, out downloadMessage);

            if (!string.IsNullOrEmpty(downloadMessage))
            {
                if (!string.IsNullOrEmpty(downloadTip))
                {
                    LicShowMsg = downloadTip + string.Format(GUtility.DisText(466), "\r\n") + downloadMessage;
                }
                else
                {
                    LicShowMsg = downloadMessage;
                }

                if (IsCloudGenuine)
                {
                    GUtility.WriteSerLog(GUtility.DisText(465) + downloadMessage);
                }
            }
        }

        /// <summary>
        /// Same forced reload as LoadSerLicenseWithTip, but the status text is discarded and
        /// LicShowMsg is left alone.
        /// </summary>
        internal static void LoadSerLicenseUnTip()
        {
            string temp;
            ReLoadProductInfo(true, out temp);
        }

        #region 写许可证文件
        /// <summary>
        /// Errors are logged inside the shared writer and otherwise ignored here.
        /// </summary>
        internal static void WriteLocalLicFile(string fullPathAndName, string licValue)
        {
            string errMsg = string.Empty;
            WriteLocalLicFileCommon(fullPathAndName, licValue, out errMsg);
        }

        internal static bool WriteLocalLicFileWithReturn(string fullPathAndName, string licValue, out string errMsg)
        {
            return WriteLocalLicFileCommon(fullPathAndName, licValue, out errMsg);
        }

        /// <summary>
        /// Deletes any existing file first because FileMode.CreateNew throws when the file exists.
        /// Text is written as UTF-8 with no byte-order mark, since GetBytes emits none. Any
        /// exception is logged and returned through errMsg with a false result.
        /// </summary>
        private static bool WriteLocalLicFileCommon(string fullPathAndName, string licValue, out string errMsg)
        {
            errMsg = string.Empty;

            try
            {
                FileInfo licFileInfo = new FileInfo(fullPathAndName);
                if (licFileInfo.Exists)
                {
                    licFileInfo.Delete();
                }

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(licValue);
                using (FileStream fs = new FileStream(licFileInfo.FullName, FileMode.CreateNew, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(469) + ex.Message);
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Every outcome, success, failure or exception, ends up only in the log; nothing is thrown
        /// to the caller.
        /// </summary>
        internal static void WriteShieldLicFile(string txtInfor)
        {
            try
            {
                string errMsg = string.Empty;

                if (GUtility.BizExtend.WriteShieldLicValue(ShieldType, txtInfor, out errMsg))
                {
                    GUtility.WriteSerLog(GUtility.DisText(470));
                }
                else
                {
                    GUtility.WriteSerLog(GUtility.DisText(471) + errMsg);
                }
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(472) + ex.Message);
            }
        }
        #endregion

        #region 删除许可证

        /// <summary>
        ///  删除许可证
        /// </summary>
        /// <param name="delAction">删除动作:Relogin-重登陆时删除   ComputerRemove-插拔旧电脑时删除；NowLogin-切换重新You工作时删除</param>
        internal static void DeleteLocalLicense(string delAction)
        {
            // delAction only labels the log entry. The stored MD5 is reset to "" only after the
            // file was actually deleted, so a failed delete leaves the old hash in place.
            if (!string.IsNullOrEmpty(BizProductInfo.LicenseFilePath) && File.Exists(BizProductInfo.LicenseFilePath))
            {
                try
                {
                    File.Delete(BizProductInfo.LicenseFilePath);
                    PubDBDAL.SetDictionaryToDB(DB_LICENSEFILEMD5_KEY, "");
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog("delAction:" + delAction + "  " + GUtility.DisText(460) + ex.Message);
                }
            }
        }

        /// <summary>
        /// 清楚加密锁的许可证文件
        /// </summary>
        internal static void ClearShieldLic()
        {
            try
            {
                // File.Delete does nothing when the file is absent. Other errors, such as an empty
                // path or a locked file, are logged.
                File.Delete(BizProductInfo.LicenseFilePath);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog("ClearShieldLic:" + ex.Message);
            }
        }
        #endregion

        #endregion

        #region 新增绑定硬件锁
        /// <summary>
        /// 处理插拔硬件锁
        /// </summary>
        /// <returns></returns>
        internal static bool DoDeviceRemoved(DeviceRemoveType removeType)
        {
            // Returns true only when the tracked ShieldID equals the product's soft code, the
            // license is valid genuine, and the key either disappeared or changed. In those cases
            // ShieldID, ShieldType and the BizExtend soft code are updated to match. Every other
            // case, including exceptions, returns false without touching state.
            try
            {
                string shieldId = string.Empty;
                string shieldType = string.Empty;
                // An empty shieldId afterwards means no key is plugged in.
                GUtility.BizExtend.CheckKeyShield(out shieldId, out shieldType);//返回空则代表无锁

                //检测移除的硬件锁
                WriteCheckShieldLog(shieldId, removeType, shieldType);  

                if (ShieldID == BizProductInfo.SoftCode && IsValidGenuine())
                {
                    if (string.IsNullOrEmpty(shieldId))
                    {
                        ShieldID = "";
                        ShieldType = "";
                        GUtility.BizExtend.SoftCode = "";

                        return true;
                    }
                    else
                    {
                        if (shieldId != ShieldID)
                        {
                            ShieldType = shieldType;
                            ShieldID = shieldId;
                            GUtility.BizExtend.SoftCode = shieldId;

                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        internal static void ExitAppOnRemoveShield()
        {
            try
            {
                // Locates the main window by its title and sends it the exit message. Failures,
                // including a missing window, are only logged.
                int WinHandle = GUtility.FindWindow(null, GUtility.GetMainTitle());
                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                cds.lpData = "exit";

                GUtility.SendMessage(WinHandle, WM_REMOVESHIELD_APPEXIT, 101, ref cds);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog("Exit Fail：" + ex.Message);
            }
        }

        /// <summary>
        /// 检测加密锁并写日志
        /// </summary>

        internal static void WriteCheckShieldLog(string shieldID, DeviceRemoveType removeType, string shieldType)
        {
            // Logs only when a key is present. A removeType outside the five listed cases leaves
            // _key at 0, so resource text 0 is used.
            if (!string.IsNullOrEmpty(shieldID))
            {
                string _desc = string.Empty;
                int _key = 0;
                switch (removeType)
                {
                    case DeviceRemoveType.LoadMain:
                        {
                            _key = 479;//启动标准版时插上加密锁通知客户端安全锁：
                            break;
                        }
                    case DeviceRemoveType.ClientCall:
                        {
                            _key = 480;//客户端请求加密锁：
                            break;
                        }
                    case DeviceRemoveType.HandRemove:
                        {
                            _key = 481;//手动分析插入加密锁
                            break;
                        }
                    case DeviceRemoveType.AppStart:
                        {
                            _key = 482;//启动服务插入加密锁
                            break;
                        }
                    case DeviceRemoveType.Relogin:
                        {
                            _key = 483;//重登陆插入加密锁
                            break;
                        }
                }
                _desc = GUtility.DisText(_key);
                GUtility.WriteSerLog(_desc + " ShiedID：" + shieldID + " Type：" + shieldType);
            }
        }

        #endregion

        internal static void SubmitPrivateCloudInfo()
        {
            // Runs on its own thread. A token is fetched first, and without one nothing is sent
            // and the reason is logged.
            System.Threading.ThreadStart asyThreadStart = delegate
            {
                string errMsg = string.Empty;
                string uCenterMsg = string.Empty;
                string token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errMsg, out uCenterMsg);
                if (string.IsNullOrEmpty(token))
                {
                    GUtility.WriteSerLog("SubmitPrivateCloudInfo:" + errMsg);
                    return;
                }
                var paramDic = new Dictionary<string, string>()
                {
                    {"Uid", GUtility.LoginUID},
                    {"Pid", GUtility.PID},
                    {"Token", token},
                    {"Tid", GUtility.OrgID},
                    {"ProductSN", BizProductInfo.SerialNo},
                    {"Serverdate", BizProductInfo.ServerDate>DateTime.MinValue?BizProductInfo.ServerDate.ToString("yyyy-MM-dd"):""},
                };
                // Any status other than 200 counts as failure and is only logged.
                if (DRAVEZACloudPassOPT.SubmitPrivateCloudInfo(paramDic, out errMsg) != 200)
                {
                    GUtility.WriteSerLog(errMsg);
                }
            };
            new System.Threading.Thread(asyThreadStart).Start();
        }

        internal static void ShowExpireDateTip()
        {
            try
            {
                // TimeSpan.Days truncates, so 2 days 23 hours gives 2 and shows the tip, while
                // exactly 3 days does not. Already-expired dates give negative values and also
                // show it. Any exception, such as product info not yet loaded, is swallowed.
                int eDays = (BizProductInfo.ExpireDate - GUtility.GetServerDate()).Days;
                if (eDays < 3)
                {
                    GUtility.SendOpMessage<string>(BizProductInfo.ExpireDate.ToString("yyyy-MM-dd"),
                        EncryptGUtility.SHOW_EXPIREOVERDATETIP);
                }
            }
            catch
            {
            }
        }
        internal static int DealBuyProduct(string licModel, string orderType, string prodType,
            string slaveProdID, string slaveProdSN, string slaveProdListData, out string buyUrl, out string tipMsg, out string logMsg)
        {
            // ProdID is always sent empty; the slave product fields come from the caller.
            var paramDic = new Dictionary<string, string>()
                {
                {"Pid", GUtility.PID},
                {"Tid", GUtility.OrgID},
                {"Uid", GUtility.LoginUID},
                {"ProductID", GUtility.KISProductID},
                {"ProductSN", BizProductInfo.SerialNo},
                {"ProdID", ""},
                {"SlaveProdID", slaveProdID},
                {"SlaveProdSN", slaveProdSN},
                {"ProdType", prodType},
                {"OrderType", orderType},
                {"LicModel", licModel}
            };

            // The caller's slave product list travels as a separate payload named
            // "SlaveProdListData", and the cloud's integer result is returned unchanged.
            return DRAVEZACloudPassOPT.DealBuyProduct(paramDic, "SlaveProdListData", slaveProdListData, out buyUrl, out tipMsg, out logMsg);
        }

        internal static void CheckLeaseContract()
        {
            // This product skips the cloud query and is given 2 directly.
            if (GUtility.KISProductID == "S1S052S004")
            {
                LeaseContract = 2;
                return;
            }
            var paramDic = new Dictionary<string, string>()
                {
                    {"Pid", GUtility.PID},
                    {"ProductSN", BizProductInfo.SerialNo}
                };
            string errMsg = string.Empty;
            LeaseContract = DRAVEZACloudPassOPT.CheckLeaseContract(paramDic, out errMsg);
            if (LeaseContract == -1)
            {
                GUtility.WriteSerLog("CheckLeaseContract:" + errMsg);
            }
        }

        /// <summary>
        /// Blocks only experience or trial installs of the three listed products, each with its own
        /// message. Any other product ID, or any other state, returns true.
        /// </summary>
        internal static bool IsMainProBought(out string errMsg)
        {
            errMsg = string.Empty;
            if (SerAuth == ServAuthType.eExperience || SerAuth == ServAuthType.eTrial)
            {
                switch (GUtility.KISProductID)
                {
                    case "S1S052S001":
                        errMsg = GUtility.DisText(575);
                        return false;
                    case "S1S052S004":
                        errMsg = GUtility.DisText(558);
                        return false;
                    case "S1S052S002":
                        errMsg = GUtility.DisText(349);
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 云自动配置
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        internal static bool CheckCloudAutoStatusMainLic(out string errMsg)
        {
            // Rejects experience, trial and not-activated states with fixed messages; every other
            // state, including the overtime ones, is allowed.
            errMsg = string.Empty;
            if (SerAuth == ServAuthType.eExperience || SerAuth == ServAuthType.eTrial)
            {
                errMsg = "当前主产品未开通服务，不允许开启账套云端备份！";
                return false;
            }
            if (SerAuth == ServAuthType.eNotActivated)
            {
                errMsg = "当前主产品授权无法识别，不允许开启账套云端备份！";
                return false;
            }
            return true;
        }
    }
}
