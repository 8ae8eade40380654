/*
 * Turns a component type string into a one-character badge using case-insensitive substring tests
 * checked in a fixed order, where the first hit wins.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf.Converters;

/// <summary>
/// 将 IoComponent.Type（例如 "Cylinder" / "Comm.Tcp.Client"）转换为左上角徽章文字，
/// 把设备类型硬编码到控件内部，避免调用方反复为每个设备指定徽章文本。
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public sealed class ComponentTypeToBadgeConverter : IValueConverter
{
    public static readonly ComponentTypeToBadgeConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var raw = value as string ?? string.Empty;
        // Null, non-string and empty input get the generic badge 件, as does any type that no
        // keyword matches.
        if (raw.Length == 0) return "件";

        // Order settles overlaps: "VacuumValve" gives 阀 because Valve is tested before Vacuum.
        if (Has(raw, "Cylinder")) return "缸";
        if (Has(raw, "Valve")) return "阀";
        if (Has(raw, "Axis") || Has(raw, "Motion")) return "轴";
        if (Has(raw, "Plasma") || Has(raw, "Power")) return "源";
        if (Has(raw, "SignalTower")) return "塔";
        if (Has(raw, "Vacuum") || Has(raw, "Flow") || Has(raw, "Gauge") || Has(raw, "Meter")) return "计";
        if (Has(raw, "Comm") || Has(raw, "Tcp")) return "讯";
        // As a substring test placed last, this catches any remaining type that contains "io",
        // such as "PositionSensor".
        if (Has(raw, "Io")) return "感";

        return "件";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();

    private static bool Has(string source, string keyword)
    {
        return source.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
