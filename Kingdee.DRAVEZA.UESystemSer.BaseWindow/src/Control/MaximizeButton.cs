/*
 * A caption button that, after the base click handling, switches the window it sits in between
 * maximized and normal state. The static constructor points the default style key at this type so
 * that its own theme style is applied.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    public class MaximizeButton : CaptionButton
    {
        static MaximizeButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaximizeButton), new FrameworkPropertyMetadata(typeof(MaximizeButton)));
        }
        protected override void OnClick()
        {
            base.OnClick();
            // 已最大化时还原，否则最大化
            Window win = Window.GetWindow(this);
            if (win.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(win);
            }
            else
            {
                SystemCommands.MaximizeWindow(win);
            }
        }
    }
}
