using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fendenia.Utils.Converters
{
    /// <summary>
    /// true becomes false and the other way round; a value that is not a bool counts as false.
    /// </summary>
    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
