// Stand-in for the MVVM toolkit's enum converter: readable names of enum values, in code and in bindings.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters
{
    public class EnumLocalizationConverter : IValueConverter
    {
        /// <summary>
        /// "ReferenceGain" gives "Reference Gain", "Aspire512" "Aspire 512"; with parameter "short" the upper-case
        /// name ("HIT").
        /// </summary>
        public static string Convert(Enum value, string parameter = null)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string name = value.ToString();
            if (parameter == "short")
            {
                return name.ToUpperInvariant();
            }
            name = Regex.Replace(name.Replace('_', ' '),
                "(?<=[a-z])(?=[A-Z0-9])|(?<=[0-9])(?=[A-Za-z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return Regex.Replace(name, " +", " ").Trim();
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum enumValue ? Convert(enumValue, parameter as string) : value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
