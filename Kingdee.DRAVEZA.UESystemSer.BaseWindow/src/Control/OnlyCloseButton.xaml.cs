/*
 * Code-behind for a caption control with a single button, whose click closes the window that hosts
 * this control.
 */
using System.Windows.Controls;
using System.Windows;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
{
    /// <summary>
    /// OnlyCloseButton.xaml 的交互逻辑
    /// </summary>
    public partial class OnlyCloseButton : UserControl
    {
        public OnlyCloseButton()
        {
            this.InitializeComponent();
        }

        private void SpecialCloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(System.Windows.Window.GetWindow(this));
        }
    }
}
