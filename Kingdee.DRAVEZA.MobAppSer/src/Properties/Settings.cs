/*
 * Supplies the program's configuration through one shared instance, Default. Each property fetches
 * its value by its own name from the settings base. The base takes that value from the
 * applicationSettings section of the config file when the key is present, and otherwise from the
 * DefaultSettingValue attribute, then the property casts it to its type. Every property is
 * application-scoped and has only a getter, so values change by editing the config file, not at
 * run time through this class. KDCMCloudUrl and ClubUrl carry no scheme and, per their summaries,
 * are meant to follow HttpPrefix.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Properties
{
    /// <summary>
    /// 程序配置（Kingdee.DRAVEZA.MobAppSer.exe.config 的 applicationSettings 节可改写各值）
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper around the new instance, and the static
        /// initializer runs once, so every reader of Default shares this one wrapped object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// 云服务地址的协议前缀（以 / 结尾）
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://")]
        public string HttpPrefix
        {
            get
            {
                // Indexer keys are the property names, and an unknown key throws
                // SettingsPropertyNotFoundException, so a renamed property must keep its key
                // string in step. The default already ends in the slash the summary calls for, so
                // HttpPrefix + ClubUrl gives a full address.
                return ((string)(this["HttpPrefix"]));
            }
        }

        /// <summary>
        /// 是否为调试状态
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDebug
        {
            get
            {
                // The boolean default is written as text and converted to bool by the settings
                // base before this unboxing cast.
                return ((bool)(this["IsDebug"]));
            }
        }

        /// <summary>
        /// 业务服务器地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://app.vendor.example")]
        public string AppServerUrl
        {
            get
            {
                // Unlike KDCMCloudUrl and ClubUrl, this default already includes its scheme, so it
                // is a complete address and putting HttpPrefix in front would double the scheme.
                return ((string)(this["AppServerUrl"]));
            }
        }

        /// <summary>
        /// 云之家微服务地址（接在 HttpPrefix 之后）
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("cloud.vendor.example")]
        public string KDCMCloudUrl
        {
            get
            {
                return ((string)(this["KDCMCloudUrl"]));
            }
        }

        /// <summary>
        /// 产品版本
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16.0")]
        public string ProVersion
        {
            get
            {
                return ((string)(this["ProVersion"]));
            }
        }

        /// <summary>
        /// 网络检测等待秒数
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int NetPingTime
        {
            get
            {
                // The config value must parse as an integer, because the cast here unboxes the int
                // the settings base converted it to.
                return ((int)(this["NetPingTime"]));
            }
        }

        /// <summary>
        /// 产品标识
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("S1S052S002")]
        public string DRAVEZAProductID
        {
            get
            {
                return ((string)(this["DRAVEZAProductID"]));
            }
        }

        /// <summary>
        /// 社区地址（接在 HttpPrefix 之后）
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("club.vendor.example")]
        public string ClubUrl
        {
            get
            {
                return ((string)(this["ClubUrl"]));
            }
        }

        /// <summary>
        /// 智慧云客户端启动等待次数
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int WisdomWait
        {
            get
            {
                // A number of attempts, not seconds, unlike NetPingTime and SSHCheckTimeLen.
                return ((int)(this["WisdomWait"]));
            }
        }

        /// <summary>
        /// 智慧云客户端下载地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://download.vendor.example/wisdom/client")]
        public string WisdomDownLoadUrl
        {
            get
            {
                // The client and server downloads use separate keys, so each address can be
                // changed in the config on its own.
                return ((string)(this["WisdomDownLoadUrl"]));
            }
        }

        /// <summary>
        /// 智慧云服务端下载地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://download.vendor.example/wisdom/server")]
        public string WisdomSerDownLoadUrl
        {
            get
            {
                return ((string)(this["WisdomSerDownLoadUrl"]));
            }
        }

        /// <summary>
        /// 网络检测 ping 地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ping.vendor.example")]
        public string PingAddress
        {
            get
            {
                // A bare host name without a scheme, unlike the download addresses above.
                return ((string)(this["PingAddress"]));
            }
        }

        /// <summary>
        /// 管理日志功能号
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MgLogFunctionKey
        {
            get
            {
                return ((string)(this["MgLogFunctionKey"]));
            }
        }

        /// <summary>
        /// 安全检查标志
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CheckSecurity
        {
            get
            {
                return ((string)(this["CheckSecurity"]));
            }
        }

        /// <summary>
        /// SSH 连接检测间隔秒数
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int SSHCheckTimeLen
        {
            get
            {
                // Read as an int like NetPingTime, so the configured value must be a whole number
                // of seconds.
                return ((int)(this["SSHCheckTimeLen"]));
            }
        }
    }
}
