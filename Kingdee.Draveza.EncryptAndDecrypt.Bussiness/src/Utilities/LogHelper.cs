/*
 * Appends one timestamped line per call to a day file named like OperateLog_yyyyMMdd.log under a
 * Log folder in the application base directory. It creates the folder when needed.
 */
using System;
using System.IO;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 日志帮助类：写入程序目录 Log\类型_日期.log
    /// </summary>
    public static class LogHelper
    {
        public enum LogType
        {
            /// <summary>
            /// 操作日志
            /// </summary>
            OperateLog
        }

        public static void Log(string msg, LogType logType)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, logType + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
