/*
 * Extends a tab item with two string dependency properties, ImageSource and ImageSourceSel, each
 * starting as an empty string. Each property is read and written through a static Get/Set pair
 * that takes any DependencyObject, in the style of attached-property accessors, not through
 * instance properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ImageTabItem : TabItem
    {
        public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register("ImageSource",
        typeof(string), typeof(ImageTabItem), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnImageSourcePropertyChanged)));

        /// <summary>
        /// Casts the stored value to string; an element that never had it set returns the
        /// registered empty-string default.
        /// </summary>
        public static string GetImageSource(DependencyObject dp)
        {
            return (string)dp.GetValue(ImageSourceProperty);
        }

        public static void SetImageSource(DependencyObject dp, string value)
        {
            dp.SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty ImageSourceSelProperty =
        DependencyProperty.Register("ImageSourceSel",
        typeof(string), typeof(ImageTabItem), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnImageSourceSelPropertyChanged)));

        /// <summary>
        /// Works like GetImageSource, but for the second property, which is stored separately and
        /// has its own empty-string default.
        /// </summary>
        public static string GetImageSourceSel(DependencyObject dp)
        {
            return (string)dp.GetValue(ImageSourceSelProperty);
        }

        public static void SetImageSourceSel(DependencyObject dp, string value)
        {
            dp.SetValue(ImageSourceSelProperty, value);
        }

        private static void OnImageSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnImageSourceSelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
