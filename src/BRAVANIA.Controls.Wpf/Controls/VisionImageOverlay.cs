/*
 * Lists the kinds of graphics that can be drawn over a vision image.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Controls;

public enum VisionOverlayKind
{
    Point,
    Line,
    Rectangle,
    Ellipse,
    RotatedRectangle,
    Polyline,
    Text
}
