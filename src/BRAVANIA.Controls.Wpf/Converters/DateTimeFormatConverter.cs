/*
 * For multi-bindings, formats the first bound value as DateTime text, using a format string bound
 * as the second value if one is given.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf.Converters;

public sealed class DateTimeFormatConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // A missing or non-DateTime first value yields empty text instead of an error.
        if (values.Length == 0 || values[0] is not DateTime value)
        {
            return string.Empty;
        }

        var format = values.Length > 1 && values[1] is string textFormat && !string.IsNullOrWhiteSpace(textFormat)
            ? textFormat
            : "HH:mm:ss.fff";

        // With no usable format the output looks like 14:05:09.042; the binding's culture is
        // applied in either case.
        return value.ToString(format, culture);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
