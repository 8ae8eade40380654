/*
 * Hosts the equipment cockpit and tells its view model when the view is shown or removed, by
 * calling SetActive(true) on Loaded and SetActive(false) on Unloaded.
 */
using System.Windows;
using BRAVANIA.Controls.Wpf.ViewModels;

namespace BRAVANIA.Controls.Wpf.Controls;

public partial class EquipmentCockpitView : ThemedUserControl
{
    public EquipmentCockpitView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public EquipmentCockpitView(EquipmentCockpitViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // DataContext is read at event time, so a view model assigned after construction is also
        // activated; any other DataContext is ignored.
        if (DataContext is EquipmentCockpitViewModel vm)
        {
            vm.SetActive(true);
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is EquipmentCockpitViewModel vm)
        {
            vm.SetActive(false);
        }
    }
}
