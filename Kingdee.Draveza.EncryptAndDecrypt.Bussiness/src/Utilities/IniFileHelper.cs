/*
 * Reads values under HKLM from the registry, and reads and writes a data-key INI file kept beside
 * the application. INI access goes either through direct kernel32 profile-string calls or through
 * the PrivateProfile type, chosen on each call by PrivateProfile.UseKernel32. Reading and saving
 * the data key both resolve the same DataKey.ini through GetIniFilePath, whichever version value
 * is passed. The nested constants supply the registry paths and the value name that callers hand
 * to ReadDravezaRegisterVal.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Kernel32Ini;
using Microsoft.Win32;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// APK配置文件处理帮助类
    /// </summary>
    public class IniFileHelper
    {
        //写入INI
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        //读取INI
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #region INI枚举
        /// <summary>
        /// KIS版本
        /// </summary>
        public enum KisVersion
        {
            /// <summary>
            /// 旗舰版
            /// </summary>
            UE,
            /// <summary>
            /// 标准版
            /// </summary>
            Profession
        }
        /// <summary>
        /// INI文件类型
        /// </summary>
        public enum IniFile
        {
            /// <summary>
            /// 数据密钥
            /// </summary>
            DataKey
        }
        /// <summary>
        /// 产品版本
        /// </summary>
        public enum DravezaVersion
        {
            /// <summary>
            /// 输出版本（注册表 KDPRODUCT\KEE）
            /// </summary>
            输出版本,
            /// <summary>
            /// 标准版本（注册表 KISPRODUCT）
            /// </summary>
            标准版本
        }
        #endregion

        /// <summary>
        /// 读取的注册表位置
        /// </summary>
        public static class DravezaReadRegisterKey
        {
            /// <summary>
            /// 本机标识所在位置
            /// </summary>
            public const string SoftKey = "SOFTWARE\\Microsoft\\Cryptography";
            /// <summary>
            /// Product paths read relative to HKLM; the DravezaVersion comments pair 输出版本 with this
            /// path and 标准版本 with the next one.
            /// </summary>
            public const string SoftKeyKE = "SOFTWARE\\KINGDEE\\KDPRODUCT\\KEE";
            public const string SoftKeyDRAVEZA = "SOFTWARE\\KINGDEE\\KISPRODUCT";
            /// <summary>
            /// 本机标识值名
            /// </summary>
            public const string Guid = "MachineGuid";
        }

        /// <summary>
        /// 读取 HKLM 下的注册表值
        /// </summary>
        public static string ReadDravezaRegisterVal(string path, string name)
        {
            // The using block closes the key handle, and Convert.ToString turns a missing (null)
            // value into an empty string.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return Convert.ToString(key.GetValue(name));
            }
        }

        /// <summary>
        /// 读取数据密钥 INI（第二存储位置）
        /// </summary>
        public static string ReadDravezaTwoRegisterVal(string section, string key)
        {
            // The 2048-character buffer caps what can be read. Because the default is empty, the
            // kernel32 path returns an empty string for a missing file, section or key.
            StringBuilder temp = new StringBuilder(2048);
            if (PrivateProfile.UseKernel32)
                GetPrivateProfileString(section, key, "", temp, 2048, GetIniFilePath(IniFile.DataKey));
            else
                PrivateProfile.GetPrivateProfileString(section, key, "", temp, 2048, GetIniFilePath(IniFile.DataKey));
            return temp.ToString();
        }

        /// <summary>
        /// 写入数据密钥 INI（第二存储位置）
        /// </summary>
        public static void SaveDravezaTwoRegisterVal(string section, string key, string val)
        {
            // WriteIniData does not use the version argument, so this writes the same file that
            // ReadDravezaTwoRegisterVal reads.
            WriteIniData(section, key, val, IniFile.DataKey, DravezaVersion.输出版本);
        }

        /// <summary>
        /// 写入 INI 文件。数据密钥文件不分版本：各版本读写同一文件
        /// </summary>
        public static void WriteIniData(string section, string key, string val, IniFile iniFile, DravezaVersion dravezaVersion)
        {
            // Both branches take the same arguments; only PrivateProfile.UseKernel32 decides which
            // implementation writes. On the kernel32 path, a null val deletes the key and a null
            // key deletes the whole section.
            if (PrivateProfile.UseKernel32)
                WritePrivateProfileString(section, key, val, GetIniFilePath(iniFile));
            else
                PrivateProfile.WritePrivateProfileString(section, key, val, GetIniFilePath(iniFile));
        }

        /// <summary>
        /// INI 文件路径：程序目录下 类型名.ini
        /// </summary>
        private static string GetIniFilePath(IniFile iniFile)
        {
            // An enum's ToString gives the member name, so IniFile.DataKey maps to DataKey.ini in
            // the application base directory. The full path matters because kernel32 profile calls
            // look in the Windows directory when given a bare file name.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniFile + ".ini");
        }
    }


}
