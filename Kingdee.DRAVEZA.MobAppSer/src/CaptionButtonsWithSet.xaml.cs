/*
 * Minimize and close caption buttons act on whichever window hosts this control, found at click
 * time through Window.GetWindow. Once loaded, the control hides its minimize button if that host
 * is a tool window.
 */
using System.Windows.Shell;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class CaptionButtonsWithSet : UserControl
    {
        public CaptionButtonsWithSet()
        {
            this.InitializeComponent();
        }

        private void SpecialMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }

        private void SpecialCloseButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }

        private void CaptionButtonsWithSet_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // A control not yet placed in any window yields null here, so the minimize button
            // stays visible.
            bool flag = window != null && window.WindowStyle == WindowStyle.ToolWindow;
            if (flag)
            {
                this.minimizeButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}
