/*
 * Code-behind for a caption-button user control. Its click handlers minimize or close whichever
 * window hosts the control. On load, it hides buttons that the host window's settings make
 * meaningless.
 */
using System.Windows.Controls;
using System.Windows;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    /// <summary>
    /// CaptionButtonsWithSet.xaml 的交互逻辑
    /// </summary>
    public partial class CaptionButtonsWithSet : UserControl
    {
        public CaptionButtonsWithSet()
        {
            this.InitializeComponent();
        }

        private void SpecialMinimizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(System.Windows.Window.GetWindow(this));
        }

        private void SpecialCloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(System.Windows.Window.GetWindow(this));
        }

        /// <summary>
        /// This runs on Loaded because GetWindow finds a host only once the control sits inside a
        /// window; if there is none, the buttons keep their XAML visibility.
        /// </summary>
        private void CaptionButtonsWithSet_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Window window = System.Windows.Window.GetWindow(this);
            if (window != null)
            {
                if (window.ResizeMode == System.Windows.ResizeMode.CanMinimize || window.ResizeMode == System.Windows.ResizeMode.NoResize)//不可改变大小 隐藏最大化按钮
                {
                    this.maximizeButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The two checks are independent, so a NoResize ToolWindow hides both the maximize
                // and minimize buttons.
                if (window.WindowStyle == System.Windows.WindowStyle.ToolWindow)//windowStyle="ToolWindow" 隐藏最小化按钮
                {
                    this.minimizeButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

        }
    }
}
