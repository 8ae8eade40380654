/*
 * Converts a bool to Visible or Collapsed and back; the string parameter "Invert", in any case,
 * swaps the mapping in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf.Converters;

/// <summary>
/// bool 到 Visibility 的转换器。
/// 支持反向参数 "Invert"：传入 "Invert" 参数时，bool=true 对应 Collapsed，bool=false 对应 Visible。
/// </summary>
[ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public static readonly BoolToVisibilityConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and non-bool values count as false, so they give Collapsed, or Visible when
        // inverted.
        var flag = value is true;
        if (parameter is string s && s.Equals("Invert", StringComparison.OrdinalIgnoreCase))
        {
            flag = !flag;
        }

        return flag ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Hidden and Collapsed both read back as false before any inversion is applied.
        var visible = value is System.Windows.Visibility v && v == System.Windows.Visibility.Visible;
        return parameter is string s && s.Equals("Invert", StringComparison.OrdinalIgnoreCase)
            ? !visible
            : visible;
    }
}
