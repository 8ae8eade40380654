/*
 * Maps an alarm level, given as an AlarmLevel value or as its name in a string, to a brush for
 * bindings. Convert normalizes the input to a name and compares it case-insensitively against the
 * level names. It then asks GetThemeBrush for a theme resource key, with a built-in brush as the
 * fallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BRAVANIA.Core.Enums;

namespace BRAVANIA.Controls.Wpf.Converters;

/// <summary>
/// 告警级别到画刷的转换器。
/// 输入值可以是 AlarmLevel 枚举，也可以是字符串（如 "Error"/"Warning"/"Info" 等）。
/// 优先使用主题资源中的画刷，找不到时回退到内置画刷；未知级别返回主文本画刷，不返回 <see langword="null"/>。
/// </summary>
[ValueConversion(typeof(object), typeof(Brush))]
public sealed class AlarmLevelToBrushConverter : IValueConverter
{
    /// <summary>
    /// Shared instance for use from XAML through x:Static; the converter has no instance fields.
    /// </summary>
    public static readonly AlarmLevelToBrushConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any input other than an AlarmLevel or a string becomes empty and gets the primary text
        // brush, as do unknown names such as "Debug", so null is never returned.
        var level = NormalizeLevel(value);
        if (string.IsNullOrEmpty(level))
        {
            return GetThemeBrush("Brush.Text.Primary", Brushes.White);
        }

        // Error, Critical and Fatal share the danger brush; "error" also matches because the
        // comparison ignores case.
        if (level.Equals(nameof(AlarmLevel.Error), StringComparison.OrdinalIgnoreCase) ||
            level.Equals(nameof(AlarmLevel.Critical), StringComparison.OrdinalIgnoreCase) ||
            level.Equals(nameof(AlarmLevel.Fatal), StringComparison.OrdinalIgnoreCase))
        {
            return GetThemeBrush("Brush.State.Danger", Brushes.IndianRed);
        }

        if (level.Equals(nameof(AlarmLevel.Warning), StringComparison.OrdinalIgnoreCase))
        {
            return GetThemeBrush("Brush.State.Warning", Brushes.Goldenrod);
        }

        if (level.Equals(nameof(AlarmLevel.Info), StringComparison.OrdinalIgnoreCase))
        {
            return GetThemeBrush("Brush.Accent", Brushes.DodgerBlue);
        }

        return GetThemeBrush("Brush.Text.Primary", Brushes.White);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; binding back throws.
        throw new NotSupportedException();
    }

    private static Brush GetThemeBrush(string resourceKey, Brush fallback)
    {
        // The fallback is used when there is no current Application, when the key is not found, or
        // when the resource is not a Brush.
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? fallback;
    }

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
