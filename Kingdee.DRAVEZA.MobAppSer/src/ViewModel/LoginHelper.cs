using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Microsoft.Win32;
using System.Threading;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json.Linq; 
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Newtonsoft.Json;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
	/// <summary>
	/// 登录初始化类
	/// </summary>
	public class LoginHelper
	{
        public LoginHelper()
        {
        }

        /// <summary>
        /// 获取连接器配置信息
        /// </summary>
        public void InitiaConnectorInfor()
        {
            ConstCls.KCONNECTOR = GUtility.KISProductID;

            //获取产品文件配置文件
            KConnectorServiceOption kcSerOption = GFunction.LoadCfgFromXml(typeof(KConnectorServiceOption), new KConnectorServiceOption(), ConstCls.KCONNECTOR + ".xml") as KConnectorServiceOption;
            if (string.IsNullOrEmpty(kcSerOption.SSH_Port) || kcSerOption.SSH_Port == "00000")
                kcSerOption.SSH_Port = GUtility.BizProductInfo.SSH_Port;
            kcSerOption.KConnectorPath = GUtility.KISProductID;

            GUtility.ServerPort = kcSerOption.SSH_Port;
            GUtility.IniParam.SerPort = GUtility.ServerPort;
            GFunction.SaveCfgToXml(kcSerOption, ConstCls.KCONNECTOR + ".xml");
        }

        /// <summary>
        /// 取得当前登录的管理信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public OrgEntity GetUserOrgInfoByOrgID(string orgId)
        {
            OrgEntity orgItem = GUtility.AdminOrgInfor.OrgList.Where(tempItem => tempItem.TID == orgId).FirstOrDefault();
            return orgItem;
        }


        /// <summary>
        /// 取得服务器信息
        /// </summary>
        /// <param name="Pid"></param>
        /// <param name="orgItem"></param>
        public ProductEntity GetProInstanceInfoByPID(string Pid, OrgEntity orgItem)
        {
            if (null == orgItem)
                return null;
            return orgItem.ProductList.Where(tempItem => tempItem.PID == Pid).FirstOrDefault();
        }

        /// <summary>
        /// 初始化管理员信息
        /// </summary>
        /// <param name="adminEntity"></param>
		public void InitiaAdminInfo(AdminOrgsEntity adminEntity)
		{
			GUtility.LoginRealName = adminEntity.Name;
            GUtility.LoginUID = adminEntity.UID;
			GUtility.LoginUIDToken = adminEntity.UidAccessToken;
			GUtility.LoginToken = adminEntity.Token;
            GUtility.LoginSex = adminEntity.Sex;
		}

        /// <summary>
        /// 初始化企业信息
        /// </summary>
        /// <param name="eID">企业Id</param>
        public void InitiaEnterpriseInfo(string eID)
        {
            GUtility.EID = eID;
        }
        /// <summary>
        /// 初始化产品信息
        /// </summary>
        /// <param name="proItem"></param>
		public void InitiaProductInfo(ProductEntity proItem)
		{
            if (proItem != null)
            {
                GUtility.PID = proItem.PID;
                GUtility.LoginNetID = proItem.NetID;
                GUtility.InstanceName = proItem.ProdName;
                GUtility.CloudProdCode = proItem.CloudProdCode;
                GUtility.CloudProId = proItem.CloudProId;
                GUtility.BindShieldId = proItem.BindShieldId;
            }
		}

        /// <summary>
        /// 初始化登录信息
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="loginPWD"></param>
        public void InitiaLoginInfo(string loginName, string loginPWD)
        {
            GUtility.LoginName = loginName;
            GUtility.LoginPWD = loginPWD;
        }

        /// <summary>
        /// 初始化组织信息
        /// </summary>
        /// <param name="orgItem"></param>
		public void InitiaOrgInfo(OrgEntity orgItem)
		{
            if (orgItem != null)
            {
                GUtility.OrgID = orgItem.TID;
                GUtility.OrgSecret = orgItem.OrgSecret;
                GUtility.OrgCreator = orgItem.OrgCreator;
                GUtility.OrgName = orgItem.OrgName;
            }
		}

		public void ResumeSetting()
		{
			try
			{
				//如果是第一次启动，需要重置下客户端的版本文件
                if (App.IsFirstLogin())
                {
                    APIManagerDataDAL.DeleteFiles(WebAPICommon.SYS_PATH + "\\VersionModify4.xml");
                    App.SetUnFirstLogin();
                }
			}
			catch { }
		}

		/// <summary>
		/// 登录后保存应用信息
		/// </summary>
		public void SaveConfigInfo()
		{
            GUtility.ServiceConfig.OrgID = GUtility.OrgID;
            GUtility.ServiceConfig.OrgSecret = GUtility.OrgSecret;
            GUtility.ServiceConfig.OrgCreator = GUtility.OrgCreator;
            GUtility.ServiceConfig.EID = GUtility.EID;
			GUtility.ServiceConfig.PID = GUtility.PID;
			GUtility.ServiceConfig.NetID = GUtility.LoginNetID;
			GUtility.ServiceConfig.InstanceName = GUtility.InstanceName;
			GUtility.ServiceConfig.LoginName = GUtility.LoginName;
            GUtility.ServiceConfig.CloudProdCode = GUtility.CloudProdCode;
            GUtility.ServiceConfig.CloudProId = GUtility.CloudProId;
            GUtility.ServiceConfig.BindShieldId = GUtility.BindShieldId;

            string remLoginPWDFlag = KISManagerPubDBDAL.GetDictionaryFromDB("RememberLoginPwd");
			if (!string.IsNullOrEmpty(remLoginPWDFlag) && (remLoginPWDFlag != "1"))
                GUtility.ServiceConfig.LoginPWD = "";
			else
				GUtility.ServiceConfig.LoginPWD = GUtility.LoginPWD;

			GUtility.ServiceConfig.LoginUID = GUtility.LoginUID;

			GUtility.ServiceConfig.OrgName = GUtility.OrgName;
			GUtility.ServiceConfig.LoginRealName = GUtility.LoginRealName;

            GUtility.ServiceConfig.LoginSex = GUtility.LoginSex;

            // 云服务地址
            GUtility.ServiceConfig.KDCMCloudServerAddr = GFunction.KDCMCloudServerAddr;

            GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, @"Server.cfg");
			LoadServerCfg();

            //业务管理库保存登录默认值
            KISManagerPubDBDAL.SetDictionaryToDB("LastLoginOrgID", GUtility.OrgID);
            KISManagerPubDBDAL.SetDictionaryToDB("LastLoginPID", GUtility.PID);
		}

		/// <summary>
		/// 加载服务器配置信息
		/// </summary>
		public void LoadServerCfg()
		{	
			GUtility.ServiceConfig = GFunction.LoadCfgFromBianryFile(@"Server.cfg") as ServiceConfig;
			if (GUtility.ServiceConfig == null)
            {
                GUtility.ServiceConfig = new ServiceConfig();
                GFunction.SaveCfgToBinaryFile(GUtility.ServiceConfig, @"Server.cfg");
			}
		}

		/// <summary>
		/// 检查产品授权和用户授权信息
		/// </summary>
		/// <returns></returns>
        public OrgCheckType CheckProduct(out Dictionary<string, string> returnDic, out string logMsg, out string tipMsg)
		{
            string cpuId = GetCPUID(); //多次读取CPU序列号
            string ipAddress = MultiGetLocalIP(); //多次读取本地IP地址
            string biosId = MultiGetBIOSID(); //多次读取计算机序列号
            string macId = MultiGetMACID();//多次读取本地MAC地址

			string computerName = GFunction.GetLocalHostName();

            Dictionary<string, string> dicPars = new Dictionary<string, string>();
            dicPars.Add("Uid", GUtility.LoginUID);
            dicPars.Add("Tid", GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID));
            dicPars.Add("Pid", GUtility.NoNullString(GUtility.SelectPID, GUtility.PID));
            dicPars.Add("SoftCode", GUtility.NoNullString(GUtility.BindShieldId, GUtility.GetValidSoftCode(false)));
            dicPars.Add("Token", GUtility.LoginToken);
            dicPars.Add("ProductID", GUtility.KISProductID);
            dicPars.Add("EID", GUtility.EID);
            dicPars.Add("ProductSN", GUtility.BizProductInfo.SerialNo);
            dicPars.Add("ProductLicenseID", GUtility.BizProductInfo.LicenseID);
            dicPars.Add("ComputerName", computerName);
            dicPars.Add("LocalIP", ipAddress);
            dicPars.Add("GUID", GUtility.BizProductInfo.PGUID);
            dicPars.Add("BIOSID", biosId);
            dicPars.Add("MACID", macId);
            dicPars.Add("CPUID", cpuId);
            string result = DRAVEZACloudPassOPT.CheckProduct(dicPars, out returnDic, out logMsg, out tipMsg);

            int iRet = 0;
            if (!string.IsNullOrEmpty(result))
                int.TryParse(result, out iRet);
            return (OrgCheckType)iRet;
		}

        /// <summary>
        /// 获取CPUID
        /// </summary>
        /// <returns></returns>
        private static string GetCPUID()
        {
            string cpuid = KISManagerPubDBDAL.GetDictionaryFromDB("CPUID");
            if (string.IsNullOrEmpty(cpuid))
            {
                cpuid = GFunction.GetCPUSerialNumber();
                KISManagerPubDBDAL.SetDictionaryToDB("CPUID", cpuid);
            }

            return cpuid;
        }

        private static string MultiGetMACID()
        {
            string macID = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(macID))
                    macID = GFunction.GetNetCardMACAddress();
            }
            return macID;
        }

        private static string MultiGetBIOSID()
        {
            string biosID = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(biosID))
                    biosID = GFunction.GetBIOSSerialNumber();
            }
            return biosID;
        }

        private static string MultiGetLocalIP()
        {
            string ipAddress = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(ipAddress))
                    ipAddress = GFunction.GetIPAddress();
            }
            return ipAddress;
        }


        /// <summary>
        /// 联网登录成功之后要作的业务处理
        /// </summary>
        public void DoAfterOnlineLogin()
        {
            //增加线上平台地址信息，对接线上服务
            GUtility.IniParam.OrgID = GUtility.PlatBizExtend.OrgID = GUtility.OrgID;
            GUtility.IniParam.KCloudKey = GUtility.PlatBizExtend.OrgSecret = GUtility.OrgSecret;
            GUtility.IniParam.SerEID = GUtility.PlatBizExtend.EID = GUtility.EID;
            GUtility.IniParam.PID = GUtility.PlatBizExtend.PID = GUtility.PID;
            GUtility.PlatBizExtend.UID = GUtility.LoginUID;
            GUtility.IniParam.NetID = GUtility.LoginNetID;

            SaveConfigInfo();

            AutoCreateBizAdmin(); // 自动创建交换平台管理员
            AutoCreateCloudStore(); // 自动创建云盘

            AutoRegisterForumUser();    //自动注册论坛用户
            AutoSubscribePubNO();      //自动订阅
            GUtility.OperatType = "Login";
            GUtility.SendActLogToKCloud();//发送活动记录到云端
        }

        /// <summary>
        /// 重新获取CPUID
        /// </summary>
        public void AutoGetCPUID()
        {
            ThreadStart ts = delegate
            {
                try
                {
                    string cpuid = KISManagerPubDBDAL.GetDictionaryFromDB("CPUID");
                    if (string.IsNullOrEmpty(cpuid))
                    {
                        cpuid = GFunction.GetCPUSerialNumber();
                        KISManagerPubDBDAL.SetDictionaryToDB("CPUID", cpuid);
                    }
                }
                catch (Exception ex)
                {
                    FileOperatorDAL.WriteManageLog(ex.Message);                    
                }
            };

            new Thread(ts).Start();
        }

        /// <summary>
        /// 自动创建交换平台管理员
        /// </summary>
        public void AutoCreateBizAdmin()
        {
            ThreadStart ts = delegate
            {
                string errMsg = null;
                // 不存在则创建
                try
                {
                    if (!GUtility.PlatBizExtend.CheckUserExists(GUtility.LoginRealName, "0"))
                    {
                        GUtility.PlatBizExtend.DeleteUser("", ref errMsg);
                        UserManInfo tempItem = new UserManInfo();
                        tempItem.EmailOrPhone = GUtility.LoginName;
                        tempItem.Password = GUtility.EncodeUserPassword(GUtility.LoginPWD);
                        tempItem.KDPassport = GUtility.LoginUID;
                        tempItem.UserName = GUtility.LoginRealName;
                        tempItem.IsAdmin = "true";
                        tempItem.KDPassportStatus = "2";
                        tempItem.OrgID = GUtility.OrgID;
                        tempItem.Sex = GUtility.LoginSex;
                        string rt = GUtility.PlatBizExtend.SaveUser(JsonConvert.SerializeObject(tempItem), ref errMsg);
                        if (rt == "") FileOperatorDAL.WriteManageLog(errMsg); // 有异常，记录日志
                    }
                }
                catch (Exception ex) { FileOperatorDAL.WriteManageLog(ex.Message); } // 记录日志
            };
            new Thread(ts).Start();
        }

        public void SetAcctCtlServerPlatInfo(string loginName, string loginPwd, string orgID,string PID)
        {
            try
            {
                // 账套管理请求平台信息，不受连接器回调控制
                GUtility.PlatBizExtend.SetAcctCtlServerPlatInfo(loginName, loginPwd, orgID, PID);
            }
            catch
            {
            }
        }


        #region

        /// <summary>
        /// 检查云账号登录
        /// </summary>
        /// <returns></returns>
        public int CheckCloudLogin(string loginName, string loginPWD, bool isAutoLogin, out string logMsg, out string tipMsg, ref AdminOrgsEntity adminOrgInfor)
        {
            logMsg = string.Empty;
            tipMsg = string.Empty;
            Dictionary<string, string> dicLogin = new Dictionary<string, string>()
            {
                {"ProductID", GUtility.KISProductID},
                {"UserName", loginName},
                {"Password", loginPWD},
                {"Autologin", isAutoLogin ? "Y" : "N"}
            };

            int result = 0;
            for (int i = 0; i < 2; i++)
            {
                result = DRAVEZACloudPassOPT.Login(dicLogin, out logMsg, out tipMsg, ref adminOrgInfor);

                if (result != (int)OrgCheckType.PASS &&
                    result != (int)OrgCheckType.UPGRADE &&
                    result != -1)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                break;
            }

            return result;
        }

        /// <summary>
        /// 创建云备份部分的信息
        /// </summary>
        private void AutoCreateCloudStore()
        {
            ThreadStart ts = delegate
            {
                try
                {
                    string comErrMsg, orgErrMsg;
                    string orgToken = DRAVEZACloudPassOPT.GetKDCloudOrgToken(GUtility.GetOrgTokenParamDic(), out comErrMsg, out orgErrMsg);
                    if (string.IsNullOrEmpty(orgToken))
                    {
                        FileOperatorDAL.WriteManageLog("自动创建企业云存储目录失败，获取企业Token失败：" + comErrMsg);
                        return;
                    }

                    // 创建产品存储目录
                    NewCloudProDir(orgToken);
                }
                catch (Exception ex)
                {
                    FileOperatorDAL.WriteManageLog("自动创建企业云存储目录异常：" + ex.Message);
                }
            };

            new Thread(ts).Start();
        }

        /// <summary>
        /// 创建产品备份根目录
        /// </summary>
        private static void NewCloudProDir(string orgToken)
        {
            string folderName = BizCommonDAL.CreateIntance(GUtility.KISProductID).GetCloudRootFileName() + "_" + GUtility.PID;
            string errMsg;

            Dictionary<string, string> createStoreDic = new Dictionary<string, string>();
            createStoreDic.Add("uid", GUtility.LoginUID);
            createStoreDic.Add("access_token", orgToken);
            createStoreDic.Add("name", folderName);

            string dirId = DRAVEZACloudPassOPT.GetKDCloudCheckDir(createStoreDic, out errMsg);
            if (string.IsNullOrEmpty(dirId))
                dirId = DRAVEZACloudPassOPT.GetKDCloudNewDir(createStoreDic, out errMsg);

            if (string.IsNullOrEmpty(dirId))
                FileOperatorDAL.WriteManageLog("创建企业云盘根目录失败:" + errMsg);
            else
                NewCloudCommonDir(orgToken, dirId);
        }

        /// <summary>
        /// 创建云盘公用部分
        /// </summary>
        /// <param name="folderId"></param>
        private static void NewCloudCommonDir(string orgToken, string folderId)
        {
            string bookFoldName = "账套备份";
            Dictionary<string, string> createStoreDic = new Dictionary<string, string>();
            createStoreDic.Add("uid", GUtility.LoginUID);
            createStoreDic.Add("access_token", orgToken);
            createStoreDic.Add("name", bookFoldName);
            createStoreDic.Add("pfolder_id", folderId);

            string bookFoldId = CreateCommonDir(createStoreDic);

            string attachFoldName = "凭证附件";
            createStoreDic["name"] = attachFoldName;
            CreateCommonDir(createStoreDic);

            string picFoldName = "商品图片";
            createStoreDic["name"] = picFoldName;
            CreateCommonDir(createStoreDic);

            // 账套备份文件夹Id存在，则迁移目录
            if (!string.IsNullOrEmpty(bookFoldId))
            {
                // 迁移目录
                string migErrMsg = string.Empty;
                if (!GUtility.PlatBizExtend.CloudFileMove(bookFoldId, ref migErrMsg))
                    FileOperatorDAL.WriteManageLog("云盘账套备份迁移失败：" + migErrMsg);
            }
        }

        /// <summary>
        /// 创建部分产品共用盘符
        /// </summary>
        /// <param name="createStoreDic"></param>
        private static string CreateCommonDir(Dictionary<string, string> createStoreDic)
        {
            string errMsg = string.Empty;
            string dirId = DRAVEZACloudPassOPT.GetKDCloudCheckDir(createStoreDic, out errMsg);
            if (!string.IsNullOrEmpty(dirId)) return dirId;

            string dirNewId = DRAVEZACloudPassOPT.GetKDCloudNewDir(createStoreDic, out errMsg);
            if (!string.IsNullOrEmpty(dirNewId)) return dirNewId;

            FileOperatorDAL.WriteManageLog(string.Format("{0}备份目录创建失败！", createStoreDic["name"]) + errMsg);

            return "";
        }

        /// <summary>
        /// 自动注册论坛账号
        /// </summary>
        private void AutoRegisterForumUser()
        {
            ThreadStart ts = delegate
            {
                try
                {
                    if (string.IsNullOrEmpty(GUtility.BizProductInfo.SerialNo)) return;
                    // 如果以前没有注册过，则注册
                    if (GFunction.GetRegisterKey(Registry.CurrentUser,
                        @"Software\VB and VBA Program Settings\KingdeeKIS\ForumAcctReg\", GUtility.BizProductInfo.SerialNo) == "1") return;
                    if (!APILicenseManager.CheckForumUserExists(GUtility.BizProductInfo.SerialNo))
                    {
                        string userName = GUtility.BizProductInfo.SerialNo;
                        ForumUserInfo uif = new ForumUserInfo()
                        {
                            UserName = userName,
                            RealName = userName,
                            EMail = "",
                            Password = this.GetDefaultPWD(userName),
                            Phone = "",
                            Mobile = "",
                            NickName = userName
                        }; 
                        string errMsg = string.Empty;
                        if (APILicenseManager.RegisterForumUser(GUtility.KISProductID, uif, out errMsg))
                            GFunction.WriteRegisterKey(Registry.CurrentUser, @"Software\VB and VBA Program Settings\KingdeeKIS\ForumAcctReg\", GUtility.BizProductInfo.SerialNo, "1");                           
                    } 
                }
                catch (Exception ex) { FileOperatorDAL.WriteManageLog("自动注册论坛账号异常：" + ex.Message); }
            };
            new Thread(ts).Start();
        }

        private string GetDefaultPWD(string pwd)
        {
            pwd += "<PASSWORD_SALT>";
            pwd = Convert.ToBase64String(Encoding.UTF8.GetBytes(pwd));
            pwd = GUtility.MD5String(pwd);
            pwd = pwd.ToUpper().Substring(0, 8);

            return pwd;
        }

        /// <summary>
        /// 自动订阅
        /// </summary>
        private void AutoSubscribePubNO()
        {
            ThreadStart ts = delegate
            {
                try
                {
                    GFunction.HttpGetData(Properties.Settings.Default.AppServerUrl + "/kiscloud/api/XTSsb", string.Format("eid={0}&ssb=1", GUtility.EID));

                }
                catch (Exception ex) { FileOperatorDAL.WriteManageLog("自动订阅异常：" + ex.Message); }
            };
            new Thread(ts).Start();
        }
        
        #endregion
    }
}
