/*
 * Masks sensitive text by choosing, from the type code, how many leading and trailing characters
 * to keep and starring the rest. Null or empty input comes back unchanged.
 */
namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 数据脱敏帮助类
    /// 脱敏类型：0 不脱敏，1 姓名，2 手机号，3 身份证号，4 银行卡号，5 邮箱，其他 保留首尾各一位
    /// </summary>
    public static class DataDesensityHelper
    {
        public static string DataDesensity(string data, int type)
        {
            if (string.IsNullOrEmpty(data))
                return data;
            switch (type)
            {
                case 0:
                    return data;
                case 1:
                    return Mask(data, 1, 0);
                case 2:
                    return Mask(data, 3, 4);
                case 3:
                    return Mask(data, 6, 4);
                case 4:
                    return Mask(data, 0, 4);
                case 5:
                    int at = data.IndexOf('@');
                    return at > 0 ? Mask(data.Substring(0, at), 1, 0) + data.Substring(at) : Mask(data, 1, 1);
                default:
                    return Mask(data, 1, 1);
            }
        }

        /// <summary>
        /// 保留前 front 位、后 back 位，其余替换为 *；长度不够时全部替换
        /// </summary>
        private static string Mask(string data, int front, int back)
        {
            // Too-short input is fully starred. Example: phone type (3 + 4) on "12345" gives
            // "*****"; on "12345678901" it gives "123****8901".
            if (data.Length <= front + back)
                return new string('*', data.Length);
            return data.Substring(0, front) + new string('*', data.Length - front - back) + data.Substring(data.Length - back);
        }
    }
}
