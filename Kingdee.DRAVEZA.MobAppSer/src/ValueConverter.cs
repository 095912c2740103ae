/*
 * Provides two WPF value converters for XAML bindings. ComValueConverter picks its output by the
 * binding target's type name, turning a file name into an image from the application's Images
 * folder, a true/false value into Visible or Collapsed, and a code string into a brush.
 * ListViewItemBGConverter turns a true/false value into one of two near-white background brushes.
 * Both return null from ConvertBack, so they serve only source-to-target bindings.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 值转换器（单值转换）
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ComValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Matches the simple type name only, so a target of any other type, such as string or
            // double, gets null.
            switch (targetType.Name)
            {
                case "ImageSource":
                    return ConvertImage(value);
                case "Visibility":
                    return ConvertBool(value);
                case "Brush":
                    return ConvertColor(value);
                default:
                    return null;
            }
        }

        private object ConvertImage(object value)
        {
            if (value == null) { return null; }
            // Example: value "a.png" becomes SYS_PATH followed by "\Images\a.png".
            string path = WebAPICommon.SYS_PATH + "\\Images\\" + value.ToString();
            // A missing file yields null rather than an exception, leaving the image empty.
            if (!File.Exists(path)) { return null; }
            BitmapImage bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
            }
            catch { }
            return bitmap;
        }

        private object ConvertBool(object value)
        {
            // Case-insensitive: a bool true gives "True", upper-cased to "TRUE", so Visible;
            // false, null or any other text gives Collapsed.
            if (value != null && value.ToString().ToUpper() == "TRUE")
                return System.Windows.Visibility.Visible;
            return System.Windows.Visibility.Collapsed;
        }

        private object ConvertColor(object value)
        {
            // Null yields no brush; any other value is matched by its text.
            if (value == null) { return null; }
            //http://www.html-color-codes.com/chart.php
            switch (value.ToString())
            {
                case "0":
                    BrushConverter converter0 = new BrushConverter();
                    return (Brush)converter0.ConvertFromString("#FFFF991C");//高级版颜色FFFF991C
                case "1":
                    return Brushes.Blue;
                case "2":
                    BrushConverter converter2 = new BrushConverter();
                    return (Brush)converter2.ConvertFromString("#FF2DBE91");//团队版颜色FF2DBE91
                // "3" and every unrecognised code, such as "4" or "", fall through to orange.
                case "3":
                default:
                    return Brushes.Orange;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// 值转换器（单值转换）
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ListViewItemBGConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string txt = targetType.Name;
            if (txt == "Brush")
            {
                return ConvertColor(value);
            }
            else
                return null;
        }

        private object ConvertColor(object value)
        {
            if (value == null) { return null; }
            //http://www.html-color-codes.com/chart.php
            BrushConverter converter0 = new BrushConverter();
            // Lower-casing lets a bool or "TRUE" text match; "true" gives pure white, while
            // "false" and any other text give the slightly grey #FFFAFAFA.
            switch (value.ToString().ToLower())
            {
                case "false":
                    return converter0.ConvertFromString("#FFFAFAFA");
                case "true":
                    return converter0.ConvertFromString("#FFFFFFFF");
                default:
                    return converter0.ConvertFromString("#FFFAFAFA");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
