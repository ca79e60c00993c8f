/*
 * Binding converter that turns an integer into true when it is 6 or more and back into 6 for true
 * or 0 for false, so 9 returns as 6.
 */
using System.Globalization;

namespace CallaRen.Converter {
    public class IntToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            return (int)value >= 6;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return (bool)value ? 6 : 0;
        }
    }
}
