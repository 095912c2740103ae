/*
 * Shape of the server's reply to a send. SendXTMsg counts the send as successful only when result
 * equals true, ignoring case.
 */
namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTMsgResult
    {
        /// <summary>
        /// 结果true/false
        /// </summary>
        private string _result;
        public string result
        {
            get
            {
                return this._result;
            }
            set
            {
                this._result = value;
            }
        }
        /// <summary>
        /// 错误消息
        /// </summary>
        private string _errormsg;
        /// <summary>
        /// Copied into err when result is anything other than true.
        /// </summary>
        public string errormsg
        {
            get
            {
                return this._errormsg;
            }
            set
            {
                this._errormsg = value;
            }
        }
    }
}
