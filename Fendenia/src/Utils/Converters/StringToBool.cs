using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fendenia.Utils.Converters
{
    /// <summary>
    /// true for a non-empty string, false for null or "".
    /// </summary>
    public class StringToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
