using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// 控制器视图业务需用到的公用方法
    /// </summary>
    public interface IBaseController
    {
        /// <summary>
        /// 获取帐簿设置界面
        /// </summary>
        /// <returns></returns>
        ResponseJSon Get();

        /// <summary>
        /// 公用的API业务处理(多账簿功能使用) 调用客户端接口前所作的现行处理
        /// </summary>
        /// <param name="invoParam">API调用参数</param>
        /// <returns>处理情况</returns>
        string DoBeforeBiz(InvokeAPIParam invoParam);

        /// <summary>
        /// 用户选择账簿后的初始化设置
        /// </summary>
        /// <param name="iniParam">初始化参数</param>
        /// <returns>处理情况</returns>
        bool InitiaSetting(InitiaGLParam iniParam);

        /// <summary>
        /// 初始化服务端自身的环境
        /// </summary>
        void InitiaServer();

        /// <summary>
        /// 后台应用启用前所作的处理。返回true可进入后台应用
        /// </summary>
        /// <param name="msg">提示信息，在返回值为false时使用</param>
        /// <returns></returns>
        bool BeforeStart(out string msg);

        /// <summary>
        /// 子类的开启应用接口，以供Home控制器的AccMobStart_Process反射调用
        /// </summary>
        void StartApp();

        /// <summary>
        /// 子类的停用应用接口，以供Home控制器的AccMobStop_Process反射调用
        /// </summary>
        void StopApp();

        /// <summary>
        /// 处理各种操作按钮的响应
        /// </summary>
        /// <param name="refreshList">是否刷新列表</param>
        /// <param name="showMsg">是否显示msg的消息</param>
        /// <param name="msg">显示的信息</param>
        void DoAppOpButtonAction(out bool refreshList, out bool showMsg, out string msg);
    }
}
