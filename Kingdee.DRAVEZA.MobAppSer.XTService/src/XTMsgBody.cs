/*
 * One notification entry of the outgoing payload: seven string fields that JsonConvert writes
 * under their lowercase property names. Callers of SendXTMsg build it, and the helper adds it
 * unchanged as the only element of the message list. Any field left null is sent as a JSON null
 * rather than being dropped, so the server receives every key each time.
 */
namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTMsgBody
    {
        /// <summary>
        /// 通知日期
        /// </summary>
        private string _date;
        /// <summary>
        /// Kept as plain text. Nothing here parses or formats a date, so the caller decides the
        /// exact string the server sees.
        /// </summary>
        public string date
        {
            get
            {
                return this._date;
            }
            set
            {
                this._date = value;
            }
        }
        /// <summary>
        /// 通知标题
        /// </summary>
        private string _title;
        public string title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }
        /// <summary>
        /// 通知内容
        /// </summary>
        private string _text;
        public string text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }
        /// <summary>
        /// 压缩包url
        /// </summary>
        private string _zip;
        /// <summary>
        /// Stored as given. No check is made that it is a well-formed link before it is serialized.
        /// </summary>
        public string zip
        {
            get
            {
                return this._zip;
            }
            set
            {
                this._zip = value;
            }
        }
        /// <summary>
        /// url
        /// </summary>
        private string _url;
        /// <summary>
        /// Like zip, passed through untouched into the JSON body.
        /// </summary>
        public string url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }
        /// <summary>
        /// 主题
        /// </summary>
        private string _name;
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }
        /// <summary>
        /// icon图片
        /// </summary>
        private string _pic;
        /// <summary>
        /// Carries whatever reference the caller supplies; it is not loaded or validated here.
        /// </summary>
        public string pic
        {
            get
            {
                return this._pic;
            }
            set
            {
                this._pic = value;
            }
        }
    }
}
