/*
 * Groups the account-set and cloud settings with a first-password-change flag into one
 * serializable object, which BaseService keeps as its configuration. Both settings objects are
 * created with their defaults, so a new config never returns null for either unless a setter
 * assigns null.
 */
namespace Kingdee.DRAVEZA.MobAppSer.ServiceBase
{
    using Kingdee.DRAVEZA.MobAppSer.Foundation;
    using System;

    [Serializable]
    public class ServiceConfig
    {
        private AcctSetting m_AcctCfg = new AcctSetting();

        private CloudSetting m_CloudCfg = new CloudSetting();

        /// <summary>
        /// Starts true for a new config until a caller clears it.
        /// </summary>
        private bool m_IsFirstChangePwd = true;

        public AcctSetting AcctCfg
        {
            get
            {
                return m_AcctCfg;
            }
            // Replaces the whole account settings object; other code holding the old instance
            // keeps the old values.
            set
            {
                this.m_AcctCfg = value;
            }
        }

        public CloudSetting CloudCfg
        {
            get
            {
                return m_CloudCfg;
            }
            set
            {
                this.m_CloudCfg = value;
            }
        }

        public bool IsFirstChangePwd
        {
            get
            {
                return m_IsFirstChangePwd;
            }
            set
            {
                this.m_IsFirstChangePwd = value;
            }
        }
    }
}
