/*
 * Defines the shapes a region of interest can take and the pointer tool the editor has active.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Controls;

public enum RoiShape
{
    Rectangle,
    Ellipse,
    RotatedRectangle,
    Line,
    Point,
    Polygon
}

public enum RoiToolMode
{
    Select,
    Pan,
    DrawRectangle,
    DrawCircle,
    DrawLine,
    DrawPoint,
    DrawPolygon
}
