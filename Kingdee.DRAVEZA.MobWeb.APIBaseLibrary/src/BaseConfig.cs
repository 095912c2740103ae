/*
 * Holds fixed Chinese message texts for reporting failures while handling or JSON-parsing request
 * parameters.
 */
namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// Const strings are compiled into referencing assemblies, so edited texts need those callers
    /// rebuilt.
    /// </summary>
    public class BaseConfig
    {
        #region 基础提示
        /// <summary>
        ///处理请求参数异常
        /// </summary>
        public const string REQUEST_PARA_EX = "处理请求参数异常...";

        /// <summary>
        ///请求参数解析失败
        /// </summary>
        public const string REQUEST_PARA_PARSEJSON_ERR = "请求参数转换成JSON对象异常...";

        #endregion
    }
}
