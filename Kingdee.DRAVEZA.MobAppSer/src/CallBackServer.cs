/*
 * Remoted callback object that lets another process drive the host application: it relays refresh
 * requests as internal messages, exposes the database busy flag and dictionary values, and reports
 * connectivity and server date. Each method delegates to a GUtility, PubDBDAL or cloud helper
 * call. Its lease is set to never expire so the remote reference stays valid for the host's
 * lifetime.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 提供操作控制宿主类所需要的方法
    /// </summary>
    public class CallBackServer : MarshalByRefObject
    {
        /// <summary>
        /// 窗口回调操作
        /// </summary>
        /// <param name="tag"></param>
        public void CallBack(string tag)
        {
            // Unknown tags are ignored; known ones are relayed as messages so the host refreshes
            // its own UI.
            switch (tag)
            {
                case "refencrypt":
                    //加密端有修改状态，通过发送消息，由宿主程序处理刷新界面
                    GUtility.SendOpMessage("REFRESH_LOGINUSERLIST");
                    break;
                case "refreshshield":
                    // 通知重新加载屏蔽菜单
                    GUtility.SendOpMessage("REFRESH_SHIELD");// 内部发送windows消息
                    break;
            }
        }

        #region 界面控制

        /// <summary>
        /// 判定数据库当前是否处于忙状态
        /// </summary>
        /// <returns></returns>
        public bool IsDBBusy()
        {
            // Busy state is held by GUtility; SetDBBusy and SetDBUnBusy are expected to be called
            // as a pair around database work.
            return GUtility.IsDBBusy();
        }

        /// <summary>
        /// 设置数据库处于忙状态
        /// </summary>
        public void SetDBBusy()
        {
            GUtility.SetDBBusy();
        }

        /// <summary>
        /// 设置数据库忙状态解除
        /// </summary>
        public void SetDBUnBusy()
        {
            GUtility.SetDBUnBusy();
        }

        /// <summary>
        /// 获得当前数据库字典值
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDBKeyValue(string key)
        {
            return PubDBDAL.GetDictionaryFromDB(key);
        }

        #region 网络及时间获取

        /// <summary>
        /// 是否检查连接到互联网
        /// </summary>
        /// <returns></returns>
        public bool IsConnectInternet()
        {
            string errMsg = string.Empty;
            // Connectivity is judged by whether the cloud service responds; the error text is
            // discarded.
            return DRAVEZACloudPassOPT.IsKISCloudSerOk(out errMsg);
        }

        /// <summary>
        /// 获得当前日期
        /// </summary>
        /// <returns></returns>
        public DateTime GetCurrentDate()
        {
            return GUtility.GetServerDate();
        }

        #endregion

        #endregion

        /// <summary>
        /// 远程对象租约永不过期
        /// </summary>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // Lease settings can only be changed while the lease is still in the Initial state.
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                // In .NET Remoting a zero InitialLeaseTime means an infinite lease, so the object
                // is never collected while the host runs.
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }
    }
}
