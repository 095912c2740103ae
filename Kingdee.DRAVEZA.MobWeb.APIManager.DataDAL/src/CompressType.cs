/*
 * Names archive compression formats, numbered from one.
 */
namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    public enum CompressType
    {
        Rar = 1,
        Zip,
        /// <summary>
        /// Value 3, following Rar 1 and Zip 2.
        /// </summary>
        Undefine
    }
}
