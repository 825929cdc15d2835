/*
 * Turns a value into display text, blanking zeros and unset dates and applying an optional
 * composite format string passed as the parameter.
 */
using System;

namespace Vellanex.DDEServer
{
    public class FormattingConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Decimal temp;
            // The passed culture is ignored; formatting always uses the current culture.
            culture = System.Globalization.CultureInfo.CurrentCulture;
            // Anything whose text parses as a decimal zero, such as 0 or "0.00", becomes empty
            // before any formatting.
            if (value != null)
                if (Decimal.TryParse(value.ToString(), out temp))
                    if (temp == Decimal.Zero)
                        return String.Empty;
            if (value is DateTime)
            {
                var date = (DateTime)value;
                if (date == DateTime.MinValue)
                {
                    return "";
                }
            }

            string toFormat = parameter as string;
            if (toFormat != null)
            {
                // With parameter "{0:N2}", 1234.5 becomes "1,234.50" under an English (US)
                // culture.
                return String.Format(culture, toFormat, value);
            }
            return value?.ToString() ?? String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
