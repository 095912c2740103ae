/*
 * Code-behind for the loading indicator control; it only loads its XAML markup and adds no
 * behaviour.
 */
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow.Control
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
