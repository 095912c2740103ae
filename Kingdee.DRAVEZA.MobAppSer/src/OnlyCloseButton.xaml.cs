/*
 * A single close button that closes whichever window contains this control, looking that window up
 * when clicked.
 */
using System.Windows.Shell;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer {
    public partial class OnlyCloseButton : UserControl {
        public OnlyCloseButton() {
            this.InitializeComponent();
        }

        private void SpecialCloseButton_Click(object sender, RoutedEventArgs e) {
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }
    }
}
