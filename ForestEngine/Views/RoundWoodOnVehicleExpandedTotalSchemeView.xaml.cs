/*
 * Window that shows the total scheme in expanded form; its DataContext is the view model passed
 * in, set after the XAML has loaded.
 */
namespace ForestEngine.Views;
using MahApps.Metro.Controls;
using ViewModels;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleExpandedTotalSchemeView.xaml
/// </summary>
public partial class RoundWoodOnVehicleExpandedTotalSchemeView : MetroWindow
{
    public RoundWoodOnVehicleExpandedTotalSchemeView(RoundWoodOnVehicleTotalSchemeViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
