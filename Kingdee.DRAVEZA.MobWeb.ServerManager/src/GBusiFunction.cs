/*
 * Maps entity objects to SQLite rows by reflection, pairing each public property X with a column
 * FX and a parameter @FX. Insert SQL, update SQL, parameter arrays and row-to-entity conversion
 * all use this same naming, so their outputs line up when used together. Only UserInfo and
 * LogonUserInfo have table names. The update key is RecID for LogonUserInfo and UserID for any
 * other type. The class also reads dictionary values from kismobplatform.db and appends lines to a
 * log file in the program directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 业务公用函数：实体与表记录的转换（属性 X 对应列 FX）、日期、字典、日志
    /// </summary>
    internal class GBusiFunction
    {
        private static string GetTableName(Type type)
        {
            if (type == typeof(UserInfo))
                return RecTableNames.Users;
            if (type == typeof(LogonUserInfo))
                return RecTableNames.UserUsingRec;
            // Any other type throws, so GetInserCommandSql and GetUpdateCommandSql work only for
            // these two entity types.
            throw new ArgumentException("no table for " + type.Name);
        }

        private static string GetKeyName(Type type)
        {
            return type == typeof(LogonUserInfo) ? "RecID" : "UserID";
        }

        /// <summary>
        /// 由记录建实体：列 FX 有值时赋给属性 X
        /// </summary>
        public static T CreateModuleInstance<T>(DataRow dr, ModuleOperate operate) where T : new()
        {
            T instance = new T();
            foreach (PropertyInfo pi in typeof(T).GetProperties())
            {
                string colName = "F" + pi.Name;
                // A property with no matching column, or with a NULL value, keeps whatever the
                // parameterless constructor set. The operate argument is not read.
                if (!dr.Table.Columns.Contains(colName) || dr[colName] == DBNull.Value)
                    continue;
                // ChangeType converts the stored value to the property's type; for example, a
                // SQLite integer 5 becomes int 5. A value that cannot be converted throws.
                pi.SetValue(instance, Convert.ChangeType(dr[colName], pi.PropertyType), null);
            }
            return instance;
        }

        /// <summary>
        /// 实体各属性的参数 @FX
        /// </summary>
        public static SQLiteParameter[] CreateParameters(object obj, ModuleOperate operate)
        {
            List<SQLiteParameter> sqlParams = new List<SQLiteParameter>();
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                object value = pi.GetValue(obj, null);
                // A null property value becomes DBNull, so SQL NULL is bound. There is one
                // parameter per property, matching the columns the insert and update builders
                // produce.
                sqlParams.Add(new SQLiteParameter("@F" + pi.Name, value ?? DBNull.Value));
            }
            return sqlParams.ToArray();
        }

        public static string GetInserCommandSql(object obj)
        {
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                // A comma goes only between items. For example, properties A and B give (FA,FB)
                // values (@FA,@FB).
                if (fields.Length > 0)
                {
                    fields.Append(",");
                    values.Append(",");
                }
                fields.Append("F" + pi.Name);
                values.Append("@F" + pi.Name);
            }
            return "insert into " + GetTableName(obj.GetType()) + " (" + fields + ") values (" + values + ")";
        }

        /// <summary>
        /// 按主键更新；fieldList 为 null 时更新全部属性
        /// </summary>
        public static string GetUpdateCommandSql(object obj, List<string> fieldList)
        {
            string keyName = GetKeyName(obj.GetType());
            StringBuilder sets = new StringBuilder();
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                // The key property is never in the set list because it is used in the where
                // clause. Names in fieldList are compared exactly, with case sensitivity.
                if (pi.Name == keyName || (fieldList != null && !fieldList.Contains(pi.Name)))
                    continue;
                if (sets.Length > 0)
                    sets.Append(",");
                sets.Append("F" + pi.Name + "=@F" + pi.Name);
            }
            // For example, LogonUserInfo with fieldList ["IP"] gives "update <UserUsingRec table>
            // set FIP=@FIP where FRecID=@FRecID", which is filled by the parameters from
            // CreateParameters.
            return "update " + GetTableName(obj.GetType()) + " set " + sets + " where F" + keyName + "=@F" + keyName;
        }

        public static DateTime GetCurrentDate()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// 读本地库字典项（t_ns_Dictionary），没有时返回空串
        /// </summary>
        public static string GetDictionaryFromDB(string key)
        {
            // A new helper is created on every call.
            SQLliter sqlHelper = new SQLliter(WebAPICommon.SYS_PATH + "kismobplatform.db");
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras["@FKey"] = key;
            object o = sqlHelper.ExecuteScalar("select FValue from t_ns_Dictionary where FKey=@FKey", paras);
            // A missing key gives null and a stored NULL gives DBNull. Both come back as an empty
            // string, so a caller cannot tell an absent key from an empty value.
            return o == null || o == DBNull.Value ? string.Empty : o.ToString();
        }

        /// <summary>
        /// 写日志到程序目录下的 ServerManager.log
        /// </summary>
        public static void WriteLog(string msg, string source, string detail)
        {
            // Any failure while formatting or writing the log line is swallowed, so logging never
            // raises an exception to the caller.
            try
            {
                // Each line holds the local time, the message, the source in brackets and the
                // detail, and ends with CRLF.
                File.AppendAllText(Path.Combine(CommonDefinition.AppPath, "ServerManager.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}\r\n", DateTime.Now, msg, source, detail), Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
