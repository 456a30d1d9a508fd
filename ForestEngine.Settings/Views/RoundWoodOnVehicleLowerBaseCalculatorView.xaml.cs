/*
 * Code-behind for the lower base calculator user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views;

public partial class RoundWoodOnVehicleLowerBaseCalculatorView : UserControl
{
    public RoundWoodOnVehicleLowerBaseCalculatorView()
    {
        InitializeComponent();
    }
}
