/*
 * Forms the base of a service: it holds a ServiceConfig, two message delegates, the last result
 * and error, and a name and description. Lifecycle hooks such as InitService, StartService and
 * StopService are virtual; here each reports success with an empty error and does nothing else, so
 * subclasses supply the behaviour. Nothing in this class enforces the order in which the hooks are
 * called. Logging goes through LogHelper under the name of ServiceType, so writes and lookups
 * share one log category.
 */
namespace Kingdee.DRAVEZA.MobAppSer.ServiceBase
{
    using Kingdee.DRAVEZA.MobAppSer.Foundation;
    using Kingdee.DRAVEZA.MobAppSer.Utility;
    using System;
    using System.Data;

    [Serializable]
    public class BaseService
    {
        /// <summary>
        /// Status texts for normal, error and stopped states.
        /// </summary>
        public const string C_SERVICESTATE_OK = "状态:正常";
        public const string C_SERVICESTATE_ERR = "状态:出现错误";
        public const string C_SERVICESTATE_STOP = "状态:停止";
        /// <summary>
        /// Public delegate fields are only assigned by the three-argument constructor and are never
        /// invoked in this class; with the parameterless constructor they stay null.
        /// </summary>
        public delShowServiceStateMsg HandlerShowServiceStateMsg;
        public delShowServiceStateMsg HandlerShowServiceRunningMsg;
        private bool m_LastServiceResult = false;
        private ServiceConfig m_ServiceCfg = null;
        /// <summary>
        /// Defaults to OraceServer; its string form is the log category in AddLog and LookUpLog, so
        /// changing it switches which log is written and read.
        /// </summary>
        private Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceType m_ServiceType = Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceType.OraceServer;
        private string m_LastErr = "";
        private string m_ServiceName = "";
        private string m_ServiceInfor = "";

        /// <summary>
        /// Leaves the config and both delegates null until assigned.
        /// </summary>
        public BaseService()
        {
        }

        public BaseService(ServiceConfig cfg, delShowServiceStateMsg handlerStateMsg, delShowServiceStateMsg handlerRunning)
        {
            this.m_ServiceCfg = cfg;
            this.HandlerShowServiceStateMsg = handlerStateMsg;
            this.HandlerShowServiceRunningMsg = handlerRunning;
        }

        public void AddLog(bool isResult, string log)
        {
            // Stamps each entry with local time in 24-hour "yyyy-MM-dd HH:mm:ss" format.
            LogHelper.AddLog(this.m_ServiceType.ToString(), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), isResult, log);
        }

        /// <summary>
        /// The default accepts any configuration; an override that returns false is expected to
        /// explain why through err.
        /// </summary>
        public virtual bool CheckServiceCfg(out string err)
        {
            err = "";
            return true;
        }

        public System.Data.DataTable LookUpLog()
        {
            // Reads back the entries written by AddLog under the same service type name.
            return LogHelper.QueryLog(this.m_ServiceType.ToString(), "", "", true);
        }

        public virtual bool InitService(out string err)
        {
            err = "";
            return true;
        }

        public virtual void LoadServiceOptionCfg()
        {
        }

        public virtual bool RefreshService(out string err)
        {
            err = "";
            return true;
        }

        public virtual void SaveServiceOptionCfg()
        {
        }

        public virtual bool StartService(out string err)
        {
            err = "";
            return true;
        }

        public virtual bool StopService(out string err)
        {
            err = "";
            return true;
        }

        /// <summary>
        /// Protected, so only subclasses can reach or replace the configuration passed to the
        /// constructor.
        /// </summary>
        protected ServiceConfig ServiceCfg
        {
            get
            {
                return this.m_ServiceCfg;
            }
            set
            {
                this.m_ServiceCfg = value;
            }
        }

        public Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceType ServiceType
        {
            get
            {
                return this.m_ServiceType;
            }
            set
            {
                this.m_ServiceType = value;
            }
        }

        /// <summary>
        /// Only stored here; no method in this class sets it, so a subclass or caller must record
        /// each outcome.
        /// </summary>
        public bool LastServiceResult
        {
            get
            {
                return this.m_LastServiceResult;
            }
            set
            {
                this.m_LastServiceResult = value;
            }
        }

        public string LastErr
        {
            get
            {
                return this.m_LastErr;
            }
            set
            {
                this.m_LastErr = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return this.m_ServiceName;
            }
            set
            {
                this.m_ServiceName = value;
            }
        }

        public string ServiceInfor
        {
            get
            {
                return this.m_ServiceInfor;
            }
            set
            {
                this.m_ServiceInfor = value;
            }
        }

        /// <summary>
        /// Like the other hooks, the default lets the start proceed with an empty error.
        /// </summary>
        public virtual bool BeforeStartService(out string err)
        {
            err = "";
            return true;
        }

        public virtual bool BeforeStopService(out string err)
        {
            err = "";
            return true;
        }
    }
}
