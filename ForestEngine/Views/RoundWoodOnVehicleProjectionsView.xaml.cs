namespace ForestEngine.Views;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleProjectionsView.xaml
/// </summary>
public partial class RoundWoodOnVehicleProjectionsView : UserControl
{
    /// <summary>
    /// Loads the matching XAML layout; nothing else is set up here.
    /// </summary>
    public RoundWoodOnVehicleProjectionsView()
    {
        InitializeComponent();
    }
}
