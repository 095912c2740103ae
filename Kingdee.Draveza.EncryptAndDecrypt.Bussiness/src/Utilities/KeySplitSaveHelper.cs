namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// Key拆分保存工具类
    /// </summary>
    public static class KeySplitSaveHelper
    {
        /// <summary>
        /// 最小随机数
        /// </summary>
        private static readonly int minRandomData;
        /// <summary>
        /// 最大随机数
        /// </summary>
        private static readonly int maxRandomData;
        /// <summary>
        /// 最小混淆等级数
        /// </summary>
        private static readonly int minHxData;
        /// <summary>
        ///最大混淆等级数
        /// </summary>
        private static readonly int maxHxData;
        /// <summary>
        /// Like the range fields above, this is static readonly, so it can only be assigned in its
        /// initializer or a static constructor.
        /// </summary>
        private static readonly string sBase;
    }
}
