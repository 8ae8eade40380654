/*
 * Shows an element when the bound value is null and collapses it otherwise; the parameter
 * "Invert", in any letter case, swaps this so the element shows only for non-null values.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf.Converters;

[ValueConversion(typeof(object), typeof(Visibility))]
public sealed class NullToVisibilityConverter : IValueConverter
{
    public static readonly NullToVisibilityConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isNull = value is null;
        var invert = string.Equals(parameter as string, "Invert", StringComparison.OrdinalIgnoreCase);
        var isVisible = invert ? !isNull : isNull;
        // Collapsed, unlike Hidden, also frees the element's layout space.
        return isVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
