/*
 * Binding converter that hyphenates code strings for display. Ten-character strings become 2-4-4
 * and eight-character strings become 4-4, while other values pass through unchanged.
 */
namespace DravaRen.Helpers
{
    public class ReadableMicroCodeValueConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string result = value as string;
                // "AB12345678" becomes "AB-1234-5678". The result is then 12 long, so the
                // 8-character branch below cannot also apply.
                if (!string.IsNullOrEmpty(result) && result.Length == 10)
                {
                    result = $"{(value as string).Substring(0, 2)}-{(value as string).Substring(2, 4)}-{(value as string).Substring(6, 4)}";
                }

                if (!string.IsNullOrEmpty(result) && result.Length == 8)
                {
                    // "12345678" becomes "1234-5678".
                    result = $"{(value as string).Substring(0, 4)}-{(value as string).Substring(4, 4)}";
                }
                return result;
            }
            catch
            { }
            return value;
        }
        /// <summary>
        /// Returns 1 for true and 0 for false. Any value that is not a bool fails the cast and
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((bool)value == true) ? 1 : 0;
    }
}
