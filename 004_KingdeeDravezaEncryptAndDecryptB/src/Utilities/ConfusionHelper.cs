namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 数据表达式混淆帮助类
    /// </summary>
    public class ConfusionHelper
    {
    }
}
