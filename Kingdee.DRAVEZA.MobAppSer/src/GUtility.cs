using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Xml;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 工具类
    /// </summary>
    internal class GUtility
    {
        #region 常量/变量
        #region 本地密码加密密钥
        /// <summary>
        /// Prepended to the plain password in EncodeUserPassword, so the encoded text for a given
        /// password depends on this value as well as on the password.
        /// </summary>
        private const string PWDKEY= "<PASSWORD_KEY>";
        #endregion

        #region 系统指令
        /// <summary>
        /// WM_COPYDATA is the standard Windows copy-data message that SendMessage below carries
        /// together with a COPYDATASTRUCT; WM_APPEXIT is a separate message number labelled as
        /// exit.
        /// </summary>
        internal const int WM_COPYDATA = 0x4A; //线程间传递
        internal const int WM_APPEXIT = 0x5A;//退出

        /// <summary>
        /// Notification names broadcast through SendOpMessage; OnSetKCnnServiceStatus, for example,
        /// sends UPDATESSH_STATUSBARTEXT with the status text as content. The string value itself
        /// is the notification text, so two constants with equal values could not be told apart.
        /// </summary>
        internal const string MOVEINPUTFOCUSTO_LOGINNAME = "MOVEINPUTFOCUSTO_LOGINNAME";//输入焦点移到文本框
        internal const string MOVEINPUTFOCUSTO_PASSWORD = "MOVEINPUTFOCUSTO_PASSWORD";//输入焦点移到文本框

        internal const string OPEN_APPSHOP = "OPEN_APPSHOP";//打开应用商店
        internal const string OPENMAIN_NOTCLOSELOGIN = "OPENMAIN_NOTCLOSELOGIN";//打开主窗口，不关闭登录窗口,网络模式用
        internal const string CLOSE_LOGIN = "CLOSE_LOGIN";//关闭登录
        internal const string UPDATESSH_STATUSBARTEXT = "UPDATESSH_STATUSBARTEXT";//更新服务状态栏文本

        internal const string REFRESHMAIN_LOCALAPPINFOLIST = "REFRESHMAIN_LOCALAPPINFOLIST";//刷新桌面应用列表
        internal const string OPERATEAPPSHOP_DETAILAPP = "OPERATEAPPSHOP_DETAILAPP";//操作应用应用商店明细信息
        internal const string OPEN_SINGLEAPP = "OPEN_SINGLEAPP";//打开应用

        //内容窗口
        internal const string OPEN_RELOGIN = "OPEN_RELOGIN";//退出并打开重登录
        internal const string CLOSE_MAIN = "CLOSE_MAIN";//关闭主窗口
        internal const string HIDE_MAIN = "HIDE_MAIN";//隐藏主窗口
        internal const string OPEN_ABOUTME = "OPEN_ABOUTME";//关于我
        internal const string ABOUT_OK = "ABOUT_OK";//关闭关于
        internal const string UPDATE_TITLEVERSION = "UPDATE_TITLEVERSION";//更新标题版本
        internal const string OPEN_PLATFORMACTIVE = "OPEN_PLATFORMACTIVE";//打开平台激活
        internal const string LOGIN_COMMON = "LOGIN_COMMON";//正常登录
        internal const string LOGINING = "LOGINING";//正在登录
        internal const string LOGINLOADING = "LOGINLOADING";//正在连接
        internal const string REGISTER_KCLOUDPASS = "REGISTER_KCLOUDPASS";//重新注册云帐户
        internal const string SHOW_MAINLOADING = "SHOW_MAINLOADING";//正在加载
        
        internal const string HIDE_UDSENDCODE = "HIDE_UDSENDCODE";//隐藏发送忘记密码验证码按钮
        internal const string SHOW_UDSENDCODE = "SHOW_UDSENDCODE";//显示发送忘记密码验证码按钮
        internal const string DO_AFTER_CHECKLOGIN = "DO_AFTER_CHECKLOGIN";//登录结束后处理

        internal const string OPEN_CREATEORG = "OPEN_CREATEORG";//新建账套
        internal const string CLOSE_CREATEORG = "CLOSE_CREATEORG";//关闭新建账套
        internal const string OPEN_SELECTLOGINORG = "OPEN_SELECTLOGINORG";//选择登录账套
        internal const string CLOSE_SELECTLOGINORG = "CLOSE_SELECTLOGINORG";//关闭选择登录账套

        internal const string CLOSE_USERDETAILD = "CLOSE_USERDETAILD";//关闭员工详细
        internal const string SHOW_USERDETAILD = "SHOW_USERDETAILD";//新建员工详细

        internal const string REFRESH_USERLIST = "REFRESH_USERLIST";//刷新员工列表
        internal const string SHOW_OPERATIONLOG = "SHOW_OPERATIONLOG";//操作日志
        internal const string SHOW_RETRIEVEPWD = "SHOW_RETRIEVEPWD";//找回密码
        internal const string SHOW_TRIALBUTTON = "SHOW_TRIALBUTTON";//显示“免费试用”按钮
        internal const string SHOW_APPDETAIL = "SHOW_APPDETAIL";//显示“应用明细”小窗口
        internal const string ACTIVEPLATFORM_CANCEL = "ACTIVEPLATFORM_CANCEL";//平台激活功能点击取消按钮

        internal const string REFRESH_LOGINUSERLIST = "REFRESH_LOGINUSERLIST";//刷新登录用户
        internal const string Refresh_LoginUserlist_Force = "Refresh_LoginUserlist_Force";//强刷新登录用户并选中

        internal const string RETRIEVE_PHONEOREMAIL = "RETRIEVE_PHONEOREMAIL";//下一步
        internal const string RETRIEVE_VERCODE = "RETRIEVE_VERCODE";//验证码
        internal const string RETRIEVE_RETRIEVE = "RETRIEVE_RETRIEVE";//确定
        internal const string CLOSE_CHANGEPWD = "CLOSE_CHANGEPWD";//关闭修改密码
        internal const string CLOSE_ACTIVEPLATFORM = "CLOSE_ACTIVEPLATFORM";//关闭平台激活
        internal const string CLOSE_REGISTER = "CLOSE_REGISTER";//关闭注册
        internal const string CLOSE_RETRIEVE = "CLOSE_RETRIEVE";//关闭找回密码

        internal const string SHOW_EID = "SHOW_EID";//显示EID
        internal const string CHANGELOGO_FILEDIALOG = "CHANGELOGO_FILEDIALOG";//打开文件目录图片
        internal const string CHANGELOGO_SETFILENAME = "CHANGELOGO_SETFILENAME";//设置图片文件名

        internal const string RELOGIN_REFRESH = "RELOGIN_REFRESH";//确定

        //离线密码设置
        internal const string SHOW_OFFLINEPWD = "SHOW_OFFLINEPWD";//显示离线密码
        internal const string CLOSE_OFFLINEPWD = "CLOSE_OFFLINEPWD";//关闭离线密码
        //离线登录输入登录密码
        internal const string SHOW_OFFLINELOGINPWD = "SHOW_OFFLINELOGINPWD";//显示离线登录密码
        internal const string CLOSE_OFFLINELOGINPWD = "CLOSE_OFFLINELOGINPWD";//关闭离线登录密码
        internal const string CALL_AFTEROFFLINELOGIN = "CALL_AFTEROFFLINELOGIN";//离线登录后需要做的动作

        internal const string SHOW_INTERNETINFO = "SHOW_INTERNETINFO";//显示联网说明信息
        internal const string UPDATESSH_INTERNETINFO = "UPDATESSH_INTERNETINFO";//更新云服务联网信息

        internal const string USERDETAILD_PRE = "USERDETAILD_PRE";//员工上一条
        internal const string USERDETAILD_NEXT = "USERDETAILD_NEXT";//员工下一条
        internal const string USERDETAILD_NEW = "USERDETAILD_NEW";//员工新增
        internal const string USERDETAILD_UPDATE = "USERDETAILD_UPDATE";//员工修改

        internal const string SHOW_LOADING = "SHOW_LOADING";//显示运行中
        internal const string HIDE_LOADING = "HIDE_LOADING";//隐藏运行中

        internal const string SHOW_PRODUCTCONFIRM = "SHOW_PRODUCTCONFIRM";//显示关闭云服务提示（包括旗舰版）
        internal const string CLOSE_PRODUCTCONFIRM = "CLOSE_PRODUCTCONFIRM";//关闭关闭云服务提示
        internal const string SHOW_ATTESTATION = "SHOW_ATTESTATION";//显示认证

        internal const string SHOW_UDPWD = "SHOW_UDPWD";
        internal const string HIDE_UDPWD = "HIDE_UDPWD";
        internal const string SHOW_REPWD = "SHOW_REPWD";
        internal const string HIDE_REPWD = "HIDE_REPWD";
        internal const string SHOW_REGPWD = "SHOW_REGPWD";
        internal const string HIDE_REGPWD = "HIDE_REGPWD";

        internal const string STARTCLOUD_CHECKED = "STARTCLOUD_CHECKED";//启动关闭云服务（包括旗舰版）——已勾选

        internal const string SHOW_ATTESTATIONTIP = "SHOW_ATTESTATIONTIP";//显示认证详细信息
        internal const string CLOSE_ATTESTATIONTIP = "CLOSE_ATTESTATIONTIP";//关闭认证

        internal const string RETPWD_PRE = "RETPWD_PRE";//找回密码上一步
        internal const string RETPWD_NEXT = "RETPWD_NEXT";//找回密码下一步

        internal const string HIDE_RETPWDSENDCODE = "HIDE_RETPWDSENDCODE";//隐藏发送验证码按钮
        internal const string SHOW_RETPWDSENDCODE = "SHOW_RETPWDSENDCODE";//显示发送验证码按钮

        internal const string HIDE_REGSENDCODE = "HIDE_REGSENDCODE";//隐藏注册发送验证码按钮
        internal const string SHOW_REGSENDCODE = "SHOW_REGSENDCODE";//显示注册发送验证码按钮

        internal const string SHOW_ACTIVEPWD = "SHOW_ACTIVEPWD";//要求平台激活密码

        internal const string SHOW_SYSSETTING = "SHOW_SYSSETTING";//打开系统设置
        internal const string TOCHECK_STARTSSH = "TOCHECK_STARTSSH";//检查是否要启动云服务
        internal const string CLEAR_SELECTED = "CLEAR_SELECTED";//清空已选择(All)
        internal const string SHOW_SETIP = "SHOW_SETIP";//显示设置IP
        #endregion

        #region 离线登录
        /// <summary>
        /// Default person ID for offline login, a negative number kept as text like the other ID
        /// fields.
        /// </summary>
        internal const string OFFLINE_DEFAULTPID = "-2";//离线登录默认的人员ID
        #endregion

        #region 显示结果信息
        internal const string CallBackToShowMainSucMessage = "CallBackToShowMainSucMessage";
        internal const string CallBackToShowMainErrMessage = "CallBackToShowMainErrMessage";
        internal const string CallBackToShowMainErrDetailMessage = "CallBackToShowMainErrDetailMessage";
        #endregion
        #region 数据库保存固定参数Key
        /// <summary>
        /// Keys for the string dictionary read and written through PubDBDAL;
        /// GetIntegerDictionaryFromDB and GetDateTimeDictionaryFromDB convert the stored text for
        /// callers that need numbers or dates.
        /// </summary>
        internal const string DB_SSHLICENCRYPT_KEY = "SSHLICENCRYPT";//当前服务的授权加密码
        internal const string DB_DICFIRLOGIN_KEY = "IsFirLogin";//系统是否第一次登录
        internal const string DB_ORGINITIA_KEY = "OrgInitia";//账套是否已经初始化
        internal const string DB_LOGOFILE_KEY = "LogoFileName";//图片文件名称

        internal const string DB_LASTLOGINORGID_KEY = "LastLoginOrgID";//上一次登录的账套ID
        internal const string DB_LASTLOGINPID_KEY = "LastLoginPID";//上一次登录的用户ID
        /// <summary>
        /// DB_LASTPINGDATE_KEY holds a LONGDATE_FORMAT timestamp and DB_LASTPINGRESULT_KEY the
        /// matching m_PingTag text ("1", "0" or ""); PingIPAddress reads both to decide whether a
        /// new ping is needed.
        /// </summary>
        internal const string DB_LASTPINGDATE_KEY = "LastPingDate";//最后一次ping的时间
        internal const string DB_LASTPINGRESULT_KEY = "LastPingResult";//最后一次ping的值
        internal const string DB_LASTSERVERDATE_KEY = "LastServerDate";//最后一次获取的服务器时间  
        internal const string DB_LASTGETDATE_LOCALTIME_KEY = "LastGetDateLocalTime";//最后一次获取服务器时间的本地时间 
        internal const string DB_OFFLINE_TIP_KEY = "OffLineTip";//是否已提示过离线模式

        internal const string DB_STARTSSH_KEY = "StartSSH";//启动管理活动管理

        internal const string DB_ACTIVEPWD_KEY = "NeedActivePwd";//是否已激活平台密码
        internal const string DB_REMLOGINPWD_KEY = "RememberLoginPwd";//登录密码是否已加到库中

        internal const string DB_GROUPNO_KEY = "GroupNo";//发行标识

        internal const string DB_STARTPUBIP_KEY = "StartPubIP";//启动公网IP
        internal const string DB_STARTWISDOMCLOUD_KEY = "StartWisdomCloud";//启动智云IP
        internal const string DB_LOCALIP_KEY = "LocalIP";//本地IP
        #endregion
        /// <summary>
        /// 特殊字符  
        /// </summary>
        internal const string SPECIALCHAR = ":*?\'\"<>|/\\{}";
        #region 格式
        /// <summary>
        /// 账套备份
        /// </summary>
        internal const string ACCTAUTONAME_FORMAT="yyyyMMddHHmmss";
        /// <summary>
        /// 日志输出格式
        /// </summary>
        internal const string LONGDATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// 日期格式
        /// </summary>
        internal const string DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// 日期小时
        /// </summary>
        internal const string DATEHOUR_FORMAT = "yyyy-MM-dd HH";
        #endregion
        /// <summary>
        /// 外设检测
        /// </summary>
        internal const int WM_CUSTOM = 0x0401;//自定义系统消息
        internal const int WM_DEVICECHANGE = 0x0219; // 移除外设中断
        internal const int WM_DEVICEREMOVECOMPLETE = 0x0007;//移除外设完成

        internal const string UnAttest = "未认证";
        internal const string Attest_Fail = "认证失败";
        internal const string Attesting = "审核中";
        internal const string Attested = "已认证";
        /// <summary>
        /// 论坛操作注册表路径
        /// </summary>
        internal const string FORUM_REGPATH = @"Software\VB and VBA Program Settings\KingdeeKIS\ForumAcctReg\";

        /// <summary>
        /// Opacity applied to greyed-out elements, and the value that makes them fully opaque
        /// again.
        /// </summary>
        internal const double OpacityGray = 0.4;//置灰透明度
        internal const double OpacityNull = 1.0;//恢复透明度
        /// <summary>
        /// Size limit in megabytes on an org for automatic backup to cloud storage.
        /// </summary>
        internal const double CloudBKLimitCount = 30;//自动备份到云空间的限制账套大小（M）
        internal const string YSUPDATEXML_NAME = "YSUpdate.xml";//发布清单
        internal const string NEWLINE = "\r\n";//换行
        #region 属性
        #region 窗口消息操作
        /// <summary>
        /// FindWindow returns the target window handle as an int, 0 when no window matches; that
        /// handle is what SendMessage expects together with WM_COPYDATA and a COPYDATASTRUCT.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT IParam);
        #endregion

        #region ini文件操作
        /// <summary>
        /// Win32 profile APIs used to read and write ini files; a path without a directory is
        /// looked up in the Windows directory, so callers pass full paths.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string lpString, string filePath);
        /// <summary>
        /// 读取key对应的值
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="length">限制返回的字节长度，超出显示不全，不设置时默认255</param>
        /// <returns></returns>
        public static String IniReadValue(string iniPath, String Section, String Key, int length = 255)
        {
            // length is the character capacity of the buffer; GetPrivateProfileString copies at
            // most length-1 characters plus the terminator, so a 300-character value read with the
            // default 255 comes back cut to 254 characters.
            StringBuilder temp = new StringBuilder(length);
            // A missing file, section or key yields the empty default passed here, so callers
            // cannot tell a missing value from an empty one.
            GetPrivateProfileString(Section, Key, "", temp, length, iniPath);
            return temp.ToString();
        }

        /// <summary>
        /// 写入key对应的值
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static int IniWriteValue(string iniPath, string section, string key, string value)
        {
            // Returns the Win32 result, nonzero on success and zero on failure; the file and
            // section are created when they do not exist.
            return WritePrivateProfileString(section, key, value, iniPath);

        }
        #endregion
        /// <summary>
        /// isGetValue marks that the waiting caller has stopped waiting; once it is true, the ping
        /// routines may still set m_PingTag to "1" but no longer overwrite it with "0".
        /// </summary>
        private static bool isGetValue = false;
        /// <summary>
        /// Shared ping outcome: "" while pending, "1" when reachable and "0" when not; CallPing and
        /// CallLoginPing reset it to "" before each attempt.
        /// </summary>
        private static string m_PingTag = "";
        //服务当前时间(服务启动后获取)
        public static DateTime CurrDateTime = DateTime.MaxValue;
        //当前的服务状态描述
        internal static string SSHStatuMsg = string.Empty;
        //是否需要强制关闭服务
        internal static bool IsNotifyToShow = false;
        //管理日志
        internal static bool IsCheckLogin = false;

        /// <summary>
        /// Static session flags shared across windows; of the shutdown flags, only IsShutdown is
        /// read here, by ShutDown, to skip the service stop and application shutdown on a second
        /// call.
        /// </summary>
        internal static SerExtend BizExtend = null;
        internal static bool NeedShutdown = true;
        internal static bool NeedClose = false;
        internal static bool IsShutdown = false;

        //最近的操作（登录、创建等）
        internal static string OperatType = "Login";

        //管理员登录的账套信息
        internal static AdminOrgsEntity AdminOrgInfor = null;

        internal static InternetType LoginInterType = InternetType.OnLine;//上线方式
        internal static bool IsAutoLogin = true;

        // 数据库是否忙
        internal static bool IsSysDBBusy = false;

        //初始化参数
        internal static InitiaGLParam IniParam = null;
        /// <summary>
        /// 客户端加密密钥
        /// </summary>
        internal static string ZHZMMEMORY_KEY = "";

        /// <summary>
        /// 消息框所属窗口
        /// </summary>
        internal static System.Windows.Window MsgBoxOwner = null;

        /// <summary>
        /// UrlLife and WebAppSecret wrap plain backing fields; GetSysSerInfo sends WebAppSecret as
        /// signkey and UrlLife as setseconds, using "3600" when UrlLife is empty.
        /// </summary>
        internal static string m_UrlLife = string.Empty;
        internal static string UrlLife
        {
            get { return GUtility.m_UrlLife; }
            set { GUtility.m_UrlLife = value; }
        }

        private static string m_WebAppSecret = string.Empty;
        internal static string WebAppSecret
        {
            get { return GUtility.m_WebAppSecret; }
            set { GUtility.m_WebAppSecret = value; }
        }
        /// <summary>
        /// 云服务的端口
        /// </summary>
        internal static string ServerPort{get; set;}

        /// <summary>
        /// 网络登录员工ID
        /// </summary>
        internal static string LoginNetID { get; set; }

        /// <summary>
        /// 数据库实例名
        /// </summary>
        internal static string InstanceName { get; set; }

        /// <summary>
        /// 登录员工ID/用户ID
        /// </summary>
        internal static string LoginUID { get; set; }
        /// <summary>
        /// 云服务登录成功返回获取的令牌
        /// </summary>
        internal static string LoginUIDToken { get; set; }
        /// <summary>
        /// 本地签名返回的户令牌
        /// </summary>
        internal static string LoginToken { get; set; }
        /// <summary>
        /// 登录人员真实姓名
        /// </summary>
        internal static string LoginRealName { get; set; }
        /// <summary>
        /// 当前登录用户的企业成员ID
        /// </summary>
        internal static string PID { get; set; }
        /// <summary>
        /// 当前选择登录用户ID
        /// </summary>
        internal static string SelectPID { get; set; }
        /// <summary>
        /// 当前用户的企业ID
        /// </summary>
        internal static string EID { get; set; }
        /// <summary>
        /// 当前登录账套ID
        /// </summary>
        internal static string OrgID { get; set; }
        /// <summary>
        /// 本账套
        /// </summary>
        internal static string OrgSecret { get; set; }
        /// <summary>
        /// 当前账套的创建人ID
        /// </summary>
        internal static string OrgCreator { get; set; }
        internal static string SelOrgID { get; set; }
        /// <summary>
        /// 当前登录账套的名称
        /// </summary>
        internal static string OrgName { get; set; }
        /// <summary>
        /// 账套的选择审核状态
        /// </summary>
        internal static int OrgStatus { get; set; }

        /// <summary>
        /// 当前登录的帐号
        /// </summary>
        internal static string LoginName { get; set; }
        /// <summary>
        /// 当前账号登录的密码
        /// </summary>
        internal static string LoginPWD { get; set; }
        /// <summary>
        /// 当前登录产品云服务生成的产品ID
        /// </summary>
        internal static string CloudProdCode { get; set; }
        /// <summary>
        /// 当前登录产品云服务的产品服务器标识
        /// </summary>
        internal static string CloudProId { get; set; }
        /// <summary>
        /// 服务配置信息
        /// </summary>
        internal static ServiceConfig ServiceConfig { get; set; }

        /// <summary>
        /// Resolved lazily by ServerIP through GFunction.GetIPAddress; an empty result is not
        /// cached, so the lookup repeats on every read until it returns text or a value is
        /// assigned.
        /// </summary>
        private static string m_ServerIP;
        /// <summary>
        /// 获取服务器IP
        /// </summary>
        internal static string ServerIP
        {
            get
            {
                if (string.IsNullOrEmpty(m_ServerIP))
                {                   
                    m_ServerIP = GFunction.GetIPAddress();
                }
                return m_ServerIP;
            }
            set { GUtility.m_ServerIP = value; }
        }

        /// <summary>
        /// Same lazy pattern as m_ServerIP, filled from GFunction.GetLocalHostName.
        /// </summary>
        private static string m_ServerPCName;
        /// <summary>
        /// 服务器端名称
        /// </summary>
        internal static string ServerPCName
        {
            get
            {
                if (string.IsNullOrEmpty(m_ServerPCName))
                {
                    m_ServerPCName = GFunction.GetLocalHostName();
                }
                return m_ServerPCName;
            }
            set { GUtility.m_ServerPCName = value; }
        }

        /// <summary>
        /// Holds "1" until a login assigns LoginSex.
        /// </summary>
        private static string m_LoginSex = "1";
        /// <summary>
        /// 当前登录用户性别
        /// </summary>
        internal static string LoginSex
        {
            get { return GUtility.m_LoginSex; }
            set { GUtility.m_LoginSex = value; }
        }
        
        /// <summary>
        /// IIS路径, 即程序启动目录
        /// </summary>
        internal static string AppPath
        {
            get { return WebAPICommon.SYS_PATH; }
        }

        /// <summary>
        /// 获取产品标识
        /// </summary>
        internal static string KISProductID 
        { 
            get 
            {
                return Settings.Default.DRAVEZAProductID;
            } 
        }
        private static PlatAuthType m_PlatAuth = PlatAuthType.Normal;
        /// <summary>
        /// 当前登录用户平台权限
        /// </summary>
        internal static PlatAuthType PlatAuth
        {
            get
            {
                return m_PlatAuth; 
            }
            set
            {
                m_PlatAuth = value;
            }
        }

        private static string m_SysVersion = "";//当前版本
        /// <summary>
        /// 获取当前版本
        /// </summary>
        internal static string SysVersion
        {
            get
            {
                // m_SysVersion stays "" until the update list yields a version; a missing file, a
                // missing node or an exception leaves it "", so the XML is read again on the next
                // access.
                if (m_SysVersion == "")
                {
                    try
                    {
                        // Reads AutoUpdate\YSUpdate.xml under SYS_PATH and takes the productver
                        // attribute of the /update/version node.
                        string ymlPath = WebAPICommon.SYS_PATH + "AutoUpdate\\" + YSUPDATEXML_NAME;
                        XmlOperation fileOper = new XmlOperation(ymlPath);
                        XmlNode versionNode = fileOper.GetXmlNode("/update/version");
                        if (versionNode != null)
                        {
                            m_SysVersion = fileOper.GetAttValXmlNode(versionNode, "productver");//通过查发布清单自动获取版本（发布都需要更新该值）
                        }
                    }
                    catch (Exception ex)
                    {
                        GUtility.WriteSerLog(GUtility.DisText(54) + ex.Message);//"自动获取云服务版本出错："
                    }
                }
                return m_SysVersion;
            }
        }
        /// <summary>
        /// 微服务接口服务应用标识
        /// </summary>
        internal static string KDCloud_AppID
        {
            get
            {
                // IndexOf returns -1 when ":8080" is absent and 0 only if the URL starts with it,
                // so both cases pick the first app ID, and any later position picks the 8080
                // variant. KDCloud_Secret and KDCloud_Server apply the same test, which keeps ID,
                // secret and host consistent.
                if (Settings.Default.KDCMCloudUrl.IndexOf(":8080") <= 0)
                {
                    return "<CLOUD_APP_ID>";
                }
                return "<CLOUD_APP_ID_8080>";
            }
            
        }

        /// <summary>
        /// 微服务接口服务应用密钥
        /// </summary>
        internal static string KDCloud_Secret
        {
            get
            {
            if (Settings.Default.KDCMCloudUrl.IndexOf(":8080") <= 0)
                    {
                        return "<CLOUD_APP_SECRET>";
                    }
                    return "<CLOUD_APP_SECRET_8080>";
                }
        }
        /// <summary>
        /// 微服务接口服务域名
        /// </summary>
        internal static string KDCloud_Server
        {
            get
            {
                  if (Settings.Default.KDCMCloudUrl.IndexOf(":8080") <= 0)
                    {
                        return "api.vendor.example";
                    }
                    return "api.cloudsz.vendor.example";
                }
        }
        #endregion

        #region
        /// <summary>
        /// 空字符串时返回默认值
        /// </summary>
        /// <param name="tempStr"></param>
        /// <returns></returns>
        internal static string NoNullString(String tempStr, String returnStr = "")
        {
            // Null and empty both fall back to returnStr; for example, NoNullString("", "3600")
            // gives "3600".
            if (!string.IsNullOrEmpty(tempStr))
            {
                return tempStr;
            }
            else
            {
                return returnStr;
            }
        }

        /// <summary>
        /// 前面或最后一位是空格
        /// </summary>
        /// <param name="sourceStr"></param>
        /// <returns></returns>
        internal static bool IsPWDSpace(string sourceStr)
        {
            // True when the string starts or ends with a space (IndexOf is 0, or LastIndexOf is
            // Length-1); spaces only in the middle, as in "a b", give false, and null throws.
            return sourceStr.IndexOf(" ") == 0 || sourceStr.LastIndexOf(" ") == sourceStr.Length - 1;
        }

        internal static bool IsContainCN(string sourceStr)
        {
            // Matches any character from U+2E80 to U+FE4F, the span from CJK radicals to CJK
            // compatibility forms; everything between, including the surrogate and private-use
            // ranges, also matches, and one such character anywhere is enough.
            return Regex.IsMatch(sourceStr, "[\u2E80-\uFE4F]");
        }
        internal static bool IsContainNo(string sourceStr)
        {
            return Regex.IsMatch(sourceStr, "[0-9]");
        }
        internal static bool IsContainSpCH(string sourceStr)
        {
            // The character class is * \ / ? | : ' < > " { }, the same set as SPECIALCHAR; a
            // single occurrence gives true.
            return Regex.IsMatch(sourceStr, "[*\\\\/?\\|:'<>\"{}]");
        }
        internal static bool IsRightPhone(string phoneStr)
        {
            // Only the end is anchored, so the check passes when the text ends with "1", a digit
            // 1-9 and nine more digits; "13812345678" matches, while "12812345" is too short.
            return Regex.IsMatch(phoneStr, "1[1-9][0-9]{9}$");
        }

        /// <summary>
        /// 显示帮助文件
        /// </summary>
        /// <param name="indexTip"></param>
        internal static void ShowHelp(string indexTip)
        {
            try
            {
                //试用版用在线帮助文件
                if (EncryptGUtility.SerAuth == ServAuthType.eExperience || string.IsNullOrEmpty(indexTip))
                {
                    // Experience licences and an empty topic both fall back to the keyword
                    // configured as DisText(457).
                    indexTip = DisText(457);//结算中心
                }

                //指定帮助文件状态
                string sysHelpFile = BizCommonDAL.CreateInstance(KISProductID).GetSysHelpFile();
                // Opens the product's help file from its install folder at the keyword index; any
                // exception, such as a missing file or missing product info, is swallowed and
                // nothing is shown.
                Help.ShowHelp(null, EncryptGUtility.BizProductInfo.InstallPath + "\\" + sysHelpFile, HelpNavigator.KeywordIndex, indexTip);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 发送打开或关闭记录
        /// </summary>
        public static void SendActLogToKCloud()
        {
            // The request is built inside the thread, so OperatType, LoginUID, OrgID and the other
            // statics are read when the thread runs, not when this method is called; Exitprod sets
            // OperatType to "Logout" before calling here.
            ThreadStart startCheck = () =>
            {
                try
                {
                    string serialNo = string.Empty;
                    // Only the serial number is guarded; the other BizProductInfo fields below are
                    // read directly, and any exception from building or sending is caught and
                    // logged.
                    if (EncryptGUtility.BizProductInfo != null && !string.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SerialNo))
                    {
                        serialNo = EncryptGUtility.BizProductInfo.SerialNo;
                    }
                    // fopreatetime comes from CurrDateTime, which stays DateTime.MaxValue until
                    // the service sets it; fupversion appends "_2.0M" to SysVersion, so an unread
                    // version gives just "_2.0M".
                    Dictionary<string, string> inputDic = new Dictionary<string, string>() 
                {
                    //平台记录表
                    {"table_name","t_product_useractivity" }, 
                    //日志接收服务器的应用校验标识
                    {"client_id","<LOG_CLIENT_ID>" }, 
                    {"client_secret","<LOG_CLIENT_SECRET>" }, 
                    //产品标识
                    {"fproductcode",string.IsNullOrEmpty(KISProductID) ? "" : KISProductID }, 
                    //产品版本
                    {"fversion",EncryptGUtility.BizProductInfo.VersionNo }, 
                    //产品号
                    {"fproductsn",serialNo }, 
                    //下载标识
                    {"fsignature",EncryptGUtility.BizProductInfo.SoftCode }, 
                    //客户端操作系统
                    {"fos",GFunction.GetWindowsVersion() }, 
                    //浏览器版本
                    {"fieversion",GFunction.GetIEVersion() }, 
                    //数据库版本
                    {"fdbversion",BizDBDAL.GetDBServerVersion() }, 
                    //客户端操作类型
                    {"faction",OperatType },
                    //客户端IP
                    {"fclientip",GUtility.ServerIP }, 
                    //客户端主机名称
                    {"fpcname",GFunction.GetLocalHostName() }, 
                    //操作时间
                    {"fopreatetime",GUtility.GetServerDate().ToString(GUtility.LONGDATE_FORMAT) }, 
                    //用户ID
                    {"fuid",LoginUID }, 
                    //账套ID
                    {"ftid",OrgID }, 
                    //企业ID
                    {"feid",EID }, 
                    //企业成员ID
                    {"fproducttype",PID }, 
                    //升级包版本
                    { "fupversion", SysVersion + "_2.0M" }
                };

                    string errInfo = string.Empty;
                    // Both outcomes go only to the service log, and the caller receives no result.
                    if (!DRAVEZACloudPassOPT.SendActiveLogToKCloud(GFunction.KDCloudUrl, inputDic, out errInfo))
                    {
                        GUtility.WriteSerLog(errInfo);

                    }
                    else
                    {
                        GUtility.WriteSerLog("Active log ok!");
                    }
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog("Active log Fail：" + ex.Message);
                }
            };

            // Fire-and-forget: a new Thread is a foreground thread by default, and the caller
            // returns at once.
            new Thread(startCheck).Start();
        }
        /// <summary>
        /// 全角转半角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        internal static string ToDBC(string input)
        {
            // Converts full-width characters to their ASCII forms in a copy of the input; null
            // throws on ToCharArray.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // 12288 is U+3000, the ideographic space, which maps to the ordinary space 32.
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // 65281..65374 (U+FF01..U+FF5E) are the full-width forms of ASCII 33..126, and
                // subtracting 65248 maps them; for example, full-width 'Ａ' 65313 becomes 65, 'A'.
                // Other characters are left as they are.
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 删除云服务的配置文件cfg
        /// </summary>
        internal static void DeleteServerCfg() {
            // A failed delete is logged with DisText(458) and otherwise ignored; when the file
            // does not exist, nothing happens.
            if (File.Exists(WebAPICommon.SYS_PATH+"\\Server.cfg"))
            {
                try
                {
                    File.Delete(WebAPICommon.SYS_PATH+"\\Server.cfg");
                }
                catch(Exception e1)
                {
                    GUtility.WriteSerLog(GUtility.DisText(458)+e1.Message); //"服务启动失败:" 
                }
            }
        }

        /// <summary>
        /// 退出移动
        /// </summary>
        internal static void Exitprod()
        {
            //检测当前版本试用提前退出
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
            {
                // Experience licences skip logout entirely, including the activity log.
                return;
            }
            try
            {
                // IsConnectInternet gives false at once in offline mode and may reuse a ping
                // result stored within the last 120 seconds.
                if (!GUtility.IsConnectInternet())
                {
                    return;
                }
                // OperatType is set before SendActLogToKCloud, whose thread reads it when building
                // the request; the value stays "Logout" afterwards.
                GUtility.OperatType = "Logout";
                GUtility.SendActLogToKCloud();
                string serverUrl;
                string returnMsg;
                // A user token is requested from the stored login name, password and UID; without
                // a token, the logout call is skipped silently.
                string token=DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GetUserTokenParamDic(), out serverUrl, out returnMsg);
                if (string.IsNullOrEmpty(token))
                {
                    return;
                }               

                Dictionary<string, string> addDicParams = new Dictionary<string, string>()
                {
                    {"Token",token },
                    {"Pid",PID }
                };
                // On failure, the out value stored in serverUrl is logged after DisText(459);
                // every exception in this block is swallowed.
                if (!DRAVEZACloudPassOPT.Exitprod(addDicParams, out serverUrl))
                {
                    GUtility.WriteSerLog(GUtility.DisText(459) + serverUrl);//"退出KIS旗舰版参数失败，失败原因："
                    return;
                }

            }
            catch
            {
                return;
            }           
            
        }

        /// <summary>
        /// 登录专用：是否可以连接到外网
        /// </summary>
        /// <returns></returns>
        internal static bool IsLoginConnectInternet()
        {
            // Login-time check with up to two rounds of IsKISCloudSerOk through CallLoginPing,
            // each awaited for up to NetPingTime seconds; isGetValue stays false across both
            // rounds, so either round may record "0".
            isGetValue=false;//是否已获取了值
            

            //先ping三次
            CallLoginPing();
            DateTime startCheck = System.DateTime.Now;
            // Polls every 100 ms until m_PingTag leaves "" or NetPingTime seconds pass; with
            // NetPingTime 5, the loop waits at most about 5 seconds.
            while (m_PingTag == "" && (System.DateTime.Now - startCheck).TotalMilliseconds <= Settings.Default.NetPingTime * 1000)
            {
                Thread.Sleep(100);
            }
            // A success in the first round records the time under DB_LASTPINGDATE_KEY and returns
            // without a second round; unlike PingIPAddress, this path does not write
            // DB_LASTPINGRESULT_KEY.
            if (m_PingTag == "1")
            {
                isGetValue = true;

                //将最新的ip获取时间缓存
                PubDBDAL.SetDictionaryToDB(DB_LASTPINGDATE_KEY, DateTime.Now.ToString(GUtility.LONGDATE_FORMAT));
                return true;
            }
            //再ping三次
            CallLoginPing();
            startCheck = System.DateTime.Now;
            while (m_PingTag == "" && (System.DateTime.Now - startCheck).TotalMilliseconds <= Settings.Default.NetPingTime * 1000)
            {
                Thread.Sleep(100);
            }

            // From here on, late failures cannot overwrite m_PingTag. The ping time is recorded
            // whether or not the check succeeded, and only "1" counts as connected, so a timeout
            // with m_PingTag still "" returns false.
            isGetValue = true;
            //将最新的ip获取时间缓存
            PubDBDAL.SetDictionaryToDB(DB_LASTPINGDATE_KEY, DateTime.Now.ToString(GUtility.LONGDATE_FORMAT));
            
            return m_PingTag=="1";

        }

        /// <summary>
        /// 并发调用登录验证ping
        /// </summary>
        static void CallLoginPing()
        {
            // Clearing m_PingTag first lets the wait loop in IsLoginConnectInternet tell a fresh
            // result from the previous one.
            m_PingTag = "";
            AsyncDealCommonVoid para = new AsyncDealCommonVoid(LoginPingCommon);
            para.Invoke();
        }
        /// <summary>
        /// 登录验证ping
        /// </summary>
        private static void LoginPingCommon()
        {
            string errInfo;
            if (DRAVEZACloudPassOPT.IsKISCloudSerOk(out errInfo))
            {
                m_PingTag = "1";
                return;

            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(461)+errInfo);//"外网ping检测连接失败："
                // A failure sets "0" only while the caller is still waiting; after isGetValue
                // turns true, a failure leaves the current value, while a success still writes
                // "1".
                if (!isGetValue)
                {
                    m_PingTag = "0";
                }
            }

        }
        /// <summary>
        /// 是否连接互联网检查
        /// </summary>
        /// <returns></returns>
        internal static bool IsConnectInternet()
        {
            // Offline mode never touches the network or the stored ping result.
            if (LoginInterType == InternetType.OffLine)
            {
                return false;
            }

            return PingIPAddress();
        }

        /// <summary>
        /// 并发调用登录验证ping
        /// </summary>
        static void CallPing()
        {
            // Same reset-then-run pattern as CallLoginPing, but the worker is PingCommon, a plain
            // ICMP ping.
            m_PingTag = "";
            AsyncDealCommonVoid para = new AsyncDealCommonVoid(PingCommon);
            para.Invoke();
        }
        /// <summary>
        /// 登录验证ping
        /// </summary>
        private static void PingCommon()
        {
            try
            {
                using (Ping testPing = new Ping())
                {
                    // Pings Settings.PingAddress with a 3000 ms timeout; every status other than
                    // Success, and any exception such as an unresolvable host, counts as
                    // unreachable.
                    PingReply reply = testPing.Send(Settings.Default.PingAddress, 3000);
                    switch (reply.Status)
                    {
                        case IPStatus.Success:
                            m_PingTag = "1";
                            break;

                        case IPStatus.TimedOut:
                            if (!isGetValue)
                            {
                                m_PingTag = "0";
                            }
                            break;

                        default:
                            if (!isGetValue)
                            {
                                m_PingTag = "0";
                            }
                            break;
                    }
                }
            }
            catch
            {
                if (!isGetValue)
                {
                    m_PingTag = "0";
                }

            }
        }
        /// <summary>
        /// ping服务器
        /// </summary>
        internal static bool PingIPAddress()
        {
            //获取最后一次ping的时间
            string lastPingDate = PubDBDAL.GetDictionaryFromDB(DB_LASTPINGDATE_KEY);
            // A stored ping time is reused only when it is more than 0 and at most 120 seconds old
            // and the stored result is non-empty and not "0". For example, a success 45 s ago
            // returns true at once, while a success 200 s ago or a failure 10 s ago leads to a new
            // check. A stored time that does not parse throws from DateTime.Parse.
            if (!string.IsNullOrEmpty(lastPingDate))
            {
                double delay = (DateTime.Now - DateTime.Parse(lastPingDate)).TotalSeconds;
                if (delay > 0 && delay <= 120)//120秒
                {
                    //如果上一次ping成功了，则返回上一次的ping值
                    m_PingTag = PubDBDAL.GetDictionaryFromDB(DB_LASTPINGRESULT_KEY);
                    if (!string.IsNullOrEmpty(m_PingTag) && m_PingTag != "0")
                    {
                        return true;
                    }
                    else
                    {
                        // A recent failure clears the stored time; a new time is written below
                        // after the fresh check.
                        PubDBDAL.SetDictionaryToDB(DB_LASTPINGDATE_KEY, "");
                    }
                }
            }

            //外网连接情况
            bool toRtn = false;
            // Opens the window in which PingCommon may record "0"; it closes once the wait loop
            // below ends.
            isGetValue = false;

            //多线程
            CallPing();
            DateTime startCheck = System.DateTime.Now;
            while (m_PingTag == "" && (System.DateTime.Now - startCheck).TotalMilliseconds <= Settings.Default.NetPingTime * 1000)
            {
                Thread.Sleep(100);
            }
            isGetValue = true;
            if (m_PingTag == "1")
            {
                toRtn = true;
            }
            else
            {
                //ping不通 校验云服务是否正常
                string errInfo;
                // When the ping did not succeed in time, the cloud service check decides, and its
                // success is stored as "1" just like a ping success.
                if (DRAVEZACloudPassOPT.IsKISCloudSerOk(out errInfo))
                {
                    m_PingTag = "1";
                    toRtn = true;
                }
            }

            //将最新的ip获取时间缓存
            PubDBDAL.SetDictionaryToDB(DB_LASTPINGDATE_KEY, DateTime.Now.ToString(GUtility.LONGDATE_FORMAT));
            // Both time and result are stored, so the next call within 120 seconds can return
            // early; a stored "0" or "" never short-circuits.
            PubDBDAL.SetDictionaryToDB(DB_LASTPINGRESULT_KEY, m_PingTag);

            return toRtn;
        }

        /// <summary>
        /// 获取Int类型的注册表数据
        /// </summary>
        /// <param name="dbKey"></param>
        /// <returns></returns>
        internal static int GetIntegerDictionaryFromDB(string dbKey)
        {
            // Missing, empty or non-numeric text all give 0; for example, "12" gives 12 and "abc"
            // gives 0.
            int toReturn = 0;
            string tempIsFirstDateStr = PubDBDAL.GetDictionaryFromDB(dbKey);
            if (!string.IsNullOrEmpty(tempIsFirstDateStr))
            {
                int.TryParse(tempIsFirstDateStr, out toReturn);
            }
            return toReturn;
        }

        /// <summary>
        /// 获取日期类型的注册表数据
        /// </summary>
        /// <param name="dbKey"></param>
        /// <param name="defaultToday"></param>
        /// <returns></returns>
        internal static DateTime GetDateTimeDictionaryFromDB(string dbKey, bool defaultToday=true)
        {
            // defaultToday chooses Today or DateTime.MinValue for a missing key; text that is
            // present but does not parse yields DateTime.MinValue either way, because TryParse
            // overwrites the out variable on failure.
            DateTime toReturn = defaultToday ? System.DateTime.Today : DateTime.MinValue;
            string tempIsFirstDateStr = PubDBDAL.GetDictionaryFromDB(dbKey);
            if (!string.IsNullOrEmpty(tempIsFirstDateStr))
            {
                DateTime.TryParse(tempIsFirstDateStr, out toReturn);                
            }

            return toReturn;
        }
    

        #region 云定制版2.0
        #region 服务信息更新
        /// <summary>
        /// 设置云服务状态到页面
        /// </summary>
        /// <param name="msg"></param>
        internal static void OnSetKCnnServiceStatus(string msg)
        {
            // SSHStatuMsg keeps the last status for later readers, while OnSetMainStatusBarStatus
            // broadcasts a status without updating it.
            SSHStatuMsg = msg;//更新状态描述信息
            GUtility.SendOpMessage<string>(msg, GUtility.UPDATESSH_STATUSBARTEXT);//云服务状态
        }
        /// <summary>
        /// 主窗口设置服务状态(其它窗口会有服务信息，加载后需要显示)
        /// </summary>
        /// <param name="msg"></param>
        internal static void OnSetMainStatusBarStatus(string msg)
        {
            GUtility.SendOpMessage<string>(msg, GUtility.UPDATESSH_STATUSBARTEXT);//云服务状态
        }
        #endregion //服务信息更新

        /// <summary>
        /// 打开网址
        /// </summary>
        /// <param name="url"></param>
        internal static void OpenURL(string url)
        {
            try
            {
                // Process.Start hands the URL to the shell, which opens it in the default handler;
                // failures are shown to the user and written to the service log.
                Process.Start(url);
            }
            catch (Exception e)
            {
                GUtility.ShowErrorMessage(GUtility.DisText(464), url + e.Message);//"打开外部网页出错", "无法打开："
                GUtility.WriteSerLog(string.Format(GUtility.DisText(463), url, e.Message));//"打开网址失败：{0} \r\n失败原因：{1} "
            }
        }

        /// <summary>
        /// 获取操作员的参数
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string,string> GetUserTokenParamDic()
        {
            // Built from the current session properties, and unset ones are added as null values;
            // Exitprod and SynchYZJCommon pass this dictionary to GetDRAVEZACloudToken.
            Dictionary<string, string> addDicParams = new Dictionary<string, string>();
            addDicParams.Add("ProductID", GUtility.KISProductID);
            addDicParams.Add("UserName", GUtility.LoginName);
            addDicParams.Add("Password", GUtility.LoginPWD);
            addDicParams.Add("Uid", GUtility.LoginUID);

            return addDicParams;

        }

        /// <summary>
        /// 获取当前账套请求的参数
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string, string> GetOrgTokenParamDic()
        {
            // Pairs the current org's ID and secret with the app credentials chosen by
            // KDCloud_AppID and KDCloud_Secret.
            Dictionary<string, string> addDicParams = new Dictionary<string, string>();
            addDicParams.Add("tid", GUtility.OrgID);
            addDicParams.Add("secret", GUtility.OrgSecret);
            addDicParams.Add("client_id", GUtility.KDCloud_AppID);
            addDicParams.Add("client_secret", GUtility.KDCloud_Secret);

            return addDicParams;

        }
        /// <summary>
        /// 获取云服务状态参数
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetSysSerInfo()
        {
            // currdate is CurrDateTime formatted with LONGDATE_FORMAT, so before the service sets
            // it the value reads "9999-12-31 23:59:59".
            Dictionary<string, string> toRtn = new Dictionary<string, string>();
            toRtn.Add("currdate", GUtility.CurrDateTime.ToString(GUtility.LONGDATE_FORMAT));         
            toRtn.Add("productid", GUtility.KISProductID);  
            toRtn.Add("signkey", NoNullString(WebAppSecret, ""));
            // An empty UrlLife is sent as "3600"; the other optional entries fall back to "".
            toRtn.Add("setseconds", NoNullString(UrlLife, "3600"));
            toRtn.Add("localip", NoNullString(GFunction.GetIPAddressList(), ""));
            toRtn.Add("pcname", NoNullString(GUtility.ServerPCName, ""));
            toRtn.Add("eid", NoNullString(GUtility.EID, ""));
            toRtn.Add("checksecurity", Settings.Default.CheckSecurity);
           
            return toRtn;
        }
        /// <summary>
        /// 服务器时间
        /// </summary>
        /// <returns></returns>
        internal static DateTime GetServerDate()
        {
            // Returns the cached CurrDateTime without querying any server.
            return GUtility.CurrDateTime;            
        }

        /// <summary>
        /// MD5文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string MD5FileString(string path)
        {
            try
            {
                // Opened with FileShare.Read, so a file that is already open for reading elsewhere
                // can still be hashed.
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (System.Security.Cryptography.MD5CryptoServiceProvider md5CSP=new System.Security.Cryptography.MD5CryptoServiceProvider())
                    {
                        byte[] hashByte = md5CSP.ComputeHash(file);
                        // Produces 32 uppercase hex characters; for example, an empty file gives
                        // D41D8CD98F00B204E9800998ECF8427E.
                        return BitConverter.ToString(hashByte).Replace("-","");
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error, the exception text is returned in place of a hash, so callers
                // comparing hashes see a mismatch rather than an exception.
                return ex.ToString();
            }

        }
        #endregion //云定制版2.0 

        #region 消息提示
        /// <summary>
        /// 要显示的消息身体不能为空
        /// </summary>
        /// <param name="msg"></param>
        internal static string DealMsg(string msg)
        {
            // Null or empty messages are replaced by the configured text for id 204.
            if (!string.IsNullOrEmpty(msg))
            {
                return msg;
            }
            else
            {
                return DisText(204);//操作成功
            }
        }
        internal static void ShowOKMessage(string msg)
        {
            MyMessageBox.ShowInformation(DealMsg(msg), "", false, System.Windows.MessageBoxOptions.None);
        }
        internal static void ShowSuccessMessage(string msg)
        {
            MyMessageBox.ShowSuccess(DealMsg(msg));            
        }
        internal static void ShowErrorMessage(string msg)
        {
            MyMessageBox.ShowError(DealMsg(msg), "", false, System.Windows.MessageBoxOptions.None);
        }
        internal static void ShowErrorMessage(string msg,string details)
        {
            // An empty details text is replaced by DisText(204) in the same way.
            if (string.IsNullOrEmpty(details))
            {
                details = DisText(204);//操作成功
            }
            MyMessageBox.ShowError(DealMsg(msg), details, false, System.Windows.MessageBoxOptions.None);
        }

        /// <summary>
        /// showCancel adds a Cancel choice, and the dialog's MessageBoxResult is passed back
        /// unchanged.
        /// </summary>
        internal static MessageBoxResult ShowQuestionMessage(string msg, bool showCancel = false)
        {
            MessageBoxResult toRtn = MyMessageBox.ShowQuestion(msg, "", showCancel , System.Windows.MessageBoxOptions.None);
            return toRtn;
        }
        #endregion //消息提示

        #region 操作日志
        /// <summary>
        /// 异步写操作日志
        /// </summary>
        /// <param name="logTxt"></param>

        internal static void WriteOparetionLog(string logTxt)
        {
            // BizExtend must be assigned before this thread runs; a null BizExtend throws inside
            // the thread, where the exception is caught and logged.
            ThreadStart startCheck = () =>
            {
                try
                {
                    string errMsg=string.Empty;
                    if (!BizExtend.InsertOperationDes(GUtility.LoginName, logTxt, out errMsg))
                    {
                        GUtility.WriteSerLog(GUtility.DisText(473) + errMsg);//"日志添加失败："
                    } 
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText(474)+ex.Message);//"操作日志添加失败，失败原因："
                }
            };

            new Thread(startCheck).Start();
        }

        #endregion //操作日志

        #region 自动同步云之家
        /// <summary>
        /// 异步开启同步云之家
        /// </summary>
        internal static void AutoSynchYZJ()
        {
            // Needs an enterprise ID and a working connection, both checked on the calling thread
            // before any thread is started.
            if (string.IsNullOrEmpty(EID) || !GUtility.IsConnectInternet())
            {
                return;
            }
            // Employees are synchronised before app permissions are bound; an exception in
            // SynchYZJCommon skips BindUserAppAuth for this run.
            ThreadStart startAsyn = () =>
            {
                try
                {
                    //同步员工资料
                    SynchYZJCommon();
                    //同步权限          
                    BindUserAppAuth();
                }
                catch (Exception ex)
                {
                    GUtility.WriteSerLog(GUtility.DisText(475)+ex.Message);//"异步自动同步云之家失败，失败原因："
                }
            };

            new Thread(startAsyn).Start();

        }

        /// <summary>
        /// 同步操作员对应的应用权限
        /// </summary>
        static void BindUserAppAuth()
        {
            string errInfo = string.Empty;
            //获取权限
            DataTable dt = BizCommonDAL.CreateInstance(KISProductID).GetAppAuthBindInfo(out errInfo);
            // A non-empty table is bound; a null or empty table counts as an error only when
            // errInfo was filled, otherwise there is nothing to bind.
            if (dt != null && dt.Rows.Count > 0)
            {
                //绑定权限
                if (!PubDBDAL.BindUserAppAuth(dt, out errInfo))
                {
                    GUtility.WriteSerLog(DisText(476) + errInfo);
                    return;
                }
            }
            else if(!string.IsNullOrEmpty(errInfo))
            {
                GUtility.WriteSerLog(DisText(476) + errInfo);
                return;
            }
        }

        /// <summary>
        /// 同步员工资料
        /// </summary>
        static void SynchYZJCommon()
        {
            string errInfo = string.Empty;
            string returnMsg=string.Empty;
            DataTable employees = BizDBDAL.GetEmployees(GUtility.EID, out returnMsg);

            // With no employees there is nothing to push, and no token is requested.
            if (employees==null ||employees.Rows.Count==0)
            {
                return;
            }
            // Without a token the push is skipped, and only errInfo, when set, is logged below.
            string token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GetUserTokenParamDic(), out errInfo, out returnMsg);
            if (!string.IsNullOrEmpty(token))
            {
                Dictionary<string, string> dicPid = null;
                Dictionary<string, string> dicZYJPwd = null;

                //KIS旗舰版同步云之家会用到更新人员表单的云之家编码，需要得到KIS库的所有人员信息及其云之家编码
                if (DRAVEZACloudPassOPT.SynchEmployeeToYZJ(WebAPICommon.SYS_PATH,GUtility.OrgID, GUtility.EID, GUtility.PID, token, employees, out errInfo, out dicPid,out dicZYJPwd))
                {
                    // dicPid and dicZYJPwd come back from SynchEmployeeToYZJ and are written
                    // locally only when non-empty; each write failure is logged on its own, so one
                    // does not stop the other.
                    if (dicPid!=null && dicPid.Count>0 && !BizDBDAL.ResetEmployees(dicPid, out returnMsg))
                    {
                        GUtility.WriteSerLog(returnMsg);
                    }

                    //云之家默认密码改变了，需要清空本地连接缓存用的密码
                    if (dicZYJPwd!=null && dicZYJPwd.Count>0 && !BizDBDAL.ResetEmployeesZYJPWD(dicZYJPwd, out returnMsg))
                    {
                        // Failure text from ResetEmployeesZYJPWD is logged as it is, without a
                        // prefix.
                        GUtility.WriteSerLog(returnMsg);
                    }
                }
            }

            if(!string.IsNullOrEmpty(errInfo))
            {
                GUtility.WriteSerLog(GUtility.DisText(477)+errInfo);//"同步云之家员工资料失败，失败原因："
            }
        }
        #endregion //自动同步云之家

        #region 管理日志
        /// <summary>
        /// 记录管理日志
        /// </summary>
        /// <param name="functionMsg"></param>
        internal static void WriteServerMgLog(string functionMsg)
        {
            // Writes one management log row on a new thread, tagged with MgLogFunctionKey, the
            // current IP and the product SoftCode; failures are logged, not returned.
            ThreadStart startCheck = () =>
            {
                string errInfo;
                if (!BizDBDAL.InsertPubLog(KISProductID, EID, LoginUID, Settings.Default.MgLogFunctionKey, functionMsg, GFunction.GetIPAddress(), EncryptGUtility.BizProductInfo.SoftCode, out errInfo))
                {
                    GUtility.WriteSerLog(GUtility.DisText(478)+errInfo);//"界面管理日志写入失败："
                }
            };

            new Thread(startCheck).Start();

        }
        #endregion

        #region 本地新建密码加密
        internal static string EncodeUserPassword(String pwd)
        {
            // The password is prefixed with PWDKEY and then encoded as UTF-16 little-endian bytes,
            // two per character.
            pwd = PWDKEY + pwd;            
            byte[] byteData;

            StringBuilder sb = new StringBuilder();
            byteData = Encoding.Unicode.GetBytes(pwd);
            int i = 0;
            int quotient;
            int n = 0;
            quotient = 1;
            // Treats the bytes as a bit stream: n holds the pending bits and quotient is 2 to the
            // power of their count. Each byte adds 8 bits, and each 6 bits taken off become one
            // character from 32 to 95.
            for (i = byteData.GetLowerBound(0); i <= byteData.GetUpperBound(0); i++)
            {
                n = (n * 256) + byteData[i];
                quotient = quotient * 256;

                // Trace for bytes 0x41, 0x00: after 0x41, n=65 and quotient=256, so quotient
                // becomes 4 and 65/4=16 gives char 48 '0', leaving n=1. After 0x00, n=256 and
                // quotient=1024 becomes 16, 256/16=16 gives '0' again, leaving n=0 with four bits
                // pending.
                while (quotient >= 64)
                {
                    quotient = quotient / 64;
                    sb.Append((char)(n / quotient + 32));
                    n = n % quotient;
                }
            }

            // Leftover bits (2 or 4, since each byte adds 8) are padded with zeros into a final
            // 6-bit character, so every 3 bytes give 4 characters and the output has
            // ceil(8*bytes/6) characters.
            if (quotient > 1)
            {
                n = n * 64;
                sb.Append((char)(n / quotient + 32));
            }
            return sb.ToString();
        }
        #endregion
        
        #region  关闭程序
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="app"></param>
        /// <param name="shutNum"></param>
        internal static void ShutDown(System.Windows.Application app, int shutNum)
        {
            try
            {
                GUtility.WriteSerLog("ShutDown：" + shutNum.ToString());//关闭状态
                // A second call skips the service stop and Application.Shutdown, but the finally
                // block below still ends the process.
                if (GUtility.IsShutdown)
                {
                    return;
                }
                // Cloud services are stopped and the logout sent only when both a login name and a
                // password are set.
                if (!string.IsNullOrEmpty(GUtility.LoginName) && !string.IsNullOrEmpty(GUtility.LoginPWD))
                {
                    AppGUtility.StopAllServices();//退出云服务   
                    GUtility.Exitprod();//退出旗舰版
                }

                // The tray icon is hidden and disposed before Shutdown; the null check covers runs
                // where no tray icon exists.
                if (App.AppNotifyIcon != null)
                {
                    App.AppNotifyIcon.Visibility = Visibility.Collapsed; //托盘图标隐藏 
                    App.AppNotifyIcon.Dispose();
                }
                // shutNum becomes the Application exit code, and then Environment.Exit(0) in the
                // finally block runs on every path, including the early return above.
                app.Shutdown(shutNum);
                GUtility.IsShutdown = true;
                                
            }
            catch 
            {
                GUtility.IsShutdown = false;
            }
            finally
            {
                try
                {
                    Environment.Exit(0);
                }
                catch { }
            }
            return;
        }

        #endregion

        #region 账套级别的产品信息列表，数据保存在内存中
        /// <summary>
        /// 数据保存在内存中
        /// tid，tid对应的BakProductList
        /// </summary>
        internal static Dictionary<string, List<ProductEntity>> TidList = new Dictionary<string, List<ProductEntity>>();        
        /// <summary>
        /// Per-tid cache in TidList: a hit returns the stored list without a cloud call, and the
        /// secret is not part of the key, so the first cached list for a tid is reused whatever
        /// secret is passed later.
        /// </summary>
        internal static List<ProductEntity> GetProListByTID(string tid,string secret)
        {
            if (TidList.ContainsKey(tid))
            {
                return TidList[tid];
            }
            else
            {
                //调用组织接口取得组织下所有产品
                //EID、Token等参数取得当前登录操作员的
                //tid，secret换成了id对应账套的
                string kisPid = GUtility.KISProductID;
                string ver = EncryptGUtility.BizProductInfo.VersionNo;
                string errInfo = string.Empty;
                string serverUrl = string.Empty;
                Dictionary<string, string> inputPara = new Dictionary<string, string>() 
                {
                    {"Uid",GUtility.LoginUID }, 
                    {"Token",GUtility.LoginToken  }, 
                    {"Tid",tid }, 
                    {"ProductID",kisPid }, 
                    {"Secret",secret }, 
                    {"Ver",ver }
                };
                // The request combines the logged-in user's Uid and Token with the given tid and
                // secret; a null result with errInfo set is logged, and a new empty list is
                // returned without being cached.
                List<ProductEntity> toReturn = DRAVEZACloudPassOPT.OrgGetProdList(inputPara, out errInfo, out serverUrl);
                
                if (toReturn == null && !string.IsNullOrEmpty(errInfo))
                {
                    GUtility.WriteSerLog(GUtility.DisText(484) + errInfo);//"获取账套产品订购列表出错："
                    return new List<ProductEntity>();
                }
                // Only non-empty lists are cached, so an org with no products is queried again on
                // each call.
                if (toReturn.Count > 0)
                {
                    TidList.Add(tid, toReturn);
                }
                return toReturn;
            }
        }
        #endregion

        internal static string GetSourceName(string source)
        {
            // "1", "2" and "3" have their own texts, and any other value, including null, falls
            // back to the text used for "3".
            switch (source)
            {
                case "1":
                    return DisText(485);//打单
                case "2":
                    return DisText(486);//pos单
                case "3":
                    return DisText(487);//自建单
                default:
                    return DisText(487);//自建单

            }
        }
        /// <summary>
        /// 设置IP到云服务器
        /// </summary>
        /// <returns></returns>
        internal static bool SetIPSettingToKISCloud(string localIP,string autoSub,string startPubIP="")
        {
            string serveUrl = String.Empty;
            string errInfo = string.Empty;
            // PubIP is sent empty; the start-public-IP flag goes under the DB_STARTPUBIP_KEY text
            // as its key, and the port comes from ServerPort.
            Dictionary<string,string> dic=new Dictionary<string,string>()
            {
                {"Pid",PID},   
                {"Tid",OrgID},        
                {"Eid",EID},        
                {"ProductID",KISProductID},
                {"PubIP",""},
                {GUtility.DB_STARTPUBIP_KEY,startPubIP},
                {"LocalhostIP",localIP},
                {"WebServPort",ServerPort},
                {"AutoSub",autoSub}               
            };

            // Failures are logged with DisText(488); only the bool reaches the caller, not the
            // error text.
            bool toRtn= DRAVEZACloudPassOPT.SetIPSettingToKISCloud(dic, out serveUrl, out errInfo);
            if (!toRtn)
            {
                GUtility.WriteSerLog(GUtility.DisText(488) + errInfo);//"传IP到云服务器失败："
            }
            return toRtn;
        }

        
        /// <summary>
        /// 打开进销存实施部论坛
        /// </summary>
        internal static void OpenUserClub()
        {
            try
            {
                string errInfo = string.Empty;
                // The forum list URL is built from HttpPrefix + ClubUrl and the product's forum
                // fid, and it is opened directly when no auth code can be obtained from
                // LoginUIDToken.
                string clubUrl = string.Format("{0}/forum.php?mod=forumdisplay&fid={1}", Settings.Default.HttpPrefix + Settings.Default.ClubUrl, BizCommonDAL.CreateInstance(GUtility.KISProductID).GetClubFID());

                string authCode = DRAVEZACloudPassOPT.GetAuthCodeByToken(GUtility.LoginUIDToken, out errInfo);
                if (string.IsNullOrEmpty(authCode))
                {
                    FileOperatorDAL.WriteManageLog(errInfo);
                    OpenURL(clubUrl);
                    return;
                }
                // With an auth code, the login URL carries it, plus the URL-encoded forum list URL
                // as the redirect target.
                string openUrl = String.Format("{0}/club/auth/login?appSource=kis&auth_code={1}&redirect={2}", Settings.Default.HttpPrefix + Settings.Default.ClubUrl, authCode, HttpUtility.UrlEncode(clubUrl));
                OpenURL(openUrl);

            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(279) + ex.Message);//"登录社区论坛出错，出错原因："
            }
        }
        /// <summary>
        /// 获取注册表中保存的IP信息
        /// </summary>
        /// <returns></returns>
        internal static string GetValidIP()
        {
            // The saved IP is kept only while it still appears in the current address list, tested
            // as a substring of GetIPAddressList; otherwise, or when nothing was saved,
            // GetIPAddress supplies the address.
            string localIP = PubDBDAL.GetDictionaryFromDB(GUtility.DB_LOCALIP_KEY);//上次保存的IP
            if (!string.IsNullOrEmpty(localIP))
            {
                string iplist = GFunction.GetIPAddressList();//当前的IP
                if (iplist.IndexOf(localIP) < 0)//当前IP不包含指定的IP
                {
                    localIP = GFunction.GetIPAddress();
                }
            }
            else
            {
                localIP = GFunction.GetIPAddress();
            }
            return localIP;
        }
        #endregion

        #region 数据库操作并发标识
        /// <summary>
        /// A plain static flag: SetDBBusy and SetDBUnBusy must be paired by the caller, and nothing
        /// here waits on the flag or resets it.
        /// </summary>
        public static bool IsDBBusy()
        {
            return IsSysDBBusy;
        }

        public static void SetDBBusy()
        {
            IsSysDBBusy = true;
        }

        public static void SetDBUnBusy()
        {
            IsSysDBBusy = false;
        }

        /// <summary>
        /// 广播信息
        /// </summary>
        /// <param name="messageName"></param>
        public static void SendOpMessage(string messageName)
        {            
            // Sends a NotificationMessage whose Notification is messageName, through the default
            // Messenger, to recipients registered for NotificationMessage.
            NotificationMessage message = new NotificationMessage(messageName);
            Messenger.Default.Send<NotificationMessage>(message);
        }
        /// <summary>
        /// 广播信息（带变量）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <param name="messageName"></param>
        public static void SendOpMessage<T>(T content, string messageName)
        {
            // Goes to recipients registered for NotificationMessage<T> with the same T, with
            // content as the payload and messageName as the notification text.
            NotificationMessage<T> message = new NotificationMessage<T>(content, messageName);
            Messenger.Default.Send(message);            
        }
        #endregion

        #region 日志操作
        internal static void WriteSerLog(string logMsg)
        {
            // Service log entries are written through FileOperatorDAL.WriteManageLog.
            FileOperatorDAL.WriteManageLog(logMsg);
        }
        #endregion

       #region 获取配置文件中的值
        /// <summary>   
        /// 从config中取值      
        /// </summary>   
        /// <param name="tempIndex"></param>
        /// <returns></returns>
        internal static String DisText(int tempIndex)
        {
            try
            {
                // Texts are AppSettings entries keyed by the number as text, so DisText(204) reads
                // key "204"; a missing key gives null from the indexer, while a configuration
                // error gives "".
                return ConfigurationManager.AppSettings[tempIndex.ToString()];
            }
            catch
            {
                return "";
            }
        }  

        /// <summary>
        /// 直接给出显示文本时，原样返回
        /// </summary>
        internal static String DisText(string text)
        {
            // Overload for literal text, returned unchanged, so call sites can pass either an id
            // or a ready string.
            return text;
        }
        #endregion

        #region 合法性验证      
        /// <summary>
        /// 验证字母、数字、下划线(不能数字开头)Begin
        /// </summary>
        /// <param name="name">账套名称</param>
        /// <returns></returns>
        internal static bool CheckString(string name)
        {
            //首位必须是字母
            if (Convert.ToInt32(name[0]) < 65 || Convert.ToInt32(name[0]) > 90)
            {
                // The first character must be an ASCII letter (65-90 or 97-122); an empty string
                // throws on name[0], and so does null.
                if (Convert.ToInt32(name[0]) < 97 || Convert.ToInt32(name[0]) > 122)
                {
                    return false;
                }
            }

            // The remaining characters may be ASCII letters, digits 48-57 or the underscore 95;
            // for example, "Org_01" passes, while "1Org" and "Org-1" fail.
            for (int i = 1; i < name.Length; i++)
            {
                if (Convert.ToInt32(name[i]) < 65 || Convert.ToInt32(name[i]) > 90)
                {
                    if (Convert.ToInt32(name[i]) < 48 || Convert.ToInt32(name[i]) > 57)
                    {
                        if (Convert.ToInt32(name[i]) != 95)
                        {
                            if (Convert.ToInt32(name[i]) < 97 || Convert.ToInt32(name[i]) > 122)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region
        /// <summary>
        /// 根据版本号获取对应新版的文件夹名称
        /// </summary>
        internal static String GetAutoVersion()
        {             
            switch (Settings.Default.ProVersion)
            {
                case "16.0":
                    return KISProductID == "S1S052S002" ? "1.0M" : "1.0M";
                case "9.0":
                    if (KISProductID == "S1S052S001")
                    {
                        return "1.0M";
                    }
                    break;
                default:
                    return "1.0M";
            }
            return KISProductID == "S1S052S004" ? "1.0M" : "1.0M";
        }

        /// <summary>
        /// 是否为Windows XP系统
        /// </summary>
        internal static bool IsWisdomOSInvalid()
        {
            // Version 5.1 on the NT platform is Windows XP; every other version gives false.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1;
        }

        /// <summary>
        /// 获取产品前缀
        /// </summary>
        internal static string GetProductPre()
        {
            // Unknown product IDs give an empty prefix.
            switch (KISProductID)
            {
                case "S1S052S002":
                    return "PRO";
                case "S1S052S001":
                    return "SM";
                case "S1S052S004":
                    return "JGJ";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 从图片目录加载图片
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static BitmapImage CreateBitmapImage(string fileName)
        {
            BitmapImage image = new BitmapImage();
            // Loads from AppPath\Images\fileName; a missing file throws FileNotFoundException to
            // the caller.
            using (FileStream stream = new FileStream(AppPath + "\\Images\\" + fileName, FileMode.Open, FileAccess.Read))
            {
                image.BeginInit();
                // OnLoad reads the whole image during EndInit, which is what allows the stream to
                // be closed when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// 系统显示名称
        /// </summary>
        internal static String GetMainTitle()
        {
            return BizCommonDAL.CreateInstance(KISProductID).GetMainTitle();
        }

        /// <summary>
        /// 发送打开或关闭记录
        /// </summary>
        internal static void DoSendActiveLog()
        {
            // Sends only when IsConnectInternet passes, so in offline mode nothing is sent.
            if (IsConnectInternet())
            {
                BehaviorLog activeLog = new BehaviorLog(Settings.Default.HttpPrefix, KISProductID, SysVersion,
                    EncryptGUtility.BizProductInfo.VersionNo, EncryptGUtility.BizProductInfo.SerialNo, EncryptGUtility.BizProductInfo.SoftCode);

                activeLog.SendActiveLog(OrgID, OrgName, (int)EncryptGUtility.SerAuth);
            }
        }
        #endregion

        #region 平台
        /// <summary>
        /// 获取jarry的值
        /// </summary>
        /// <param name="resultArray"></param>
        /// <param name="index"></param>
        /// <param name="itemName"></param>
        /// <returns></returns>
        internal static string GetJArrayItem(JArray resultArray, int index, string itemName, string returnStr = "")
        {
            // A missing property gives returnStr; an index outside the array throws from the
            // JArray indexer.
            if (resultArray[index][itemName] != null)
            {
                return resultArray[index][itemName].ToString();
            }
            return returnStr;
        }
        #endregion

        #region 设置服务进度ID--20位在注册表存储
        internal static void SetSysProgressID(string setID)
        {
            //写注册表
            RegistryKey tm = Registry.LocalMachine.OpenSubKey(@"Software\SmartApp", false);
            // Nothing is written when the registry key or its path value is missing.
            if (tm == null)
                return;

            object odj = tm.GetValue("path");
            if (odj == null)
                return;

            // Writes setID as CslPrcId in section CoreServer of Server\Config.ini under the
            // registry path; the ini API creates the file or section when it does not exist.
            IniWriteValue(odj.ToString()+"\\Server\\Config.ini", "CoreServer", "CslPrcId", setID);            
        }
        #endregion
        #endregion
    }
}
