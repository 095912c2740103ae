/*
 * Turns a value's text into a WPF brush: "0" gives red, "1" blue, "2" green, "3" orange and any
 * other text red. A null value yields null, and ConvertBack always returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Kingdee.DRAVEZA.MobAppSer.Common
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value==null)
                return null;
            // The match is on ToString() text, so an int 2 and the string "2" both give green.
            switch (value.ToString().ToLower())
            {
                case "0":
                    return Brushes.Red;
                case "1":
                    return Brushes.Blue;
                case "2":
                    return Brushes.Green;
                    case "3":
                    return Brushes.Orange;
                    default:
                    return Brushes.Red;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null ;
        }
    }
}
