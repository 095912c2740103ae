namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// APP分类模型类
    /// </summary>
    public class AppCategory
    {
        /// <summary>
        /// APP分类内码
        /// </summary>
        private int _categoryID;

        /// <summary>
        /// APP分类内码
        /// </summary>
        public int CategoryID
        {
            // Plain auto-style property with no change notification, so a WPF binding will not
            // refresh when this value is set in code.
            get { return _categoryID; }
            set { _categoryID = value; }
        }

        /// <summary>
        /// APP分类名称
        /// </summary>
        private string _categoryName;

        /// <summary>
        /// APP分类名称
        /// </summary>
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        private string _description;

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// 状态（0:停用  1:启用）
        /// </summary>
        private int _status;

        /// <summary>
        /// 状态（0:停用  1:启用）
        /// </summary>
        public int Status
        {
            // Expected values are 0 (disabled) and 1 (enabled), but the setter stores any int
            // without checking.
            get { return _status; }
            set { _status = value; }
        }
    }
}
