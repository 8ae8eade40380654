/*
 * Picks a brush for a MotionStatus flag set by priority, so the most urgent flag present decides
 * the colour: faults first, then homing in progress, then homed or servo enabled, then home
 * required, else disabled.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Controls.Wpf.Converters;

[ValueConversion(typeof(MotionStatus), typeof(Brush))]
public sealed class MotionStatusToBrushConverter : IValueConverter
{
    public static readonly MotionStatusToBrushConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not MotionStatus status)
        {
            return GetThemeBrush("Brush.Text.Disabled", Brushes.DimGray);
        }

        // Homed together with ServoFault shows danger, since faults are tested before the success
        // case.
        if (status.HasFlag(MotionStatus.HomeFault) || status.HasFlag(MotionStatus.ServoFault))
        {
            return GetThemeBrush("Brush.State.Danger", Brushes.IndianRed);
        }

        if (status.HasFlag(MotionStatus.HomingInProgress))
        {
            return GetThemeBrush("Brush.State.Warning", Brushes.Goldenrod);
        }

        // Either flag is enough, so a servo that is enabled but not homed still shows success.
        if (status.HasFlag(MotionStatus.Homed) || status.HasFlag(MotionStatus.ServoEnabled))
        {
            return GetThemeBrush("Brush.State.Success", Brushes.LimeGreen);
        }

        if (status.HasFlag(MotionStatus.HomeRequired))
        {
            return GetThemeBrush("Brush.Text.Secondary", Brushes.Gray);
        }

        return GetThemeBrush("Brush.Text.Disabled", Brushes.DimGray);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Theme resources win; the fallback covers a missing Application or key.
    /// </summary>
    private static Brush GetThemeBrush(string resourceKey, Brush fallback)
    {
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? fallback;
    }
}
