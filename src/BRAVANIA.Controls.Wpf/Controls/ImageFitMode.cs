/*
 * Lists the ways an image can be scaled to fit its viewing area.
 */
namespace BRAVANIA.Controls.Wpf.Controls;

public enum ImageFitMode
{
    None,
    FitToWindow,
    FitWidth,
    FitHeight
}
