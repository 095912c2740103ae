/*
 * CloseButton hides a window named "MainWindow" from view and from the taskbar instead of closing
 * it, and closes any other owning window through SystemCommands. SplitButtonResources exposes a
 * component resource key for a split button style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    public class CloseButton : CaptionButton
    {
        static CloseButton()
        {
            // The theme style keyed on CloseButton is used instead of the base class style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton), new FrameworkPropertyMetadata(typeof(CloseButton)));
        }
        protected override void OnClick()
        {
            base.OnClick();
            Window win = Window.GetWindow(this);

            // Collapsing the window only hides it, so this window object stays alive and can be
            // shown again.
            if (win.Name == "MainWindow")
            {
                win.ShowInTaskbar = false;
                win.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SystemCommands.CloseWindow(win);
            }

        }

    }
    public class SplitButtonResources
    {
        public static ComponentResourceKey VistaSplitButtonStyleKey
        {
            get
            {
                return new ComponentResourceKey(typeof(SplitButtonResources), "VistaSplitButtonStyle");
            }
        }
    }
}
