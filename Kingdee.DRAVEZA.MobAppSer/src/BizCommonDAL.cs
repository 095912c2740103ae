/*
 * Picks the client-specific data access implementation from a product code, so callers work
 * through IBizCommonDALBase without knowing the client type.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer
{
    class BizCommonDAL
    {
        /// <summary>
        /// 根据云客户端类型，创建具体的BizCommonDAL实例
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static IBizCommonDALBase CreateInstance(string productId)
        {
            IBizCommonDALBase bizDAL = null;
            // Three product codes are recognized; any other code, including null (a null string
            // switch goes to default), gets ProCommonDAL.
            switch (productId)
            {
                case "S1S052S002":// 零售
                    bizDAL = new ProCommonDAL();
                    break;
                case "S1S052S001":// 分销
                    bizDAL = new SMLeanCommonDAL();
                    break;
                case "S1S052S004":// 进销存
                    bizDAL = new SMJGJCommonDAL();
                    break;
                default:
                    bizDAL = new ProCommonDAL();
                    break;
            }
            return bizDAL;
        }
    }
}
