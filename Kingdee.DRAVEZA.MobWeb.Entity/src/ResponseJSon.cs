/*
 * Defines the JSON envelopes of the web API: outer and inner response wrappers, the authentication
 * block, the business payload, the request wrapper and the parameters for invoking an action by
 * type and action name. The two response classes carry DataContract so their property names appear
 * in output. They differ only in naming the payload Data or DataJson.
 */
using System;

namespace Kingdee.DRAVEZA.MobWeb.Entity
{
    //DataContract：WebAPI的Json格式化按属性名输出（[Serializable]类型默认按字段输出）
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ResponseJSon
    {
        [System.Runtime.Serialization.DataMember]
        public string Result { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string ErrMsg { get; set; }
        [System.Runtime.Serialization.DataMember]
        public object Data { get; set; }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class InnerResponseJSon
    {
        [System.Runtime.Serialization.DataMember]
        public string Result { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string ErrMsg { get; set; }
        [System.Runtime.Serialization.DataMember]
        public object DataJson { get; set; }
    }

    /// <summary>
    /// This and the later request types carry only [Serializable]. Per the note above, a formatter
    /// honouring that attribute writes their fields rather than their property names.
    /// </summary>
    [Serializable]
    public class AuthJSon
    {
        public string EID { get; set; }
        public string OpenID { get; set; }
        public string Method { get; set; }
        public string IsEncrypt { get; set; }
        public string Nonce { get; set; }
        public string Timestamp { get; set; }
        public string Sign { get; set; }
        public string State { get; set; }
        public string Token { get; set; }
    }

    [Serializable]
    public class BusinessJSon
    {
        public string EID { get; set; }
        public string AccountDB { get; set; }
        public object Data { get; set; }
    }

    [Serializable]
    public class RequestJSon
    {
        public object BizData { get; set; }
        public object AuthData { get; set; }
    }

    [Serializable]
    public class InvokeAPIParam
    {
        public string TypeName { get; set; }
        public string ActionName { get; set; }
        public AuthJSon AuJSon { get; set; }
        public string BusinessJSonStr { get; set; }
        /// <summary>
        /// Left unset, this is NetClient, the member with value 0.
        /// </summary>
        public SourceNetType SrcNetType { get; set; }
    }

    /// <summary>
    /// 请求来源
    /// </summary>
    [Serializable]
    public enum SourceNetType
    {
        /// <summary>
        /// Values are implicit, 0 to 3 in declaration order, so inserting a member renumbers every
        /// member after it.
        /// </summary>
        NetClient,
        NetWeb,
        OuterOut,
        OuterRoute
    }

    /// <summary>
    /// 应用类型
    /// </summary>
    [Serializable]
    public enum AppTypeEnum
    {
        AcctManager,
        kbatH5
    }
}
