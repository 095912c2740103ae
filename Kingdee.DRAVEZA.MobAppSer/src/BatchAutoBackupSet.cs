using System;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// Plain settings bag for batch automatic backup; none of its values raise change events.
    /// </summary>
    public class BatchAutoBackupSet
    {
        /// <summary>
        /// 每年日期，0为每月自动备份/第1天
        /// </summary>
        public int HappenDay { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public string HappenTime{ get; set; }
        /// <summary>
        /// 是否删除旧备份
        /// </summary>
        public bool IsDel { get; set; }
        /// <summary>
        /// 又几天
        /// </summary>
        public int OverDay { get; set; }
        /// <summary>
        /// 指定备份目录
        /// </summary>
        public string BakDir { get; set; }
        /// <summary>
        /// 上次备份时间
        /// </summary>
        public DateTime? LastBakTime { get; set; }
        /// <summary>
        /// 设置时间
        /// </summary>
        public DateTime? SettingTime { get; set; }
        /// <summary>
        /// 提示方式
        /// </summary>
        public bool PromptWay { get; set; }
    }
}
