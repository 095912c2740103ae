/*
 * Chooses AStyle for AppInfo items whose IsOnlyShow is true, and BStyle for every other item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ListItemStyleSelector : StyleSelector
    {
        public Style AStyle
        {
            get;
            set;
        }
        public Style BStyle
        {
            get;
            set;
        }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // A null item or one that is not an AppInfo fails the cast check and falls through to
            // BStyle.
            AppInfo testItem = item as AppInfo;
            if (testItem != null && testItem.IsOnlyShow)
            {
                return AStyle;
            }
            return BStyle;
        }
    }
}
