/*
 * One recipient group in a message: an enterprise account number, the openids to reach under it,
 * and a code. SendXTMsg sets no and user and leaves code untouched.
 */
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTTo
    {
        /// <summary>
        /// 企业号
        /// </summary>
        private string _no;
        public string no
        {
            get
            {
                return this._no;
            }
            set
            {
                this._no = value;
            }
        }
        /// <summary>
        /// 收信人openid列表
        /// </summary>
        private System.Collections.Generic.List<string> _user;
        /// <summary>
        /// SendXTMsg assigns the caller's list itself, so later changes to that list show up here
        /// before serialization.
        /// </summary>
        public System.Collections.Generic.List<string> user
        {
            get
            {
                return this._user;
            }
            set
            {
                this._user = value;
            }
        }

        /// <summary>
        /// 关联企业
        /// </summary>
        private string _code = "0";
        /// <summary>
        /// Starts as "0" unless set, and is serialized with the rest of the group.
        /// </summary>
        public string code
        {
            get
            {
                return this._code;
            }
            set
            {
                this._code = value;
            }
        }
    }
}
