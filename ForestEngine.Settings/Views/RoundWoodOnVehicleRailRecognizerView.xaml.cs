/*
 * Code-behind for the rail recognition user control; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleRailRecognizerView : UserControl
    {
        public RoundWoodOnVehicleRailRecognizerView()
        {
            InitializeComponent();
        }
    }
}
