/*
 * Binding converter that shows a numeric string with group separators and no decimal places.
 */
namespace DravaRen.Helpers
{
    /// <summary>
    /// 가격 정보
    /// </summary>
    public class ReadablePriceValueConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string outformat = "{0}";
                // Only string input can parse. Parsing and formatting use the current culture, not
                // the culture argument, so "1234567.8" shows as "1,234,568" where commas group
                // digits. Unparsable or non-string input throws, and the original value is
                // returned.
                double curvalue = double.Parse(value as string);
                return string.Format(outformat, curvalue.ToString("N0"));
            }
            catch
            { }
            return value;
        }

        /// <summary>
        /// Maps true to 1 and false to 0. Any non-bool value throws from the cast.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((bool)value == true) ? 1 : 0;
    }
}
