/*
 * Chooses the style for each list box item: an AppInfo whose IsOnlyShow is true (pushed but not
 * installed locally) gets PushShowStyle, and everything else gets LocalInstallStyle.
 */
using System.Windows.Controls;


namespace Kingdee.DRAVEZA.MobAppSer.Common
{
    /// <summary>
    /// 同时显示应用界面两种风格选择实现。
    /// </summary>
    public class ListBoxItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// 本地安装应用展示风格
        /// </summary>
        public System.Windows.Style LocalInstallStyle { get; set; }

        /// <summary>
        /// 推送且为展示风格
        /// </summary>
        public System.Windows.Style PushShowStyle { get; set; }

        /// <summary>
        /// 根据参数条件判断，是否需要展示推送的应用。
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override System.Windows.Style SelectStyle(object item, System.Windows.DependencyObject container)
        {
            AppInfo appInfo = item as AppInfo;
            // A null item, or any item that is not an AppInfo, falls through to LocalInstallStyle.
            if (appInfo != null && appInfo.IsOnlyShow)
            {
                return PushShowStyle;
            }
            return LocalInstallStyle;
        }
    }
}
