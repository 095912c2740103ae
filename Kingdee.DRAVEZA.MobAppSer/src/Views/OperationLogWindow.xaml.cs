/*
 * Registers the OperationLogViewModel with ViewModelLocator before InitializeComponent builds the
 * window's content.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    public partial class OperationLogWindow : ChromeWindowEx
    {
        public OperationLogWindow()
        {
            ViewModelLocator.RegisterModel(ModelType.OperationLogViewModel);
            InitializeComponent();
        }
    }
}
