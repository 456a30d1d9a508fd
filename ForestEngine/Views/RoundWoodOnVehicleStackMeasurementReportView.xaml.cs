/*
 * Code-behind for the stack measurement report control; it only loads the XAML and sets no
 * DataContext here.
 */
namespace ForestEngine.Views;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleStackMeasurementReportView.xaml
/// </summary>
public partial class RoundWoodOnVehicleStackMeasurementReportView : UserControl
{
    public RoundWoodOnVehicleStackMeasurementReportView()
    {
        InitializeComponent();
    }
}
