using System;
using System.Text;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 通用安全帮助类
    /// </summary>
    public static class SafeCommonHelper
    {
        /// <summary>
        /// Base64 解码为 UTF-8 文本，也接受 URL 安全字符（-、_）及省略的 = 补位
        /// </summary>
        public static string Base64Decording(string data)
        {
            string s = data.Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }
    }
}
