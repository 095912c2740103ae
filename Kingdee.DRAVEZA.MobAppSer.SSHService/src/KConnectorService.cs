/*
 * Runs and supervises an external connector process that carries the SSH tunnel. StartService
 * checks that cloud credentials are present and starts a background thread. That thread downloads
 * the license through KConnectorHelper and then loops. It launches the connector with the command
 * stored in the license and asks the cloud checkListenPort endpoint for the tunnel state every
 * SSHCheckTimeLen seconds. It relaunches on failure and stops for good on 201 or 203. The static
 * flag m_isToMakeServieceOn and the lock m_LockObj are shared by all instances. Progress goes to
 * the UI delegate as text of the form message|code.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobAppSer.SSHService
{
    /// <summary>
    /// The field initializers give the values a new instance starts with. LoadServiceOptionCfg
    /// passes such an instance to GFunction.LoadCfgFromXml.
    /// </summary>
    public class KConnectorServiceOption
    {
        bool m_IsEnableService = false;
        public bool IsEnableService
        {
            get { return m_IsEnableService; }
            set { m_IsEnableService = value; }
        }

        string m_KConnectorPath = "kisaddconnector";
        public string KConnectorPath
        {
            get { return m_KConnectorPath; }
            set { m_KConnectorPath = value; }
        }

        /// <summary>
        /// Host put into the license download URL in StartKConnectorService.
        /// </summary>
        string m_SSH_URL = "cloud.example";
        public string SSH_URL
        {
            get { return m_SSH_URL; }
            set { m_SSH_URL = value; }
        }

        /// <summary>
        /// Passed to GetPLinkCommand as the local port. An empty value there becomes 15999.
        /// </summary>
        string m_SSH_Port = "00000";
        public string SSH_Port
        {
            get { return m_SSH_Port; }
            set { m_SSH_Port = value; }
        }

        /// <summary>
        /// Seconds between tunnel checks. The default 60 makes the loop sleep 60000 ms.
        /// </summary>
        int m_SSHCheckTimeLen = 60;
        public int SSHCheckTimeLen
        {
            get { return m_SSHCheckTimeLen; }
            set { m_SSHCheckTimeLen = value; }
        }
    }

    public class KConnectorService
    {
        /// <summary>
        /// Only this code counts as a healthy tunnel. Every other result either ends the loop (201,
        /// 203) or relaunches the connector.
        /// </summary>
        const int C_SSHOK = 200;

        /// <summary>
        /// Called without a null check from the caller's thread and from the monitor thread. It
        /// must be set before StartService, and a handler that touches UI runs on the background
        /// thread.
        /// </summary>
        public delShowServiceStateMsg m_HandlerShowServiceStateMsg; //处理界面 服务当前情况

        private KConnectorServiceOption m_KConnectorServiceOpt; //服务的配置项

        /// <summary>
        /// Host for the checkListenPort status request. Unlike the license URL, which uses SSH_URL,
        /// this value changes only through SetKDCMCloudPath.
        /// </summary>
        string mCMCloudPath = "cloud.example";
        public void SetKDCMCloudPath(string cmCloudPath)
        {
            mCMCloudPath = cmCloudPath;
        }

        /// <summary>
        /// Static, so kills of the connector from any instance or thread are serialized.
        /// </summary>
        private static object m_LockObj = new object();

        protected ServiceConfig ServiceCfg
        {
            get { return m_ServiceCfg; }
            set { m_ServiceCfg = value; }
        }

        public ServiceType ServiceType
        {
            get
            {
                return ServiceType.SSHService;
            }
        }
        /// <summary>
        /// Static and shared by every instance. StartService sets it, ExitService clears it, and
        /// StartAndMonitorSSH loops while it is true.
        /// </summary>
        static bool m_isToMakeServieceOn = true;
        public static bool IsToMakeServieceOn
        {
            get { return m_isToMakeServieceOn; }
            set { m_isToMakeServieceOn = value; }
        }
        private ServiceConfig m_ServiceCfg = null;

        public KConnectorServiceOption KConnectorServiceOpt
        {
            get { return m_KConnectorServiceOpt; }
            set { m_KConnectorServiceOpt = value; }
        }

        /// <summary>
        /// Set by InitSSH. It goes into both the license request and the status-check signature, so
        /// both must use the same value.
        /// </summary>
        string mSrvSoftCode = "";
        string mProductID = "S1S006S001";
        /// <summary>
        /// Created only by the monitor thread in StartKConnectorService. ConnectSSHServer, which
        /// uses it, is reached only after that point.
        /// </summary>
        KConnectorHelper m_KCnnHelper = null;
        bool m_isDebug = false;
        /// <summary>
        /// SSH服务器地址
        /// </summary>
        private string m_SSHAdress = "";
        /// 
        /// SSH端口
        /// 
        private int m_SSHPort = 0;
        /// <summary>
        /// Reset by StartService so each new loop launches the connector before its first status
        /// check.
        /// </summary>
        bool isFirstStartSSH = true;
        public KConnectorService(ServiceConfig cfg, delShowServiceStateMsg handlerStateMsg,string productID,string softCode,string machUniqueID, bool isDebug)
        {
            m_isDebug = isDebug;
            m_ServiceCfg = cfg;
            mProductID = productID;
            m_HandlerShowServiceStateMsg = handlerStateMsg;
            // Options are loaded here and again inside InitSSH. The second load replaces the
            // first.
            LoadServiceOptionCfg();
            InitSSH(productID, softCode, machUniqueID);
        }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if ProductID, SoftCode or GUID is
        /// missing from userPara.
        /// </summary>
        public KConnectorService(ServiceConfig cfg, delShowServiceStateMsg handlerStateMsg, Dictionary<string, string> userPara, Dictionary<string, string> groupPara, bool isDebug)
            : this(cfg, handlerStateMsg, userPara["ProductID"], userPara["SoftCode"], userPara["GUID"], isDebug)
        {
        }
        /// <summary>
        /// 下载SSH证书使用的旧加密字符串
        /// </summary>
        public string OldEnKey { get; set; }
        /// <summary>
        /// 初始化SSH
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="softCode"></param>
        /// <param name="machUniqueID"></param>
        public void InitSSH(string productID,string softCode, string machUniqueID)
        {
            mProductID = productID;
            LoadServiceOptionCfg();
            //mCMCloudPath 通过SetKDCMCloudPath

            if (string.IsNullOrEmpty(softCode))
            {
                // A null or empty soft code falls back to the machine id. That id then signs every
                // later request.
                mSrvSoftCode = machUniqueID;
            }
            else
            {
                mSrvSoftCode = softCode;
            }
        }
        #region 远程连接服务
        // 首先，检查本机SSH配置
        public bool CheckServiceCfg(out string err)
        {
            err = "";
            CloudSetting csetting = m_ServiceCfg.CloudCfg;
            // Blank here means null, empty or whitespace only. Either field blank fails the check
            // with a login prompt in err.
            if (string.IsNullOrEmpty(csetting.CloudUserName) || csetting.CloudUserName.Trim().Length == 0
                || string.IsNullOrEmpty(csetting.CloudPwd) || csetting.CloudPwd.Trim().Length == 0)
            {
                err = "请先登录！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 加载本地配置
        /// </summary>
        public void LoadServiceOptionCfg()
        {
            // Reads the file named ConstCls.KCONNECTOR plus ".xml". The as-cast gives null if the
            // loader returns some other type.
            m_KConnectorServiceOpt = GFunction.LoadCfgFromXml(typeof(KConnectorServiceOption),
                             new KConnectorServiceOption(), ConstCls.KCONNECTOR 
                             + ".xml") as KConnectorServiceOption;
        }

        /// <summary>
        /// 应用配置，启动服务
        /// </summary>
        public bool StartService(out string err)
        {
            err = "";
            // The flag must be set again because ExitService or a kick-out may have cleared it.
            // Otherwise the new monitor loop would end before its first pass.
            m_isToMakeServieceOn = true;
            isFirstStartSSH = true;
            FileOperatorDAL.WriteManageLog("SSH StartService");
            try
            {
                if (CheckServiceCfg(out err) == true)
                {
                    if (m_isDebug == true)
                    {
                        FileOperatorDAL.WriteManageLog("SSH企业号信息完整");
                    }
                    // Any earlier monitor thread is aborted first so two loops do not relaunch the
                    // connector at once. Errors from Abort are ignored.
                    if (m_SSHMonitorThread != null)
                    {
                        try
                        {
                            m_SSHMonitorThread.Abort();
                        }
                        catch { }
                    }
                    m_SSHMonitorThread = new Thread(new ThreadStart(StartKConnectorService));
                    // As a background thread it does not keep the process alive when the
                    // foreground threads end.
                    m_SSHMonitorThread.IsBackground = true;
                    m_SSHMonitorThread.Start();
                   
                    return true;
                }
                else
                {
                    if (m_isDebug == true)
                    {
                        FileOperatorDAL.WriteManageLog("SSH " + err);
                    }
                    m_HandlerShowServiceStateMsg(String.Format("服务异常{0}", err));
                    return false;
                }
            }
            catch (Exception ee)
            {
                err = ee.Message + ee.StackTrace;
                FileOperatorDAL.WriteManageLog("SSHStartService异常" + err);
                m_HandlerShowServiceStateMsg(String.Format("服务异常{0}", ee.Message));
                return false;
            }
        }

        /// <summary>
        /// 退出服务
        /// </summary>
        public static void ExitService()
        {
            // Clears the flag before killing the connector. A running monitor loop sees the
            // cleared flag after its current pass or sleep and ends.
            m_isToMakeServieceOn = false;
            KillKConnector();
        }

        /// <summary>
        /// 强制退出服务
        /// </summary>
        /// <returns></returns>
        private static bool KillKConnector()
        {
            // ConnectSSHServer already holds this lock when it calls here. Monitor locks are
            // re-entrant for the same thread, so this does not deadlock.
            lock (m_LockObj)
            {
                //加互斥锁
                try
                {
                    // Kills every process with the connector's name on the machine, not only ones
                    // this service started.
                    Process[] kisConnectorPs = Process.GetProcessesByName(ConstCls.KCONNECTOR);
                    Process kisConnectorP;
                    for (int i = 0; i < kisConnectorPs.Length; i++)
                    {
                        kisConnectorP = kisConnectorPs[i];
                        kisConnectorP.Kill();
                        kisConnectorP.Close();
                    }
                }
                catch (Exception ee)
                {
                    FileOperatorDAL.WriteManageLog("KillKConnector错误：" + ee.Message);
                }
            }
            return m_isToMakeServieceOn;
        }

        /// <summary>
        /// 启动服务守护线程（启动和守护合并）
        /// </summary>
        private void StartKConnectorService()
        {
            if (m_isDebug == true)
            {
                FileOperatorDAL.WriteManageLog(string.Format("当前SSH服务企业号:{0}", m_ServiceCfg.CloudCfg.CloudUserName));
            }
            //1._.加载Lisence文件刷新 表达请求数据
            // 相关引用 Kingdee.KIS.MobAppSer.MCloud
            m_KCnnHelper = new KConnectorHelper(m_ServiceCfg, WebAPICommon.SYS_PATH);
            // The [server_url] placeholder is replaced with the SSH_URL option.
            string url = ("http://[server_url]/KISWebapi/getKISPlatLicense".Replace("[server_url]", m_KConnectorServiceOpt.SSH_URL));
            string urlParam = m_KCnnHelper.GetParamOfLoadLicense(mProductID, mSrvSoftCode);
            // An empty parameter means the enterprise lookup failed, so no download is attempted.
            if (urlParam.Length > 0)
            {
                m_HandlerShowServiceStateMsg("正在加载授权文件...");
                string msg = "";
                // The download retries internally. The license must be saved before
                // StartAndMonitorSSH because the connect command is read from it.
                if (m_KCnnHelper.LoadLicenseInforToLocal(m_ServiceCfg.CloudCfg.CloudUserName, m_KConnectorServiceOpt.KConnectorPath, url, urlParam, out msg) == true)
                {
                    m_HandlerShowServiceStateMsg("授权文件加载成功");                    
                    
                    StartAndMonitorSSH();
                }
                else
                {
                    msg = string.Format("加载{0}授权失败:{1}", m_ServiceCfg.CloudCfg.CloudUserName, msg);
                    m_HandlerShowServiceStateMsg(msg);
                    FileOperatorDAL.WriteManageLog(msg);
                }
            }
            else
            {
                m_HandlerShowServiceStateMsg("企业信息异常");
                FileOperatorDAL.WriteManageLog("获取企业号信息失败，无法启动SSH");
            }
        }
        /// <summary>
        /// 调用程序开启SSH连接并保持稳定链接（按间隔时间检查SSH通道）
        /// </summary>
        private void StartAndMonitorSSH()
        {
            //5. 守护SSH进程
            int i = 0;
            // The first pass only launches the connector. Later passes first check status and
            // launch again only when needed.
            while (m_isToMakeServieceOn)
            {
                i++;
                if (isFirstStartSSH == true)
                {
                    if (m_isDebug == true)
                    {
                        FileOperatorDAL.WriteManageLog("SSH首次启动");
                    }
                    isFirstStartSSH = false;
                    #region 激活SSH通道
                    ActivateSSH();
                    #endregion
                }
                else
                {
                    //1.每次循环不停地获取当前SSH服务器连接状态,判断服务是否可用
                    if (m_isDebug == true)
                    {
                        FileOperatorDAL.WriteManageLog(string.Format("第{0}次SSH通道检查{1}", i, DateTime.Now));
                    }
                    #region 判断SSH通道是否通，不通则激活通道
                    int ret = GetIsSSHCnnOKStatus();
                    
                    if (ret == C_SSHOK)
                    {
                        //保证有断网时，能够回到正常状态 
                    }
                    else
                    {
                        // 201 and 203 mean another device has taken over. ExitService clears the
                        // shared flag and kills the connector, and return ends the monitor thread.
                        if (ret == 201 || ret==203)
                        {
                            //当前设备被其他设备替换,退出所有SSH连接
                            ExitService();
                            if (m_isDebug == true)
                            {
                                FileOperatorDAL.WriteManageLog("SSH被踢出因为:" + ret.ToString());
                            }
                            return;
                        }
                        else
                        {
                            if (m_isDebug == true)
                            {
                                FileOperatorDAL.WriteManageLog("因为SSH断线而尝试重连" );
                            }
                            // Any other code, including 0 from a failed or unreadable check and
                            // 202/204, triggers a relaunch of up to three tries.
                            ActivateSSH();
                        }
                    }
                    #endregion
                }
                // Another thread can clear the flag through ExitService during this pass. The stop
                // is then reported before sleeping.
                if (!m_isToMakeServieceOn)
                {
                    m_HandlerShowServiceStateMsg(String.Format("服务停止|204"));
                }
                // Multiplies seconds by 1000. A zero option makes the loop check without pause.
                Thread.Sleep(1000 * m_KConnectorServiceOpt.SSHCheckTimeLen);
            }
        }
        /// <summary>
        /// SSH服务停止
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool StopService(out string err)
        {
            err = "";
            try
            {
                // The monitor thread is aborted before the kill so it cannot relaunch the
                // connector in between.
                if (m_SSHMonitorThread != null)
                {
                    try
                    {
                        m_SSHMonitorThread.Abort();
                    }
                    catch { }
                }
                ExitService();
                FileOperatorDAL.WriteManageLog("=====\r\n停止KConnector服务成功");
                m_HandlerShowServiceStateMsg(string.Format("服务停止|204"));
                return true;
            }
            catch (Exception ee)
            {
                FileOperatorDAL.WriteManageLog("停止KConnector服务异常" + ee.Message);
                return false;
            }
        }
        private Thread m_SSHMonitorThread;

        /// <summary>
        /// Calls ConnectSSHServer at most three times and stops at the first 200. The final result
        /// is not kept; the monitor loop checks again on its next pass.
        /// </summary>
        private void ActivateSSH()
        {
            #region 激活SSH通道
            int ret = 0;
            #region 最多调用3次
            int index = 0;
            while (index < 3)
            {
                ret = ConnectSSHServer();
                if (ret == C_SSHOK)
                {
                    break;
                }
                index++;
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// 9.调用其他应用程序，连接SSH（程序不是为SSH通道特意开发的，所有无连接是否成功的返回值）
        /// 连接命令执行后检查通道状态并返回
        /// </summary>
        private int ConnectSSHServer()
        {
            int ret = 0;
            try
            {
                #region 强制停止
                // Any running connector is killed first so the new launch is the only instance.
                lock (m_LockObj)
                {
                    KillKConnector();
                }
                #endregion
                // The port option becomes the local port in the command. An empty command means
                // the license is missing or unreadable.
                string commond = m_KCnnHelper.GetPLinkCommand(m_KConnectorServiceOpt.SSH_Port);
                if (commond != null && commond.Length > 0)
                {
                    m_HandlerShowServiceStateMsg(String.Format("连接中|200"));
                    ExecustCMDExe(commond);

                    m_HandlerShowServiceStateMsg(String.Format("通道检测|200"));

                    // The tunnel state comes from the cloud check, since the connector launch
                    // itself reports nothing.
                    ret = GetIsSSHCnnOKStatus();
                }
                else
                {
                    m_HandlerShowServiceStateMsg(string.Format("获取授权失败"));
                    // -1 is not 200, so ActivateSSH tries again up to its limit.
                    ret = -1;
                }
                return ret;
            }
            catch (Exception ee)
            {
                FileOperatorDAL.WriteManageLog("激活SSH通道时发生异常" + ee.Message);
                m_HandlerShowServiceStateMsg("启动异常,请重试|204");

                return -1;
            }
        }

        /// <summary>
        /// 直接启动KConnector执行连接命令（最多等待10秒）
        /// </summary>
        /// <param name="cmdLine">连接命令参数</param>
        private void ExecustCMDExe(string cmdLine)
        {
            try
            {
                Process proc = new Process();
                // The connector executable is started from SYS_PATH directly, without a shell.
                // Standard streams are redirected so its input can be answered.
                proc.StartInfo.FileName = Path.Combine(WebAPICommon.SYS_PATH, ConstCls.KCONNECTOR);
                proc.StartInfo.Arguments = cmdLine;
                proc.StartInfo.WorkingDirectory = WebAPICommon.SYS_PATH;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();

                // These two strings are only written to the debug log and are never executed.
                string cdCommond = string.Format("cd {0}", WebAPICommon.SYS_PATH);

                string connectCmd = string.Format(" echo y|{0} {1}", ConstCls.KCONNECTOR, cmdLine);
                
                // Answers a single "y" and closes input so the process sees end of input instead
                // of waiting.
                proc.StandardInput.WriteLine("y");
                proc.StandardInput.Close();
                // Waits at most 10 seconds. A connector that is still running after that keeps
                // running while this method returns.
                proc.WaitForExit(10000);
                if (m_isDebug == true)
                {
                    FileOperatorDAL.WriteManageLog(cdCommond);
                    FileOperatorDAL.WriteManageLog("=====\r\n发送激活通道命令：\r\n时间：" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + cdCommond + "\r\n" + connectCmd + "\r\n=====");
                }
            }
            catch (Exception eee)
            {
                FileOperatorDAL.WriteManageLog("执行命令出错" + eee.Message);
            }
        }

        #region SSH连接检查

        /// <summary>
        /// 按间隔时间检查SSH通道是否连接正常(无需判断重连)
        /// </summary>
        /// <returns></returns>
        public int IsSSHCnnOK(out string msg)
        {
            msg = string.Empty;

            int ret = 0;
            try
            {
                //6.查询远程通道信息
                string srandom = KConnectorHelper.GetRondomNum();

                // Same recipe as hashkey in GetParamOfLoadLicense: MD5 of soft code, fixed key and
                // state.
                string temp = mSrvSoftCode + "YOUR_PUBLIC_KEY" + srandom;
                string signnw = KConnectorHelper.MD5Encrypt(temp);              
                string errmsg = "";
                string urlstr = "http://{0}/KISWebapi/checkListenPort?EID={1}&AppID={2}&SoftCode={3}&AppKey={4}&Timestamp={5}&Sign={6}&State={7}";
                // EID is the cloud user name. AppID is sent empty, and Timestamp uses local time
                // in 24-hour format.
                string url = string.Format(urlstr, mCMCloudPath, m_ServiceCfg.CloudCfg.CloudUserName, "", mSrvSoftCode, "YOUR_APP_KEY_ID", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), signnw, srandom);
                // On success the out string holds the response body. On failure it holds the error
                // text, which is passed back as msg.
                if (GFunction.RequestUrl(url, out errmsg))
                {
                    JsonResult jr = JsonConvert.DeserializeObject<JsonResult>(errmsg);
                    if (jr != null)
                    {
                        // Every failure path returns 0 rather than throwing. The monitor loop
                        // treats 0 as a dropped tunnel and relaunches.
                        ret = jr.ret;
                        msg = jr.msg;
                    }
                    else
                    {
                        ret = 0;
                        msg = "通道检测出现异常";
                    }
                }
                else
                {
                    ret = 0;
                    msg = errmsg;
                }
                return ret;
            }
            catch (Exception ee)
            {
                FileOperatorDAL.WriteManageLog(string.Format("SSH通道不通：{0}:{1}", m_SSHAdress,m_SSHPort));
                msg = ee.Message;
                return 0;
            }
        }

        /// <summary>
        /// 获取SSH连接状态
        /// </summary>
        /// <returns></returns>
        public int GetIsSSHCnnOKStatus(out string message)
        {            
            message = "";            
            int status = IsSSHCnnOK(out message);
            
            // Known codes replace the server message with fixed text. 403 and unlisted codes keep
            // the msg from IsSSHCnnOK. For example, 202 gives the drop-out text followed by |202.
            switch (status)
            {
                case 200:
                    message = "服务正常";
                    break;
                case 201:
                case 203:
                    message = "异地已登录，本机服务被禁止";
                    break;
                case 202:
                case 204:
                    message = "服务掉线";
                    break;
                case 403:
                    break;
            }
            message = string.Format("{0}|{1}", message, status);
            // Every check, including those made inside ConnectSSHServer, is reported to the UI
            // delegate in the message|code form.
            m_HandlerShowServiceStateMsg(message);
            if (m_isDebug == true)
            {
                FileOperatorDAL.WriteManageLog(string.Format("SSH通道检查{0}({1})", message, DateTime.Now));

            }
            return status;
        }
        /// <summary>
        /// Same check, with the formatted message discarded; the monitor loop needs only the code.
        /// </summary>
        public int GetIsSSHCnnOKStatus()
        {
            string message = "";
            return GetIsSSHCnnOKStatus(out message);
        }
        #endregion SSH连接检查

        #endregion 远程连接服务
    }
    /// <summary>
    /// 解析服务器返回Json
    /// </summary>
    [Serializable]
    public class JsonLicenseResult
    {
        /// <summary>
        /// Remains 0 when the reply has no ret key. LoadLicense then treats the reply as a failure.
        /// </summary>
        int m_ret = 0;
        /// <summary>
        /// 返回值:200-成功;400-无效域名;401-该版本不能远程授权,402,已过期;403-不可用;404-没有找到该域名
        /// </summary>    
        public int ret
        {
            get { return m_ret; }
            set { m_ret = value; }
        }

        string m_msg = "";
        /// <summary>
        /// ret非200时候为异常信息描述
        /// </summary>
        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }

        /// <summary>
        /// Written to the license file exactly as received when ret is 200.
        /// </summary>
        string m_license = "";
        /// <summary>
        /// ret为200时，此数据为授权域名解析服务信息
        /// </summary>
        public string license
        {
            get { return m_license; }
            set { m_license = value; }
        }

    }
    /// <summary>
    /// Body of the checkListenPort reply read by IsSSHCnnOK. A missing ret stays 0 and is treated
    /// as a dropped tunnel.
    /// </summary>
    [Serializable]
    public class JsonResult
    {
        int m_ret = 0;
        /// <summary>
        /// 返回值:200-成功;400-无效域名;401-该版本不能远程授权,402,已过期;403-不可用;404-没有找到该域名
        /// </summary>    
        public int ret
        {
            get { return m_ret; }
            set { m_ret = value; }
        }

        string m_msg = "";
        /// <summary>
        /// ret非200时候为异常信息描述
        /// </summary>
        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }


    }
}
