/*
 * Shared static helpers for the web API, centred on the base path, a lazily created platform
 * extension, and configuration stored as XML. The SQL Server helpers read the registry in a chain:
 * first they choose an instance name, then they map it to the instance id, then they read that
 * instance's TCP port. GetDESKey hashes the local date with an enterprise id into an 8-character
 * key, which fits MyDES.CreateDES exactly. WebAPIConfigDAL wraps the XML helpers for
 * WebAPIConfig.xml and turns exceptions into an error message, a manage-log entry and a null or
 * false result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// WebAPI公共方法
    /// </summary>
    public static class WebAPICommon
    {
        /// <summary>
        /// 系统目录(以目录分隔符结尾)
        /// </summary>
        public static string SYS_PATH = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 账套表
        /// </summary>
        public static string ST_TLB = "t_ad_kdAccount_gl";

        /// <summary>
        /// Stays null until it is set or until the getter first manages to create the default type.
        /// </summary>
        private static object m_platformExtend;

        /// <summary>
        /// 平台扩展(IPlatformExtend，BizBaseEntity程序集中定义；该程序集引用本程序集，故此处按dynamic持有，默认PlatformDefaultExtend)
        /// </summary>
        public static dynamic PlatformExtend
        {
            get
            {
                if (m_platformExtend == null)
                {
                    // The type is resolved by its assembly-qualified name at run time. If it
                    // cannot be found, GetType returns null, the property stays null, and the next
                    // get tries again.
                    Type defaultType = Type.GetType("Kingdee.DRAVEZA.MobWeb.BizBaseEntity.PlatformDefaultExtend, Kingdee.DRAVEZA.MobWeb.BizBaseEntity");
                    if (defaultType != null)
                    {
                        m_platformExtend = Activator.CreateInstance(defaultType);
                    }
                }
                return m_platformExtend;
            }
            // A set value replaces the default; setting null makes the next get try the default
            // type again.
            set { m_platformExtend = value; }
        }

        public static bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// 应用编码的数字部分(App004918 -> 004918)，不合法返回空串
        /// </summary>
        public static string GetAppCodeNum(string appCode)
        {
            // Requires an "app" prefix in any letter case plus at least one more character, so
            // "APP12" gives "12" while "app" or "appX1" gives "". char.IsDigit also accepts
            // non-ASCII decimal digits.
            if (string.IsNullOrEmpty(appCode) || appCode.Length <= 3 || !appCode.StartsWith("app", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            string num = appCode.Substring(3);
            foreach (char c in num)
            {
                if (!char.IsDigit(c))
                {
                    return "";
                }
            }
            return num;
        }

        /// <summary>
        /// 本机SQL Server实例名("" 为默认实例，否则 "\实例名")
        /// </summary>
        public static string GetSQLDefultInstance()
        {
            string[] instances = GetSQLInstances();
            // When no instances are listed, or the registry read fails, the result is the same ""
            // that means the default instance.
            if (instances == null || instances.Length == 0)
            {
                return "";
            }
            // MSSQLSERVER anywhere in the list selects the default instance. Otherwise the first
            // listed name is used, so {"SQLEXPRESS"} gives "\SQLEXPRESS".
            foreach (string name in instances)
            {
                if (name.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
                {
                    return "";
                }
            }
            return "\\" + instances[0];
        }

        /// <summary>
        /// UE产品SQL Server实例和端口("\实例名,端口")
        /// </summary>
        public static string GetUESQLInstanceAndPort()
        {
            string instance = GetSQLDefultInstance();
            try
            {
                // Removes the leading backslash to get the registry value name, and uses
                // MSSQLSERVER for the default instance.
                string instName = instance == "" ? "MSSQLSERVER" : instance.Substring(1);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
                {
                    // Instance Names\SQL maps the instance name to its internal id, and the id
                    // names the key that holds the TCP settings.
                    string instId = key == null ? null : key.GetValue(instName) as string;
                    if (instId != null)
                    {
                        using (RegistryKey tcpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\" + instId + @"\MSSQLServer\SuperSocketNetLib\Tcp\IPAll"))
                        {
                            // Only the IPAll TcpPort value is read. With a port, "\SQLEXPRESS" and
                            // "1433" give "\SQLEXPRESS,1433"; without one, or on an exception, the
                            // bare instance is returned.
                            string port = tcpKey == null ? null : tcpKey.GetValue("TcpPort") as string;
                            if (!string.IsNullOrEmpty(port))
                            {
                                return instance + "," + port;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("读取SQL实例端口失败：" + ex.Message);
            }
            return instance;
        }

        private static string[] GetSQLInstances()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
                {
                    // InstalledInstances is a multi-string value; a missing key or a value of any
                    // other type gives null.
                    return key == null ? null : key.GetValue("InstalledInstances") as string[];
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// MD5(UTF8)，32位小写十六进制
        /// </summary>
        public static string MD5String(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // "x2" writes two lowercase hex digits per byte, giving 32 characters for the
                    // 16-byte hash.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 当日DES密钥(日期+服务企业号)，同一天同一企业相同
        /// </summary>
        public static string GetDESKey(string EID, out string errMsg)
        {
            errMsg = "";
            // The key is the first 8 hex characters of the MD5 of the local date (yyyy-MM-dd)
            // followed by EID. Both sides must hash the same date, so the key changes at local
            // midnight. errMsg is always empty.
            return MD5String(DateTime.Now.ToString("yyyy-MM-dd") + EID).Substring(0, 8);
        }

        /// <summary>
        /// XML文件反序列化
        /// </summary>
        public static object LoadCfgFromXml(Type type, string filePath, string fileName)
        {
            // FileMode.Open throws when the file is missing; LoadWebAPICfgByFileName catches that
            // exception.
            using (FileStream fs = new FileStream(CombinePath(filePath, fileName), FileMode.Open, FileAccess.Read))
            {
                XmlSerializer xs = new XmlSerializer(type);
                return xs.Deserialize(fs);
            }
        }

        /// <summary>
        /// 序列化保存为XML文件
        /// </summary>
        public static void SaveCfgToXml(object obj, string filePath, string fileName)
        {
            // The folder is created first; FileMode.Create then overwrites any existing file.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            using (FileStream fs = new FileStream(CombinePath(filePath, fileName), FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                xs.Serialize(fs, obj);
            }
        }

        private static string CombinePath(string filePath, string fileName)
        {
            // Trailing slashes on the folder are trimmed before combining, so "C:\cfg\" and
            // "a.xml" give "C:\cfg\a.xml".
            return Path.Combine(filePath.TrimEnd('\\', '/'), fileName);
        }
    }

    /// <summary>
    /// WebAPIConfig.xml / SysWebAPIConfig.xml 读写
    /// </summary>
    public static class WebAPIConfigDAL
    {
        public const string WEBAPI_CONFIG_FILE = "WebAPIConfig.xml";

        public static Kingdee.DRAVEZA.MobWeb.Entity.WebAPICfg LoadWebAPICfg(string filePath, out string errMsg)
        {
            return LoadWebAPICfgByFileName(filePath, WEBAPI_CONFIG_FILE, out errMsg);
        }

        /// <summary>
        /// Any open or deserialize failure returns null, with errMsg set and logged, so a null
        /// result means failure.
        /// </summary>
        public static Kingdee.DRAVEZA.MobWeb.Entity.WebAPICfg LoadWebAPICfgByFileName(string filePath, string fileName, out string errMsg)
        {
            errMsg = "";
            try
            {
                return (Kingdee.DRAVEZA.MobWeb.Entity.WebAPICfg)WebAPICommon.LoadCfgFromXml(typeof(Kingdee.DRAVEZA.MobWeb.Entity.WebAPICfg), filePath, fileName);
            }
            catch (Exception ex)
            {
                errMsg = "加载配置文件" + fileName + "失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return null;
            }
        }

        /// <summary>
        /// Always writes WEBAPI_CONFIG_FILE, even when the object was loaded from another file name
        /// through LoadWebAPICfgByFileName.
        /// </summary>
        public static bool SaveWebAPICfg(Kingdee.DRAVEZA.MobWeb.Entity.WebAPICfg webAPICfg, string filePath, out string errMsg)
        {
            errMsg = "";
            try
            {
                WebAPICommon.SaveCfgToXml(webAPICfg, filePath, WEBAPI_CONFIG_FILE);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "保存配置文件失败：" + ex.Message;
                FileOperatorDAL.WriteManageLog(errMsg);
                return false;
            }
        }
    }
}
