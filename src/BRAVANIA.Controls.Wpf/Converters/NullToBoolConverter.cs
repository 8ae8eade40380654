/*
 * Turns a value into true when it is null, or, with the parameter "Invert", into true when it is
 * not null.
 */
using System.Globalization;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf.Converters;

[ValueConversion(typeof(object), typeof(bool))]
public sealed class NullToBoolConverter : IValueConverter
{
    public static readonly NullToBoolConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isNull = value is null;
        // The parameter match ignores case, so "invert" works too; any other parameter keeps the
        // plain null test.
        return string.Equals(parameter as string, "Invert", StringComparison.OrdinalIgnoreCase) ? !isNull : isNull;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
