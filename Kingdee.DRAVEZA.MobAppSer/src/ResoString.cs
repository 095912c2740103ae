/*
 * Holds fixed Chinese display strings for creating an account set: labels for year and period,
 * names of six currencies, and messages for a currency code that has illegal characters or is
 * longer than eight characters.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 新建账套界面显示文本（经GUtility.DisText原样返回）
    /// </summary>
    internal static class ResoString
    {
        internal const string year = "年";
        internal const string month = "期";
        internal const string People_monetary_fund = "人民币";
        internal const string US_Dollar = "美元";
        internal const string HONGKONG_DOLLAR = "港币";
        internal const string euro = "欧元";
        internal const string pound_sterling = "英磅";
        internal const string japanese_yen = "日元";
        internal const string account_currency_number_is_illegal = "币别代码含有非法字符,请重新输入!";
        internal const string account_currency_leng_is_too_long = "币别代码长度大于8,请重新输入币别代码!";
    }
}
