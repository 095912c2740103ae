/*
 * Holds process-wide static settings (product ID, organisation ID, edition flag, program and
 * licence directories) that the rest of the server manager reads, plus members that the
 * licence-cell query path calls. Of the methods declared here, only CommonUtils.GetMd5 and
 * StringExtension.RandomString do real work. All the others throw NotSupportedException as soon as
 * they are called, so any path that reaches them fails there. The static fields are plain mutable
 * statics with no locking, so a value one caller assigns is seen by every caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.SessionState;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 服务器管理器的公共定义：当前组织、产品、路径
    /// </summary>
    internal class CommonDefinition
    {
        /// <summary>当前产品ID</summary>
        public static string PID = string.Empty;

        /// <summary>当前组织ID</summary>
        public static string OrgID = string.Empty;

        /// <summary>是否微会计版</summary>
        public static bool IsWhb;

        /// <summary>程序目录（以目录分隔符结尾）</summary>
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>License 文件所在目录（以目录分隔符结尾）</summary>
        public static string LicensePath = AppDomain.CurrentDomain.BaseDirectory;

        // 以下成员只由 SoftLock.QueryCell(string, ref string) 使用，属于网页版许可服务器
        // (Session、tbHardInfo 表、查询码服务)：调用即抛出 NotSupportedException。
        public static int C_socketPort;

        /// <summary>
        /// Throws before dbResult is assigned, so the caller gets neither a code nor a result flag.
        /// </summary>
        public static string GetUniqueCode(string dataIn, out bool dbResult)
        {
            throw new NotSupportedException("CommonDefinition.GetUniqueCode: needs the web licence server");
        }

        public static string QueryCode(string dataIn, out bool dbResult)
        {
            throw new NotSupportedException("CommonDefinition.QueryCode: needs the web licence server");
        }

        public static void InitServerCache(HttpSessionState session, List<string> sidList)
        {
            throw new NotSupportedException("CommonDefinition.InitServerCache: needs the web licence server");
        }
    }

    /// <summary>
    /// 只由 SoftLock.QueryCell(string, ref string) 使用（网页版许可服务器的成员，调用即抛出 NotSupportedException）
    /// </summary>
    internal class CommonUtils
    {
        public static bool IsUnique(string dataIn)
        {
            throw new NotSupportedException("CommonUtils.IsUnique: needs the web licence server");
        }

        public static string UniqueToSN(string dataIn)
        {
            throw new NotSupportedException("CommonUtils.UniqueToSN: needs the web licence server");
        }

        public static string GetLincessCache(string key)
        {
            throw new NotSupportedException("CommonUtils.GetLincessCache: needs the web licence server");
        }

        /// <summary>
        /// Forwards to GFunction.MD5String, the same helper MD5.MD5Hash uses, so both give
        /// identical digests for the same input.
        /// </summary>
        public static string GetMd5(string str)
        {
            return GFunction.MD5String(str);
        }

        public static string GetServerMD5()
        {
            throw new NotSupportedException("CommonUtils.GetServerMD5: needs the web licence server");
        }
    }

    /// <summary>
    /// 只由 SoftLock.QueryCell(string, ref string) 使用（网页版许可服务器的成员，调用即抛出 NotSupportedException）
    /// </summary>
    internal class UserService
    {
        public static decimal GetOldControlPolicy(string softwareCode)
        {
            throw new NotSupportedException("UserService.GetOldControlPolicy: needs the web licence server");
        }
    }

    /// <summary>
    /// 网页版许可服务器的数据库上下文（DBUtils.Execute 的参数类型）
    /// </summary>
    internal class Context
    {
    }

    /// <summary>
    /// 只由 SoftLock.QueryCell(string, ref string) 使用（网页版许可服务器的成员，调用即抛出 NotSupportedException）
    /// </summary>
    internal class DBUtils
    {
        public static void Execute(Context ctx, string sql, out DataSet ds)
        {
            throw new NotSupportedException("DBUtils.Execute: needs the web licence server");
        }
    }

    /// <summary>
    /// 只由 SoftLock.QueryCell(string, ref string) 使用（网页版许可服务器的成员，调用即抛出 NotSupportedException）
    /// </summary>
    internal class DataConvertHelper
    {
        public static string DesDecrypt(string str)
        {
            throw new NotSupportedException("DataConvertHelper.DesDecrypt: needs the web licence server");
        }
    }

    internal static class StringExtension
    {
        /// <summary>
        /// One generator is shared by all callers. System.Random instances are not thread-safe, so
        /// RandomString locks on it while it draws characters.
        /// </summary>
        private static readonly Random m_Random = new Random();

        /// <summary>
        /// 由字母和数字组成的 length 位随机串
        /// </summary>
        public static string RandomString(this string str, int length)
        {
            // The set has 36 symbols, and Next(36) returns 0 to 35, so every index it draws is
            // inside the set.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // A negative length throws here, and a length of 0 gives an empty string. The str
            // argument is never read, so the extension can be called on any string.
            char[] result = new char[length];
            lock (m_Random)
            {
                for (int i = 0; i < length; i++)
                {
                    result[i] = chars[m_Random.Next(chars.Length)];
                }
            }
            return new string(result);
        }
    }
}
