/*
 * Works out the SQL Server instance suffix that is placed after "." in Data Source, from the
 * registry's InstalledInstances list, and caches it after the first call.
 */
using Microsoft.Win32;
using System;

namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    /// <summary>
    /// 对应用服务器数据库实例名称上进行相关处理；
    /// 原因：
    /// 因为K/3分为SQLSERVER的默认实例和非默认实例，安装默认实例后,实例名称位为空，非默认实例，会有“.+实例名称”；
    /// 数据库连接字符串格式：Data Source= SQLSERVER=.\Instancename，Persist Security Info=True
    /// </summary>
    public class SqlInstanceDAL
    {
        private static string sqlInstance = string.Empty;
        private static bool m_IsInitia = false;
        /// <summary>
        /// 获取默认数据库实例；
        /// </summary>
        /// <returns></returns>
        public static string GetSQLDefultInstance()
        {
            try
            {
                // The flag is set before the registry is read, so after a first call that throws,
                // later calls return the cached "".
                if (!m_IsInitia)
                {
                    m_IsInitia = true;
                }
                else
                {
                    return sqlInstance;
                }
                string regKey = @"SOFTWARE\{0}Microsoft\Microsoft SQL Server";
                // On a 64-bit OS the 32-bit registry view, through WOW6432Node, is read first; the
                // 64-bit view is read when no instances are registered there.
                if (Environment.Is64BitOperatingSystem)
                {
                    regKey = string.Format(regKey, @"WOW6432Node\");
                }
                else
                {
                    regKey = string.Format(regKey, @"");
                }
                var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey);
                if (Environment.Is64BitOperatingSystem && (reg == null || reg.GetValue("InstalledInstances") == null))
                {
                    reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                }
                if (reg == null)
                {
                    return sqlInstance = "";
                }
                // If the value is missing, vec is null and indexing throws, which the catch turns
                // into "".
                object obj = reg.GetValue("InstalledInstances");
                string[] vec = obj as string[];
                // Only the first listed instance is used.
                string firstInstance = vec[0];
                // Case-insensitive substring test: "MSSQLSERVER" gives "" (Data Source=.), while
                // "SQLEXPRESS" gives "\SQLEXPRESS" (Data Source=.\SQLEXPRESS).
                if (firstInstance.ToUpper().IndexOf("MSSQLSERVER") >= 0)
                {
                    return sqlInstance = "";
                }
                else
                {
                    return sqlInstance = @"\" + firstInstance;
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
