namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
    /// <summary>
    /// 调用检起补丁的结果
    /// </summary>
    public enum CheckPatchResult
    {
        /// <summary>
        /// 成功返回结果为SuccessNeedTip,为有新补丁的时候，需要弹窗
        /// </summary>
        SuccessNeedTip = 0,
        /// <summary>
        /// 为有新补丁执行升级的时候需要用户确认
        /// </summary>
        NeedTipConfirm = 1,

        /// <summary>
        /// 成功返回结果为SuccessNoTip,没有新补丁的时候,不能弹窗
        /// </summary>
        SuccessNoTip = 2,
        /// <summary>
        /// 检查补丁失败返回Fail
        /// </summary>
        Fail=3

    }
}
