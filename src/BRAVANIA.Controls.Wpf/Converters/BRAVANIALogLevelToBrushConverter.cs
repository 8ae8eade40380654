/*
 * Turns a log level, or a log entry's level, into the theme brush for that level.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BRAVANIA.Controls.Wpf.Logging;

namespace BRAVANIA.Controls.Wpf.Converters;

[ValueConversion(typeof(BRAVANIALogLevel), typeof(Brush))]
[ValueConversion(typeof(ISDMLogEntry), typeof(Brush))]
public sealed class BRAVANIALogLevelToBrushConverter : IValueConverter
{
    public static readonly BRAVANIALogLevelToBrushConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any other value, including null, is treated as Info.
        var level = value switch
        {
            BRAVANIALogLevel logLevel => logLevel,
            ISDMLogEntry entry => entry.Level,
            _ => BRAVANIALogLevel.Info
        };

        var resourceKey = BRAVANIALogLevelFormatting.GetBrushResourceKey(level);
        // Falls back to gray when there is no running Application or the key resolves to nothing
        // or to a non-brush.
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? Brushes.Gray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
