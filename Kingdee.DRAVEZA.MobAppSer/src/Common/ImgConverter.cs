/*
 * Turns a bound file name into a frozen BitmapImage loaded from the Images folder under
 * WebAPICommon.SYS_PATH, for use in WPF bindings. Convert returns null when the value is null or
 * when no file exists at the built path, so the target shows nothing. ConvertBack always returns
 * null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Globalization;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.IO;
using System.Windows.Media.Imaging;

namespace Kingdee.DRAVEZA.MobAppSer.Common
{
    /// <summary>
    /// Colrt公共类
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ImgConverter : IValueConverter
    {
        #region 由源到目标
        /// <summary>
        /// 由源到目标
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // The path is built by plain concatenation, so a value of "a.png" becomes SYS_PATH +
            // "\Images\a.png"; the same string is used again for the Uri below.
            if (!System.IO.File.Exists(WebAPICommon.SYS_PATH + "\\Images\\" + value.ToString()))
                return null;

            
            BitmapImage bi = new BitmapImage();
            // Any exception thrown while loading is caught and ignored, and execution continues to
            // the return below.
            try
            {
                bi.BeginInit();
                bi.UriSource = new Uri(WebAPICommon.SYS_PATH + "\\Images\\" + value.ToString());
                bi.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                bi.Freeze();
            }
            catch
            {

            }
            // Reached both after a successful load and after a caught load exception.
            return bi;
        
        }
        #endregion

        /// <summary>
        /// 由目标到源(此方法不做)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 由目标到源(此方法不做)
            return null;
        }
    }

    
}
