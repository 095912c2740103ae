namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 文件Md5帮助类
    /// </summary>
    public class FileMD5Helper
    {
    }
}
