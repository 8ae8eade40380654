/*
 * Sets up a demo window: the signal tower starts with green on, the log viewer lists three sample
 * entries of rising level, and two handlers post a success toast or toggle the theme.
 */
using System.Windows;
using BRAVANIA.Controls.Wpf.Controls;
using BRAVANIA.Controls.Wpf.Logging;
using BRAVANIA.Controls.Wpf.Services;
using BRAVANIA.Controls.Wpf.ViewModels;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Example;

public partial class MainWindow : ChromeWindow
{
    private readonly ToastService _toasts = new();

    public MainWindow()
    {
        InitializeComponent();

        Tower.DataContext = new SignalTowerViewModel { GreenState = LedState.On, DeviceStateText = "运行中" };

        var log = new BRAVANIALogViewModel();
        log.AddLog(BRAVANIALogLevel.Info, "Machine started");
        log.AddLog(BRAVANIALogLevel.Warning, "Air pressure low");
        log.AddLog(BRAVANIALogLevel.Error, "Door open at station 1");
        LogViewer.ItemsSource = log.FilteredEntries;

        // Ties the Toast control to _toasts, the same service that OnShowToast posts to.
        Toast.Bind(_toasts);
    }

    private void OnShowToast(object sender, RoutedEventArgs e) => _toasts.Show("Recipe saved", ToastLevel.Success);

    private void OnToggleTheme(object sender, RoutedEventArgs e) => ThemeManager.Toggle();
}
