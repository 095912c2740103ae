/*
 * Caption button that opens its ContextMenu, enabled, right under itself on each click.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    public class SettingButton : CaptionButton
    {
        static SettingButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingButton), new FrameworkPropertyMetadata(typeof(SettingButton)));
        }

        #region 重写方法

        protected override void OnClick()
        {
            base.OnClick();

            ContextMenu.IsEnabled = true;

            // Placement is set before IsOpen so the menu appears below the button, not at the
            // mouse point.
            ContextMenu.PlacementTarget = this;

            ContextMenu.Placement = PlacementMode.Bottom;

            ContextMenu.IsOpen = true;
        }

        #endregion
    }
}
