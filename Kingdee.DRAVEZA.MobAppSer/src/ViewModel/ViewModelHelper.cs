/*
 * Holds static helpers shared by the view models: Messenger notifications, connector
 * configuration, and start and stop of one shared KConnectorService. InitiaConnectorInfor settles
 * the port in the product XML config and copies it into GUtility. StartSSH fetches a cloud token,
 * builds a new service from settings and stored dictionary values, and starts it. StopSSH stops
 * whatever service is held and always clears the reference.
 */
using GalaSoft.MvvmLight.Messaging;
using H.NotifyIcon;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// The connector service lives in a static field, so one instance is shared by every caller in
    /// the process.
    /// </summary>
    public class ViewModelHelper
    {
        /// <summary>
        /// KIS云
        /// </summary>
        static KConnectorService m_KCnnService;

        #region 通知消息
        /// <summary>
        /// 主进程发送通知消息
        /// </summary>
        public static void SendOpMessage(string messageName)
        {
            // Carries only a name. Receivers registered on Messenger.Default for
            // NotificationMessage tell messages apart by the Notification string.
            NotificationMessage msg = new NotificationMessage(messageName);
            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// 主进程发送通知消息
        /// </summary>
        public static void SendOpMessage<T>(T content, string messageName)
        {
            // The generic overload reaches only receivers registered for NotificationMessage<T> of
            // the same T.
            NotificationMessage<T> msg = new NotificationMessage<T>(content, messageName);
            Messenger.Default.Send(msg);
        }
        #endregion

        public static KConnectorService KCnnService
        {
            get { return m_KCnnService; }
            set { m_KCnnService = value; }
        }

        /// <summary>
        /// 获取连接器配置信息
        /// </summary>
        public static void InitiaConnectorInfor()
        {
            // Uses the product ID both as the connector name and as the XML file name, for example
            // "<id>.xml".
            ConstCls.KCONNECTOR = GUtility.KISProductID;

            //获取产品文件配置文件
            KConnectorServiceOption kcSerOption = GFunction.LoadCfgFromXml(typeof(KConnectorServiceOption), new KConnectorServiceOption(), ConstCls.KCONNECTOR + ".xml") as KConnectorServiceOption;
            // An empty port or the value "00000" falls back to the product info's SSH_Port.
            if (string.IsNullOrEmpty(kcSerOption.SSH_Port) || kcSerOption.SSH_Port == "00000")
                kcSerOption.SSH_Port = EncryptGUtility.BizProductInfo.SSH_Port;
            kcSerOption.KConnectorPath = GUtility.KISProductID;

            // The settled port is copied into both GUtility fields and saved back, so the next
            // load reads it directly.
            GUtility.ServerPort = kcSerOption.SSH_Port;
            GUtility.IniParam.SerPort = GUtility.ServerPort;
            GFunction.SaveCfgToXml(kcSerOption, ConstCls.KCONNECTOR + ".xml");
        }

        /// <summary>
        /// 启动SSH服务
        /// </summary>
        public static void StartSSH()
        {
            try
            {
                //获取企业Token
                string strLog = string.Empty;
                string strdbid = string.Empty;
                // The token is required: an empty result is logged and the method returns, leaving
                // any existing service reference untouched.
                string strToken = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(),out strLog,out strdbid);
                if (string.IsNullOrEmpty(strToken))
                {
                    FileOperatorDAL.WriteManageLog("下载SSHlicense失败，获取企业Token失败：" + strLog);
                    return;
                }
                string strLicVer = PubDBDAL.GetDictionaryFromDB("SSHLICVER");
                //如果本地没有cn_en文件则清除证书版本保持再次下载
                if (!WebAPICommon.IsFileExist("cn_en")) { strLicVer = ""; }
                Dictionary<string, string> dicKcnnServiceUserPara = new Dictionary<string, string>
                {
                    {"Uid",GUtility.LoginUID},
                    {"Token",strToken},
                    {"ProductID",GUtility.KISProductID},
                    {"SoftCode",EncryptGUtility.BizProductInfo.SoftCode},
                    {"Pid",GUtility.PID},
                    {"GUID",EncryptGUtility.BizProductInfo.PGUID},
                    {"LicenseVer",strLicVer}
                };
                Dictionary<string, string> dicKcnnGroupPara = new Dictionary<string, string>
                {
                    {"Uid",GUtility.LoginUID},
                    {"Pid",GUtility.PID},
                    {"GUID",EncryptGUtility.BizProductInfo.PGUID},
                    {"Type","0"}
                };

                // Cleared before construction, so if the constructor throws, the field stays null
                // rather than holding the old instance.
                m_KCnnService = null;

                string enKey = PubDBDAL.GetDictionaryFromDB("SSHLICENCRYPT");
                m_KCnnService = new KConnectorService(GUtility.ServiceConfig, new delShowServiceStateMsg(GUtility.OnSetKCnnServiceStatus), dicKcnnServiceUserPara, dicKcnnGroupPara, Settings.Default.IsDebug);

                //下载SSH证书使用旧的加密字符串
                m_KCnnService.OldEnKey = enKey;
                // OldEnKey and these settings are applied before StartService, so they are in
                // place when the service starts.
                m_KCnnService.SetKDCMCloudPath(Settings.Default.KDCMCloudUrl);
                m_KCnnService.KConnectorServiceOpt.SSHCheckTimeLen = Settings.Default.SSHCheckTimeLen;
                // The start outcome in strLog is not checked or logged here.
                m_KCnnService.StartService(out strLog);

            }
            catch (Exception ex)
            {
                // Logs the failure and swallows it; callers get no indication beyond the log.
                FileOperatorDAL.WriteManageLog("StartSSH 失败:" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 停止SSH服务
        /// </summary>
        public static void StopSSH()
        {
            try
            {
                // With no service held, there is nothing to stop and only the finally block runs.
                if (m_KCnnService != null)
                {
                    string sInfo = string.Empty;
                    m_KCnnService.StopService(out sInfo);
                }

            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("StopSSH 失败:" + ex.Message);
            }
            finally
            {
                // Cleared even if StopService throws, so a later StartSSH always builds a fresh
                // instance.
                m_KCnnService = null;
            }
        }
    }
}
