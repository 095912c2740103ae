/*
 * Shows a modal, styled message dialog and reports which button closed it. The public static Show
 * helpers pick the buttons, icon and default result, and the private Show runs on the application
 * dispatcher, builds the window and blocks in ShowDialog. The dialog ends when a click writes that
 * button's Tag result into MessageBoxResult. The constructor fills the named XAML elements, so its
 * steps must follow InitializeComponent: buttons, icon, shortened message, layout options and an
 * optional details link. While the dialog is active its owner window is dimmed, and its opacity is
 * restored when the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window, INotifyPropertyChanged
    {
        #region 静态属性

        /// <summary>
        /// Styles are static, so each resource lookup runs once per process. The first instance
        /// that needs a style fills the field and every later dialog reuses it. This one is used
        /// only by the details link.
        /// </summary>
        private static Style HyperlinkLikeButton;
        /// <summary>
        /// Shared by the OK and Yes buttons.
        /// </summary>
        private static Style MsgBoxConfirmButtonStyle;
        /// <summary>
        /// Shared by the Cancel and No buttons, which are both built by CreateButton.
        /// </summary>
        private static Style MsgBoxCancelButtonStyle;

        #endregion

        #region '构造函数'

        /// <summary>
        /// Set only when ShowDetailButton receives a non-empty string, and empty otherwise.
        /// DetailButton_Click checks it before opening the panel.
        /// </summary>
        private String m_details = string.Empty;

        /// <summary>
        /// 提示框
        /// </summary>
        /// <param name="message">主消息</param>
        /// <param name="details">详细信息</param>
        /// <param name="button">底部的按钮</param>
        /// <param name="icon">左侧图片</param>
        /// <param name="defaultResult">回车或ESC决定的结果</param>
        /// <param name="options">提示框样式选项</param>
        public MyMessageBox(string message, string details, MessageBoxButton button, MyMessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // Must run first, because it creates MessageText, ButtonsPanel, ImagePlaceholder and
            // the detail elements that every later step writes to.
            InitializeComponent();

            //设置父窗体
            if (GUtility.MsgBoxOwner != null)
            {
                this.Owner = GUtility.MsgBoxOwner;
            }
            // Without an owner the dialog centers on screen; with one, the startup location is
            // left as it is.
            if (this.Owner == null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            //创建按钮
            this.CreateButtons(button, defaultResult);

            //创建图标
            this.CreateImage(icon);

            //设置消息内容
            if (message.Length > 150)
            {
                // Messages over 150 characters are cut. A 200-character message becomes its first
                // 150 characters plus a carriage return and six dots, and the remaining 50 are not
                // kept. message must be non-null because its Length is read.
                message = message.Substring(0, 150) + "\r......";
            }
            MessageText.Text = message;

            //设置选项
            this.ApplyOptions(options);

            //详细按钮
            this.ShowDetailButton(details);
        }

        #endregion

        #region ShowDetailButton

        /// <summary>
        /// Runs on every activation, not only the first, so the owner is set to 40% opacity again
        /// whenever the dialog regains focus.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (this.Owner != null)
            {
                this.Owner.Opacity = 0.4;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Restores full opacity on any close, whether it comes from a result button or from
            // the window frame.
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1.0;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Adds the link only for non-empty details. With null or an empty string no link appears
        /// and m_details stays empty.
        /// </summary>
        private void ShowDetailButton(String details)
        {
            if (!String.IsNullOrEmpty(details))
            {
                this.m_details = details;

                Button detailbutton = new Button()
                {
                    Name = "DetailButton",
                    Content = "详情",
                    FontSize = 12,
                    Margin = new Thickness(10, 10, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right
                };
                // Lazy one-time lookup; later dialogs with details reuse the cached style.
                if (HyperlinkLikeButton == null)
                {
                    object detail = this.FindResource("HyperlinkLikeButton");
                    if (detail != null)
                        HyperlinkLikeButton = (Style)detail;
                }
                detailbutton.Style = HyperlinkLikeButton;
                detailbutton.Height = 28;
                detailbutton.Click += new RoutedEventHandler(DetailButton_Click);
                ButtonsPanel.Children.Add(detailbutton);
            }
        }

        /// <summary>
        /// Toggles the details panel. A visible panel collapses, and a collapsed one shows
        /// m_details, which is copied into DetailText each time it opens.
        /// </summary>
        private void DetailButton_Click(object sender, RoutedEventArgs e)
        {
            if (DetailPanel.Visibility == Visibility.Visible)
            {
                DetailPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (!String.IsNullOrEmpty(this.m_details))
                {
                    DetailPanel.Visibility = Visibility.Visible;
                    DetailText.Text = this.m_details;
                }
            }

        }

        #endregion

        #region MessageBoxResult

        /// <summary>
        /// 点击按钮返回的结果
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; set; }

        #endregion

        #region Button

        /// <summary>
        /// 创建底部按钮
        /// </summary>
        /// <param name="button"></param>
        private void CreateButtons(MessageBoxButton button, MessageBoxResult defaultResult)
        {
            // Buttons are added in this order: OK; OK and Cancel; Yes, No and Cancel; Yes and No.
            // Each factory compares defaultResult with its own result, so only the button whose
            // result equals defaultResult becomes IsDefault and Enter triggers it. A defaultResult
            // matching no created button leaves none default. Any other value throws.
            switch (button)
            {
                case MessageBoxButton.OK:
                    ButtonsPanel.Children.Add(this.CreateOkButton(defaultResult));
                    break;

                case MessageBoxButton.OKCancel:
                    ButtonsPanel.Children.Add(this.CreateOkButton(defaultResult));
                    ButtonsPanel.Children.Add(this.CreateCancelButton(defaultResult));
                    break;

                case MessageBoxButton.YesNoCancel:
                    ButtonsPanel.Children.Add(this.CreateYesButton(defaultResult));
                    ButtonsPanel.Children.Add(this.CreateNoButton(defaultResult));
                    ButtonsPanel.Children.Add(this.CreateCancelButton(defaultResult));
                    break;

                case MessageBoxButton.YesNo:
                    ButtonsPanel.Children.Add(this.CreateYesButton(defaultResult));
                    ButtonsPanel.Children.Add(this.CreateNoButton(defaultResult));
                    break;

                default:
                    throw new ArgumentOutOfRangeException("button");
            }
        }

        /// <summary>
        /// 创建OK按钮
        /// </summary>
        /// <param name="defaultResult"></param>
        /// <returns></returns>
        private Button CreateOkButton(MessageBoxResult defaultResult)
        {
            // Tag carries the result that ButtonClick writes back. IsDefault is true only when the
            // caller's default is OK.
            Button okButton = new Button()
            {
                Name = "okButton",
                Content = "确定",
                IsDefault = defaultResult == MessageBoxResult.OK,
                Tag = MessageBoxResult.OK
            };
            // Same cached style as the Yes button; whichever of the two is created first performs
            // the lookup.
            if (MsgBoxConfirmButtonStyle == null)
            {
                object okStyle = this.FindResource("MainButtonStyle");
                if (okStyle != null)
                    MsgBoxConfirmButtonStyle = (Style)okStyle;
            }
            okButton.Style = MsgBoxConfirmButtonStyle;
            okButton.Click += ButtonClick;
            return okButton;
        }

        /// <summary>
        /// 创建Cancel按钮
        /// </summary>
        /// <param name="defaultResult"></param>
        /// <returns></returns>
        private Button CreateCancelButton(MessageBoxResult defaultResult) => this.CreateButton("cancelButton", "取消", defaultResult == MessageBoxResult.Cancel, true, MessageBoxResult.Cancel);

        /// <summary>
        /// 创建Yes按钮
        /// </summary>
        /// <param name="defaultResult"></param>
        /// <returns></returns>
        private Button CreateYesButton(MessageBoxResult defaultResult)
        {
            // Mirrors the OK button, with Yes as both the Tag result and the value that makes it
            // the Enter default.
            Button yesButton = new Button()
            {
                Name = "yesButton",
                Content = "是",
                IsDefault = defaultResult == MessageBoxResult.Yes,
                Tag = MessageBoxResult.Yes
            };
            if (MsgBoxConfirmButtonStyle == null)
            {
                object yesStyle = this.FindResource("MainButtonStyle");
                if (yesStyle != null)
                    MsgBoxConfirmButtonStyle = (Style)yesStyle;
            }
            yesButton.Style = MsgBoxConfirmButtonStyle;
            yesButton.Click += ButtonClick;
            return yesButton;
        }

        /// <summary>
        /// 创建No按钮
        /// </summary>
        /// <param name="defaultResult"></param>
        /// <returns></returns>
        private Button CreateNoButton(MessageBoxResult defaultResult) => this.CreateButton("noButton", "否", defaultResult == MessageBoxResult.No, false, MessageBoxResult.No);

        /// <summary>
        /// Shared builder for the secondary buttons. Cancel passes isCancel true, so Esc closes the
        /// dialog with Cancel; No passes false and does not respond to Esc. Both get
        /// LessButtonStyle and a 20-unit left margin that spaces them from the button before.
        /// </summary>
        private Button CreateButton(string name, string content, bool isDefault, bool isCancel, MessageBoxResult value)
        {
            Button noButton = new Button()
            {
                Name = name,
                Content = content,
                IsDefault = isDefault,
                IsCancel = isCancel,
                Tag = value
            };
            if (MsgBoxCancelButtonStyle == null)
            {
                object noStyle = this.FindResource("LessButtonStyle");
                if (noStyle != null)
                    MsgBoxCancelButtonStyle = (Style)noStyle;
            }
            noButton.Style = MsgBoxCancelButtonStyle;
            noButton.Margin = new Thickness(20, 0, 0, 0);
            noButton.Click += this.ButtonClick;
            return noButton;
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // Every factory stores a MessageBoxResult in Tag, so the cast holds for each button
            // wired to this handler. Closing the window any other way leaves the property at its
            // enum default, MessageBoxResult.None (value 0).
            this.MessageBoxResult = (MessageBoxResult)(sender as Button).Tag;
            this.Close();
        }

        #endregion

        #region Options

        /// <summary>
        /// 应用选项
        /// </summary>
        /// <param name="options"></param>
        private void ApplyOptions(MessageBoxOptions options)
        {
            // Flags are tested bit by bit, so RightAlign and RtlReading can be combined; other
            // MessageBoxOptions values are ignored. RightAlign affects only MessageText, while
            // RtlReading mirrors the whole window.
            if ((options & MessageBoxOptions.RightAlign) == MessageBoxOptions.RightAlign)
            {
                MessageText.TextAlignment = TextAlignment.Right;
            }

            if ((options & MessageBoxOptions.RtlReading) == MessageBoxOptions.RtlReading)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        #endregion

        #region Icon

        /// <summary>
        /// 创建图标
        /// </summary>
        /// <param name="icon"></param>
        private void CreateImage(MyMessageBoxImage icon)
        {
            // Question reuses the information picture, and Error shares the warning picture. None
            // collapses the placeholder so it takes no layout space. Undefined enum values throw.
            switch (icon)
            {
                case MyMessageBoxImage.Success:
                    this.ImagePlaceholder.Source = new BitmapImage(new Uri(@"/Themes/SrcImages/ok.png", UriKind.Relative));
                    break;

                case MyMessageBoxImage.None:
                    this.ImagePlaceholder.Visibility = Visibility.Collapsed;
                    break;

                case MyMessageBoxImage.Information:
                    this.ImagePlaceholder.Source = new BitmapImage(new Uri(@"/Themes/SrcImages/information.png", UriKind.Relative));
                    break;

                case MyMessageBoxImage.Question:
                    this.ImagePlaceholder.Source = new BitmapImage(new Uri(@"/Themes/SrcImages/information.png", UriKind.Relative));
                    break;

                case MyMessageBoxImage.Error:
                case MyMessageBoxImage.Warning:
                    this.ImagePlaceholder.Source = new BitmapImage(new Uri(@"/Themes/SrcImages/warning.png", UriKind.Relative));
                    break;

                default:
                    throw new ArgumentOutOfRangeException("icon");
            }
        }

        #endregion

        #region Event

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 鼠标拖动 
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, so right or middle clicks are filtered
            // out before it is called.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 加载完成后动态调整窗口高度
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting this after load lets the height follow the message, icon, buttons and any
            // opened details, while the width stays as set.
            this.SizeToContent = SizeToContent.Height;
        }

        #endregion

        #region ShowSuccess

        public static MessageBoxResult ShowSuccess(string message)
        {
            // Single OK button with the success icon and no details; Enter answers OK.
            return Show(message, "", MessageBoxButton.OK, MyMessageBoxImage.Success, MessageBoxResult.OK, MessageBoxOptions.None);
        }

        #endregion

        #region ShowInformation

        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="details"></param>
        /// <param name="showCancel">显示取消</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowInformation(string message, string details = "", bool showCancel = false, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // With showCancel false only OK appears; true adds Cancel, which also answers Esc. OK
            // is the Enter default either way.
            return Show(message, details, showCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MyMessageBoxImage.Information, MessageBoxResult.OK, options);
        }

        #endregion

        #region ShowQuestion

        /// <summary>
        /// 显示提问信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="details"></param>
        /// <param name="showCancel">显示取消</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowQuestion(string message, string details = "", bool showCancel = false, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Yes and No, plus Cancel when showCancel is true. Yes is the Enter default, so
            // pressing Enter answers Yes.
            return Show(message, details, showCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo, MyMessageBoxImage.Question, MessageBoxResult.Yes, options);
        }

        #endregion

        #region ShowWarning

        /// <summary>
        /// 显示警告信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="details"></param>
        /// <param name="showCancel">显示取消</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowWarning(string message, string details = "", bool showCancel = false, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Same buttons and default as ShowInformation; only the icon differs.
            return Show(message, details, showCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MyMessageBoxImage.Warning, MessageBoxResult.OK, options);
        }

        #endregion

        #region ShowError

        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="details"></param>
        /// <param name="showCancel">显示取消</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowError(string message, string details = "", bool showCancel = false, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // The Error icon maps to the same picture as warnings in CreateImage, so only the
            // caller's text tells the two apart.
            return Show(message, details, showCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MyMessageBoxImage.Error, MessageBoxResult.OK, options);
        }

        #endregion

        #region Show

        /// <summary>
        /// 显示消息提示框
        /// </summary>
        /// <param name="message">主消息</param>
        /// <param name="details">详细信息</param>
        /// <param name="button">底部的按钮</param>
        /// <param name="icon">左侧图片</param>
        /// <param name="defaultResult">回车或ESC决定的结果</param>
        /// <param name="options">提示框样式选项</param>
        /// <returns>点击按钮返回的结果，未点击按钮时为None</returns>
        private static MessageBoxResult Show(string message, string details = "", MessageBoxButton button = MessageBoxButton.OK, MyMessageBoxImage icon = MyMessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {

            //避免跨线程调用异常
            object valueResult = System.Windows.Application.Current.Dispatcher.Invoke(
                new Func<MessageBoxResult>(() =>
                {
                    // Dispatcher.Invoke runs this lambda on the UI thread and blocks the calling
                    // thread until it returns. Any thread can call the helpers and wait for the
                    // answer, as long as Application.Current exists.
                    MyMessageBox box = new MyMessageBox(message, details, button, icon, defaultResult, options);
                    // Blocks until the window closes. By then ButtonClick has set the result, or
                    // it is still None.
                    box.ShowDialog();
                    return box.MessageBoxResult;
                })
            );

            //处理返回的null
            if (!(valueResult is MessageBoxResult))
            {
                // Invoke returns object, so a null or non-MessageBoxResult value is mapped to None
                // and callers always get a defined result.
                return MessageBoxResult.None;
            }

            return (MessageBoxResult)valueResult;
        }

        #endregion

        #region MyMessageBoxImage

        /// <summary>
        /// 对话框消息类型
        /// </summary>
        public enum MyMessageBoxImage
        {
            /// <summary>
            /// The enum's zero value, so an unset MyMessageBoxImage collapses the icon area.
            /// </summary>
            None,

            /// <summary>
            /// 错误
            /// </summary>
            Error,

            /// <summary>
            /// 成功
            /// </summary>
            Success,

            /// <summary>
            /// 提问
            /// </summary>
            Question,

            /// <summary>
            /// 警告
            /// </summary>
            Warning,

            /// <summary>
            /// 提示消息
            /// </summary>
            Information
        }

        #endregion
    }
}
