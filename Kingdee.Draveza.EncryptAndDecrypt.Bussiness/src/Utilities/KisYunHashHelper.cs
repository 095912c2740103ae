using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL.Common;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// KIs云Hash转换帮助类
    /// </summary>
    public class KisYunHashHelper
    {
    }
}
