/*
 * Gathers helpers used by account management: a registry read passed through to the foundation
 * library, a daily log writer, directory creation, packing two files into one zip archive, and INI
 * value lookup. The INI lookup goes through either the Windows API or an alternative
 * implementation with the same signature. The log writer serializes appends with a static lock and
 * never throws, while the zip helper returns failure as false plus a message.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Ionic.Zip;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// 账套管理公用函数(注册表、日志、目录、压缩、INI)
    /// </summary>
    internal static class GFunction
    {
        /// <summary>
        /// With no CharSet given, strings are marshalled as ANSI and the runtime binds to the ANSI
        /// export of this function.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The lock only orders writers inside this application domain. Other processes writing the
        /// same log file are not coordinated by it.
        /// </summary>
        private static readonly object m_logLock = new object();

        /// <summary>
        /// 读键
        /// </summary>
        public static string GetRegisterKey(RegistryKey mainKey, string path, string key)
        {
            return Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.GetRegisterKey(mainKey, path, key);
        }

        /// <summary>
        /// 写账套日志(程序目录\Log\AcctLog_yyyyMMdd.txt)
        /// </summary>
        public static void WriteAcctLog(string logContent)
        {
            try
            {
                lock (m_logLock)
                {
                    string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    CreateDirectory(logDir);
                    // There is one file per local calendar day, named with the yyyyMMdd pattern,
                    // and each entry starts with a second-precision timestamp.
                    File.AppendAllText(Path.Combine(logDir, "AcctLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + logContent + "\r\n", Encoding.UTF8);
                }
            }
            catch
            {
                //日志写入失败不影响业务
            }
        }

        /// <summary>
        /// 创建目录(含上级目录)
        /// </summary>
        public static void CreateDirectory(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        /// <summary>
        /// 将账套信息文件与备份文件压缩为一个文件(.ADF)
        /// </summary>
        public static bool ZipBakFile(string dbbFile, string bakFile, string zipFile, out string smsg)
        {
            smsg = "";
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Zip64 extensions are used only when sizes or entry counts exceed the classic
                    // zip limits, such as a backup over 4 GB.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    // An empty directory path places both files at the archive root under their
                    // bare file names.
                    zip.AddFile(dbbFile, "");
                    zip.AddFile(bakFile, "");
                    zip.Save(zipFile);
                }
                return true;
            }
            catch (Exception e)
            {
                smsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 读INI文件的值
        /// </summary>
        public static string ReadValue(string section, string key, string iniFile)
        {
            // Values longer than the 500-character buffer come back truncated, and a missing key
            // yields the empty default. The function's returned character count is ignored.
            StringBuilder temp = new StringBuilder(500);
            if (Kernel32Ini.PrivateProfile.UseKernel32)
            {
                GetPrivateProfileString(section, key, "", temp, 500, iniFile);
            }
            else
            {
                Kernel32Ini.PrivateProfile.GetPrivateProfileString(section, key, "", temp, 500, iniFile);
            }
            return temp.ToString();
        }
    }
}
