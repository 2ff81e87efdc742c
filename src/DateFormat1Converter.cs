/*
 * Formats a bound DateTime as full month name, day without a leading zero and four-digit year;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuariDex
{
    public class DateFormat1Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-DateTime value throws on this cast.
            DateTime _value = (DateTime)value;
            return String.Format("{0:MMMM d, yyyy}", _value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
