/*
 * Edit window for one stack's measurement. It relies on InitializeComponent creating a
 * RoundWoodOnVehicleStackMeasurementEditViewModel as the DataContext from XAML; otherwise the
 * stack data and index are not passed on.
 */
namespace ForestEngine.Views;
using MahApps.Metro.Controls;
using ViewModels;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleStackMeasurementEditView.xaml
/// </summary>
public partial class RoundWoodOnVehicleStackMeasurementEditView : MetroWindow
{
    public RoundWoodOnVehicleStackMeasurementEditView(Shared.Models.RoundWoodOnVehicle.StackModel stackData, int stackIndex)
    {
        InitializeComponent();

        if (DataContext is RoundWoodOnVehicleStackMeasurementEditViewModel viewModel)
        {
            viewModel.SetStackData(stackData, stackIndex);
        }
    }
}
