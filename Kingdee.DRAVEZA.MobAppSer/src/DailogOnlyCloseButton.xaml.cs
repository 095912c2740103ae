/*
 * User control whose button closes whatever window hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// DailogOnlyCloseButton.xaml 的交互逻辑
    /// </summary>
    public partial class DailogOnlyCloseButton : UserControl
    {
        public DailogOnlyCloseButton()
        {
            InitializeComponent();
        }

        #region 自定义关闭按钮
        private void SpecialCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the containing window, and CloseWindow closes it, which runs
            // that window's OnClosing override.
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }
        #endregion
    }
}
