/*
 * Code-behind for the round wood data user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleDataView : UserControl
    {
        public RoundWoodOnVehicleDataView()
        {
            InitializeComponent();
        }
    }
}
