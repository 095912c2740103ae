namespace Kingdee.DRAVEZA.MobAppSer.Foundation
{
    /// <summary>
    /// 服务类型
    /// </summary>
    public enum ServiceType
    {
        OraceServer,
        SSHService
    }

    /// <summary>
    /// 显示服务当前状态信息
    /// </summary>
    public delegate void delShowServiceStateMsg(string msg);
}
