/*
 * Converts a DateTime to whole seconds since the Unix epoch; Local and Unspecified values are
 * treated as local time. The cast truncates fractional seconds.
 */
using System;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 时间转换帮助类
    /// </summary>
    public static class TimeConvertHelper
    {
        /// <summary>
        /// 时间转 Unix 时间戳（秒）
        /// </summary>
        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
