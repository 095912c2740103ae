/*
 * Converts a DateTime into whole seconds since the Unix epoch, measured against the local-time
 * epoch.
 */
using System;
using Newtonsoft.Json.Linq;
namespace Kingdee.DRAVEZA.MobAppSer.QCosCloud
{
    /// <summary>
    /// 将C# DateTime时间格式转换为Unix时间戳格式
    /// </summary>
    public static class TimeStampDal
    {
        public static int ConvertDateTimeInt(System.DateTime time)
        {
            // The epoch moved to local clock time, so local times subtract to Unix seconds.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

    }
}
