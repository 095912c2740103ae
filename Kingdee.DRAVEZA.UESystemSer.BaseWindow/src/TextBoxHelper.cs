/*
 * Attached properties that give a TextBox a watermark and a bindable mirror of its text.
 * DoWatermark paints the hint as a faint italic VisualBrush background while the box is empty and
 * clears the background otherwise. Setting Attach subscribes TextChanged, which refreshes the
 * watermark and copies TextBox.Text into the attached Text property. The private IsUpdating flag
 * is set around that write so OnTextPropertyChanged does not push the same value back into the
 * box. A change to the attached Text from outside instead writes TextBox.Text and then refreshes
 * the watermark.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow
{
    public static class TextBoxHelper
    {
        #region 水印
        public static void SetWatermark(DependencyObject dp, string value)
        {
            dp.SetValue(WatermarkProperty, value);
        }

        public static string GetWatermark(DependencyObject dp)
        {
            return (string)dp.GetValue(WatermarkProperty);
        }

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark",
            typeof(string),
            typeof(TextBoxHelper),
            new PropertyMetadata("测试",
            new PropertyChangedCallback(Watermark)));

        private static void Watermark(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
                return;
            // Null or empty new values are ignored, so clearing Watermark does not remove a hint
            // that is already painted.
            if (e.OldValue != e.NewValue && e.NewValue != null && e.NewValue.ToString().Length > 0)
            {
                DoWatermark(txt, e.NewValue.ToString());
            }
        }
        #endregion

        #region attach 
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static readonly DependencyProperty AttachProperty =
        DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(TextBoxHelper),
        new PropertyMetadata(false, new PropertyChangedCallback(Attach)));

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
                return;
            // The old handler is removed before the new one is added, so going from true to false
            // unsubscribes and going from false to true subscribes once. A new delegate for the
            // same static method compares equal, so -= removes the earlier one.
            if ((bool)e.OldValue)
            {
                txt.TextChanged -= new TextChangedEventHandler(TextChanged);
            }
            if ((bool)e.NewValue)
            {
                txt.TextChanged += new TextChangedEventHandler(TextChanged);
            }
        }
        #endregion

        #region text
        public static string GetText(DependencyObject dp)
        {
            return (string)dp.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject dp, string value)
        {
            dp.SetValue(TextProperty, value);
        }

        public readonly static DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextBoxHelper),
        new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnTextPropertyChanged)));

        /// <summary>
        /// A per-element flag that marks the attached Text as being written from the TextBox
        /// itself.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(TextBoxHelper));

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // The handler is detached while Text is assigned, so that assignment cannot re-enter
            // TextChanged. It is re-added afterwards, which also subscribes it when Attach was
            // never set, and removing it first keeps it from being added twice.
            txt.TextChanged -= new TextChangedEventHandler(TextChanged);
            // When the change came from TextChanged, the box already holds the value, so it is not
            // written back.
            if (!GetIsUpdating(txt))
            {
                txt.Text = (string)e.NewValue;
                DoWatermark(txt, GetWatermark(txt));
            }
            txt.TextChanged += new TextChangedEventHandler(TextChanged);
        }

        /// <summary>
        /// 绑定的text 改变时 DoWatermark
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextChanged(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            DoWatermark(txt, GetWatermark(txt));

            // Example: typing "a" raises TextChanged and clears the watermark. IsUpdating is then
            // set true, so SetText("a") runs OnTextPropertyChanged without rewriting the box, and
            // the flag is reset to false.
            SetIsUpdating(txt, true);
            SetText(txt, txt.Text);
            SetIsUpdating(txt, false);
        }
        #endregion

        /// <summary>
        /// 根据内容设置成水印
        /// </summary>
        /// <param name="DependObject"></param>
        /// <param name="waterText"></param>
        private static void DoWatermark(DependencyObject DependObject, string waterText)
        {
            TextBox txt = DependObject as TextBox;
            //如果文本内容为空，则显示水印
            if (txt.Text.Length == 0 && !string.IsNullOrEmpty(waterText))
            {
                VisualBrush vb = new VisualBrush();
                vb.TileMode = TileMode.None;
                vb.Opacity = 0.3;
                // Stretch None and AlignmentX Left keep the hint at its natural size at the left
                // edge, and Opacity 0.3 makes it faint.
                vb.Stretch = Stretch.None;
                vb.AlignmentX = AlignmentX.Left;
                TextBlock text1 = new TextBlock();
                text1.Text = waterText;
                text1.FontStyle = System.Windows.FontStyles.Italic;
                text1.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei,STSong,SimSun");
                vb.Visual = text1;
                txt.Background = vb;
            }
            //内容不为不时（无论是输入进去的，还是程序赋值上去的），都不显示水印
            else
            {
                // A null Background removes any brush, including one set elsewhere on this
                // TextBox.
                txt.Background = null;

            }
        }
    }
}
