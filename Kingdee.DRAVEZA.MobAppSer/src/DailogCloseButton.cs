/*
 * Acts as a title-bar close button: the window named MainWindow is only hidden from view and the
 * taskbar. Any other window returns its owner to full opacity and focus before being closed.
 */
using System.Windows;
using System.Windows.Shell;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 定制的的自定义关闭按钮------标题右上角的按钮
    /// </summary>
    public class DailogCloseButton : CaptionButton
    {
        static DailogCloseButton()
        {
            // Points the default style key at this type, so the theme supplies this button's own
            // style instead of the base caption button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DailogCloseButton), new FrameworkPropertyMetadata(typeof(DailogCloseButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();

            Window window = Window.GetWindow(this);
            if (window.Name == "MainWindow")
            {
                window.ShowInTaskbar = false;
                window.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (window.Owner != null)
                {
                    window.Owner.Opacity = 1;
                    window.Owner.Activate();
                }
                SystemCommands.CloseWindow(window);
            }            
        }
    }
}
