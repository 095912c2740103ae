/*
 * Defines the contract between the hosting server and pluggable extensions, plus default
 * implementations of it. ProductInfo carries product details as plain text. IPlatformExtend covers
 * server-wide hooks for licensing, start-up, login, main window and one extra menu item.
 * IBaseControllerExtend covers per-application hooks around each call, adding, starting, stopping
 * and removing. The two default classes fill these contracts with fixed answers: a trial licence,
 * a failing local check, and pre-checks that pass with an empty error message.
 */
using System;
using System.Collections.Generic;

using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobWeb.BizBaseEntity
{
    //下面这些类AppServer和BizServer进程用
    //类属性的修改需要双方代码通讯

    public class ProductInfo
    {
        /// <summary>
        /// Every field is a string, including port and version. A caller needing a number must
        /// parse the text, for example the "10000" that GetProductInfo stores in SSH_Port.
        /// </summary>
        private string _versionNo; //系统产品版本号

        private string _ssh_port; //系统产品使用内置Web容器端口号

        private string _name; //系统产品名称

        private string _serialno; //系统产品加密序列号

        private string _softcode; //系统产品基础语言

        /// <summary>
        /// No shown code assigns this, so it stays null on objects built by GetProductInfo.
        /// </summary>
        private string _errMsg; //错误信息

        public string VersionNo
        {
            get { return _versionNo; }
            set { _versionNo = value; }
        }

        public string SSH_Port
        {
            get { return _ssh_port; }
            set { _ssh_port = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string SerialNo
        {
            get { return _serialno; }
            set { _serialno = value; }
        }

        public string SoftCode
        {
            get { return _softcode; }
            set { _softcode = value; }
        }

        public string ErrMsg
        {
            get { return _errMsg; }
            set { _errMsg = value; }
        }

        /// <summary>
        /// Leaves every field null. Callers fill the object through the setters, as GetProductInfo
        /// does.
        /// </summary>
        public ProductInfo() { }
    }

    //平台扩展类
    [Serializable()]
    public class PlatformDefaultExtend : IPlatformExtend
    {
        /// <summary>
        /// These string fields make up the whole state that [Serializable] captures. None of the
        /// shown methods read them.
        /// </summary>
        private string _productId; //同步放到VS工程Assembly属性->GUID

        private string _serialNo; //加密序列号

        private string _softCode; //产品软件代码

        private string _syspath; //系统文件目录

        #region 属性定义

        public string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        public string SoftCode
        {
            get { return _softCode; }
            set { _softCode = value; }
        }

        public string SysPath
        {
            get { return _syspath; }
            set { _syspath = value; }
        }

        #endregion

        #region 应用授权接口

        /// <summary>
        /// Builds a new object on each call from fixed literals. It does not use this instance's
        /// SerialNo or SoftCode, so values set through those properties never appear in the result.
        /// </summary>
        public ProductInfo GetProductInfo()
        {
            ProductInfo v = new ProductInfo();
            v.Name = "KIS移动应用平台";
            v.SerialNo = "000000";
            v.SoftCode = "000000";
            v.SSH_Port = "10000";
            v.VersionNo = "2.0";

            return v;
        }

        /// <summary>
        /// Always reports a trial licence, whatever ValidateLocalAuth would return.
        /// </summary>
        public AuthType GetProductAuthType()
        {
            return AuthType.eTrial;
        }

        /// <summary>
        /// Always false, so any local licence check made through this default fails.
        /// </summary>
        public bool ValidateLocalAuth()
        {
            return false;
        }

        /// <summary>
        /// Also returns false and changes nothing.
        /// </summary>
        public bool UnValidateLocalAuth()
        {
            return false;
        }

        #endregion

        #region 平台生命周期接口

        /// <summary>
        /// C# requires the out parameter to be assigned on every path. Here it gets an empty
        /// string, and true tells the host that initialization may go ahead.
        /// </summary>
        public bool OnBeforeServerInitia(out string errMsg)
        {
            errMsg = "";
            return true;
        }

        /// <summary>
        /// Does nothing, so the host's initialization runs with no extension work.
        /// </summary>
        public void OnServerInitia()
        {
        }

        /// <summary>
        /// Same pattern as OnBeforeServerInitia: an empty message and true, so start-up is never
        /// blocked.
        /// </summary>
        public bool OnBeforeServerStartup(out string errMsg)
        {
            errMsg = "";
            return true;
        }

        public void OnServerStartup()
        {
        }

        public void OnServerExit()
        {
        }

        #endregion

        #region 平台事件接口

        /// <summary>
        /// Each platform event handler in this region is empty, so login and main-window events run
        /// with no extra behaviour.
        /// </summary>
        public void OnLoginLoad()
        {
        }

        public void OnLogin()
        {
        }

        public void OnLoginClosed()
        {
        }

        public void OnMainLoad()
        {
        }

        public void OnMainClosed()
        {
        }

        #endregion

        #region 平台额外菜单接口

        /// <summary>
        /// Returns false, so the extra menu item stays visible under the name GetExtendMenuItemName
        /// returns.
        /// </summary>
        public bool IsHideExtendMenuItem()
        {
            return false;
        }

        /// <summary>
        /// The click does no work, and false tells the caller not to show a message box.
        /// </summary>
        public void ExtendMenuItemClick(out bool showMsgBox)
        {
            showMsgBox = false;
        }

        public string GetExtendMenuItemName()
        {
            // Fixed label, meaning "Settings".
            return "设置";
        }

        #endregion
    }

    //应用实例扩展业务类的定义
    [Serializable()]
    public class BaseControllerDefaultExtend : IBaseControllerExtend
    {
        /// <summary>
        /// These fields hold whatever context the caller assigns through the properties. None of
        /// this class's hook methods read them.
        /// </summary>
        private AuthJSon _authjson;

        private BusinessJSon _bizjson;

        private InitiaGLParam _inipar;

        private string _openid;

        private string _reqdbname;

        private string _localdbname;

        /// <summary>
        /// Backs the ReqUserID property despite the doubled suffix in its name.
        /// </summary>
        private string _requseridid;

        private string _extendstr;

        /// <summary>
        /// Until it is set, this holds the enum's zero value.
        /// </summary>
        private AppTypeEnum _appopentype;

        public AuthJSon AuJSon
        {
            get { return _authjson; }
            set { _authjson = value; }
        }

        public BusinessJSon BizJSon
        {
            get { return _bizjson; }
            set { _bizjson = value; }
        }

        public InitiaGLParam IniParam
        {
            get { return _inipar; }
            set { _inipar = value; }
        }

        public string OpenId
        {
            get { return _openid; }
            set { _openid = value; }
        }

        public string ReqDBName
        {
            get { return _reqdbname; }
            set { _reqdbname = value; }
        }

        public string LocalDBName
        {
            get { return _localdbname; }
            set { _localdbname = value; }
        }

        public string ReqUserID
        {
            get { return _requseridid; }
            set { _requseridid = value; }
        }

        public string ExtendStr
        {
            get { return _extendstr; }
            set { _extendstr = value; }
        }

        public AppTypeEnum AppOpenType
        {
            get { return _appopentype; }
            set { _appopentype = value; }
        }

        #region 默认的扩展业务，扩展业务类的开始方法，获取并校验产品授权信息

        /// <summary>
        /// Assigns an empty message and returns true, so every call passes the opening check.
        /// </summary>
        public bool OnAppBeginCall(out string errMsg)
        {
            errMsg = "";
            return true;
        }

        #endregion

        #region 默认的扩展业务，扩展业务类的开始方法，根据当前登录用户和权限标示类中的操作类型进行权限校验

        /// <summary>
        /// Ignores RigthTypes entirely, whether it is null, empty or full. Every operation is
        /// allowed.
        /// </summary>
        public bool OnAppCheckAuthority(List<UserOperateType> RigthTypes, out string errMsg)
        {
            errMsg = "";
            return true;
        }

        #endregion

        #region 默认的扩展业务，写应用系统服务记录的接口方法

        /// <summary>
        /// Discards the description and reports success, so no business log is written.
        /// </summary>
        public bool OnAppWriteBizLog(string bizActionDes)
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务，写应用实例中业务功能服务程序执行日志记录到业务系统日志文件

        /// <summary>
        /// Discards the list without reading it, and still returns true.
        /// </summary>
        public bool OnAppWritePlatLog(List<string> logList)
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务，扩展业务类的结束方法

        /// <summary>
        /// Returns true with no clean-up, matching the no-op opening in OnAppBeginCall.
        /// </summary>
        public bool OnAppEndCall()
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务，应用实例方式打开或有AppID的通知分发方式， 应用开始添加时进行的应用验证操作

        /// <summary>
        /// Ignores appInfor and accepts every application being added, with an empty message.
        /// </summary>
        public bool OnAppBeginAdd(AppCfgInfor appInfor, out string errMsg)
        {
            errMsg = "";
            return true;
        }

        #endregion

        #region 默认的扩展业务，应用实例方式打开或有AppID的通知分发方式，应用结束添加时进行的应用后续操作

        /// <summary>
        /// Returns true and does no follow-up work after an add.
        /// </summary>
        public bool OnAppEndAdd()
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务， 应用启动时，根据应用的类型处理应用业务服务和其它辅助服务器等

        /// <summary>
        /// Starts no services, but still reports success.
        /// </summary>
        public bool OnAppStart()
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务， 应用停止时，根据应用的类型处理应用业务服务和其它辅助服务器等

        /// <summary>
        /// Stops nothing, but still reports success.
        /// </summary>
        public bool OnAppStop()
        {
            return true;
        }

        #endregion

        #region 默认的扩展业务，应用实例方式打开或有AppID的通知分发方式， 应用移除时进行的应用验证操作

        /// <summary>
        /// Accepts every removal with an empty message.
        /// </summary>
        public bool OnAppRemove(out string errMsg)
        {
            errMsg = "";
            return true;
        }

        #endregion
    }

    #region 平台接口定义

    //产品授权类型枚举
    public enum AuthType
    {
        /// <summary>
        /// Members take the values 0, 1 and 2 in order. An unassigned AuthType therefore reads as
        /// ePirate, not eTrial.
        /// </summary>
        ePirate, //无授权非法运营中

        eGenuine, //正常授权中

        eTrial // 试用授权中
    }

    //平台扩展接口
    public interface IPlatformExtend
    {
        #region 平台扩展接口属性定义

        /// <summary>
        /// Data properties the host can set on any platform extension. The default class stores
        /// them without using them.
        /// </summary>
        string SysPath { get; set; }

        string ProductId { get; set; }

        string SerialNo { get; set; }

        string SoftCode { get; set; }

        #endregion

        #region 应用授权接口

        /// <summary>
        /// The members that follow return results or report success through bool. Where an out
        /// errMsg appears, the implementation must assign it before returning.
        /// </summary>
        ProductInfo GetProductInfo();
        //与服务器通讯，获取当前产品授权信息,属性内容包含：产品序列号，产品描述，产品软件代码等

        AuthType GetProductAuthType();
        //检查并得整个服务器的产品授权类型

        bool ValidateLocalAuth();
        //检查当前产品本地授权有效性，返回Ture和FALSE

        bool UnValidateLocalAuth();
        //当前产品本地授权失效，进入试用状态或退出服务器进程

        #endregion

        #region 平台生命周期接口

        bool OnBeforeServerInitia(out string errMsg);
        //系统初始化前进行的预备操作，如授权检查等

        void OnServerInitia();
        //系统初始化

        bool OnBeforeServerStartup(out string errMsg);
        //系统启动前进行的预备操作，如授权检查等

        void OnServerStartup();
        //系统启动后进行的后续操作

        void OnServerExit();
        //退出系统前的收尾操作

        #endregion

        #region 平台事件接口

        void OnLoginLoad();
        //平台登录画面初始化进行的操作

        void OnLogin();
        //登录成功后进行的操作

        void OnLoginClosed();
        //平台登录画面关闭后的后续操作

        void OnMainLoad();
        //平台主窗口初始化事件

        void OnMainClosed();
        //平台主窗口关闭时进行的操作

        #endregion

        #region 平台额外菜单接口

        string GetExtendMenuItemName();
        //额外菜单项的设置

        bool IsHideExtendMenuItem();
        //是否隐藏平台菜单的的扩展菜单项

        void ExtendMenuItemClick(out bool showMsgBox);
        //额外菜单的点击触发的操作方法

        #endregion
    }


    //业务应用扩展接口
    public interface IBaseControllerExtend
    {
        #region 业务扩展接口属性定义

        /// <summary>
        /// Context properties matching BaseControllerDefaultExtend's fields, so the host can hand
        /// an extension its request data before calling the hooks.
        /// </summary>
        AuthJSon AuJSon { get; set; }

        BusinessJSon BizJSon { get; set; }

        InitiaGLParam IniParam { get; set; }

        string OpenId { get; set; }

        string ReqDBName { get; set; }

        string LocalDBName { get; set; }

        string ReqUserID { get; set; }

        string ExtendStr { get; set; }

        AppTypeEnum AppOpenType { get; set; }

        #endregion

        #region 应用挂接服务接口

        /// <summary>
        /// A false return signals refusal, and errMsg carries the reason. The default
        /// implementation always returns true with an empty message.
        /// </summary>
        bool OnAppBeginCall(out string errMsg);
        //扩展业务类开始方法

        bool OnAppCheckAuthority(List<UserOperateType> RigthTypes, out string errMsg);
        //扩展业务类针对当前用户的权限检查方法

        bool OnAppWriteBizLog(string bizActionDes);
        //扩展业务日志记录

        bool OnAppWritePlatLog(List<string> logList);
        //扩展业务系统中插入平台服务器运行监控日志

        bool OnAppEndCall();
        //扩展业务类结束方法

        #endregion

        #region 应用实例打开新可挂接服务接口

        bool OnAppBeginAdd(AppCfgInfor appInfor, out string errMsg);
        // 扩展业务类开始方法

        bool OnAppEndAdd();
        // 扩展业务类结束方法

        #endregion

        #region 应用实例生命周期接口

        bool OnAppStart();
        // 扩展业务类-应用启动方法

        bool OnAppStop();
        // 扩展业务类-应用停止方法

        #endregion

        #region 应用实例移除的可挂接服务接口

        bool OnAppRemove(out string errMsg);
        // 扩展业务类开始方法

        #endregion
    }

    #endregion
}
