/*
 * User control holding one close button whose click handler closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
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

        #region 事件

        /// <summary>
        /// The window is looked up at click time, so the control closes whatever window currently
        /// hosts it.
        /// </summary>
        private void SpecialCloseButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }

        #endregion
    }
}
