/*
 * Selects whether a progress display shows nothing, a percentage, or the raw value.
 */
namespace BRAVANIA.Controls.Wpf.Controls;

public enum ProgressDisplayType
{
    None,
    Percent,
    Value
}
