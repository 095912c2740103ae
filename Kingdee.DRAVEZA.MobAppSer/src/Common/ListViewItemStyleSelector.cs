/*
 * Picks a list item's WPF style: user records whose UsingStatus is "2" get DisableStyle,
 * everything else gets EnableStyle.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Common
{
    public class ListViewItemStyleSelector : StyleSelector
    {
        private Style _DisableStyle;
        private Style _EnableStyle;

        public Style DisableStyle
        {
            get { return _DisableStyle; }
            set { _DisableStyle = value; }
        }

        public Style EnableStyle
        {
            get { return _EnableStyle; }
            set { _EnableStyle = value; }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var vm =item as Models.UserManInfo;
            // Null items, items that aren't UserManInfo and any other status all fall through to
            // EnableStyle; an unset style property returns null.
            if (vm != null && vm.UsingStatus =="2")
                return DisableStyle;
            return EnableStyle;
        }
    }
}
