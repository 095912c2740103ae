/*
 * Keeps encryption state in four tables through DbHelper. Settings are a key/value table written
 * by update-then-insert. Data keys are stored under a window name built from the saved Tid, year
 * and week. Main keys are stored by year as JSON. Data maps are JSON records read back in save
 * order. Every method reaches the database on its own connection.
 */
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL
{
    /// <summary>
    /// 数据密钥周期名
    /// </summary>
    public class DataKeyWindowModel
    {
        public string Window_Name { get; set; }
    }

    /// <summary>
    /// 账套加密密钥及设置的存取（表结构见 DravezaSecretManage.sql）
    /// </summary>
    public static class DravezaSecretManageDAL
    {
        /// <summary>
        /// 账套是否已开启加密（已保存数据密钥）
        /// </summary>
        public static bool CheckIsExistEncryptData()
        {
            // Reports true when at least one data key row exists.
            return Convert.ToInt32(DbHelper.ExecuteScalar("select count(1) from t_Draveza_DataKey")) > 0;
        }

        public static string GetInit()
        {
            return GetSetting("Init");
        }

        public static void SaveInit(string init)
        {
            SaveSetting("Init", init);
        }

        /// <summary>
        /// 启用加密时的企业ID
        /// </summary>
        public static string GetDravezaTid()
        {
            return GetSetting("Tid");
        }

        public static void SaveDravezaTid(string tid)
        {
            SaveSetting("Tid", tid);
        }

        /// <summary>
        /// 保存数据密钥，周期名为 wx企业IDS年@周
        /// </summary>
        public static void SaveDataKey(string dataKey)
        {
            // DayOfWeek's hash code is its enum value (Sunday 0), and integer division floors.
            // Example: day of year 10 on a Wednesday (3) gives (10 - 3) / 7 = 1, so week 2.
            var week = 1 + ((DateTime.Now.DayOfYear - DateTime.Now.DayOfWeek.GetHashCode()) / 7);
            // Example: Tid "T100", week 2 gives "wxT100S<year>@2". An unsaved Tid reads as "",
            // giving "wxS<year>@2".
            var windowName = "wx" + GetDravezaTid() + "S" + DateTime.Now.Year + "@" + week;
            DbHelper.ExecuteNonQuery("insert into t_Draveza_DataKey(Window_Name,FYear,FWeek,FDataKey,FDate) values(@p0,@p1,@p2,@p3,@p4)",
                windowName, DateTime.Now.Year, week, dataKey, DateTime.Now);
        }

        /// <summary>
        /// 三个（年，周）内保存过的数据密钥周期名
        /// </summary>
        public static List<DataKeyWindowModel> GetDataKeyByDate(int year1, int week1, int year2, int week2, int year3, int week3)
        {
            // Any of the three (year, week) pairs matches. Results come newest first.
            return DbHelper.QueryColumn("select Window_Name from t_Draveza_DataKey where (FYear=@p0 and FWeek=@p1) or (FYear=@p2 and FWeek=@p3) or (FYear=@p4 and FWeek=@p5) order by FDate desc",
                year1, week1, year2, week2, year3, week3).Select(x => new DataKeyWindowModel { Window_Name = x }).ToList();
        }

        /// <summary>
        /// 最近保存的主密钥（JSON：机器标识 → 主密钥片段）
        /// </summary>
        public static string GetMainSecretKey()
        {
            // Returns the newest main key, or "" when the table is empty.
            return DbHelper.QueryColumn("select FMainKey from t_Draveza_MainKey order by FDate desc").FirstOrDefault() ?? "";
        }

        public static void SaveMainKey(string mainKey)
        {
            DbHelper.ExecuteNonQuery("insert into t_Draveza_MainKey(FYear,FMainKey,FDate) values(@p0,@p1,@p2)", DateTime.Now.Year, mainKey, DateTime.Now);
        }

        /// <summary>
        /// 按年份取保存过的主密钥记录
        /// </summary>
        public static IEnumerable<Dictionary<string, string>> GetMainKeyByDatas(int year1, int year2, int year3)
        {
            // ToList runs the query and parses every row now; a row that is not a JSON object
            // throws here.
            return DbHelper.QueryColumn("select FMainKey from t_Draveza_MainKey where FYear in (@p0,@p1,@p2) order by FDate desc", year1, year2, year3)
                .Select(x => JsonConvert.DeserializeObject<Dictionary<string, string>>(x)).ToList();
        }

        /// <summary>
        /// 保存密文与原文的对照（JSON）
        /// </summary>
        public static void SaveDataMap(string dataMap)
        {
            DbHelper.ExecuteNonQuery("insert into t_Draveza_DataMap(FDataMap,FDate) values(@p0,@p1)", dataMap, DateTime.Now);
        }

        public static List<string> GetDataMaps()
        {
            // Oldest first, in save order.
            return DbHelper.QueryColumn("select FDataMap from t_Draveza_DataMap order by FDate");
        }

        private static string GetSetting(string key)
        {
            // A missing key returns null from ExecuteScalar, which Convert.ToString turns into "".
            return Convert.ToString(DbHelper.ExecuteScalar("select FValue from t_Draveza_Setting where FKey=@p0", key));
        }

        private static void SaveSetting(string key, string value)
        {
            // Updates first and inserts only when no row changed, so each key has one row. Both
            // statements bind the key as @p0 and the value as @p1.
            if (DbHelper.ExecuteNonQuery("update t_Draveza_Setting set FValue=@p1 where FKey=@p0", key, value) == 0)
                DbHelper.ExecuteNonQuery("insert into t_Draveza_Setting(FKey,FValue) values(@p0,@p1)", key, value);
        }
    }
}
