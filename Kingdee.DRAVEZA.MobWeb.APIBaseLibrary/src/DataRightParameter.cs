namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// 对象权限类型信息结构体
    /// </summary>
    public struct ObjectRightTypeInfo
    {
        /// <summary>
        /// 权限标识
        /// </summary>
        public long RightMask;

        /// <summary>
        /// 权限名称
        /// </summary>
        public string Name;

        /// <summary>
        /// 启用该权限标识
        /// </summary>
        public bool EnableMask;
    }

    /// <summary>
    /// 用户操作类型
    /// </summary>
    public enum UserOperateType
    {
        /// <summary>
        /// The values are not contiguous: 5 to 7 are unused and printing starts at 8, so code must
        /// compare against named members rather than assume a range or a bit mask.
        /// </summary>
        eView = 1,
        /// <summary>
        /// 新增
        /// </summary>
        eAddNew = 2,
        /// <summary>
        /// 修改
        /// </summary>
        eModify = 3,
        /// <summary>
        /// 删除
        /// </summary>
        eDel = 4,
        /// <summary>
        /// 打印
        /// </summary>
        ePrint = 8,
        /// <summary>
        /// 导出
        /// </summary>
        eExport = 9,
        /// <summary>
        /// 导入
        /// </summary>
        eImport = 10
    }
}
