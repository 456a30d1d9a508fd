/*
 * Code-behind for the round-wood-on-vehicle area scheme user control. Its constructor builds the
 * content defined in its XAML.
 */
using System.Windows.Controls;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for RoundWoodOnVehicleAreaSchemeView.xaml
    /// </summary>
    public partial class RoundWoodOnVehicleAreaSchemeView : UserControl
    {
        public RoundWoodOnVehicleAreaSchemeView()
        {
            InitializeComponent();
        }
    }
}
