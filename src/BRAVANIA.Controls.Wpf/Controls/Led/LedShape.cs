/*
 * Lists the outline shapes an LED indicator can be drawn with.
 */
namespace BRAVANIA.Controls.Wpf.Controls;

public enum LedShape
{
    Circular,
    Rectangular
}
