using System.Collections;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Entity;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// 应用服务管理入口（启动、停止、状态、推送）
    /// </summary>
    public static class APIManagerEnter
    {
        /// <summary>
        /// 本地应用服务信息改为停止状态
        /// </summary>
        public static void SetDBLocalAppInfoToStop(string productId, string appCode)
        {
            APIManagerDBDAL.UpdateLocalAppStatus(appCode, productId, 0);
        }

        /// <summary>
        /// 应用在本地是否存在
        /// </summary>
        public static bool IsAppExistLocal(string productId, string appCode)
        {
            LocalAppInfor localApp = APIManagerDBDAL.GetSingleLocalAppInfor(appCode, productId);
            return localApp != null && !string.IsNullOrEmpty(localApp.AppCode);
        }

        /// <summary>
        /// 服务启动时的处理：清除上次安装失败（需重启服务才能删除）的文件
        /// </summary>
        public static void ServerStartSet(WebAPICfg apiCfg)
        {
            APIManagerDataDAL.RemoveFailFiles(apiCfg);
        }

        /// <summary>
        /// 按应用路径启动单个应用
        /// </summary>
        public static bool StartSingleAppByPath(InitiaGLParam iniParam, out string errMsg)
        {
            return APIManagerDataDAL.StartSingleApp(iniParam, out errMsg);
        }

        /// <summary>
        /// 推送全部应用的绑定信息
        /// </summary>
        public static bool PostAllBindFrontInfor(string EID, string productId, string appServerVer, string productVer, string appServerIP, string netID, out string errMsg)
        {
            return APIManagerDataDAL.PostAllBindFrontInfor(EID, productId, appServerVer, productVer, appServerIP, netID, out errMsg);
        }

        /// <summary>
        /// 单独授权（不受平台授权限制）的应用编码（键为小写应用编码）
        /// 说明：列表的来源不在现有代码中，没有来源时为空表（全部应用按平台授权和应用许可检查）
        /// </summary>
        public static Hashtable GetAloneAppCodes(string productId)
        {
            return new Hashtable();
        }
    }
}
