/*
 * A user control that only builds its markup-defined content and has no behavior of its own.
 */
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            this.InitializeComponent();
        }
    }
}
