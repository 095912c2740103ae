/*
 * Caption button that closes its host window, except a window named MainWindow, which is hidden
 * from screen and taskbar rather than closed.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    public class CloseButton : CaptionButton
    {
        static CloseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton), new FrameworkPropertyMetadata(typeof(CloseButton)));
        }

        #region 重写方法

        protected override void OnClick()
        {
            base.OnClick();

            Window win = Window.GetWindow(this);

            // The match on Name is exact; the main window stays open, only collapsed and absent
            // from the taskbar.
            if (win.Name == "MainWindow")
            {
                win.ShowInTaskbar = false;

                win.Visibility = Visibility.Collapsed;
            }
            else
            {
                SystemCommands.CloseWindow(win);
            }
        }

        #endregion
    }
}
