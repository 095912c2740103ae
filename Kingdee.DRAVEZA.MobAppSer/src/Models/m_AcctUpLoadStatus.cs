/*
 * Names the stages a cloud-disk backup upload can be in: not started, uploading, paused, stopped
 * and failed.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 云盘备份上传状态（CDBackAcctModel / CDBackupWindow）
    /// </summary>
    public enum m_AcctUpLoadStatus
    {
        NoStart,
        StartUpload,
        PauseUpload,
        StopUpload,
        UploadFail
    }
}
