/*
 * Code-behind for the round wood measures user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleMeasuresView : UserControl
    {
        public RoundWoodOnVehicleMeasuresView()
        {
            InitializeComponent();
        }
    }
}
