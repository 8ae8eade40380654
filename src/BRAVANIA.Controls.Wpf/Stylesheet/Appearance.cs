/*
 * Lists theme color modes and style packs for the application appearance.
 */
namespace BRAVANIA.Controls.Wpf;

public enum ThemeColorMode
{
    Light,
    Dark
}

public enum ThemeStylePack
{
    Classic,
    Industrial
}
