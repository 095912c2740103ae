/*
 * Code-behind for a loading indicator user control whose content comes entirely from its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    /// <summary>
    /// LoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            this.InitializeComponent();
        }
    }
}
