/*
 * Gathers small process-wide pieces used by the license code. Global values live in one dictionary
 * keyed by category and name and guarded by a single lock. The dog address mapping is read through
 * that store, so the first caller creates and saves an empty Vector and every later caller gets
 * that same instance.
 */
using System;
using System.Collections.Generic;
using KFO;
using Kingdee.DRAVEZA.MobAppSer.DealShield;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// License 状态
    /// </summary>
    public enum LicStatus
    {
        eTrial,
        eGenuine,
        eGenuineOverTime,
        eWhb,
        eWhbOverTime
    }

    /// <summary>
    /// 杂项：锁读取器、查询表
    /// </summary>
    internal class modMisc
    {
        // 查询表（见 microdogNew.InitQueryTables）
        public static string[] g_arrQinSoft;
        public static string[] g_arrQoutSoft;
        public static bool g_bQueryTblInitSoft;

        /// <summary>
        /// 取加密锁读取器
        /// </summary>
        public static ILockReader GetLockReader()
        {
            // Each call returns a new SoftET199, so callers do not share a reader.
            return new SoftET199();
        }
    }

    /// <summary>
    /// 进程内的全局状态值（按类别+名称保存）
    /// </summary>
    internal class modGlobalState
    {
        /// <summary>
        /// The key joins category and name with a bar, so category "sys" and name "map" become
        /// "sys|map".
        /// </summary>
        private static readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        /// <summary>
        /// Guards every read and write of m_Values, because Dictionary does not support concurrent
        /// writers.
        /// </summary>
        private static readonly object m_Lock = new object();

        /// <summary>
        /// 取全局值；不存在时返回 defaultValue，bSaveDefault 为 true 时同时保存缺省值
        /// </summary>
        public static object GetGlobalValue(string name, string category, object defaultValue, bool bSaveDefault)
        {
            lock (m_Lock)
            {
                object value;
                if (m_Values.TryGetValue(category + "|" + name, out value))
                {
                    return value;
                }
                // When bSaveDefault is true, the first default is stored, and later calls return
                // that stored object even if they pass a different default.
                if (bSaveDefault)
                {
                    m_Values[category + "|" + name] = defaultValue;
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// Overwrites any existing value for the pair. Note that the argument order differs from
        /// GetGlobalValue, with value before category.
        /// </summary>
        public static void SetGlobalValue(string name, object value, string category)
        {
            lock (m_Lock)
            {
                m_Values[category + "|" + name] = value;
            }
        }
    }

    /// <summary>
    /// 缓存访问
    /// </summary>
    internal class modCacheAccess
    {
        /// <summary>
        /// 硬件锁锁地址映射表
        /// </summary>
        public static object GetDogAddrMappingVector()
        {
            // Passing true means changes made to the returned Vector are seen by every later
            // caller in the process.
            return modGlobalState.GetGlobalValue(modConstants.PROP_DOGADDR_MAPPING, modConstants.PROP_CAT_SYSTEM, new Vector(), true);
        }
    }

    /// <summary>
    /// elite4 大数运算参数
    /// </summary>
    internal class netRSA
    {
        /// <summary>大数寄存器的32位字数（1024位）</summary>
        public static int ui = 32;
    }
}
