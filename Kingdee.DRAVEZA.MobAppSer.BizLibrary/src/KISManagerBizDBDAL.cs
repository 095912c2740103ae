/*
 * Extends the inherited business-database access class with admin-password read and write. Both
 * forward to BizDBDAL, which overwrites the ref errMsg through its out parameter.
 */
namespace Kingdee.DRAVEZA.MobAppSer.BizLibrary
{
    /// <summary>
    /// 应用平台的业务库访问(APIManager.DBDAL.KISManagerBizDBDAL)，加上系统管理的管理员密码
    /// </summary>
    public class KISManagerBizDBDAL : Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL.KISManagerBizDBDAL
    {
        public static string GetAdminPWD(ref string errMsg)
        {
            return BizDBDAL.GetAdminPWD(out errMsg);
        }

        public static bool UpdateAdminPWD(string encodePwd, ref string errMsg)
        {
            return BizDBDAL.UpdateAdminPWD(encodePwd, out errMsg);
        }
    }
}
