/*
 * Sets the Industrial style pack in light mode, then lets normal WPF startup run.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Example;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        ThemeManager.Initialize(ThemeStylePack.Industrial, ThemeColorMode.Light);
        base.OnStartup(e);
    }
}
