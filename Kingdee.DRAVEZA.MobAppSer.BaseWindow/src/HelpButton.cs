/*
 * Caption button that, when clicked, enables its ContextMenu and opens it directly below itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    public class HelpButton : CaptionButton
    {
        static HelpButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton), new FrameworkPropertyMetadata(typeof(HelpButton)));
        }

        #region 重写方法

        protected override void OnClick()
        {
            base.OnClick();

            ContextMenu.IsEnabled = true;

            // Target and placement are set before IsOpen so the menu opens anchored below this
            // button instead of at the mouse point.
            ContextMenu.PlacementTarget = this;

            ContextMenu.Placement = PlacementMode.Bottom;

            ContextMenu.IsOpen = true;
        }

        #endregion
    }
}
