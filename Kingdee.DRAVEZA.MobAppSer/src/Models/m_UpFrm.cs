/*
 * Names the two pages the cloud-disk backup window can show.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 云盘备份窗口的两个页面：首次上传页、上传进度页
    /// </summary>
    public enum m_UpFrm
    {
        UploadFirstFrm,
        WorkniGerFrm
    }
}
