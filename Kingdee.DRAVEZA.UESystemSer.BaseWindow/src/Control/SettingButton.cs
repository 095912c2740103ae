/*
 * A caption button with its own default style key that, when clicked, opens its ContextMenu as a
 * drop-down under itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    public class SettingButton : CaptionButton
    {
        static SettingButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingButton), new FrameworkPropertyMetadata(typeof(SettingButton)));
        }
        protected override void OnClick()
        {
            base.OnClick();
            // The menu is enabled and anchored to this button before IsOpen is set, so it opens
            // already placed below the button.
            ContextMenu.IsEnabled = true;
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            this.ContextMenu.IsOpen = true;
        }
    }
}
