/*
 * Object model for the WebAPIConfig.xml and AppFilesConfig.xml configuration. The config holds
 * applications, each application holds route entries and right items, and each route entry lists
 * components to register. Every list field is created on construction, so a fresh object can be
 * filled without null checks, though a setter may still store null. On/off settings are kept as
 * strings, with IsEncrypt as the only bool.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobWeb.Entity
{
    /// <summary>
    /// WebAPIConfig.xml 配置
    /// </summary>
    [Serializable]
    public class WebAPICfg
    {
        private List<AppCfgInfor> _appInforList = new List<AppCfgInfor>();

        public List<AppCfgInfor> AppInforList
        {
            get { return _appInforList; }
            set { _appInforList = value; }
        }
    }

    /// <summary>
    /// 应用配置
    /// </summary>
    [Serializable]
    public class AppCfgInfor
    {
        private List<AppCfgDetailInfor> _appDetailInforList = new List<AppCfgDetailInfor>();
        private List<AppCfgRightInfor> _appRightInforList = new List<AppCfgRightInfor>();

        public string AppCode { get; set; }
        public string AppName { get; set; }
        public string AllowDel { get; set; }   //1允许删除
        public string AllowStop { get; set; }  //1允许停止

        public List<AppCfgDetailInfor> AppDetailInforList
        {
            get { return _appDetailInforList; }
            set { _appDetailInforList = value; }
        }

        public List<AppCfgRightInfor> AppRightInforList
        {
            get { return _appRightInforList; }
            set { _appRightInforList = value; }
        }
    }

    /// <summary>
    /// 应用路由配置
    /// </summary>
    [Serializable]
    public class AppCfgDetailInfor
    {
        /// <summary>
        /// Each route entry owns its own register list, created empty per instance.
        /// </summary>
        private List<AppCfgRegisterInfor> _appRegisterInforList = new List<AppCfgRegisterInfor>();

        public string RouteName { get; set; }
        /// <summary>
        /// Unlike IsEncrypt below, this switch is a string, so the stored text is kept as written
        /// rather than parsed.
        /// </summary>
        public string NeedRoute { get; set; }  //1需要路由 0停止
        public string DllName { get; set; }
        public bool IsEncrypt { get; set; }

        public List<AppCfgRegisterInfor> AppRegisterInforList
        {
            get { return _appRegisterInforList; }
            set { _appRegisterInforList = value; }
        }
    }

    /// <summary>
    /// 应用权限项
    /// </summary>
    [Serializable]
    public class AppCfgRightInfor
    {
        public string RightCode { get; set; }
        /// <summary>
        /// RightMask is kept as text; nothing here parses it into a number.
        /// </summary>
        public string RightMask { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// 需要注册的组件
    /// </summary>
    [Serializable]
    public class AppCfgRegisterInfor
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// AppFilesConfig.xml 应用文件清单
    /// </summary>
    [Serializable]
    public class AppFilesCfg
    {
        /// <summary>
        /// Holds file names as plain strings in list order; duplicates are not filtered.
        /// </summary>
        private List<string> _appFileList = new List<string>();

        public List<string> AppFileList
        {
            get { return _appFileList; }
            set { _appFileList = value; }
        }
    }
}
