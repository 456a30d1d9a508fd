/*
 * Code-behind for the round wood styles user control; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleStylesView : UserControl
    {
        public RoundWoodOnVehicleStylesView()
        {
            InitializeComponent();
        }
    }
}
