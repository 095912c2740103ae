/*
 * Handles CD key entry for activation. Four text boxes each take a four-character group, and focus
 * moves on by itself as a box fills. A paste command splits clipboard text across the boxes.
 * Messenger notifications close the window, toggle its loading indicator, or close it and trigger
 * a re-login. Each notification handler runs through Dispatcher.Invoke, so the window's UI is
 * touched on its own thread whichever thread sends the message.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
    using Kingdee.DRAVEZA.MobAppSer.ViewModel;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// PlatformActiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlatformActiveWindow : ChromeWindowEx
    {
        public PlatformActiveWindow()
        {
            // The main window opens this as its activation window (OPEN_PLATFORMACTIVE), with
            // ServiceActiveViewModel as its view model.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ServiceActiveViewModel>();
            // SimpleIoc hands back its cached default instance, so each opening of this window
            // shares the same view model. It is set before InitializeComponent, so the XAML
            // bindings find it.
            DataContext = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ServiceActiveViewModel>();
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
        }

        private void CanPasteCommand(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Paste is always allowed. Leaving Handled false lets the CanExecute event keep
            // routing to other handlers.
            e.Handled = false;
            e.CanExecute = true;
        }

        private void FirPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            object getDateForPaste = Clipboard.GetData(DataFormats.Text);
            // Non-text clipboard content yields null or a non-string, and the paste is then
            // silently ignored.
            if (getDateForPaste is string)
                SetPasteCDKeys(getDateForPaste.ToString());
        }

        /// <summary>
        /// 粘贴CDKey
        /// </summary>
        /// <param name="cdKey"></param>
        private void SetPasteCDKeys(string cdKey)
        {
            // A 19-character key is expected as four groups joined by three dashes. For example,
            // "abcd-efgh-ijkl-mnop" fills ABCD, EFGH, IJKL and MNOP; a split into any count other
            // than four is rejected with a message.
            if (cdKey.ToString().Length == 19)
            {
                string[] keyGroupArray = cdKey.Split('-');

                int keyGroupCount = keyGroupArray.Length;

                if (keyGroupCount != 4)
                    GUtility.ShowOKMessage("非法的CDKey粘贴无效！");
                else
                {
                    this.txtCDKeyFir.Text = keyGroupArray[0].ToUpper();
                    this.txtCDKeySec.Text = keyGroupArray[1].ToUpper();
                    this.txtCDKeyThi.Text = keyGroupArray[2].ToUpper();
                    this.txtCDKeyFor.Text = keyGroupArray[3].ToUpper();
                }
            }
            else if (cdKey.ToString().Length == 16)
            {
                // A 16-character key without dashes is cut into four-character slices by position,
                // and it keeps the letter case it was pasted with.
                this.txtCDKeyFir.Text = cdKey.Substring(0, 4);
                this.txtCDKeySec.Text = cdKey.Substring(4, 4);
                this.txtCDKeyThi.Text = cdKey.Substring(8, 4);
                this.txtCDKeyFor.Text = cdKey.Substring(12, 4);
            }
            else if (cdKey.ToString().Length == 4)
            {
                // Four characters fill only the first box and leave the other three unchanged.
                this.txtCDKeyFir.Text = cdKey;
            }
            else
            {
                // Any other length shows the message and leaves every box unchanged.
                GUtility.ShowOKMessage("非法的CDKey粘贴无效！");
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        private object OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "ACTIVEPLATFORM_CANCEL":
                    // Invoke runs the lambda synchronously on the UI thread; the lambda ignores
                    // its empty string argument.
                    this.Dispatcher.Invoke(new Action<string>((inMsg) => this.Close()), "");
                    break;
                case "CLOSE_ACTIVEPLATFORM":
                    this.Dispatcher.Invoke(new Action<string>((inMsg) =>
                    {
                        // The window closes first. Then all services stop, and a re-login is
                        // requested before the main window is asked to close.
                        Close();
                        AppGUtility.StopAllServices();
                        ViewModelHelper.SendOpMessage("OPEN_RELOGIN");
                        ViewModelHelper.SendOpMessage("CLOSE_MAIN");
                    }
                    ), "");
                    break;
                // Both the explicit show and hide notifications and the product-activation begin
                // and finish notifications drive the same loading indicator.
                case "SHOW_ACTIVE_LOADING":
                case "PRODUCT_ACTIVE_BEGIN":
                    this.Dispatcher.Invoke(new Action<string>((inMsg) => this.LoadingVisi = Visibility.Visible), "");
                    break;
                case "HIDE_ACTIVE_LOADING":
                case "PRODUCT_ACTIVE_FINISH":
                    this.Dispatcher.Invoke(new Action<string>((inMsg) => this.LoadingVisi = Visibility.Collapsed), "");
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// 转到下一输入框
        /// </summary>
        /// <param name="inputTxt"></param>
        /// <param name="selectText"></param>
        /// <param name="e"></param>
        private void DoNextTxt(string inputTxt, string selectText, KeyEventArgs e)
        {
            // Focus moves only when nothing is selected and the box holds exactly four characters.
            // Typing a fourth character moves on, but pressing a key while a full box is selected
            // keeps focus in place.
            if (selectText.Trim().Length == 0 && inputTxt.Length == 4)
            {
                var uiElement = e.OriginalSource as UIElement;
                // Focus moves from the control that raised the key event to the next one in tab
                // order.
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// cdkey 内容改变事件
        /// 说明 ： 1.每个框框只能输入四个字符。
        ///         2.输入一个框框4个字符后自动转到下一个输入框。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCDKey_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // This handler expects TextBox senders. Only the first three boxes advance, because
            // the fourth has no CD-key box after it.
            switch (txt.Name)
            {
                case "txtCDKeyFir":
                    DoNextTxt(this.txtCDKeyFir.Text, this.txtCDKeyFir.SelectedText, e);
                    
                    break;
                case "txtCDKeySec":
                    DoNextTxt(this.txtCDKeySec.Text, this.txtCDKeySec.SelectedText, e);
                    break;
                case "txtCDKeyThi":
                    DoNextTxt(this.txtCDKeyThi.Text, this.txtCDKeyThi.SelectedText, e);
                    break;
                default:
                    break;
            }
        }
    }
}
