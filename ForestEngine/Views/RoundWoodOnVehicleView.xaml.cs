namespace ForestEngine.Views;
using System.Windows;
using System.Windows.Controls;
using NLog;

/// <summary>
/// Логика взаимодействия для RoundWoodOnVehicleView.xaml
/// </summary>
public partial class RoundWoodOnVehicleView : UserControl
{
    /// <summary>
    /// Loads the matching XAML layout; nothing else is set up here.
    /// </summary>
    public RoundWoodOnVehicleView()
    {
        InitializeComponent();
    }
}
