/*
 * Exposes a remotable callback object that another process can call. Through it the caller can ask
 * this application to refresh its login-user list or shield view, query or toggle the shared
 * account-operation busy flag, read a database dictionary value, test the cloud service and get
 * the server date. Each method forwards the call to GUtility, the pub-DB DAL or the cloud helper,
 * and the overridden lease keeps the object alive indefinitely.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using Kingdee.DRAVEZA.MobAppSer.KISPhone.CommonService;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;

namespace Kingdee.DRAVEZA.MobAppSer.Common {
    public class CallBackServer : MarshalByRefObject {
        /// <summary>
        /// 回调客户端，按标记发送刷新消息
        /// </summary>
        /// <param name="tag"></param>
        public void CallBack(string tag) {
            // The two tags are tested separately, and any other tag, including null, sends no
            // message.
            if (tag == "refencrypt")
                ViewModelHelper.SendOpMessage("REFRESH_LOGINUSERLIST");
            if (tag == "refreshshield")
                ViewModelHelper.SendOpMessage("REFRESH_SHIELD");
        }
        /// <summary>
        /// 判断当前是否有同步账套操作正在执行
        /// </summary>
        /// <returns></returns>
        public bool IsDBBusy() {
            return GUtility.IsDBBusy();
        }

        /// <summary>
        /// 设置账套操作为 忙状态 避免同一时间发生账套操作冲突
        /// </summary>
        public void SetDBBusy() {
            // Busy and unbusy are separate calls, so a caller that sets busy has to call
            // SetDBUnBusy itself once its operation ends.
            GUtility.SetDBBusy();
        }

        /// <summary>
        /// 设置账套操作为 闲状态 避免同一时间发生账套操作冲突
        /// </summary>
        public void SetDBUnBusy() {
            GUtility.SetDBUnBusy();
        }

        /// <summary>
        /// 获取当前数据库key的值
        /// </summary>
        /// <param name="key">KingDee.KIS.Mobile 数据库键名</param>
        /// <returns></returns>
        public string GetCurrentDBKeyValue(string key) {
            return KISManagerPubDBDAL.GetDictionaryFromDB(key);
        }

        /// <summary>
        /// 检查是否连接互联网
        /// </summary>
        /// <returns></returns>
        public bool IsConnectInternet() {
            string sErrMsg = string.Empty;
            // The cloud check's error text is discarded, so the caller gets only the boolean.
            return KCloud.DRAVEZACloudPassOPT.IsKISCloudSerOk(out sErrMsg);
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetCurrentDate() {
            return GUtility.GetServerDate(false);
        }

        /// <summary>
        /// 远程对象租约永不过期
        /// </summary>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService() {
            ILease lease = (ILease)base.InitializeLifetimeService();
            // Lease times can only be changed while the lease is still in its initial state, and a
            // zero initial lease time means the lease never expires.
            if (lease.CurrentState == LeaseState.Initial)
                lease.InitialLeaseTime = TimeSpan.Zero;
            return lease;
        }
    }
}
