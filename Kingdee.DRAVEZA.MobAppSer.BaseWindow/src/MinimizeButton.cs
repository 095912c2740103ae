/*
 * Caption button that minimizes whichever window contains it, after the base click handling runs.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    public class MinimizeButton : CaptionButton
    {
        static MinimizeButton()
        {
            // Makes the theme style keyed by MinimizeButton this control's default look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizeButton), new FrameworkPropertyMetadata(typeof(MinimizeButton)));
        }

        #region 重写方法

        protected override void OnClick()
        {
            base.OnClick();

            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }

        #endregion
    }
}
