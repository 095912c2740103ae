/*
 * Top-level push payload that JsonConvert serializes into the form body. The property names pub,
 * to and list become the JSON keys, so renaming any of them changes what the server receives.
 */
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTMsg
    {
        /// <summary>
        /// 云之家公共号
        /// </summary>
        private string _pub;
        public string pub
        {
            get
            {
                return this._pub;
            }
            set
            {
                this._pub = value;
            }
        }
        /// <summary>
        /// 企业号和收信人openid的列表
        /// </summary>
        private System.Collections.Generic.List<XTTo> _to;
        /// <summary>
        /// SendXTMsg fills this with a single recipient group built from its eid and openid list.
        /// </summary>
        public System.Collections.Generic.List<XTTo> to
        {
            get
            {
                return this._to;
            }
            set
            {
                this._to = value;
            }
        }
        /// <summary>
        /// 消息体列表
        /// </summary>
        private System.Collections.Generic.List<XTMsgBody> _list;
        /// <summary>
        /// SendXTMsg puts exactly one body here; a list left null serializes as a JSON null.
        /// </summary>
        public System.Collections.Generic.List<XTMsgBody> list
        {
            get
            {
                return this._list;
            }
            set
            {
                this._list = value;
            }
        }
    }
}
