/*
 * Appends and reads tab-separated log lines, with one file per category in a Log folder under the
 * application base directory. AddLog and QueryLog share one static lock, so within this process a
 * query never reads a half-written line.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Kingdee.DRAVEZA.MobAppSer.Utility
{
    /// <summary>
    /// 服务日志(按类别保存在程序目录Log\类别.log中,每行一条:时间[TAB]结果[TAB]内容)
    /// </summary>
    public static class LogHelper
    {
        private static object m_LockObj = new object();

        private static string GetLogFile(string category)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // Every lookup creates the folder if it is missing, so both reads and writes work on a
            // fresh install.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return Path.Combine(dir, category + ".log");
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="category">日志类别</param>
        /// <param name="logTime">时间(yyyy-MM-dd HH:mm:ss)</param>
        /// <param name="isResult">是否成功</param>
        /// <param name="log">日志内容</param>
        public static void AddLog(string category, string logTime, bool isResult, string log)
        {
            lock (m_LockObj)
            {
                // Line breaks in the text become spaces so each record stays on one line, which
                // QueryLog depends on; null text is logged as empty.
                string line = logTime + "\t" + (isResult ? "1" : "0") + "\t" + (log ?? "").Replace("\r", " ").Replace("\n", " ");
                File.AppendAllText(GetLogFile(category), line + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// 查询日志
        /// </summary>
        /// <param name="category">日志类别</param>
        /// <param name="beginTime">开始时间,空为不限</param>
        /// <param name="endTime">结束时间,空为不限</param>
        /// <param name="isDesc">是否按时间倒序</param>
        /// <returns>LogTime,IsResult,LogText</returns>
        public static DataTable QueryLog(string category, string beginTime, string endTime, bool isDesc)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("LogTime", typeof(string));
            dt.Columns.Add("IsResult", typeof(bool));
            dt.Columns.Add("LogText", typeof(string));
            lock (m_LockObj)
            {
                string file = GetLogFile(category);
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        // Splitting into at most three parts keeps any tabs inside the text in the
                        // last field; lines with fewer than three fields are skipped.
                        string[] v = line.Split(new char[] { '\t' }, 3);
                        if (v.Length < 3) continue;
                        // Times are compared as text, which orders them correctly only for the
                        // fixed-width, zero-padded time format; both bounds are inclusive, and an
                        // empty string turns a bound off.
                        if (beginTime != "" && string.CompareOrdinal(v[0], beginTime) < 0) continue;
                        if (endTime != "" && string.CompareOrdinal(v[0], endTime) > 0) continue;
                        dt.Rows.Add(v[0], v[1] == "1", v[2]);
                    }
                }
            }
            dt.DefaultView.Sort = "LogTime " + (isDesc ? "DESC" : "ASC");
            // ToTable returns a new table in the view's sort order.
            return dt.DefaultView.ToTable();
        }
    }
}
