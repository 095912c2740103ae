/*
 * A caption button that registers its own default style key and, after the base click handling,
 * minimizes the window that contains it through SystemCommands.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    public class MinimizeButton : CaptionButton
    {
        static MinimizeButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizeButton), new FrameworkPropertyMetadata(typeof(MinimizeButton)));
        }
        protected override void OnClick()
        {
            base.OnClick();
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }
    }

}
