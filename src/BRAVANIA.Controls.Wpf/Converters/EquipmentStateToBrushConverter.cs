/*
 * Maps an equipment state to a brush by looking up a theme resource key per state, falling back to
 * a built-in brush when the application has no such resource.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Controls.Wpf.Converters;

[ValueConversion(typeof(EquipmentState), typeof(Brush))]
public sealed class EquipmentStateToBrushConverter : IValueConverter
{
    public static readonly EquipmentStateToBrushConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or a value of another type is shown in the disabled text brush, the same as
        // NotConnected and unknown states.
        if (value is not EquipmentState state)
        {
            return GetThemeBrush("Brush.Text.Disabled", Brushes.DimGray);
        }

        return state switch
        {
            EquipmentState.Running => GetThemeBrush("Brush.State.Success", Brushes.LimeGreen),
            EquipmentState.Ready => GetThemeBrush("Brush.Accent", Brushes.DodgerBlue),
            EquipmentState.Maintenance => GetThemeBrush("Brush.State.Warning", Brushes.Goldenrod),
            EquipmentState.Error => GetThemeBrush("Brush.State.Danger", Brushes.IndianRed),
            EquipmentState.AlarmStop => new SolidColorBrush(Color.FromRgb(251, 146, 60)),
            EquipmentState.Offline => GetThemeBrush("Brush.Text.Secondary", Brushes.Gray),
            EquipmentState.NotConnected => GetThemeBrush("Brush.Text.Disabled", Brushes.DimGray),
            _ => GetThemeBrush("Brush.Text.Disabled", Brushes.DimGray)
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A missing Application, a missing key or a non-brush resource all yield the fallback.
    /// </summary>
    private static Brush GetThemeBrush(string resourceKey, Brush fallback)
    {
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? fallback;
    }
}
