/*
 * Maps an alarm level, given as an AlarmLevel value or as its name in a string, to an icon name.
 * It then returns the geometry that IconCatalog.GetGeometry gives for that name. MapIconKey does
 * the case-insensitive name matching, and Convert only hands its result to the catalog.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using BRAVANIA.Core.Enums;

namespace BRAVANIA.Controls.Wpf.Converters;

/// <summary>
/// 告警级别到矢量图标的转换器。
/// 输入值可以是 AlarmLevel 枚举，也可以是字符串（如 "Error"/"Warning"/"Info" 等）。
/// 先映射为图标名称（如 "Info"/"Alarm"/"Stop"/"Shield"），
/// 再通过 IconCatalog.GetGeometry 取得几何图形。
/// </summary>
[ValueConversion(typeof(object), typeof(Geometry))]
public sealed class AlarmLevelToIconConverter : IValueConverter
{
    public static readonly AlarmLevelToIconConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return IconCatalog.GetGeometry(MapIconKey(value));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; binding back throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Error and Fatal both map to "Stop" and Critical maps to "Shield". Null, other types and
    /// unknown names fall through to "Alarm", the same icon as Warning.
    /// </summary>
    private static string MapIconKey(object? value)
    {
        var level = NormalizeLevel(value);
        if (level.Equals(nameof(AlarmLevel.Info), StringComparison.OrdinalIgnoreCase))
        {
            return "Info";
        }

        if (level.Equals(nameof(AlarmLevel.Warning), StringComparison.OrdinalIgnoreCase))
        {
            return "Alarm";
        }

        if (level.Equals(nameof(AlarmLevel.Error), StringComparison.OrdinalIgnoreCase))
        {
            return "Stop";
        }

        if (level.Equals(nameof(AlarmLevel.Critical), StringComparison.OrdinalIgnoreCase))
        {
            return "Shield";
        }

        if (level.Equals(nameof(AlarmLevel.Fatal), StringComparison.OrdinalIgnoreCase))
        {
            return "Stop";
        }

        return "Alarm";
    }

    /// <summary>
    /// Enum values become their names, strings pass as given, and anything else becomes empty,
    /// which matches no level.
    /// </summary>
    private static string NormalizeLevel(object? value)
    {
        return value switch
        {
            AlarmLevel level => level.ToString(),
            string text => text,
            _ => string.Empty
        };
    }
}
