namespace ForestEngine.Views;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleTotalSchemeView.xaml
/// </summary>
public partial class RoundWoodOnVehicleTotalSchemeView : UserControl
{
    /// <summary>
    /// Loads the matching XAML layout; nothing else is set up here.
    /// </summary>
    public RoundWoodOnVehicleTotalSchemeView()
    {
        InitializeComponent();
    }
}
