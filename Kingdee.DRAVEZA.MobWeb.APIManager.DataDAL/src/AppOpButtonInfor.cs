/*
 * Holds one app button's label plus the route and controller class used to dispatch its click.
 */
namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// 应用管理中应用的操作按钮
    /// </summary>
    public class AppOpButtonInfor
    {
        public string ButtonText { get; set; }   //按钮文字
        public string ClassName { get; set; }    //响应按钮的控制器类名
        public string RouteName { get; set; }    //控制器所在的路由
    }
}
