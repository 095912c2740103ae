/*
 * Makes up the core of SerExtend, the system-management engine. CreateInstance fills the
 * properties and pushes the path, OrgID and PID values into the static CommonDefinition. License
 * checks go through microdogNew, key-shield calls through the KeyShieldController singleton, users
 * and logon records through UserDBDAL, and local tables through PubDBDAL filtered by PID.
 * GetProductInfo builds on GetSimpleProductInfo, and GetModuleSiteList and
 * UpdateSubLicGenuineInfor both begin with a full GetProductInfo check. Failures are mostly
 * returned through msg, errMsg, ErrMsg or the manage log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 系统管理的业务引擎：产品许可、加密锁、用户与登录记录、操作日志、系统参数、备份方案(本文件)；
    /// 账套管理见 SerExtend.Acct.cs。
    /// 许可与加密锁的工作交给 ServerManager(microdogNew、KeyShieldController、UserDBDAL、SubLicInfoDAL)。
    /// </summary>
    public partial class SerExtend
    {
        /// <summary>
        /// Both backing fields start empty, so OrgID and PID read as "" until they are assigned.
        /// </summary>
        private string m_OrgID = string.Empty;
        private string m_PID = string.Empty;

        /// <summary>
        /// The constructor is private, so instances come only from CreateInstance.
        /// </summary>
        private SerExtend()
        {
        }

        /// <summary>
        /// 创建业务引擎并补齐本地库表结构
        /// </summary>
        public static SerExtend CreateInstance(string productId, string eid, string softCode, string orgId, string sysPath, string proVersion)
        {
            SerExtend serExtend = new SerExtend();
            serExtend.ProductId = productId;
            serExtend.EID = eid;
            serExtend.SoftCode = softCode;
            // Going through the property setter also updates CommonDefinition.OrgID, which is
            // static and shared by the whole process.
            serExtend.OrgID = orgId;
            serExtend.SysPath = sysPath;
            serExtend.ProVersion = proVersion;
            // The application path and the license path both become sysPath for the whole process;
            // the last instance created wins.
            CommonDefinition.AppPath = sysPath;
            CommonDefinition.LicensePath = sysPath;
            string errMsg;
            // A failure to create the local tables is only logged, and the instance is returned
            // anyway.
            if (!PubDBDAL.InitiaPubTable(out errMsg))
            {
                FileOperatorDAL.WriteManageLog(errMsg);
            }
            return serExtend;
        }

        #region 属性
        public string ProName { get; set; }

        public string ProVersion { get; set; }

        public string ProductId { get; set; }

        public string SysPath { get; set; }

        public string HttpPrefix { get; set; }

        /// <summary>加密号(加密锁号)</summary>
        public string SoftCode { get; set; }

        public string KDCloud_ClientID { get; set; }

        public string KDCloud_Secret { get; set; }

        /// <summary>组织ID(同时是本地用户表的组织)</summary>
        public string OrgID
        {
            get { return m_OrgID; }
            set
            {
                // The field keeps a null value, but CommonDefinition receives an empty string
                // instead.
                m_OrgID = value;
                CommonDefinition.OrgID = value ?? string.Empty;
            }
        }

        public string OrgSecret { get; set; }

        /// <summary>产品实例ID(同时是本地许可、登录记录的产品)</summary>
        public string PID
        {
            get { return m_PID; }
            set
            {
                // Same rule as OrgID: the field may hold null, while CommonDefinition.PID gets "".
                m_PID = value;
                CommonDefinition.PID = value ?? string.Empty;
            }
        }

        public string EID { get; set; }

        public string UID { get; set; }

        public string SerialNo { get; set; }

        public bool IsOnline { get; set; }

        /// <summary>离线加密锁模式</summary>
        public bool IsOffLineShield { get; set; }
        #endregion

        #region 产品许可
        private string LicenseFilePath
        {
            // The license file has a fixed name inside SysPath, so SysPath must be set before this
            // is read.
            get { return Path.Combine(SysPath, microdogNew.LIC_FILENAME); }
        }

        /// <summary>
        /// 产品基本信息(不校验License)
        /// </summary>
        public ProductInfo GetSimpleProductInfo()
        {
            // Fills product data from the properties and the PubDBDAL dictionary without touching
            // the license file, so it works even when the license is missing or invalid.
            ProductInfo info = new ProductInfo();
            info.Name = ProName ?? string.Empty;
            info.VersionNo = ProVersion ?? string.Empty;
            info.SoftCode = SoftCode ?? string.Empty;
            info.InstallPath = SysPath;
            info.LicenseFilePath = LicenseFilePath;
            info.SerialNo = PubDBDAL.GetDictionaryFromDB("PROSNO");
            info.CDKey = PubDBDAL.GetDictionaryFromDB("CDKey");
            info.PGUID = PubDBDAL.GetDictionaryFromDB("PGUID");
            info.LicenseName = info.Name;
            info.ExperienceName = info.Name;
            //默认端口(同 BizBaseEntity.ProductInfo)
            info.SSH_Port = "10000";
            return info;
        }

        /// <summary>
        /// 产品及许可信息：checkLic 时校验License文件(文件MD5须与库中"MyLResult"一致、绑定本机)。
        /// 没有License文件时取通过校验(glCheckSoftwareDog2)的临时License(LicenseValidity.dat，不比对MD5)，
        /// 也没有时 LicStatus 为空(许可状态由登录时的判断决定)；校验不过为 eTrial
        /// </summary>
        public ProductInfo GetProductInfo(bool checkLic, bool forceRefresh)
        {
            // Without checkLic, only the simple information is returned, and LicStatus and
            // ExpireDate are left unset.
            ProductInfo info = GetSimpleProductInfo();
            if (!checkLic)
            {
                return info;
            }
            LicStatus licStatus;
            string errMsg;
            string licFile = info.LicenseFilePath;
            // The main license is checked first, and its message becomes ErrMsg; ok and licStatus
            // are replaced below if the file turns out to be missing.
            bool ok = microdogNew.glCheckSoftwareDog(licFile, true, true, out licStatus, out errMsg);
            info.ErrMsg = errMsg;
            if (!File.Exists(licFile))
            {
                licFile = microdogNew.GetLicValidityFilePath();
                // The && chain stops at the first failure: the validity file must exist and pass
                // glCheckSoftwareDog2, and only then is glCheckSoftwareDog run on it with its
                // second argument false.
                ok = File.Exists(licFile) && microdogNew.glCheckSoftwareDog2(licFile, out errMsg, "")
                    && microdogNew.glCheckSoftwareDog(licFile, false, true, out licStatus, out errMsg);
                if (!ok)
                {
                    // With neither license usable, ErrMsg gets a fixed message and LicStatus is
                    // left unset, which differs from the "eTrial" given when a present file fails.
                    info.ErrMsg = "未找到License文件！";
                    return info;
                }
                info.ErrMsg = errMsg;
            }
            if (!ok)
            {
                // A main file that is present but fails the check gives "eTrial", with the check's
                // message as the description.
                info.LicStatus = "eTrial";
                info.LicStatusDesc = errMsg;
                return info;
            }
            switch (licStatus)
            {
                case LicStatus.eGenuine:
                    info.LicStatus = "eGenuine";
                    break;
                case LicStatus.eGenuineOverTime:
                    // The text for eGenuineOverTime is "eOverTime", unlike the other cases, which
                    // copy the enum name; any status not listed becomes "eTrial".
                    info.LicStatus = "eOverTime";
                    break;
                case LicStatus.eWhb:
                    info.LicStatus = "eWhb";
                    break;
                case LicStatus.eWhbOverTime:
                    info.LicStatus = "eWhbOverTime";
                    break;
                default:
                    info.LicStatus = "eTrial";
                    break;
            }
            info.LicStatusDesc = errMsg;
            // The expiry date is today plus microdogNew.ExpireDate days; a value of 30 gives today
            // + 30. ServerDate is given the same date.
            info.ExpireDate = DateTime.Now.Date.AddDays(microdogNew.ExpireDate);
            info.ServerDate = info.ExpireDate;
            SoftLock softLock = new SoftLock();
            // The WHB software name is used only for the two eWhb statuses; every other status
            // uses the standard name.
            softLock.SoftwareName = (licStatus == LicStatus.eWhb || licStatus == LicStatus.eWhbOverTime) ? microdogNew.SOFTWARE_NAME_WHB : microdogNew.SOFTWARE_NAME;
            // In the fallback case licFile is the validity file, so CreateDate and LicenseID come
            // from that file.
            softLock.LicenceFilename = licFile;
            info.CreateDate = softLock.CreateDate;
            info.LicenseID = softLock.LicenseType();
            return info;
        }

        /// <summary>
        /// 本机固定加密号(机器码)
        /// </summary>
        public string GetFixedSoftCode()
        {
            try
            {
                // A failure to read the machine key is logged and gives an empty string instead of
                // an exception.
                return microdogNew.GetRegKey();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("获取机器码失败：" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 导入License文件：须有加密锁；复制到程序目录、记录其MD5后校验(绑定本机、校验和)，校验不过还原
        /// </summary>
        public bool ImportLicense(string licPath, out string msg)
        {
            msg = string.Empty;
            // Import is refused when SoftCode is empty.
            if (string.IsNullOrEmpty(SoftCode))
            {
                msg = "未识别到有效的安全锁";
                return false;
            }
            // The old MD5 is saved before anything is overwritten, so the restore step can put it
            // back.
            string oldMD5 = PubDBDAL.GetDictionaryFromDB("MyLResult");
            string bakFile = LicenseFilePath + ".bak";
            try
            {
                if (File.Exists(LicenseFilePath))
                {
                    // The current license is kept as a .bak, replacing any earlier backup.
                    File.Copy(LicenseFilePath, bakFile, true);
                }
                File.Copy(licPath, LicenseFilePath, true);
                // The new file's MD5 is stored before the check runs; if the check fails, the
                // restore below puts the previous value back.
                PubDBDAL.SetDictionaryToDB("MyLResult", GFunction.GetFileMD5String(LicenseFilePath));
                LicStatus licStatus;
                //过期的License也导入：过期由调用方按到期日处理(删除并提示)
                if (microdogNew.glCheckSoftwareDog(LicenseFilePath, true, true, out licStatus, out msg))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "License文件无法正常识别。";
                }
            }
            catch (Exception ex)
            {
                msg = "导入License文件失败：" + ex.Message;
            }
            //还原
            try
            {
                // The restore runs after a failed check or an exception. It copies the .bak back
                // when there is one; otherwise it deletes the copied file.
                if (File.Exists(bakFile))
                {
                    File.Copy(bakFile, LicenseFilePath, true);
                }
                else if (File.Exists(LicenseFilePath))
                {
                    File.Delete(LicenseFilePath);
                }
                PubDBDAL.SetDictionaryToDB("MyLResult", oldMD5);
            }
            catch (Exception ex)
            {
                // A failed restore is only logged; the method still returns false, with msg from
                // the import step.
                FileOperatorDAL.WriteManageLog("还原License文件失败：" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 导入临时License(LicenseValidity.dat)：通过校验才复制到程序目录
        /// </summary>
        public bool ImportTempLicense(string licPath, out string msg)
        {
            msg = string.Empty;
            try
            {
                // The source file is checked where it is, and it is copied only after it passes,
                // so a bad file never replaces the current validity file.
                if (!microdogNew.glCheckSoftwareDog2(licPath, out msg, ""))
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = "临时License文件无效。";
                    }
                    return false;
                }
                // Overwrites any existing validity file in SysPath.
                File.Copy(licPath, Path.Combine(SysPath, microdogNew.LIC_VALIDITY_FILENAME), true);
                return true;
            }
            catch (Exception ex)
            {
                msg = "导入临时License文件失败：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 退出时清除本产品的登录记录
        /// </summary>
        public void UnValidateLocalAuth()
        {
            try
            {
                // Errors are logged rather than thrown, so exit can go on.
                new UserDBDAL().ClearAllProductLogonUser();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("清除登录记录失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 重新登录前复位：清除超时的登录记录
        /// </summary>
        public void ResetSvrMgr()
        {
            try
            {
                new UserDBDAL().ClearTimeOutUser();
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("复位服务失败：" + ex.Message);
            }
        }
        #endregion

        #region 加密锁
        /// <summary>
        /// 检测加密锁；无锁时 shieldId 为空
        /// </summary>
        public void CheckKeyShield(out string shieldId, out string shieldType)
        {
            string errMsg;
            // Any result other than Success blanks both outputs, so callers treat an empty
            // shieldId as "no lock"; errMsg is logged only when it is non-empty.
            CheckResultType result = KeyShieldController.GetInstance().CheckKeyShield(SysPath, out shieldId, out shieldType, out errMsg);
            if (result != CheckResultType.Success)
            {
                shieldId = string.Empty;
                shieldType = string.Empty;
                if (!string.IsNullOrEmpty(errMsg))
                {
                    FileOperatorDAL.WriteManageLog("检测加密锁：" + errMsg);
                }
            }
        }

        public string ReadShieldValue(string shieldType, string specialKey, out string msg)
        {
            // These four wrappers pass straight to the singleton and catch nothing, so their
            // exceptions reach the caller.
            return KeyShieldController.GetInstance().ReadShieldValue(shieldType, specialKey, out msg);
        }

        public bool WriteShieldValue(string shieldType, string specialKey, string shieldValue, out string msg)
        {
            return KeyShieldController.GetInstance().WriteShieldValue(shieldType, specialKey, shieldValue, out msg);
        }

        public string ReadShieldLicValue(string shieldType, out string msg)
        {
            return KeyShieldController.GetInstance().ReadShieldLicValue(shieldType, out msg);
        }

        public bool WriteShieldLicValue(string shieldType, string licValue, out string msg)
        {
            return KeyShieldController.GetInstance().WriteShieldLicValue(shieldType, licValue, out msg);
        }

        /// <summary>
        /// 绑定前初始化加密锁：写初始化日期，清空锁内License
        /// </summary>
        public bool InitiaKeyShield(string shieldType, out string msg)
        {
            // The date is written first, as yyyy-MM-dd under InitiaDate; the stored license is
            // cleared only if that write succeeded, and msg comes from the last step that ran.
            if (!WriteShieldValue(shieldType, "InitiaDate", DateTime.Now.ToString("yyyy-MM-dd"), out msg))
            {
                return false;
            }
            return WriteShieldLicValue(shieldType, string.Empty, out msg);
        }
        #endregion

        #region 用户与登录记录
        public bool CheckUserExists(string userNameOrEmailOrPhone, string exceptUserID)
        {
            return new UserDBDAL().CheckUserExists(userNameOrEmailOrPhone, exceptUserID);
        }

        /// <summary>
        /// 删除用户；userID 为空时删除本组织全部用户
        /// </summary>
        public bool DeleteUser(string userID, out string msg)
        {
            msg = string.Empty;
            try
            {
                // The DAL's boolean is returned as is; an exception gives false with its message
                // in msg.
                return new UserDBDAL().DeleteUser(userID);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存用户(UserManInfo的JSON)；没有UserID时新增。返回用户ID，失败返回空串
        /// </summary>
        public string SaveUser(string jsonUser, out string msg)
        {
            msg = string.Empty;
            try
            {
                // A key missing from the JSON casts to null, so an absent UserID means a new user.
                JObject item = JObject.Parse(jsonUser);
                UserInfo user = new UserInfo();
                user.UserID = (string)item["UserID"];
                // An empty OrgID in the JSON falls back to this instance's OrgID.
                user.OrgID = string.IsNullOrEmpty((string)item["OrgID"]) ? OrgID : (string)item["OrgID"];
                user.UserName = (string)item["UserName"];
                user.EmailOrPhone = (string)item["EmailOrPhone"];
                user.Password = (string)item["Password"];
                user.KDPassport = (string)item["KDPassport"];
                user.KDPassportStatus = (string)item["KDPassportStatus"];
                // Every save sets UsingStatus to Normal and LoginID to "", whatever the JSON
                // holds.
                user.UsingStatus = (int)UserUsingStatus.Normal;
                string isAdmin = (string)item["IsAdmin"] ?? string.Empty;
                // "1" or "true" in any letter case gives 1, and anything else gives 0; "True"
                // gives 1 and "yes" gives 0.
                user.IsAdmin = (isAdmin == "1" || isAdmin.ToUpper() == "TRUE") ? 1 : 0;
                user.LoginID = string.Empty;
                UserDBDAL userDAL = new UserDBDAL();
                if (string.IsNullOrEmpty(user.UserID))
                {
                    return userDAL.AddUser(user);
                }
                // An existing user keeps its original CreateTime. If the ID is not found,
                // CreateTime becomes now and SaveUser is still called with that ID.
                UserInfo oldUser = userDAL.GetUserInfo(user.UserID);
                user.CreateTime = oldUser == null ? DateTime.Now : oldUser.CreateTime;
                userDAL.SaveUser(user);
                return user.UserID;
            }
            catch (Exception ex)
            {
                msg = "保存用户失败：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 本组织用户列表(UserManInfo列表的JSON)
        /// </summary>
        public string GetUserList(out string msg)
        {
            msg = string.Empty;
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            try
            {
                UserCollection users = new UserDBDAL().GetUserList();
                if (users != null)
                {
                    foreach (UserInfo user in users)
                    {
                        // Users marked Deleted are left out of the list.
                        if (user.UsingStatus == (int)UserUsingStatus.Deleted)
                        {
                            continue;
                        }
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        item["UserID"] = user.UserID;
                        item["UserName"] = user.UserName;
                        item["Password"] = user.Password;
                        item["EmailOrPhone"] = user.EmailOrPhone;
                        item["KDPassport"] = user.KDPassport;
                        item["KDPassportStatus"] = user.KDPassportStatus;
                        item["IsAdmin"] = user.IsAdmin == 1 ? "true" : "false";
                        item["CreateTime"] = user.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        item["OrgID"] = user.OrgID;
                        list.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // On failure the result is an empty string, not "[]", so callers must check msg or
                // the empty text.
                return string.Empty;
            }
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// 本产品的登录记录(EncryptLogonInfo列表的JSON)
        /// </summary>
        public string GetLogonUserList(out string msg)
        {
            msg = string.Empty;
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            try
            {
                List<LogonUserInfo> logons = new UserDBDAL().GetLogonUserList();
                if (logons != null)
                {
                    foreach (LogonUserInfo logon in logons)
                    {
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        item["ModuleID"] = logon.ModuleID;
                        // ModuleName repeats ModuleID, and LoginTime and UpdateTime both come from
                        // UpdateTime.
                        item["ModuleName"] = logon.ModuleID;
                        item["AcctUserName"] = logon.AcctUserName;
                        item["WorkStation"] = logon.WorkStation;
                        item["IP"] = logon.IP;
                        item["LoginTime"] = logon.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        item["UpdateTime"] = logon.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        list.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return string.Empty;
            }
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// 强制注销一个登录(机器名、IP、业务对象)
        /// </summary>
        public bool Logout(string workStation, string ip, string moduleID, out string msg)
        {
            msg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FPID", PID);
                paras.Add("@FWorkStation", workStation);
                paras.Add("@FIP", ip);
                paras.Add("@FModuleID", moduleID);
                // Deletes only rows matching PID and all three values exactly; it returns true
                // even when nothing matched.
                PubDBDAL.ExecuteWrite("delete from t_ns_UsingRec where FPID=@FPID and FWorkStation=@FWorkStation and FIP=@FIP and FModuleID=@FModuleID", paras);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 已购买的站点/子产品(EncryptRegularInfo列表的JSON)
        /// </summary>
        public string GetModuleSiteList(out string msg, bool forceRefresh)
        {
            msg = string.Empty;
            try
            {
                // Runs a full license check to get the expiry date; if ExpireDate equals
                // DateTime.MinValue, an empty end date is passed to the sub-license lookup.
                ProductInfo info = GetProductInfo(true, forceRefresh);
                string licEndDate = info.ExpireDate == DateTime.MinValue ? string.Empty : info.ExpireDate.ToString("yyyy-MM-dd");
                ModuleCollection modules = new SubLicInfoDAL().GetWHBSubLicInfoList(licEndDate);
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
                foreach (ModuleInfo module in modules)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["ID"] = module.ID;
                    item["SortID"] = module.SortID;
                    item["ModuleName"] = module.ModuleName;
                    item["GroupName"] = module.GroupName;
                    // The counts are sent as strings, unlike SortID, which is passed unchanged.
                    item["MaxSiteCount"] = module.MaxSiteCount.ToString();
                    item["UsedSiteCount"] = module.UsedSiteCount.ToString();
                    item["ServiceEndDate"] = module.ServiceEndDate;
                    item["ERItemType"] = module.ERItemType;
                    item["SubLicSNO"] = module.SubLicSNO;
                    list.Add(item);
                }
                return JsonConvert.SerializeObject(list);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 用License文件(增强版)中的子许可(SubLicInfo)重写本地正式子许可记录(t_ns_SubLicInfor，FLicType=1)；
        /// License校验不通过时保留原记录
        /// </summary>
        public bool UpdateSubLicGenuineInfor(out string msg)
        {
            msg = string.Empty;
            try
            {
                ProductInfo info = GetProductInfo(true, true);
                // The records are rewritten only when the main license file exists and its status
                // is not "eTrial"; otherwise the old rows stay and msg takes the check's ErrMsg.
                if (!File.Exists(info.LicenseFilePath) || info.LicStatus == "eTrial")
                {
                    msg = info.ErrMsg;
                    return false;
                }
                string licEndDate = info.ExpireDate == DateTime.MinValue ? string.Empty : info.ExpireDate.ToString("yyyy-MM-dd");
                ModuleCollection modules = new SubLicInfoDAL().GetModuleListFromSubLicFile(licEndDate);
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FPID", PID);
                // The delete and each insert are separate ExecuteWrite calls; an exception partway
                // returns false with only the modules written so far stored.
                PubDBDAL.ExecuteWrite("delete from t_ns_SubLicInfor where FPID=@FPID and FLicType='1'", paras);
                foreach (ModuleInfo module in modules)
                {
                    paras = new Dictionary<string, string>();
                    paras.Add("@FPID", PID);
                    paras.Add("@FLicName", module.GroupName);
                    paras.Add("@FEncryptID", module.ID);
                    paras.Add("@FSubLicSNO", module.SubLicSNO);
                    // The use count and end date are stored after GFunction.Base64Encrypt.
                    // FLicType '1' marks these rows as the ones the delete above removes, and each
                    // row gets FIsAll '0' and an empty FTrialStatus.
                    paras.Add("@FMaxUseCount", GFunction.Base64Encrypt(module.MaxSiteCount.ToString()));
                    paras.Add("@FLicEndDate", GFunction.Base64Encrypt(module.ServiceEndDate));
                    PubDBDAL.ExecuteWrite("insert into t_ns_SubLicInfor(FPID,FLicType,FLicName,FEncryptID,FIsAll,FSubLicSNO,FMaxUseCount,FLicEndDate,FTrialStatus) values(@FPID,'1',@FLicName,@FEncryptID,'0',@FSubLicSNO,@FMaxUseCount,@FLicEndDate,'')", paras);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
        #endregion

        #region 操作日志
        public bool InsertOperationDes(string userName, string opDes, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FPID", PID);
                paras.Add("@FUserName", userName);
                paras.Add("@FOpCaption", opDes);
                // The time is stored as local-time text in a format that sorts by date.
                paras.Add("@FOpTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                PubDBDAL.ExecuteWrite("insert into t_ns_OperationLog(FPID,FUserName,FOpCaption,FOpTime) values(@FPID,@FUserName,@FOpCaption,@FOpTime)", paras);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 操作日志(FUserName, FOpCaption, FOpTime)，新的在前；失败返回null
        /// </summary>
        public DataTable GetOperationLog(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                Dictionary<string, string> paras = new Dictionary<string, string>();
                paras.Add("@FPID", PID);
                // Newest entries come first because of FID descending; failure gives null, not an
                // empty table.
                return PubDBDAL.GetSQLliter().QueryToDataTable_Para("select FUserName,FOpCaption,FOpTime from t_ns_OperationLog where FPID=@FPID order by FID desc", paras);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }
        #endregion

        #region 系统参数
        /// <summary>
        /// 读系统参数；没有时返回默认值(bSaveDefault 时保存默认值)
        /// </summary>
        public string GetAdSystemProfile(string category, string key, string defaultValue, bool bSaveDefault)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FCategory", category);
            paras.Add("@FKey", key);
            object o = PubDBDAL.GetSQLliter().ExecuteScalar("select FValue from t_ns_SystemProfile where FCategory=@FCategory and FKey=@FKey", paras);
            // A missing row and a NULL value both count as absent and give defaultValue.
            if (o == null || o == DBNull.Value)
            {
                if (bSaveDefault)
                {
                    // The default is saved in create mode with an empty description.
                    SaveAdSystemProfile(category, key, defaultValue, "", true);
                }
                return defaultValue;
            }
            return o.ToString();
        }

        /// <summary>
        /// 写系统参数；bCreate 为false时只改已有的参数
        /// </summary>
        public bool SaveAdSystemProfile(string category, string key, string value, string description, bool bCreate)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("@FCategory", category);
            paras.Add("@FKey", key);
            paras.Add("@FValue", value);
            paras.Add("@FDescription", description);
            if (bCreate)
            {
                // "insert or replace" is SQLite syntax; it replaces the old row only when a
                // uniqueness constraint conflicts, and otherwise inserts a new one.
                PubDBDAL.ExecuteWrite("insert or replace into t_ns_SystemProfile(FCategory,FKey,FValue,FDescription) values(@FCategory,@FKey,@FValue,@FDescription)", paras);
            }
            else
            {
                // An update on a key that does not exist changes no rows. Exceptions are not
                // caught, and the method returns true whenever both writes finish without one.
                PubDBDAL.ExecuteWrite("update t_ns_SystemProfile set FValue=@FValue where FCategory=@FCategory and FKey=@FKey", paras);
            }
            return true;
        }
        #endregion
    }
}
