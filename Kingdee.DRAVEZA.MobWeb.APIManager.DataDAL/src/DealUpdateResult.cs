using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// Values are fixed explicitly, so the numbers stay stable if they are stored or sent; zero is
    /// the unset default.
    /// </summary>
    public enum DealResult
    { 
        Default = 0,//默认值
        NoUpdate=1, //不需要更新
        DownLoadFail=2, //下载文件失败
        DecompressFail=3, //解压失败
        AllSuccessful=4, //全部成功
        CopyFileFail = 5, //文件拷贝失败
        ConfigFail = 6, //配置失败
        AddSuccessful= 7, //增量更新文件成功
        RestartToSuccessful=8, //重启应用才能更新成功
        DealException = 9, //处理过程发生异常

        //增加、升级应用的结果（同一行的名称为同一个值）
        增加应用成功 = 10, 升级应用成功 = 增加应用成功, Added = 增加应用成功, //已安装（免费或验权通过的已启动）
        应用忽略增加 = 11, 应用无需更新本地文件 = 应用忽略增加, Appended = 应用忽略增加, //应用已附加，已启动
        应用不需要增加 = 12, 应用不需要升级 = 应用不需要增加, Reset = 应用不需要增加 //本地应用已存在或已是最新版本
    }

    /// <summary>
    /// 更新文件（服务器）时的两种方式 - 重置版本 和 增量更新
    /// </summary>
    public enum InstallType
    {
        /// <summary>
        /// Add takes the value two, implicitly following Reset.
        /// </summary>
        Reset = 1,
        Add
    }
}
